/*
 * Wraps the Windows CE Bluetooth driver calls for the local radio: reading its address, reading
 * and switching its mode, and listing nearby devices through an InTheHand BluetoothClient. Each
 * method is static and stands alone. Exceptions from the P/Invoke calls are caught in the address
 * and open paths, while Close and SearchBluetooth let them through.
 */
using System.Runtime.InteropServices;
using InTheHand.Net.Sockets;
using InTheHand.Net.Ports;

namespace BluetoothManager
{
    public static class Win32Bluetooth
    {

        public enum RadioMode
        {
            BTH_POWER_OFF = 0x00,BTH_CONNECTABLE = 0x01,BTH_DISCOVERABLE = 0x02
        }

        [DllImport("Btdrt.dll", SetLastError = true)]
        public static extern int BthReadLocalAddr(byte[] PBa);

        [DllImport("BthUtil.dll", SetLastError = true)]
        public static extern int BthGetMode(out RadioMode dwMode);

        [DllImport("BthUtil.dll", SetLastError = true)]
        public static extern int BthSetMode(RadioMode dwMode);
        /// <summary>
        /// 检测该设备是否存在蓝牙
        /// </summary>
        /// <returns></returns>
        public static bool ExistBluetooth()
        {
            // False for the empty string that GetDeviceAddress returns from its catch, or for the
            // all-zero text that the untouched zero-filled buffer produces.
            string strDeviceAddress = GetDeviceAddress();
            if (string.IsNullOrEmpty(strDeviceAddress) || strDeviceAddress == "00:00:00:00:00:00")
                return false;
            else
                return true;

        }

        /// <summary>
        /// 获取该设备中蓝牙模块的地址
        /// </summary>
        /// <returns></returns>
        public static string GetDeviceAddress()
        {
            // The driver writes a BT_ADDR, a 64-bit value whose top two bytes are zero.
            byte[] buf = new byte[8];
            string Addr = string.Empty;
            try
            {
                BthReadLocalAddr(buf);
                // Bytes 5 down to 1, then byte 0, are printed most significant first. A buffer of
                // 11 22 33 44 55 66 00 00 gives 66:55:44:33:22:11.
                for (int i = 5; i > 0; i--)
                {
                    Addr = Addr + buf[i].ToString("X2") + ":";
                }
                Addr += buf[0].ToString("X2");
                return Addr;
            }
            catch
            {
                return string.Empty;
            }
           
        }

        /// <summary>
        /// 打开蓝牙
        /// </summary>
        /// <returns></returns>
        public static bool Open()
        {
            try
            {
                RadioMode mode = RadioMode.BTH_POWER_OFF;
                BthGetMode(out mode);
                // Any mode other than connectable, including discoverable, is switched to
                // connectable. False is returned only when a call throws, such as with a
                // DllNotFoundException.
                if (mode != RadioMode.BTH_CONNECTABLE)
                    BthSetMode(RadioMode.BTH_CONNECTABLE);
                return true;
            }
            catch
            {
                return false;
            }
            
        }

        /// <summary>
        /// 关闭蓝牙
        /// </summary>
        public static void Close()
        {
            BthSetMode(RadioMode.BTH_POWER_OFF);
        }

        /// <summary>
        /// 获得搜索到的蓝牙设备集合
        /// </summary>
        /// <returns></returns>
        public static BluetoothDeviceInfo[] SearchBluetooth()
        {
            BluetoothClient client = new BluetoothClient();
            // DiscoverDevices blocks until the inquiry ends, and the client is disposed before the
            // array is returned.
            BluetoothDeviceInfo[] devices = client.DiscoverDevices();
            client.Dispose();
            return devices;
        }
    }
}
