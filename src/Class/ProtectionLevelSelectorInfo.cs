using Windows.Devices.Enumeration;

namespace BluetoothManager.Class
{
    public class ProtectionLevelSelectorInfo
    {
        /// <summary>
        /// Label shown in the selector; it does not affect the protection level.
        /// </summary>
        public string DisplayName { get; set; }

        public DevicePairingProtectionLevel ProtectionLevel { get; set; }
    }

    /// <summary>
    /// Provides a set of protection level options for selecting device pairing protection.
    /// </summary>
    /// <remarks>Use the properties of this class to access predefined protection level choices, such as Default,
    /// None, Encryption, and EncryptionAndAuthentication. Each property returns a ProtectionLevelSelectorInfo instance
    /// representing the corresponding protection level. This class is typically used when configuring device pairing
    /// settings that require specific levels of security.</remarks>
    public class ProtectionSelectorChoices
    {
        // Predefined protection levels for selection
        public static ProtectionLevelSelectorInfo Default => new ProtectionLevelSelectorInfo { DisplayName = "Default", ProtectionLevel = DevicePairingProtectionLevel.Default };
        /// <summary>
        /// Each property builds a new instance on every read, so two reads never return the same
        /// reference. Compare choices by ProtectionLevel, not by object identity.
        /// </summary>
        public static ProtectionLevelSelectorInfo None => new ProtectionLevelSelectorInfo { DisplayName = "None", ProtectionLevel = DevicePairingProtectionLevel.None };
        public static ProtectionLevelSelectorInfo Encryption => new ProtectionLevelSelectorInfo { DisplayName = "Encryption", ProtectionLevel = DevicePairingProtectionLevel.Encryption };
        public static ProtectionLevelSelectorInfo EncryptionAndAuthentication => new ProtectionLevelSelectorInfo { DisplayName = "Encryption and authentication", ProtectionLevel = DevicePairingProtectionLevel.EncryptionAndAuthentication };
    }
}
