using System.IO;
using System.IO.Ports;
using System.Windows.Forms;
using InTheHand.Net.Sockets;
using Xunit;

namespace BluetoothManager.Tests
{
    public class DataWindowTests
    {
        static DataWindowTests()
        {
            Bench.Init();
        }

        private static frmSendBT Open(bool socket, string name = "Phone", string address = Bench.Phone)
        {
            return Ui.Run(() =>
            {
                frmSendBT form = new frmSendBT(name, address);
                form.Show();
                Ui.Field<RadioButton>(form, socket ? "rbsocket" : "rbport").Checked = true;
                return form;
            });
        }

        private static string Text(frmSendBT form, string control)
        {
            return Ui.Run(() => Ui.Field<Control>(form, control).Text);
        }

        private static void Send(frmSendBT form, string hex)
        {
            Ui.Run(() => Ui.Field<TextBox>(form, "txtSend").Text = hex);
            Ui.Click(form, "btnsend");
        }

        [Fact]
        public void SocketModeSendsHexAndShowsEchoAsHex()
        {
            frmSendBT form = Open(true);
            // The click is posted rather than run because the warning box blocks until it is
            // answered. Ui.Answer then supplies the box's text for the comparison.
            Ui.Post(() => Ui.Click(form, "btnsend"));
            Assert.Equal("设备未连接", Ui.Answer());

            Ui.Click(form, "btnconn");
            Assert.Equal("Disconnection", Text(form, "btnconn"));
            // Clears what the Phone kept from earlier links, so the check that follows sees only
            // this send.
            Bench.Received(Bench.Phone);
            // Spaces and lower case are accepted in the hex. The device echoes the three bytes,
            // and txtRe shows them joined as 012AFF.
            Send(form, "01 2A ff");
            Ui.WaitFor(() => Text(form, "txtRe") == "012AFF");
            Assert.Equal(new byte[] { 0x01, 0x2A, 0xFF }, Bench.Received(Bench.Phone));

            Ui.Click(form, "btnconn");
            Assert.Equal("Connection", Text(form, "btnconn"));

            // Disconnecting after a switch to serial mode still releases the socket link.
            Ui.Click(form, "btnconn");
            Ui.Run(() => Ui.Field<RadioButton>(form, "rbport").Checked = true);
            Ui.Click(form, "btnconn");
            Assert.Null(Ui.Field<BluetoothClient>(form, "client"));
            Ui.Run(() => Ui.Field<RadioButton>(form, "rbsocket").Checked = true);
            // Reconnecting in socket mode shows that a fresh link works once the old client was
            // released.
            Ui.Click(form, "btnconn");
            Assert.Equal("Disconnection", Text(form, "btnconn"));
            Send(form, "7E");
            Ui.WaitFor(() => Text(form, "txtRe") == "7E");
            Ui.Run(() => form.Close());
        }

        [Fact]
        public void SerialModeWithNoPortThatOpensStaysNotConnected()
        {
            // Silent has no listener behind its port, so the connect fails and the button keeps
            // its Connection text.
            frmSendBT form = Open(false, "Silent", Bench.Silent);
            Ui.Click(form, "btnconn");
            Assert.Equal("Connection", Text(form, "btnconn"));
            Ui.Post(() => Ui.Click(form, "btnsend"));
            Assert.Equal("设备未连接", Ui.Answer());
            Ui.Run(() => form.Close());
        }

        [Fact]
        public void SerialModeOpensVirtualPortAndDeliversBytes()
        {
            frmSendBT form = Open(false);
            // Baud index 0 and parity index 1 are expected to give 9600 and Odd, which are checked
            // on the port once it opens.
            Ui.Run(() => Ui.Field<ComboBox>(form, "cmbbd").SelectedIndex = 0);
            Ui.Run(() => Ui.Field<ComboBox>(form, "cmbparity").SelectedIndex = 1);
            Ui.Click(form, "btnconn");
            Assert.Equal(9600, Ui.Field<SerialPort>(form, "serialPort").BaudRate);
            Assert.Equal(Parity.Odd, Ui.Field<SerialPort>(form, "serialPort").Parity);
            Assert.Equal("Disconnection", Text(form, "btnconn"));
            Assert.StartsWith("/dev/pts/", Text(form, "txtCom"));
            Bench.Received(Bench.Phone);
            Send(form, "A1B2");
            // Serial bytes reach the device through a bridge thread. The test therefore waits for
            // the device's kept file to appear before reading it.
            Ui.WaitFor(() => File.Exists(Path.Combine(Bench.Inbox, Bench.Phone + ".bin")));
            Assert.Equal(new byte[] { 0xA1, 0xB2 }, Bench.Received(Bench.Phone));

            Ui.Click(form, "btnconn");
            Assert.Equal("Connection", Text(form, "btnconn"));
            // Disconnecting also empties the port name box.
            Assert.Equal("", Text(form, "txtCom"));
            Ui.Run(() => form.Close());
        }

        [Fact]
        public void SuspendClosesConnectionAndResumeConnectsAgain()
        {
            frmSendBT form = Open(true);
            Ui.Click(form, "btnconn");
            // Suspend should make the window drop its link on its own, and "on" should make it
            // reconnect. Both changes arrive asynchronously, so the test waits for each instead of
            // asserting at once.
            Bench.PostPower("suspend");
            Ui.WaitFor(() => Text(form, "btnconn") == "Connection");
            Bench.PostPower("on");
            Ui.WaitFor(() => Text(form, "btnconn") == "Disconnection");
            Ui.Run(() => form.Close());
        }
    }
}
