/*
 * Tracks the battery percentage of one Bluetooth LE device and raises a change notification when
 * it changes. ConnectAsync opens the device, searches its GATT services for the standard Battery
 * Level characteristic and reads it. If that fails, it falls back to the Windows device-property
 * value and then to a static cache of the last valid readings. StartMonitoring runs a timer that
 * repeats the read, and each valid GATT reading retunes the timer period. ConnectAsync calls
 * Dispose before opening a different device id, and Dispose stops the timer, so StartMonitoring
 * has to be called again after connecting.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using Windows.Storage.Streams;

namespace BluetoothManager.Class.ViewModels
{
    /// <summary>
    /// Keeps one device connection and its battery-level characteristic; BatteryLevel is 0 when no
    /// reading is known, otherwise 1 to 100. The timer callback and ConnectAsync can both write
    /// BatteryLevel with no locking; the static cache is a concurrent dictionary.
    /// </summary>
    public class BluetoothBatteryMonitor : BindableBase, INotifyPropertyChanged, IDisposable
    {
        private BluetoothLEDevice bluetoothLEDevice = null;
        private GattCharacteristic batteryCharacteristic;
        private int batteryLevel = 0;
        private Timer batteryTimer = null;
        /// <summary>
        /// Public field with no notification; DeviceInfo below reads through it and yields null
        /// while it is unset.
        /// </summary>
        public DeviceInformationDisplay DeviceInfoDisplay;
        public bool IsMonitoring { get; private set; } = false;
        public DeviceInformation DeviceInfo => DeviceInfoDisplay?.DeviceInformation;
        /// <summary>
        /// StartMonitoring overwrites this, and each valid GATT reading can replace it with 5, 15
        /// or 30.
        /// </summary>
        private int refreshInterval = 10; // segundos, padrão
        /// <summary>
        /// Static, so every monitor instance shares it, keyed by device id. Only values 1 to 100
        /// are stored, so a lookup miss means "no reading known" and returns 0.
        /// </summary>
        private static readonly ConcurrentDictionary<string, int> CachedBatteryLevels = new ConcurrentDictionary<string, int>();
        private static readonly Guid BATTERY_SERVICE_UUID = Guid.Parse("0000180F-0000-1000-8000-00805f9b34fb");
        /// <summary>
        /// The Bluetooth SIG Battery Level characteristic, whose value's first byte is the charge
        /// percentage. It is matched in every service the device exposes.
        /// </summary>
        private static readonly Guid BATTERY_LEVEL_UUID = Guid.Parse("00002A19-0000-1000-8000-00805f9b34fb");
        
        public BluetoothBatteryMonitor()
        {
            batteryTimer = null;
            bluetoothLEDevice = null;
        }

        /// <summary>
        /// The setter only raises PropertyChanged when the value really changes. For example,
        /// writing 80 twice notifies once.
        /// </summary>
        public int BatteryLevel
        {
            get => batteryLevel;
            private set
            {
                if (batteryLevel != value)
                {
                    batteryLevel = value;
                    OnPropertyChanged(nameof(BatteryLevel));
                }
            }
        }

        /// <summary>
        /// Returns true only when a non-zero level ended up in BatteryLevel. A false result with
        /// BatteryLevel above 0 can happen on exceptions, where the cached value is still loaded.
        /// </summary>
        public async Task<bool> ConnectAsync(string deviceId)
        {
            try
            {
                // Verificar se o device atual ainda é válido
                if (bluetoothLEDevice != null && bluetoothLEDevice.DeviceId == deviceId)
                {
                    // Same device already open: the connection state is reported without reading
                    // the battery again.
                    return bluetoothLEDevice.ConnectionStatus == BluetoothConnectionStatus.Connected;
                }

                // Limpar conexão anterior
                Dispose();
                
                bluetoothLEDevice = await BluetoothLEDevice.FromIdAsync(deviceId);
                
                if (bluetoothLEDevice != null && bluetoothLEDevice.ConnectionStatus == BluetoothConnectionStatus.Connected)
                {
                    // This search also does the reads itself and sets BatteryLevel, so the check
                    // that follows only inspects the result.
                    batteryCharacteristic = await FindBatteryCharacteristicAsync(bluetoothLEDevice);
                    
                    if (batteryCharacteristic != null)
                    {
                        return BatteryLevel > 0;
                    }
                }
                
                // Se não encontrar GATT, buscar da propriedade
                BatteryLevel = await GetBatteryFromPropertiesAsync(deviceId);
                // The property path accepts 0 as a value, which makes this false. For example, a
                // property of 0 with no cache entry gives BatteryLevel 0 and false.
                return BatteryLevel > 0;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"Error in ConnectAsync: {ex.Message}");
                
                // Usar o valor em cache como fallback
                BatteryLevel = GetCachedBatteryLevel(deviceId);
                return false;
            }
        }

        /// <summary>
        /// Stops at the first characteristic whose UUID matches, in enumeration order. It returns
        /// null when GATT enumeration fails or no characteristic matches.
        /// </summary>
        private async Task<GattCharacteristic> FindBatteryCharacteristicAsync(BluetoothLEDevice device)
        {
            try
            {
                var servicesResult = await device.GetGattServicesAsync();
                if (servicesResult.Status == GattCommunicationStatus.Success)
                {
                    foreach (var service in servicesResult.Services)
                    {
                        var characteristicsResult = await service.GetCharacteristicsAsync();
                        if (characteristicsResult.Status == GattCommunicationStatus.Success)
                        {
                            foreach (var characteristic in characteristicsResult.Characteristics)
                            {
                                if (characteristic.Uuid == BATTERY_LEVEL_UUID)
                                {
                                    // Ler nível inicial imediatamente
                                    try
                                    {
                                        var result = await characteristic.ReadValueAsync();
                                        if (result.Status == GattCommunicationStatus.Success && result.Value != null)
                                        {
                                            var reader = DataReader.FromBuffer(result.Value);
                                            byte level = reader.ReadByte();
                                            // A GATT reading of 0 is treated as unknown and left
                                            // out, so BatteryLevel and the cache keep their
                                            // previous values.
                                            if (level > 0 && level <= 100 && level != 255)
                                            {
                                                BatteryLevel = level;
                                                CacheBatteryLevel(device.DeviceId, level);
                                                // During ConnectAsync the timer has already been
                                                // disposed, so this call only changes
                                                // refreshInterval.
                                                UpdateTimerIntervalBasedOnBattery(level);
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        System.Console.WriteLine($"Leitura inicial falhou: {ex.Message}");
                                    }
                                    // Second read right after the first one, through this device's
                                    // characteristic; if it fails, it falls back to properties or
                                    // cache and may overwrite the level that was just set.
                                    batteryCharacteristic = characteristic;
                                    await AdaptiveReadBatteryLevelAsync();
                                    return characteristic;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"Erro em FindBatteryCharacteristicAsync: {ex.Message}");
            }
            
            return null;
        }

        // Método público para buscar bateria da propriedade
        public async Task<int> GetBatteryFromPropertiesAsync(string deviceId)
        {
            try
            {
                var deviceInfo = await DevInfoHelper.TryGetUpdatedDeviceInformationAsync(deviceId);
                if (deviceInfo?.Properties != null && 
                    deviceInfo.Properties.TryGetValue("System.Devices.BatteryLifePercent", out var batteryObj))
                {
                    int battery = 0;
                    
                    if (batteryObj is int intValue && intValue >= 0 && intValue <= 100)
                    {
                        battery = intValue;
                        CacheBatteryLevel(deviceId, battery);
                        return battery;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"Error in GetBatteryFromPropertiesAsync: {ex.Message}");
            }
            
            return GetCachedBatteryLevel(deviceId);
        }

        /// <summary>
        /// Used both by the timer and right after the characteristic is found. It writes
        /// BatteryLevel on every path: from GATT, from properties or cache, or from cache after an
        /// exception.
        /// </summary>
        private async Task AdaptiveReadBatteryLevelAsync()
        {
            try
            {
                if (batteryCharacteristic != null)
                {
                    var result = await batteryCharacteristic.ReadValueAsync();
                    if (result.Status == GattCommunicationStatus.Success && result.Value != null)
                    {
                        DataReader reader = DataReader.FromBuffer(result.Value);
                        byte level = reader.ReadByte();
                        
                        if (level > 0 && level <= 100 && level != 255)
                        {
                            BatteryLevel = level;
                            // bluetoothLEDevice can be nulled by Dispose on another thread while a
                            // timer read is still running. In that case this throws, and the catch
                            // block falls back to the cache.
                            CacheBatteryLevel(bluetoothLEDevice.DeviceId, level);
                            UpdateTimerIntervalBasedOnBattery(level);
                            return;
                        }
                    }
                }
                
                // Fallback para propriedades se GATT falhar
                BatteryLevel = await GetBatteryFromPropertiesAsync(bluetoothLEDevice?.DeviceId ?? "");
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"Error in AdaptiveReadBatteryLevelAsync: {ex.Message}");
                BatteryLevel = GetCachedBatteryLevel(bluetoothLEDevice?.DeviceId ?? "");
            }
        }

        private void UpdateTimerIntervalBasedOnBattery(int level)
        {
            // Higher charge polls less often. For example, 72 gives 30 s, 40 gives 15 s and 12
            // gives 5 s.
            var newInterval = level >= 50 ? 30 : level >= 30 ? 15 : 5;
            if (newInterval != refreshInterval)
            {
                refreshInterval = newInterval;
                // A due time of 0 makes the timer fire again at once. A read at 72 while the
                // period is 10 s therefore triggers an immediate extra read, followed by reads
                // every 30 s.
                batteryTimer?.Change(0, newInterval * 1000);
            }
        }

        /// <summary>
        /// Replaces any running timer and fires the first read immediately. The async lambda runs
        /// as a fire-and-forget callback, so a read slower than the period can overlap the next
        /// one.
        /// </summary>
        public void StartMonitoring(int intervalSeconds = 10)
        {
            refreshInterval = intervalSeconds;
            batteryTimer?.Dispose();
            batteryTimer = new Timer(async _ => 
            {
                await AdaptiveReadBatteryLevelAsync();
            }, null, 0, refreshInterval * 1000);
            IsMonitoring = true;
        }

        public void StopMonitoring()
        {
            batteryTimer?.Dispose();
            batteryTimer = null;
            IsMonitoring = false;
        }

        public void Dispose()
        {
            // The timer is stopped before the device is released, so no new callback starts on a
            // disposed device. A read already in flight can still finish, though.
            StopMonitoring();
            bluetoothLEDevice?.Dispose();
            bluetoothLEDevice = null;
            batteryCharacteristic = null;
        }

        private static void CacheBatteryLevel(string deviceId, int level)
        {
            // Empty ids and out-of-range levels, including 0, are ignored, so a good reading is
            // never replaced by "unknown".
            if (!string.IsNullOrEmpty(deviceId) && level > 0 && level <= 100)
            {
                CachedBatteryLevels[deviceId] = level;
            }
        }

        private static int GetCachedBatteryLevel(string deviceId)
        {
            // Missing ids return 0, which the rest of the class treats as no known reading.
            return CachedBatteryLevels.TryGetValue(deviceId, out int level) ? level : 0;
        }
    }
}
