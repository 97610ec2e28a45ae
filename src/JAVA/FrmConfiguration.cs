/*
 * Modal settings dialog for the terminal link. The constructor lists matching COM ports found
 * through WMI. btnOK_click checks the inputs and, only when all pass, copies every control into
 * the static ePOS properties; btnCancel_click copies the same values with no checks. Either
 * handler sets DialogResult and closes, which ends ShowDialog in ePOS.PAX_Configuration, where
 * Cancel becomes a false result. Nothing here stores the values; ePOS.PAX_SetConfiguration saves
 * them from the properties.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.Management;

namespace IXVOTEC.JAVA
{
    /// <summary>
    /// Description of FrmConfiguration.
    /// </summary>
    public partial class FrmConfiguration : Form
    {

        /// <summary>
        /// Form Constructor 
        /// </summary>
        public FrmConfiguration()
        {
            //
            // The InitializeComponent() call is required for Windows Forms designer support.
            //
            InitializeComponent();
            string m_visibleName = string.Empty;
            ManagementObjectCollection usbDevices;
            // In WMI query language % matches any run of characters, so this returns every Plug
            // and Play device whose caption contains this serial port text followed by a COM
            // number.
            using (var searcher = new ManagementObjectSearcher("Select * From Win32_PnPEntity WHERE Caption LIKE '% Serial Port (PAX) (COM%'"))
            {
                // The collection is taken before the searcher is disposed, and the collection
                // itself is disposed after the loop.
                usbDevices = searcher.Get();
            }

            // With no matching device the port list stays empty.
            if (usbDevices.Count > 0)
            {
                foreach (var device in usbDevices)
                {
                    m_visibleName = Convert.ToString(device.GetPropertyValue("Name"));
                    // The port name runs from "COM" up to, but not including, the last character,
                    // so a Name ending "(COM3)" adds "COM3" to the list.
                    int COMplace = m_visibleName.IndexOf("COM");
                    cmbComPort.Items.Add(m_visibleName.Substring(COMplace, m_visibleName.Length - 1 - COMplace));
                }
            }
            usbDevices.Dispose();
        }

        /// <summary>
        /// The function , returns the function values to POS.
        /// </summary>
        /// <returns> void </returns>
        void returnValuesToPOS()
        {
            // Copies the controls into the shared ePOS properties. The log and format check boxes
            // are stored as "true" or "false" text, which PAX_SetConfiguration later passes to
            // Convert.ToBoolean. The mirror mode and Bluetooth boxes are stored as bool.
            ePOS.PAX_ComPort = cmbComPort.Text;
            ePOS.PAX_ACKTimeout = txtAckTimeout.Text;
            ePOS.PAX_TxnTimeout = txtTxnTimeout.Text;
            ePOS.PAX_SettleTimeout = txtSettleTimeout.Text;
            ePOS.PAX_ResOutputFormat = cmbOutputFromat.Text;
            ePOS.PAX_DataLogPath = txtLogPath.Text;

            ePOS.PAX_LogCaptureFlag = chkLogCaptureFlag.Checked ? "true" : "false";
            ePOS.PAX_TurnOffMirrorMode = chkTurnOffMirrorMode.Checked;
            ePOS.PAX_FormatOutputResult = chckFormatOutput.Checked ? "true" : "false";
            ePOS.PAX_EnableBluetooth = chkTurnBluetooth.Checked;
            ePOS.PAX_BluetoothDeviceInUse = cmbBluetoothDevice.Text;
        }

        /// <summary>
        /// Funtion to handle for OK button of the application.
        /// </summary>
        /// <param name="sender"> Sender Object </param>
        /// <param name="e"> Event generated</param>
        /// <returns>void</returns>
        void btnOK_click(object sender, EventArgs e)
        {
            // The checks run in order. The first failure shows a message and returns with the
            // dialog still open, so no value reaches ePOS until every check passes.
            if (string.IsNullOrEmpty(cmbOutputFromat.Text))
            {
                MessageBox.Show("Invalid \"Output Value\"", "PAX Configuraton", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // The log path is checked only when log capture is on. A missing folder is created
            // once the user confirms; declining keeps the dialog open.
            if (chkLogCaptureFlag.Checked)
            {
                if (string.IsNullOrEmpty(txtLogPath.Text))
                {
                    MessageBox.Show("Invalid \"Log Path\" Value", "PAX Configuraton", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                if (!Directory.Exists(txtLogPath.Text))
                {
                    DialogResult res = MessageBox.Show("Folder does not exist \ndo yuo want to create ?", "PAX Configuraton", MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation);
                    if (res != DialogResult.OK)
                        return;
                    else
                        Directory.CreateDirectory(txtLogPath.Text);
                }
            }

            // Here the ACK and transaction timeouts are only tested for being non-empty;
            // ePOS.PAX_SetConfiguration later raises them to at least 30 and 120 seconds.
            if (string.IsNullOrEmpty(txtAckTimeout.Text))
            {
                MessageBox.Show("Invalid \"ACK Timeout (Sec)\"", "PAX Configuraton", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (string.IsNullOrEmpty(txtTxnTimeout.Text))
            {
                MessageBox.Show("Invalid \"Transcation Timeout (Sec)\"", "PAX Configuraton", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (string.IsNullOrEmpty(txtSettleTimeout.Text))
            {
                MessageBox.Show("Invalid \"TMS Timeout (Sec)\"", "PAX Configuraton", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            else
            {
                int sTimeOug;
                // The TMS timeout must parse as a whole number of at least 600 seconds, so "300"
                // and "ten" are both rejected.
                if (!int.TryParse(txtSettleTimeout.Text, out sTimeOug) || sTimeOug < 600)
                {
                    MessageBox.Show("Invalid \"TMS Timeout (Sec)\"", "PAX Configuraton", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // On rejection the shared setting becomes "600", while the text box keeps what
                    // was typed.
                    ePOS.PAX_SettleTimeout = "600";
                    return;
                }
            }

            
            // Values are copied before DialogResult is set, because setting it on a modal form is
            // what lets ShowDialog return.
            returnValuesToPOS();
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Function to hanmdle the sneder infor;mation like how it was called.
        /// </summary>
        /// <param name="sender"> The sender object</param>
        /// <param name="e"> Event data </param>
        /// <returns> void </returns>
        void btnCancel_click(object sender, EventArgs e)
        {
            // Cancel writes the same values as OK without any check, then reports Cancel so
            // ePOS.PAX_Configuration returns false.
            ePOS.PAX_ComPort = cmbComPort.Text;
            ePOS.PAX_ACKTimeout = txtAckTimeout.Text;
            ePOS.PAX_TxnTimeout = txtTxnTimeout.Text;
            ePOS.PAX_SettleTimeout = txtSettleTimeout.Text;
            ePOS.PAX_ResOutputFormat = cmbOutputFromat.Text;
            ePOS.PAX_DataLogPath = txtLogPath.Text;
            ePOS.PAX_LogCaptureFlag = chkLogCaptureFlag.Checked ? "true" : "false";
            ePOS.PAX_TurnOffMirrorMode = chkTurnOffMirrorMode.Checked;
            ePOS.PAX_FormatOutputResult = chckFormatOutput.Checked ? "true" : "false";
            ePOS.PAX_EnableBluetooth = chkTurnBluetooth.Checked;
            ePOS.PAX_BluetoothDeviceInUse = cmbBluetoothDevice.Text;

            DialogResult = DialogResult.Cancel;
            Close();
        }
    }
}
