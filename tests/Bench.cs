using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Devices;

namespace BluetoothManager.Tests
{
    /// <summary>
    /// The air that the tests run in: this device's radio, its power pipe, two devices that the
    /// stand-in device program serves and one in range that does not answer.
    /// </summary>
    static class Bench
    {
        public const string Printer = "00803A1B2C01", Phone = "00803A1B2C02", Silent = "00803A1B2C03";
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "bluetooth-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly string Inbox = Path.Combine(Folder, "inbox");
        public static readonly string Air = Path.Combine(Folder, "air.conf");
        public static readonly string Power = Path.Combine(Folder, "power");
        public static readonly string DataXml = Path.Combine(Path.GetDirectoryName(typeof(FrmMainBT).Assembly.Location), "data.xml");
        private static readonly string withRadio;

        static Bench()
        {
            // The device language, as the main window reads it before it opens the others.
            Common.GetLanguageType();
            Directory.CreateDirectory(Folder);
            withRadio = "local 0019880A5B01\npower " + Power + "\n"
                + "device " + Printer + " 127.0.0.1:" + FreePort() + " Printer\n"
                + "device " + Phone + " 127.0.0.1:" + FreePort() + " Phone\n";
            File.WriteAllText(Air, withRadio);
            Environment.SetEnvironmentVariable("BLUETOOTH_AIR", Air);
            DeviceServer.Start(Inbox);
            withRadio += "device " + Silent + " 127.0.0.1:" + FreePort() + " Silent\n";
            File.WriteAllText(Air, withRadio);
        }

        public static void Init()
        {
        }

        /// <summary>
        /// Takes this device's radio away (true) or gives it back.
        /// </summary>
        public static void NoRadio(bool none)
        {
            File.WriteAllText(Air, none ? withRadio.Substring(withRadio.IndexOf('\n') + 1) : withRadio);
        }

        public static void PostPower(string state)
        {
            using (FileStream pipe = new FileStream(Power, FileMode.Open, FileAccess.Write))
            {
                byte[] line = Encoding.ASCII.GetBytes(state + "\n");
                pipe.Write(line, 0, line.Length);
            }
        }

        /// <summary>
        /// What the device with this address has received over plain links, and forgets it.
        /// </summary>
        public static byte[] Received(string address)
        {
            string kept = Path.Combine(Inbox, address + ".bin");
            if (!File.Exists(kept))
                return new byte[0];
            byte[] bytes = File.ReadAllBytes(kept);
            File.Delete(kept);
            return bytes;
        }

        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
