using System;
using System.Windows.Forms;
using Microsoft.Win32;
namespace IXVOTEC
{
    /// <summary>
    /// This class is used to handle the settings present in the registry settings
    /// </summary>
    static class RegistryHandler
    {
        // struct to create a structure that contains the setting that is to be stored in registry
        internal struct SystemSettings   // define the registry settings that is to be stored in registry
        {
            public string tracePath;
            public bool enableTraceLog;
            public string comPortName;
            public int ackTimeout;
            public int txnTimeout;
            public int settlementTimeout;
            public string responseFormatType;
            public bool enablebluetooth;
            public string bluetoothDeviceName;
            public bool turnOffMirrorMode;
            public bool formatResponse;

        }
        /// <summary>
        /// Filled by readRegistryValues; it keeps its earlier contents when the registry key is
        /// missing.
        /// </summary>
        internal static SystemSettings dllSettings; // structure to store and access the system settings that are globally available

        /// <summary>
        /// Read and save both use this path under HKEY_CURRENT_USER, so each Windows user has
        /// separate settings.
        /// </summary>
        static string RegPath = @"SOFTWARE\TRUST\IXVOTEC"; // path of the settings in the registry

        /// <summary>
        /// This function reads the values from the registry at the given path
        /// </summary>
        /// <returns>returns true-if success, false-if failure</returns>
        internal static bool readRegistryValues()
        {
            // read the settings from registry
            RegistryKey rKey = Registry.CurrentUser.OpenSubKey(RegPath); // open the settings folder from the registry
            // A missing key means nothing was saved yet, and the caller gets false with
            // dllSettings left unchanged.
            if (rKey == null)
                return false;
            // Each value name must match the one used in saveRegistryValues, spelling included, or
            // saved settings are not read back.
            dllSettings.enableTraceLog = Convert.ToBoolean(rKey.GetValue("TraceLog", false));   //enable trace log
            dllSettings.enablebluetooth = Convert.ToBoolean(rKey.GetValue("EnableBluetooth", "False"));  // enable bluetooth
            dllSettings.turnOffMirrorMode = Convert.ToBoolean(rKey.GetValue("TrunOffMirrorMode", true)); // turn off mirror mode
            // Timeouts are stored as strings; a non-numeric value makes Convert.ToInt32 throw, and
            // this method does not catch it.
            dllSettings.ackTimeout = Convert.ToInt32(rKey.GetValue("AckTimeout", "10"));   // ack timeout
            dllSettings.txnTimeout = Convert.ToInt32(rKey.GetValue("TxnTimout", "120"));    // txn timeout
            dllSettings.settlementTimeout = Convert.ToInt32(rKey.GetValue("SettleTimeout", "120"));   // settlement timeout
            // Missing strings become empty rather than null, so callers can use them without a
            // null check.
            dllSettings.comPortName = rKey.GetValue("Port", "").ToString();   //  port name
            dllSettings.tracePath = rKey.GetValue("TracePath", "").ToString();    // trace log path
            dllSettings.responseFormatType = rKey.GetValue("ResOutputFormat", "DATA").ToString();  // response format
            dllSettings.bluetoothDeviceName = rKey.GetValue("BluetoothDevInUse", "").ToString(); //bluetooth device name
            dllSettings.enablebluetooth = Convert.ToBoolean(rKey.GetValue("EnableBluetooth", false)); // enable the bluetooth related settings
            dllSettings.formatResponse= Convert.ToBoolean(rKey.GetValue("FormatResponse", true)); // enable message format

            rKey.Close();

            return true;
         }

        /// <summary>
        /// This function stores all the values that is to be stored in registry
        /// </summary>
        /// <param name="input">input parameters to be saved in registry</param>
        /// <returns> returns true if values are stored in registry, false if any exception occurs</returns>
        internal static bool saveRegistryValues(SystemSettings input)
        {
            RegistryKey rKey = null;
            try
            {
                // CreateSubKey opens the key if it exists and creates it otherwise.
                rKey = Registry.CurrentUser.CreateSubKey(RegPath); // create new folder if the registry is not present in the folder
                    // Values at or below the minimum are raised to it, e.g. 90 is stored as "120"
                    // while 200 stays "200".
                    string txnTimeput = input.txnTimeout <= 120 ? "120" : input.txnTimeout.ToString(); // check the condition, if txn timeout is less than 120 then set it to 120
                    // For example, an ack timeout of 5 is stored as "10".
                    string ackTimeout = input.ackTimeout <= 10 ? "10" : input.ackTimeout.ToString(); // check the condition, if ack timeout is less than 10 then set it to 10
                    // An empty or null format is stored as "DATA", the same default
                    // readRegistryValues uses.
                    string responseType = string.IsNullOrEmpty(input.responseFormatType) ? "DATA" : input.responseFormatType; // check if response format is null or empty, if true then set it to Data

                    rKey.SetValue("TraceLog", input.enableTraceLog.ToString()); // set enabletrace log to registry
                    // A null string here makes SetValue throw, so the method returns false with
                    // the earlier values already written.
                    rKey.SetValue("TracePath", input.tracePath); // set trace path to registry
                    rKey.SetValue("AckTimeout", ackTimeout);  // set ack timeout to registry
                    rKey.SetValue("TxnTimout", txnTimeput);  // set txn timeout to registry
                    // Settlement timeout has no minimum and is stored as given.
                    rKey.SetValue("SettleTimeout", input.settlementTimeout.ToString()); // set settlement time out to registry
                    rKey.SetValue("Port", input.comPortName); // set port name to registry
                    rKey.SetValue("ResOutputFormat", responseType); // set response format to registry
                    rKey.SetValue("BluetoothDevInUse", input.bluetoothDeviceName); // set bluetooth device name to registry
                    rKey.SetValue("EnableBluetooth", input.enablebluetooth.ToString()); // set enable bluetooth check to registry
                    rKey.SetValue("TrunOffMirrorMode", input.turnOffMirrorMode.ToString());// set mirror mode to registry
                    // Stored as its string form, which Convert.ToBoolean reads back as a bool.
                    rKey.SetValue("FormatResponse", input.formatResponse);// set response formatting to registry
               
                return true;
            }
            catch(Exception )
            {
                // Any registry failure, such as denied access, is reported only as false.
                return false;
            }
            finally
            {
                if (rKey != null) rKey.Close();
            }
        }
    }
}
