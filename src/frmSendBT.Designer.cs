namespace BluetoothManager
{
    partial class frmSendBT
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.txtSend = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.txtRe = new System.Windows.Forms.TextBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.cmbparity = new System.Windows.Forms.ComboBox();
            this.cmbstopbit = new System.Windows.Forms.ComboBox();
            this.labjy = new System.Windows.Forms.Label();
            this.cmbdatabits = new System.Windows.Forms.ComboBox();
            this.labstop = new System.Windows.Forms.Label();
            this.cmbbd = new System.Windows.Forms.ComboBox();
            this.labdata = new System.Windows.Forms.Label();
            this.txtCom = new System.Windows.Forms.TextBox();
            this.labbd = new System.Windows.Forms.Label();
            this.labport = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.rbsocket = new System.Windows.Forms.RadioButton();
            this.rbport = new System.Windows.Forms.RadioButton();
            this.labsendtype = new System.Windows.Forms.Label();
            this.btnconn = new System.Windows.Forms.Button();
            this.btnsend = new System.Windows.Forms.Button();
            this.labName = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(3, 30);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(72, 14);
            this.label1.Text = "发送:";
            // 
            // txtSend
            // 
            this.txtSend.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
            this.txtSend.Location = new System.Drawing.Point(39, 30);
            this.txtSend.Multiline = true;
            this.txtSend.Name = "txtSend";
            this.txtSend.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtSend.Size = new System.Drawing.Size(195, 45);
            this.txtSend.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(3, 76);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(72, 14);
            this.label2.Text = "接收:";
            // 
            // txtRe
            // 
            this.txtRe.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
            this.txtRe.Location = new System.Drawing.Point(39, 76);
            this.txtRe.Multiline = true;
            this.txtRe.Name = "txtRe";
            this.txtRe.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtRe.Size = new System.Drawing.Size(194, 46);
            this.txtRe.TabIndex = 1;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.cmbparity);
            this.panel1.Controls.Add(this.cmbstopbit);
            this.panel1.Controls.Add(this.labjy);
            this.panel1.Controls.Add(this.cmbdatabits);
            this.panel1.Controls.Add(this.labstop);
            this.panel1.Controls.Add(this.cmbbd);
            this.panel1.Controls.Add(this.labdata);
            this.panel1.Controls.Add(this.txtCom);
            this.panel1.Controls.Add(this.labbd);
            this.panel1.Controls.Add(this.labport);
            this.panel1.Location = new System.Drawing.Point(0, 125);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(238, 74);
            // 
            // cmbparity
            // 
            this.cmbparity.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
            this.cmbparity.Items.Add("None");
            this.cmbparity.Items.Add("Odd");
            this.cmbparity.Items.Add("Even");
            this.cmbparity.Items.Add("Mark");
            this.cmbparity.Items.Add("Space");
            this.cmbparity.Location = new System.Drawing.Point(49, 48);
            this.cmbparity.Name = "cmbparity";
            this.cmbparity.Size = new System.Drawing.Size(69, 21);
            this.cmbparity.TabIndex = 3;
            // 
            // cmbstopbit
            // 
            this.cmbstopbit.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
            this.cmbstopbit.Items.Add("1");
            this.cmbstopbit.Items.Add("1.5");
            this.cmbstopbit.Items.Add("2");
            this.cmbstopbit.Location = new System.Drawing.Point(167, 24);
            this.cmbstopbit.Name = "cmbstopbit";
            this.cmbstopbit.Size = new System.Drawing.Size(69, 21);
            this.cmbstopbit.TabIndex = 3;
            // 
            // labjy
            // 
            this.labjy.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
            this.labjy.Location = new System.Drawing.Point(3, 51);
            this.labjy.Name = "labjy";
            this.labjy.Size = new System.Drawing.Size(67, 14);
            this.labjy.Text = "校验位:";
            // 
            // cmbdatabits
            // 
            this.cmbdatabits.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
            this.cmbdatabits.Items.Add("5");
            this.cmbdatabits.Items.Add("6");
            this.cmbdatabits.Items.Add("7");
            this.cmbdatabits.Items.Add("8");
            this.cmbdatabits.Location = new System.Drawing.Point(167, 0);
            this.cmbdatabits.Name = "cmbdatabits";
            this.cmbdatabits.Size = new System.Drawing.Size(69, 21);
            this.cmbdatabits.TabIndex = 3;
            // 
            // labstop
            // 
            this.labstop.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
            this.labstop.Location = new System.Drawing.Point(118, 27);
            this.labstop.Name = "labstop";
            this.labstop.Size = new System.Drawing.Size(67, 14);
            this.labstop.Text = "停止位:";
            // 
            // cmbbd
            // 
            this.cmbbd.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
            this.cmbbd.Items.Add("9600");
            this.cmbbd.Items.Add("19200");
            this.cmbbd.Items.Add("38400");
            this.cmbbd.Items.Add("57600");
            this.cmbbd.Items.Add("115200");
            this.cmbbd.Location = new System.Drawing.Point(49, 24);
            this.cmbbd.Name = "cmbbd";
            this.cmbbd.Size = new System.Drawing.Size(69, 21);
            this.cmbbd.TabIndex = 3;
            // 
            // labdata
            // 
            this.labdata.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
            this.labdata.Location = new System.Drawing.Point(118, 3);
            this.labdata.Name = "labdata";
            this.labdata.Size = new System.Drawing.Size(67, 14);
            this.labdata.Text = "数据位:";
            // 
            // txtCom
            // 
            this.txtCom.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
            this.txtCom.Location = new System.Drawing.Point(49, 1);
            this.txtCom.Name = "txtCom";
            this.txtCom.ReadOnly = true;
            this.txtCom.Size = new System.Drawing.Size(69, 21);
            this.txtCom.TabIndex = 1;
            // 
            // labbd
            // 
            this.labbd.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
            this.labbd.Location = new System.Drawing.Point(1, 27);
            this.labbd.Name = "labbd";
            this.labbd.Size = new System.Drawing.Size(67, 14);
            this.labbd.Text = "波特率:";
            // 
            // labport
            // 
            this.labport.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
            this.labport.Location = new System.Drawing.Point(1, 4);
            this.labport.Name = "labport";
            this.labport.Size = new System.Drawing.Size(67, 14);
            this.labport.Text = "端口号:";
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.rbsocket);
            this.panel2.Controls.Add(this.rbport);
            this.panel2.Controls.Add(this.labsendtype);
            this.panel2.Location = new System.Drawing.Point(0, 200);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(238, 27);
            // 
            // rbsocket
            // 
            this.rbsocket.Location = new System.Drawing.Point(161, 3);
            this.rbsocket.Name = "rbsocket";
            this.rbsocket.Size = new System.Drawing.Size(73, 20);
            this.rbsocket.TabIndex = 0;
            this.rbsocket.TabStop = false;
            this.rbsocket.Text = "SOCKET";
            this.rbsocket.CheckedChanged += new System.EventHandler(this.rbsocket_CheckedChanged);
            // 
            // rbport
            // 
            this.rbport.Checked = true;
            this.rbport.Location = new System.Drawing.Point(71, 3);
            this.rbport.Name = "rbport";
            this.rbport.Size = new System.Drawing.Size(93, 20);
            this.rbport.TabIndex = 0;
            this.rbport.Text = "串口";
            this.rbport.CheckedChanged += new System.EventHandler(this.rbport_CheckedChanged);
            // 
            // labsendtype
            // 
            this.labsendtype.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
            this.labsendtype.Location = new System.Drawing.Point(2, 4);
            this.labsendtype.Name = "labsendtype";
            this.labsendtype.Size = new System.Drawing.Size(67, 14);
            this.labsendtype.Text = "发送方式:";
            // 
            // btnconn
            // 
            this.btnconn.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Regular);
            this.btnconn.Location = new System.Drawing.Point(12, 232);
            this.btnconn.Name = "btnconn";
            this.btnconn.Size = new System.Drawing.Size(102, 38);
            this.btnconn.TabIndex = 5;
            this.btnconn.Text = "连接";
            this.btnconn.Click += new System.EventHandler(this.btnconn_Click);
            // 
            // btnsend
            // 
            this.btnsend.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Regular);
            this.btnsend.Location = new System.Drawing.Point(125, 232);
            this.btnsend.Name = "btnsend";
            this.btnsend.Size = new System.Drawing.Size(102, 38);
            this.btnsend.TabIndex = 5;
            this.btnsend.Text = "发送";
            this.btnsend.Click += new System.EventHandler(this.btnsend_Click);
            // 
            // labName
            // 
            this.labName.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.labName.Location = new System.Drawing.Point(1, 5);
            this.labName.Name = "labName";
            this.labName.Size = new System.Drawing.Size(237, 20);
            this.labName.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // frmSendBT
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(238, 275);
            this.Controls.Add(this.labName);
            this.Controls.Add(this.btnsend);
            this.Controls.Add(this.btnconn);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.txtRe);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtSend);
            this.Controls.Add(this.label1);
            this.Name = "frmSendBT";
            this.Text = "frmSendBT";
            this.Load += new System.EventHandler(this.frmSendBT_Load);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.frmSendBT_Closing);
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtSend;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtRe;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.ComboBox cmbbd;
        private System.Windows.Forms.TextBox txtCom;
        private System.Windows.Forms.Label labbd;
        private System.Windows.Forms.Label labport;
        private System.Windows.Forms.ComboBox cmbparity;
        private System.Windows.Forms.ComboBox cmbstopbit;
        private System.Windows.Forms.Label labjy;
        private System.Windows.Forms.ComboBox cmbdatabits;
        private System.Windows.Forms.Label labstop;
        private System.Windows.Forms.Label labdata;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.RadioButton rbsocket;
        private System.Windows.Forms.RadioButton rbport;
        private System.Windows.Forms.Label labsendtype;
        private System.Windows.Forms.Button btnconn;
        private System.Windows.Forms.Button btnsend;
        private System.Windows.Forms.Label labName;
    }
}
