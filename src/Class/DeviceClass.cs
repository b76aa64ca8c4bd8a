/*
 * Lists three device categories; All, the first, is the default value.
 */
namespace BluetoothManager.Class
{
    public enum DeviceClass
    {
        All,
        Bluetooth,
        BluetoothLE
    }
}
