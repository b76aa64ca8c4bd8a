// Stand-in for the air between this device and the Bluetooth devices in range: the settings
// file named by BLUETOOTH_AIR lists each device's address, the loopback host:port where it
// listens, and its name. The Windows CE stand-in reads the local radio from the same file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace InTheHand.Net
{
    internal class Air
    {
        internal string Address;
        internal string Name;
        internal IPEndPoint EndPoint;

        /// <summary>
        /// The devices in range, from the lines "device ADDRESS HOST:PORT NAME".
        /// </summary>
        internal static List<Air> Devices()
        {
            List<Air> devices = new List<Air>();
            string path = Environment.GetEnvironmentVariable("BLUETOOTH_AIR");
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return devices;
            foreach (string line in File.ReadAllLines(path))
            {
                string[] words = line.Trim().Split(new[] { ' ', '\t' }, 4, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length < 4 || words[0] != "device")
                    continue;
                int colon = words[2].LastIndexOf(':');
                devices.Add(new Air
                {
                    Address = words[1].ToUpperInvariant(),
                    EndPoint = new IPEndPoint(IPAddress.Parse(words[2].Substring(0, colon)), int.Parse(words[2].Substring(colon + 1))),
                    Name = words[3],
                });
            }
            return devices;
        }

        /// <summary>
        /// Opens a link to the device with this address; an unknown address or a device that does
        /// not listen fails with a SocketException, as a Bluetooth connect does.
        /// </summary>
        internal static Socket Connect(string address)
        {
            Air device = Devices().Find(d => string.Equals(d.Address, address, StringComparison.OrdinalIgnoreCase));
            if (device == null)
                throw new SocketException((int)SocketError.HostUnreachable);
            Socket socket = new Socket(device.EndPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                socket.Connect(device.EndPoint);
            }
            catch
            {
                socket.Close();
                throw;
            }
            return socket;
        }
    }
}
