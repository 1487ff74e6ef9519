using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DxLibDLL;
using MapEditor4WELNOVO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Drives the map editor through Game's own methods on the stand-in's window, started as Main
    /// starts it, with the mouse fields set as GetMouseInfo sets them.
    /// </summary>
    public class EditorTests : IDisposable
    {
        static readonly string Output = AppDomain.CurrentDomain.BaseDirectory;

        public EditorTests()
        {
            Environment.CurrentDirectory = Output;
            Assert.True(Game.InitDxLib());
            Start();
        }

        public void Dispose()
        {
            DX.InitGraph();
            DX.DxLib_End();
            Environment.CurrentDirectory = Output;
        }

        static void Start()
        {
            Game.InitEditor();
            Game.InitMap(Game.map);
            Game.ChipCursor = 0;
            Game.SetTitle();
        }

        static void Mouse(int x, int y, bool left = false, bool right = false, int wheel = 0)
        {
            Game.MouseX = x;
            Game.MouseY = y;
            Game.MouseLDown = Game.MouseLClick = left;
            Game.MouseRClick = right;
            Game.MouseWheel = wheel;
        }

        // The middle of map cell (x, y) drawn on the current level.
        static void OverCell(int x, int y, bool left = false, bool right = false, int wheel = 0)
        {
            int i = x - Game.map.ViewX, j = y - Game.map.ViewY;
            Mouse(458 + 16 * i - 16 * j + 16, 344 + 12 * i + 12 * j - 4 * Game.map.CurrentLevel + 12, left, right, wheel);
            Game.CheckMap();
        }

        static void PickSlot(int slot)
        {
            Mouse(8 + slot % 4 * 36 + 16, 56 + slot / 4 * 40 + 34, left: true);
            Game.CheckChip();
        }

        static void Command(int x)
        {
            Mouse(x + 10, 20, left: true);
            Game.CheckCommand();
        }

        static int Cell(int x, int y, int level)
        {
            return Game.map.Data[y * Game.map.Width + x, level];
        }

        static string Title()
        {
            return Application.OpenForms.Cast<Form>().First(f => f.Text.StartsWith("R Editor")).Text;
        }

        // Writes a Chips.xml of count chips into a folder of its own, with the editor's art, and
        // starts the editor there.
        static void StartWithChips(int count)
        {
            string folder = Path.Combine(Path.GetTempPath(), "chips" + count);
            Directory.CreateDirectory(folder);
            foreach (string png in Directory.GetFiles(Output, "*.png")) File.Copy(png, Path.Combine(folder, Path.GetFileName(png)), true);
            File.WriteAllText(Path.Combine(folder, "Chips.xml"), "<Chips>" + string.Concat(Enumerable.Repeat("<Chip><Image file=\"chip1.png\" /></Chip>", count)) + "</Chips>");
            Environment.CurrentDirectory = folder;
            Start();
        }

        [Fact]
        public void StartGivesEmptyMapAndPalette()
        {
            Assert.Equal(20, Game.map.Width);
            Assert.Equal(20, Game.map.Height);
            Assert.Equal(5, Game.map.hMapChip.Count);
            Assert.Equal(1, Game.MaxPage);
            Assert.Equal("R Editor [ new_map.xml ]", Title());
        }

        [Fact]
        public void PaintStoresSelectedChipOnCurrentLevel()
        {
            PickSlot(2);
            OverCell(3, 4, left: true);
            Assert.Equal(2, Cell(3, 4, 0));
            Assert.Equal(3, Game.map.CursorX);
            Assert.Equal(4, Game.map.CursorY);
            Game.SetTitle();
            Assert.Equal("R Editor [ new_map.xml ]*", Title());
        }

        [Fact]
        public void RightClickPicksChipOfCell()
        {
            Game.map.Data[4 * 20 + 3, 0] = 3;
            OverCell(3, 4, right: true);
            Assert.Equal(3, Game.ChipCursor);
        }

        [Fact]
        public void WheelMovesLevelWithin0To15()
        {
            OverCell(5, 5, wheel: 1);
            Assert.Equal(1, Game.map.CurrentLevel);
            OverCell(5, 5, wheel: -5);
            Assert.Equal(0, Game.map.CurrentLevel);
            OverCell(5, 5, wheel: 20);
            Assert.Equal(15, Game.map.CurrentLevel);
        }

        [Fact]
        public void LevelsDrawHigherAndHeightCutHidesThoseAbove()
        {
            Game.Mesh = false;
            Game.map.CurrentLevel = 2;
            PickSlot(1);
            OverCell(6, 6, left: true);
            Assert.Equal(1, Cell(6, 6, 2));
            Game.map.CurrentLevel = 0;
            OverCell(12, 12);
            // Cell (6, 6) starts at y 248 on level 0, and 8 px higher on level 2.
            DX.ClearDrawScreen();
            Game.map.Draw();
            Assert.Equal(DX.GetColor(64, 128, 192), DX.GetPixel(474, 241));
            Command(152);
            DX.ClearDrawScreen();
            Game.map.Draw();
            Assert.Equal(0, DX.GetPixel(474, 252));
        }

        [Fact]
        public void PalettePagesStorePageOffsetPlusSlot()
        {
            StartWithChips(60);
            Assert.Equal(2, Game.MaxPage);
            Mouse(140, 60, left: true);
            Game.CheckChip();
            Assert.Equal(1, Game.CurrentPage);
            PickSlot(3);
            OverCell(2, 2, left: true);
            Assert.Equal(55, Cell(2, 2, 0));
            Dialogs.Press("選択", "Yes");
            Command(200);
            Assert.Equal(55, Cell(9, 9, 0));
            Game.map.Data[0, 0] = 3;
            OverCell(0, 0, right: true);
            Assert.Equal(0, Game.CurrentPage);
            Assert.Equal(3, Game.ChipCursor);
        }

        [Fact]
        public void FullLastPageShowsAll52Slots()
        {
            StartWithChips(51);
            Assert.Equal(1, Game.MaxPage);
            PickSlot(51);
            Assert.Equal(51, Game.ChipCursor);
        }

        [Fact]
        public void MeshAndHeightCutButtonsToggle()
        {
            Command(120);
            Command(152);
            Assert.False(Game.Mesh);
            Assert.True(Game.HeightCut);
            Game.DrawCommands();
            Assert.Equal(DX.GetColor(60, 120, 60), DX.GetPixel(130, 20));
            Assert.Equal(DX.GetColor(240, 150, 150), DX.GetPixel(165, 20));
            Command(120);
            Assert.True(Game.Mesh);
        }

        [Fact]
        public void BucketFillsCurrentLevelOnYesOnly()
        {
            Game.map.Data[0, 1] = 4;
            PickSlot(2);
            Dialogs.Press("選択", "No");
            Command(200);
            Assert.Equal(0, Cell(7, 8, 0));
            Assert.False(Game.Edited);
            Dialogs.Press("選択", "Yes");
            Command(200);
            Assert.All(Enumerable.Range(0, 400), i => Assert.Equal(2, Game.map.Data[i, 0]));
            Assert.True(Game.Edited);
            Assert.Equal(4, Game.map.Data[0, 1]);
        }

        [Fact]
        public void BackgroundTakesChosenColour()
        {
            int[] rgb = null;
            Dialogs.Answer(f => f.Text == "Color", f =>
            {
                Control swatch = Dialogs.Controls(f).Where(c => c.GetType().Name == "SmallColorControl").ElementAt(20);
                typeof(Control).GetMethod("OnClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(swatch, new object[] { EventArgs.Empty });
                rgb = Dialogs.Controls(f).OfType<TextBox>().Skip(3).Select(t => int.Parse(t.Text)).ToArray();
                Dialogs.Controls(f).OfType<Button>().First(b => b.Text == "OK").PerformClick();
            });
            Command(248);
            Assert.NotEqual(DX.GetColor(0, 0, 64), Game.BGColor);
            Assert.Equal(DX.GetColor(rgb[0], rgb[1], rgb[2]), Game.BGColor);
        }

        static void NewMap(int width, int height, int id, string button)
        {
            Dialogs.Answer(f => f is frmNewMap, f =>
            {
                NumericUpDown[] fields = Dialogs.Controls(f).OfType<NumericUpDown>().ToArray();
                fields[0].Value = width;
                fields[1].Value = height;
                fields[2].Value = id;
                Dialogs.Controls(f).OfType<Button>().First(b => b.Text == button).PerformClick();
            });
            Command(8);
        }

        [Fact]
        public void NewMapClampsSizeTo10To20()
        {
            PickSlot(1);
            OverCell(1, 1, left: true);
            Dialogs.Press("選択", "Yes");
            NewMap(5, 30, 7, "OK");
            Assert.Equal(10, Game.map.Width);
            Assert.Equal(20, Game.map.Height);
            Assert.Equal(7, Game.map.ID);
            Assert.False(Game.Edited);
            NewMap(30, 5, 0, "OK");
            Assert.Equal(20, Game.map.Width);
            Assert.Equal(10, Game.map.Height);
        }

        [Fact]
        public void NewMapCancelKeepsMapAndItsEdits()
        {
            Map old = Game.map;
            PickSlot(1);
            OverCell(1, 1, left: true);
            Dialogs.Press("選択", "Yes");
            NewMap(12, 12, 1, "Cancel");
            Assert.Same(old, Game.map);
            Assert.True(Game.Edited);
            Dialogs.Press("選択", "No");
            Command(8);
            Assert.Same(old, Game.map);
        }

        [Fact]
        public void SaveThenOpenBringsMapBack()
        {
            string file = Path.Combine(Path.GetTempPath(), "saved_map.xml");
            File.Delete(file);
            NewMap(12, 15, 9, "OK");
            PickSlot(3);
            OverCell(2, 5, left: true);
            Game.map.CurrentLevel = 7;
            PickSlot(4);
            OverCell(11, 14, left: true);
            Dialogs.ChooseFile("new_map.xml", file, "Save");
            Command(72);
            Assert.Equal("R Editor [ saved_map.xml ]", Title());

            Start();
            Dialogs.ChooseFile("*.xml", file, "Open");
            Command(40);
            Assert.Equal(12, Game.map.Width);
            Assert.Equal(15, Game.map.Height);
            Assert.Equal(9, Game.map.ID);
            Assert.Equal(3, Cell(2, 5, 0));
            Assert.Equal(4, Cell(11, 14, 7));
            Assert.Equal(2, Enumerable.Range(0, 16).Sum(l => Enumerable.Range(0, 12 * 15).Count(i => Game.map.Data[i, l] != 0)));
            Assert.Equal("R Editor [ saved_map.xml ]", Title());
        }
    }
}
