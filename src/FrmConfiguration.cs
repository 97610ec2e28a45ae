/*
 * Lets the user view and edit settings held by RegistryHandler. On load the fields are cleared,
 * the output-format list is filled from the ePOS.SupportedResponse values, and the COM port list
 * is filled through a WMI query for PAX serial ports. After that, LoadConfigurations reads the
 * registry and puts the saved values into the controls. Both lists must be filled first so that
 * setting their Text can match an existing item. Save checks the input, builds a
 * RegistryHandler.SystemSettings value, passes it to saveRegistryValues and then closes the form.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using Microsoft.Win32;
using IXVOTEC.IXVOTEC;
using System.Management;


namespace IXVOTEC
{
    public partial class FrmConfiguration : System.Windows.Forms.Form
    {
        #region FormConstructor

        internal FrmConfiguration()
        {
            // This call is required by the Windows Form Designer.
            InitializeComponent();
        }
        #endregion

        #region CloseButton

        private void cmdClose_Click(System.Object sender, System.EventArgs e)
        {
            this.Close();
        }
        #endregion

        #region Form_Load

        private void FrmConfiguration_Load(Object sender, EventArgs e)
        {
            txtAckTimeout.Text = string.Empty;
            txtSettleTimeout.Text= string.Empty;
            txtTracepath.Text = string.Empty;
            txtTxnTimeOut.Text = string.Empty;
            chkLogCapture.Checked = false;
            cmbComport.SelectedIndex = -1;
            // The designer items are removed so the list holds only the enum values bound next.
            cmbOutFormat.Items.Clear();
            cmbOutFormat.DataSource = Enum.GetValues(typeof(ePOS.SupportedResponse));
            ComPortList();

            // READ SAVED SETTINGS FROM REGISTRY
            LoadConfigurations();
        }
        #endregion

        #region comboBox

        /// <summary>
        /// Fills Ports from index 0 and returns how many entries it wrote. It returns -1 when the
        /// query finds no matching device or when anything in the block throws.
        /// </summary>
        private int GETSYSUSBDevices(ref string[] Ports)
        {
            int iTotalRet = 0;
            string psTemp = "";

            // This function returns the number of PAX devices attached to System
            ManagementObjectCollection collection = null;                //collect all the devices connect to system
            try
            {

                using (var searcher = new ManagementObjectSearcher(@"Select * From Win32_PnPEntity WHERE Caption LIKE '% Serial Port (PAX) (COM%'"))
                {
                    collection = searcher.Get();
                }

                // An empty result gives -1 rather than 0, so ComPortList shows its "No COM Port
                // Available" message.
                if (!(collection.Count > 0)) return -1;

                foreach (ManagementObject device in collection)
                {

                    psTemp = Convert.ToString(device.GetPropertyValue("Name"));
                    int iComSrNo = psTemp.IndexOf("COM");

                    // Takes the text from "COM" up to, but not including, the last character. For
                    // a Name ending "(COM5)", this keeps "COM5" and drops the closing parenthesis.
                    // A Name without "COM" makes IndexOf return -1, and Substring then throws,
                    // which the catch turns into -1.
                    Ports[iTotalRet] = psTemp.Substring(iComSrNo, (psTemp.Length - 1) - iComSrNo);
                    iTotalRet += 1;
                    // The caller passes a ten-slot array, so the loop stops after the tenth entry
                    // to stay within it.
                    if (iTotalRet > 9)                                      // check is array out of index
                    {
                        break;
                    }

                }
                return iTotalRet;
            }
            catch (System.Exception)
            {
                return -1;
            }
            finally
            {
                // Runs on every exit path, including the early -1 return and the catch.
                if (collection != null) collection.Dispose();
            }
        }

        /// <summary>
        /// Rebuilds cmbComport from scratch. On -1 the list stays empty and only a message is
        /// shown.
        /// </summary>
        private void ComPortList()
        {
            int iTotalComCnt = 0;
            String[] collection = new String[10];

            iTotalComCnt = GETSYSUSBDevices(ref collection);


            cmbComport.Items.Clear();
            if (iTotalComCnt == -1)
                MessageBox.Show("No COM Port Available");
            else
            {
                for (int i = 0; i < iTotalComCnt; i++)
                {
                    cmbComport.Items.Add(collection[i]);
                }
            }


        }

        #endregion

        #region MAP_INI_VALUES

        private void LoadConfigurations()
        {
            // readRegistryValues fills the static dllSettings, which the lines below copy into the
            // controls.
            RegistryHandler.readRegistryValues();                                   //read from registry
            chkLogCapture.Checked = RegistryHandler.dllSettings.enableTraceLog;
            txtTracepath.Text = RegistryHandler.dllSettings.tracePath;
            txtAckTimeout.Text = RegistryHandler.dllSettings.ackTimeout.ToString();
            txtTxnTimeOut.Text = RegistryHandler.dllSettings.txnTimeout.ToString();
            txtSettleTimeout.Text = RegistryHandler.dllSettings.settlementTimeout.ToString();
            cmbComport.Text = RegistryHandler.dllSettings.comPortName;
            cmbOutFormat.Text = RegistryHandler.dllSettings.responseFormatType;
            cbTurnOffMirror.Checked = RegistryHandler.dllSettings.turnOffMirrorMode;
            cbFormatOutputResult.Checked = RegistryHandler.dllSettings.formatResponse;
        }

        #endregion

        #region WRITE_INI_VALUES

        /// <summary>
        /// Checks run in order and the first failure shows a message and returns, so the form stays
        /// open for correction. int.TryParse accepts signs and surrounding whitespace, so any whole
        /// number, including a negative one, passes.
        /// </summary>
        private void cmdSave_Click(System.Object sender, System.EventArgs e)
        {
            RegistryHandler.SystemSettings tempSettings;


            if (string.IsNullOrEmpty(cmbComport.Text))
            {
                MessageBox.Show("Please select connection COM port");
                return;
            }
            if (!int.TryParse(txtAckTimeout.Text, out _))
            {
                MessageBox.Show("Please Enter ACK/NAK Timeout");
                return;
            }
            if (!int.TryParse(txtTxnTimeOut.Text, out _))
            {
                MessageBox.Show("Please Enter TXN Timeout");
                return;
            }
            if (!int.TryParse(txtSettleTimeout.Text, out _))
            {
                MessageBox.Show("Please Enter Settle Timeout");
                return;
            }

            // The trace path is checked only when log capture is on. It must be non-blank and must
            // name a folder that already exists.
            if (chkLogCapture.Checked == true)
            {
                if (txtTracepath.Text.Trim() == String.Empty)
                {
                    MessageBox.Show("Please Enter Trace Path");
                    return;
                }
                else
                {
                    if (Directory.Exists(txtTracepath.Text.Trim()) == false)
                    {
                        MessageBox.Show("Trace Folder Missing. Please create and SAVE");
                        return;
                    }
                }
            }



            // set combo for out format
            if (cmbOutFormat.SelectedIndex == -1) cmbOutFormat.Text = "DATA";

            tempSettings.enableTraceLog = chkLogCapture.Checked;
            tempSettings.tracePath = txtTracepath.Text.Trim();
            // Text that is not a whole number is rejected above, so the timeouts convert here.
            tempSettings.ackTimeout = Convert.ToInt32(txtAckTimeout.Text);
            tempSettings.txnTimeout = Convert.ToInt32(txtTxnTimeOut.Text);
            tempSettings.settlementTimeout = Convert.ToInt32(txtSettleTimeout.Text);
            tempSettings.comPortName = cmbComport.Text.Trim() ;
            // Saves the display text of the selected format, which is the enum value name bound in
            // Form_Load.
            tempSettings.responseFormatType = cmbOutFormat.Text.Trim();
            // The Bluetooth fields are always written as disabled and empty, whatever they were
            // before.
            tempSettings.enablebluetooth = false;
            tempSettings.bluetoothDeviceName = String.Empty;
            tempSettings.turnOffMirrorMode = cbTurnOffMirror.Checked;
            tempSettings.formatResponse = cbFormatOutputResult.Checked;

            // DialogResult becomes OK only when saveRegistryValues reports success. Otherwise the
            // caller sees the form closed without OK.
            bool blRetVal = RegistryHandler.saveRegistryValues(tempSettings);
            if (blRetVal)
            {
                MessageBox.Show("Successfully Saved Settings !!!");
                DialogResult = DialogResult.OK;
            }


            // Runs whether or not the save succeeded.
            Close();
        }
        #endregion

        #region BLUETOOTH_FUNCTION

        private void btnScanBluetoothDevices_Click(object sender, EventArgs e)
        {
            
        }

        private void FrmConfiguration_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // free resource if any
            }
            catch (Exception)
            {
            }
        }
        #endregion
        /// <summary>
        /// Attached to CheckedChanged by the designer. The checkbox state is read only when saving.
        /// </summary>
        private void cbTurnOffMirror_CheckedChanged(object sender, EventArgs e)
        {

        }
    }
}
