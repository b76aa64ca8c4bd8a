/*
 * Exposes a bindable command that opens the Windows Bluetooth settings page through the shell, so
 * a view can bind a button to it; any launch failure is only written to the console.
 */
using BluetoothManager.Class.Command;
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace BluetoothManager.Class
{
    public class BlueSettings
    {
        public ICommand OpenBluetoothSettingsCommand { get; }

        public BlueSettings()
        {
            OpenBluetoothSettingsCommand = new RelayCommand(OpenBluetoothSettings, null);
        }

        public void OpenBluetoothSettings(object parameter)
        {
            try
            {
                var uri = new Uri("ms-settings:bluetooth");
                // UseShellExecute must be true so the ms-settings URI goes to the shell for
                // protocol activation instead of being run as a file path.
                Process.Start(new ProcessStartInfo(uri.ToString()) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
    }
}
