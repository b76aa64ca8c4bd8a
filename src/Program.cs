/*
 * Starts the application by running the Bluetooth manager window until it closes.
 */
using System;
using System.Windows.Forms;

namespace BluetoothManager
{
    static class Program
    {
        [MTAThread]
        static void Main()
        {
            Application.Run(new FrmMainBT());
        }
    }

}
