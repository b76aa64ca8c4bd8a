using BluetoothManager.Class.Helpers;
using BluetoothManager.Class.ViewModels;
using BluetoothManager.Views.BlueSettingsView;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Windows.Devices.Enumeration;

namespace BluetoothManager.Model
{
    public partial class ConnectButton : UserControl
    {
        /// <summary>
        /// Null whenever DataContext is not a DeviceInformationDisplay, which is why every handler
        /// checks it first.
        /// </summary>
        public DeviceInformationDisplay DevInfoDisp => DataContext as DeviceInformationDisplay;
        /// <summary>
        /// Per-control instance: a watcher started by this button is stopped through this same
        /// instance.
        /// </summary>
        private readonly Class.Services.BluetoothConnectionService _connectionService = new Class.Services.BluetoothConnectionService();
        public ConnectButton()
        {
            InitializeComponent();
            // Visibility is evaluated on each Loaded, not when DataContext changes afterwards.
            Loaded += async (s, e) => await UpdateVisibilityAsync();
        }

        /// <summary>
        /// Shows the button only for a paired device that supports at least one audio profile. A
        /// missing id or a failed refresh collapses it.
        /// </summary>
        private async System.Threading.Tasks.Task UpdateVisibilityAsync()
        {
            string? id = DevInfoDisp?.Id;
            if (string.IsNullOrWhiteSpace(id))
            {
                Visibility = Visibility.Collapsed;
                return;
            }

            // The device is re-read so pairing state is current, not taken from the bound display
            // object.
            var updatedInfo = await DevInfoHelper.TryGetUpdatedDeviceInformationAsync(id);
            if (updatedInfo is null)
            {
                Visibility = Visibility.Collapsed;
                return;
            }

            bool hasAudioSupport = await Class.Helpers.BASHelper.SupportsAnyAudioProfileAsync(updatedInfo);
            Visibility = hasAudioSupport && updatedInfo.Pairing.IsPaired
                ? Visibility.Visible
                : Visibility.Collapsed;
        }


        /// <summary>
        /// Handles the click event for the Connect button, connecting to the selected device or disconnecting it
        /// when an audio profile is already connected.
        /// </summary>
        /// <remarks>This method updates the connection state based on the provided device information.
        /// If a connection is established, a connection watcher may be started. All connection status updates are
        /// written to the debug output for diagnostic purposes.</remarks>
        /// <param name="sender">The source of the event, typically the Connect button control.</param>
        /// <param name="e">The event data associated with the button click event.</param>
        private async void ConnectButton_Click(object sender, RoutedEventArgs e)
        {
            if (DevInfoDisp == null)
                return;

            // The device is refreshed on every click so the connect or disconnect decision uses
            // current information.
            var updatedInfo = await DevInfoHelper.TryGetUpdatedDeviceInformationAsync(DevInfoDisp?.Id);
            // Without an id the device cannot be matched against open connections, so the click is
            // ignored.
            if (updatedInfo is null || string.IsNullOrWhiteSpace(updatedInfo.Id))
            {
                Debug.WriteLine("Falha ao obter DeviceInformation atualizado.");
                return;
            }

            var deviceId = updatedInfo.Id;

            // Check if an audio profile connection already exists for this device.
            bool isAudioConnected = Class.Services.BluetoothConnectionService.IsAnyProfileConnected(deviceId);
            // Toggle: any connected audio profile makes this click disconnect; otherwise it tries
            // to connect.
            if (isAudioConnected)
            {
                // If connected, disconnect the device.
                Debug.WriteLine("Dispositivo com perfil de áudio conectado. Desconectando...");
                bool disconnected = await Class.Services.BluetoothConnectionService.TryDisconnectAsync(updatedInfo);
                // As in DisconnectButton_Click, the watcher stops once the device is disconnected.
                if (disconnected)
                    _connectionService.StopConnectionWatcher();
                Debug.WriteLine(disconnected ? $"Desconectado com sucesso: {updatedInfo.Name}" : $"Falha ao desconectar: {updatedInfo.Name}");
            }
            else
            {
                // If not connected, attempt to connect.
                Debug.WriteLine("Conectando ao dispositivo...");
                bool connected = await Class.Services.BluetoothConnectionService.TryConnectAsync(updatedInfo);
                if (connected)
                {
                    // A watcher is started only after a successful connect; a failed attempt
                    // starts none.
                    _connectionService.StartConnectionWatcher(updatedInfo, 10);  // Check every 10 sec
                    Debug.WriteLine($"Conectado ao dispositivo: {updatedInfo.Name}");
                }
                else
                {
                    Debug.WriteLine($"Falha ao conectar ao dispositivo: {updatedInfo.Name}");
                }
            }
        }

        /// <summary>
        /// Handles the Click event for the Disconnect button, terminating the audio connection with the selected
        /// device.
        /// </summary>
        /// <remarks>If the device is successfully disconnected, the connection monitoring is stopped.
        /// Status messages are written to the debug output. If the device information cannot be refreshed or no
        /// audio connection is active, the method returns without disconnecting.</remarks>
        /// <param name="sender">The source of the event, typically the Disconnect button control.</param>
        /// <param name="e">The event data associated with the Click event.</param>
        private async void DisconnectButton_Click(object sender, RoutedEventArgs e)
        {
            // Snapshot taken before the await so the null check and the refresh use the same
            // object.
            var deviceDisplay = DevInfoDisp;
            if (deviceDisplay == null)
                return;

            var updatedInfo = await DevInfoHelper.TryGetUpdatedDeviceInformationAsync(deviceDisplay?.Id);
            if (updatedInfo is null)
                return;

            string deviceId = updatedInfo.Id;

            // Check if the device is actually connected.
            bool isAudioConnected = Class.Services.BluetoothConnectionService.IsAnyProfileConnected(deviceId);
            if (!isAudioConnected)
            {
                Debug.WriteLine($"Nenhuma conexão de áudio ativa encontrada para {updatedInfo.Name}.");
                return;
            }

            Debug.WriteLine($"Desconectando {updatedInfo.Name} dos perfis de áudio...");
            bool disconnected = await Class.Services.BluetoothConnectionService.TryDisconnectAsync(updatedInfo);

            // On a failed disconnect the watcher is left running.
            if (disconnected)
            {
                _connectionService.StopConnectionWatcher();
                Debug.WriteLine($"Dispositivo {updatedInfo.Name} desconectado com sucesso.");
            }
            else
            {
                Debug.WriteLine($"Falha ao desconectar {updatedInfo.Name}.");
            }
        }

        /// <summary>
        /// Connect-only variant: it returns early when an audio profile is already connected, so it
        /// never disconnects.
        /// </summary>
        private async void ConnectButton_OnlyConnect_Click(object sender, RoutedEventArgs e)
        {
            var deviceDisplay = DevInfoDisp;
            if (deviceDisplay != null)
            {
                var updatedInfo = await DevInfoHelper.TryGetUpdatedDeviceInformationAsync(deviceDisplay?.Id);
                if (updatedInfo is null)
                    return;
                string deviceId = updatedInfo.Id;

                // Debug: listar todos os sockets ativos
                Debug.WriteLine("Verificando conexões existentes:");
                foreach (var key in Class.Services.BluetoothConnectionService.ActiveSockets.Keys)
                    Debug.WriteLine($" - {key}");

                // Verifica se já existe qualquer perfil de áudio conectado
                bool isAudioConnected = Class.Services.BluetoothConnectionService.IsAnyProfileConnected(deviceId);
                if (isAudioConnected)
                {
                    Debug.WriteLine($"{updatedInfo.Name} já conectado a um perfil de áudio.");
                    return;
                }

                Debug.WriteLine("Tentando conexão...");

                bool connected = await Class.Services.BluetoothConnectionService.TryConnectAsync(updatedInfo);
                if (connected)
                {
                    _connectionService.StartConnectionWatcher(updatedInfo, 10);
                    Debug.WriteLine($"Conectado a {updatedInfo.Name}");
                }
                else
                {
                    Debug.WriteLine($"Falha ao conectar a {updatedInfo.Name}");
                }
            }
        }
    }
}
