namespace BluetoothManager
{
    partial class FrmMainBT
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnSearch = new System.Windows.Forms.Button();
            this.lblMsg = new System.Windows.Forms.Label();
            this.btnSendFile = new System.Windows.Forms.Button();
            this.contextMenu1 = new System.Windows.Forms.ContextMenu();
            this.menuFile = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.menuPrint = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuDelete = new System.Windows.Forms.MenuItem();
            this.ofg = new System.Windows.Forms.OpenFileDialog();
            this.btnPrint = new System.Windows.Forms.Button();
            this.lstDevices = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.timer2 = new System.Windows.Forms.Timer();
            this.btnSendData = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btnSearch
            // 
            this.btnSearch.Location = new System.Drawing.Point(7, 3);
            this.btnSearch.Name = "btnSearch";
            this.btnSearch.Size = new System.Drawing.Size(107, 27);
            this.btnSearch.TabIndex = 2;
            this.btnSearch.Text = "搜索设备";
            this.btnSearch.Click += new System.EventHandler(this.btnSearch_Click);
            // 
            // lblMsg
            // 
            this.lblMsg.Location = new System.Drawing.Point(2, 241);
            this.lblMsg.Name = "lblMsg";
            this.lblMsg.Size = new System.Drawing.Size(237, 30);
            this.lblMsg.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // btnSendFile
            // 
            this.btnSendFile.Enabled = false;
            this.btnSendFile.Location = new System.Drawing.Point(7, 32);
            this.btnSendFile.Name = "btnSendFile";
            this.btnSendFile.Size = new System.Drawing.Size(107, 27);
            this.btnSendFile.TabIndex = 5;
            this.btnSendFile.Text = "传送文件";
            this.btnSendFile.Click += new System.EventHandler(this.btnSendFile_Click);
            // 
            // contextMenu1
            // 
            this.contextMenu1.MenuItems.Add(this.menuFile);
            this.contextMenu1.MenuItems.Add(this.menuItem2);
            this.contextMenu1.MenuItems.Add(this.menuPrint);
            this.contextMenu1.MenuItems.Add(this.menuItem1);
            this.contextMenu1.MenuItems.Add(this.menuDelete);
            // 
            // menuFile
            // 
            this.menuFile.Text = "传送文件";
            this.menuFile.Click += new System.EventHandler(this.menuFile_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Text = "-";
            // 
            // menuPrint
            // 
            this.menuPrint.Text = "蓝牙打印";
            this.menuPrint.Click += new System.EventHandler(this.menuPrint_Click);
            // 
            // menuItem1
            // 
            this.menuItem1.Text = "-";
            // 
            // menuDelete
            // 
            this.menuDelete.Text = "删除";
            this.menuDelete.Click += new System.EventHandler(this.menuDelete_Click);
            // 
            // ofg
            // 
            this.ofg.FileName = "openFileDialog1";
            // 
            // btnPrint
            // 
            this.btnPrint.Enabled = false;
            this.btnPrint.Location = new System.Drawing.Point(120, 3);
            this.btnPrint.Name = "btnPrint";
            this.btnPrint.Size = new System.Drawing.Size(107, 27);
            this.btnPrint.TabIndex = 9;
            this.btnPrint.Text = "蓝牙打印";
            this.btnPrint.Click += new System.EventHandler(this.btnPrint_Click);
            // 
            // lstDevices
            // 
            this.lstDevices.Columns.Add(this.columnHeader1);
            this.lstDevices.Columns.Add(this.columnHeader2);
            this.lstDevices.ContextMenu = this.contextMenu1;
            this.lstDevices.FullRowSelect = true;
            this.lstDevices.Location = new System.Drawing.Point(3, 61);
            this.lstDevices.Name = "lstDevices";
            this.lstDevices.Size = new System.Drawing.Size(230, 181);
            this.lstDevices.TabIndex = 11;
            this.lstDevices.View = System.Windows.Forms.View.Details;
            this.lstDevices.SelectedIndexChanged += new System.EventHandler(this.lstDevices_SelectedIndexChanged);
            this.lstDevices.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lstDevices_KeyDown);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "设备名称";
            this.columnHeader1.Width = 88;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "蓝牙地址";
            this.columnHeader2.Width = 140;
            // 
            // timer2
            // 
            this.timer2.Interval = 3500;
            this.timer2.Tick += new System.EventHandler(this.timer2_Tick);
            // 
            // btnSendData
            // 
            this.btnSendData.Enabled = false;
            this.btnSendData.Location = new System.Drawing.Point(120, 32);
            this.btnSendData.Name = "btnSendData";
            this.btnSendData.Size = new System.Drawing.Size(107, 27);
            this.btnSendData.TabIndex = 9;
            this.btnSendData.Text = "数据传递";
            this.btnSendData.Click += new System.EventHandler(this.btnSendData_Click);
            // 
            // FrmMainBT
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(239, 275);
            this.Controls.Add(this.lstDevices);
            this.Controls.Add(this.btnSendData);
            this.Controls.Add(this.btnPrint);
            this.Controls.Add(this.btnSendFile);
            this.Controls.Add(this.lblMsg);
            this.Controls.Add(this.btnSearch);
            this.MaximizeBox = false;
            this.Name = "FrmMainBT";
            this.Text = "蓝牙管理器";
            this.Load += new System.EventHandler(this.FrmMainBT_Load);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FrmMainBT_Closing);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
