/*
 * Connects to one Bluetooth device, given by the name and address passed to the constructor, and
 * exchanges hex-entered bytes with it either through a virtual serial port bound to the device's
 * serial service or through a Bluetooth socket. Connection tears down any earlier link. In serial
 * mode it then creates a BluetoothSerialPort and opens the shared SerialPort on that port's name
 * with the settings read by SelectParity. In socket mode it connects a BluetoothClient and starts
 * ReceiveProc. Received bytes reach txtRe as hex through serialPort_DataReceived or ReceiveProc,
 * and btnsend_Click parses txtSend as hex and writes it. Power notifications close the link on
 * suspend and reconnect on power-on.
 */
using System;
using System.Text;
using System.Threading;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DorvaTor.ControlLib;
using InTheHand.Net.Sockets;
using InTheHand.Net.Ports;
using InTheHand.Net;

namespace BluetoothManager
{
    public partial class frmSendBT : Form
    {
        string strName = string.Empty;
        /// <summary>
        /// Parsed as hex into the bytes of the BluetoothAddress each time Connection runs; also
        /// shown in labName.
        /// </summary>
        string strAddress = string.Empty;
        /// <summary>
        /// Rebuilt on every connect attempt, always aimed at the device's serial port service.
        /// </summary>
        BluetoothEndPoint endPoint;
        /// <summary>
        /// Set only by StartConnect; while it is non-null StartConnect does nothing, and
        /// CloseConnection clears it.
        /// </summary>
        private Thread thConnection = null;
        /// <summary>
        /// Created once and reused across connects, so its DataReceived handler is attached only
        /// once, in the constructor.
        /// </summary>
        private SerialPort serialPort = new SerialPort();
        private BluetoothSerialPort bluetoothSerialPort = null;
        private bool connectPrint = false;
        /// <summary>
        /// Name of the COM port the serial link opens, taken from the created Bluetooth port or
        /// from the COM0 to COM9 probe.
        /// </summary>
        private string portName = string.Empty;
        private BluetoothClient client = null;
        /// <summary>
        /// True while the link is not closed for suspend, so one suspend closes it and one power-on
        /// reconnects; repeated notifications of the same state are ignored.
        /// </summary>
        bool IsOpenBluetooth = true;
        /// <summary>
        /// True selects serial mode; kept in step with the radio buttons and read both when
        /// connecting and when sending.
        /// </summary>
        bool IsSelectPort = true;
        /// <summary>
        /// Gates both receive paths and btnsend_Click; set only after a connect attempt finishes
        /// without an escaped exception.
        /// </summary>
        bool isConnect = false;
        Thread thrReceive = null;
        /// <summary>
        /// Loop condition of ReceiveProc, set when a socket link connects.
        /// </summary>
        bool isRun = false;
        static WorkCompleteHandler t;

        

        /// <summary>
        /// These defaults match the combo indices chosen in frmSendBT_Load and are overwritten by
        /// SelectParity before each serial open.
        /// </summary>
        System.IO.Ports.Parity tempParity = Parity.None;
        StopBits tempStopBits = StopBits.One;
        int tempbaudrate = 38400;
        int tempdatabits = 8;
        /// <summary>
        /// Holds at most 256 bytes per socket Read and is reused by every Read.
        /// </summary>
        byte[] receiveBuffer = new byte[256];
        System.IO.Stream clientStream = null;
        /// <summary>
        /// Used by ReceiveProc; serialPort_DataReceived declares its own local of the same name.
        /// </summary>
        int receivedCount = 0;
        string gpsinfo = string.Empty;
        /// <summary>
        /// Windows CE call that releases the device registration behind the virtual port's handle;
        /// used before Dispose when the link is closed.
        /// </summary>
        [DllImport("CoreDll.dll")]
        private static extern bool DeregisterDevice(IntPtr handle);

        /// <summary>
        /// labName shows the two values joined by a bar, for example "dev|00112233AABB".
        /// </summary>
        public frmSendBT(string strName, string strAddress)
        {
            InitializeComponent();
            ControlInit();
            serialPort.DataReceived += new SerialDataReceivedEventHandler(serialPort_DataReceived);
            this.strName = strName;
            this.strAddress = strAddress;
            labName.Text = strName + "|" + strAddress;
        }
        /// <summary>
        /// Picks Chinese or English text from Common.IsChinese; rbsocket keeps its designer text.
        /// </summary>
        private void ControlInit()
        {
            label1.Text = Common.IsChinese ? "发送" : "Send";
            label2.Text = Common.IsChinese ? "接收" : "Receive";
            labport.Text = Common.IsChinese ? "端口号:" : "ComPort";
            labbd.Text = Common.IsChinese ? "波特率:" : "BaudRate";
            labjy.Text = Common.IsChinese ? "校验位:" : "Parity";
            labdata.Text = Common.IsChinese ? "数据位:" : "DataBits";
            labstop.Text = Common.IsChinese ? "停止位:" : "StopBits";
            labsendtype.Text = Common.IsChinese ? "发送方式:" : "Send Type";
            rbport.Text = Common.IsChinese ? "串口" : "SerailPort";
            btnconn.Text = Common.IsChinese ? "连接" : "Connection";
            btnsend.Text = Common.IsChinese ? "发送" : "Send";
        }
        /// <summary>
        /// Called from the connection worker, so each combo is read on the UI thread through
        /// Invoke. Each index maps to a setting, and any index outside the listed ones, including
        /// -1 when nothing is selected, falls to the last branch. For example cmbbd index 2 gives
        /// 38400, while index -1 would give 115200. Exceptions are swallowed, leaving the earlier
        /// values in place.
        /// </summary>
        private void SelectParity()
        {
            try
            {
                this.cmbparity.Invoke(new EventHandler((s, e) =>
                {
                    if (this.cmbparity.SelectedIndex == 0)
                        this.tempParity = Parity.None;
                    else if (this.cmbparity.SelectedIndex == 1)
                        this.tempParity = Parity.Odd;
                    else if (this.cmbparity.SelectedIndex == 2)
                        this.tempParity = Parity.Even;
                    else if (this.cmbparity.SelectedIndex == 3)
                        this.tempParity = Parity.Mark;
                    else
                        this.tempParity = Parity.Space;
                }));
                this.cmbstopbit.Invoke(new EventHandler((s, e) =>
                {
                    if (this.cmbstopbit.SelectedIndex == 0)
                        this.tempStopBits = StopBits.One;
                    else if (this.cmbstopbit.SelectedIndex == 1)
                        this.tempStopBits = StopBits.OnePointFive;
                    else
                        this.tempStopBits = StopBits.Two;
                }));
                this.cmbbd.Invoke(new EventHandler((s, e) =>
                {
                    if (this.cmbbd.SelectedIndex == 0)
                        this.tempbaudrate = 9600;
                    else if (this.cmbbd.SelectedIndex == 1)
                        this.tempbaudrate = 19200;
                    else if (this.cmbbd.SelectedIndex == 2)
                        this.tempbaudrate = 38400;
                    else if (this.cmbbd.SelectedIndex == 3)
                        this.tempbaudrate = 57600;
                    else
                        this.tempbaudrate = 115200;
                }));
                this.cmbdatabits.Invoke(new EventHandler((s, e) =>
                {
                    if (this.cmbdatabits.SelectedIndex == 0)
                        this.tempdatabits = 5;
                    else if (this.cmbdatabits.SelectedIndex == 1)
                        this.tempdatabits = 6;
                    else if (this.cmbdatabits.SelectedIndex == 2)
                        this.tempdatabits = 7;
                    else
                        this.tempdatabits = 8;
                }));
            }
            catch { }
        }
        /// <summary>
        /// Runs on the serial port's event thread. It ignores data unless a link is up and the port
        /// is open.
        /// </summary>
        private void serialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (!isConnect)
                return;
            if (!serialPort.IsOpen)
            { return; }
            try
            {
                // The 200 ms wait lets more bytes arrive, so a reply is usually read and shown as
                // one chunk.
                Thread.Sleep(200);
                int receivedCount = serialPort.BytesToRead;
                byte[] buffer = new byte[receivedCount];
                if (receivedCount == 0)
                    return;
                // Reads everything buffered and replaces txtRe's text with it. For example bytes
                // 0x1F,0x0A become "1F 0A " and then "1F0A".
                serialPort.Read(buffer, 0, receivedCount);
                txtRe.Invoke(new System.EventHandler(delegate
               {
                   txtRe.Text = ByteArrayToHexString(buffer).Replace(" ", "");
               }));
            }
            catch (Exception ex)
            { }
        }
        /// <summary>
        /// Socket-mode reader on its own background thread. While isConnect is false it does not
        /// read and checks the flags again. A Read that returns 0 ends the thread.
        /// </summary>
        private void ReceiveProc()
        {
            try
            {
                while (isRun)
                {
                    if (isConnect)
                    {
                        // The stream is fetched from the current client on each pass, so it
                        // follows whatever client Connection last stored.
                        clientStream = client.GetStream();
                        receivedCount = clientStream.Read(receiveBuffer, 0, 256);
                        if (receivedCount == 0)
                            return;
                        byte[] tempdata = new byte[receivedCount];
                        // The data is copied because receiveBuffer is reused by the next Read while
                        // the Invoke may still be pending.
                        Array.Copy(receiveBuffer, tempdata, receivedCount);
                        // Display is marshalled to the UI thread, and each chunk replaces the
                        // previous text.
                        txtRe.Invoke(new System.EventHandler(delegate
                        {
                            txtRe.Text = ByteArrayToHexString(tempdata).Replace(" ", "");
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                // A read error ends the link.
                isConnect = false;
            }
        }
        /// <summary>
        /// Preselects 38400 baud, no parity, 8 data bits and 1 stop bit, matching the field
        /// defaults, then starts listening for power state changes.
        /// </summary>
        private void frmSendBT_Load(object sender, EventArgs e)
        {
            this.Text = Common.IsChinese ? "指令发送" : "Send Command";
            this.cmbbd.SelectedIndex = 2;
            this.cmbparity.SelectedIndex = 0;
            this.cmbdatabits.SelectedIndex = 3;
            this.cmbstopbit.SelectedIndex = 0;
            PowerNotifications.Instance.Start();
            PowerNotifications.Instance.EventNotification += new PowerNotifications.NotificationHandler(ManageConnection);
        }
        /// <summary>
        /// Closing is done on the UI thread through Invoke. Reconnecting goes through StartConnect,
        /// which starts a new Connection thread only when CloseConnection has cleared thConnection.
        /// </summary>
        private void ManageConnection(uint PowerStatus)
        {
            try
            {
                if (IsOpenBluetooth && PowerStatus == PowerNotifications.POWER_STATE_SUSPEND)
                {
                    IsOpenBluetooth = false;
                    this.Invoke(new EventHandler((s, e) =>
                    {
                        CloseConnection();
                    }));
                }
                else if (!IsOpenBluetooth && PowerStatus == PowerNotifications.POWER_STATE_ON)
                {
                    IsOpenBluetooth = true;
                    StartConnect();
                }
            }
            catch { }
        }
        /// <summary>
        /// Release runs inside an AsyncExecuteForm message. The power handler is removed first, so
        /// no reconnect starts while ports are being freed. Each port is closed before it is
        /// deregistered and disposed, errors are ignored, and a 500 ms pause follows.
        /// </summary>
        private void frmSendBT_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            AsyncExecuteForm.Instance.ShowMessage(Common.IsChinese ? "系统提示" : "System prompted",
                string.Empty,
                new WorkingHandler((AsyncExecuteForm exe) =>
                {
                    exe.ChangeMessage(Common.IsChinese ? "正在释放设备资源,请稍候..." : "devices resources are being released, please wait ...");
                    PowerNotifications.Instance.EventNotification -= new PowerNotifications.NotificationHandler(ManageConnection);
                    PowerNotifications.Instance.Stop();
                    try
                    {
                        if (serialPort != null)
                        {
                            if (serialPort.IsOpen)
                            {
                                serialPort.Close();
                            }
                        }
                        if (bluetoothSerialPort != null)
                        {
                            bluetoothSerialPort.Close();
                            DeregisterDevice(bluetoothSerialPort.Handle);
                            bluetoothSerialPort.Dispose();
                            bluetoothSerialPort = null;
                        }
                        if (client != null)
                        {
                            client.Close();
                            client.Dispose();
                            client = null;
                        }
                    }
                    catch (Exception ex)
                    { }
                    Thread.Sleep(500);
                }),
                null, true);
        }
        /// <summary>
        /// Marshals onto the UI thread and toggles: with no link it shows a progress message and
        /// runs the connect steps, otherwise it calls CloseConnection. The button text set at the
        /// end reflects which state it is in.
        /// </summary>
        private void Connection()
        {
            this.Invoke(new System.EventHandler(delegate
            {
                if (!isConnect)
                {
                    AsyncExecuteForm.Instance.ShowMessage(Common.IsChinese ? "系统提示" : "System prompted", string.Empty,
                        new WorkingHandler((AsyncExecuteForm exe) =>
                        {
                            exe.ChangeMessage(Common.IsChinese ? "正在初始化……" : "Loading...");
                            try
                            {
                                #region Step Close Serial
                                // Teardown releases both kinds, since the radio choice may have
                                // changed since the last connect.
                                if (serialPort != null)
                                {
                                    if (serialPort.IsOpen)
                                    {
                                        serialPort.Close();
                                    }
                                }
                                if (bluetoothSerialPort != null)
                                {
                                    bluetoothSerialPort.Close();
                                    bluetoothSerialPort.Dispose();
                                    bluetoothSerialPort = null;
                                }
                                if (client != null)
                                {
                                    client.Close();
                                    client.Dispose();
                                    client = null;
                                }
                                // A reader left from the last link is released, so a new one starts.
                                if (thrReceive != null)
                                {
                                    // Release of a leftover reader comes before any new reader
                                    // thread is created in socket mode.
                                    thrReceive.Abort();
                                    thrReceive = null;
                                }
                                #endregion End
                            }
                            catch (Exception ex)
                            { }
                            // The pauses of 1 s after teardown and 3 s before connecting keep each
                            // step apart in time.
                            Thread.Sleep(1000);
                            exe.ChangeMessage(Common.IsChinese ? "正在连接蓝牙,请稍候..." : "Are connecting to Bluetooth,Please wait...");
                            try
                            {
                                Thread.Sleep(3000);
                                #region Step Open Serial
                                byte[] bytes = ByteHexConvertUtility.StringToByteArray(strAddress, 0, strAddress.Length, true);
                                BluetoothAddress address = new BluetoothAddress(bytes);
                                endPoint = new BluetoothEndPoint(address, InTheHand.Net.Bluetooth.BluetoothService.SerialPort);
                                if (IsSelectPort)
                                {
                                    try
                                    {
                                        // Without a port name the library chooses the port. If
                                        // that throws, COM0 to COM9 are tried in turn with an
                                        // explicit name, and the first that succeeds is kept.
                                        bluetoothSerialPort =
                                        BluetoothSerialPort.CreateClient(endPoint);
                                        portName = bluetoothSerialPort.PortName;
                                    }
                                    catch (Exception ex)
                                    {
                                        exe.ChangeMessage(Common.IsChinese ? "内部错误，重新初始化……" : "Error!Loading……");
                                        string comname = string.Empty;
                                        //当自动分配失败时，自动检测可用串口并重新连接
                                        for (int i = 0; (i <= 9); i++)
                                        {
                                            comname = string.Format("COM{0}", i);
                                            try
                                            {
                                                bluetoothSerialPort = BluetoothSerialPort.CreateClient(comname, endPoint);
                                                portName = comname;
                                                break;
                                            }
                                            catch { }
                                        }
                                        // If no port name is known by this point, COM9 is used.
                                        if (string.IsNullOrEmpty(portName))
                                        {
                                            portName = "COM9";
                                        }
                                        Thread.Sleep(1500);
                                    }
                                    try
                                    {
                                        // Settings are read from the combos right before they are
                                        // applied, so the current picks take effect on each
                                        // connect.
                                        SelectParity();
                                        serialPort.PortName = portName;
                                        serialPort.BaudRate = tempbaudrate;
                                        serialPort.Parity = tempParity;
                                        serialPort.DataBits = tempdatabits;
                                        serialPort.StopBits = tempStopBits;
                                        // A blocked Write in btnsend_Click throws after 2000 ms,
                                        // and the error is shown there.
                                        serialPort.WriteTimeout = 2000;
                                        serialPort.Open();
                                        this.txtCom.Invoke(new System.EventHandler(delegate
                                        {
                                            this.txtCom.Text = serialPort.PortName;
                                        }));

                                    }
                                    catch (Exception ex)
                                    {
                                        exe.ChangeMessage(Common.IsChinese ? "串口初始化出错,正在尝试重新连接..." : "Port initialization failed, reconnecting now");
                                        string comname = string.Empty;
                                        // If opening the assigned port fails, the same settings
                                        // are retried on COM0 through COM9, stopping at the first
                                        // port that opens. If none opens, the error is shown.
                                        for (int i = 0; (i <= 9); i++)
                                        {
                                            comname = string.Format("COM{0}", i);
                                            try
                                            {
                                                SelectParity();
                                                serialPort.PortName = comname;
                                                serialPort.BaudRate = tempbaudrate;
                                                serialPort.Parity = tempParity;
                                                serialPort.DataBits = tempdatabits;
                                                serialPort.StopBits = tempStopBits;
                                                serialPort.WriteTimeout = 2000;
                                                serialPort.Open();
                                                break;
                                            }
                                            catch { }
                                        }
                                        Thread.Sleep(1500);
                                        // Rethrows the first open error to the outer catch, which
                                        // shows it.
                                        if (!serialPort.IsOpen)
                                            throw;
                                    }
                                }
                                else
                                {
                                    // Socket mode does not use a virtual COM port. Data is read by
                                    // ReceiveProc from the client stream.
                                    client = new BluetoothClient();
                                    // Blocks until the link is made or throws, which skips the
                                    // flag and button updates below.
                                    client.Connect(endPoint);
                                    if (client.Connected)
                                    {
                                        isConnect = true;
                                        isRun = true;
                                        // The reader thread is created as a background thread, so
                                        // it does not keep the process alive.
                                        if (thrReceive == null)
                                        {
                                            thrReceive = new Thread(new ThreadStart(ReceiveProc));
                                            thrReceive.IsBackground = true;
                                            thrReceive.Start();
                                        }
                                        else
                                        {
                                            thrReceive.Start();
                                        }
                                    }

                                }
                                // isConnect is set here in both modes once no exception has
                                // escaped, including after a serial retry that opened a port.
                                isConnect = true;
                                // The button now offers disconnection; the next click goes to the
                                // CloseConnection branch.
                                this.btnconn.Invoke(new System.EventHandler(delegate
                                {
                                    this.btnconn.Text = Common.IsChinese ? "断开" : "Disconnection";
                                }));
                                #endregion
                            }
                            catch (Exception ex)
                            {
                                // Any failure shows the message with the exception text for 3 s;
                                // isConnect stays as it was.
                                exe.ChangeMessage((Common.IsChinese ? "请重启程序或设备后重试! " : "Restart your device and  connection") + ex.Message);
                                Thread.Sleep(3000);
                            }
                        }),
                    new WorkCompleteHandler(delegate()
                    { }), true);
                }
                else
                {
                    CloseConnection();
                }
            }));
        }
        /// <summary>
        /// Runs Connection on a high-priority background thread; repeated calls are ignored until
        /// thConnection is cleared.
        /// </summary>
        private void StartConnect()
        {
            if (thConnection == null)
            {
                thConnection = new Thread(new ThreadStart(Connection));
                thConnection.IsBackground = true;
                thConnection.Priority = ThreadPriority.Highest;
                thConnection.Start();
            }
        }
        /// <summary>
        /// Releases the links of both kinds, whichever mode is selected now, then resets the UI.
        /// isConnect is cleared before the socket is closed, so the reader stops using the client.
        /// </summary>
        private void CloseConnection()
        {
            try
            {
                if (serialPort != null)
                {
                    if (serialPort.IsOpen)
                    {
                        serialPort.Close();
                    }
                }
                if (bluetoothSerialPort != null)
                {
                    bluetoothSerialPort.Close();
                    DeregisterDevice(bluetoothSerialPort.Handle);
                    bluetoothSerialPort.Dispose();
                    bluetoothSerialPort = null;
                }
                isConnect = false;
                if (client != null)
                {
                    client.Close();
                    client.Dispose();
                    client = null;
                }
                // Clearing thConnection lets a later power-on reconnect start a fresh Connection
                // thread.
                if (thrReceive != null)
                {
                    thrReceive.Abort();
                    thrReceive = null;
                }
                if (thConnection != null)
                    thConnection = null;
                // Invoke lets this run whether it is called from the UI thread or from the power
                // handler.
                this.btnconn.Invoke(new System.EventHandler(delegate
                {
                    this.btnconn.Text = Common.IsChinese ? "连接" : "Connection";
                }));
                this.txtCom.Invoke(new System.EventHandler(delegate
                {
                    this.txtCom.Text = "";
                }));
                isConnect = false;
            }
            catch (Exception ex)
            { }
        }
        /// 16进制字符串转换为16进制的字节数组  例如：1F 23 45 6C 转换为 1F 23 45 6C 的字节串数组
        public static byte[] HexStringToByteArray(String s)
        {
            // Spaces are removed, then each pair of characters is parsed as base 16. For example
            // "1F 23" becomes "1F23" and then {0x1F, 0x23}. A non-hex character throws
            // FormatException, and an odd count makes the last Substring throw; the callers catch
            // both.
            s = s.Replace(" ", "");

            byte[] buffer = new byte[s.Length / 2];
            for (int i = 0; i < s.Length; i += 2)
                buffer[i / 2] = Convert.ToByte(s.Substring(i, 2), 16);
            return buffer;
        }

        /// 将数据转换成十六进制
        private string ByteArrayToHexString(byte[] data)
        {
            // Each byte is written in base 16, padded to two digits and followed by one space,
            // then uppercased. For example {0x0A, 0xFF} gives "0A FF ". The callers strip the
            // spaces.
            StringBuilder sb = new StringBuilder(data.Length * 3);
            foreach (byte b in data)
                sb.Append(Convert.ToString(b, 16).PadLeft(2, '0').PadRight(3, ' '));
            return sb.ToString().ToUpper();
        }
        /// <summary>
        /// The same button connects or disconnects, depending on isConnect.
        /// </summary>
        private void btnconn_Click(object sender, EventArgs e)
        {
            Connection();
        }
        private void btnsend_Click(object sender, EventArgs e)
        {
            // Sending needs a finished connect in either mode.
            if (!isConnect)
            {
                MessageBox.Show("设备未连接");
                return;
            }
            if (IsSelectPort)
            {
                try
                {
                    if (this.txtSend.Text.Trim() == "")
                        return;
                    // In serial mode, empty input is ignored, and a 1 s wait comes before the hex
                    // bytes are written to the open port.
                    Thread.Sleep(1000);
                    byte[] command = HexStringToByteArray(this.txtSend.Text.Trim());
                    serialPort.Write(command, 0, command.Length);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
            else
            {
                try
                {
                    byte[] command = HexStringToByteArray(this.txtSend.Text.Trim());
                    // In socket mode, bytes go straight to the client's underlying socket; empty
                    // input gives a zero-length buffer.
                    client.Client.Send(command, 0, command.Length, System.Net.Sockets.SocketFlags.None);

                }
                catch (Exception ex)
                { MessageBox.Show(ex.Message); }
            }
        }
        /// <summary>
        /// Both radio handlers set IsSelectPort. A change affects sends at once and the link type
        /// at the next connect.
        /// </summary>
        private void rbport_CheckedChanged(object sender, EventArgs e)
        {
            if (rbport.Checked)
                IsSelectPort = true;
            else
                IsSelectPort = false;
        }
        /// <summary>
        /// Mirror of rbport_CheckedChanged, so whichever button raises the event leaves the flag in
        /// the same state.
        /// </summary>
        private void rbsocket_CheckedChanged(object sender, EventArgs e)
        {
            if (rbsocket.Checked)
                IsSelectPort = false;
            else
                IsSelectPort = true;
        }
    }
}
