// Stand-in for DorvaTor.ControlLib, which no registry serves: a small progress dialog and
// message boxes, written from what BluetoothManager's forms call.
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace DorvaTor.ControlLib
{
    public delegate void WorkingHandler(AsyncExecuteForm exe);

    public delegate void WorkCompleteHandler();

    /// <summary>
    /// Progress dialog: runs the work off the UI thread while it shows the title and message,
    /// then runs the completion on the UI thread and closes.
    /// </summary>
    public class AsyncExecuteForm : Form
    {
        private static AsyncExecuteForm instance;
        private readonly Label lblMessage = new Label();
        private WorkingHandler working;
        private WorkCompleteHandler complete;

        public static AsyncExecuteForm Instance
        {
            get { return instance ?? (instance = new AsyncExecuteForm()); }
        }

        private AsyncExecuteForm()
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ControlBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(220, 60);
            lblMessage.Dock = DockStyle.Fill;
            lblMessage.TextAlign = ContentAlignment.MiddleCenter;
            Controls.Add(lblMessage);
            VisibleChanged += delegate
            {
                if (Visible)
                    new Thread(Work) { IsBackground = true }.Start();
            };
        }

        /// <summary>
        /// Shows the dialog while working runs; with wait the call returns once the work and the
        /// completion are done, the windows painting meanwhile.
        /// </summary>
        public void ShowMessage(string title, string message, WorkingHandler working, WorkCompleteHandler complete, bool wait)
        {
            this.working = working;
            this.complete = complete;
            Text = title;
            lblMessage.Text = message;
            if (wait)
                ShowDialog();
            else
                Show();
        }

        public void ChangeMessage(string message)
        {
            if (InvokeRequired)
                Invoke(new MethodInvoker(() => lblMessage.Text = message));
            else
                lblMessage.Text = message;
        }

        private void Work()
        {
            try
            {
                working(this);
            }
            catch (Exception)
            {
                // A failed step ends the work; the completion still runs and the dialog closes.
            }
            BeginInvoke(new MethodInvoker(() =>
            {
                try
                {
                    if (complete != null)
                        complete();
                }
                finally
                {
                    if (Modal)
                        DialogResult = DialogResult.OK;
                    else
                        Hide();
                }
            }));
        }
    }
}
