// Stand-in for 32feet.NET's virtual COM port: a pseudo-terminal whose other side is bridged to
// the device's link over loopback TCP (see Air.cs). PortName is the terminal's path.
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;

namespace InTheHand.Net.Ports
{
    public class BluetoothSerialPort : IDisposable
    {
        private const int O_RDWR = 0x2, O_NOCTTY = 0x100;
        private readonly Socket socket;
        private readonly int master;
        private int slave;

        [DllImport("libc", SetLastError = true)]
        private static extern int posix_openpt(int flags);

        [DllImport("libc", SetLastError = true)]
        private static extern int grantpt(int fd);

        [DllImport("libc", SetLastError = true)]
        private static extern int unlockpt(int fd);

        [DllImport("libc")]
        private static extern IntPtr ptsname(int fd);

        [DllImport("libc", SetLastError = true)]
        private static extern int open(string path, int flags);

        [DllImport("libc", SetLastError = true)]
        private static extern IntPtr read(int fd, byte[] buffer, IntPtr count);

        [DllImport("libc", SetLastError = true)]
        private static extern IntPtr write(int fd, byte[] buffer, IntPtr count);

        [DllImport("libc")]
        private static extern int close(int fd);

        private BluetoothSerialPort(BluetoothEndPoint endPoint)
        {
            socket = Air.Connect(endPoint.Address.ToString());
            master = posix_openpt(O_RDWR | O_NOCTTY);
            if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0)
            {
                socket.Close();
                throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
            }
            PortName = Marshal.PtrToStringAnsi(ptsname(master));
            // Holding the terminal open keeps the bridge reading while no port is open on it.
            slave = open(PortName, O_RDWR | O_NOCTTY);
            new Thread(FromTerminal) { IsBackground = true }.Start();
            new Thread(FromDevice) { IsBackground = true }.Start();
        }

        public static BluetoothSerialPort CreateClient(BluetoothEndPoint endPoint)
        {
            return new BluetoothSerialPort(endPoint);
        }

        /// <summary>
        /// A pseudo-terminal cannot take a chosen name, so the port gets the terminal's path.
        /// </summary>
        public static BluetoothSerialPort CreateClient(string portName, BluetoothEndPoint endPoint)
        {
            return new BluetoothSerialPort(endPoint);
        }

        public string PortName { get; private set; }

        public IntPtr Handle
        {
            get { return new IntPtr(master); }
        }

        public void Close()
        {
            if (slave >= 0)
                close(slave);
            slave = -1;
            socket.Close();
        }

        public void Dispose()
        {
            Close();
        }

        private void FromTerminal()
        {
            byte[] buffer = new byte[4096];
            try
            {
                int n;
                // Ends once the link is closed, or no one holds the terminal open any more.
                while ((n = (int)read(master, buffer, new IntPtr(buffer.Length))) > 0)
                    socket.Send(buffer, 0, n, SocketFlags.None);
            }
            catch (Exception)
            {
            }
            finally
            {
                close(master);
            }
        }

        private void FromDevice()
        {
            byte[] buffer = new byte[4096];
            try
            {
                int n;
                while ((n = socket.Receive(buffer)) > 0)
                    write(master, buffer, new IntPtr(n));
            }
            catch (Exception)
            {
            }
        }
    }
}
