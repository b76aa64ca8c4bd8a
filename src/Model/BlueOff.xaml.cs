using System.Windows.Controls;

namespace BluetoothManager.Model
{
    /// <summary>
    /// Lógica interna para BlueOff.xaml
    /// </summary>
    public partial class BlueOff : UserControl
    {
        /// <summary>
        /// Holds no logic beyond loading its XAML.
        /// </summary>
        public BlueOff()
        {
            InitializeComponent();
        }
    }
}
