/*
 * Contract for connecting and disconnecting a device from its enumeration information, each
 * reporting success.
 */
using System.Threading.Tasks;
using Windows.Devices.Enumeration;

namespace BluetoothManager.Class
{
    public interface IDeviceConnector
    {
        Task<bool> TryConnectAsync(DeviceInformation deviceInfo);
        Task<bool> TryDisconnectAsync(DeviceInformation deviceInfo);
    }
}
