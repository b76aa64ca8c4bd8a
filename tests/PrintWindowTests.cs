/*
 * Exercises the print window for one device on the shared UI thread: connecting, loading templates
 * and files, sending text, and reacting to socket errors and power events. Each test shows the
 * form for a device from Bench, presses buttons through Ui, and reads the status label, text box
 * and private client field by reflection.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using InTheHand.Net.Sockets;
using Xunit;

namespace BluetoothManager.Tests
{
    public class PrintWindowTests
    {
        static PrintWindowTests()
        {
            Bench.Init();
        }

        private static FrmPrintBT Open()
        {
            return Ui.Run(() =>
            {
                FrmPrintBT form = new FrmPrintBT("Printer", Bench.Printer);
                form.Show();
                return form;
            });
        }

        private static string Status(FrmPrintBT form)
        {
            return Ui.Run(() => Ui.Field<Label>(form, "lblStatus2").Text);
        }

        private static string Content(FrmPrintBT form)
        {
            return Ui.Run(() => Ui.Field<TextBox>(form, "txtContent").Text);
        }

        [Fact]
        public void PrintSendsTemplateInGb2312WithThreeLineBreaks()
        {
            FrmPrintBT form = Open();
            Assert.Equal("Not connected", Status(form));
            Ui.Click(form, "btnConn");
            Assert.Equal("Connected", Status(form));

            // Template index 1 fills the text box with a preset starting with a centred title
            // line; index 2 clears it.
            Ui.Run(() => Ui.Field<ComboBox>(form, "cbxTemplate").SelectedIndex = 1);
            Assert.StartsWith("              车票              \n", Content(form));
            Ui.Run(() => Ui.Field<ComboBox>(form, "cbxTemplate").SelectedIndex = 2);
            Assert.Equal("", Content(form));

            string file = Path.Combine(Bench.Folder, "ticket.txt");
            File.WriteAllText(file, "Ticket 10");
            Ui.Post(() => Ui.Click(form, "btnOpenFile"));
            Ui.ChooseFile(file);
            Ui.WaitFor(() => Content(form) == "Ticket 10");
            Ui.Run(() => Ui.Field<TextBox>(form, "txtContent").Text = "车票 10");
            // This call's result is discarded; only the call after printing is compared.
            Bench.Received(Bench.Printer);
            Ui.Click(form, "btnPrint");
            // The printed bytes are the text in GB2312 followed by three CRLF pairs, compared once
            // the device's .bin file exists.
            byte[] expected = Encoding.GetEncoding("GB2312").GetBytes("车票 10\r\n\r\n\r\n");
            Ui.WaitFor(() => File.Exists(Path.Combine(Bench.Inbox, Bench.Printer + ".bin")));
            Assert.Equal(expected, Bench.Received(Bench.Printer));

            Ui.Run(() => form.Close());
            Assert.Null(Ui.Field<BluetoothClient>(form, "client"));
        }

        [Fact]
        public void SocketErrorResetsToNotConnectedAndPrintThenAsksToConnect()
        {
            FrmPrintBT form = Open();
            Ui.Click(form, "btnConn");
            // Shutting down the send side makes the next write fail, which is reported in a
            // message box and resets the window to not connected with Connect enabled.
            Ui.Field<BluetoothClient>(form, "client").Client.Shutdown(System.Net.Sockets.SocketShutdown.Send);
            Ui.Post(() => Ui.Click(form, "btnPrint"));
            Assert.Equal("请重新连接!", Ui.Answer());
            Ui.WaitFor(() => Status(form) == "Not connected");
            Assert.True(Ui.Run(() => Ui.Field<Button>(form, "btnConn").Enabled));

            Ui.Click(form, "btnConn");
            // A fully closed socket gives the plain request to connect instead.
            Ui.Field<BluetoothClient>(form, "client").Client.Close();
            Ui.Post(() => Ui.Click(form, "btnPrint"));
            Assert.Equal("Please connect", Ui.Answer());
            Ui.Run(() => form.Close());
        }

        [Fact]
        public void SuspendClosesConnectionAndResumeConnectsAgain()
        {
            FrmPrintBT form = Open();
            Ui.Click(form, "btnConn");
            // Suspend drops the connection and clears client; the later resume reconnects without
            // a click.
            Bench.PostPower("suspend");
            Ui.WaitFor(() => Status(form) == "Not connected");
            Assert.Null(Ui.Field<BluetoothClient>(form, "client"));
            Bench.PostPower("on");
            Ui.WaitFor(() => Status(form) == "Connected");
            Ui.Run(() => form.Close());
        }

        [Fact]
        public void ConnectToDeviceThatDoesNotAnswerStaysNotConnected()
        {
            FrmPrintBT form = Ui.Run(() =>
            {
                // Silent does not answer, so connecting fails and Print stays disabled.
                FrmPrintBT f = new FrmPrintBT("Silent", Bench.Silent);
                f.Show();
                return f;
            });
            Ui.Click(form, "btnConn");
            Assert.Equal("Not connected", Status(form));
            Assert.False(Ui.Run(() => Ui.Field<Button>(form, "btnPrint").Enabled));
            Ui.Run(() => form.Close());
        }
    }
}
