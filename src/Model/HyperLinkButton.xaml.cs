using System.Windows;
using System.Windows.Controls;

namespace BluetoothManager.Model
{
    /// <summary>
    /// Lógica interna para HyperLinkButton.xaml
    /// </summary>
    public partial class HyperLinkButton : UserControl
    {
        /// <summary>
        /// No code-behind logic; the button's command comes from the BlueSettings resource declared
        /// in XAML.
        /// </summary>
        public HyperLinkButton()
        {
            InitializeComponent();
        }
    }
}
