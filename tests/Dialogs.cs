using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Answers the modal dialogs that the programs open, from a timer on the thread that shows them.
    /// </summary>
    static class Dialogs
    {
        public static void Answer(Func<Form, bool> isIt, Action<Form> answer)
        {
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && isIt(f));
                if (form == null) return;
                timer.Dispose();
                answer(form);
            };
            timer.Start();
        }

        public static void Press(string title, string button)
        {
            Answer(f => f.Text == title, f => Controls(f).OfType<Button>().First(b => b.Text == button).PerformClick());
        }

        // A file dialog: its file name box starts with the name the program gave it.
        public static void ChooseFile(string givenName, string path, string button)
        {
            Answer(f => Controls(f).OfType<ComboBox>().Any(c => c.Text == givenName), f =>
            {
                Controls(f).OfType<ComboBox>().First(c => c.Text == givenName).Text = path;
                Controls(f).OfType<Button>().First(b => b.Text == button).PerformClick();
            });
        }

        public static IEnumerable<Control> Controls(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Controls(c)));
        }
    }
}
