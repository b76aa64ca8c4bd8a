/*
 * Connects to one Bluetooth device over its serial-port service and sends the text box contents to
 * it as GB2312 bytes. Connection runs its body on the UI thread through Invoke, passes a retry
 * loop to AsyncExecuteForm, and then sets the buttons and status label from whether client ended
 * up connected. On Load the form subscribes to PowerNotifications. A suspend closes the link, and
 * a later power-on starts a background thread that calls Connection again. Closing unsubscribes,
 * stops the notification thread and closes the client. The client field holds the link every
 * handler checks, and IsOpenBluetooth records whether a suspend has been handled.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using InTheHand.Net;
using InTheHand.Net.Ports;
using System.Threading;
using DorvaTor.ControlLib;
using System.Text;

namespace BluetoothManager
{
    public partial class FrmPrintBT : Form
    {
        /// <summary>
        /// Rebuilt on every connect attempt from strAddress, paired with the serial-port service
        /// class.
        /// </summary>
        private BluetoothEndPoint endPoint;
        private System.Windows.Forms.Button btnOpenFile;
        private System.Windows.Forms.TextBox txtContent;
        private System.Windows.Forms.Button btnPrint;
        private System.Windows.Forms.Button btnConn;
        #region 变量定义
        private string strName = string.Empty;
        private string strAddress = string.Empty;
        private System.Windows.Forms.Label lblName;
        private System.Windows.Forms.Label lblAddress;
        private System.Windows.Forms.Label lblPrompted;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.Label lblStatus2;
        /// <summary>
        /// Non-null once a reconnect thread has been started. StartConnection starts none while it
        /// is set, and CloseConnection clears it so the next power-on can start another.
        /// </summary>
        private Thread thConnection = null;
        /// <summary>
        /// The live link: null before the first connect and after CloseConnection. Print,
        /// Connection and the power handler all decide their state from client.Connected.
        /// </summary>
        private BluetoothClient client = null;
        private System.IO.Ports.SerialPort port = null;
        private BluetoothSerialPort bluetoothSerialPort = null;
        private bool connectPrint = false;
        private string portName = string.Empty;
        #endregion

        #region  构造函数
        public FrmPrintBT()
        {
            InitializeComponent();
            FormLanguage();

        }

        /// <summary>
        /// Runs the parameterless constructor first, so FormLanguage has already set the captions.
        /// The name and address captions are then rewritten with the values appended, and
        /// strAddress keeps the text that Connection parses on each attempt.
        /// </summary>
        public FrmPrintBT(string strName, string strAddress)
            : this()
        {
            this.strName = strName;
            this.strAddress = strAddress;
            lblName.Text = (Common.IsChinese ? "设备名称:" : "DevicesName:") + strName;
            lblAddress.Text = (Common.IsChinese ? "蓝牙地址:" : "BluetoothAddress:") + strAddress;
            lblStatus2.Text = Common.IsChinese ? "未连接" : "Not connected";
            lblStatus2.ForeColor = Color.Red;
            btnPrint.Enabled = false;
        }
        #endregion

        #region 蓝牙连接
        private void btnConn_Click(object sender, EventArgs e)
        {
            // Called on the UI thread, where the Invoke inside Connection runs its delegate
            // synchronously, so the form waits for the whole connect sequence.
            Connection();

        }
        #endregion

        #region 打印文件
        private void btnPrint_Click(object sender, EventArgs e)
        {
            try
            {

                // Both buttons are disabled during the send; finally turns Print back on only while
                // the link is up.
                btnPrint.Enabled = false;
                btnOpenFile.Enabled = false;
                if (client.Connected)
                {
                    // Three CRLF pairs follow the text, so "abc" is sent as 9 bytes. GB2312 gives
                    // each Chinese character two bytes and each ASCII character one.
                    string content = txtContent.Text + "\r\n\r\n\r\n";
                    byte[] cbyte = Encoding.GetEncoding("GB2312").GetBytes(content);
                    // Sends on the underlying socket directly, so a dropped link surfaces here as
                    // a SocketException rather than through client state.
                    client.Client.Send(cbyte, 0, cbyte.Length, System.Net.Sockets.SocketFlags.None);
                }
                else
                {
                    MessageBox.Show(Common.IsChinese ? "请先连接!" : "Please connect");
                }

            }
            catch (System.Net.Sockets.SocketException SE)
            {
                // A socket failure is treated as a lost link: the status returns to not connected
                // and Connect is enabled again so the user can reconnect.
                MessageBox.Show("请重新连接!");
                lblStatus2.Text = Common.IsChinese ? "未连接" : "Not connected";
                lblStatus2.ForeColor = Color.Red;
                btnConn.Enabled = true;
                btnPrint.Enabled = false;
                if (client != null)
                    client.Close();
            }
            catch (Exception ex)
            {
            MessageBox.Show((Common.IsChinese ? "打印失败！" : "print failed！") + ex.Message);
            }
            finally
            {
                // Recomputed from the link rather than restored, so Print stays off after a socket
                // failure has closed the client.
                btnPrint.Enabled = client != null && client.Connected;
                btnOpenFile.Enabled = true;
            }

        }
        #endregion

        #region 打开文件
        private void btnOpenFile_Click(object sender, EventArgs e)
        {
            System.Windows.Forms.OpenFileDialog openDialog = new OpenFileDialog();

            openDialog.InitialDirectory = "\\";
            openDialog.Filter = "text files (*.txt)|*.txt";
            openDialog.FilterIndex = 1;
            // Only .txt files are offered. The whole file replaces the text box content, including
            // the prompt text.
            if (openDialog.ShowDialog() == DialogResult.OK)
            {
                // Encoding.Default reads the file in the device code page.
                System.IO.StreamReader sr = new System.IO.StreamReader(openDialog.FileName, System.Text.Encoding.Default);
                string strContent = sr.ReadToEnd();
                sr.Close();
                txtContent.Text = strContent;
            }
        }
        #endregion

        #region 关闭窗口
        private void FrmPrintBT_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // Teardown runs as an AsyncExecuteForm callback so a progress message can be shown
                // while resources are released. If showing it throws, the catch still closes the
                // connection directly.
                AsyncExecuteForm exe = AsyncExecuteForm.Instance;
                string title = Common.IsChinese ? "系统提示" : "System prompted";
                string message = string.Empty;

                WorkingHandler callback = delegate(AsyncExecuteForm asyncExecute)
                {
                    asyncExecute.ChangeMessage(Common.IsChinese ? "正在释放设备资源,请稍候..." : "devices resources are being released, please wait ...");

                    // Unsubscribing before Stop and CloseConnection means a power event arriving
                    // from here on no longer reaches ManageConnection, so it cannot start a
                    // reconnect during teardown.
                    PowerNotifications.Instance.EventNotification -= new PowerNotifications.NotificationHandler(ManageConnection);
                    PowerNotifications.Instance.Stop();
                    try
                    {
                        CloseConnection();
                    }
                    catch (Exception)
                    {
                    }
                    Thread.Sleep(1000);
                };

                exe.ShowMessage(title, message, callback, null, true);
            }
            catch (Exception)
            {
                try
                {
                    CloseConnection();
                }
                catch
                {
                }
            }
        }
        #endregion

        #region 加载窗体执行程序
        private void FrmPrintBT_Load(object sender, System.EventArgs e)
        {

            // Start must run before any event can arrive. The handler then receives power states
            // on the notification thread, not on the UI thread.
            PowerNotifications.Instance.Start();
            //添加对开关蓝牙挂起后连接处理
            PowerNotifications.Instance.EventNotification += new PowerNotifications.NotificationHandler(ManageConnection);
        }
        #endregion
        #region Windows Message
        //处理对开关蓝牙挂起后连接处理
        private void ManageConnection(uint PowerStatus)
        {
            try
            {
                // Receives only POWER_STATE_SUSPEND or POWER_STATE_ON. IsOpenBluetooth makes each
                // transition act once: a suspend is handled only at start or after a handled
                // power-on, and a power-on only after a handled suspend.
                if (IsOpenBluetooth && PowerStatus == PowerNotifications.POWER_STATE_SUSPEND)
                {
                    IsOpenBluetooth = false;
                    // The client close and the UI controls are reached through Invoke because this
                    // handler runs on the notification thread.
                    this.Invoke(new EventHandler(delegate
                    {

                        CloseConnection();
                        this.lblStatus2.Text = Common.IsChinese ? "未连接" : "Not connected";
                        this.lblStatus2.ForeColor = Color.Red;
                        this.btnConn.Enabled = true;
                        this.btnPrint.Enabled = false;
                    }));
                }
                else if (!IsOpenBluetooth && PowerStatus == PowerNotifications.POWER_STATE_ON)
                {
                    IsOpenBluetooth = true;
                    // Reconnects from a new background thread, which in turn marshals Connection
                    // onto the UI thread.
                    StartConnection();
                }
            }
            catch
            { }
        }
        private void txtContent_GotFocus(object sender, EventArgs e)
        {
            // Clears the box only when it still holds the Chinese prompt that FormLanguage puts
            // there; any other text is kept. The English branch sets no prompt.
            if (this.txtContent.Text == "请在此文本框输入打印内容!")
            {
                this.txtContent.Text = "";
            }
        }
        #endregion
        /// <summary>
        /// Called from the parameterless constructor right after InitializeComponent, so it
        /// overrides the designer captions. The two-argument constructor then overwrites lblName
        /// and lblAddress again.
        /// </summary>
        private void FormLanguage()
        {
            if (Common.IsChinese)
            {
                this.lblPrompted.Text = "设备是打印机时,才能看到打印效果";
                this.Text = "蓝牙打印";
                this.lblName.Text = "设备名称";
                this.lblAddress.Text = "蓝牙地址";
                this.btnConn.Text = "连接";
                this.btnOpenFile.Text = "打印文件";
                this.btnPrint.Text = "打印";
                this.lblStatus.Text = "连接状态:";
                this.txtContent.Text = "请在此文本框输入打印内容!";
            }
            else
            {
                this.lblStatus.Text = "ConnStatus:";
                this.Text = "BluetoothPrint";
                this.lblName.Text = "DevicesName";
                this.lblAddress.Text = "BluetoothAddress";
                this.btnConn.Text = "Connection";
                this.btnOpenFile.Text = "PrintFile";
                this.btnPrint.Text = "Print";
                this.lblPrompted.Text = "Device is a printer, in order to see the printing effects";
            }
        }
        #region 连接
        private void StartConnection()
        {
            // Only one reconnect thread is started until CloseConnection resets thConnection. The
            // thread ends when Connection returns, but the field stays set.
            if (thConnection == null)
            {
                thConnection = new Thread(Connection);
                thConnection.IsBackground = true;
                thConnection.Priority = ThreadPriority.Highest;
                thConnection.Start();
            }
        }
        /// <summary>
        /// Closes and disposes the client and sets it to null, so later checks see no link.
        /// Exceptions are swallowed so the closing and suspend paths carry on.
        /// </summary>
        private void CloseConnection()
        {
            try
            {
                if (client != null)
                {
                    client.Close();
                    client.Dispose();
                    client = null;
                }
                if (thConnection != null)
                    thConnection = null;

            }
            catch
            { }
        }
        private void Connection()
        {
            // Can be called from the button on the UI thread or from the reconnect thread; in both
            // cases Invoke runs the body on the UI thread. No attempt is made when client is
            // already connected, but the finally still refreshes the buttons.
            this.Invoke(new EventHandler(delegate
            {
                try
                {
                    btnConn.Enabled = false;
                    btnOpenFile.Focus();
                    if (client == null || !client.Connected)
                    {
                        AsyncExecuteForm exe = AsyncExecuteForm.Instance;
                        string title = Common.IsChinese ? "系统提示" : "System prompted";
                        string message = string.Empty;

                        WorkingHandler callback = delegate(AsyncExecuteForm asyncExecute)
                        {
                            asyncExecute.ChangeMessage(Common.IsChinese ? "正在连接蓝牙,请稍候..." : "Are connecting to Bluetooth,Please wait...");
                            //如果扫描到此蓝牙条码枪扫描器关闭后，连接会报错，所以添加此方法
                            Thread.Sleep(2000);
                            // Makes up to 10 attempts, each with a fresh endpoint and client, and
                            // waits one second after each failure. With the initial two-second
                            // wait, ten failures add 12 seconds of sleeping on top of the connect
                            // times.
                            for (int i = 0; i < 10; i++)
                            {
                                try
                                {
                                    byte[] addr = ByteHexConvertUtility.StringToByteArray(strAddress, 0, strAddress.Length, true);
                                    BluetoothAddress address = new BluetoothAddress(addr);
                                    endPoint = new BluetoothEndPoint(address, BluetoothService.SerialPort);
                                    //客户端 
                                    client = new BluetoothClient();
                                    //连接
                                    client.Connect(endPoint);
                                }
                                catch (Exception ex)
                                {
                                    // The failed attempt's client is closed before the next.
                                    if (client != null)
                                        client.Close();
                                }
                                // Success is judged from client.Connected, not from the absence of
                                // an exception. It is recorded through XmlUtility so SaveDevices
                                // can write it out later.
                                if (client != null && client.Connected)
                                {
                                    XmlUtility.AddCurrentRecord(strName, strAddress);
                                    break;
                                }
                                Thread.Sleep(1000);
                            }
                        };

                        exe.ShowMessage(title, message, callback, null,true);

                    }
                }
                catch
                {
                }
                finally
                {
                    // Button and status state are read from the client after ShowMessage returns,
                    // whatever happened inside the callback.
                    if (client != null && client.Connected)
                    {
                        btnPrint.Enabled = true;
                        btnConn.Enabled = false;
                        lblStatus2.Text = Common.IsChinese ? "已连接" : "Connected";
                        lblStatus2.ForeColor = Color.Green;
                    }
                    else
                    {
                        btnConn.Enabled = true;
                        btnPrint.Enabled = false;
                        lblStatus2.Text = Common.IsChinese ? "未连接" : "Not connected";
                        lblStatus2.ForeColor = Color.Red;
                    }
                }
            
            }));
        }
        #endregion

        /// <summary>
        /// Starts true, so the first suspend is acted on. ManageConnection flips it on each suspend
        /// or power-on that it handles.
        /// </summary>
        private bool IsOpenBluetooth = true;

        private void cbxTemplate_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Choosing a template replaces the text box content, so any typed text is lost.
            this.txtContent.Text = GetTemplateString(this.cbxTemplate.SelectedIndex);

        }
        /// <summary>
        /// 取得模板字符串
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        private string GetTemplateString(int index)
        {
            // Width of the asterisk separator rows: 32 characters each.
            int txtWidth = 32;
            string backStr = string.Empty;
            // Index 0 builds a receipt and index 1 a ticket. Any other index, including 2 and the
            // -1 of no selection, returns an empty string and clears the box.
            switch (index)
            {
                case 0:
                    StringBuilder sb = new StringBuilder();
                    sb.Append("            超市小票            \n");
                    sb.Append(String.Format("工号:{0} 终端号:{1}", "00001", "12345")+"\n");
                    // The digits 010 are not DateTime format specifiers, so they are copied after
                    // the 14-digit timestamp, giving 17 digits after S.
                    sb.Append(String.Format("单号:S{0}\n", DateTime.Now.ToString("yyyyMMddHHmmss010"))+"\n");
                    sb.Append("商品\t数量\t单价\t金额\n");
                    sb.Append(new string('*', txtWidth));
                    sb.Append("白糖\t1\t1.0\t1.0\n");
                    sb.Append("红糖\t2\t2.5\t5.0\n");
                    sb.Append("方便面\t2\t3.0\t6.0\n");
                    sb.Append(new string('*', txtWidth));
                    sb.Append(String.Format("合计:   数量:{0}\t金额:{1}\n", 6.5, 12));
                    sb.Append(String.Format("时间:{0}\n", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss")));
                    sb.Append("          请保留好小票!        ");
                    backStr = sb.ToString();
                    break;
                case 1:
                    StringBuilder sb1 = new StringBuilder();
                    sb1.Append("              车票              \n");
                    sb1.Append(string.Format("车票代码:{0}\n", "244031118472"));
                    sb1.Append(string.Format("线路:{0}\t至\t{1}\n", "宝安", "南宁"));
                    sb1.Append(string.Format("乘车站:{0}\t到达站:{1}\n", "宝安", "南宁"));
                    sb1.Append(string.Format("乘车时间:{0}\n",DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                    sb1.Append(string.Format("车型:{0}\t座号:{1}\n", "全票", 10));
                    sb1.Append(string.Format("票价:{0}元\t检票口:{1}\n", "350.00", 10));
                    sb1.Append(string.Format("售票点:{0}站\t班次:{1}\n", "宝安", "T2012"));
                    sb1.Append(string.Format("       当次有效,凭票乘车!       "));
                    backStr = sb1.ToString();
                    break;
            }
            return backStr;
        }
    }
}
