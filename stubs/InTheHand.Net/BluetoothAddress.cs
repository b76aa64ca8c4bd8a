// Stand-in for 32feet.NET's address and end point types (see Air.cs).
using System;
using System.Text;

namespace InTheHand.Net
{
    public class BluetoothAddress
    {
        private readonly byte[] bytes;

        /// <summary>
        /// Six bytes, least significant first.
        /// </summary>
        public BluetoothAddress(byte[] address)
        {
            bytes = (byte[])address.Clone();
        }

        /// <summary>
        /// Twelve upper-case hex digits, most significant first.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(12);
            for (int i = bytes.Length - 1; i >= 0; i--)
                sb.Append(bytes[i].ToString("X2"));
            return sb.ToString();
        }
    }

    public class BluetoothEndPoint
    {
        public BluetoothEndPoint(BluetoothAddress address, Guid service)
        {
            Address = address;
            Service = service;
        }

        public BluetoothAddress Address { get; private set; }

        public Guid Service { get; private set; }
    }
}

namespace InTheHand.Net.Bluetooth
{
    public static class BluetoothService
    {
        public static readonly Guid SerialPort = new Guid("00001101-0000-1000-8000-00805F9B34FB");
    }
}
