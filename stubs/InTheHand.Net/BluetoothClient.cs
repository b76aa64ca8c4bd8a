// Stand-in for 32feet.NET's BluetoothClient over loopback TCP (see Air.cs).
using System;
using System.Net.Sockets;

namespace InTheHand.Net.Sockets
{
    public class BluetoothDeviceInfo
    {
        internal BluetoothDeviceInfo(string name, BluetoothAddress address)
        {
            DeviceName = name;
            DeviceAddress = address;
        }

        public string DeviceName { get; private set; }

        public BluetoothAddress DeviceAddress { get; private set; }
    }

    public class BluetoothClient : IDisposable
    {
        private Socket socket;
        private NetworkStream stream;

        /// <summary>
        /// The devices that the air file lists.
        /// </summary>
        public BluetoothDeviceInfo[] DiscoverDevices()
        {
            // No inquiry runs. Every device in the air file is returned whether or not it listens,
            // unlike 32feet.NET, which returns the devices an inquiry finds.
            return Air.Devices().ConvertAll(d => new BluetoothDeviceInfo(d.Name, new BluetoothAddress(AddressBytes(d.Address)))).ToArray();
        }

        public void Connect(BluetoothEndPoint remoteEP)
        {
            // The end point's service GUID is ignored here. 32feet.NET uses it to find the remote
            // service.
            socket = Air.Connect(remoteEP.Address.ToString());
        }

        public bool Connected
        {
            get { return socket != null && socket.Connected; }
        }

        public Socket Client
        {
            get { return socket; }
        }

        public NetworkStream GetStream()
        {
            return stream ?? (stream = new NetworkStream(socket, true));
        }

        public void Close()
        {
            if (socket != null)
                socket.Close();
            socket = null;
            stream = null;
        }

        public void Dispose()
        {
            Close();
        }

        /// <summary>
        /// Twelve hex digits, most significant first, as six bytes least significant first.
        /// </summary>
        private static byte[] AddressBytes(string address)
        {
            byte[] bytes = new byte[6];
            for (int i = 0; i < 6; i++)
                bytes[i] = Convert.ToByte(address.Substring(10 - 2 * i, 2), 16);
            return bytes;
        }
    }
}
