// Stand-in for the remote Bluetooth devices in range: listens where the air file (BLUETOOTH_AIR)
// says each device listens. A link that opens with OBEX CONNECT is served as Object Push and the
// object is stored in the inbox folder; the bytes of any other link are printed in hex, appended
// to INBOX/ADDRESS.bin and echoed back.
//
//   mono Devices.exe INBOX
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using InTheHand.Net;

namespace Devices
{
    /// <summary>
    /// A link is taken as OBEX only by peeking its first byte for 0x80, the CONNECT opcode. A real
    /// device picks the service by the channel the link opens on, not by the bytes sent.
    /// </summary>
    public class DeviceServer
    {
        private readonly string inbox;

        public static void Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: mono Devices.exe INBOX   (devices from the air file named by BLUETOOTH_AIR)");
                Environment.Exit(2);
            }
            Start(args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        private DeviceServer(string inbox)
        {
            this.inbox = inbox;
        }

        /// <summary>
        /// Starts listening for every device in the air file.
        /// </summary>
        public static void Start(string inbox)
        {
            Directory.CreateDirectory(inbox);
            DeviceServer server = new DeviceServer(inbox);
            foreach (Air device in Air.Devices())
            {
                TcpListener listener = new TcpListener(device.EndPoint);
                listener.Start();
                Console.WriteLine("{0} {1} listens on {2}", device.Address, device.Name, device.EndPoint);
                Air d = device;
                new Thread(() => server.Accept(listener, d.Address)) { IsBackground = true }.Start();
            }
        }

        private void Accept(TcpListener listener, string address)
        {
            try
            {
                while (true)
                {
                    Socket link = listener.AcceptSocket();
                    new Thread(() => Serve(link, address)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
            }
        }

        private void Serve(Socket link, string address)
        {
            try
            {
                byte[] first = new byte[1];
                bool obex = link.Receive(first, 1, SocketFlags.Peek) == 1 && first[0] == 0x80;
                using (NetworkStream stream = new NetworkStream(link, true))
                {
                    if (obex)
                        ServeObex(stream, address);
                    else
                        Echo(stream, address);
                }
            }
            catch (Exception)
            {
            }
        }

        private void Echo(NetworkStream stream, string address)
        {
            byte[] buffer = new byte[4096];
            int n;
            while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                Console.WriteLine("{0} <- {1}", address, BitConverter.ToString(buffer, 0, n).Replace("-", " "));
                using (FileStream kept = new FileStream(Path.Combine(inbox, address + ".bin"), FileMode.Append))
                    kept.Write(buffer, 0, n);
                stream.Write(buffer, 0, n);
            }
        }

        /// <summary>
        /// OBEX Object Push server.
        /// </summary>
        private void ServeObex(NetworkStream stream, string address)
        {
            const int maxPacket = 0x400;
            string name = null;
            MemoryStream body = new MemoryStream();
            int opcode;
            while ((opcode = stream.ReadByte()) >= 0)
            {
                byte[] length = ObexWebRequest.ReadExactly(stream, 2);
                byte[] packet = ObexWebRequest.ReadExactly(stream, ((length[0] << 8) | length[1]) - 3);
                if (opcode == 0x80)
                {
                    Reply(stream, 0xA0, 0x10, 0x00, maxPacket >> 8, maxPacket & 0xFF);
                }
                else if (opcode == 0x02 || opcode == 0x82)
                {
                    for (int i = 0; i < packet.Length; )
                    {
                        int id = packet[i];
                        int size = (id & 0xC0) == 0xC0 ? 5 : (id & 0xC0) == 0x80 ? 2 : (packet[i + 1] << 8) | packet[i + 2];
                        if (id == 0x01)
                            name = Encoding.BigEndianUnicode.GetString(packet, i + 3, size - 3).TrimEnd('\0');
                        else if (id == 0x48 || id == 0x49)
                            body.Write(packet, i + 3, size - 3);
                        i += size;
                    }
                    if (opcode == 0x02)
                    {
                        Reply(stream, 0x90);
                    }
                    else
                    {
                        string file = Path.Combine(inbox, Path.GetFileName(name ?? "object"));
                        File.WriteAllBytes(file, body.ToArray());
                        Console.WriteLine("{0} received {1} ({2} bytes)", address, file, body.Length);
                        body.SetLength(0);
                        Reply(stream, 0xA0);
                    }
                }
                else if (opcode == 0x81)
                {
                    Reply(stream, 0xA0);
                    return;
                }
                else
                {
                    // Every opcode other than CONNECT, PUT and DISCONNECT gets 0xC0, Bad Request
                    // with the final bit set. This includes GET, SETPATH and ABORT, which a real
                    // Object Push server handles.
                    Reply(stream, 0xC0);
                }
            }
        }

        private static void Reply(Stream stream, params int[] packet)
        {
            byte[] bytes = new byte[packet.Length + 2];
            bytes[0] = (byte)packet[0];
            bytes[1] = (byte)(bytes.Length >> 8);
            bytes[2] = (byte)bytes.Length;
            for (int i = 1; i < packet.Length; i++)
                bytes[i + 2] = (byte)packet[i];
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
