// Stand-in for DorvaTor.ControlLib's message boxes, which no registry serves.
using System.Windows.Forms;

namespace DorvaTor.ControlLib
{
    public class MessageBoxEx
    {
        private static MessageBoxEx instance;

        public static MessageBoxEx Instance
        {
            get { return instance ?? (instance = new MessageBoxEx()); }
        }

        public void Show(string message)
        {
            MessageBox.Show(message, string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public void ShowWarning(string message)
        {
            MessageBox.Show(message, string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        public void ShowError(string message)
        {
            MessageBox.Show(message, string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
