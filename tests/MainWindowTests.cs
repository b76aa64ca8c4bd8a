/*
 * Drives the main window end to end on the shared UI thread from Ui, checking its device list,
 * status label, radio mode and saved history file. Each test writes a history file and builds the
 * form through Open, then clicks and selects, reading private controls back by reflection. Clicks
 * that raise a modal message box or file dialog are started with Ui.Post and answered with
 * Ui.Answer or Ui.ChooseFile, since a blocking Ui.Run would wait on the dialog. Each test closes
 * the window at its end.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace BluetoothManager.Tests
{
    public class MainWindowTests
    {
        /// <summary>
        /// Default saved history with one device, whose Scanner row and address reappear in several
        /// assertions.
        /// </summary>
        private const string History = "<Devices><Device><Name>Scanner</Name><Address>00803A1B2C09</Address></Device></Devices>";

        static MainWindowTests()
        {
            Bench.Init();
        }

        /// <summary>
        /// The main window as Program starts it, over the given saved history.
        /// </summary>
        private static FrmMainBT Open(string history = History)
        {
            // The history is written before the form is constructed, so the window built next
            // starts from exactly this content.
            File.WriteAllText(Bench.DataXml, history);
            return Ui.Run(() =>
            {
                FrmMainBT form = new FrmMainBT();
                form.Show();
                return form;
            });
        }

        /// <summary>
        /// Flattens each row to "name|address" from its first two subitems, so the header row reads
        /// "HistoryRecord| " with a single-space address.
        /// </summary>
        private static string[] Rows(FrmMainBT form)
        {
            return Ui.Run(() => Ui.Field<ListView>(form, "lstDevices").Items.Cast<ListViewItem>()
                .Select(i => i.SubItems[0].Text + "|" + i.SubItems[1].Text).ToArray());
        }

        /// <summary>
        /// The assertions after each call rely on the selection having already updated the message
        /// label and action buttons.
        /// </summary>
        private static void Select(FrmMainBT form, string name)
        {
            Ui.Run(() =>
            {
                ListViewItem item = Ui.Field<ListView>(form, "lstDevices").Items.Cast<ListViewItem>().First(i => i.Text == name);
                item.Focused = true;
                item.Selected = true;
            });
        }

        private static string Message(FrmMainBT form)
        {
            return Ui.Run(() => Ui.Field<Label>(form, "lblMsg").Text);
        }

        private static bool ActionsEnabled(FrmMainBT form)
        {
            return Ui.Run(() => new[] { "btnSendFile", "btnPrint", "btnSendData" }.All(b => Ui.Field<Button>(form, b).Enabled));
        }

        private static void Search(FrmMainBT form)
        {
            Ui.Click(form, "btnSearch");
        }

        private static void CloseQuietly(Form form)
        {
            Ui.Run(() => form.Close());
        }

        [Fact]
        public void StartListsSavedHistoryUnderHeaderInDeviceLanguageWithRadioConnectable()
        {
            FrmMainBT form = Open();
            Assert.Equal(new[] { "HistoryRecord| ", "Scanner|00803A1B2C09" }, Rows(form));
            Assert.Equal("ScanDevices", Ui.Run(() => Ui.Field<Button>(form, "btnSearch").Text));
            Assert.Equal(Win32Bluetooth.RadioMode.BTH_CONNECTABLE, RadioMode());
            // The hint is polled for up to ten seconds because it need not be shown as soon as
            // Show returns.
            Ui.WaitFor(() => Message(form) == "Press the Enter key to pop-up shortcut menu!", 10000);
            CloseQuietly(form);
        }

        [Fact]
        public void StartWithBrokenHistoryStartsAfresh()
        {
            FrmMainBT form = Open("<Devices><Device><Name>Half</Name></Device></Devices>");
            Assert.Empty(Rows(form));
            // "<Devices>" is nine characters, so this checks the file was rewritten with a root
            // element even though the broken entry, a device without an address, gave no rows.
            Assert.Equal("<Devices>", File.ReadAllText(Bench.DataXml).Trim().Substring(0, 9));
            CloseQuietly(form);
        }

        [Fact]
        public void SearchListsDevicesInRangeThenHistory()
        {
            FrmMainBT form = Open();
            Search(form);
            // Devices found by the search come first, then the header row and the saved history
            // below it.
            Assert.Equal(new[] { "Printer|" + Bench.Printer, "Phone|" + Bench.Phone, "Silent|" + Bench.Silent, "HistoryRecord| ", "Scanner|00803A1B2C09" }, Rows(form));
            Assert.Equal("The search found  3 pieces of devices", Message(form));
            CloseQuietly(form);
        }

        [Fact]
        public void SearchWithoutRadioSaysSo()
        {
            FrmMainBT form = Open();
            // The radio is restored in finally so later tests still have one even if the search
            // throws.
            Bench.NoRadio(true);
            try
            {
                Search(form);
            }
            finally
            {
                Bench.NoRadio(false);
            }
            Assert.Equal("The device does not have Bluetooth,Please confirm!", Message(form));
            // Only the header and the saved Scanner row remain, since the failed search adds
            // nothing.
            Assert.Equal(2, Rows(form).Length);
            CloseQuietly(form);
        }

        [Fact]
        public void SelectingDeviceEnablesActionsButHeaderDoesNot()
        {
            FrmMainBT form = Open();
            // Posted rather than run because the click opens a modal message box, which Ui.Answer
            // then reads and dismisses.
            Ui.Post(() => Ui.Field<MenuItem>(form, "menuPrint").PerformClick());
            Assert.Equal("Please select a device!", Ui.Answer());

            Select(form, "Scanner");
            Assert.Equal("Devices:Scanner  Address:00803A1B2C09", Message(form));
            Assert.True(ActionsEnabled(form));

            // The header row leaves the actions disabled, and the menu treats it as no selection.
            Select(form, "HistoryRecord");
            Assert.False(ActionsEnabled(form));
            Ui.Post(() => Ui.Field<MenuItem>(form, "menuFile").PerformClick());
            Assert.Equal("Please select a device!", Ui.Answer());
            CloseQuietly(form);
        }

        [Fact]
        public void SendFilePushesFileByObexAndShowsStatus()
        {
            string file = Path.Combine(Bench.Folder, "photo.bin");
            // Each byte is its index cast to byte, so 3000 bytes repeat 0 to 255, with byte 256
            // being 0 again.
            byte[] content = Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(file, content);
            FrmMainBT form = Open();
            Search(form);
            Select(form, "Phone");

            Ui.Post(() => Ui.Field<MenuItem>(form, "menuFile").PerformClick());
            Ui.ChooseFile(file);
            // Answering Yes to the confirmation naming the file starts the send; the next box
            // shows the status.
            Assert.Contains("photo.bin", Ui.Answer(DialogResult.Yes));
            Assert.Equal("OK, Final", Ui.Answer());
            Assert.Equal(content, File.ReadAllBytes(Path.Combine(Bench.Inbox, "photo.bin")));

            Select(form, "Silent");
            Ui.Post(() => Ui.Click(form, "btnSendFile"));
            Ui.ChooseFile(file);
            Ui.Answer(DialogResult.Yes);
            // The failure message names the OBEX URI with the device address in lower case.
            Assert.Equal("File send failed! obex://" + Bench.Silent.ToLowerInvariant() + "/photo.bin", Ui.Answer());
            CloseQuietly(form);
        }

        [Fact]
        public void DeleteRemovesRowAndHistoryEntry()
        {
            FrmMainBT form = Open();
            Select(form, "Scanner");
            Ui.Post(() => Ui.Field<MenuItem>(form, "menuDelete").PerformClick());
            Assert.Equal("Confirm the device Scanner(00803A1B2C09)  removal?", Ui.Answer(DialogResult.Yes));
            Ui.WaitFor(() => Rows(form).Length == 1);
            Assert.False(XmlUtility.DevicesRecord.ContainsKey("00803A1B2C09"));
            CloseQuietly(form);
        }

        [Fact]
        public void ClosePowersRadioOffAndSavesHistoryWithThisSessionsDevices()
        {
            FrmMainBT form = Open();
            Search(form);
            Select(form, "Printer");
            Ui.Post(() => Ui.Click(form, "btnPrint"));
            FrmPrintBT print = null;
            // The print window is searched for among open forms because btnPrint opens it itself;
            // the lambda stores the match while polling.
            Ui.WaitFor(() => (print = Application.OpenForms.OfType<FrmPrintBT>().FirstOrDefault()) != null);
            Ui.Click(print, "btnConn");
            Ui.Run(() => print.Close());

            CloseQuietly(form);
            // Closing the main window must switch the radio off and save history holding both the
            // old Scanner entry and the printer used this session.
            Assert.Equal(Win32Bluetooth.RadioMode.BTH_POWER_OFF, RadioMode());
            string saved = File.ReadAllText(Bench.DataXml);
            Assert.Contains("<Address>" + Bench.Printer + "</Address>", saved);
            Assert.Contains("<Address>00803A1B2C09</Address>", saved);
        }

        private static Win32Bluetooth.RadioMode RadioMode()
        {
            Win32Bluetooth.RadioMode mode;
            Win32Bluetooth.BthGetMode(out mode);
            return mode;
        }
    }
}
