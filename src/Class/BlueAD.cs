/*
 * Mutable record of a device's identifier, voice and music support, battery level, connection
 * state and preferred profile.
 */
namespace BluetoothManager.Class
{
    internal class BlueAD
    {
        public string? Id { get; set; }
        public bool SupportsVoice { get; set; }
        public bool SupportsMusic { get; set; }
        public int BatteryLevel { get; set; }
        public bool IsConnected { get; set; }
        public string? PreferredProfile { get; set; }
    }
}
