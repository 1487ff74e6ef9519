using System;
using System.Text;
using DxLibDLL;
using System.Xml;
using System.Windows.Forms;
using System.IO;

namespace MapEditor4WELNOVO
{
    /// <summary>
    /// アプリケーションメインクラス
    /// </summary>
    static class Game
    {
        /// <summary>
        /// 何もないことを表す定数
        /// </summary>
        public const int NULLChip = 0;

        // ウィンドウの大きさ
        public static int ClientWidth = 800;
        /// <summary>
        /// ClientWidth and ClientHeight set the DxLib window size in InitDxLib. InitMap copies them
        /// into each map, and they fix the screen point around which CheckMap projects the map
        /// cells.
        /// </summary>
        public static int ClientHeight = 600;

        // マウス情報
        public static int MouseXOld;
        /// <summary>
        /// Pointer position of the previous frame, copied from MouseX and MouseY at the start of
        /// GetMouseInfo before they are refreshed.
        /// </summary>
        public static int MouseYOld;
        public static int MouseX;
        public static int MouseY;
        /// <summary>
        /// Button state of the previous frame, kept so GetMouseInfo can tell a fresh press from a
        /// held button.
        /// </summary>
        public static bool MouseLOld;
        public static bool MouseROld;
        public static bool MouseLDown;
        public static bool MouseRDown;
        /// <summary>
        /// True only in the frame where the button goes from up to down. Commands, page buttons and
        /// chip picks use these flags, so holding the button does not repeat them. Painting uses
        /// MouseLDown instead, so dragging paints cell after cell.
        /// </summary>
        public static bool MouseLClick;
        public static bool MouseRClick;
        /// <summary>
        /// Wheel rotation read in the current frame, which CheckMap adds to the current level.
        /// </summary>
        public static int MouseWheel;

        /// <summary>
        /// The map being edited. MakeNewMap and Open replace it with a new instance.
        /// </summary>
        public static Map map;

        /// <summary>
        /// Slot of the selected chip within the current page, from 0 to 51. The absolute index into
        /// the chip list is CurrentPage * 52 + ChipCursor, so page 1, slot 3 gives 55.
        /// </summary>
        public static int ChipCursor = 0;
        /// <summary>
        /// Map cell that CheckMap hit before the latest hit, starting at -1. It is compared with
        /// the new cell to decide whether a redraw is requested.
        /// </summary>
        public static int CursorXOld = -1;
        public static int CursorYOld = -1;

        // Game
        public static int[] hCommand; // コマンドのハンドル
        /// <summary>
        /// Tool images indexed as [tool, state]: 0 pen, 1 bucket, 2 mesh, 3 height cut. For mesh
        /// and height cut, state 1 is drawn while the toggle is on.
        /// </summary>
        public static int[,] hTool;   // ツールのハンドル
        public static int hNext;      // 次のページへ進めるやつ
        public static int hPrevious;  // 前のページへ進めるやつ
        /// <summary>
        /// Absolute chip index that was selected before the latest click in the chip list.
        /// CheckChip uses it to skip a redraw when the same chip is picked again.
        /// </summary>
        public static int ChipCursorOld;
        // Editor
        public static bool MapOnly;
        public static bool Mesh;       // 部分ずつの矩形の境界線
        public static bool HeightCut;  // 高さによって切り替え
        /// <summary>
        /// Set through Update. The main loop draws when this is true, and otherwise at least once a
        /// second.
        /// </summary>
        public static bool NeedDraw;   // 処理を飛ばすか
        /// <summary>
        /// Set by painting and bucket fill, and cleared by InitMap and Save. It adds the asterisk
        /// to the title and makes MakeNewMap and Open ask before discarding the map.
        /// </summary>
        public static bool Edited;     // 変更されたかどうか
        /// <summary>
        /// DxLib colour value that fills the whole screen at the start of each DrawScreen. It is
        /// changed through the colour dialog in CheckCommand.
        /// </summary>
        public static int BGColor;     // 背景色
        /// <summary>
        /// Zero-based page of the chip list shown in the panel. MaxPage is the page count at 52
        /// chips per page.
        /// </summary>
        public static int CurrentPage;
        public static int MaxPage;
        /// <summary>
        /// Millisecond count from DX.GetNowCount at the last draw, used by the one-second redraw
        /// rule in Main.
        /// </summary>
        public static int LastUpdate = 0;
        /// <summary>
        /// Dialog for new map settings, held only while MakeNewMap runs.
        /// </summary>
        public static frmNewMap NewMap;

        public static char[] KeyOld = new char[256];
        public static char[] KeyDown = new char[256];
        public static char[] KeyPress = new char[256];

        /// <summary>
        /// 応用プログラムの主エントリ ポイントです。
        /// </summary>
        [STAThread]
        public static void Main()
        {
            // If DxLib fails to start, the editor is never set up and control goes straight to the
            // shutdown calls.
            if (InitDxLib())
            {
                // Order matters here. InitEditor creates the map object and loads the tool images,
                // InitMap then fills that map's chip list, and only after that can SetTitle read
                // the map's file name.
                InitEditor();
                InitMap(map);
                SetTitle();
                // ProcessMessage returns 0 while the window is alive. Each pass reads input, then
                // handles the command bar, the map and the chip list in that order, draws if
                // needed, and waits about 2 ms.
                while (DX.ProcessMessage() == 0)
                {
                    GetMouseInfo();
                    CheckCommand();
                    CheckMap();
                    CheckChip();
                    int now = DX.GetNowCount();
                    // The screen is drawn when a change requested it, and in any case once more
                    // than 1000 ms have passed since the last draw. Drawing also refreshes the
                    // title.
                    if (NeedDraw || now - LastUpdate > 1000)
                    {
                        DrawScreen();
                        LastUpdate = now;
                        SetTitle();
                    }
                    DX.WaitTimer(2);
                }
            }
            // Reached both after the window closes and when DxLib_Init failed.
            DX.InitGraph();
            DX.DxLib_End();
        }

        public static void SetTitle()
        {
            // A trailing asterisk marks unsaved edits.
            string title = "R Editor [ " + map.FileName + " ]" + (Edited ? "*" : "");
            DX.SetWindowText(title);
        }

        public static void InitMap(Map m)
        {
            #region Init
            map.hCursor = DX.LoadGraph("cursor.png");
            // The null image is added before any chip, so a list index equals the stored cell
            // value. A cell value of 0 (NULLChip) means empty, and the first image listed in
            // Chips.xml gets value 1.
            m.hMapChip.Add(DX.LoadGraph("null.png"));
            XmlDocument doc = new XmlDocument();
            doc.Load("Chips.xml");
            XmlElement root = doc.DocumentElement;
            // The first attribute of each Chip element's first child is the image path. An image
            // that fails to load (-1) is skipped, so indices count only the images that loaded, in
            // file order.
            XmlNodeList itemList = root.GetElementsByTagName("Chip");

            for (int nI = 0; nI < itemList.Count; nI++)
            {
                XmlNode item = itemList.Item(nI);

                XmlNode noteFirstChild = item.FirstChild;
                XmlAttributeCollection att = noteFirstChild.Attributes;
                XmlAttribute e = att[0];
                int i = DX.LoadGraph(e.Value);
                if (i != -1)
                {
                    m.hMapChip.Add(i);
                }
            }
            m.ClientWidth = ClientWidth;
            m.ClientHeight = ClientHeight;
            CurrentPage = 0;
            // Page count, rounded up at 52 entries per page and counting the null entry. For
            // example, 105 entries give 105 / 52 = 2, plus 1 for the remainder, so 3 pages, while
            // 104 entries give exactly 2.
            MaxPage = map.hMapChip.Count / 52 + (map.hMapChip.Count % 52 == 0 ? 0 : 1);
            // Open fills the cells after this call and leaves the flag false, so a loaded map
            // starts as unchanged.
            Edited = false;
            #endregion
        }

        public static void InitEditor()
        {
            // Creates the default map, which Main then passes to InitMap to load the chip images.
            map = new Map();
            // Command images in bar order: new, open, save, and the background-colour button,
            // which is drawn at x + 240.
            hCommand = new int[4];
            hCommand[0] = DX.LoadGraph("new.png");
            hCommand[1] = DX.LoadGraph("load.png");
            hCommand[2] = DX.LoadGraph("save.png");
            hCommand[3] = DX.LoadGraph("back_ground.png");
            hTool = new int[4, 2];
            hTool[0, 0] = DX.LoadGraph("pen_d.png");
            hTool[0, 1] = DX.LoadGraph("pen_e.png");
            hTool[1, 0] = DX.LoadGraph("bucket_d.png");
            hTool[1, 1] = DX.LoadGraph("bucket_e.png");
            hTool[2, 0] = DX.LoadGraph("mesh_d.png");
            hTool[2, 1] = DX.LoadGraph("mesh_e.png");
            hTool[3, 0] = DX.LoadGraph("height_cut_d.png");
            hTool[3, 1] = DX.LoadGraph("height_cut_e.png");
            // Starting state: a first draw is requested, the mesh is shown, height cut is off, and
            // the panels are visible.
            NeedDraw = true;
            Mesh = true;
            HeightCut = false;
            MapOnly = false;
            hNext = DX.LoadGraph("page_next.png");
            hPrevious = DX.LoadGraph("page_previous.png");
            // The default background is dark blue (0, 0, 64).
            BGColor = DX.GetColor(0, 0, 64);
        }

        /// <summary>
        /// Half-open range: low is inside and high is not. Two 32-pixel buttons placed side by side
        /// therefore never both claim the pixel on their shared edge.
        /// </summary>
        public static bool InArea(int val, int low, int high)
        {
            return (low <= val && val < high);
        }

        public static void CheckCommand()
        {
            // Bar origin. These offsets must match the drawing positions in DrawCommands, or
            // clicks land on the wrong button.
            int left = 8;
            int top = 8;
            // The first three buttons sit side by side at x 8, 40 and 72, each 32 pixels square. A
            // click on them calls new, open or save.
            for (int i = 0; i < 3; i++)
            {
                int x = left + i * 32;
                int y = top;
                if (x <= MouseX && MouseX < x + 32 && y <= MouseY && MouseY < y + 32)
                {
                    if (MouseLClick)
                    {
                        switch(i)
                        {
                            case 0:MakeNewMap();break;
                            case 1:Open();break;
                            case 2: Save(); break;
                        }
                    }
                }
            }
            // Mesh
            if (MouseLClick && InArea(MouseX, left + 112, left + 144) && InArea(MouseY, top, top + 32))
            {
                // The mesh button covers x 120 to 151. Each click flips the setting, and
                // DrawCommands shows the matching image.
                if (Mesh) Mesh = false;
                else Mesh = true;
            }
            // HeightCut
            if (MouseLClick && InArea(MouseX, left + 144, left + 176) && InArea(MouseY, top, top + 32))
            {
                // The height cut button covers x 152 to 183 and flips its setting the same way.
                if (HeightCut) HeightCut = false;
                else HeightCut = true;
            }
            // Bucket
            if (MouseLClick && InArea(MouseX, left + 192, left + 224) && InArea(MouseY, top, top + 32))
            {
                // The bucket button covers x 200 to 231. After confirmation every cell of the
                // current level gets the selected chip's absolute index, so with page 1, slot 3
                // selected, every cell becomes 55.
                if (MessageBox.Show(map.CurrentLevel + "レベルのデータを選択しているチップで塗りつぶします。\nよろしいですか？", "選択", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    // Cells are stored row by row at index y * Width + x, and the loop covers all
                    // Width * Height of them.
                    for (int i = 0; i < map.Width * map.Height; i++)
                    {
                        map.Data[i, map.CurrentLevel] = (CurrentPage * 52) + ChipCursor;
                    }
                    Edited = true;
                }
            }
            // BackGroundColor
            if (MouseLClick && InArea(MouseX, left + 240, left + 272) && InArea(MouseY, top, top + 32))
            {
                // The background button covers x 248 to 279. Cancelling the dialog leaves the
                // colour unchanged.
                ColorDialog dlg = new ColorDialog();
                dlg.AllowFullOpen = true;
                dlg.SolidColorOnly = false;
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    BGColor = DX.GetColor(dlg.Color.R, dlg.Color.G, dlg.Color.B);
                }
            }
        }

        public static void MakeNewMap()
        {
            NewMap = new frmNewMap();
            // Asks only when there are unsaved edits. Answering No keeps the current map and skips
            // the settings dialog.
            if (!Edited || MessageBox.Show("現在編集中のマップは保存されていません\nよろしいですか？", "選択", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                if (NewMap.ShowDialog() == DialogResult.OK)
                {
                    map = null;
                    #region 数字の修正
                    // Sizes from the dialog are clamped to 10..20 on each axis, so 25 becomes 20
                    // and 3 becomes 10.
                    int x = NewMap.GetWidth();
                    int y = NewMap.GetHeight();
                    if (x < 10) x = 10;
                    if (x > 20) x = 20;
                    if (y < 10) y = 10;
                    if (y > 20) y = 20;
                    #endregion
                    // The new map takes the dialog's ID and a default file name. InitMap then
                    // reloads the chip images into it and resets the page and the edited flag.
                    map = new Map(x, y, NewMap.GetID(), "new_map.xml");
                    InitMap(map);
                }
                NewMap = null;
                GC.Collect();
            }
        }

        public static void Open()
        {
            // Same unsaved-edit check as in MakeNewMap.
            if (!Edited || MessageBox.Show("現在編集中のマップは保存されていません\nよろしいですか？", "選択", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                OpenFileDialog ofd = new OpenFileDialog();
                ofd.FileName = "*.xml";
                ofd.InitialDirectory = "";
                ofd.Filter = "XMLファイル(*.xml)|*.xml";
                ofd.FilterIndex = 0;
                ofd.Title = "開くファイルを選択してください";
                ofd.RestoreDirectory = true;
                ofd.CheckFileExists = true;
                ofd.CheckPathExists = true;
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(ofd.FileName);
                    XmlElement root = doc.DocumentElement;
                    // Layer information comes from the first Layer element, read by attribute
                    // position: id, then width, then height, the order Save writes them in.
                    XmlNode item = root.GetElementsByTagName("Layer").Item(0);
                    XmlAttributeCollection att = item.Attributes;
                    int id = Convert.ToInt32(att[0].Value);
                    int width = Convert.ToInt32(att[1].Value);
                    int height = Convert.ToInt32(att[2].Value);
                        // ここまでレイヤー情報
                    string target = ofd.FileName;
                    // Keeps only the text after the last directory separator, so the title shows
                    // the bare file name. With no separator, the whole name is kept.
                    while(target.Length > 0)
                    {
                        int num = target.IndexOf(Path.DirectorySeparatorChar);
                        if (num == -1) break;
                        target = target.Substring(num + 1);
                    }
                    string fileName = target;
                    // The old map is dropped and a new one is built with the file's size before
                    // any cell is filled, so cell indices use the loaded width.
                    map = null;
                    GC.Collect();
                    map = new Map(width, height, id, fileName);
                    InitMap(map);

                    #region データ解析：図形座標
                    // 図形情報を取得
                    XmlNodeList pointList = root.GetElementsByTagName("Point");
                    // Each Point element has x and y as its first two attributes and one child per
                    // filled level.
                    for (int nI = 0; nI < pointList.Count; nI++)
                    {
                        // 図形を選択
                        XmlNode point = pointList.Item(nI);
                        // 図形の属性を取得
                        XmlAttributeCollection pointAtt = point.Attributes;
                        int x = Convert.ToInt32(pointAtt[0].Value);
                        int y = Convert.ToInt32(pointAtt[1].Value);
                        // 図形のパーツの情報を取得
                        XmlNodeList chipList = point.ChildNodes;
                        for (int nJ = 0; nJ < chipList.Count; nJ++)
                        {
                            // 図形のパーツを選択
                            XmlNode chip = chipList.Item(nJ);
                            // 図形のパーツの属性を取得
                            XmlAttributeCollection chipAtt = chip.Attributes;

                            // Chip attributes are read by position as id and level. The stored
                            // value is id + 1 because Save writes value - 1, which keeps 0 for
                            // empty. For example, id 0 becomes 1, the first image after the null
                            // entry.
                            int chipId = Convert.ToInt32(chipAtt[0].Value);
                            int level = Convert.ToInt32(chipAtt[1].Value);
                            map.Data[y * map.Width + x, level] = chipId + 1;
                        }
                    }
                    #endregion
                    SetTitle();
                }
            }
        }

        public static void Save()
        {
            SaveFileDialog savefile = new SaveFileDialog();
            savefile.FileName = "new_map.xml";
            savefile.InitialDirectory = "";
            savefile.Filter = "XMLファイル(*.xml(*.xml)|*.xml";
            savefile.FilterIndex = 0;
            savefile.Title = "保存先のファイルを選択してください";
            savefile.RestoreDirectory = true;
            savefile.OverwritePrompt = true;
            savefile.CheckPathExists = true;

            if (savefile.ShowDialog() == DialogResult.OK)
            {
                // The XML is written as plain text line by line, overwriting the file, in the
                // layout that Open reads back.
                StreamWriter stream = new StreamWriter(savefile.FileName, false, Encoding.UTF8);
                #region XML書き込み
                stream.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                stream.WriteLine("<Map version=\"1.0\">");
                // Open relies on the attribute order id, width, height, since it reads them by
                // position.
                stream.WriteLine("\t<Layer id=\"" + map.ID + "\" width=\"" + map.Width + "\" height=\"" + map.Height + "\">");
                    // レイヤー
                stream.WriteLine("\t\t<Chipset id=\"0\" />");
                stream.WriteLine("\t\t");
                // One Point is written per cell, row by row, even when the cell is empty on every
                // level.
                for (int nY = 0; nY < map.Height; nY++)
                {
                    for (int nX = 0; nX < map.Width; nX++)
                    {
                        stream.WriteLine("\t\t<Point x=\"" + nX + "\" y=\"" + nY + "\" priority=\"1.0\">");
                            // 図形
                        for (int nL = 0; nL < map.MaxLevel; nL++)
                        {
                            // Empty levels (NULLChip) are skipped. Each filled level gets a Chip
                            // element holding the stored value minus 1 and the level as height, so
                            // value 55 on level 2 is written as id 54, height 2.
                            if (map.Data[nY * map.Width + nX, nL] != NULLChip)
                            {
                                int index = map.Data[nY * map.Width + nX, nL] - 1;
                                stream.WriteLine("\t\t\t<Chip id=\"" + index + "\" height=\"" + nL + "\" />");
                                    // 図形パーツ
                            }
                        }
                        stream.WriteLine("\t\t</Point>");
                    }
                    stream.WriteLine("\t\t");
                }
                stream.WriteLine("\t\t");
                stream.WriteLine("\t</Layer>");
                stream.WriteLine("</Map>");
                #endregion
                stream.Close();
                // Keeps only the part after the last directory separator, as Open does, for the
                // title and the info panel.
                string target = savefile.FileName;
                while (target.Length > 0)
                {
                    int num = target.IndexOf(Path.DirectorySeparatorChar);
                    if (num == -1) break;
                    target = target.Substring(num + 1);
                }
                string fileName = target;
                map.FileName = fileName;
                // The map now matches the file, so the unsaved marker goes away.
                Edited = false;
                SetTitle();
            }
        }

        public static void CheckChip()
        {
            // Chip list origin. It must match DrawChipList, together with the 36 by 40 cell pitch,
            // so that clicks hit the drawn chips.
            int left = 8;
            int top = 56;
            int line = 4;
            // The last page holds only the remainder. For example, 105 chips leave 1 on page 3,
            // and 104 leave a full page of 52.
            int last = CurrentPage + 1 == MaxPage ? ((map.hMapChip.Count - 1) % 52 + 1) : 52;
            // Absolute index of the selection before this click.
            int p = ChipCursor + CurrentPage * 52;
            // The previous-page button covers x 116 to 131 on the title row and stops at page 0.
            if (MouseLClick && InArea(MouseX, left + 108, left + 124) && InArea(MouseY, top, top + 16))
            {
                if (CurrentPage > 0) CurrentPage--;
            }
            // The next-page button covers x 132 to 147 and stops at the last page.
            if (MouseLClick && InArea(MouseX, left + 124, left + 140) && InArea(MouseY, top, top + 16))
            {
                if (CurrentPage < MaxPage - 1) CurrentPage++;
            }
            // Chips sit in 4 columns 36 pixels apart and in rows 40 pixels apart, starting 16
            // pixels below the title. For example, slot 5 is column 1, row 1, so its 32 by 36 box
            // starts at x 44, y 112.
            for (int i = 0; i < last; i++)
            {
                int x = left + (i % line) * 36;
                int y = top + (i / line) * 40 + 16;
                if (x <= MouseX && MouseX < x + 32 && y <= MouseY && MouseY < y + 36)
                {
                    if (MouseLClick)
                    {
                        ChipCursorOld = p;
                        // ChipCursor holds the slot on the current page. The page offset is added
                        // wherever the absolute index is needed.
                        ChipCursor = i;
                        // A redraw is requested only if the absolute index changed, which includes
                        // picking the same slot on a different page.
                        if (ChipCursorOld != (CurrentPage * 52) + ChipCursor)
                        {
                            Update();
                        }
                    }
                }
            }
        }

        public static void CheckMap()
        {
            // Screen point of the view centre, which is (458, 344) with an 800 by 600 window.
            int x = ClientWidth / 2 - 16 + 74;
            int y = ClientHeight / 2 - 12 + 56;
            int width = map.ViewWidth, height = map.ViewHeight;
            int viewX = map.ViewX, viewY = map.ViewY;
            int mapW = map.Width, mapH = map.Height;
            bool IsFinded = false;
            // Tests cells from -ViewHeight to ViewHeight and from -ViewWidth to ViewWidth around
            // the view centre, skipping cells outside the map.
            for (int j = -height; j <= height; j++)
            {
                for (int i = -(width); i <= width; i++)
                {
                    int xx = viewX + i;
                    int yy = viewY + j;

                    if (xx < 0 || mapW <= xx || yy < 0 || mapH <= yy) continue;

                    // Isometric projection: one step in x moves a cell 16 pixels right and 12
                    // down, one step in y moves it 16 left and 12 down, and each level raises it 4
                    // pixels. For example, i = 1, j = 0 at level 0 lies at (474, 356).
                    int cx = x + i * 16 + j * -16;
                    int cy = y + i * 12 + j * 12 - map.CurrentLevel * 4;
                    // The 32 by 24 box is only a first filter. Once a cell has been found, later
                    // cells are not tested in this pass.
                    if (!IsFinded && cx <= MouseX && MouseX < cx + 32 && cy <= MouseY && MouseY < cy + 24)
                    {
                        // Scratch image of 40 by 44 pixels, the area around the cell that the
                        // probe draws over.
                        int tmp = DX.MakeGraph(32 + 8, 32 + 8 + 4);
                        int wheel = MouseWheel;
                        // The back buffer under the test area is saved first so it can be put back
                        // after the probe drawing.
                        DX.GetDrawScreenGraph(
                            cx - 4,
                            cy - 4,
                            cx + 32 + 4,
                            cy + 36 + 4,
                            tmp
                            );
                        // The area is filled with green, the transparent colour set in InitDxLib,
                        // and the cursor image is drawn over it. The pointer counts as on this
                        // cell only if the pixel under it is then exactly red, which tests the
                        // drawn shape rather than the rectangle.
                        DX.DrawBox(
                            cx - 4,
                            cy - 4,
                            cx + 32 + 4,
                            cy + 36 + 4,
                            DX.GetColor(0, 255, 0),
                            DX.TRUE
                            );
                        DX.DrawGraph(cx, cy, map.hCursor, DX.FALSE);
                        // 高さ取得
                        if (DX.GetPixel(MouseX, MouseY) == DX.GetColor(255, 0, 0))
                        {
                            IsFinded = true;
                            // The old cell is kept so that a redraw is requested only when the
                            // cell under the pointer changes.
                            CursorXOld = map.CursorX;
                            CursorYOld = map.CursorY;
                            map.CursorX = xx;
                            map.CursorY = yy;

                            if (map.CursorX != CursorXOld || map.CursorY != CursorYOld) Update();
                            #region MouseWheel
                            if (wheel != 0)
                            {
                                // The wheel amount is added to the level, which is clamped to
                                // 0..MaxLevel-1. For example, level 0 with a wheel reading of -1
                                // stays 0.
                                map.CurrentLevel += wheel;
                                if (map.CurrentLevel < 0) map.CurrentLevel = 0;
                                if (map.CurrentLevel >= map.MaxLevel) map.CurrentLevel = map.MaxLevel - 1;
                                Update();
                            }
                            #endregion
                            // Painting uses the held button, so dragging writes the selected
                            // chip's absolute index into each cell passed over and marks the map
                            // edited.
                            if (MouseLDown)
                            {
                                if (map.Data[yy * mapW + xx, map.CurrentLevel] != ChipCursor)
                                {
                                    map.Data[yy * mapW + xx, map.CurrentLevel] = (CurrentPage * 52) + ChipCursor;
                                    Edited = true;
                                    Update();
                                }
                            }
                            if (MouseRClick)
                            {
                                // The stored index is split back into its page and slot.
                                CurrentPage = map.Data[yy * mapW + xx, map.CurrentLevel] / 52;
                                ChipCursor = map.Data[yy * mapW + xx, map.CurrentLevel] % 52;
                            }
                        }
                        // The saved area is drawn back so the probe drawing does not stay on the
                        // back buffer, and the scratch image is freed on each hit.
                        DX.DrawGraph(cx - 4, cy - 4, tmp, DX.FALSE);
                        DX.DeleteGraph(tmp);
                    }
                }
            }
        }

        public static bool InitDxLib()
        {
            #region Init

            // DxLibの初期化

            DX.SetWindowText("R Editor []");

            // Windowed mode at the client size with 32-bit colour, set before DxLib_Init.
            DX.ChangeWindowMode(DX.TRUE);

            DX.SetGraphMode(ClientWidth, ClientHeight, 32);

            // On failure, Main skips the editor entirely.
            if (DX.DxLib_Init() == -1) return false;

            // DxLibの描画先を裏画面にする
            DX.SetDrawScreen(DX.DX_SCREEN_BACK);

            // 機能の初期設定

            // DxLibの描画色を指定（透過色で画像を切り抜く
            DX.SetTransColor(0, 255, 0);

            // The result is dropped, so wheel rotation counted before the loop starts is not part
            // of the first frame's reading.
            DX.GetMouseWheelRotVol();

            return true;

            #endregion
        }

        public static void GetMouseInfo()
        {
            // Runs first in each loop pass, so all later checks in that pass see the same input.
            MouseXOld = MouseX;
            MouseYOld = MouseY;
            DX.GetMousePoint(out MouseX, out MouseY);

            int MouseInput = DX.GetMouseInput();
            MouseLOld = MouseLDown;
            MouseROld = MouseRDown;
            MouseLDown = ((MouseInput & DX.MOUSE_INPUT_LEFT) != 0);
            MouseRDown = ((MouseInput & DX.MOUSE_INPUT_RIGHT) != 0);
            // Press edge: true only when the button is down now and was up in the previous frame.
            MouseLClick = MouseLDown & !MouseLOld;
            MouseRClick = MouseRDown & !MouseROld;

            // Rotation since the previous call, which can be positive or negative.
            MouseWheel = DX.GetMouseWheelRotVol();
        }

        private static void DrawScreen()
        {
            // Clears the whole back buffer first. Everything is then drawn over it and shown by
            // ScreenFlip at the end.
            DX.DrawBox(0, 0, ClientWidth, ClientHeight, BGColor, DX.TRUE);
            // ここよりゲームのコードを記述します。

            #region マップの描画
            // マップ本体
            map.Draw();
            #endregion

            #region Editorの描画
            // The panels come after the map, so they are drawn on top of it.
            if (!MapOnly) DrawCommands();
            if (!MapOnly) DrawChipList();
            if (!MapOnly) DrawMapInfo();
            if (!MapOnly) DrawChipInfo();
            #endregion

            // ここまで
            DX.ScreenFlip();
        }

        public static void Update()
        {
            // Only requests a draw; Main does the drawing.
            NeedDraw = true;
        }

        public static void DrawChipList()
        {
            int left = 8;
            int top = 56;
            int width = 140;
            int height = 532;
            int line = 4;
            // Same page-size rule as in CheckChip. Both must agree so the drawn chips match the
            // clickable ones.
            int last = CurrentPage + 1 == MaxPage ? ((map.hMapChip.Count - 1) % 52 + 1) : 52;

            #region 窓を半透明で描く
            // Draws a half-transparent white backing, then a two-pixel grey frame from two
            // outlines one pixel apart, drawn without blending. The other panels repeat this
            // pattern.
            DX.SetDrawBlendMode(DX.DX_BLENDMODE_ALPHA, 128);
            DX.DrawBox(
                left - 4,
                top - 4,
                left + width + 4,
                top + height + 4,
                DX.GetColor(255, 255, 255),
                DX.TRUE
                );
            #endregion
            #region 窓枠の描く
            // 窓枠本体描画
            DX.SetDrawBlendMode(DX.DX_BLENDMODE_ALPHA, 256);
            DX.DrawBox(
                left - 4,
                top - 4,
                left + width + 4,
                top + height + 4,
                DX.GetColor(128, 128, 128),
                DX.FALSE
                );
            DX.DrawBox(
                left - 3,
                top - 3,
                left + width + 3,
                top + height + 3,
                DX.GetColor(128, 128, 128),
                DX.FALSE
                );
            #endregion
            #region Pageの描画
            string title = "Page (" + (CurrentPage + 1) + "/" + MaxPage + ")";

            DX.DrawString(
                left,
                top,
                title,
                DX.GetColor(255, 255, 255)
                );
            // The page buttons are drawn where CheckChip tests for them.
            DX.DrawGraph(left + 108, top, hPrevious, DX.FALSE);
            DX.DrawGraph(left + 124, top, hNext, DX.FALSE);
            #endregion
            #region チップの描画

            for (int i = 0; i < last; i++)
            {
                int x = left + (i % line) * 36;
                int y = top + (i / line) * 40 + 16;
                // Drawn with the transparency flag on, so green pixels in the chip images do not
                // show.
                DX.DrawGraph(x, y, (int)map.hMapChip[(CurrentPage * 52) + i], DX.TRUE);
            }
            #endregion
            // チップカーソルを赤で書く
            DX.DrawBox(
                (ChipCursor % line) * 36 + left - 2,
                (ChipCursor / line) * 40 + 16 + top - 2,
                (ChipCursor % line) * 36 + left + 32 + 2,
                (ChipCursor / line) * 40 + 52 + top + 2,
                DX.GetColor(255, 0, 0),
                DX.FALSE
                );
            // チップカーソルを赤で書く（太さ２）
            DX.DrawBox(
                (ChipCursor % line) * 36 + left - 1,
                (ChipCursor / line) * 40 + 16 + top - 1,
                (ChipCursor % line) * 36 + left + 32 + 1,
                (ChipCursor / line) * 40 + 52 + top + 1,
                DX.GetColor(255, 0, 0),
                DX.FALSE
                );
        }

        public static void DrawMapInfo()
        {
            // Panel at the top right showing the file name, ID and size of the current map.
            int left = 624;
            int top = 8;

            int width = 160;
            int height = 64;
            #region 窓を半透明で描く
            DX.SetDrawBlendMode(DX.DX_BLENDMODE_ALPHA, 128);
            DX.DrawBox(
                left - 4,
                top - 4,
                left + width + 4,
                top + height + 4,
                DX.GetColor(255, 255, 255),
                DX.TRUE
                );
            #endregion
            #region 窓枠の描く
            // 窓枠本体描画
            DX.SetDrawBlendMode(DX.DX_BLENDMODE_ALPHA, 256);
            DX.DrawBox(
                left - 4,
                top - 4,
                left + width + 4,
                top + height + 4,
                DX.GetColor(128, 128, 128),
                DX.FALSE
                );
            DX.DrawBox(
                left - 3,
                top - 3,
                left + width + 3,
                top + height + 3,
                DX.GetColor(128, 128, 128),
                DX.FALSE
                );
            #endregion
            #region ファイル情報
            DX.DrawString(left, top, "Map Info", DX.GetColor(255, 255, 255));
            DX.DrawString(left, top + 16, map.FileName, DX.GetColor(0, 0, 0));
            DX.DrawString(left, top + 16 * 2, "ID   :" + map.ID, DX.GetColor(0, 0, 0));
            DX.DrawString(left, top + 16 * 3, "Size :" + map.Width + "x" + map.Height, DX.GetColor(0, 0, 0));
            #endregion
        }

        public static void DrawChipInfo()
        {
            // Panel below the map info showing the cursor cell, the current level and that cell's
            // stored value.
            int left = 624;
            int top = 88;

            int width = 160;
            int height = 48;
            #region 窓を半透明で描く
            DX.SetDrawBlendMode(DX.DX_BLENDMODE_ALPHA, 128);
            DX.DrawBox(
                left - 4,
                top - 4,
                left + width + 4,
                top + height + 4,
                DX.GetColor(255, 255, 255),
                DX.TRUE
                );
            #endregion
            #region 窓枠の描く
            // 窓枠本体描画
            DX.SetDrawBlendMode(DX.DX_BLENDMODE_ALPHA, 256);
            DX.DrawBox(
                left - 4,
                top - 4,
                left + width + 4,
                top + height + 4,
                DX.GetColor(128, 128, 128),
                DX.FALSE
                );
            DX.DrawBox(
                left - 3,
                top - 3,
                left + width + 3,
                top + height + 3,
                DX.GetColor(128, 128, 128),
                DX.FALSE
                );
            #endregion
            #region チップ情報
            DX.DrawString(left, top, "Chip Info", DX.GetColor(255, 255, 255));
            DX.DrawString(left, top + 16, "Locate:(" + map.CursorX + "," + map.CursorY + "," + map.CurrentLevel + ")", DX.GetColor(0, 0, 0));
            // Index is the raw cell value: a chip-list index, where 0 means empty.
            DX.DrawString(left, top + 16 * 2, "Index :" + map.Data[map.CursorY * map.Width + map.CursorX, map.CurrentLevel], DX.GetColor(0, 0, 0));
            #endregion
        }

        public static void DrawCommands()
        {
            int left = 8;
            int top = 8;
            // Wide enough to cover every button up to the background button, which ends at x 280.
            int width = 272;
            int height = 32;

            #region 窓を半透明で描く
            DX.SetDrawBlendMode(DX.DX_BLENDMODE_ALPHA, 128);
            DX.DrawBox(
                left - 4,
                top - 4,
                left + width + 4,
                top + height + 4,
                DX.GetColor(255, 255, 255),
                DX.TRUE
                );
            #endregion
            #region 窓枠の描く
            // 窓枠本体描画
            DX.SetDrawBlendMode(DX.DX_BLENDMODE_ALPHA, 256);
            DX.DrawBox(
                left - 4,
                top - 4,
                left + width + 4,
                top + height + 4,
                DX.GetColor(128, 128, 128),
                DX.FALSE
                );
            DX.DrawBox(
                left - 3,
                top - 3,
                left + width + 3,
                top + height + 3,
                DX.GetColor(128, 128, 128),
                DX.FALSE
                );
            #endregion
            #region 各図の描く

            DX.DrawGraph(left ,        top, hCommand[0], DX.FALSE);
            DX.DrawGraph(left + 32,    top, hCommand[1], DX.FALSE);
            DX.DrawGraph(left + 64,    top, hCommand[2], DX.FALSE);
            // The mesh and height cut images follow their toggles, while the bucket always uses
            // its second image.
            DX.DrawGraph(left + 112,   top, hTool[2, Mesh ? 1 : 0], DX.FALSE);
            DX.DrawGraph(left + 144,   top, hTool[3, HeightCut ? 1 : 0], DX.FALSE);
            DX.DrawGraph(left + 192,   top, hTool[1, 1], DX.FALSE);
            DX.DrawGraph(left + 240,   top, hCommand[3], DX.FALSE);
            #endregion
        }
    }
}
