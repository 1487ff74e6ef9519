using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DxLibDLL;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Plays the 15-puzzle through Program's own code: Main runs on a thread of its own, keys reach
    /// the stand-in's window as Windows Forms hands them on, and the board is read off its screen.
    /// </summary>
    public class PuzzleTests : IDisposable
    {
        const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
        readonly Thread main;
        Exception failure;
        Form window;

        public PuzzleTests()
        {
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            Form[] earlier = Application.OpenForms.Cast<Form>().ToArray();
            MethodInfo entry = typeof(puz15csharp.Program).GetMethod("Main", Hidden);
            main = new Thread(() =>
            {
                try { entry.Invoke(null, new object[] { new string[0] }); }
                catch (Exception e) { failure = e; }
            }) { IsBackground = true };
            main.Start();
            for (int wait = 0; window == null && wait < 200; wait++)
            {
                Thread.Sleep(50);
                window = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "C#で15パズル" && f.IsHandleCreated && !earlier.Contains(f));
            }
            Thread.Sleep(500);
        }

        public void Dispose()
        {
            if (main.IsAlive) Key(Keys.Escape);
            main.Join(5000);
            Assert.Null(failure);
        }

        // A key held for no time is pressed and released in one go, so that the program cannot
        // end in between.
        void Key(Keys key, int held = 0)
        {
            if (held > 0)
            {
                Deliver(key, "OnKeyDown");
                Thread.Sleep(held);
                Deliver(key, "OnKeyUp");
            }
            else Deliver(key, "OnKeyDown", "OnKeyUp");
            Thread.Sleep(600);
        }

        void Deliver(Keys key, params string[] handlers)
        {
            window.Invoke((Action)(() =>
            {
                foreach (string handler in handlers) typeof(Control).GetMethod(handler, Hidden).Invoke(window, new object[] { new KeyEventArgs(key) });
            }));
        }

        // The colour in the middle of each of the 16 cells; the empty cell is black.
        int[] Board()
        {
            return (int[])window.Invoke((Func<int[]>)(() => Enumerable.Range(0, 16).Select(i => DX.GetPixel(i % 4 * 120 + 60, i / 4 * 120 + 60)).ToArray()));
        }

        [Fact]
        public void ArrowSlidesNeighbourIntoEmptyCellOrChangesNothing()
        {
            int[] board = Board();
            int empty = Array.IndexOf(board, 0);
            Assert.Equal(15, board.Count(c => c != 0));
            // Right slides in the tile on the left, Left the one on the right, until the empty cell
            // stands in the right column; there Left has no tile to slide.
            foreach (Keys key in new[] { Keys.Right, Keys.Left, Keys.Left, Keys.Left, Keys.Left })
            {
                int from = key == Keys.Right ? empty - 1 : empty + 1;
                if (key == Keys.Right && empty % 4 == 0 || key == Keys.Left && empty % 4 == 3) continue;
                Key(key);
                int[] after = Board();
                Assert.Equal(board[from], after[empty]);
                Assert.Equal(0, after[from]);
                board = after;
                empty = from;
            }
            Assert.Equal(3, empty % 4);
            Key(Keys.Left);
            Assert.Equal(board, Board());
            // A key held for many frames slides one tile only, though a second could follow.
            Keys vertical = empty < 8 ? Keys.Up : Keys.Down;
            int next = empty < 8 ? empty + 4 : empty - 4;
            Key(vertical, 1000);
            int[] held = Board();
            Assert.Equal(board[next], held[empty]);
            Assert.Equal(0, held[next]);
        }

        [Fact]
        public void EscapeEndsProgram()
        {
            Key(Keys.Escape);
            Assert.True(main.Join(5000));
        }

        [Fact]
        public void ClosingWindowEndsProgram()
        {
            window.Invoke((Action)window.Close);
            Assert.True(main.Join(5000));
        }
    }

    public class PuzzleShuffleTests
    {
        [Fact]
        public void ShuffleLeavesPermutationWithBlankOnFreeCell()
        {
            object[] args = { 15, Enumerable.Range(0, 16).ToArray() };
            typeof(puz15csharp.Program).GetMethod("ChgRnd", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
            int[] p = (int[])args[1];
            Assert.Equal(Enumerable.Range(0, 16), p.OrderBy(v => v));
            Assert.Equal(15, p[(int)args[0]]);
        }
    }
}
