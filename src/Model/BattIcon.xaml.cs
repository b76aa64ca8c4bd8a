/*
 * Shows a paired Bluetooth device's battery level as a progress bar and percentage text, taking
 * the device from the control's DataContext. On Loaded the control collapses itself when there is
 * no device or it is unpaired; otherwise it creates a fresh battery monitor, connects it by device
 * id, subscribes to its PropertyChanged event and starts polling every 10 seconds. Level changes
 * go through the Dispatcher to UpdateIcon. On Unloaded the monitor is unsubscribed, stopped,
 * disposed and the property set to null, which also makes a setup still awaiting its connect
 * return early.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using Windows.Foundation;

namespace BluetoothManager.Model
{
    /// <summary>
    /// Logica de interacao para BattIcon.xaml
    /// </summary>
    public partial class BattIcon : UserControl
    {
        public BluetoothManager.Class.ViewModels.DeviceInformationDisplay DevInfoDisp => 
            this.DataContext as BluetoothManager.Class.ViewModels.DeviceInformationDisplay;

        /// <summary>
        /// The setup method disposes and replaces this initial monitor before connecting, so it is
        /// never connected itself.
        /// </summary>
        public BluetoothManager.Class.ViewModels.BluetoothBatteryMonitor BatteryMonitor { get; private set; } =
            new BluetoothManager.Class.ViewModels.BluetoothBatteryMonitor();

        public BattIcon()
        {
            InitializeComponent();
            batteryGrid.Visibility = Visibility.Visible;
            
            // WPF can raise Loaded again after Unloaded when the control re-enters the tree, and
            // each Loaded builds a new monitor.
            this.Loaded += BattIcon_Loaded;
            this.Unloaded += BattIcon_Unloaded;
        }

        private async void BattIcon_Loaded(object sender, RoutedEventArgs e)
        {
            await SetupBatteryMonitoring(DevInfoDisp);
        }

        private void BattIcon_Unloaded(object sender, RoutedEventArgs e)
        {
            CleanupBatteryMonitor();
        }

        private async Task SetupBatteryMonitoring(BluetoothManager.Class.ViewModels.DeviceInformationDisplay disp)
        {
            // disp is null when the DataContext is not a DeviceInformationDisplay.
            if (disp == null || !disp.DeviceInformation.Pairing.IsPaired)
            {
                this.Dispatcher.Invoke(() => this.Visibility = Visibility.Collapsed);
                return;
            }

            // Disposing the previous monitor first keeps a repeated Loaded from leaving an older
            // monitor alive.
            BatteryMonitor?.Dispose();
            BatteryMonitor = new BluetoothManager.Class.ViewModels.BluetoothBatteryMonitor();
            // The local copy lets the check after the await compare it with whatever the property
            // holds by then.
            var monitor = BatteryMonitor;

            bool connected = await monitor.ConnectAsync(disp.Id);
            // Unloaded or set up again while connecting: this monitor is already cleaned up.
            if (BatteryMonitor != monitor)
                return;
            if (connected)
            {
                // Removing before adding guarantees a single subscription on this monitor.
                BatteryMonitor.PropertyChanged -= BatteryMonitor_PropertyChanged;
                BatteryMonitor.PropertyChanged += BatteryMonitor_PropertyChanged;

                BatteryMonitor.StartMonitoring(intervalSeconds: 10);

                this.Dispatcher.Invoke(() =>
                {
                    // Shows the current level at once instead of waiting for the first change
                    // event.
                    UpdateIcon(BatteryMonitor.BatteryLevel);
                    this.Visibility = Visibility.Visible;
                });
            }
            else
            {
                this.Dispatcher.Invoke(() => this.Visibility = Visibility.Collapsed);
            }
        }

        /// <summary>
        /// May be raised off the UI thread, so the level is read here from the monitor that raised
        /// it and the UI update is marshalled through the Dispatcher.
        /// </summary>
        private void BatteryMonitor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(BluetoothManager.Class.ViewModels.BluetoothBatteryMonitor.BatteryLevel))
            {
                int battery = ((BluetoothManager.Class.ViewModels.BluetoothBatteryMonitor)sender).BatteryLevel;
                Debug.WriteLine($"Nível de bateria atualizado: {battery}");

                this.Dispatcher.Invoke(() => UpdateIcon(battery));
            }
        }

        /// <summary>
        /// Setting the property to null is what a setup still awaiting ConnectAsync detects, so it
        /// abandons that monitor.
        /// </summary>
        private void CleanupBatteryMonitor()
        {
            if (BatteryMonitor != null)
            {
                BatteryMonitor.PropertyChanged -= BatteryMonitor_PropertyChanged;
                BatteryMonitor.StopMonitoring();
                BatteryMonitor.Dispose();
                BatteryMonitor = null;
            }
        }

        public void UpdateIcon(int battery)
        {
            // Guards calls made while the XAML is still loading, such as the one from
            // progBat_Initialized.
            if (progBat == null || batPercentage == null)
            {
                Debug.WriteLine("progBat ou batPercentage são nulos!");
                return;
            }

            // Zero counts as invalid: 0 or 101 hides the control, 1 or 100 shows it. Hidden keeps
            // its layout space, unlike Collapsed.
            if (battery <= 0 || battery > 100)
            {
                Debug.WriteLine($"Valor inválido da bateria recebido: {battery}");
                progBat.IsEnabled = false;
                this.Visibility = Visibility.Hidden;
                return;
            }

            Debug.WriteLine($"Atualizando ícone da bateria: {battery}");
            // A valid level shows the control again after an invalid one hid it.
            progBat.IsEnabled = true;
            this.Visibility = Visibility.Visible;
            // After the range check the value is already 1 to 100, so Clamp leaves it unchanged.
            progBat.Value = Clamp(battery, 0, 100);
            batPercentage.Text = $"{battery}%";
        }

        private int Clamp(int value, int min, int max)
        {
            if (value < min) return min;
            if (value > max) return max;
            return value;
        }

        private void progBat_Initialized(object sender, EventArgs e)
        {
            // Puts an initial level of 80 on the bar when it is created, before any monitor
            // reports.
            UpdateIcon(80);
        }
    }
}
