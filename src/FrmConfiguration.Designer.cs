namespace IXVOTEC
{
    public partial class FrmConfiguration
    {
        internal System.Windows.Forms.Label Label6;
        internal System.Windows.Forms.Label Label4;
        internal System.Windows.Forms.Button cmdClose;
        internal System.Windows.Forms.Button cmdSave;
        internal System.Windows.Forms.CheckBox chkLogCapture;
        internal System.Windows.Forms.TextBox txtTracepath;
        internal System.Windows.Forms.Label Label5;
        internal System.Windows.Forms.TextBox txtSettleTimeout;
        internal System.Windows.Forms.TextBox txtTxnTimeOut;
        internal System.Windows.Forms.Label Label3;
        internal System.Windows.Forms.TextBox txtAckTimeout;
        internal System.Windows.Forms.Label Label2;
        internal System.Windows.Forms.Label Label1;
        internal System.Windows.Forms.ComboBox cmbComport;
        internal System.Windows.Forms.ComboBox cmbOutFormat;
        internal System.Windows.Forms.CheckBox cbTurnOffMirror;
        internal System.Windows.Forms.CheckBox cbFormatOutputResult;

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.Label6 = new System.Windows.Forms.Label();
            this.Label4 = new System.Windows.Forms.Label();
            this.cmdClose = new System.Windows.Forms.Button();
            this.cmdSave = new System.Windows.Forms.Button();
            this.chkLogCapture = new System.Windows.Forms.CheckBox();
            this.txtTracepath = new System.Windows.Forms.TextBox();
            this.Label5 = new System.Windows.Forms.Label();
            this.txtSettleTimeout = new System.Windows.Forms.TextBox();
            this.txtTxnTimeOut = new System.Windows.Forms.TextBox();
            this.Label3 = new System.Windows.Forms.Label();
            this.txtAckTimeout = new System.Windows.Forms.TextBox();
            this.Label2 = new System.Windows.Forms.Label();
            this.Label1 = new System.Windows.Forms.Label();
            this.cmbComport = new System.Windows.Forms.ComboBox();
            this.cmbOutFormat = new System.Windows.Forms.ComboBox();
            this.cbTurnOffMirror = new System.Windows.Forms.CheckBox();
            this.cbFormatOutputResult = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // Label6
            // 
            this.Label6.AutoSize = true;
            this.Label6.BackColor = System.Drawing.Color.Transparent;
            this.Label6.Font = new System.Drawing.Font("Calibri", 9.75F);
            this.Label6.ForeColor = System.Drawing.SystemColors.Desktop;
            this.Label6.Location = new System.Drawing.Point(43, 149);
            this.Label6.Name = "Label6";
            this.Label6.Size = new System.Drawing.Size(93, 15);
            this.Label6.TabIndex = 121;
            this.Label6.Text = "Output Format :";
            this.Label6.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // Label4
            // 
            this.Label4.AutoSize = true;
            this.Label4.BackColor = System.Drawing.Color.Transparent;
            this.Label4.Font = new System.Drawing.Font("Calibri", 9.75F);
            this.Label4.ForeColor = System.Drawing.Color.Black;
            this.Label4.Location = new System.Drawing.Point(360, 62);
            this.Label4.Name = "Label4";
            this.Label4.Size = new System.Drawing.Size(124, 15);
            this.Label4.TabIndex = 120;
            this.Label4.Text = " Settle TimeOut (Sec) :";
            this.Label4.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // cmdClose
            // 
            this.cmdClose.BackColor = System.Drawing.Color.LightSkyBlue;
            this.cmdClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cmdClose.Font = new System.Drawing.Font("Calibri", 9.75F);
            this.cmdClose.Location = new System.Drawing.Point(390, 225);
            this.cmdClose.Name = "cmdClose";
            this.cmdClose.Size = new System.Drawing.Size(120, 41);
            this.cmdClose.TabIndex = 119;
            this.cmdClose.Text = "&Close";
            this.cmdClose.UseVisualStyleBackColor = false;
            this.cmdClose.Click += new System.EventHandler(this.cmdClose_Click);
            // 
            // cmdSave
            // 
            this.cmdSave.BackColor = System.Drawing.Color.LightBlue;
            this.cmdSave.Font = new System.Drawing.Font("Calibri", 9.75F);
            this.cmdSave.Location = new System.Drawing.Point(162, 225);
            this.cmdSave.Name = "cmdSave";
            this.cmdSave.Size = new System.Drawing.Size(120, 41);
            this.cmdSave.TabIndex = 118;
            this.cmdSave.Text = "&Save";
            this.cmdSave.UseVisualStyleBackColor = false;
            this.cmdSave.Click += new System.EventHandler(this.cmdSave_Click);
            // 
            // chkLogCapture
            // 
            this.chkLogCapture.AutoSize = true;
            this.chkLogCapture.BackColor = System.Drawing.Color.Transparent;
            this.chkLogCapture.Font = new System.Drawing.Font("Calibri", 9.75F);
            this.chkLogCapture.Location = new System.Drawing.Point(509, 107);
            this.chkLogCapture.Name = "chkLogCapture";
            this.chkLogCapture.Size = new System.Drawing.Size(90, 19);
            this.chkLogCapture.TabIndex = 117;
            this.chkLogCapture.Text = "Capture Log";
            this.chkLogCapture.UseVisualStyleBackColor = false;
            // 
            // txtTracepath
            // 
            this.txtTracepath.Font = new System.Drawing.Font("Calibri", 9.75F);
            this.txtTracepath.Location = new System.Drawing.Point(149, 103);
            this.txtTracepath.Name = "txtTracepath";
            this.txtTracepath.Size = new System.Drawing.Size(348, 23);
            this.txtTracepath.TabIndex = 116;
            // 
            // Label5
            // 
            this.Label5.AutoSize = true;
            this.Label5.BackColor = System.Drawing.Color.Transparent;
            this.Label5.Font = new System.Drawing.Font("Calibri", 9.75F);
            this.Label5.ForeColor = System.Drawing.SystemColors.Desktop;
            this.Label5.Location = new System.Drawing.Point(48, 107);
            this.Label5.Name = "Label5";
            this.Label5.Size = new System.Drawing.Size(88, 15);
            this.Label5.TabIndex = 115;
            this.Label5.Text = "Data Log Path :";
            this.Label5.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // txtSettleTimeout
            // 
            this.txtSettleTimeout.Font = new System.Drawing.Font("Calibri", 9.75F);
            this.txtSettleTimeout.Location = new System.Drawing.Point(495, 58);
            this.txtSettleTimeout.Name = "txtSettleTimeout";
            this.txtSettleTimeout.Size = new System.Drawing.Size(119, 23);
            this.txtSettleTimeout.TabIndex = 114;
            // 
            // txtTxnTimeOut
            // 
            this.txtTxnTimeOut.Font = new System.Drawing.Font("Calibri", 9.75F);
            this.txtTxnTimeOut.Location = new System.Drawing.Point(149, 58);
            this.txtTxnTimeOut.Name = "txtTxnTimeOut";
            this.txtTxnTimeOut.Size = new System.Drawing.Size(158, 23);
            this.txtTxnTimeOut.TabIndex = 113;
            // 
            // Label3
            // 
            this.Label3.AutoSize = true;
            this.Label3.BackColor = System.Drawing.Color.Transparent;
            this.Label3.Font = new System.Drawing.Font("Calibri", 9.75F);
            this.Label3.ForeColor = System.Drawing.SystemColors.Desktop;
            this.Label3.Location = new System.Drawing.Point(24, 62);
            this.Label3.Name = "Label3";
            this.Label3.Size = new System.Drawing.Size(112, 15);
            this.Label3.TabIndex = 112;
            this.Label3.Text = " Txn TimeOut (Sec) :";
            this.Label3.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // txtAckTimeout
            // 
            this.txtAckTimeout.Font = new System.Drawing.Font("Calibri", 9.75F);
            this.txtAckTimeout.Location = new System.Drawing.Point(495, 16);
            this.txtAckTimeout.Name = "txtAckTimeout";
            this.txtAckTimeout.Size = new System.Drawing.Size(119, 23);
            this.txtAckTimeout.TabIndex = 111;
            // 
            // Label2
            // 
            this.Label2.AutoSize = true;
            this.Label2.BackColor = System.Drawing.Color.Transparent;
            this.Label2.Font = new System.Drawing.Font("Calibri", 9.75F);
            this.Label2.ForeColor = System.Drawing.SystemColors.Desktop;
            this.Label2.Location = new System.Drawing.Point(342, 20);
            this.Label2.Name = "Label2";
            this.Label2.Size = new System.Drawing.Size(142, 15);
            this.Label2.TabIndex = 110;
            this.Label2.Text = " ACK/NAK TimeOut (Sec) :";
            this.Label2.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // Label1
            // 
            this.Label1.AutoSize = true;
            this.Label1.BackColor = System.Drawing.Color.Transparent;
            this.Label1.Font = new System.Drawing.Font("Calibri", 9.75F);
            this.Label1.ForeColor = System.Drawing.SystemColors.Desktop;
            this.Label1.Location = new System.Drawing.Point(73, 16);
            this.Label1.Name = "Label1";
            this.Label1.Size = new System.Drawing.Size(63, 15);
            this.Label1.TabIndex = 109;
            this.Label1.Text = "Com Port :";
            this.Label1.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // cmbComport
            // 
            this.cmbComport.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbComport.Font = new System.Drawing.Font("Calibri", 9.75F);
            this.cmbComport.FormattingEnabled = true;
            this.cmbComport.Location = new System.Drawing.Point(149, 12);
            this.cmbComport.Name = "cmbComport";
            this.cmbComport.Size = new System.Drawing.Size(158, 23);
            this.cmbComport.TabIndex = 108;
            // 
            // cmbOutFormat
            // 
            this.cmbOutFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbOutFormat.Font = new System.Drawing.Font("Calibri", 9.75F);
            this.cmbOutFormat.FormattingEnabled = true;
            this.cmbOutFormat.Items.AddRange(new object[] {
            "COM5",
            "COM6"});
            this.cmbOutFormat.Location = new System.Drawing.Point(149, 145);
            this.cmbOutFormat.Name = "cmbOutFormat";
            this.cmbOutFormat.Size = new System.Drawing.Size(348, 23);
            this.cmbOutFormat.TabIndex = 123;
            // 
            // cbTurnOffMirror
            // 
            this.cbTurnOffMirror.AutoSize = true;
            this.cbTurnOffMirror.BackColor = System.Drawing.Color.Transparent;
            this.cbTurnOffMirror.Font = new System.Drawing.Font("Calibri", 9.75F);
            this.cbTurnOffMirror.Location = new System.Drawing.Point(149, 184);
            this.cbTurnOffMirror.Name = "cbTurnOffMirror";
            this.cbTurnOffMirror.Size = new System.Drawing.Size(157, 19);
            this.cbTurnOffMirror.TabIndex = 124;
            this.cbTurnOffMirror.Text = "Turn off mirroring mode";
            this.cbTurnOffMirror.UseVisualStyleBackColor = false;
            this.cbTurnOffMirror.CheckedChanged += new System.EventHandler(this.cbTurnOffMirror_CheckedChanged);
            // 
            // cbFormatOutputResult
            // 
            this.cbFormatOutputResult.AutoSize = true;
            this.cbFormatOutputResult.BackColor = System.Drawing.Color.Transparent;
            this.cbFormatOutputResult.Font = new System.Drawing.Font("Calibri", 9.75F);
            this.cbFormatOutputResult.Location = new System.Drawing.Point(471, 184);
            this.cbFormatOutputResult.Name = "cbFormatOutputResult";
            this.cbFormatOutputResult.Size = new System.Drawing.Size(143, 19);
            this.cbFormatOutputResult.TabIndex = 125;
            this.cbFormatOutputResult.Text = "Format Output Result";
            this.cbFormatOutputResult.UseVisualStyleBackColor = false;
            // 
            // FrmConfiguration
            // 
            this.AcceptButton = this.cmdSave;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.CancelButton = this.cmdClose;
            this.ClientSize = new System.Drawing.Size(641, 278);
            this.Controls.Add(this.cbFormatOutputResult);
            this.Controls.Add(this.cbTurnOffMirror);
            this.Controls.Add(this.cmbOutFormat);
            this.Controls.Add(this.Label6);
            this.Controls.Add(this.Label4);
            this.Controls.Add(this.cmdClose);
            this.Controls.Add(this.cmdSave);
            this.Controls.Add(this.chkLogCapture);
            this.Controls.Add(this.txtTracepath);
            this.Controls.Add(this.Label5);
            this.Controls.Add(this.txtSettleTimeout);
            this.Controls.Add(this.txtTxnTimeOut);
            this.Controls.Add(this.Label3);
            this.Controls.Add(this.txtAckTimeout);
            this.Controls.Add(this.Label2);
            this.Controls.Add(this.Label1);
            this.Controls.Add(this.cmbComport);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmConfiguration";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PAX DLL Configurations";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FrmConfiguration_FormClosing);
            this.Load += new System.EventHandler(this.FrmConfiguration_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
