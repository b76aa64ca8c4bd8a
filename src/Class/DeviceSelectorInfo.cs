/*
 * Option entries for choosing how devices are enumerated: a labeled selector string with a device
 * class and kind, or a labeled set of kinds.
 */
using Windows.Devices.Enumeration;

namespace BluetoothManager.Class
{
    public class DeviceSelectorInfo
    {
        public string DisplayName { get; set; }

        public string Selector { get; set; }

        /// <summary>
        /// An entry that sets only a name and selector keeps these defaults.
        /// </summary>
        public DeviceClass DeviceClassSelector { get; set; } = DeviceClass.All;

        public DeviceInformationKind Kind { get; set; } = DeviceInformationKind.Unknown;
    }

    public struct DeviceInformationKindChoice
    {
        public string DisplayName { get; set; }

        public DeviceInformationKind[] DeviceInformationKinds { get; set; }
    }
}
