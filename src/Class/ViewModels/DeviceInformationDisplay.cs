/*
 * Wraps a Windows DeviceInformation as a bindable WPF view model for one Bluetooth device. The
 * constructor stores the device and starts loading its glyph image and refreshing its connection
 * status, without waiting for either. It also forwards ConnectionStatusInformation's
 * ConnectionStatus changes as this object's own ConnectionStatus notification. Most displayed
 * values, such as Name, IsConnected, CanPair and ButtonText, are computed on each read from
 * DeviceInformation, so they change only when Update applies a watcher update and raises
 * notifications for them. Pairing and watcher state are cached in fields that Update or
 * UpdatePairingStatusAsync refresh.
 */
using BluetoothManager.Class.Bass;
using BluetoothManager.Class.Helpers;
using BluetoothManager.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using Windows.ApplicationModel.Activation;
using Windows.Devices.Enumeration;
using Windows.Devices.HumanInterfaceDevice;

namespace BluetoothManager.Class.ViewModels
{
    public class DeviceInformationDisplay : BindableBase, INotifyPropertyChanged
    {
        /// <summary>
        /// Cached values read by IsPaired and IsWatcherRunning; Update and UpdatePairingStatusAsync
        /// write these fields directly, bypassing the setters, and then raise the notifications
        /// themselves.
        /// </summary>
        private bool isPaired;
        private bool _isConnecting;
        private bool _isAudioCapable;
        private bool isWatcherRunning;
        public ConnectionStatusInformation ConnectionStatusInformation { get; set; }
        public BluetoothBatteryMonitor BatteryMonitor { get; private set; }  // Instância do novo monitor de bateria
        public ConnectButton ConnectButtonInstance { get; private set; } = new ConnectButton();
        public PairingPanel PairingPanelInstance { get; set; } = new PairingPanel();
        public BattIcon BattIconInstance { get; private set; } = new BattIcon();
        private DeviceWatcherHelper deviceWatcherHelper = new DeviceWatcherHelper();
        /// <summary>
        /// Starts collapsed; Update makes it Visible only for a device that is unpaired but can
        /// pair.
        /// </summary>
        private Visibility isPairing = Visibility.Collapsed;

        public DeviceInformationDisplay(DeviceInformation devInfo)
        {
            // DeviceInformation must be assigned before UpdateGlyphBitmapImage, whose synchronous
            // part runs at once and calls GetGlyphThumbnailAsync on it.
            DeviceInformation = devInfo;
            Id = devInfo.Id;
            isPaired = devInfo.Pairing.IsPaired;
            UpdateGlyphBitmapImage();
            // Agora passamos o DeviceInformation para o ConnectionStatusInformation
            this.ConnectionStatusInformation = new ConnectionStatusInformation(devInfo);
            // Adicionando o evento para monitorar as mudanças no ConnectionStatus
            this.ConnectionStatusInformation.PropertyChanged += (s, e) =>
            {
                // Only ConnectionStatus changes are forwarded; the handler is attached before the
                // refresh below starts.
                if (e.PropertyName == nameof(ConnectionStatusInformation.ConnectionStatus))
                {
                    OnPropertyChanged(nameof(ConnectionStatus)); // Propaga a mudança de ConnectionStatus
                }
            };
            // The returned Task is not awaited, so the constructor returns before the status is
            // known, and ConnectionStatus shows whatever ConnectionStatusInformation holds until
            // then.
            InitializeConnectionStatusAsync();
         }
        private async Task InitializeConnectionStatusAsync()
        {
            await this.ConnectionStatusInformation.UpdateConnectionStatusAsync();
            // Raised after the refresh completes so that bindings read the refreshed string.
            OnPropertyChanged(nameof(ConnectionStatus)); // Notifica a alteração para WPF
        }


        // Existing properties and methods...
        public DeviceInformationKind Kind => DeviceInformation.Kind;
        public string Id { get; private set; }
        public bool CanPair => DeviceInformation.Pairing.CanPair;
        /// <summary>
        /// The property value is cast to bool?, so a null value reads as false.
        /// </summary>
        public bool IsConnectable => ((bool?)DeviceInformation.Properties["System.Devices.Aep.Bluetooth.Le.IsConnectable"]).GetValueOrDefault();
        public string Status { get; set; }
        public BitmapImage GlyphBitmapImage { get; private set; }
        public IReadOnlyDictionary<string, object> Properties => DeviceInformation.Properties;

        // New implemented properties...
        public DeviceInformation DeviceInformation { get; private set; }
        public bool IsPaired
        {
            get => isPaired;
            set
            {
                if (isPaired != value)
                {
                    isPaired = value;
                    OnPropertyChanged(nameof(IsPaired));
                }
            }
        }
        private ConnectionStatusInformation connectionStatus { get; set; }

        public string ConnectionStatus
        {
            get
            {
                return ConnectionStatusInformation != null ? ConnectionStatusInformation.ConnectionStatus : "Desconhecido";
            }
        }

        /// <summary>
        /// Resolves a display name in order: DeviceInformation.Name, then the first non-blank
        /// string among the listed property keys, then a label built from the device address, then
        /// one built from the Id, and finally a fixed label.
        /// </summary>
        public string Name
        {
            get
            {
                // Tenta obter o nome principal diretamente da propriedade Name do DeviceInformation
                string name = DeviceInformation.Name;
                if (!string.IsNullOrWhiteSpace(name))
                    return name;

                // Lista de propriedades alternativas a tentar caso a primeira falhe
                string[] possibleKeys = {
        "System.ItemNameDisplay",
        "System.Name",
        "System.DeviceInterface.Bluetooth.DeviceName",
        "System.Devices.Aep.DeviceAddress",
        "System.Devices.Aep.Bluetooth.Le.Address",
        "System.Devices.Aep.ContainerId"
    };

                // Itera pelas chaves alternativas e tenta obter um nome válido
                foreach (var key in possibleKeys)
                {
                    // Values that are missing, not strings, or only whitespace are skipped.
                    if (this.Properties.TryGetValue(key, out object value) && value is string val && !string.IsNullOrWhiteSpace(val))
                    {
                        return val;
                    }
                }

                // Se ainda assim não encontrou, tenta pelo endereço (MAC address parcial)
                if (this.Properties.TryGetValue("System.Devices.Aep.DeviceAddress", out object addr) && addr is string address)
                {
                    // Keeps the last four characters; an address of four or fewer characters is
                    // used whole.
                    string shortAddr = address.Length > 4 ? address.Substring(address.Length - 4) : address;
                    return $"Desconhecido ({shortAddr})";
                }

                // Último recurso: usar o Id com sufixo
                var fallback = DeviceInformation.Id;
                if (!string.IsNullOrEmpty(fallback))
                {
                    // An Id ending in "ab12" gives "Dispositivo Bluetooth LE (ab12)"; an empty or
                    // null Id falls through to the fixed label.
                    var shortId = fallback.Length > 4 ? fallback.Substring(fallback.Length - 4) : fallback;
                    return $"Dispositivo Bluetooth LE ({shortId})";
                }

                return "Dispositivo Bluetooth LE";
            }
        }
        public bool IsConnecting
        {
            // Unlike IsPaired, this setter raises PropertyChanged even when the value is
            // unchanged; IsAudioCapable behaves the same way.
            get => _isConnecting; set
            {
                _isConnecting = value;
                OnPropertyChanged(nameof(IsConnecting));

            }
        } // Novo campo para a mensagem de connecting

        public bool IsAudioCapable
        {
            get => _isAudioCapable; set { _isAudioCapable = value; OnPropertyChanged(nameof(IsAudioCapable)); }
        }

        public bool IsConnected
        {
            // Read from the property bag on every access: false when DeviceInformation is null,
            // the key is absent, or the value is not a bool. Bindings see a change only when
            // Update raises IsConnected.
            get
            {
                // Verifica a propriedade System.Devices.Aep.IsConnected
                if (DeviceInformation?.Properties.TryGetValue("System.Devices.Aep.IsConnected", out object isConnected) == true
                    && isConnected is bool connected)
                {
                    return connected;
                }
                return false; // Padrão caso a propriedade não esteja disponível
            }
        }

        public String ButtonText
        {
            // Derived from IsConnected, so it is refreshed by the ButtonText notification in
            // Update rather than by any setter.
            get => IsConnected ? "Desconectar" : "Conectar";

        }
        // This method, now part of your class, asynchronously updates the bitmap image.
        private async void UpdateGlyphBitmapImage()
        {
            // async void means the constructor cannot await this, so failures are caught here; on
            // failure GlyphBitmapImage stays null and only a console message is written.
            try
            {
                using var glyphThumbnail = await DeviceInformation.GetGlyphThumbnailAsync();
                using var glyphStream = glyphThumbnail.AsStreamForRead();
                var glyphBitmapImage = new BitmapImage();

                using (var memoryStream = new MemoryStream())
                {
                    // The thumbnail is copied into memory so that the copy can be decoded on the
                    // UI thread.
                    await glyphStream.CopyToAsync(memoryStream);
                    // Rewinds after the copy; otherwise the decoder would start at the end of the
                    // stream and find no data.
                    memoryStream.Seek(0, SeekOrigin.Begin);

                    // Need to ensure it's loaded on the main UI thread.
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        glyphBitmapImage.BeginInit();
                        glyphBitmapImage.StreamSource = memoryStream;
                        // OnLoad decodes the whole image during EndInit, which is required because
                        // memoryStream is disposed when the using block ends.
                        glyphBitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                        glyphBitmapImage.EndInit();
                        // Freezing makes the image read-only and usable from any thread, since the
                        // assignment below may run off the UI thread.
                        glyphBitmapImage.Freeze();
                    });
                }

                this.GlyphBitmapImage = glyphBitmapImage;
                OnPropertyChanged(nameof(GlyphBitmapImage)); // Notify UI to update the image
            }
            catch (Exception ex)
            {
                // Handle errors here, such as logging the exception or updating the UI to reflect the error
                Console.WriteLine("Erro ao atualizar a imagem: " + ex.Message);
            }
        }
        public bool IsWatcherRunning
        {
            get => isWatcherRunning;
            set
            {
                if (isWatcherRunning != value)
                {
                    isWatcherRunning = value;
                    OnPropertyChanged(nameof(this.IsWatcherRunning));
                }
            }
        }
        public Visibility IsPairing
        {
            get => isPairing;
            set
            {
                if (isPairing != value)
                {
                    isPairing = value;
                    OnPropertyChanged(nameof(IsPairing));
                }
            }
        }
        /// <summary>
        /// Reads pairing and watcher state on a thread-pool thread, then raises both notifications
        /// after the await.
        /// </summary>
        public async Task UpdatePairingStatusAsync()
        {
            await Task.Run(() =>
            {
                isPaired = this.DeviceInformation.Pairing.IsPaired;
                isWatcherRunning = this.deviceWatcherHelper.IsWatcherRunning();
            });

            OnPropertyChanged(nameof(IsWatcherRunning));
            OnPropertyChanged(nameof(IsPaired));
        }
        /// <summary>
        /// Applies a DeviceWatcher update to the wrapped DeviceInformation first, so that the
        /// pairing, property and connection values read below reflect it. It then re-derives
        /// IsPairing and notifies WPF of every displayed property.
        /// </summary>
        public void Update(DeviceInformationUpdate update)
        {
            {
                this.DeviceInformation.Update(update);
                isPaired = DeviceInformation.Pairing.IsPaired;
                isWatcherRunning = this.deviceWatcherHelper.IsWatcherRunning();
                ConnectionStatusInformation.UpdateConnectionStatus();

                // Visibility update
                if (DeviceInformation.Pairing != null && !DeviceInformation.Pairing.IsPaired && DeviceInformation.Pairing.CanPair)
                {
                    // Example: an unpaired device with CanPair true shows the pairing panel; a
                    // paired device, or one that cannot pair, hides it.
                    IsPairing = Visibility.Visible;
                }
                else
                {
                    IsPairing = Visibility.Collapsed;
                }

                // Notify WPF UI of property changes if necessary
                OnPropertyChanged(nameof(Id)); // Notify property has changed
                OnPropertyChanged(nameof(Kind)); // If Kind is being used in the UI
                OnPropertyChanged(nameof(Name)); // Notify name has changed
                OnPropertyChanged(nameof(Status)); // If Status is being used in the UI   
                OnPropertyChanged(nameof(CanPair)); // If CanPair is being used in the UI
                OnPropertyChanged(nameof(IsPaired));
                // IsPairing's setter already raised this if the value changed; this call raises it
                // in every case.
                OnPropertyChanged(nameof(IsPairing));
                OnPropertyChanged(nameof(IsConnected));
                OnPropertyChanged(nameof(IsConnecting));
                OnPropertyChanged(nameof(IsConnectable));
                OnPropertyChanged(nameof(IsAudioCapable));
                OnPropertyChanged(nameof(DeviceInformation));
                OnPropertyChanged(nameof(IsWatcherRunning));
                OnPropertyChanged(nameof(ConnectionStatus));
                OnPropertyChanged(nameof(Properties));
                OnPropertyChanged(nameof(ButtonText));
            }
        }

    }
}
