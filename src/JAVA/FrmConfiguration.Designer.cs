namespace IXVOTEC.JAVA
{
    partial class FrmConfiguration
    {
        private System.Windows.Forms.Label lblComPort;
        private System.Windows.Forms.ComboBox cmbComPort;
        private System.Windows.Forms.Label lblAckTimeout;
        private System.Windows.Forms.TextBox txtAckTimeout;
        private System.Windows.Forms.Label lblTxnTimeout;
        private System.Windows.Forms.TextBox txtTxnTimeout;
        private System.Windows.Forms.Label lblSettleTimeout;
        private System.Windows.Forms.TextBox txtSettleTimeout;
        private System.Windows.Forms.Label lblOutputFormat;
        private System.Windows.Forms.ComboBox cmbOutputFromat;
        private System.Windows.Forms.Label lblLogPath;
        private System.Windows.Forms.TextBox txtLogPath;
        private System.Windows.Forms.CheckBox chkLogCaptureFlag;
        private System.Windows.Forms.CheckBox chkTurnOffMirrorMode;
        private System.Windows.Forms.CheckBox chckFormatOutput;
        private System.Windows.Forms.CheckBox chkTurnBluetooth;
        private System.Windows.Forms.Label lblBluetoothDevice;
        private System.Windows.Forms.ComboBox cmbBluetoothDevice;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;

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
            this.lblComPort = new System.Windows.Forms.Label();
            this.cmbComPort = new System.Windows.Forms.ComboBox();
            this.lblAckTimeout = new System.Windows.Forms.Label();
            this.txtAckTimeout = new System.Windows.Forms.TextBox();
            this.lblTxnTimeout = new System.Windows.Forms.Label();
            this.txtTxnTimeout = new System.Windows.Forms.TextBox();
            this.lblSettleTimeout = new System.Windows.Forms.Label();
            this.txtSettleTimeout = new System.Windows.Forms.TextBox();
            this.lblOutputFormat = new System.Windows.Forms.Label();
            this.cmbOutputFromat = new System.Windows.Forms.ComboBox();
            this.lblLogPath = new System.Windows.Forms.Label();
            this.txtLogPath = new System.Windows.Forms.TextBox();
            this.chkLogCaptureFlag = new System.Windows.Forms.CheckBox();
            this.chkTurnOffMirrorMode = new System.Windows.Forms.CheckBox();
            this.chckFormatOutput = new System.Windows.Forms.CheckBox();
            this.chkTurnBluetooth = new System.Windows.Forms.CheckBox();
            this.lblBluetoothDevice = new System.Windows.Forms.Label();
            this.cmbBluetoothDevice = new System.Windows.Forms.ComboBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblComPort
            // 
            this.lblComPort.Location = new System.Drawing.Point(12, 15);
            this.lblComPort.Name = "lblComPort";
            this.lblComPort.Size = new System.Drawing.Size(155, 20);
            this.lblComPort.Text = "Com Port :";
            // 
            // cmbComPort
            // 
            this.cmbComPort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbComPort.Location = new System.Drawing.Point(170, 12);
            this.cmbComPort.Name = "cmbComPort";
            this.cmbComPort.Size = new System.Drawing.Size(200, 21);
            this.cmbComPort.TabIndex = 0;
            // 
            // lblAckTimeout
            // 
            this.lblAckTimeout.Location = new System.Drawing.Point(12, 45);
            this.lblAckTimeout.Name = "lblAckTimeout";
            this.lblAckTimeout.Size = new System.Drawing.Size(155, 20);
            this.lblAckTimeout.Text = "ACK Timeout (Sec) :";
            // 
            // txtAckTimeout
            // 
            this.txtAckTimeout.Location = new System.Drawing.Point(170, 42);
            this.txtAckTimeout.Name = "txtAckTimeout";
            this.txtAckTimeout.Size = new System.Drawing.Size(200, 20);
            this.txtAckTimeout.TabIndex = 1;
            // 
            // lblTxnTimeout
            // 
            this.lblTxnTimeout.Location = new System.Drawing.Point(12, 75);
            this.lblTxnTimeout.Name = "lblTxnTimeout";
            this.lblTxnTimeout.Size = new System.Drawing.Size(155, 20);
            this.lblTxnTimeout.Text = "Transcation Timeout (Sec) :";
            // 
            // txtTxnTimeout
            // 
            this.txtTxnTimeout.Location = new System.Drawing.Point(170, 72);
            this.txtTxnTimeout.Name = "txtTxnTimeout";
            this.txtTxnTimeout.Size = new System.Drawing.Size(200, 20);
            this.txtTxnTimeout.TabIndex = 2;
            // 
            // lblSettleTimeout
            // 
            this.lblSettleTimeout.Location = new System.Drawing.Point(12, 105);
            this.lblSettleTimeout.Name = "lblSettleTimeout";
            this.lblSettleTimeout.Size = new System.Drawing.Size(155, 20);
            this.lblSettleTimeout.Text = "TMS Timeout (Sec) :";
            // 
            // txtSettleTimeout
            // 
            this.txtSettleTimeout.Location = new System.Drawing.Point(170, 102);
            this.txtSettleTimeout.Name = "txtSettleTimeout";
            this.txtSettleTimeout.Size = new System.Drawing.Size(200, 20);
            this.txtSettleTimeout.TabIndex = 3;
            // 
            // lblOutputFormat
            // 
            this.lblOutputFormat.Location = new System.Drawing.Point(12, 135);
            this.lblOutputFormat.Name = "lblOutputFormat";
            this.lblOutputFormat.Size = new System.Drawing.Size(155, 20);
            this.lblOutputFormat.Text = "Output Value :";
            // 
            // cmbOutputFromat
            // 
            this.cmbOutputFromat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbOutputFromat.Items.AddRange(new object[] {
            "DATA",
            "XML",
            "JSON"});
            this.cmbOutputFromat.Location = new System.Drawing.Point(170, 132);
            this.cmbOutputFromat.Name = "cmbOutputFromat";
            this.cmbOutputFromat.Size = new System.Drawing.Size(200, 21);
            this.cmbOutputFromat.TabIndex = 4;
            // 
            // lblLogPath
            // 
            this.lblLogPath.Location = new System.Drawing.Point(12, 165);
            this.lblLogPath.Name = "lblLogPath";
            this.lblLogPath.Size = new System.Drawing.Size(155, 20);
            this.lblLogPath.Text = "Log Path :";
            // 
            // txtLogPath
            // 
            this.txtLogPath.Location = new System.Drawing.Point(170, 162);
            this.txtLogPath.Name = "txtLogPath";
            this.txtLogPath.Size = new System.Drawing.Size(200, 20);
            this.txtLogPath.TabIndex = 5;
            // 
            // chkLogCaptureFlag
            // 
            this.chkLogCaptureFlag.Location = new System.Drawing.Point(170, 190);
            this.chkLogCaptureFlag.Name = "chkLogCaptureFlag";
            this.chkLogCaptureFlag.Size = new System.Drawing.Size(200, 20);
            this.chkLogCaptureFlag.TabIndex = 6;
            this.chkLogCaptureFlag.Text = "Capture Log";
            // 
            // chkTurnOffMirrorMode
            // 
            this.chkTurnOffMirrorMode.Location = new System.Drawing.Point(170, 215);
            this.chkTurnOffMirrorMode.Name = "chkTurnOffMirrorMode";
            this.chkTurnOffMirrorMode.Size = new System.Drawing.Size(200, 20);
            this.chkTurnOffMirrorMode.TabIndex = 7;
            this.chkTurnOffMirrorMode.Text = "Turn off mirroring mode";
            // 
            // chckFormatOutput
            // 
            this.chckFormatOutput.Location = new System.Drawing.Point(170, 240);
            this.chckFormatOutput.Name = "chckFormatOutput";
            this.chckFormatOutput.Size = new System.Drawing.Size(200, 20);
            this.chckFormatOutput.TabIndex = 8;
            this.chckFormatOutput.Text = "Format Output Result";
            // 
            // chkTurnBluetooth
            // 
            this.chkTurnBluetooth.Location = new System.Drawing.Point(170, 265);
            this.chkTurnBluetooth.Name = "chkTurnBluetooth";
            this.chkTurnBluetooth.Size = new System.Drawing.Size(200, 20);
            this.chkTurnBluetooth.TabIndex = 9;
            this.chkTurnBluetooth.Text = "Bluetooth";
            // 
            // lblBluetoothDevice
            // 
            this.lblBluetoothDevice.Location = new System.Drawing.Point(12, 293);
            this.lblBluetoothDevice.Name = "lblBluetoothDevice";
            this.lblBluetoothDevice.Size = new System.Drawing.Size(155, 20);
            this.lblBluetoothDevice.Text = "Bluetooth Device :";
            // 
            // cmbBluetoothDevice
            // 
            this.cmbBluetoothDevice.Location = new System.Drawing.Point(170, 290);
            this.cmbBluetoothDevice.Name = "cmbBluetoothDevice";
            this.cmbBluetoothDevice.Size = new System.Drawing.Size(200, 21);
            this.cmbBluetoothDevice.TabIndex = 10;
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(170, 325);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(95, 30);
            this.btnOK.TabIndex = 11;
            this.btnOK.Text = "&OK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(275, 325);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(95, 30);
            this.btnCancel.TabIndex = 12;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_click);
            // 
            // FrmConfiguration
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(390, 370);
            this.Controls.Add(this.lblComPort);
            this.Controls.Add(this.cmbComPort);
            this.Controls.Add(this.lblAckTimeout);
            this.Controls.Add(this.txtAckTimeout);
            this.Controls.Add(this.lblTxnTimeout);
            this.Controls.Add(this.txtTxnTimeout);
            this.Controls.Add(this.lblSettleTimeout);
            this.Controls.Add(this.txtSettleTimeout);
            this.Controls.Add(this.lblOutputFormat);
            this.Controls.Add(this.cmbOutputFromat);
            this.Controls.Add(this.lblLogPath);
            this.Controls.Add(this.txtLogPath);
            this.Controls.Add(this.chkLogCaptureFlag);
            this.Controls.Add(this.chkTurnOffMirrorMode);
            this.Controls.Add(this.chckFormatOutput);
            this.Controls.Add(this.chkTurnBluetooth);
            this.Controls.Add(this.lblBluetoothDevice);
            this.Controls.Add(this.cmbBluetoothDevice);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmConfiguration";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PAX Configuraton";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
