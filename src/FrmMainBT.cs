/*
 * Main window that finds nearby Bluetooth devices and starts actions on one of them. A search runs
 * through AsyncExecuteForm: its first delegate fills BluetoothDevice and DevicesNameAddress (keyed
 * by address), and its second rebuilds lstDevices from them. The list shows the found devices,
 * then, when XmlUtility.DevicesRecord is non-empty, a coloured header row followed by the history
 * entries. Selecting a row stores its text in targetName and targetAddress, which print, file
 * send, data send and delete all read. Each of these rejects the header row by comparing the name
 * with the localized header label. Closing shuts Bluetooth down and saves the history.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using InTheHand.Net.Sockets;
using InTheHand.Net;
using System.Threading;
using System.Drawing;

namespace BluetoothManager
{
    /// <summary>
    /// 蓝牙管家主页
    /// </summary>
    public partial class FrmMainBT : Form
    {
        /// <summary>
        /// 能否使用蓝牙
        /// </summary>
        private bool canSearch = false;
        private System.Windows.Forms.Button btnSearch;
        private System.Windows.Forms.Label lblMsg;
        private System.Windows.Forms.Button btnSendFile;
        /// <summary>
        /// 文件打开对话框
        /// </summary>
        private System.Windows.Forms.OpenFileDialog ofg;
        private System.Windows.Forms.Button btnPrint;
        /// <summary>
        /// 搜索到的蓝牙设备
        /// </summary>
        private BluetoothDeviceInfo[] BluetoothDevice = null;
        /// <summary>
        /// 搜索到设备的名称和地址
        /// </summary>
        private Dictionary<string, string> DevicesNameAddress = new Dictionary<string, string>();
        /// <summary>
        /// 检测蓝牙状态的委托函数
        /// </summary>
        private static DorvaTor.ControlLib.WorkingHandler o;
        private System.Windows.Forms.ContextMenu contextMenu1;
        private System.Windows.Forms.MenuItem menuFile;
        private System.Windows.Forms.MenuItem menuItem2;
        private System.Windows.Forms.MenuItem menuPrint;
        private System.Windows.Forms.MenuItem menuItem1;
        private System.Windows.Forms.MenuItem menuDelete;
        /// <summary>
        /// 目标设备名称
        /// </summary>
        private string targetName = string.Empty;
        /// <summary>
        /// 目标设备蓝牙地址
        /// </summary>
        private string targetAddress = string.Empty;
        private System.Windows.Forms.ListView lstDevices;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.Timer timer2;
        private System.Windows.Forms.Button btnSendData;
        /// <summary>
        /// Index of the hint that timer2_Tick shows next.
        /// </summary>
        private int hintIndex = 0;

        /// <summary>
        /// Common.GetLanguageType runs here, before the Load handler, where FormLanguage and every
        /// message read Common.IsChinese.
        /// </summary>
        public FrmMainBT()
        {   
            InitializeComponent();       
            //初始化语言
            Common.GetLanguageType();
        }

        #region 打印

        /// <summary>
        /// 打印
        /// </summary>
        private void btnPrint_Click(object sender, EventArgs e)
        {         
            //未搜到到蓝牙或未选中设备
            if (string.IsNullOrEmpty(targetAddress) || string.IsNullOrEmpty(targetName))
            {
                // This check is needed as well as the disabled button, because menuPrint_Click
                // calls this handler directly from the context menu.
                DorvaTor.ControlLib.MessageBoxEx.Instance.ShowWarning(Common.IsChinese ? "请先选择一个设备!" : "Please select a device!");
                return;
            }
            //是记录项不响应
            if (targetName == (Common.IsChinese ? "历史记录" : "HistoryRecord"))
            {
                // The header row has a real name (the label) and a single-space address, so the
                // empty checks above let it through; only this name comparison stops it.
                DorvaTor.ControlLib.MessageBoxEx.Instance.ShowWarning(Common.IsChinese ? "请先选择一个设备!" : "Please select a device!");
                return;
            }
            try
            {
                // FrmPrintBT gets the name and address as they were at click time; an exception
                // from the dialog is shown.
                FrmPrintBT frm = new FrmPrintBT(targetName, targetAddress);
                // ShowDialog blocks until the print window closes. The window is then disposed.
                frm.ShowDialog();
                frm.Dispose();
            }
            catch (Exception ee)
            {
                MessageBox.Show(ee.Message);
            }
        }
        #endregion

        /// <summary>
        /// 搜索蓝牙
        /// </summary>
        private void btnSearch_Click(object sender, EventArgs e)
        {
            //检测有无蓝牙设备
            canSearch = Win32Bluetooth.ExistBluetooth();
            // Without Bluetooth the search stops here and the list keeps its earlier rows.
            if (!canSearch)
            {
                lblMsg.Text = Common.IsChinese ? "本设备没有蓝牙,请确认!" : "The device does not have Bluetooth,Please confirm!";
                return;
            }         
            lblMsg.Text = Common.IsChinese ? "正在搜索蓝牙设备,请稍候..." : "Searching for a Bluetooth device, please wait ...";

            // The first delegate only fills fields and updates the prompt through
            // exe.ChangeMessage. The second delegate reads those fields and redraws the list, so
            // the two run in that order.
            DorvaTor.ControlLib.AsyncExecuteForm.Instance.ShowMessage(Common.IsChinese ? "系统提示" : "System prompted", string.Empty, exe =>
                {       
                    exe.ChangeMessage(Common.IsChinese ? "正在启动蓝牙,请稍候..." : "Starting the Bluetooth, please wait ...");                   
                    if (Win32Bluetooth.Open())
                    {
                        exe.ChangeMessage(Common.IsChinese ? "正在搜索蓝牙设备,请稍候..." : "Searching for a Bluetooth device, please wait ...");
                        this.BluetoothDevice = Win32Bluetooth.SearchBluetooth();
                        // Clearing before filling means rows from an earlier search do not survive
                        // a new one.
                        DevicesNameAddress.Clear();                     
                        if (BluetoothDevice != null)
                        {
                            foreach (BluetoothDeviceInfo item in BluetoothDevice)
                            {
                                string devName = item.DeviceName;
                                string devAddress = item.DeviceAddress.ToString();
                                // Keyed by address, so Dictionary.Add throws if two results share
                                // an address. Devices with the same name stay as separate rows.
                                DevicesNameAddress.Add(devAddress, devName);
                            }
                        }
                    }
                    else
                    {
                        // Bluetooth did not start: no devices found, not the previous search's.
                        this.BluetoothDevice = null;
                        DevicesNameAddress.Clear();
                    }
                }, () =>
                {                   
                    // The list is rebuilt from scratch, so rows removed with delete come back only
                    // if the device is found again or is still in the history.
                    lstDevices.Items.Clear();
                    //添加选项
                    string[] items = new string[2];
                    foreach (KeyValuePair<string, string> item in DevicesNameAddress)
                    {
                        items[0] = item.Value;
                        items[1] = item.Key;
                        ListViewItem lvi = new ListViewItem(items);
                        lstDevices.Items.Add(lvi);
                    }
                    //添加历史记录
                    int i = 0;
                    // i acts as a flag, so the header row is added once, just before the first
                    // history entry. With an empty history no header appears.
                    foreach (KeyValuePair<string, string> item in XmlUtility.DevicesRecord)
                    {
                        if (i == 0)
                        {
                            items[0] =Common.IsChinese ? "历史记录" : "HistoryRecord";
                            // A single space rather than an empty string, so a selected header row
                            // still passes the empty-address checks and is told apart only by its
                            // name.
                            items[1] = " ";
                            ListViewItem lvi = new ListViewItem(items);
                            lvi.BackColor = System.Drawing.Color.BurlyWood;
                            lstDevices.Items.Add(lvi);
                            i++;
                        }
                        items[0] = item.Value;
                        items[1] = item.Key;
                        ListViewItem lvi1 = new ListViewItem(items);
                        lstDevices.Items.Add(lvi1);
                    }

                    // The count comes from the search result, not the list rows. Three found
                    // devices plus two history rows still report 3, and a failed start reports 0.
                    lblMsg.Text = string.Format(Common.IsChinese ? "本次搜索共发现设备{0}个" : "The search found  {0} pieces of devices", BluetoothDevice == null ? 0 : BluetoothDevice.Length);
                }, true);
        }

        /// <summary>
        /// 改变蓝牙设备状态
        /// </summary>
        private void lstDevices_SelectedIndexChanged(object sender, EventArgs e)
        {
            //无蓝牙设备
            btnSendFile.Enabled = false;
            // All three buttons are disabled first, so any early exit (no focused item,
            // deselection, the header row or an exception) leaves them off.
            btnPrint.Enabled = false;
            btnSendData.Enabled = false;
            try
            {
                if (lstDevices.FocusedItem != null)
                {
                    if (lstDevices.FocusedItem.Selected)
                    {
                        // The targets are stored before the header check, so choosing the header
                        // leaves its label in targetName, which the action handlers then reject.
                        targetName = lstDevices.FocusedItem.SubItems[0].Text;
                        targetAddress = lstDevices.FocusedItem.SubItems[1].Text;
                        //如果是回退项则不处理
                        if (targetName == (Common.IsChinese ? "历史记录" : "HistoryRecord"))
                            return;
                        lblMsg.Text = string.Format(Common.IsChinese ? "设备:{0}  地址:{1}" : "Devices:{0}  Address:{1}", targetName, targetAddress);
                        btnSendFile.Enabled = btnPrint.Enabled = btnSendData.Enabled = true;
                    }
                }
            }
            catch (Exception)
            {                
            }
        }

        /// <summary>
        /// 文件发送
        /// </summary>
        private void btnSendFile_Click(object sender, EventArgs e)
        {
            // Like printing, this is also reached from the context menu and Enter, so the button's
            // disabled state alone does not guard it.
            if (string.IsNullOrEmpty(targetAddress) || string.IsNullOrEmpty(targetName))
            {
                DorvaTor.ControlLib.MessageBoxEx.Instance.ShowWarning(Common.IsChinese ? "请先选择一个设备!" : "Please select a device!");
                return;
            }
            if (targetName == ( Common.IsChinese ? "历史记录" : "HistoryRecord"))
            {
                DorvaTor.ControlLib.MessageBoxEx.Instance.ShowWarning(Common.IsChinese ? "请先选择一个设备!" : "Please select a device!"); return;
            }
            //打开对话框
            if (ofg.ShowDialog() == DialogResult.OK)
            {
                /*二次确认*/
                string devName = targetName;
                // Name and address are copied now, so the confirmation text, the history entry and
                // the URI all use the same device.
                string devAddress = targetAddress;
                string fileName = Path.GetFileName(ofg.FileName);
                DialogResult res = MessageBox.Show(string.Format(Common.IsChinese ? "确认将文件\r\n{0}\r\n发送给设备\r\n{1}\r\n？" : "Are you Confirmation you file \r\n{0}\r\n sent to the device \r\n{1}\r\n？", fileName, string.Format("{0}({1})", devName, devAddress)), Common.IsChinese ? "系统提示" : "System prompted", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                if (res == DialogResult.Yes)
                {
                    // The device is recorded in the history once the user confirms, before the
                    // send is tried, so it stays there even if sending fails.
                    XmlUtility.AddCurrentRecord(devName, devAddress);
                    Cursor.Current = Cursors.WaitCursor;
                    // Only the file's name, escaped, goes into the path: "my file.txt" becomes
                    // "my%20file.txt" after the device address.
                    Uri uri = new Uri("obex://" + devAddress + "/" + Uri.EscapeDataString(Path.GetFileName(fileName)));

                    ObexWebResponse owr = null;                   
                    try
                    {
                        ObexWebRequest owrequest = new ObexWebRequest(uri);                        
                        owrequest.ReadFile(ofg.FileName);
                        // ReadFile has already loaded the local file into the request. GetResponse
                        // sends it and waits for the device's answer, whose status code is shown
                        // as text.
                        owr = (ObexWebResponse)owrequest.GetResponse();
                        Cursor.Current = Cursors.Default;
                        DorvaTor.ControlLib.MessageBoxEx.Instance.Show( owr.StatusCode.ToString());
                    }
                    catch (Exception)
                    {
                        Cursor.Current = Cursors.Default;
                        // Any failure, including a device that is out of range, ends here. The
                        // message shows the URI that was tried.
                        DorvaTor.ControlLib.MessageBoxEx.Instance.ShowError((Common.IsChinese ? "发送文件失败! " : "File send failed! ") + uri);
                    }
                    finally
                    {
                        // The response is closed on every path where one was received.
                        if (owr != null)
                            owr.Close();
                    }                
                }
            }
        }

        /// <summary>
        /// 窗口加载
        /// </summary>
        private void FrmMainBT_Load(object sender, EventArgs e)
        {
            // FormLanguage replaces the designer's texts and column headers before anything is
            // shown. InitializeConfig runs before DevicesRecord is read below. The result of
            // Win32Bluetooth.Open is not checked here, and the search opens Bluetooth again
            // itself.
            FormLanguage();
            //获取窗口焦点
            this.Focus();
            lblMsg.Text = Common.IsChinese ? "单击'搜索设备'开始搜索设备!" : "click 'SearchDevices',Start searching for devices!";
            //开启提示信息
            timer2.Enabled = true;
            //光标变为等待
            Cursor.Current = Cursors.WaitCursor;
            //初始化蓝牙驱动
            Win32Bluetooth.Open();
            //初始化配置信息
            XmlUtility.InitializeConfig();
            //加载回退数据
            lstDevices.Items.Clear();
            //添加历史记录
            string[] items = new string[2];
            int i = 0;
            // This history block matches the one in the search's second delegate, so the list
            // looks the same at startup and after a search.
            foreach (KeyValuePair<string, string> item in XmlUtility.DevicesRecord)
            {
                if (i == 0)
                {
                    items[0] = Common.IsChinese ? "历史记录" : "HistoryRecord";
                    items[1] = " ";
                    ListViewItem lvi = new ListViewItem(items);
                    lvi.BackColor = System.Drawing.Color.BurlyWood;
                    lstDevices.Items.Add(lvi);
                    i++;
                }
                items[0] = item.Value;
                items[1] = item.Key;
                ListViewItem lvi1 = new ListViewItem(items);
                lstDevices.Items.Add(lvi1);
            }
            //恢复光标
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// 设备选项有焦点时键盘事件
        /// </summary>
        private void lstDevices_KeyDown(object sender, KeyEventArgs e)
        {
            //需要有设备且选中项大于0
            if (lstDevices.Items.Count <= 0 || lstDevices.SelectedIndices.Count <= 0)
                return;
            switch (e.KeyCode)
            {
                //回车键
                case Keys.Enter: int x = btnSendFile.Location.X; int y = btnSendFile.Location.Y + lstDevices.Size.Height / 2; contextMenu1.Show(lstDevices, new Point(x, y)); break;
                //退格键
                case Keys.Back: menuDelete_Click(null, null); break;
            }
        }

        private void menuFile_Click(object sender, EventArgs e)
        {
            // The handlers ignore sender and e, so passing nulls is enough.
            btnSendFile_Click(null, null);
        }

        private void menuPrint_Click(object sender, EventArgs e)
        {
            btnPrint_Click(null, null);
        }

        /// <summary>
        /// 删除记录
        /// </summary>
        private void menuDelete_Click(object sender, EventArgs e)
        {
            // The checks rely on targetName and targetAddress from the last selection; the header
            // row is not a device and is never removed.
            if (string.IsNullOrEmpty(targetAddress) || string.IsNullOrEmpty(targetName) || lstDevices.SelectedIndices.Count <= 0)
                return;
            if (targetName == (Common.IsChinese ? "历史记录" : "HistoryRecord"))
                return;
            if (lstDevices.FocusedItem != null)
            {
                if (lstDevices.FocusedItem.Selected)
                {
                    // Button2 (No) is the default, so pressing Enter at the prompt keeps the
                    // device.
                    DialogResult res = MessageBox.Show(string.Format(Common.IsChinese ? "确认删除设备{0}({1}) ?" : "Confirm the device {0}({1})  removal?", targetName, targetAddress), Common.IsChinese ? "删除设备" : "Remove the device", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                    if (res == DialogResult.Yes)
                    {
                        // Removal is by address in both the search results and the history;
                        // XmlUtility.SaveDevices on closing writes the change.
                        DevicesNameAddress.Remove(targetAddress);
                        XmlUtility.DevicesRecord.Remove(targetAddress);
                        // Only the row goes. The history header stays even when its last entry is
                        // removed.
                        lstDevices.Items.Remove(lstDevices.FocusedItem);
                    }
                }
            }
        }

        /// <summary>
        /// 关闭程序
        /// </summary>
        private void FrmMainBT_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The hint timer stops first so it no longer writes to lblMsg while the form shuts
            // down. No Cancel is set, so the form closes after the delegate.
            timer2.Enabled = false;
            DorvaTor.ControlLib.AsyncExecuteForm.Instance.ShowMessage(Common.IsChinese ? "系统提示" : "System prompted", string.Empty, (exe) =>
            {
                exe.ChangeMessage(Common.IsChinese ?"正在关闭蓝牙,请稍候..." :"Closing bluetooth,Please wait...");
                Win32Bluetooth.Close();
                exe.ChangeMessage(Common.IsChinese ? "正在保存系统设置,请稍候...":"Saving the System Settings,Please wait...");
                // The history is saved after Bluetooth is closed. The one-second sleep keeps the
                // last prompt on screen.
                XmlUtility.SaveDevices();
                System.Threading.Thread.Sleep(1000);
            }, null, true);
        }

        /// <summary>
        /// 提示切换
        /// </summary>
        private void timer2_Tick(object sender, EventArgs e)
        {
            // With the 3500 ms interval the three hints rotate 0 → 1 → 2 → 0, a full cycle every
            // 10.5 seconds. The Load handler shows the first hint before the first tick.
            switch (hintIndex)
            {
                case 0: lblMsg.Text = Common.IsChinese ? "单击'搜索设备'开始搜索设备!" : "click 'SearchDevices',Start searching for devices!";  hintIndex++; break;
                case 1: lblMsg.Text =  Common.IsChinese ?  "按回车键弹出快捷菜单!" :"Press the Enter key to pop-up shortcut menu!";  hintIndex++; break;
                case 2: lblMsg.Text =  Common.IsChinese ? "按退格键删除选中设备!" : "Press the Backspace key to delete the selected device!"; hintIndex = 0; break;
            }
            // hintIndex only ever takes 0, 1 or 2, so this clamp never applies.
            if (hintIndex > 2)
            {
                hintIndex = 2;
            }
        }

        #region 窗口控件语言修改
        /// <summary>
        /// 窗口控件语言修改
        /// </summary>
        private void FormLanguage()
        {
            //修改窗口语言
            if (Common.IsChinese)
            {
                //当前语言为中文
                this.Text = "蓝牙管理器";
                this.btnSearch.Text = "搜索设备";           
                this.btnSendFile.Text = "传送文件";
                this.btnPrint.Text = "蓝牙打印";               
                btnSendData.Text = "数据传输";
                // Clearing and re-adding replaces the designer's two columns with localized ones
                // of the same 88 and 140 widths.
                lstDevices.Columns.Clear();
                lstDevices.Columns.Add("设备名称", 88, HorizontalAlignment.Left);
                lstDevices.Columns.Add("蓝牙地址", 140, HorizontalAlignment.Left);
            }
            else
            {
                this.Text = "BluetoothManager";
                this.btnSearch.Text = "ScanDevices";             
                this.btnSendFile.Text = "SendFile";
                this.btnPrint.Text = "BTPrint";                            
                btnSendData.Text = "Data Send";
                lstDevices.Columns.Clear();
                lstDevices.Columns.Add("DevicesName", 88, HorizontalAlignment.Left);
                lstDevices.Columns.Add("BluetoothAddress", 140, HorizontalAlignment.Left);
            }
        }
        #endregion

        #region 传输信息
        /// <summary>
        /// 传输信息
        /// </summary>
        private void btnSendData_Click(object sender, EventArgs e)
        {
            // The same guards as printing and file send, since the target fields may still hold
            // the header label.
            if (string.IsNullOrEmpty(targetAddress) || string.IsNullOrEmpty(targetName))
            {
                DorvaTor.ControlLib.MessageBoxEx.Instance.ShowWarning(Common.IsChinese ? "请先选择一个设备!" : "Please select a device!");
                return;
            }
            if (targetName == (Common.IsChinese ? "历史记录" : "HistoryRecord"))
            {
                DorvaTor.ControlLib.MessageBoxEx.Instance.ShowWarning(Common.IsChinese ? "请先选择一个设备!" : "Please select a device!");
                return;
            }
            try
            {
                // Like the print window, frmSendBT gets the name and address as they are at click
                // time.
                frmSendBT frm = new frmSendBT(targetName, targetAddress);
                frm.ShowDialog();
                frm.Dispose();
            }
            catch (Exception ee)
            {
                MessageBox.Show(ee.Message);
            }           
        }
        #endregion

    }
}
