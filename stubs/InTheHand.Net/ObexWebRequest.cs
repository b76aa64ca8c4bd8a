// Stand-in for 32feet.NET's OBEX Object Push client over loopback TCP (see Air.cs): CONNECT,
// PUT with Name, Length and Body / End-of-Body, DISCONNECT.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace InTheHand.Net
{
    /// <summary>
    /// Only four of 32feet.NET's status codes are named here. The real enum names many more, so any
    /// other answer shows as a bare number.
    /// </summary>
    [Flags]
    public enum ObexStatusCode
    {
        Continue = 0x10,
        OK = 0x20,
        BadRequest = 0x40,
        Final = 0x80,
    }

    public class ObexWebResponse
    {
        internal ObexWebResponse(ObexStatusCode statusCode)
        {
            StatusCode = statusCode;
        }

        public ObexStatusCode StatusCode { get; private set; }

        public void Close()
        {
        }
    }

    public class ObexWebRequest
    {
        private const byte Connect = 0x80, Disconnect = 0x81, Put = 0x02, Final = 0x80;
        private const byte Name = 0x01, Length = 0xC3, Body = 0x48, EndOfBody = 0x49;
        private const int OwnMaxPacket = 0x2000;
        private readonly Uri uri;
        private byte[] content = new byte[0];

        public ObexWebRequest(Uri requestUri)
        {
            uri = requestUri;
        }

        public void ReadFile(string fileName)
        {
            content = File.ReadAllBytes(fileName);
        }

        /// <summary>
        /// Pushes the file to the device named by the URI's host; the status is the device's
        /// answer to the last PUT.
        /// </summary>
        public ObexWebResponse GetResponse()
        {
            using (NetworkStream stream = new NetworkStream(Air.Connect(uri.Host), true))
            {
                byte[] answer = Exchange(stream, Connect, new byte[] { 0x10, 0x00, OwnMaxPacket >> 8, OwnMaxPacket & 0xFF });
                if (answer[0] != (byte)(ObexStatusCode.OK | ObexStatusCode.Final))
                    return new ObexWebResponse((ObexStatusCode)answer[0]);
                int maxPacket = (answer[5] << 8) | answer[6];

                MemoryStream headers = new MemoryStream();
                byte[] name = Encoding.BigEndianUnicode.GetBytes(Uri.UnescapeDataString(uri.AbsolutePath.TrimStart('/')) + "\0");
                WriteHeader(headers, Name, name, 0, name.Length);
                headers.WriteByte(Length);
                headers.Write(new byte[] { (byte)(content.Length >> 24), (byte)(content.Length >> 16), (byte)(content.Length >> 8), (byte)content.Length }, 0, 4);

                int sent = 0;
                byte code;
                do
                {
                    int chunk = Math.Min(content.Length - sent, maxPacket - 3 - (int)headers.Length - 3);
                    bool last = sent + chunk == content.Length;
                    WriteHeader(headers, last ? EndOfBody : Body, content, sent, chunk);
                    sent += chunk;
                    code = Exchange(stream, last ? (byte)(Put | Final) : Put, headers.ToArray())[0];
                    headers.SetLength(0);
                }
                while (sent < content.Length && code == (byte)(ObexStatusCode.Continue | ObexStatusCode.Final));

                Exchange(stream, Disconnect, new byte[0]);
                return new ObexWebResponse((ObexStatusCode)code);
            }
        }

        private static void WriteHeader(MemoryStream headers, byte id, byte[] value, int offset, int count)
        {
            headers.WriteByte(id);
            headers.WriteByte((byte)((count + 3) >> 8));
            headers.WriteByte((byte)(count + 3));
            headers.Write(value, offset, count);
        }

        /// <summary>
        /// Sends one request packet and reads the whole response packet.
        /// </summary>
        private static byte[] Exchange(Stream stream, byte opcode, byte[] body)
        {
            byte[] packet = new byte[3 + body.Length];
            packet[0] = opcode;
            packet[1] = (byte)(packet.Length >> 8);
            packet[2] = (byte)packet.Length;
            body.CopyTo(packet, 3);
            stream.Write(packet, 0, packet.Length);

            byte[] response = ReadExactly(stream, 3);
            byte[] whole = new byte[(response[1] << 8) | response[2]];
            response.CopyTo(whole, 0);
            ReadExactly(stream, whole.Length - 3).CopyTo(whole, 3);
            return whole;
        }

        internal static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            for (int read = 0; read < count; )
            {
                int n = stream.Read(buffer, read, count - read);
                if (n == 0)
                    throw new IOException("The device closed the link.");
                read += n;
            }
            return buffer;
        }
    }
}
