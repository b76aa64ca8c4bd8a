using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace BluetoothManager.Tests
{
    /// <summary>
    /// One UI thread for every test, as the program has one; tests post clicks to it and answer
    /// the dialogs that it opens.
    /// </summary>
    static class Ui
    {
        private static readonly Form host;

        static Ui()
        {
            ManualResetEvent ready = new ManualResetEvent(false);
            Form created = null;
            Thread thread = new Thread(() =>
            {
                try
                {
                    created = new Form();
                    IntPtr handle = created.Handle;
                }
                finally
                {
                    ready.Set();
                }
                Application.Run();
            });
            thread.IsBackground = true;
            thread.Start();
            ready.WaitOne();
            host = created;
        }

        public static T Run<T>(Func<T> func)
        {
            return (T)host.Invoke(func);
        }

        public static void Run(Action action)
        {
            host.Invoke(action);
        }

        /// <summary>
        /// Starts an action that may open modal dialogs, without waiting for it.
        /// </summary>
        public static void Post(Action action)
        {
            host.BeginInvoke(action);
        }

        public static void WaitFor(Func<bool> condition, int milliseconds = 30000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!Run(condition))
            {
                if (DateTime.Now > end)
                    throw new TimeoutException();
                Thread.Sleep(50);
            }
        }

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        public static void Click(object form, string button)
        {
            Run(() => Field<Button>(form, button).PerformClick());
        }

        private static Form OpenForm(string typeName)
        {
            return Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.GetType().Name == typeName);
        }

        /// <summary>
        /// Waits for a message box, returns its text and closes it with the given answer.
        /// </summary>
        public static string Answer(DialogResult answer = DialogResult.OK)
        {
            string text = null;
            WaitFor(() => OpenForm("MessageBoxForm") != null);
            Run(() =>
            {
                Form box = OpenForm("MessageBoxForm");
                text = Field<string>(box, "msgbox_text");
                box.DialogResult = answer;
            });
            return text;
        }

        /// <summary>
        /// Waits for a file dialog and opens the given file with it.
        /// </summary>
        public static void ChooseFile(string path)
        {
            WaitFor(() => OpenForm("DialogForm") != null);
            Post(() =>
            {
                Form dialog = OpenForm("DialogForm");
                Label label = dialog.Controls.OfType<Label>().First(l => l.Text == "File name:");
                dialog.Controls.OfType<ComboBox>().OrderBy(c => Math.Abs(c.Top - label.Top)).First().Text = path;
                dialog.Controls.OfType<Button>().First(b => b.Text == "Open").PerformClick();
            });
        }
    }
}
