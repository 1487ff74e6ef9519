// Stand-in for DxLib, the Windows-only native game library that no registry serves. It holds only
// the members that the map editor and the 15-puzzle call, and does their drawing and input on one
// Windows Forms window with System.Drawing.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace DxLibDLL
{
    public static class DX
    {
        public const int TRUE = 1;
        public const int FALSE = 0;
        public const int DX_SCREEN_BACK = -2;
        public const int DX_BLENDMODE_ALPHA = 1;
        public const int MOUSE_INPUT_LEFT = 1;
        public const int MOUSE_INPUT_RIGHT = 2;
        public const int KEY_INPUT_ESCAPE = 1;
        public const int KEY_INPUT_UP = 200;
        public const int KEY_INPUT_LEFT = 203;
        public const int KEY_INPUT_RIGHT = 205;
        public const int KEY_INPUT_DOWN = 208;

        static readonly Dictionary<int, Keys> KeyCodes = new Dictionary<int, Keys>
        {
            { KEY_INPUT_ESCAPE, Keys.Escape }, { KEY_INPUT_UP, Keys.Up }, { KEY_INPUT_LEFT, Keys.Left },
            { KEY_INPUT_RIGHT, Keys.Right }, { KEY_INPUT_DOWN, Keys.Down },
        };
        static readonly Font font = new Font(FontFamily.GenericSansSerif, 13, GraphicsUnit.Pixel);
        static readonly List<Bitmap> graphs = new List<Bitmap>();
        static readonly Stopwatch frame = Stopwatch.StartNew();
        static string title = "";
        static Size size = new Size(640, 480);
        static Color transColor = Color.Black;
        static int blend = 255;
        static Window window;
        static Bitmap back;
        static Graphics screen;

        class Window : Form
        {
            public readonly HashSet<Keys> Held = new HashSet<Keys>();
            // A key pressed and released between two reads still counts once.
            public readonly HashSet<Keys> Unread = new HashSet<Keys>();
            public int Buttons;
            public int Wheel;
            public bool WasClosed;

            public Window()
            {
                SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
                FormBorderStyle = FormBorderStyle.FixedSingle;
                MaximizeBox = false;
            }

            static int Button(MouseEventArgs e)
            {
                return e.Button == MouseButtons.Left ? MOUSE_INPUT_LEFT : e.Button == MouseButtons.Right ? MOUSE_INPUT_RIGHT : 0;
            }

            protected override bool IsInputKey(Keys keyData) { return true; }
            protected override void OnKeyDown(KeyEventArgs e) { Held.Add(e.KeyCode); Unread.Add(e.KeyCode); base.OnKeyDown(e); }
            protected override void OnKeyUp(KeyEventArgs e) { Held.Remove(e.KeyCode); base.OnKeyUp(e); }
            protected override void OnMouseDown(MouseEventArgs e) { Buttons |= Button(e); base.OnMouseDown(e); }
            protected override void OnMouseUp(MouseEventArgs e) { Buttons &= ~Button(e); base.OnMouseUp(e); }
            protected override void OnMouseWheel(MouseEventArgs e) { Wheel += e.Delta / 120; base.OnMouseWheel(e); }
            protected override void OnFormClosed(FormClosedEventArgs e) { WasClosed = true; base.OnFormClosed(e); }

            // Messages are handled only between a flip and the next drawing, so the back image
            // then holds the shown frame.
            protected override void OnPaint(PaintEventArgs e)
            {
                e.Graphics.DrawImageUnscaled(back, 0, 0);
            }
        }

        public static void SetWindowText(string windowText)
        {
            title = windowText;
            if (window != null && window.Text != windowText) window.Text = windowText;
        }

        public static void SetMainWindowText(string windowText) { SetWindowText(windowText); }
        public static void SetGraphMode(int screenSizeX, int screenSizeY, int colorBitDepth) { size = new Size(screenSizeX, screenSizeY); }
        public static void ChangeWindowMode(int flag) { }
        public static void SetOutApplicationLogValidFlag(int flag) { }
        public static void SetDXArchiveExtension(string extension) { }
        public static void SetDrawScreen(int drawScreen) { }

        public static int DxLib_Init()
        {
            back = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppArgb);
            screen = Graphics.FromImage(back);
            ClearDrawScreen();
            window = new Window { Text = title, ClientSize = size };
            window.Show();
            Application.DoEvents();
            return 0;
        }

        public static int ProcessMessage()
        {
            Application.DoEvents();
            return window.WasClosed ? -1 : 0;
        }

        public static void DxLib_End()
        {
            InitGraph();
            window.Dispose();
            screen.Dispose();
            back.Dispose();
            size = new Size(640, 480);
            transColor = Color.Black;
            blend = 255;
        }

        public static int ClearDrawScreen()
        {
            screen.Clear(Color.Black);
            return 0;
        }

        // Shows the back image, then waits out the rest of a 1/60 s frame as DxLib waits for vsync.
        public static void ScreenFlip()
        {
            window.Invalidate();
            window.Update();
            int rest = (int)(1000.0 / 60 - frame.Elapsed.TotalMilliseconds);
            if (rest > 0) Thread.Sleep(rest);
            frame.Restart();
        }

        static int AddGraph(Bitmap graph)
        {
            graphs.Add(graph);
            return graphs.Count - 1;
        }

        public static int LoadGraph(string fileName)
        {
            try
            {
                using (Image image = Image.FromFile(fileName.Replace('\\', Path.DirectorySeparatorChar)))
                {
                    return AddGraph(new Bitmap(image));
                }
            }
            catch (Exception)
            {
                return -1;
            }
        }

        // Cuts the image into allNum pieces, row by row, and writes their handles from handleBuf on.
        public static unsafe void LoadDivGraph(string fileName, int allNum, int xNum, int yNum, int xSize, int ySize, out int handleBuf)
        {
            handleBuf = -1;
            int whole = LoadGraph(fileName);
            if (whole == -1) return;
            fixed (int* handles = &handleBuf)
            {
                for (int i = 0; i < allNum; i++)
                {
                    Rectangle piece = new Rectangle(i % xNum * xSize, i / xNum * ySize, xSize, ySize);
                    handles[i] = AddGraph(graphs[whole].Clone(piece, PixelFormat.Format32bppArgb));
                }
            }
            DeleteGraph(whole);
        }

        public static int MakeGraph(int sizeX, int sizeY)
        {
            return AddGraph(new Bitmap(sizeX, sizeY, PixelFormat.Format32bppArgb));
        }

        public static void GetDrawScreenGraph(int x1, int y1, int x2, int y2, int grHandle)
        {
            using (Graphics graphics = Graphics.FromImage(graphs[grHandle]))
            {
                graphics.CompositingMode = CompositingMode.SourceCopy;
                graphics.DrawImage(back, new Rectangle(0, 0, x2 - x1, y2 - y1), x1, y1, x2 - x1, y2 - y1, GraphicsUnit.Pixel);
            }
        }

        public static void DeleteGraph(int grHandle)
        {
            graphs[grHandle].Dispose();
            graphs[grHandle] = null;
        }

        public static void InitGraph()
        {
            foreach (Bitmap graph in graphs) if (graph != null) graph.Dispose();
            graphs.Clear();
        }

        public static void SetTransColor(int red, int green, int blue) { transColor = Color.FromArgb(red, green, blue); }

        public static void SetDrawBlendMode(int blendMode, int blendParam)
        {
            blend = blendMode == DX_BLENDMODE_ALPHA ? Math.Min(blendParam, 255) : 255;
        }

        // With transFlag set, the transparent colour and the image's own alpha are left out;
        // without it the image is drawn whole. The blend mode's opacity applies to both.
        public static void DrawGraph(int x, int y, int grHandle, int transFlag)
        {
            Bitmap graph = graphs[grHandle];
            ColorMatrix matrix = new ColorMatrix();
            using (ImageAttributes attributes = new ImageAttributes())
            {
                if (transFlag != FALSE)
                {
                    matrix.Matrix33 = blend / 255f;
                    attributes.SetColorKey(transColor, transColor);
                }
                else
                {
                    matrix.Matrix33 = 0;
                    matrix.Matrix43 = blend / 255f;
                }
                attributes.SetColorMatrix(matrix);
                screen.DrawImage(graph, new Rectangle(x, y, graph.Width, graph.Height), 0, 0, graph.Width, graph.Height, GraphicsUnit.Pixel, attributes);
            }
        }

        static Color ToColor(int color)
        {
            return Color.FromArgb(blend, color >> 16 & 255, color >> 8 & 255, color & 255);
        }

        // x2 and y2 are exclusive.
        public static void DrawBox(int x1, int y1, int x2, int y2, int color, int fillFlag)
        {
            if (fillFlag != FALSE)
            {
                using (Brush brush = new SolidBrush(ToColor(color))) screen.FillRectangle(brush, x1, y1, x2 - x1, y2 - y1);
            }
            else
            {
                using (Pen pen = new Pen(ToColor(color))) screen.DrawRectangle(pen, x1, y1, x2 - x1 - 1, y2 - y1 - 1);
            }
        }

        public static void DrawString(int x, int y, string text, int color)
        {
            using (Brush brush = new SolidBrush(ToColor(color))) screen.DrawString(text, font, brush, x, y);
        }

        public static int GetColor(int red, int green, int blue)
        {
            return red << 16 | green << 8 | blue;
        }

        public static int GetPixel(int x, int y)
        {
            return back.GetPixel(x, y).ToArgb() & 0xFFFFFF;
        }

        public static void GetMousePoint(out int xBuf, out int yBuf)
        {
            Point point = window.PointToClient(Control.MousePosition);
            xBuf = point.X;
            yBuf = point.Y;
        }

        public static int GetMouseInput()
        {
            return window.Buttons;
        }

        // Notches since the last call, positive when the wheel turns away from the user.
        public static int GetMouseWheelRotVol()
        {
            int notches = window.Wheel;
            window.Wheel = 0;
            return notches;
        }

        public static int CheckHitKey(int keyCode)
        {
            Keys key = KeyCodes[keyCode];
            return window.Unread.Remove(key) | window.Held.Contains(key) ? 1 : 0;
        }

        public static int GetNowCount()
        {
            return Environment.TickCount;
        }

        public static void WaitTimer(int waitTime)
        {
            Thread.Sleep(waitTime);
        }
    }
}
