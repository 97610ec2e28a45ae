/*
 * Static driver for a terminal on a serial port. Callers set request values through the PAX_
 * properties or SetVariable, call one PAX_ operation, then read results from the properties, the
 * detail lists or PAX_GetTransactionResult. Each operation lists its fields for coreFunction,
 * which clears stale values, validates, opens the port, packs tag-length-value fields into an STX,
 * length, ETX and LRC frame ending in a signature field, sends it, then polls with
 * Application.DoEvents for ACK and final response. The Received handler checks the LRC, answers
 * ACK or NAK, and hands the payload to resposeDataUnPack.
 */
using System.Collections.Generic;
using System;
using System.Windows.Forms;
using System.IO;
using System.Text;
using IXVOTEC.JAVA;
using ZylSoft.Serial;
using System.Management;
using System.Linq;
using System.Xml.Linq;
using System.Security.Cryptography;

namespace IXVOTEC.JAVA
{
    /// <summary>
    /// Every member is static, so the port, the flags and all request and result values are shared
    /// by every caller in the process, and each request overwrites what the previous one left.
    /// </summary>
    public static class ePOS
    {
        #region VARs
        /// <summary>
        /// Handshake state shared by coreFunction, waitTimeout and the serial event handlers. It
        /// sits in a static field rather than a property, so code can assign its members in place;
        /// on a struct-typed property such member assignments do not compile.
        /// </summary>
        private struct ControlFlags
        {
            /// <summary>
            /// Set by SerialPort_Received when a single ACK byte arrives in time. Reset just before
            /// each send and polled by waitTimeout mode 0.
            /// </summary>
            internal bool ackReceived;
            /// <summary>
            /// Set whenever a multi-byte frame arrives in time; waitTimeout mode 1 needs it
            /// together with isFinalMessage.
            /// </summary>
            internal bool rspReceived;
            /// <summary>
            /// Full operation name such as "PAX_Sale", prefix included. The unpacker and
            /// buildResponse compare it with literal names to tell report responses from
            /// single-transaction ones, and a cancel is only sent while it is "PAX_Sale".
            /// </summary>
            internal string lastUsedTransaction;

            /// <summary>
            /// Follows the line status event: true once the status becomes None. It makes the ACK
            /// and response waits give up early and stops a frame from being sent.
            /// </summary>
            internal bool isDisconnected;
            /// <summary>
            /// True once the terminal signals that no more messages follow: tag 66 with value "00",
            /// or a frame with no tag 66 at all.
            /// </summary>
            internal bool isFinalMessage;
            /// <summary>
            /// Busy flag. While it is set, any call other than a cancel is refused, and received
            /// frames are only unpacked while it is set.
            /// </summary>
            internal bool transInProcess;
            /// <summary>
            /// Marks a cancel as under way, so a second cancel returns at once without sending
            /// another frame.
            /// </summary>
            internal bool isItCancelTrans;
            /// <summary>
            /// Cleared when a response frame starts being handled and set when unpacking ends, with
            /// or without error. The last wait loop in coreFunction waits for it.
            /// </summary>
            internal bool isProcessingRspOver;

        }
        /// <summary>
        /// Time of the last send, stamped by SerialPort_Sent. Received data arriving later than the
        /// ACK or transaction timeout after it is dropped, and starting at DateTime.MinValue means
        /// anything received before the first send is ignored.
        /// </summary>
        private static DateTime lastTrxTime = DateTime.MinValue;
        private static ControlFlags paxControlFlags;
        /// <summary>
        /// Serialises log file writes in writeOnLog.
        /// </summary>
        private static object locker = new object();
        /// <summary>
        /// Serialises resposeDataUnPack, so two frames are never decoded into the shared properties
        /// at the same time.
        /// </summary>
        private static object LOCK = new object();

        /// <summary>
        /// Names of the request fields an operation can carry. The numbers in the trailing comments
        /// are the matching VAR_ codes, which are also tag bytes, not the enum values; coreFunction
        /// maps each member to its VAR_ code when packing.
        /// </summary>
        private enum RequiredFields
        {
            invoice = 0,  //1
            amount,  //2
            extraAmount,  //3
            terminalIndex,  //44
            rrn,  //23
            terminalInvoice, //6
            additionalData, //49
            functionCode, //32
            genericField1, //33
            genericField2, //34
            genericField3, //35
            genericField4, //36
            genericField5, // 37
            uniqueNumber,//47
            cardNumber,//5
            expiryDate,//39
            authCode,//12
            activityType,//45
            originalUniqueNumber,//48
            schemeType,//46
            cardEntry,//8
            version,  //38
            merchantId,  //66
            reqEntryMode,  //67
            refrenceNumber,  //68
            orderId,  //69
            controlCardType //71
        }

        /// <summary>
        /// One entry of an operation's field list. Being in the list makes coreFunction pack the
        /// field and keeps clearFields from blanking it. shoudBeChecked only decides whether
        /// isAllRequiredFieldsOk validates the field first.
        /// </summary>
        private struct RequiredFielsStruct
        {
            public RequiredFields requiredField;
            public bool shoudBeChecked;
        }

        /// <summary>
        /// Output formats of buildResponse. PAX_GetTransactionResult picks one from the stored
        /// responseFormatType setting and uses DATA for anything other than "XML" or "JSON".
        /// </summary>
        internal enum SupportedResponse
        {
            DATA,
            XML,
            JSON
        }

        /// <summary>
        /// Field codes with two roles: keys for SetVariable and GetVariable, and tag bytes in
        /// frames. A response tag is matched as "6F" plus the tag byte in decimal, so
        /// VAR_ActionCode = 10 arrives as "6F10" and VAR_TxnAmount = 2 as "6F02". VAR_Command tags
        /// the operation code in the request header, and VAR_Cancel tags the signature field in
        /// both directions.
        /// </summary>
        private const int VAR_Command = 0,
                        VAR_ePosInvoice = 1,
                        VAR_TxnAmount = 2,
                        VAR_ExtraAmount = 3,
                        VAR_CardholderName = 4,
                        VAR_CardNumber = 5,
                        VAR_PosInvoice = 6,
                        VAR_CardName = 7,
                        VAR_EntryMode = 8,
                        VAR_SignRequired = 9,
                        VAR_ActionCode = 10,
                        VAR_ResponseMsg = 11,
                        VAR_AuthCode = 12,
                        VAR_TxnDateTime = 13,
                        VAR_EmvLabel = 14,
                        VAR_EmvAid = 15,
                        VAR_EmvTVR = 16,
                        VAR_EmvTSI = 17,
                        VAR_EmvAC = 18,
                        VAR_TotalDbCount = 19,
                        VAR_TotalCrCount = 20,
                        VAR_TotalDbAmount = 21,
                        VAR_TotalCrAmount = 22,
                        VAR_RRN = 23,
                        VAR_TID = 24,
                        VAR_Batch = 25,
                        VAR_MID = 26,
                        VAR_CHCurr = 27,
                        VAR_CHCurrExp = 28,
                        VAR_CHAmount = 29,
                        VAR_CHExchange = 30,
                        VAR_CHMarkup = 31,
                        VAR_FunctionCode = 32,
                        VAR_GenericField1 = 33,
                        VAR_GenericField2 = 34,
                        VAR_GenericField3 = 35,
                        VAR_GenericField4 = 36,
                        VAR_GenericField5 = 37,
                        VAR_Version = 38,
                        VAR_Expiry = 39,
                        VAR_Cancel = 40,
                        VAR_POS_Version = 41,
                        VAR_OS_Version = 42,
                        VAR_EMV_Version = 43,
                        VAR_TerminalIndex = 44,
                        VAR_ActivityType = 45,
                        VAR_SchemeType = 46,
                        VAR_UniqueNum = 47,
                        VAR_OrgUniqueNum = 48,
                        VAR_AddData = 49,
                        VAR_ComPort = 50,
                        VAR_ACKTimeout = 51,
                        VAR_TxnTimeout = 52,
                        VAR_SettleTimeout = 53,
                        VAR_DataLogPath = 54,
                        VAR_LogCaptureFlag = 55,
                        VAR_OutputFormat = 56,
                        VAR_FormatOutput = 57,
                        VAR_MerchantId = 66,
                        VAR_ReqEntryMode = 67,
                        VAR_RefrenceNumber = 68,
                        VAR_OrderId = 69,
                        VAR_IsMultiMerchantEnabled = 70,
                        VAR_controlCardType = 71;

        /// <summary>
        /// card names received from the terminal. Cleared before each request.
        /// </summary>
        public static List<string> PAX_CardNameList = new List<string>();

        /// <summary>
        /// debit counts received from the terminal. Cleared before each request.
        /// </summary>
        public static List<string> PAX_TotalDbCountSummary = new List<string>();

        /// <summary>
        /// credit counts received from the terminal. Cleared before each request.
        /// </summary>
        public static List<string> PAX_TotalCrCountSummary = new List<string>();

        /// <summary>
        /// debit amounts received from the terminal. Cleared before each request.
        /// </summary>
        public static List<string> PAX_TotalDbAmountSummary = new List<string>();

        /// <summary>
        /// credit amounts received from the terminal. Cleared before each request.
        /// </summary>
        public static List<string> PAX_TotalCrAmountSummary = new List<string>();

        /// <summary>
        /// transaction counts received from the terminal. Cleared before each request.
        /// </summary>
        public static List<string> PAX_TotalCountSummary = new List<string>();

        /// <summary>
        /// total amounts received from the terminal. Cleared before each request.
        /// </summary>
        public static List<string> PAX_TotalAmountSummary = new List<string>();

        /// <summary>
        /// POS invoice numbers received from the terminal. Cleared before each request.
        /// </summary>
        public static List<string> PAX_PosInvoiceDetail = new List<string>();

        /// <summary>
        /// transaction types received from the terminal. Cleared before each request.
        /// </summary>
        public static List<string> PAX_TransactionTypeDetail = new List<string>();

        /// <summary>
        /// transaction dates and times received from the terminal. Cleared before each request.
        /// </summary>
        public static List<string> PAX_TxnDateTimeDetail = new List<string>();

        /// <summary>
        /// masked card numbers received from the terminal. Cleared before each request.
        /// </summary>
        public static List<string> PAX_CardNumberDetail = new List<string>();

        /// <summary>
        /// card expiry dates received from the terminal. Cleared before each request.
        /// </summary>
        public static List<string> PAX_ExpiryDetail = new List<string>();

        /// <summary>
        /// card holder verification values received from the terminal. Cleared before each request.
        /// </summary>
        public static List<string> PAX_CardHolderVerfDetail = new List<string>();

        /// <summary>
        /// transaction amounts received from the terminal. Cleared before each request.
        /// </summary>
        public static List<string> PAX_TxnAmountDetail = new List<string>();

        /// <summary>
        /// currencies received from the terminal. Cleared before each request.
        /// </summary>
        public static List<string> PAX_CurrencyDetail = new List<string>();

        /// <summary>
        /// authorization codes received from the terminal. Cleared before each request.
        /// </summary>
        public static List<string> PAX_AuthCodeDetail = new List<string>();

        /// <summary>
        /// retrieval reference numbers received from the terminal. Cleared before each request.
        /// </summary>
        public static List<string> PAX_RRNDetail = new List<string>();

        /// <summary>
        /// EDC invoice numbers received from the terminal. Cleared before each request.
        /// </summary>
        public static List<string> PAX_eposInvoiceDetail = new List<string>();

        /// <summary>
        /// merchant names received from the terminal. Cleared before each request.
        /// </summary>
        public static List<string> PAX_MerchantNameList = new List<string>();

        /// <summary>
        /// terminal IDs received from the terminal. Cleared before each request.
        /// </summary>
        public static List<string> PAX_TIDList = new List<string>();

        /// <summary>
        /// merchant IDs received from the terminal. Cleared before each request.
        /// </summary>
        public static List<string> PAX_MIDList = new List<string>();

        /// <summary>
        /// reference numbers received from the terminal. Cleared before each request.
        /// </summary>
        public static List<string> PAX_RefrenceNumberList = new List<string>();

        /// <summary>
        /// order ids received from the terminal. Cleared before each request.
        /// </summary>
        public static List<string> PAX_OrderIdList = new List<string>();

        /// <summary>
        /// Parameters
        /// </summary>
        public static string PAX_ePosInvoice { get; set; }
        /// <summary>
        /// Request inputs and decoded results share these properties. Before each send, clearFields
        /// blanks the inputs the current request does not use, along with every result value.
        /// </summary>
        public static string PAX_TxnAmount { get; set; }
        public static string PAX_ExtraAmount { get; set; }
        public static string PAX_CardholderName { get; set; }
        public static string PAX_CardNumber { get; set; }
        public static string PAX_PosInvoice { get; set; }
        public static string PAX_CardName { get; set; }
        public static string PAX_EntryMode { get; set; }
        public static string PAX_SignRequired { get; set; }
        public static string PAX_ActionCode { get; set; }
        public static string PAX_ResponseMsg { get; set; }
        public static string PAX_AuthCode { get; set; }
        public static string PAX_TxnDateTime { get; set; }
        public static string PAX_EmvLabel { get; set; }
        public static string PAX_EmvAid { get; set; }
        public static string PAX_EmvTVR { get; set; }
        public static string PAX_EmvTSI { get; set; }
        public static string PAX_EmvAC { get; set; }
        public static string PAX_TotalDbCount { get; set; }
        public static string PAX_TotalCrCount { get; set; }
        public static string PAX_TotalDbAmount { get; set; }
        public static string PAX_TotalCrAmount { get; set; }
        public static string PAX_RRN { get; set; }
        public static string PAX_TID { get; set; }
        public static string PAX_Batch { get; set; }
        public static string PAX_MID { get; set; }
        public static string PAX_CHCurr { get; set; }
        public static string PAX_CHCurrExp { get; set; }
        public static string PAX_CHAmount { get; set; }
        public static string PAX_CHExchange { get; set; }
        public static string PAX_CHMarkup { get; set; }
        public static string PAX_FunctionCode { get; set; }
        public static string PAX_GenericField1 { get; set; }
        public static string PAX_GenericField2 { get; set; }
        public static string PAX_GenericField3 { get; set; }
        public static string PAX_GenericField4 { get; set; }
        public static string PAX_GenericField5 { get; set; }
        public static string PAX_Version { get; set; }
        public static string PAX_Expiry { get; set; }
        public static string PAX_POS_Version { get; set; }
        public static string PAX_OS_Version { get; set; }
        public static string PAX_EMV_Version { get; set; }
        public static string PAX_TerminalIndex { get; set; }
        public static string PAX_ActivityType { get; set; }
        public static string PAX_SchemeType { get; set; }
        public static string PAX_UniqueNum { get; set; }
        public static string PAX_OrgUniqueNum { get; set; }
        public static string PAX_AddData { get; set; }
        public static string PAX_MerchantId { get; set; }
        public static string PAX_ReqEntryMode { get; set; }
        public static string PAX_RefrenceNumber { get; set; }
        public static string PAX_OrderId { get; set; }
        /// <summary>
        /// Decoded from tag 70. Neither SetVariable nor GetVariable has a line for
        /// VAR_IsMultiMerchantEnabled, so it is read through this property and through
        /// buildResponse.
        /// </summary>
        public static string PAX_IsMultiMerchantEnabled { get; set; }



        /// <summary>
        /// Connection and logging settings, filled by FrmConfiguration or SetVariable and saved by
        /// PAX_SetConfiguration. The request path itself reads the port name and timeouts from
        /// RegistryHandler.dllSettings, not from these properties.
        /// </summary>
        public static string PAX_ComPort { get; set; }
        public static string PAX_ACKTimeout { get; set; }
        public static string PAX_TxnTimeout { get; set; }
        public static string PAX_SettleTimeout { get; set; }
        public static string PAX_DataLogPath { get; set; }
        public static string PAX_LogCaptureFlag { get; set; }



        public static string PAX_ResOutputFormat { get; set; } //<DATA/XML/JSON
        public static bool PAX_TurnOffMirrorMode { get; set; } //<true or false //to avoid the mirroring of the card info in terminal screen
        public static string PAX_FormatOutputResult { get; set; } //<true or false //to return formated output for xml and json
        /// <summary>
        /// When the stored Bluetooth setting is on, coreFunction returns false before opening the
        /// serial port.
        /// </summary>
        public static bool PAX_EnableBluetooth { get; set; }
        public static string PAX_BluetoothDeviceInUse { get; set; }

        /// <summary>
        /// The properties from here through PAX_TotalAmount are filled only from response tags 50
        /// to 65, and clearFields blanks each of them before every request.
        /// </summary>
        public static string PAX_TransactionType { get; set; }
        public static string PAX_MerchantName { get; set; }
        public static string PAX_MerchantAddressL1 { get; set; }
        public static string PAX_MerchantAddressL2 { get; set; }
        public static string PAX_MerchantAddressL3 { get; set; }
        public static string PAX_CardHolderVerf { get; set; }
        public static string PAX_Currency { get; set; }
        public static string PAX_IsReversed { get; set; }
        public static string PAX_ResponseCode { get; set; }
        public static string PAX_IsEpp { get; set; }
        public static string PAX_IsDCC { get; set; }
        public static string PAX_ACInfo { get; set; }
        public static string PAX_ErrorCode { get; set; }
        public static string PAX_ErrorDescription { get; set; }
        public static string PAX_TotalCount { get; set; }
        public static string PAX_TotalAmount { get; set; }
        /// <summary>
        /// Request-only value, packed as tag 71 when not empty. No SetVariable code writes it, and
        /// clearFields never blanks it.
        /// </summary>
        public static string PAX_controlCardType { get; set; }
        #endregion
        #region TransactionType
        /// <summary>
        /// Operation codes written as two hex digits. buildTransactionRequestHeader parses them as
        /// hex into one byte, so "09" becomes 0x09 but "10" becomes 0x10 and "40" becomes 0x40.
        /// </summary>
        public const string ePOS_SALE = "01";
        public const string ePOS_TIPSALE = "02";
        public const string ePOS_TIP = "03";
        public const string ePOS_TIPADJUST = "04";
        public const string ePOS_PREAUTH = "05";
        public const string ePOS_PREAUTHCOMP = "06";
        public const string ePOS_REFUND = "07";
        public const string ePOS_VOID = "08";
        public const string ePOS_SETTLE = "09";
        public const string ePOS_RESTART = "10";
        public const string ePOS_DOWNLOADAPP = "11";
        public const string ePOS_DOWNLOADPARAM = "12";
        public const string ePOS_DOWNLOADADK = "13";
        public const string ePOS_DOWNLOADTPK = "14";
        public const string ePOS_SYNCTMS = "15";
        public const string ePOS_GENERICFUNC = "16";
        public const string ePOS_LASTRECEIPT = "17";
        public const string ePOS_DUPLICATERECEIPT = "18";
        public const string ePOS_OFFLINE = "19";
        public const string ePOS_DETAILREPORT = "20";
        public const string ePOS_INITIALIZE = "21";
        public const string ePOS_VERSION = "22";
        public const string ePOS_DOTRANSACTION = "23";
        public const string ePOS_SETCONFIGURATION = "24";
        public const string ePOS_TXNINQUIRY = "25";
        public const string ePOS_SIGNON = "31";
        public const string ePOS_SIGNOFF = "32";
        public const string ePOS_ECHO = "33";
        public const string ePOS_LASTTRANASCTIONWITHRES = "34";
        public const string ePOS_SUMMARYREPORTWITHRES = "35";
        public const string ePOS_DETAILEDREPORTWITHRES = "36";
        /// <summary>
        /// coreFunction treats this code specially: it bypasses the busy check, keeps the port
        /// buffers, and is only sent while a sale is in progress.
        /// </summary>
        public const string ePOS_CANCEL = "40";
        public const string ePOS_VerifiedRefund = "41";
        public const string ePOS_PreReceiptCompletion = "42";
        #endregion

        #region commands and delimiters
        //start frame
        private const byte STX = 0x02;
        //end of frame
        private const byte ETX = 0x03;
        //pax acknowledgment
        private const byte ACK = 0x06;
        //pax negative acknowledgment
        private const byte NAK = 0x15;
        #endregion

        #region port status
        //data being received
        static ZylSoft.Serial.SerialPort serialPort;
        #endregion


        /// <summary>
        /// Runs once before first use. It creates the port object and wires the three handlers but
        /// does not open the port; openPort does that on the first request.
        /// </summary>
        static ePOS()
        {
            serialPort = new ZylSoft.Serial.SerialPort();
            // The Sent handler stamps lastTrxTime, which the Received handler uses to drop late
            // data.
            serialPort.Sent += new System.EventHandler<ZylSoft.Serial.DataEventArgs>(SerialPort_Sent);
            serialPort.Received += new System.EventHandler<ZylSoft.Serial.DataEventArgs>(SerialPort_Received); //Assign the function, which will receive all data from port
            serialPort.LineStatusChanged += new System.EventHandler<ZylSoft.Serial.LineStatusEventArgs>(SerialPort_LineStatusChanged);
        }

        /// <summary>
        /// Closes the port if it is open and logs the closing. Any exception is swallowed, so this
        /// call never fails.
        /// </summary>
        public static void dispose() {
            try {
                if(serialPort.IsConnected())
                    serialPort.Close();
                // Logged through ePOSErrorMessage with isError false, which sets PAX_ResponseMsg
                // to this text and sets PAX_ActionCode to "1" if it was empty.
                ePOSErrorMessage("Closing connection with existing port", false, "Closing application");
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Set parameter values  Mandatory
        /// </summary>
        /// <param name="I">
        ///  Integer Parameter code   Mandatory
        /// </param>
        /// <param name="Data">
        ///  Data to set   Mandatory
        /// </param>
        /// <returns>
        /// boolean type     /// returns true if function is successfully set else False
        /// </returns>
        public static bool SetVariable(int I, string Data)
        {
            // Every call writes a banner line to the trace log, so setting many values adds one
            // banner per value.
            formatLogHeader("SetVariable");
            try
            {
                // Each test runs on its own, but the codes are distinct, so at most one property
                // is written. A code with no line here, such as VAR_Command, VAR_Cancel or
                // VAR_controlCardType, changes nothing and still returns true. VAR_OutputFormat
                // and VAR_FormatOutput write PAX_ResOutputFormat and PAX_FormatOutputResult.
                if (VAR_ePosInvoice == I) PAX_ePosInvoice = Data;
                if (VAR_TxnAmount == I) PAX_TxnAmount = Data;
                if (VAR_ExtraAmount == I) PAX_ExtraAmount = Data;
                if (VAR_CardholderName == I) PAX_CardholderName = Data;
                if (VAR_CardNumber == I) PAX_CardNumber = Data;
                if (VAR_PosInvoice == I) PAX_PosInvoice = Data;
                if (VAR_CardName == I) PAX_CardName = Data;
                if (VAR_EntryMode == I) PAX_EntryMode = Data;
                if (VAR_SignRequired == I) PAX_SignRequired = Data;
                if (VAR_ActionCode == I) PAX_ActionCode = Data;
                if (VAR_ResponseMsg == I) PAX_ResponseMsg = Data;
                if (VAR_AuthCode == I) PAX_AuthCode = Data;
                if (VAR_TxnDateTime == I) PAX_TxnDateTime = Data;
                if (VAR_EmvLabel == I) PAX_EmvLabel = Data;
                if (VAR_EmvAid == I) PAX_EmvAid = Data;
                if (VAR_EmvTVR == I) PAX_EmvTVR = Data;
                if (VAR_EmvTSI == I) PAX_EmvTSI = Data;
                if (VAR_EmvAC == I) PAX_EmvAC = Data;
                if (VAR_TotalDbCount == I) PAX_TotalDbCount = Data;
                if (VAR_TotalCrCount == I) PAX_TotalCrCount = Data;
                if (VAR_TotalDbAmount == I) PAX_TotalDbAmount = Data;
                if (VAR_TotalCrAmount == I) PAX_TotalCrAmount = Data;
                if (VAR_RRN == I) PAX_RRN = Data;
                if (VAR_TID == I) PAX_TID = Data;
                if (VAR_Batch == I) PAX_Batch = Data;
                if (VAR_MID == I) PAX_MID = Data;
                if (VAR_CHCurr == I) PAX_CHCurr = Data;
                if (VAR_CHCurrExp == I) PAX_CHCurrExp = Data;
                if (VAR_CHAmount == I) PAX_CHAmount = Data;
                if (VAR_CHExchange == I) PAX_CHExchange = Data;
                if (VAR_CHMarkup == I) PAX_CHMarkup = Data;
                if (VAR_FunctionCode == I) PAX_FunctionCode = Data;
                if (VAR_GenericField1 == I) PAX_GenericField1 = Data;
                if (VAR_GenericField2 == I) PAX_GenericField2 = Data;
                if (VAR_GenericField3 == I) PAX_GenericField3 = Data;
                if (VAR_GenericField4 == I) PAX_GenericField4 = Data;
                if (VAR_GenericField5 == I) PAX_GenericField5 = Data;
                if (VAR_Version == I) PAX_Version = Data;
                if (VAR_Expiry == I) PAX_Expiry = Data;
                if (VAR_POS_Version == I) PAX_POS_Version = Data;
                if (VAR_OS_Version == I) PAX_OS_Version = Data;
                if (VAR_EMV_Version == I) PAX_EMV_Version = Data;
                if (VAR_TerminalIndex == I) PAX_TerminalIndex = Data;
                if (VAR_ActivityType == I) PAX_ActivityType = Data;
                if (VAR_SchemeType == I) PAX_SchemeType = Data;
                if (VAR_UniqueNum == I) PAX_UniqueNum = Data;
                if (VAR_OrgUniqueNum == I) PAX_OrgUniqueNum = Data;
                if (VAR_AddData == I) PAX_AddData = Data;
                if (VAR_ComPort == I) PAX_ComPort = Data;
                if (VAR_ACKTimeout == I) PAX_ACKTimeout = Data;
                if (VAR_TxnTimeout == I) PAX_TxnTimeout = Data;
                if (VAR_SettleTimeout == I) PAX_SettleTimeout = Data;
                if (VAR_DataLogPath == I) PAX_DataLogPath = Data;
                if (VAR_LogCaptureFlag == I) PAX_LogCaptureFlag = Data;
                if (VAR_OutputFormat == I) PAX_ResOutputFormat = Data;
                if (VAR_FormatOutput == I) PAX_FormatOutputResult = Data;
                if (VAR_MerchantId == I) PAX_MerchantId = Data;
                if (VAR_ReqEntryMode == I) PAX_ReqEntryMode = Data;
                if (VAR_RefrenceNumber == I) PAX_RefrenceNumber = Data;
                if (VAR_OrderId == I) PAX_OrderId = Data;
                return true;
            }
            catch (Exception ex)
            {
                ePOSErrorMessage(ex.Message, true, "Set variable");
                return false;
            }
        }

        /// <summary>
        /// Get value of parameters  Mandatory
        /// </summary>
        /// <param name="I">
        ///  Value of the integer Parameter   Mandatory
        /// </param>
        /// <returns>
        /// string type
        /// </returns>
        public static string GetVariable(int I)
        {
            // Codes with no branch return string.Empty, as does a property that clearFields
            // blanked; a property never set returns null.
            formatLogHeader("GetVariable");
            if (VAR_ePosInvoice == I) return PAX_ePosInvoice;
            else if (VAR_TxnAmount == I) return PAX_TxnAmount;
            else if (VAR_ExtraAmount == I) return PAX_ExtraAmount;
            else if (VAR_CardholderName == I) return PAX_CardholderName;
            else if (VAR_CardNumber == I) return PAX_CardNumber;
            else if (VAR_PosInvoice == I) return PAX_PosInvoice;
            else if (VAR_CardName == I) return PAX_CardName;
            else if (VAR_EntryMode == I) return PAX_EntryMode;
            else if (VAR_SignRequired == I) return PAX_SignRequired;
            else if (VAR_ActionCode == I) return PAX_ActionCode;
            else if (VAR_ResponseMsg == I) return PAX_ResponseMsg;
            else if (VAR_AuthCode == I) return PAX_AuthCode;
            else if (VAR_TxnDateTime == I) return PAX_TxnDateTime;
            else if (VAR_EmvLabel == I) return PAX_EmvLabel;
            else if (VAR_EmvAid == I) return PAX_EmvAid;
            else if (VAR_EmvTVR == I) return PAX_EmvTVR;
            else if (VAR_EmvTSI == I) return PAX_EmvTSI;
            else if (VAR_EmvAC == I) return PAX_EmvAC;
            else if (VAR_TotalDbCount == I) return PAX_TotalDbCount;
            else if (VAR_TotalCrCount == I) return PAX_TotalCrCount;
            else if (VAR_TotalDbAmount == I) return PAX_TotalDbAmount;
            else if (VAR_TotalCrAmount == I) return PAX_TotalCrAmount;
            else if (VAR_RRN == I) return PAX_RRN;
            else if (VAR_TID == I) return PAX_TID;
            else if (VAR_Batch == I) return PAX_Batch;
            else if (VAR_MID == I) return PAX_MID;
            else if (VAR_CHCurr == I) return PAX_CHCurr;
            else if (VAR_CHCurrExp == I) return PAX_CHCurrExp;
            else if (VAR_CHAmount == I) return PAX_CHAmount;
            else if (VAR_CHExchange == I) return PAX_CHExchange;
            else if (VAR_CHMarkup == I) return PAX_CHMarkup;
            else if (VAR_FunctionCode == I) return PAX_FunctionCode;
            else if (VAR_GenericField1 == I) return PAX_GenericField1;
            else if (VAR_GenericField2 == I) return PAX_GenericField2;
            else if (VAR_GenericField3 == I) return PAX_GenericField3;
            else if (VAR_GenericField4 == I) return PAX_GenericField4;
            else if (VAR_GenericField5 == I) return PAX_GenericField5;
            else if (VAR_Version == I) return PAX_Version;
            else if (VAR_Expiry == I) return PAX_Expiry;
            else if (VAR_POS_Version == I) return PAX_POS_Version;
            else if (VAR_OS_Version == I) return PAX_OS_Version;
            else if (VAR_EMV_Version == I) return PAX_EMV_Version;
            else if (VAR_TerminalIndex == I) return PAX_TerminalIndex;
            else if (VAR_ActivityType == I) return PAX_ActivityType;
            else if (VAR_SchemeType == I) return PAX_SchemeType;
            else if (VAR_UniqueNum == I) return PAX_UniqueNum;
            else if (VAR_OrgUniqueNum == I) return PAX_OrgUniqueNum;
            else if (VAR_AddData == I) return PAX_AddData;
            else if (VAR_ComPort == I) return PAX_ComPort;
            else if (VAR_ACKTimeout == I) return PAX_ACKTimeout;
            else if (VAR_TxnTimeout == I) return PAX_TxnTimeout;
            else if (VAR_SettleTimeout == I) return PAX_SettleTimeout;
            else if (VAR_DataLogPath == I) return PAX_DataLogPath;
            else if (VAR_LogCaptureFlag == I) return PAX_LogCaptureFlag;
            else if (VAR_OutputFormat == I) return PAX_ResOutputFormat;
            else if (VAR_FormatOutput == I) return PAX_FormatOutputResult;
            else if (VAR_MerchantId == I) return PAX_MerchantId;
            else if (VAR_ReqEntryMode == I) return PAX_ReqEntryMode;
            else if (VAR_RefrenceNumber == I) return PAX_RefrenceNumber;
            else if (VAR_OrderId == I) return PAX_OrderId;
            else if (VAR_controlCardType == I) return PAX_controlCardType;
            else
                return string.Empty;
        }

        #region Terminal functions
        /// <summary>
        /// Reloads the stored settings, logs them, drops any open connection and sends the
        /// initialise command with no fields.
        /// </summary>
        public static bool PAX_Initialisation()
        {
            formatLogHeader("PAX_Initialisation");
            writeOnLog("Clearing buffers");
            // When no key is found only a note is logged, and the request below runs with whatever
            // RegistryHandler.dllSettings holds.
            bool keyFound = RegistryHandler.readRegistryValues();
            if (!keyFound)
                writeOnLog("Key not found loading default values.");
            else
            {
                writeOnLog("Key found, loading values from it");
                // Labels are padded to 18 columns so the values line up; "Turn off Mirror Mode"
                // has 20 characters and is left unpadded, since PadRight never truncates.
                int padLength = 18;
                writeOnLog("Clearing");
                writeOnLog("Log Path".PadRight(padLength) + ": " + RegistryHandler.dllSettings.tracePath);
                writeOnLog("Ack Timeout".PadRight(padLength) + ": " + RegistryHandler.dllSettings.ackTimeout.ToString());
                writeOnLog("Txn Timeout".PadRight(padLength) + ": " + RegistryHandler.dllSettings.txnTimeout.ToString());
                writeOnLog("Set Timeout".PadRight(padLength) + ": " + RegistryHandler.dllSettings.settlementTimeout.ToString());
                writeOnLog("COM Port".PadRight(padLength) + ": " + RegistryHandler.dllSettings.comPortName);
                writeOnLog("Trace Enabled".PadRight(padLength) + ": " + RegistryHandler.dllSettings.enableTraceLog.ToString());
                writeOnLog("Output Format".PadRight(padLength) + ": " + RegistryHandler.dllSettings.responseFormatType);
                writeOnLog("Bluetooth Enabled".PadRight(padLength) + ": " + RegistryHandler.dllSettings.enablebluetooth.ToString());
                writeOnLog("Bluetooth device".PadRight(padLength) + ": " + RegistryHandler.dllSettings.bluetoothDeviceName);
                writeOnLog("Turn off Mirror Mode".PadRight(padLength) + ": " + RegistryHandler.dllSettings.turnOffMirrorMode.ToString());
                writeOnLog("Format Response".PadRight(padLength) + ": " + RegistryHandler.dllSettings.formatResponse.ToString());
            }

            // openPort keeps a port that is already connected, so closing it here makes the next
            // open use the port name just loaded.
            if (serialPort.IsConnected())
                serialPort.Close();

            // An empty field list makes clearFields blank every input in its full list before the
            // initialise frame goes out.
            return coreFunction("PAX_Initialisation", ePOS_INITIALIZE, new List<RequiredFielsStruct>());
        }

        public static bool PAX_Configuration()
        {
            formatLogHeader("PAX_Configuration");
            // The form fills its port list in its constructor and writes its values straight into
            // the PAX_ properties; nothing is stored until PAX_SetConfiguration is called.
            FrmConfiguration configurationForm = new FrmConfiguration();
            try
            {
                writeOnLog(Environment.NewLine + "PAX_Configuration");
                // Cancel, including closing the window, returns false, although the form has still
                // copied its values into the properties.
                if (configurationForm.ShowDialog() == DialogResult.Cancel)
                    return false;

                // Sets PAX_ResponseMsg to the success text and, if it was empty, PAX_ActionCode to
                // "1".
                ePOSErrorMessage("Successfully Processed !!!", false);
                return true;
            }
            catch (Exception ex)
            {
                ePOSErrorMessage(ex.Message);
                return false;
            }
            finally
            {
                // Disposed in finally so the form is released whether ShowDialog returned or
                // threw.
                configurationForm.Dispose();
            }
        }

        public static bool PAX_Sale()
        {
            formatLogHeader("PAX_Sale");
            // Fields are packed in this list order. Invoice, amount and terminal index are
            // validated; merchant id, requested entry mode, reference number and control card type
            // are sent only when not empty.
            List<RequiredFielsStruct> fields = new List<RequiredFielsStruct>();
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.invoice, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.amount, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.terminalIndex, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.merchantId, shoudBeChecked = false });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.reqEntryMode, shoudBeChecked = false });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.refrenceNumber, shoudBeChecked = false });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.controlCardType, shoudBeChecked = false });
            return coreFunction("PAX_Sale", ePOS_SALE, fields);
        }

        public static bool PAX_VerifiedRefund()
        {
            formatLogHeader("PAX_VerifiedRefund");
            // All four fields are validated. No invoice entry is listed, so clearFields blanks
            // PAX_ePosInvoice before sending.
            List<RequiredFielsStruct> fields = new List<RequiredFielsStruct>();
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.amount, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.terminalIndex, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.refrenceNumber, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.orderId, shoudBeChecked = true });
            return coreFunction("PAX_VerifiedRefund", ePOS_VerifiedRefund, fields);
        }

        public static bool PAX_PreReceiptCompletion()
        {
            formatLogHeader("PAX_PreReceiptCompletion");
            // Sends the extra amount instead of the main amount, and validates terminal index,
            // terminal invoice and reference number. PAX_TxnAmount is not listed, so it is cleared
            // before sending.
            List<RequiredFielsStruct> fields = new List<RequiredFielsStruct>();
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.terminalIndex, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.extraAmount, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.terminalInvoice, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.refrenceNumber, shoudBeChecked = true });
            return coreFunction("PAX_PreReceiptCompletion", ePOS_PreReceiptCompletion, fields);
        }

        public static bool PAX_GetVersion()
        {
            formatLogHeader("PAX_GetVersion");
            PAX_Version = "3.12";
            // Sends only the header and the signature. Any tags 38 and 41 to 43 in the response
            // fill PAX_Version, PAX_POS_Version, PAX_OS_Version and PAX_EMV_Version.
            return coreFunction("PAX_GetVersion", ePOS_VERSION, new List<RequiredFielsStruct>());
        }

        public static bool PAX_SaleWithTip()
        {
            formatLogHeader("PAX_SaleWithTip");
            // Like PAX_Sale, but the tip travels as extraAmount and must be a non-zero amount. The
            // terminal index is not listed, so it is cleared and not sent.
            List<RequiredFielsStruct> fields = new List<RequiredFielsStruct>();
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.invoice, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.amount, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.extraAmount, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.merchantId, shoudBeChecked = false });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.reqEntryMode, shoudBeChecked = false });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.refrenceNumber, shoudBeChecked = false });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.controlCardType, shoudBeChecked = false });
            return coreFunction("PAX_SaleWithTip", ePOS_TIPSALE, fields);
        }

        public static bool PAX_PreReceipt()
        {
            formatLogHeader("PAX_PreReceipt");
            // Sent with the ePOS_TIP code. Only invoice and amount are validated, and the
            // reference number goes out only when set.
            List<RequiredFielsStruct> fields = new List<RequiredFielsStruct>();
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.invoice, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.amount, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.refrenceNumber, shoudBeChecked = false });
            return coreFunction("PAX_PreReceipt", ePOS_TIP, fields);
        }

        public static bool PAX_Refund()
        {
            formatLogHeader("PAX_Refund");
            // Invoice, amount and terminal index are validated; the extra amount is not listed and
            // is cleared.
            List<RequiredFielsStruct> fields = new List<RequiredFielsStruct>();
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.invoice, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.amount, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.terminalIndex, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.refrenceNumber, shoudBeChecked = false });
            return coreFunction("PAX_Refund", ePOS_REFUND, fields);
        }

        public static bool PAX_Preauth()
        {
            formatLogHeader("PAX_Preauth");
            // Same checks as PAX_PreReceipt but sent with the ePOS_PREAUTH code; the terminal
            // index is cleared.
            List<RequiredFielsStruct> fields = new List<RequiredFielsStruct>();
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.invoice, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.amount, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.refrenceNumber, shoudBeChecked = false });
            return coreFunction("PAX_Preauth", ePOS_PREAUTH, fields);
        }

        public static bool PAX_TipAdjust()
        {
            formatLogHeader("PAX_TipAdjust");
            // Needs the original terminal invoice and RRN. The RRN is sent as ASCII text, while
            // the terminal invoice is padded to six digits and packed into three bytes.
            List<RequiredFielsStruct> fields = new List<RequiredFielsStruct>();
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.invoice, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.terminalInvoice, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.extraAmount, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.rrn, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.refrenceNumber, shoudBeChecked = false });
            return coreFunction("PAX_TipAdjust", ePOS_TIPADJUST, fields);
        }

        public static bool PAX_PreauthCompletion()
        {
            formatLogHeader("PAX_PreauthCompletion");
            // Only the amount is validated. An empty RRN or terminal invoice is left out of the
            // frame, as are an empty reference number and order id. The invoice is packed as ASCII
            // even when empty.
            List<RequiredFielsStruct> fields = new List<RequiredFielsStruct>();
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.invoice, shoudBeChecked = false });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.terminalInvoice, shoudBeChecked = false });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.amount, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.rrn, shoudBeChecked = false });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.refrenceNumber, shoudBeChecked = false });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.orderId, shoudBeChecked = false });
            return coreFunction("PAX_PreauthCompletion", ePOS_PREAUTHCOMP, fields);
        }

        public static bool PAX_Void()
        {
            formatLogHeader("PAX_Void");
            // Identifies the transaction only by terminal invoice and terminal index; the invoice
            // and amounts are cleared.
            List<RequiredFielsStruct> fields = new List<RequiredFielsStruct>();
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.terminalInvoice, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.terminalIndex, shoudBeChecked = true });
            return coreFunction("PAX_Void", ePOS_VOID, fields);
        }

        public static bool PAX_Settle()
        {
            formatLogHeader("PAX_Settle");
            // With an empty list every input in the full list is blanked, and the frame carries
            // only the command and signature. The response wait uses the txnTimeout setting, as it
            // does for every operation.
            return coreFunction("PAX_Settle", ePOS_SETTLE, new List<RequiredFielsStruct>());
        }

        public static bool PAX_CancelTransaction()
        {
            formatLogHeader("PAX_CancelTransaction");
            // Goes through the cancel branch of coreFunction. It is sent only once, while a
            // PAX_Sale is in progress; otherwise it returns true without sending anything.
            return coreFunction("PAX_CancelTransaction", ePOS_CANCEL, new List<RequiredFielsStruct>());
        }

        public static bool PAX_Restart()
        {
            formatLogHeader("PAX_Restart");
            // Command-only request. Like every empty list, it blanks the listed inputs before
            // sending.
            return coreFunction("PAX_Restart", ePOS_RESTART, new List<RequiredFielsStruct>());
        }

        public static bool PAX_DownloadApp()
        {
            formatLogHeader("PAX_DownloadApp");
            // The download and sync operations below differ only in the operation code they send.
            return coreFunction("PAX_DownloadApp", ePOS_DOWNLOADAPP, new List<RequiredFielsStruct>());
        }

        public static bool PAX_DownloadParam()
        {
            formatLogHeader("PAX_DownloadParam");
            return coreFunction("PAX_DownloadParam", ePOS_DOWNLOADPARAM, new List<RequiredFielsStruct>());
        }

        public static bool PAX_DownloadADK()
        {
            formatLogHeader("PAX_DownloadADK");
            return coreFunction("PAX_DownloadADK", ePOS_DOWNLOADADK, new List<RequiredFielsStruct>());
        }

        public static bool PAX_DownloadTPK()
        {
            formatLogHeader("PAX_DownloadTPK");
            return coreFunction("PAX_DownloadTPK", ePOS_DOWNLOADTPK, new List<RequiredFielsStruct>());
        }

        public static bool PAX_SyncTMS()
        {
            formatLogHeader("PAX_SyncTMS");
            return coreFunction("PAX_SyncTMS", ePOS_SYNCTMS, new List<RequiredFielsStruct>());
        }

        public static bool PAX_LastReceipt()
        {
            formatLogHeader("PAX_LastReceipt");
            // Command-only request; the receipt data comes back in the result properties.
            return coreFunction("PAX_LastReceipt", ePOS_LASTRECEIPT, new List<RequiredFielsStruct>());
        }

        public static bool PAX_DuplicateReceipt()
        {
            formatLogHeader("PAX_DuplicateReceipt");
            // The terminal invoice is validated, then padded to six digits and sent two digits per
            // byte, so "45" goes out as 00 00 45.
            List<RequiredFielsStruct> fields = new List<RequiredFielsStruct>();
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.terminalInvoice, shoudBeChecked = true });
            return coreFunction("PAX_DuplicateReceipt", ePOS_DUPLICATERECEIPT, fields);
        }

        public static bool PAX_SetConfiguration()
        {
            formatLogHeader("PAX_SetConfiguration");
            try
            {
                writeOnLog("Checking if port is set");
                // With no port chosen, the first device found by the WMI search is stored in
                // PAX_ComPort.
                if (string.IsNullOrEmpty(PAX_ComPort))
                {
                    writeOnLog("Port not found, trying to get available port.");
                    if (!getPaxSerialPort())
                    {
                        ePOSErrorMessage("COM Port Not Found");
                        return false;
                    }
                }

                // Each missing value stops the save with false and a message; the first failure
                // wins.
                if (string.IsNullOrEmpty(PAX_ACKTimeout))
                {
                    ePOSErrorMessage("ACK Timeout Missing");
                    return false;
                }

                if (string.IsNullOrEmpty(PAX_TxnTimeout))
                {
                    ePOSErrorMessage("Settlemnet Timeout Missing");
                    return false;
                }

                if (string.IsNullOrEmpty(PAX_DataLogPath))
                {
                    ePOSErrorMessage("Data Log Path Missing");
                    return false;
                }

                // Here the log folder must already exist, unlike in the form, which offers to
                // create it.
                if (!Directory.Exists(PAX_DataLogPath))
                {
                    ePOSErrorMessage("Data Log Folder Doesn't exist");
                    return false;
                }

                // Unset output options default to plain DATA output without formatting.
                if (string.IsNullOrEmpty(PAX_ResOutputFormat))
                    PAX_ResOutputFormat = "DATA";

                if (string.IsNullOrEmpty(PAX_FormatOutputResult))
                    PAX_FormatOutputResult = "false";

                // Timeouts are raised to a floor: a transaction timeout of "60" becomes "120" and
                // an ACK timeout of "10" becomes "30". A non-numeric value makes Convert.ToInt32
                // throw, which the catch reports and turns into false.
                if (Convert.ToInt32(PAX_TxnTimeout) < 120)
                    PAX_TxnTimeout = "120";

                if (Convert.ToInt32(PAX_ACKTimeout) < 30)
                    PAX_ACKTimeout = "30";

                RegistryHandler.SystemSettings settings = new RegistryHandler.SystemSettings();
                // Convert.ToBoolean accepts "true" or "false" in any letter case and treats null
                // as false; other text throws into the catch.
                settings.enableTraceLog = Convert.ToBoolean(PAX_LogCaptureFlag);
                settings.enablebluetooth = PAX_EnableBluetooth;
                settings.ackTimeout = Convert.ToInt32(PAX_ACKTimeout);
                settings.txnTimeout = Convert.ToInt32(PAX_TxnTimeout);
                // The settle timeout gets no floor here; the form's OK button is what requires at
                // least 600.
                settings.settlementTimeout = Convert.ToInt32(PAX_SettleTimeout);
                settings.tracePath = PAX_DataLogPath;
                settings.comPortName = PAX_ComPort;
                settings.bluetoothDeviceName = PAX_BluetoothDeviceInUse;
                settings.responseFormatType = PAX_ResOutputFormat;
                settings.turnOffMirrorMode = PAX_TurnOffMirrorMode;
                settings.formatResponse = Convert.ToBoolean(PAX_FormatOutputResult);

                // The result of saveRegistryValues is returned unchanged, and the success message
                // is recorded only when it is true.
                bool saved = RegistryHandler.saveRegistryValues(settings);
                if (saved)
                    ePOSErrorMessage("Successfully Processed !!!", false);
                return saved;
            }
            catch (Exception ex)
            {
                ePOSErrorMessage(ex.Message);
                writeOnLog("PAX_SetConfiguration" + ex.Message);
                return false;
            }
        }

        public static bool PAX_SignOff()
        {
            formatLogHeader("PAX_SignOff");
            List<RequiredFielsStruct> fields = new List<RequiredFielsStruct>();
            // Additional data is validated as non-empty and sent as ASCII text.
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.additionalData, shoudBeChecked = true });
            return coreFunction("PAX_SignOff", ePOS_SIGNOFF, fields);
        }

        public static bool PAX_SignOn()
        {
            formatLogHeader("PAX_SignOn");
            List<RequiredFielsStruct> fields = new List<RequiredFielsStruct>();
            // Same shape as PAX_SignOff, with the sign-on code.
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.additionalData, shoudBeChecked = true });
            return coreFunction("PAX_SignOn", ePOS_SIGNON, fields);
        }

        public static bool PAX_Echo()
        {
            formatLogHeader("PAX_Echo");
            List<RequiredFielsStruct> fields = new List<RequiredFielsStruct>();
            // Same shape as PAX_SignOff, with the echo code.
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.additionalData, shoudBeChecked = true });
            return coreFunction("PAX_Echo", ePOS_ECHO, fields);
        }

        public static bool PAX_GenericFunction()
        {
            formatLogHeader("PAX_GenericFunction");
            List<RequiredFielsStruct> fields = new List<RequiredFielsStruct>();
            // Only the function code is validated. The five generic fields are always packed as
            // ASCII, so an empty one goes out with length 0.
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.functionCode, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.genericField1, shoudBeChecked = false });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.genericField2, shoudBeChecked = false });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.genericField3, shoudBeChecked = false });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.genericField4, shoudBeChecked = false });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.genericField5, shoudBeChecked = false });
            return coreFunction("PAX_GenericFunction", ePOS_GENERICFUNC, fields);
        }

        public static bool PAX_TxnInquiry()
        {
            formatLogHeader("PAX_TxnInquiry");
            List<RequiredFielsStruct> fields = new List<RequiredFielsStruct>();
            // The unique number is validated and sent as ASCII text.
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.uniqueNumber, shoudBeChecked = true });
            return coreFunction("PAX_TxnInquiry", ePOS_TXNINQUIRY, fields);
        }

        public static bool PAX_ManualAuth()
        {
            formatLogHeader("PAX_ManualAuth");
            // The card number must have at least 12 characters and the expiry exactly 4. The card
            // number is padded to an even digit count and packed two digits per byte, so 13 digits
            // become 14 and then 7 bytes. The auth code goes as ASCII text.
            List<RequiredFielsStruct> fields = new List<RequiredFielsStruct>();
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.invoice, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.cardNumber, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.expiryDate, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.amount, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.authCode, shoudBeChecked = true });
            return coreFunction("PAX_ManualAuth", ePOS_OFFLINE, fields);
        }

        public static string PAX_GetTransactionResult()
        {
            // The format comes from the stored setting, not PAX_ResOutputFormat, and the
            // comparison is exact, so "xml" falls through to DATA.
            switch (RegistryHandler.dllSettings.responseFormatType)
            {
                case "XML":
                    string xmlResponse = buildResponse(SupportedResponse.XML);
                    // formatResponse also makes handleFormatData add a newline after each piece;
                    // reformatXML then re-indents the whole document.
                    if (RegistryHandler.dllSettings.formatResponse)
                        return reformatXML(xmlResponse);
                    return xmlResponse;

                case "JSON":
                    string jsonResponse = buildResponse(SupportedResponse.JSON);
                    if (!RegistryHandler.dllSettings.formatResponse)
                        return jsonResponse;
                    // Re-indents the JSON with two spaces per level.
                    return FormatJson(jsonResponse, "  ");

                default:
                    return buildResponse(SupportedResponse.DATA);
            }
        }

        /// <summary>
        /// Pretty-prints JSON one character at a time through a LINQ query whose let clauses update
        /// the counters as a side effect. This relies on string.Concat enumerating the query once,
        /// in order; null input gives an empty string.
        /// </summary>
        public static string FormatJson(string json, string indent = "  ")
        {
            int indentation = 0;
            int quoteCount = 0;
            int escapeCount = 0;

            // escaped is true for the character right after a lone backslash. quotes counts
            // unescaped double quotes, so an even count means the character is outside a string.
            // Outside strings a colon becomes ": ", whitespace is dropped, a comma is followed by
            // a newline and the current indent, an opening brace or bracket is followed by a
            // newline one level deeper, and a closing one is preceded by a newline one level
            // shallower.
            var result =
                from ch in (json ?? string.Empty)
                let escaped = (ch == '\\' ? escapeCount++ : escapeCount > 0 ? escapeCount-- : escapeCount) > 0
                let quotes = ch == '"' && !escaped ? quoteCount++ : quoteCount
                let unquoted = quotes % 2 == 0
                let colon = ch == ':' && unquoted ? ": " : null
                let nospace = char.IsWhiteSpace(ch) && unquoted ? string.Empty : null
                let lineBreak = ch == ',' && unquoted ? string.Concat(ch.ToString(), Environment.NewLine, string.Concat(Enumerable.Repeat(indent, indentation))) : null
                let openChar = (ch == '{' || ch == '[') && unquoted ? string.Concat(ch.ToString(), Environment.NewLine, string.Concat(Enumerable.Repeat(indent, ++indentation))) : ch.ToString()
                let closeChar = (ch == '}' || ch == ']') && unquoted ? string.Concat(Environment.NewLine, string.Concat(Enumerable.Repeat(indent, --indentation)), ch.ToString()) : ch.ToString()
                select colon ?? nospace ?? lineBreak ?? (openChar.Length > 1 ? openChar : closeChar);

            // For {"a":[1,2]} the lines are {, then "a": [ at two spaces, then 1, and 2 at four,
            // then ] at two and } at none.
            return string.Concat(result);
        }

        public static bool PAX_DetailReport()
        {
            formatLogHeader("PAX_DetailReport");
            // Only adds its own log banner and delegates, so the terminal gets the print-only
            // detail report command.
            return PAX_DetailReportPrintOnly();
        }

        public static bool PAX_DetailReportPrintOnly()
        {
            formatLogHeader("PAX_DetailReportPrintOnly");
            // The terminal handles the report itself; the response carries no detail rows.
            return coreFunction("PAX_DetailReportPrintOnly", ePOS_DETAILREPORT, new List<RequiredFielsStruct>());
        }

        public static bool PAX_DetailReportWithResponse()
        {
            formatLogHeader("PAX_DetailReportWithResponse");
            // The stored name "PAX_DetailReportWithResponse" switches the unpacker and
            // buildResponse to list mode, where each report row's values stay in the detail lists.
            return coreFunction("PAX_DetailReportWithResponse", ePOS_DETAILEDREPORTWITHRES, new List<RequiredFielsStruct>());
        }

        public static bool PAX_SummaryReportWithResponse()
        {
            formatLogHeader("PAX_SummaryReportWithResponse");
            // The stored name switches buildResponse to the summary layout built from the summary
            // lists.
            return coreFunction("PAX_SummaryReportWithResponse", ePOS_SUMMARYREPORTWITHRES, new List<RequiredFielsStruct>());
        }

        public static bool PAX_LastTransactionWithResponse()
        {
            formatLogHeader("PAX_LastTransactionWithResponse");
            // After a successful unpack for this operation, resposeDataUnPack overwrites
            // PAX_ActionCode with "1" and PAX_ResponseMsg with "Approved".
            return coreFunction("PAX_LastTransactionWithResponse", ePOS_LASTTRANASCTIONWITHRES, new List<RequiredFielsStruct>());
        }

        public static bool PAX_DoTransaction()
        {
            formatLogHeader("PAX_DoTransaction");
            // Activity type, scheme type and card entry each go as one byte from two hex digits,
            // with "1" widened to "01". Unique numbers and additional data go as ASCII, and
            // amounts as 6 bytes of packed digits.
            List<RequiredFielsStruct> fields = new List<RequiredFielsStruct>();
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.activityType, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.uniqueNumber, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.originalUniqueNumber, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.schemeType, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.cardEntry, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.amount, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.extraAmount, shoudBeChecked = false });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.additionalData, shoudBeChecked = false });
            return coreFunction("PAX_DoTransaction", ePOS_DOTRANSACTION, fields);
        }

        public static bool PAX_ClearBuffer()
        {
            formatLogHeader("PAX_ClearBuffer");
            try
            {
                // Forces the flags to idle, so a stuck request no longer blocks new calls and the
                // last wait loop in coreFunction, which watches isProcessingRspOver, can end.
                paxControlFlags.isFinalMessage = true;
                paxControlFlags.transInProcess = false;
                paxControlFlags.isItCancelTrans = false;
                paxControlFlags.isProcessingRspOver = true;
                // If clearing the buffers throws, false is returned, but the flags above stay
                // reset.
                serialPort.ClearInputBuffer();
                serialPort.ClearOutputBuffer();
                ePOSErrorMessage("Buffers Cleared", false, "PAX_ClearBuffer");
                return true;
            }
            catch (Exception) { return false; }
        }
        #endregion Terminal functions


        #region Logging related
        /// <summary>
        /// Writes a 100-character banner with the name centred between asterisks.
        /// </summary>
        private static void formatLogHeader(string functionName)
        {
            int length = functionName.Length;
            if (length % 2 != 0)
            {
                length++;
                functionName = functionName + " ";
            }

            // An odd-length name gets a trailing space first. "SetVariable" (11) becomes 12
            // characters, giving (100 - 12 - 2) / 2 = 43 asterisks per side, and 43 + 1 + 12 + 1 +
            // 43 = 100.
            int compareLength = (100 - length - 2) / 2;
            string toWrite = string.Empty;
            for (int i = 0; i < compareLength; i++)
                toWrite = toWrite + "*";

            toWrite = toWrite + " " + functionName + " " + toWrite;
            writeOnLog(toWrite);
        }

        /// <summary>
        /// Log all messages to the log file
        /// </summary>
        /// <param name="message">Log messages</param>
        private static bool writeOnLog(string message, bool isError = false)
        {
            lock (locker)
            {
                FileStream file = null;
                StreamWriter streamWriter = null;
                // Checked inside the lock and before any file work, so with tracing off nothing
                // touches the disk and the call reports success.
                if (!RegistryHandler.dllSettings.enableTraceLog)
                    return true;
                try
                {
                    // Check if folder not exist to create new.
                    if (!Directory.Exists(RegistryHandler.dllSettings.tracePath))
                        Directory.CreateDirectory(RegistryHandler.dllSettings.tracePath);

                    // One file per day under the trace path, named PAX_ plus the yyyyMMdd date.
                    // OpenOrCreate followed by a seek to the end appends, and every call opens and
                    // closes the file again.
                    file = new FileStream(RegistryHandler.dllSettings.tracePath + "\\" + "PAX_" + DateTime.Now.ToString("yyyyMMdd") + ".log", FileMode.OpenOrCreate);
                    file.Seek(0, SeekOrigin.End);
                    streamWriter = new StreamWriter(file);
                    streamWriter.AutoFlush = true;

                    // hh is the 12-hour hour.
                    var toPrint = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss : ");
                    toPrint += "{iid ePOS Static} : ";
                    if (isError)
                        toPrint += "{Error} ";
                    toPrint += message;

                    // AutoFlush writes the line out before the finally block closes the writer and
                    // the stream.
                    streamWriter.WriteLine(toPrint);
                    return true;
                }
                catch(Exception) { return false; }
                finally
                {
                    // Both are closed on every path, including the early failure before the writer
                    // exists.
                    if (streamWriter != null)
                        streamWriter.Close();
                    if (file != null)
                        file.Close();
                }                
            }
        }

        /// <summary>
        /// Log all messages to the log file
        /// </summary>
        /// <param name="message">Log messages</param>
        private static void writeOnLog(string headerMessage, byte[] data, int length)
        {
            // Logs the first length bytes as hex after the header, so bytes 02 00 0A are written
            // as "02000A"; a conversion failure logs the exception text instead.
            try
            {
                string dataString = string.Empty;
                byteArrayToString(data, 0, ref dataString, length);
                writeOnLog(headerMessage + " " + dataString);
            }
            catch (Exception ex)
            {
                writeOnLog(ex.Message);
            }
        }

        private static void writeOnLog(string tagName, string originalValue, string encodedValue)
        {
            // Logs a tag's raw hex value beside its decoded form.
            writeOnLog("Tag " + tagName + " received, Original values is [" + originalValue + "] , The encoded value is [" + encodedValue + "]");
        }
        #endregion Logging related

        #region Format , Convert and Encode related
        /// <summary>
        /// Parses dataIn as hex digit pairs and copies the first requiredLength bytes into
        /// outHexArray at startLocation, so "001250" gives 00 12 50. dataIn needs an even number of
        /// hex digits and at least requiredLength pairs, otherwise Convert.ToByte or Array.Copy
        /// throws.
        /// </summary>
        private static void stringToByte(byte[] outHexArray, int startLocation, string dataIn, int requiredLength)
        {
            byte[] data = Enumerable.Range(0, dataIn.Length)
                                     .Where(x => x % 2 == 0)
                                     .Select(x => Convert.ToByte(dataIn.Substring(x, 2), 16))
                                     .ToArray();
            Array.Copy(data, 0, outHexArray, startLocation, requiredLength);
        }

        private static void byteArrayToString(byte[] hexArrayIn, int startLocation, ref string outputData, int requiredLength)
        {
            // Returns requiredLength bytes from startLocation as uppercase hex without separators;
            // if fewer bytes remain, Take returns only those.
            outputData = BitConverter.ToString(hexArrayIn.Skip(startLocation).Take(requiredLength).ToArray()).Replace("-", "");
        }

        /// <summary>
        /// Turns a hex string back into bytes and reads them as ASCII, so "414243" gives "ABC";
        /// bytes above 0x7F come out as '?'.
        /// </summary>
        private static string encodeBytes(string InputString)
        {
            byte[] hex = new byte[InputString.Length / 2];
            stringToByte(hex, 0, InputString, InputString.Length / 2);
            return Encoding.ASCII.GetString(hex);
        }

        /// <summary>
        /// Walks the list in order and stops at the first failure. Each checker records its error
        /// through ePOSErrorMessage, so PAX_ResponseMsg names the first bad field. Entries with
        /// shoudBeChecked false are skipped, as are the generic fields and version whatever their
        /// flag.
        /// </summary>
        private static bool isAllRequiredFieldsOk(List<RequiredFielsStruct> fieldToCheck)
        {
            foreach (RequiredFielsStruct data in fieldToCheck)
            {
                switch (data.requiredField)
                {
                    case RequiredFields.invoice:
                        if (data.shoudBeChecked)
                        {
                            // The value is logged before it is checked, so the log shows what was
                            // tested. A null value makes checkTextField throw, which
                            // coreFunction's catch turns into false.
                            writeOnLog(RequiredFields.invoice.ToString() + " is required, field data is [ " + PAX_ePosInvoice + " ]");
                            if (!checkTextField(PAX_ePosInvoice, "ePosInvoice Number Missing"))
                                return false;
                        }
                        break;

                    case RequiredFields.amount:
                        if (data.shoudBeChecked)
                        {
                            writeOnLog(RequiredFields.amount.ToString() + " is required, field data is [ " + PAX_TxnAmount + " ]");
                            if (!checkTextField(PAX_TxnAmount, "Transaction Amount Missing"))
                                return false;

                            // After the presence check the amount must also be a non-zero whole
                            // number once any dots are removed.
                            if (!checkAmountField(PAX_TxnAmount, "Invalid Transaction Amount"))
                                return false;
                        }
                        break;

                    case RequiredFields.extraAmount:
                        if (data.shoudBeChecked)
                        {
                            writeOnLog(RequiredFields.extraAmount.ToString() + " is required, field data is [ " + PAX_ExtraAmount + " ]");
                            if (!checkTextField(PAX_ExtraAmount, "TIP Amount Missing"))
                                return false;
                            if (!checkAmountField(PAX_ExtraAmount, "Invalid TIP Amount"))
                                return false;
                        }
                        break;

                    case RequiredFields.terminalIndex:
                        if (data.shoudBeChecked)
                        {
                            writeOnLog(RequiredFields.terminalIndex.ToString() + " is required, field data is [ " + PAX_TerminalIndex + " ]");
                            if (!checkTextField(PAX_TerminalIndex, "Terminal Index Missing"))
                                return false;
                            // The index must be a whole number from 0 to 9.
                            if (!checkTerminalIndex(PAX_TerminalIndex, "Invalid Terminal Index"))
                                return false;
                        }
                        break;

                    case RequiredFields.rrn:
                        if (data.shoudBeChecked)
                        {
                            writeOnLog(RequiredFields.rrn.ToString() + " is required, field data is [ " + PAX_RRN + " ]");
                            if (!checkTextField(PAX_RRN, "Retrival Referance Number(RRN) Missing"))
                                return false;
                        }
                        break;

                    case RequiredFields.terminalInvoice:
                        if (data.shoudBeChecked)
                        {
                            writeOnLog(RequiredFields.terminalInvoice.ToString() + " is required, field data is [ " + PAX_PosInvoice + " ]");
                            if (!checkTextField(PAX_PosInvoice, "Terminal Invoice Number Missing"))
                                return false;
                        }
                        break;

                    case RequiredFields.additionalData:
                        if (data.shoudBeChecked)
                        {
                            writeOnLog(RequiredFields.additionalData.ToString() + " is required, field data is [ " + PAX_AddData + " ]");
                            if (!checkTextField(PAX_AddData, "Addtional Data is missing"))
                                return false;
                        }
                        break;

                    case RequiredFields.functionCode:
                        if (data.shoudBeChecked)
                        {
                            writeOnLog(RequiredFields.functionCode.ToString() + " is required, field data is [ " + PAX_FunctionCode + " ]");
                            if (!checkTextField(PAX_FunctionCode, "Function Code Missing"))
                                return false;
                        }
                        break;
                    case RequiredFields.genericField1:
                    case RequiredFields.genericField2:
                    case RequiredFields.genericField3:
                    case RequiredFields.genericField4:
                    case RequiredFields.genericField5:
                        //should be relevent with function code
                        // no need to check all together.
                        break;
                    case RequiredFields.uniqueNumber:
                        if (data.shoudBeChecked)
                        {
                            writeOnLog(RequiredFields.uniqueNumber.ToString() + " is required, field data is [ " + PAX_UniqueNum + " ]");
                            if (!checkTextField(PAX_UniqueNum, "TXN Unique Number Missing"))
                                return false;
                        }
                        break;

                    case RequiredFields.cardNumber:
                        if (data.shoudBeChecked)
                        {
                            // The log shows only the last four characters: "1234567890123456" is
                            // logged as twelve asterisks followed by "3456".
                            string maskedCardNumber = string.IsNullOrEmpty(PAX_CardNumber) || PAX_CardNumber.Length <= 4
                                ? PAX_CardNumber
                                : new string('*', PAX_CardNumber.Length - 4) + PAX_CardNumber.Substring(PAX_CardNumber.Length - 4);
                            writeOnLog(RequiredFields.cardNumber.ToString() + " is required, field data is [ " + maskedCardNumber + " ]");
                            if (!checkTextField(PAX_CardNumber, "Card Number Missing"))
                                return false;
                            // Only the length is checked here; packing later parses the digits as
                            // hex.
                            if (PAX_CardNumber.Length < 12)
                            {
                                ePOSErrorMessage("Invalid Card number");
                                return false;
                            }
                        }
                        break;

                    case RequiredFields.expiryDate:
                        if (data.shoudBeChecked)
                        {
                            writeOnLog(RequiredFields.expiryDate.ToString() + " is required, field data is [ " + PAX_Expiry + " ]");
                            if (!checkTextField(PAX_Expiry, "Expiry Date Missing"))
                                return false;
                            // Exactly four characters are required, which packing turns into two
                            // bytes.
                            if (PAX_Expiry.Length != 4)
                            {
                                ePOSErrorMessage("Invalid Expiry Date");
                                return false;
                            }
                        }
                        break;

                    case RequiredFields.authCode:
                        if (data.shoudBeChecked)
                        {
                            writeOnLog(RequiredFields.authCode.ToString() + " is required, field data is [ " + PAX_AuthCode + " ]");
                            if (!checkTextField(PAX_AuthCode, "Auth Code Missing"))
                                return false;
                        }
                        break;

                    case RequiredFields.activityType:
                        if (data.shoudBeChecked)
                        {
                            writeOnLog(RequiredFields.activityType.ToString() + " is required, field data is [ " + PAX_ActivityType + " ]");
                            if (!checkTextField(PAX_ActivityType, "Activity requiredField Missing"))
                                return false;
                        }
                        break;

                    case RequiredFields.originalUniqueNumber:
                        if (data.shoudBeChecked)
                        {
                            writeOnLog(RequiredFields.originalUniqueNumber.ToString() + " is required, field data is [ " + PAX_OrgUniqueNum + " ]");
                            if (!checkTextField(PAX_OrgUniqueNum, "Original uniquie number is Missing"))
                                return false;
                        }
                        break;

                    case RequiredFields.schemeType:
                        if (data.shoudBeChecked)
                        {
                            writeOnLog(RequiredFields.schemeType.ToString() + " is required, field data is [ " + PAX_SchemeType + " ]");
                            if (!checkTextField(PAX_SchemeType, "Scheme requiredField Missing"))
                                return false;
                        }
                        break;

                    case RequiredFields.cardEntry:
                        if (data.shoudBeChecked)
                        {
                            writeOnLog(RequiredFields.cardEntry.ToString() + " is required, field data is [ " + PAX_EntryMode + " ]");
                            if (!checkTextField(PAX_EntryMode, "Card Entry Mode Missing"))
                                return false;
                        }
                        break;

                    case RequiredFields.refrenceNumber:
                        if (data.shoudBeChecked)
                        {
                            writeOnLog(RequiredFields.refrenceNumber.ToString() + " is required, field data is [ " + PAX_RefrenceNumber + " ]");
                            // The reference number and order id checks pass string.Empty for null,
                            // so a null value fails as missing instead of throwing.
                            if (!checkTextField(PAX_RefrenceNumber ?? string.Empty, "Reference Number Missing"))
                                return false;
                        }
                        break;

                    case RequiredFields.orderId:
                        if (data.shoudBeChecked)
                        {
                            writeOnLog(RequiredFields.orderId.ToString() + " is required, field data is [ " + PAX_OrderId + " ]");
                            if (!checkTextField(PAX_OrderId ?? string.Empty, "Order Id Missing"))
                                return false;
                        }
                        break;

                    case RequiredFields.version:
                        break;
                }
            }
            return true;
        }

        /// <summary>
        /// Writes the command field: 0x6F, tag 0 (VAR_Command), length 1, then the operation code
        /// parsed from hex. For ePOS_SALE the four bytes are 6F 00 01 01, and index ends 4 past
        /// where it started.
        /// </summary>
        private static void buildTransactionRequestHeader(ref int index, byte[] transArray, string commandToUse)
        {
            transArray[index++] = 0x6F;
            transArray[index++] = VAR_Command;

            int length = 1;
            string temporaryCalc = String.Format("{0:x2}", length);
            stringToByte(transArray, index, temporaryCalc, 1);
            index++;
            stringToByte(transArray, index, commandToUse, length);
            index++;
        }

        /// <summary>
        /// Appends one field as 0x6F, a tag byte, one length byte and the value, and advances index
        /// past it. With convertIt the value is ASCII text of its full length. Without it the value
        /// is hex digits packed two per byte, readHalfOfIt halves the length to that byte count,
        /// and lengthAs1 forces a one-byte value.
        /// </summary>
        private static void buildTransactionRequestFields(ref int index, byte[] transArray, int commandToUse, string dataToSend, bool convertIt = true, bool readHalfOfIt = false, bool lengthAs1 = false)
        {
            transArray[index++] = 0x6F;
            transArray[index++] = (byte)commandToUse;

            int length = 0;
            if (lengthAs1)
                length = 1;
            else
                length = dataToSend.Length;


            if (readHalfOfIt) 
                length = length / 2;

            

            // The length is turned into two hex digits and parsed back, which writes it as one
            // byte: 6 becomes "06" and then byte 0x06.
            string temporaryCalc = String.Format("{0:x2}", length);

            stringToByte(transArray, index, temporaryCalc, 1);
            index++;

            // ASCII path: "INV001" becomes 0x6F, the tag, 06, and the six character codes.
            if (convertIt)
                Encoding.ASCII.GetBytes(dataToSend, 0, length, transArray, index);
            else
            {
                // A value of exactly "1" is widened to "01" so it parses as byte 0x01. Anything
                // else is used as given, so an amount "000000001250" gives 00 00 00 00 12 50.
                if(dataToSend == "1")
                    temporaryCalc = String.Format("{0:x2}", Convert.ToInt32(dataToSend)); 
                else
                    temporaryCalc = dataToSend;

                stringToByte(transArray, index, temporaryCalc, length);
            }
            // index moves by the byte count, not by the character count of dataToSend.
            index += length;
        }

        /// <summary>
        /// Appends the signature field to the payload in data, then wraps it as STX, two length
        /// bytes, payload, ETX and LRC in a new 1024-byte buffer. On return length holds the whole
        /// frame size; on failure the result is null.
        /// </summary>
        private static byte[] buildEntireMessageForSending(byte[] data, ref int length)
        {
            byte[] entireMessageToSend = new byte[1024];
            string key = string.Empty;
            string signD = string.Empty;
            byte[] signByte = new byte[8];
            writeOnLog("buildEntireMessageForSending");
            try
            {
                // The key is the current day, hour, minute and second as eight digits (ddHHmmss).
                // calculateSign encrypts those eight ASCII characters, and the first eight hex
                // digits of the result are appended.
                key = DateTime.Now.ToString("ddHHmmss");
                signD = calculateSign(key);

                // The sixteen characters are then read as hex, giving 8 bytes: four from the time
                // digits and four from the signature. resposeDataUnPack checks incoming tag 40 the
                // same way.
                key = key + signD.Substring(0, 8);

                /* Get Sign */
                stringToByte(signByte, 0, key, 8);

                /* Build Sing Filed */
                data[length++] = 0x6F;
                // Tag 40 with length 8 carries the signature as the last field of every request.
                data[length++] = VAR_Cancel;
                data[length++] = 0x08;
                Array.Copy(signByte, 0, data, length, 8);
                length += 8;

                // For a 35-byte payload the frame starts 02 00 23 and totals 40 bytes once ETX and
                // LRC are added.
                entireMessageToSend[0] = STX;
                entireMessageToSend[1] = (byte)(length / 256);
                entireMessageToSend[2] = (byte)(length % 256);
                // length now also counts STX and the two length bytes. The copy therefore takes
                // three bytes past the payload, which land on the ETX and LRC positions,
                // overwritten next, and on one position beyond the frame.
                length += 3;
                Array.Copy(data, 0, entireMessageToSend, 3, length);

                /* Data LRC */
                entireMessageToSend[length] = ETX;
                // The XOR covers data's first length bytes: the payload plus three bytes after it,
                // which are still zero in the fresh request buffer. It therefore equals the
                // payload's XOR, the same span the receive handler checks.
                entireMessageToSend[length + 1] = calculateLRC(data, length);
                length += 2;

                return entireMessageToSend;
            }
            catch (Exception ex)
            {
                ePOSErrorMessage(ex.Message);
                return null;
            }

        }

        private static bool coreFunction(string requestedFunctionName, string tranRequiredCode, List<RequiredFielsStruct> fieldsToCheck)
        {
            // Only a non-cancel call with nothing in progress records its name, prefix included,
            // so a refused call or a cancel leaves the running operation's name in place.
            if (tranRequiredCode != ePOS_CANCEL && !paxControlFlags.transInProcess)
                paxControlFlags.lastUsedTransaction = requestedFunctionName;
            // From here the name without "PAX_" is used only in log and error text.
            requestedFunctionName = requestedFunctionName.Replace("PAX_", "");

            // One request at a time: any call other than a cancel is refused while one is in
            // progress.
            if (paxControlFlags.transInProcess && tranRequiredCode != ePOS_CANCEL)
            {
                writeOnLog("Trying to perform a " + requestedFunctionName + " transaction while another in process, exit function.", true);
                return false;
            }

            if (tranRequiredCode != ePOS_CANCEL)
            {
                // Marks the request as busy before validation; every later failure path clears the
                // flag again.
                paxControlFlags.transInProcess = true;
                paxControlFlags.isItCancelTrans = false;
            }
            //if trying to cancel while any trasaction not in process
            else
            {
                // A second cancel for the same transaction is reported as success without sending
                // anything.
                if (paxControlFlags.transInProcess && paxControlFlags.isItCancelTrans)
                {
                    writeOnLog("Previous cancel command alreay sent", true);
                    return true;
                }

                if (paxControlFlags.transInProcess) //trying to cancel an actual transaction
                {
                    // Cancelling any running operation other than PAX_Sale is logged and reported
                    // as success, but nothing is sent.
                    if (paxControlFlags.lastUsedTransaction != "PAX_Sale")
                    {
                        writeOnLog("For now cancel command only allowed for sale trasaction.", true);
                        return true;
                    }
                    // In the interrupted call only the last wait loop reads transInProcess, so
                    // this lets it finish. The cancel then sets the flag again for its own
                    // exchange at the send step.
                    paxControlFlags.transInProcess = false;
                    paxControlFlags.isItCancelTrans = true;
                }
                else
                {
                    // With nothing running, the cancel is reported as success without contacting
                    // the terminal.
                    ePOSErrorMessage("No transaction to cancel, exit", false, requestedFunctionName);
                    return true;
                }

            }


            // A cancel leaves the port buffers alone, so a response already arriving for the sale
            // is not thrown away.
            if (tranRequiredCode != ePOS_CANCEL)
            {
                serialPort.ClearInputBuffer();
                serialPort.ClearOutputBuffer();
            }

            // Cleared so that a final flag left over from the last exchange cannot end the
            // response wait.
            paxControlFlags.isFinalMessage = false;


            // Clearing comes before validation, so only fields in the list keep their caller
            // values. It also blanks PAX_ActionCode, so a validation error below starts from empty
            // and ePOSErrorMessage sets it to "2".
            clearFields(fieldsToCheck);

            string temporaryValue = string.Empty;
            byte[] transArray = new byte[1024];
            writeOnLog("Core Function : " + requestedFunctionName);
            try
            {
                if (!isAllRequiredFieldsOk(fieldsToCheck))
                {
                    writeOnLog("Some required fields are missing, function will exit", true);
                    paxControlFlags.transInProcess = false;
                    return false;
                }
                writeOnLog("All required fields are ok, proceed with the request");

                // With the stored Bluetooth setting on, the request ends here with false and no
                // message.
                if (!RegistryHandler.dllSettings.enablebluetooth)
                {
                    // openPort reports its own error, except when it throws, which gives false
                    // with no message.
                    if (!openPort(requestedFunctionName)) {
                        paxControlFlags.transInProcess = false;
                        return false;
                    }
                }
                else {
                    paxControlFlags.transInProcess = false;
                    return false;
                }
                    

                int lengthIndex = 0; //the incremental length

                buildTransactionRequestHeader(ref lengthIndex, transArray, tranRequiredCode);

                // Fields are packed in list order. Optional ones with empty values are left out of
                // the frame: merchant id, control card type, requested entry mode, reference
                // number, order id, and an empty RRN or terminal invoice.
                foreach (RequiredFielsStruct rfs in fieldsToCheck)
                {
                    switch (rfs.requiredField)
                    {
                        case RequiredFields.invoice:
                            buildTransactionRequestFields(ref lengthIndex, transArray, VAR_ePosInvoice, PAX_ePosInvoice);
                            break;

                        case RequiredFields.amount:
                            // Amounts are right-aligned to 12 digits and sent as 6 bytes, so
                            // "1250" becomes 00 00 00 00 12 50.
                            temporaryValue = PAX_TxnAmount.Trim().PadLeft(12, '0');
                            buildTransactionRequestFields(ref lengthIndex, transArray, VAR_TxnAmount, temporaryValue, false, true);
                            break;

                        case RequiredFields.extraAmount:
                            temporaryValue = PAX_ExtraAmount.Trim().PadLeft(12, '0');
                            buildTransactionRequestFields(ref lengthIndex, transArray, VAR_ExtraAmount, temporaryValue, false, true);
                            break;

                        case RequiredFields.terminalIndex:
                            buildTransactionRequestFields(ref lengthIndex, transArray, VAR_TerminalIndex, PAX_TerminalIndex);
                            break;

                        case RequiredFields.rrn:
                            // An empty RRN is skipped; otherwise the RRN goes out as ASCII text
                            // exactly as given, untrimmed.
                            if (string.IsNullOrEmpty(PAX_RRN)) continue;
                            temporaryValue = PAX_RRN.Trim().PadLeft(12, '0');
                            buildTransactionRequestFields(ref lengthIndex, transArray, VAR_RRN, PAX_RRN); //For PAX, pass the value with out '0' padding
                            break;

                        case RequiredFields.terminalInvoice:
                            if (string.IsNullOrEmpty(PAX_PosInvoice)) continue;
                            // The terminal invoice is padded to six digits, so it always takes
                            // three bytes.
                            temporaryValue = PAX_PosInvoice.Trim().PadLeft(6, '0');
                            buildTransactionRequestFields(ref lengthIndex, transArray, VAR_PosInvoice, temporaryValue, false, true);
                            break;

                        case RequiredFields.additionalData:
                            buildTransactionRequestFields(ref lengthIndex, transArray, VAR_AddData, PAX_AddData);
                            break;

                        case RequiredFields.functionCode:
                            buildTransactionRequestFields(ref lengthIndex, transArray, VAR_FunctionCode, PAX_FunctionCode);
                            break;

                        case RequiredFields.genericField1:
                            buildTransactionRequestFields(ref lengthIndex, transArray, VAR_GenericField1, PAX_GenericField1);
                            break;

                        case RequiredFields.genericField2:
                            buildTransactionRequestFields(ref lengthIndex, transArray, VAR_GenericField2, PAX_GenericField2);
                            break;

                        case RequiredFields.genericField3:
                            buildTransactionRequestFields(ref lengthIndex, transArray, VAR_GenericField3, PAX_GenericField3);
                            break;

                        case RequiredFields.genericField4:
                            buildTransactionRequestFields(ref lengthIndex, transArray, VAR_GenericField4, PAX_GenericField4);
                            break;

                        case RequiredFields.genericField5:
                            buildTransactionRequestFields(ref lengthIndex, transArray, VAR_GenericField5, PAX_GenericField5);
                            break;

                        case RequiredFields.uniqueNumber:
                            buildTransactionRequestFields(ref lengthIndex, transArray, VAR_UniqueNum, PAX_UniqueNum);
                            break;

                        case RequiredFields.cardNumber:
                            // An odd digit count gets a leading zero so the digits fill whole
                            // bytes: 13 digits become 14 and then 7 bytes.
                            temporaryValue = PAX_CardNumber.Trim();
                            if (temporaryValue.Length % 2 == 1)
                                temporaryValue = temporaryValue.PadLeft(temporaryValue.Length + 1, '0');
                            buildTransactionRequestFields(ref lengthIndex, transArray, VAR_CardNumber, temporaryValue, false, true);
                            break;

                        case RequiredFields.expiryDate:
                            // The four expiry characters become two bytes.
                            temporaryValue = PAX_Expiry.Trim();
                            buildTransactionRequestFields(ref lengthIndex, transArray, VAR_Expiry, temporaryValue, false, true);
                            break;

                        case RequiredFields.authCode:
                            // The auth code goes out as ASCII text exactly as given.
                            temporaryValue = PAX_AuthCode.Trim().PadLeft(6, '0');
                            buildTransactionRequestFields(ref lengthIndex, transArray, VAR_AuthCode, PAX_AuthCode);
                            break;

                        case RequiredFields.activityType:
                            // One-byte value from two hex digits, with "1" widened to "01".
                            buildTransactionRequestFields(ref lengthIndex, transArray, VAR_ActivityType, PAX_ActivityType, false, false, true);
                            break;

                        case RequiredFields.originalUniqueNumber:
                            buildTransactionRequestFields(ref lengthIndex, transArray, VAR_OrgUniqueNum, PAX_OrgUniqueNum);
                            break;

                        case RequiredFields.schemeType:
                            buildTransactionRequestFields(ref lengthIndex, transArray, VAR_SchemeType, PAX_SchemeType, false, false, true);
                            break;

                        case RequiredFields.cardEntry:
                            buildTransactionRequestFields(ref lengthIndex, transArray, VAR_EntryMode, PAX_EntryMode, false, false, true);
                            break;
                        case RequiredFields.merchantId:
                            if (string.IsNullOrEmpty(PAX_MerchantId))
                                break;
                            buildTransactionRequestFields(ref lengthIndex, transArray, VAR_MerchantId, PAX_MerchantId);
                            break;
                        case RequiredFields.controlCardType:
                            if (string.IsNullOrEmpty(PAX_controlCardType))
                                break;
                            buildTransactionRequestFields(ref lengthIndex, transArray, VAR_controlCardType, PAX_controlCardType);
                            break;
                        case RequiredFields.reqEntryMode:
                            if (string.IsNullOrEmpty(PAX_ReqEntryMode))
                                break;
                            buildTransactionRequestFields(ref lengthIndex, transArray, VAR_ReqEntryMode, PAX_ReqEntryMode);
                            break;
                        case RequiredFields.refrenceNumber:
                            if (string.IsNullOrEmpty(PAX_RefrenceNumber))
                                break;
                            buildTransactionRequestFields(ref lengthIndex, transArray, VAR_RefrenceNumber, PAX_RefrenceNumber);
                            break;
                        case RequiredFields.orderId:
                            if (string.IsNullOrEmpty(PAX_OrderId))
                                break;
                            buildTransactionRequestFields(ref lengthIndex, transArray, VAR_OrderId, PAX_OrderId);
                            break;
                    }
                }



                /* Build the entire packet for sending data */
                transArray = buildEntireMessageForSending(transArray, ref lengthIndex);

                // lengthIndex now holds the full frame length, including STX, length bytes, ETX
                // and LRC, and the frame is copied into an array of exactly that size for sending.
                byte[] transframe = new byte[lengthIndex];
                Array.Copy(transArray, transframe, lengthIndex);


                // The flags are reset just before sending, so an ACK or response from an earlier
                // exchange cannot satisfy the waits below. transInProcess is set again here, which
                // also re-arms it after a cancel cleared it.
                paxControlFlags.ackReceived = false;
                paxControlFlags.rspReceived = false;
                paxControlFlags.transInProcess = true;

                /* Send Request Data to Terminal */
                writeOnLog("Sending message to terminal", transframe, transframe.Length);
                    // If the line status already shows a disconnection, nothing is sent and the
                    // busy flag is released.
                    if (!paxControlFlags.isDisconnected)
                    {
                        serialPort.SendByteArray(transframe);
                        writeOnLog("Waiting ack message from temrinal ");
                    }
                    else
                    {
                        ePOSErrorMessage("Connection with the terminal has been interupted, exit transaction");
                        paxControlFlags.transInProcess = false;
                        return false;
                    }
                // Both waits pump Application.DoEvents and count in seconds. First the single ACK
                // byte must arrive within ackTimeout, then a response marked final within
                // txnTimeout, counted from the end of the ACK wait.
                if (!waitTimeout(0, RegistryHandler.dllSettings.ackTimeout)) {
                    return terminalDisconnectionErrorHandler("Terminal didn't respond to our request, acknowledgement messgae was not recieved from the terminal");
                }

                if (!waitTimeout(1, RegistryHandler.dllSettings.txnTimeout)) {
                    return terminalDisconnectionErrorHandler("Request Timeout");
                }

                // The final response may still be unpacking. This loop spins, pumping events,
                // until the unpacker marks it done, the line drops or a cancel clears
                // transInProcess; it has no time limit.
                while (!paxControlFlags.isProcessingRspOver && !paxControlFlags.isDisconnected && paxControlFlags.transInProcess) { Application.DoEvents(); }

                // transInProcess is cleared only for a final message. True is returned either way,
                // and the outcome is in the decoded fields such as PAX_ActionCode and
                // PAX_ResponseMsg.
                if(paxControlFlags.isFinalMessage)
                    paxControlFlags.transInProcess = false;

                return true;
            }
            catch (Exception ex)
            {
                // Any exception, including a packing error from badly formed input, is reported
                // under the operation's name and releases the busy flag.
                ePOSErrorMessage(ex.Message, true, requestedFunctionName);
                paxControlFlags.transInProcess = false;
                return false;
            }
        }

        /// <summary>
        /// Reports a failed wait. If the line dropped, the port is cleared and closed so the next
        /// request reopens it; otherwise errorMsg is reported. Either way the busy flag is released
        /// and false returned, which coreFunction passes back.
        /// </summary>
        private static bool terminalDisconnectionErrorHandler(string errorMsg) {
            if (paxControlFlags.isDisconnected)
            {
                ePOSErrorMessage("Terminal disconnected");
                serialPort.ClearInputBuffer();
                serialPort.ClearOutputBuffer();
                serialPort.Close();
            }
            else
            {
                ePOSErrorMessage(errorMsg);
            }
            paxControlFlags.transInProcess = false;
            return false;
        }

        /// <summary>
        /// Polls the flags until a condition holds or the limit passes: what 0 waits for an ACK, 1
        /// for a response marked final, 2 for unpacking to finish. In modes 0 and 1 a disconnect
        /// ends the wait at once with false; in mode 2 it cuts the limit to 10 seconds.
        /// </summary>
        private static bool waitTimeout(int what, int ms) {
            DateTime currentDt = DateTime.Now;
            // ms is compared with TotalSeconds, so it is a number of seconds: with an ackTimeout
            // of 30 the loop gives up after 30 seconds.
            while ((DateTime.Now - currentDt).TotalSeconds < ms) {
                if (paxControlFlags.isDisconnected && what == 0)
                {
                    writeOnLog("Terminal disconnected while waiting ACK messages", true);
                    return false;
                }
                if (paxControlFlags.isDisconnected && what == 2)
                {
                    // The new limit counts from currentDt, so if 10 seconds have already passed
                    // the loop ends at its next test.
                    ms = 10;
                }   
                else if (paxControlFlags.isDisconnected && what == 1)
                {
                    writeOnLog("Terminal disconnected while waiting response messages", true);
                    return false;
                }
                    

                // Processes pending window messages on each pass, keeping the application
                // responsive during a wait that can last the whole timeout.
                Application.DoEvents();

                if (what == 0)
                {
                    if(paxControlFlags.ackReceived)
                        return true;
                }
                else if (what == 1)
                {
                    // A non-final response sets rspReceived but does not end the wait; the loop
                    // keeps going until a frame marked final has been unpacked.
                    if (paxControlFlags.rspReceived && paxControlFlags.isFinalMessage)
                        return true;
                }
                else if (what == 2)
                {
                    if(paxControlFlags.isProcessingRspOver)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Decodes one payload of 0x6F, tag, length, value fields into the shared properties and
        /// detail lists. It then checks the signature in tag 40, settles isFinalMessage and marks
        /// unpacking as over. It returns false on a malformed field, a bad signature or an
        /// exception; fields decoded before the failure stay set.
        /// </summary>
        private static bool resposeDataUnPack(byte[] Rx, int RxLen)
        {
            lock (LOCK)
            {
                int Index = 0;
                int TagDataLen = 0;

                string temporaryCalc = string.Empty;
                string tagTrans = string.Empty;
                string tagValue = string.Empty;
                string tempForResCode = string.Empty;

                bool receivedTag66 = false;

                writeOnLog("Unpacking received message");

                try
                {
                    for (Index = 0; Index < RxLen;)
                    {
                        TagDataLen = 0;
                        tagValue = string.Empty;
                        temporaryCalc = string.Empty;
                        // Every field must start with 0x6F; any other byte ends the decoding with
                        // "INVALID TERMINAL data" and false.
                        if (Rx[Index] == 0x6f)
                        {
                            byteArrayToString(Rx, Index, ref tagTrans, 1);
                            Index++;

                            //Retireve Tag Name
                            if(Rx[Index] > 9)
                            {
                                // The tag byte is appended in decimal, with a leading zero below
                                // 10: byte 5 gives "6F05" and byte 66 gives "6F66". A tag byte of
                                // 100 or more yields three digits, matches no case, and its value
                                // is skipped.
                                tagTrans += Rx[Index].ToString();
                                Index++;
                            }
                            else
                            {
                                tagTrans = tagTrans + "0" + Rx[Index].ToString();
                                Index++;
                            }

                            byteArrayToString(Rx, Index, ref temporaryCalc, 1);
                            Index++;

                            // The length byte is read as hex, and the value is taken as a hex
                            // string of that many bytes before Index jumps past it. A length
                            // running past RxLen gives a shorter value and ends the loop instead
                            // of throwing.
                            TagDataLen = Convert.ToInt32(temporaryCalc, 16);
                            byteArrayToString(Rx, Index, ref tagValue, TagDataLen);
                            Index += TagDataLen; //Jump to next tag

                            switch (tagTrans)
                            {
                                case "6F01":
                                    // ASCII fields arrive as hex text and are decoded through
                                    // encodeBytes.
                                    PAX_ePosInvoice = encodeBytes(tagValue);
                                    writeOnLog(tagTrans, tagValue, PAX_ePosInvoice);
                                    // Every occurrence is added to its detail list for the report
                                    // builders, and the scalar ends up holding the latest
                                    // occurrence. The same pattern recurs for the other tags below
                                    // that have a list.
                                    PAX_eposInvoiceDetail.Add(PAX_ePosInvoice); //for detail report
                                    if (paxControlFlags.lastUsedTransaction != "PAX_DetailReportWithResponse")
                                        PAX_ePosInvoice = PAX_eposInvoiceDetail[PAX_eposInvoiceDetail.Count - 1]; //for others function
                                    writeOnLog(tagTrans, tagValue, PAX_ePosInvoice);
                                    break;

                                case "6F02":
                                    // Packed digit fields keep their hex text without leading
                                    // zeros, so 00 00 00 00 12 50 gives "1250", and an all-zero
                                    // value gives an empty string. The decoded amount replaces the
                                    // one the caller sent.
                                    PAX_TxnAmount = tagValue.TrimStart(new char[] { '0' });
                                    PAX_TxnAmountDetail.Add(PAX_TxnAmount); //for detail report
                                    if (paxControlFlags.lastUsedTransaction != "PAX_DetailReportWithResponse")
                                        PAX_TxnAmount = PAX_TxnAmountDetail[PAX_TxnAmountDetail.Count - 1]; //for others function
                                    writeOnLog(tagTrans, tagValue, PAX_TxnAmount);
                                    break;

                                case "6F03":
                                    PAX_ExtraAmount = tagValue.TrimStart(new char[] { '0' });
                                    writeOnLog(tagTrans, tagValue, PAX_ExtraAmount);
                                    break;

                                case "6F04":
                                    PAX_CardholderName = encodeBytes(tagValue);
                                    writeOnLog(tagTrans, tagValue, PAX_CardholderName);
                                    break;

                                case "6F05":
                                    // Card digits arrive packed with F as filler. Leading F's are
                                    // trimmed, a final F is dropped and the rest turn into
                                    // asterisks, so "123456FFFFFF7890" becomes "123456******7890".
                                    PAX_CardNumber = tagValue.TrimStart(new char[] { 'F' });
                                    if (PAX_CardNumber.Length > 0)
                                    {
                                        tempForResCode = PAX_CardNumber.Substring(PAX_CardNumber.Length - 1);
                                        if (tempForResCode == "F")
                                            PAX_CardNumber = PAX_CardNumber.Substring(0, PAX_CardNumber.Length - 1);

                                        PAX_CardNumber = PAX_CardNumber.Replace("F", "*");
                                        PAX_CardNumberDetail.Add(PAX_CardNumber); //for detail report
                                        if (paxControlFlags.lastUsedTransaction != "PAX_DetailReportWithResponse")
                                            PAX_CardNumber = PAX_CardNumberDetail[PAX_CardNumberDetail.Count - 1]; //for others function
                                    }
                                    writeOnLog(tagTrans, tagValue, PAX_CardNumber);
                                    break;

                                case "6F06":
                                    PAX_PosInvoice = tagValue.TrimStart(new char[] { '0' });
                                    PAX_PosInvoiceDetail.Add(PAX_PosInvoice); //for detail report
                                    if (paxControlFlags.lastUsedTransaction != "PAX_DetailReportWithResponse")
                                        PAX_PosInvoice = PAX_PosInvoiceDetail[PAX_PosInvoiceDetail.Count - 1]; //for others function
                                    writeOnLog(tagTrans, tagValue, PAX_PosInvoice);
                                    break;

                                case "6F07":
                                    PAX_CardName = encodeBytes(tagValue);
                                    PAX_CardNameList.Add(PAX_CardName);
                                    // Here the summary report also counts as list mode, since its
                                    // rows are built from PAX_CardNameList.
                                    if (paxControlFlags.lastUsedTransaction != "PAX_DetailReportWithResponse" && paxControlFlags.lastUsedTransaction != "PAX_SummaryReportWithResponse")
                                        PAX_CardName = PAX_CardNameList[PAX_CardNameList.Count - 1]; //for others function 
                                    writeOnLog(tagTrans, tagValue, PAX_CardName);
                                    break;

                                case "6F08":
                                    PAX_EntryMode = tagValue.TrimStart(new char[] { '0' });
                                    writeOnLog(tagTrans, tagValue, PAX_EntryMode);
                                    break;

                                case "6F09":
                                    PAX_SignRequired = encodeBytes(tagValue);
                                    writeOnLog(tagTrans, tagValue, PAX_SignRequired);
                                    break;

                                case "6F10":
                                    PAX_ActionCode = tagValue.TrimStart(new char[] { '0' });
                                    writeOnLog(tagTrans, tagValue, PAX_ActionCode);
                                    break;

                                case "6F11":
                                    PAX_ResponseMsg = encodeBytes(tagValue);
                                    writeOnLog(tagTrans, tagValue, PAX_ResponseMsg);
                                    break;

                                case "6F12":
                                    PAX_AuthCodeDetail.Add(encodeBytes(tagValue));
                                    // For these tags the scalar keeps the first value received
                                    // since the lists were cleared, not the latest.
                                    PAX_AuthCode = PAX_AuthCodeDetail[0];
                                    writeOnLog(tagTrans, tagValue, PAX_AuthCode);
                                    break;

                                case "6F13":
                                    // Kept as the raw digit string, which buildResponse later
                                    // splits by position into date and time.
                                    PAX_TxnDateTimeDetail.Add(tagValue);
                                    PAX_TxnDateTime = PAX_TxnDateTimeDetail[0];
                                    writeOnLog(tagTrans, tagValue, PAX_TxnDateTime);
                                    break;

                                case "6F14":
                                    PAX_EmvLabel = encodeBytes(tagValue);
                                    writeOnLog(tagTrans, tagValue, PAX_EmvLabel);
                                    break;

                                case "6F15":
                                    // The EMV values are kept as hex text without decoding.
                                    PAX_EmvAid = tagValue;
                                    writeOnLog(tagTrans, tagValue, PAX_EmvAid);
                                    break;

                                case "6F16":
                                    PAX_EmvTVR = tagValue;
                                    writeOnLog(tagTrans, tagValue, PAX_EmvTVR);
                                    break;

                                case "6F17":
                                    PAX_EmvTSI = tagValue;
                                    writeOnLog(tagTrans, tagValue, PAX_EmvTSI);
                                    break;

                                case "6F18":
                                    PAX_EmvAC = tagValue;
                                    writeOnLog(tagTrans, tagValue, PAX_EmvAC);
                                    break;

                                case "6F19":
                                    // Summary counts and amounts are collected per row, and the
                                    // scalar shows the first row.
                                    PAX_TotalDbCountSummary.Add(tagValue.TrimStart(new char[] { '0' }));
                                    PAX_TotalDbCount = PAX_TotalDbCountSummary[0];
                                    writeOnLog(tagTrans, tagValue, PAX_TotalDbCount);
                                    break;

                                case "6F20":
                                    PAX_TotalCrCountSummary.Add(tagValue.TrimStart(new char[] { '0' }));
                                    PAX_TotalCrCount = PAX_TotalCrCountSummary[0];
                                    writeOnLog(tagTrans, tagValue, PAX_TotalCrCount);
                                    break;

                                case "6F21":
                                    PAX_TotalDbAmountSummary.Add(tagValue.TrimStart(new char[] { '0' }));
                                    PAX_TotalDbAmount = PAX_TotalDbAmountSummary[0];
                                    writeOnLog(tagTrans, tagValue, PAX_TotalDbAmount);
                                    break;

                                case "6F22":
                                    PAX_TotalCrAmountSummary.Add(tagValue.TrimStart(new char[] { '0' }));
                                    PAX_TotalCrAmount = PAX_TotalCrAmountSummary[0];
                                    writeOnLog(tagTrans, tagValue, PAX_TotalCrAmount);
                                    break;

                                case "6F23":
                                    PAX_RRN = encodeBytes(tagValue);
                                    PAX_RRNDetail.Add(PAX_RRN); //for detail report
                                    if (paxControlFlags.lastUsedTransaction != "PAX_DetailReportWithResponse")
                                        PAX_RRN = PAX_RRNDetail[PAX_RRNDetail.Count - 1]; //for others function
                                    writeOnLog(tagTrans, tagValue, PAX_RRN);
                                    break;

                                case "6F24":
                                    PAX_TID = encodeBytes(tagValue);
                                    PAX_TIDList.Add(PAX_TID);
                                    if (paxControlFlags.lastUsedTransaction != "PAX_DetailReportWithResponse")
                                        PAX_TID = PAX_TIDList[PAX_TIDList.Count - 1];//for others function
                                    writeOnLog(tagTrans, tagValue, PAX_TID);
                                    break;

                                case "6F25":
                                    PAX_Batch = tagValue.TrimStart(new char[] { '0' });
                                    writeOnLog(tagTrans, tagValue, PAX_Batch);
                                    break;

                                case "6F26":
                                    PAX_MID = encodeBytes(tagValue);
                                    PAX_MIDList.Add(PAX_MID);
                                    if (paxControlFlags.lastUsedTransaction != "PAX_DetailReportWithResponse")
                                        PAX_MID = PAX_MIDList[PAX_MIDList.Count - 1];//for others function
                                    writeOnLog(tagTrans, tagValue, PAX_MID);
                                    break;

                                case "6F27":
                                    PAX_CHCurr = encodeBytes(tagValue);
                                    writeOnLog(tagTrans, tagValue, PAX_CHCurr);
                                    break;

                                case "6F28":
                                    PAX_CHCurrExp = tagValue.TrimStart(new char[] { '0' });
                                    writeOnLog(tagTrans, tagValue, PAX_CHCurrExp);
                                    break;

                                case "6F29":
                                    PAX_CHAmount = encodeBytes(tagValue);
                                    writeOnLog(tagTrans, tagValue, PAX_CHAmount);
                                    break;

                                case "6F30":
                                    PAX_CHExchange = encodeBytes(tagValue);
                                    writeOnLog(tagTrans, tagValue, PAX_CHExchange);
                                    break;

                                case "6F31":
                                    PAX_CHMarkup = encodeBytes(tagValue);
                                    writeOnLog(tagTrans, tagValue, PAX_CHMarkup);
                                    break;

                                case "6F38":
                                    PAX_Version = encodeBytes(tagValue);
                                    writeOnLog(tagTrans, tagValue, PAX_Version);
                                    break;

                                case "6F39":
                                    PAX_Expiry = tagValue;
                                    PAX_ExpiryDetail.Add(PAX_Expiry); //for detail report
                                    if (paxControlFlags.lastUsedTransaction != "PAX_DetailReportWithResponse")
                                        PAX_Expiry = PAX_ExpiryDetail[PAX_ExpiryDetail.Count - 1];
                                    writeOnLog(tagTrans, tagValue, PAX_Expiry);
                                    break;

                                case "6F40":
                                    // The signature field is kept for the check after the loop.
                                    tempForResCode = tagValue;
                                    writeOnLog(tagTrans, tagValue, tempForResCode);
                                    break;

                                case "6F41":
                                    PAX_POS_Version = encodeBytes(tagValue);
                                    writeOnLog(tagTrans, tagValue, PAX_POS_Version);
                                    break;

                                case "6F42":
                                    PAX_OS_Version = encodeBytes(tagValue);
                                    writeOnLog(tagTrans, tagValue, PAX_OS_Version);
                                    break;

                                case "6F43":
                                    PAX_EMV_Version = encodeBytes(tagValue);
                                    writeOnLog(tagTrans, tagValue, PAX_EMV_Version);
                                    break;

                                case "6F44":
                                    PAX_TerminalIndex = encodeBytes(tagValue);
                                    writeOnLog(tagTrans, tagValue, PAX_TerminalIndex);
                                    break;

                                case "6F45":
                                    PAX_ActivityType = tagValue.TrimStart(new char[] { '0' });
                                    writeOnLog(tagTrans, tagValue, PAX_ActivityType);
                                    break;

                                case "6F46":
                                    PAX_SchemeType = tagValue.TrimStart(new char[] { '0' });
                                    writeOnLog(tagTrans, tagValue, PAX_SchemeType);
                                    break;

                                case "6F47":
                                    PAX_UniqueNum = encodeBytes(tagValue);
                                    writeOnLog(tagTrans, tagValue, PAX_UniqueNum);
                                    break;

                                case "6F48":
                                    PAX_OrgUniqueNum = encodeBytes(tagValue);
                                    writeOnLog(tagTrans, tagValue, PAX_OrgUniqueNum);
                                    break;

                                case "6F49":
                                    PAX_AddData = encodeBytes(tagValue);
                                    writeOnLog(tagTrans, tagValue, PAX_AddData);
                                    break;

                                case "6F50":
                                    PAX_TransactionType = encodeBytes(tagValue);
                                    PAX_TransactionTypeDetail.Add(PAX_TransactionType); //for detail report
                                    if (paxControlFlags.lastUsedTransaction != "PAX_DetailReportWithResponse" && paxControlFlags.lastUsedTransaction != "PAX_SummaryReportWithResponse")
                                        PAX_TransactionType = PAX_TransactionTypeDetail[PAX_TransactionTypeDetail.Count - 1]; //for others function
                                    writeOnLog(tagTrans, tagValue, PAX_TransactionType);
                                    break;

                                case "6F51":
                                    // Trailing NUL padding and surrounding spaces are removed from
                                    // the merchant name.
                                    PAX_MerchantName = encodeBytes(tagValue).TrimEnd(new char[] { (char)0x0 }).Trim();
                                    PAX_MerchantNameList.Add(PAX_MerchantName);
                                    if (paxControlFlags.lastUsedTransaction != "PAX_DetailReportWithResponse")
                                        PAX_MerchantName = PAX_MerchantNameList[PAX_MerchantNameList.Count - 1]; //for others function
                                    writeOnLog(tagTrans, tagValue, PAX_MerchantName);
                                    break;

                                case "6F52":
                                    PAX_MerchantAddressL1 = encodeBytes(tagValue);
                                    writeOnLog(tagTrans, tagValue, PAX_MerchantAddressL1);
                                    break;

                                case "6F53":
                                    PAX_MerchantAddressL2 = encodeBytes(tagValue);
                                    writeOnLog(tagTrans, tagValue, PAX_MerchantAddressL2);
                                    break;

                                case "6F54":
                                    PAX_MerchantAddressL3 = encodeBytes(tagValue);
                                    writeOnLog(tagTrans, tagValue, PAX_MerchantAddressL3);
                                    break;

                                case "6F55":
                                    PAX_CardHolderVerfDetail.Add(tagValue);
                                    PAX_CardHolderVerf = PAX_CardHolderVerfDetail[0];
                                    writeOnLog(tagTrans, tagValue, PAX_CardHolderVerf);
                                    break;

                                case "6F56":
                                    PAX_CurrencyDetail.Add(encodeBytes(tagValue));
                                    PAX_Currency = PAX_CurrencyDetail[0];
                                    writeOnLog(tagTrans, tagValue, PAX_Currency);
                                    break;

                                case "6F57":
                                    PAX_IsReversed = tagValue;
                                    writeOnLog(tagTrans, tagValue, PAX_IsReversed);
                                    break;

                                case "6F58":
                                    PAX_ResponseCode = encodeBytes(tagValue);
                                    writeOnLog(tagTrans, tagValue, PAX_ResponseCode);
                                    break;

                                case "6F59":
                                    PAX_IsEpp = tagValue;
                                    writeOnLog(tagTrans, tagValue, PAX_IsEpp);
                                    break;

                                case "6F60":
                                    PAX_IsDCC = tagValue;
                                    writeOnLog(tagTrans, tagValue, PAX_IsDCC);
                                    break;

                                case "6F61":
                                    PAX_ACInfo = encodeBytes(tagValue);
                                    writeOnLog(tagTrans, tagValue, PAX_ACInfo);
                                    break;

                                case "6F62":
                                    PAX_ErrorCode = encodeBytes(tagValue);
                                    writeOnLog(tagTrans, tagValue, PAX_ErrorCode);
                                    break;
                                case "6F63":
                                    PAX_ErrorDescription = encodeBytes(tagValue);
                                    writeOnLog(tagTrans, tagValue, PAX_ErrorDescription);
                                    break;
                                case "6F64":
                                    // Total count and amount keep their raw hex text, leading
                                    // zeros included.
                                    PAX_TotalCount = tagValue;
                                    PAX_TotalCountSummary.Add(tagValue); //for detail report
                                    if (paxControlFlags.lastUsedTransaction != "PAX_DetailReportWithResponse" && paxControlFlags.lastUsedTransaction != "PAX_SummaryReportWithResponse")
                                        PAX_TotalCount = PAX_TotalCountSummary[PAX_TotalCountSummary.Count - 1];
                                    writeOnLog(tagTrans, tagValue, PAX_TotalCount);
                                    break;
                                case "6F65":
                                    PAX_TotalAmount = tagValue;
                                    PAX_TotalAmountSummary.Add(tagValue); //for detail report
                                    if (paxControlFlags.lastUsedTransaction != "PAX_DetailReportWithResponse" && paxControlFlags.lastUsedTransaction != "PAX_SummaryReportWithResponse")
                                        PAX_TotalAmount = PAX_TotalAmountSummary[PAX_TotalAmountSummary.Count - 1]; //for detail report
                                    writeOnLog(tagTrans, tagValue, PAX_TotalAmount);
                                    break;
                                case "6F66":
                                    receivedTag66 = true;
                                    // Value "00" marks the last message of the exchange; any other
                                    // value means more frames follow and the response wait keeps
                                    // going.
                                    if (tagValue == "00")
                                        paxControlFlags.isFinalMessage = true;
                                    else
                                        paxControlFlags.isFinalMessage = false;
                                    writeOnLog(tagTrans, tagValue, tagValue);
                                    break;
                                case "6F68":
                                    PAX_RefrenceNumber = encodeBytes(tagValue);
                                    PAX_RefrenceNumberList.Add(PAX_RefrenceNumber); //for detail report
                                    if (paxControlFlags.lastUsedTransaction != "PAX_DetailReportWithResponse" && paxControlFlags.lastUsedTransaction != "PAX_SummaryReportWithResponse")
                                        PAX_RefrenceNumber = PAX_RefrenceNumberList[PAX_RefrenceNumberList.Count - 1]; //for others function
                                    writeOnLog(tagTrans, tagValue, PAX_RefrenceNumber);
                                    break;
                                case "6F69":
                                    PAX_OrderId = encodeBytes(tagValue);
                                    PAX_OrderIdList.Add(PAX_OrderId);//for detail report
                                    if (paxControlFlags.lastUsedTransaction != "PAX_DetailReportWithResponse" && paxControlFlags.lastUsedTransaction != "PAX_SummaryReportWithResponse")
                                        PAX_OrderId = PAX_OrderIdList[PAX_OrderIdList.Count - 1]; //for others function
                                    writeOnLog(tagTrans, tagValue, PAX_OrderId);
                                    break;
                                case "6F70":
                                    PAX_IsMultiMerchantEnabled = encodeBytes(tagValue);
                                    writeOnLog(tagTrans, tagValue, PAX_IsMultiMerchantEnabled);
                                    break;
                            }
                        }
                        else
                        {
                            ePOSErrorMessage("INVALID TERMINAL data");
                            return false;
                        }
                    }

                    /* check sign */
                    if (tempForResCode.Length == 16)
                    {
                        var receivedSign = tempForResCode.Substring(8, 8);
                        string calculatedSign = calculateSign(tempForResCode.Substring(0, 8));
                        if (calculatedSign.Substring(0, 8) != receivedSign)
                        {
                            ePOSErrorMessage("INVALID SIGNATURE");
                            return false;
                        }
                    }
                    else
                    {
                        ePOSErrorMessage("INVALID SIGNATURE");
                        return false;
                    }

                    // A frame without tag 66 is taken as final.
                    if (!receivedTag66) {
                        paxControlFlags.isFinalMessage = true;
                    }

                    // Lets the last wait loop in coreFunction finish.
                    paxControlFlags.isProcessingRspOver = true;

                    // For the last-transaction query the outcome fields are forced to approved
                    // once the frame unpacks successfully.
                    if(paxControlFlags.lastUsedTransaction == "PAX_LastTransactionWithResponse")
                    {
                        PAX_ActionCode = "1";
                        PAX_ResponseMsg = "Approved";                 
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    // Even on an exception the processing flag is set, so coreFunction does not
                    // wait forever for it.
                    ePOSErrorMessage(ex.Message + " " + tagTrans, true, "Response Data UnPack");
                    paxControlFlags.isProcessingRspOver = true;
                    return false;
                }
            }
        }

        /// <summary>
        /// Lists every field that clearFields may blank. Merchant id, requested entry mode,
        /// reference number, order id and control card type are not in it, so those inputs keep
        /// their values across calls.
        /// </summary>
        private static List<RequiredFielsStruct> buildFullList()
        {
            List<RequiredFielsStruct> allFields = new List<RequiredFielsStruct>();
            allFields.Add(new RequiredFielsStruct { requiredField = RequiredFields.invoice, shoudBeChecked = true });
            allFields.Add(new RequiredFielsStruct { requiredField = RequiredFields.amount, shoudBeChecked = true });
            allFields.Add(new RequiredFielsStruct { requiredField = RequiredFields.extraAmount, shoudBeChecked = true });
            allFields.Add(new RequiredFielsStruct { requiredField = RequiredFields.terminalIndex, shoudBeChecked = true });
            allFields.Add(new RequiredFielsStruct { requiredField = RequiredFields.rrn, shoudBeChecked = true });
            allFields.Add(new RequiredFielsStruct { requiredField = RequiredFields.terminalInvoice, shoudBeChecked = true });
            allFields.Add(new RequiredFielsStruct { requiredField = RequiredFields.additionalData, shoudBeChecked = true });
            allFields.Add(new RequiredFielsStruct { requiredField = RequiredFields.functionCode, shoudBeChecked = true });
            allFields.Add(new RequiredFielsStruct { requiredField = RequiredFields.genericField1, shoudBeChecked = true });
            allFields.Add(new RequiredFielsStruct { requiredField = RequiredFields.genericField2, shoudBeChecked = true });
            allFields.Add(new RequiredFielsStruct { requiredField = RequiredFields.genericField3, shoudBeChecked = true });
            allFields.Add(new RequiredFielsStruct { requiredField = RequiredFields.genericField4, shoudBeChecked = true });
            allFields.Add(new RequiredFielsStruct { requiredField = RequiredFields.genericField5, shoudBeChecked = true });
            allFields.Add(new RequiredFielsStruct { requiredField = RequiredFields.uniqueNumber, shoudBeChecked = true });
            allFields.Add(new RequiredFielsStruct { requiredField = RequiredFields.cardNumber, shoudBeChecked = true });
            allFields.Add(new RequiredFielsStruct { requiredField = RequiredFields.expiryDate, shoudBeChecked = true });
            allFields.Add(new RequiredFielsStruct { requiredField = RequiredFields.authCode, shoudBeChecked = true });
            allFields.Add(new RequiredFielsStruct { requiredField = RequiredFields.activityType, shoudBeChecked = true });
            allFields.Add(new RequiredFielsStruct { requiredField = RequiredFields.originalUniqueNumber, shoudBeChecked = true });
            allFields.Add(new RequiredFielsStruct { requiredField = RequiredFields.schemeType, shoudBeChecked = true });
            allFields.Add(new RequiredFielsStruct { requiredField = RequiredFields.cardEntry, shoudBeChecked = true });
            allFields.Add(new RequiredFielsStruct { requiredField = RequiredFields.version, shoudBeChecked = true });
            return allFields;
        }

        private static void clearFields(List<RequiredFielsStruct> fieldsToCheck)
        {
            // Keeps the fields in the full list that the current request does not use; with an
            // empty request list, all 22 are cleared.
            var result = buildFullList().Where(f => !fieldsToCheck.Any(c => c.requiredField == f.requiredField)).ToList();

            foreach (RequiredFielsStruct data in result)
            {
                switch (data.requiredField)
                {
                    case RequiredFields.invoice:
                        PAX_ePosInvoice = string.Empty; // just to clear for function other than sale
                        PAX_eposInvoiceDetail.Clear(); //response for detail report
                        break;

                    case RequiredFields.amount:
                        PAX_TxnAmount = string.Empty; // just to clear for function other than sale                       
                        break;

                    case RequiredFields.extraAmount:
                        PAX_ExtraAmount = string.Empty; // just to clear for function other than sale                       
                        break;

                    case RequiredFields.terminalIndex:
                        PAX_TerminalIndex = string.Empty; // just to clear for function other than sale                       
                        break;

                    case RequiredFields.rrn:
                        PAX_RRN = string.Empty; // just to clear for function other than sale
                        PAX_RRNDetail.Clear(); //response for detail report 
                        break;

                    case RequiredFields.terminalInvoice:
                        PAX_PosInvoiceDetail.Clear(); //response for detail report
                        PAX_PosInvoice = string.Empty; // just to clear for function other than sale
                        break;

                    case RequiredFields.additionalData:
                        PAX_AddData = string.Empty; // just to clear for function other than sale
                        break;

                    case RequiredFields.functionCode:
                        PAX_FunctionCode = string.Empty; // just to clear for function other than sale
                        break;

                    case RequiredFields.genericField1:
                        PAX_GenericField1 = string.Empty; // just to clear for function other than sale
                        break;

                    case RequiredFields.genericField2:
                        PAX_GenericField2 = string.Empty; // just to clear for function other than sale
                        break;

                    case RequiredFields.genericField3:
                        PAX_GenericField3 = string.Empty; // just to clear for function other than sale
                        break;

                    case RequiredFields.genericField4:
                        PAX_GenericField4 = string.Empty; // just to clear for function other than sale
                        break;

                    case RequiredFields.genericField5:
                        PAX_GenericField5 = string.Empty; // just to clear for function other than sale
                        break;

                    case RequiredFields.uniqueNumber:
                        PAX_UniqueNum = string.Empty; // just to clear for function other than sale
                        break;

                    case RequiredFields.cardNumber:
                        PAX_CardNumber = string.Empty; // just to clear for function other than sale
                        break;

                    case RequiredFields.expiryDate:
                        PAX_Expiry = string.Empty; // just to clear for function other than sale
                        PAX_ExpiryDetail.Clear(); //response for detail report
                        break;

                    case RequiredFields.authCode:
                        PAX_AuthCodeDetail.Clear(); //response for detail report
                        PAX_AuthCode = string.Empty; // just to clear for function other than sale
                        break;

                    case RequiredFields.activityType:
                        PAX_ActivityType = string.Empty; // just to clear for function other than sale
                        break;

                    case RequiredFields.originalUniqueNumber:
                        PAX_OrgUniqueNum = string.Empty; // just to clear for function other than sale
                        break;

                    case RequiredFields.schemeType:
                        PAX_SchemeType = string.Empty; // just to clear for function other than sale
                        break;

                    case RequiredFields.cardEntry:
                        PAX_EntryMode = string.Empty; // just to clear for function other than sale
                        break;

                    case RequiredFields.version:
                        PAX_Version = string.Empty; // just to clear for function other than sale
                        break;

                    case RequiredFields.merchantId:
                        PAX_MerchantId = string.Empty; // just to clear for function other than sale
                        break;

                    case RequiredFields.refrenceNumber:
                        PAX_RefrenceNumber = string.Empty; // just to clear for function other than sale
                        break;

                    case RequiredFields.orderId:
                        PAX_OrderId = string.Empty; // just to clear for function other than sale
                        break;
                }
            }

            //general field clear
            PAX_CardholderName = string.Empty;
            // Result properties and every detail list are blanked on each request, whatever the
            // field list, so results never mix with an earlier response.
            PAX_CardName = string.Empty;
            PAX_SignRequired = string.Empty;
            PAX_ActionCode = string.Empty;
            PAX_ResponseMsg = string.Empty;
            PAX_TxnDateTime = string.Empty;
            PAX_EmvLabel = string.Empty;
            PAX_EmvAid = string.Empty;
            PAX_EmvTVR = string.Empty;
            PAX_EmvTSI = string.Empty;
            PAX_EmvAC = string.Empty;
            PAX_TotalDbCount = string.Empty;
            PAX_TotalCrCount = string.Empty;
            PAX_TotalDbAmount = string.Empty;
            PAX_TotalCrAmount = string.Empty;
            PAX_TID = string.Empty;
            PAX_Batch = string.Empty;
            PAX_MID = string.Empty;
            PAX_CHCurr = string.Empty;
            PAX_CHCurrExp = string.Empty;
            PAX_CHAmount = string.Empty;
            PAX_CHExchange = string.Empty;
            PAX_CHMarkup = string.Empty;
            PAX_POS_Version = string.Empty;
            PAX_OS_Version = string.Empty;
            PAX_EMV_Version = string.Empty;
            PAX_TransactionType = string.Empty;
            PAX_MerchantName = string.Empty;
            PAX_MerchantAddressL1 = string.Empty;
            PAX_MerchantAddressL2 = string.Empty;
            PAX_MerchantAddressL3 = string.Empty;
            PAX_CardHolderVerf = string.Empty;
            PAX_Currency = string.Empty;
            PAX_IsReversed = string.Empty;
            PAX_ResponseCode = string.Empty;
            PAX_IsEpp = string.Empty;
            PAX_IsDCC = string.Empty;
            PAX_ACInfo = string.Empty;
            PAX_ErrorCode = string.Empty;
            PAX_ErrorDescription = string.Empty;
            PAX_TotalCount = string.Empty;
            PAX_TotalAmount = string.Empty;
            PAX_IsMultiMerchantEnabled = string.Empty;

            PAX_CardNameList.Clear();
            PAX_TotalDbCountSummary.Clear();
            PAX_TotalCrCountSummary.Clear();
            PAX_TotalDbAmountSummary.Clear();
            PAX_TotalCrAmountSummary.Clear();
            PAX_TotalCountSummary.Clear();
            PAX_TotalAmountSummary.Clear();
            PAX_PosInvoiceDetail.Clear(); 
            PAX_TransactionTypeDetail.Clear();
            PAX_TxnDateTimeDetail.Clear();
            PAX_CardNumberDetail.Clear();
            PAX_ExpiryDetail.Clear();
            PAX_CardHolderVerfDetail.Clear();
            PAX_TxnAmountDetail.Clear();
            PAX_CurrencyDetail.Clear();
            PAX_AuthCodeDetail.Clear(); 
            PAX_RRNDetail.Clear(); 
            PAX_eposInvoiceDetail.Clear(); 
            PAX_MerchantNameList.Clear();
            PAX_TIDList.Clear(); 
            PAX_MIDList.Clear();
            PAX_RefrenceNumberList.Clear();
            PAX_OrderIdList.Clear();
        }
        #endregion Format , Convert and Encode related

        #region Error handling
        /// <summary>
        /// Records an outcome for the caller and the log. PAX_ActionCode becomes "2" for an error
        /// or "1" otherwise, but only while it is empty, so the first code set after clearFields
        /// wins; PAX_ResponseMsg always takes the latest message. The log line carries the message,
        /// prefixed with funName and followed by fullError when they are given.
        /// </summary>
        private static void ePOSErrorMessage(string generalErrorMessage, bool isError = true, string funName = "", string fullError = "")
        {

            if (string.IsNullOrEmpty(PAX_ActionCode))
                PAX_ActionCode = isError ? "2" : "1";
            PAX_ResponseMsg = generalErrorMessage;
            string finalError = string.IsNullOrEmpty(funName) ? generalErrorMessage : funName + " : " + generalErrorMessage;
            if (!string.IsNullOrEmpty(fullError))
                finalError = finalError + " : " + fullError;
            writeOnLog(finalError, isError);
        }

        private static bool checkTextField(string value, string responseMessage = "")
        {
            // A value made only of whitespace counts as missing; a null value throws on Trim.
            if (!string.IsNullOrEmpty(value.Trim()))
                return true;

            ePOSErrorMessage(responseMessage);
            return false;
        }

        private static bool checkAmountField(string value, string responseMessage = "")
        {
            try
            {
                // Dots are removed only for this check: "12.50" is tested as 1250 and passes,
                // while "0.00" becomes 0 and "abc" fails to parse, and both are rejected.
                value = value.Replace(".", "");
                if (!isNumeric(value) || Convert.ToInt32(value) == 0)
                {
                    ePOSErrorMessage(responseMessage);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                ePOSErrorMessage(ex.Message);
                return false;
            }
        }

        private static bool checkTerminalIndex(string value, string responseMessage = "", int lowerBound = 0, int upperBound = 9)
        {
            // A non-numeric index makes Convert.ToInt32 throw, which reaches coreFunction's catch.
            // Otherwise the default bounds accept 0 to 9 inclusive.
            int index = Convert.ToInt32(value);
            if (index < lowerBound || index > upperBound)
            {
                ePOSErrorMessage(responseMessage);
                return false;
            }
            return true;
        }

        private static bool isNumeric(string value)
        {
            int x;
            // True only for text that fits in an Int32, so a 12-digit amount counts as not
            // numeric.
            return Int32.TryParse(value, out x);
        }


        #endregion Error handling

        #region Extra
        /// <summary>
        /// Encrypts the first eight ASCII characters of MacData as one DES block with a fixed key
        /// and IV, and returns the 16 uppercase hex digits; callers use the first eight. Shorter
        /// input makes TransformBlock throw, which is logged and gives an empty string.
        /// </summary>
        private static string calculateSign(string MacData)
        {
            byte[] IV = new byte[0x08];
            byte[] key = new byte[] { 0x01, 0x23, 0x45, 0x67, 0x89, 0xAB, 0xCD, 0xEF };

            DESCryptoServiceProvider myDES = new DESCryptoServiceProvider();
            ICryptoTransform desCipher;
            byte[] encryptedData = new byte[8];
            byte[] tempArray = new byte[16];

            try
            {
                tempArray = Encoding.ASCII.GetBytes(MacData);

                desCipher = myDES.CreateEncryptor(key, IV);

                desCipher.TransformBlock(tempArray, 0, 8, encryptedData, 0);

                String sign = BitConverter.ToString(encryptedData, 0, encryptedData.Length).Replace("-", "");
                return sign;
            }
            catch (Exception ex)
            {
                writeOnLog("Error in create key: " + ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// XOR of the first Length bytes, with fewer than 3 bytes giving 0. For bytes 6F 00 01 the
        /// result is 6E.
        /// </summary>
        private static byte calculateLRC(byte[] Rx, int Length)
        {
            byte LRC_Value = 0;
            try
            {
                if (Length < 3)
                    return LRC_Value;

                for (int i = 0; i < Length; i++)
                {
                    LRC_Value = (byte)(LRC_Value ^ Rx[i]);
                }

                return LRC_Value;
            }
            catch (Exception ex)
            {
                ePOSErrorMessage(ex.Message, true, "calculateLRC");
                return 0;
            }
        }

        private static string addDoubleQutation(string value)
        {
            return "\"" + value + "\"";
        }

        /// <summary>
        /// Fills Ports with up to 10 COM names found by the same WMI search as the configuration
        /// form and returns how many it found. It returns -1 when nothing matches or the query
        /// fails, and Ports must have room for 10.
        /// </summary>
        private static int getSystemUSBDevices(ref string[] Ports)
        {
            int count = 0;
            string m_visibleName = string.Empty;
            try
            {
                ManagementObjectCollection deviceCollection;  //system pnp devices of windows
                using (var searcher = new ManagementObjectSearcher("Select * From Win32_PnPEntity WHERE Caption LIKE '% Serial Port (PAX) (COM%'"))
                {
                    deviceCollection = searcher.Get();
                }

                if (deviceCollection.Count <= 0)
                    return -1;

                foreach (var device in deviceCollection)
                {
                    m_visibleName = Convert.ToString(device.GetPropertyValue("Name"));
                    int COMplace = m_visibleName.IndexOf("COM");
                    // The name is cut from "COM" to just before the last character, so a Name
                    // ending "(COM7)" stores "COM7".
                    Ports[count] = m_visibleName.Substring(COMplace, m_visibleName.Length - 1 - COMplace);
                    count++;
                    // Stops after the tenth name, which fills the 10-slot array.
                    if (count > 9)
                    {
                        break;
                    }
                }
                deviceCollection.Dispose();
                return count;
            }
            catch (Exception ex)
            {
                ePOSErrorMessage(ex.Message, true , "Get system usb devices");
                return -1;
            }
        }

        /// <summary>
        /// Picks the first device found; with several terminals attached, the WMI result order
        /// decides which one is used.
        /// </summary>
        private static bool getPaxSerialPort()
        {
            string[] availablePorts = new string[10];
            int numberOfPorts = getSystemUSBDevices(ref availablePorts);

            if (numberOfPorts == -1)
            {
                writeOnLog("Number of available ports is zero, exit function");
                return false;
            }

            

            writeOnLog("Port found, port in use will be " + availablePorts[0]);
            PAX_ComPort = availablePorts[0];
            return true;
        }
        /// <summary>
        /// Parses and re-serialises the XML to indent it; XDocument.ToString leaves out the
        /// declaration line. Text that fails to parse is returned unchanged.
        /// </summary>
        private static string reformatXML(string value)
        {
            try
            {
                return XDocument.Parse(value).ToString();
            }
            catch (Exception) { return value; }
        }
        /// <summary>
        /// This is the common port open(ny how using in dll) function.
        /// </summary>
        /// <returns></returns>
        private static bool openPort(string reqFunName)
        {
            // Returns at once if the port is already connected, so a changed port name only takes
            // effect after a close, as PAX_Initialisation does. Otherwise it checks that the port
            // exists, then opens it at 115200 baud with 8 data bits, no parity and one stop bit.
            // Any exception gives false with no message.
            try
            {
                if (serialPort.IsConnected())
                {
                    return true;
                }

                bool isOpen;
                // An unknown port name is reported, with the name shown when one is set.
                if (!SerialPort.IsCommPortAvailable(RegistryHandler.dllSettings.comPortName))
                {
                    ePOSErrorMessage("COM port" + (RegistryHandler.dllSettings.comPortName != null ? " (" + RegistryHandler.dllSettings.comPortName + ")" : "") + " not available", true, "Open Connection");
                    return false;
                }

                serialPort.Port = SerialCommPort.Custom;
                serialPort.CustomPortName = RegistryHandler.dllSettings.comPortName;
                serialPort.BaudRate = SerialBaudRate.Baud115200;
                serialPort.ParityBits = SerialParityBits.None;
                serialPort.StopBits = SerialStopBits.One;
                serialPort.DataWidth = SerialDataWidth.Eight;
                serialPort.Open();

                isOpen = serialPort.IsConnected();

                if (!isOpen)
                    ePOSErrorMessage("Unable to connect to port " + RegistryHandler.dllSettings.comPortName, true, reqFunName);

                return isOpen;
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Handles data from the terminal. A one-byte buffer is an acknowledgement; anything longer
        /// is one whole response frame, which is answered with ACK or NAK and then unpacked.
        /// </summary>
        private static void SerialPort_Received(object sender, DataEventArgs e)
        {
            try
            {
                var timeSpan = DateTime.Now - lastTrxTime;
                if (e.Buffer.Length == 1)
                {
                    // An acknowledgement arriving more than ackTimeout seconds after the last send
                    // is ignored.
                    if (timeSpan.TotalSeconds > RegistryHandler.dllSettings.ackTimeout)
                        return;
                    if (e.Buffer[0] == ACK)
                        paxControlFlags.ackReceived = true;
                    writeOnLog("ACK received from terminal");
                }
                else
                {
                    // A frame arriving more than txnTimeout seconds after the last send is dropped
                    // without any reply.
                    if (timeSpan.TotalSeconds > RegistryHandler.dllSettings.txnTimeout)
                        return;
                    // Marks a response as arriving and its unpacking as not finished, which keeps
                    // the last wait loop in coreFunction waiting.
                    paxControlFlags.isProcessingRspOver = false;
                    paxControlFlags.rspReceived = true;
                    writeOnLog("Recived the followoing data : ", e.Buffer, e.Buffer.Length);

                    int dataLength = e.Buffer.Length;
                    byte ackToSend = 0;
                    byte lrc = 0;

                    // Frame: STX, two length bytes, payload, ETX, LRC. The payload is the buffer
                    // minus these 5 bytes and starts at index 3, so a 40-byte buffer gives 35
                    // payload bytes, whose XOR must equal the last byte.
                    lrc = e.Buffer[e.Buffer.Length - 1];
                    dataLength = dataLength - 5;

                    byte tempLrc;
                    byte[] tempArray = new byte[dataLength];
                    Array.Copy(e.Buffer, 3, tempArray, 0, dataLength);
                    tempLrc = calculateLRC(tempArray, dataLength);
                    if (tempLrc == lrc)
                        ackToSend = ACK;
                    else
                        ackToSend = NAK;

                    // The terminal receives a single ACK or NAK byte depending on whether the LRC
                    // matched.
                    if (ackToSend == ACK)
                    {
                        writeOnLog("sending ack to terminal : ACK Sent");
                        serialPort.SendByte(ackToSend);
                    }
                    else
                    {
                        writeOnLog("TX : NAK Sent");
                        serialPort.SendByte(NAK);
                    }

                    // Frames are only decoded while a request is in progress; one arriving after
                    // the caller gave up is answered but not decoded.
                    if (paxControlFlags.transInProcess)
                        resposeDataUnPack(tempArray, tempArray.Length);
                }
            }
            catch (Exception) {  paxControlFlags.isProcessingRspOver = true; }
        }

        private static void SerialPort_Sent(object sender, DataEventArgs e)
        {
            // Gives each send a timestamp; the Received handler measures its timeouts from it.
            lastTrxTime = DateTime.Now;
        }

        private static void SerialPort_LineStatusChanged(object sender, LineStatusEventArgs e)
        {
            // Line status None is taken as a disconnection and any other status as connected; the
            // wait loops, the send step and terminalDisconnectionErrorHandler read the flag.
            if (e.LineStatus == SerialPortLineStatus.None)
                paxControlFlags.isDisconnected = true;
            else
                paxControlFlags.isDisconnected = false;
        }

        /// <summary>
        /// Renders one key and value in the chosen format. null and empty values become empty
        /// strings, and other values are trimmed.
        /// </summary>
        private static string buildTag(SupportedResponse responseType , string key, string value , bool isItEnd = false) 
        {
            try
            {
                if (string.IsNullOrEmpty(value))
                    value = string.Empty;
                else
                    value = value.Trim();
            }
            catch (Exception) { value = string.Empty; }

            if (string.IsNullOrEmpty(value))
                value = string.Empty;

            // NUL characters are removed so padded terminal text cannot break XML or JSON.
            value = value.Replace("\0", string.Empty);
            switch (responseType) {
                case SupportedResponse.XML:
                    string xmlBuilder = "<" + key;
                    // An empty value gives a self-closing <Key/>. Otherwise the value is escaped
                    // for XML, so an ampersand becomes &amp;.
                    xmlBuilder += string.IsNullOrEmpty(value) ? "/>" : ">" + System.Security.SecurityElement.Escape(value) + "</" + key + ">";
                    return xmlBuilder;

                case SupportedResponse.JSON:
                    // Backslashes and quotes are escaped for JSON, and a comma follows unless
                    // isItEnd marks the last member of an object.
                    var jsonBuilder = addDoubleQutation(key) + ":" + addDoubleQutation(value.Replace("\\", "\\\\").Replace("\"", "\\\""));
                    return isItEnd ? jsonBuilder : jsonBuilder + ",";

                default:
                    // DATA lines pad the key to 30 columns, then ": " and the value.
                    return key.PadRight(30, ' ') + ": " + value;
            }
        }

        private static void handleFormatData(StringBuilder sb , string text) {
            // With formatResponse on, every piece ends with a newline; otherwise the pieces run
            // together.
            if (RegistryHandler.dllSettings.formatResponse)
                sb.Append(text + "\n");
            else
                sb.Append(text);
        }

        /// <summary>
        /// Builds the result text from the decoded properties and lists. The stored operation name
        /// chooses the summary report layout, the detail report layout or the single transaction
        /// layout. Any exception is caught and returned as a minimal response carrying ResponseCode
        /// "1" and the exception message.
        /// </summary>
        private static string buildResponse(SupportedResponse responseType)
        {
            StringBuilder finalSb = new StringBuilder();
            bool isDCC = false;
            try
            {
                switch (responseType) {
                    case SupportedResponse.XML:
                        handleFormatData(finalSb, "<?xml version=" + addDoubleQutation("1.0") + " encoding=" + addDoubleQutation("utf-16") + "?>");
                        handleFormatData(finalSb, "<Response xmlns:xsi=" + addDoubleQutation("http://www.w3.org/2001/XMLSchema-instance") + " xmlns:xsd=" + addDoubleQutation("http://www.w3.org/2001/XMLSchema") + ">");
                        break;

                    case SupportedResponse.JSON:
                        handleFormatData(finalSb, "{" + addDoubleQutation("Response") + ":{");
                        break;
                }
                
                string trxDate = string.Empty;
                string trxTime = string.Empty;
                
                //handle this parsing missing error
                try
                {
                    // PAX_TxnDateTime is read by position as YYYYMMDDhhmmss, giving TrxDate
                    // DDMMYYYY and TrxTime hhmmss; a shorter or missing value leaves both empty.
                    trxDate = PAX_TxnDateTime.Substring(6, 2) + PAX_TxnDateTime.Substring(4, 2) + PAX_TxnDateTime.Substring(0, 4);
                    trxTime = PAX_TxnDateTime.Substring(8, 6);
                }
                catch (Exception) { trxDate = string.Empty; trxTime = string.Empty; }


                handleFormatData(finalSb, buildTag(responseType, "TrxDate", trxDate));
                handleFormatData(finalSb, buildTag(responseType, "TrxTime", trxTime));

                // Reports list these per row instead, so the top-level reference number and order
                // id appear only for single transactions.
                if(! (paxControlFlags.lastUsedTransaction == "PAX_DetailReportWithResponse" || paxControlFlags.lastUsedTransaction == "PAX_SummaryReportWithResponse"))
                {
                    handleFormatData(finalSb, buildTag(responseType, "RefrenceNumber", PAX_RefrenceNumber));
                    handleFormatData(finalSb, buildTag(responseType, "OrderId", PAX_OrderId));
                }

                handleFormatData(finalSb, buildTag(responseType, "isMultiMerchantEnabled", PAX_IsMultiMerchantEnabled));
                handleFormatData(finalSb, buildTag(responseType, "BatchNo", PAX_Batch));
                handleFormatData(finalSb, buildTag(responseType, "ActionCode" , PAX_ActionCode));
                handleFormatData(finalSb, buildTag(responseType, "ResponseCode" , PAX_ResponseCode));
                handleFormatData(finalSb, buildTag(responseType, "ResponseDesc" , PAX_ResponseMsg));
                handleFormatData(finalSb, buildTag(responseType, "ErrorCode" , PAX_ErrorCode));
                handleFormatData(finalSb, buildTag(responseType, "ErrorDescription" , PAX_ErrorDescription));
                handleFormatData(finalSb, buildTag(responseType, "APPVersion" , PAX_POS_Version));

                if (paxControlFlags.lastUsedTransaction == "PAX_SummaryReportWithResponse")
                {
                    handleFormatData(finalSb, buildTag(responseType, "MID", PAX_MID));
                    handleFormatData(finalSb, buildTag(responseType, "TID", PAX_TID));
                    handleFormatData(finalSb, buildTag(responseType, "MerchantName", PAX_MerchantName));
                    handleFormatData(finalSb, buildTag(responseType, "MerchantAddress1", PAX_MerchantAddressL1));
                    handleFormatData(finalSb, buildTag(responseType, "MerchantAddress2", PAX_MerchantAddressL2));
                    handleFormatData(finalSb, buildTag(responseType, "MerchantAddress3", PAX_MerchantAddressL3));

                    switch (responseType)
                    {
                        case SupportedResponse.XML:
                            handleFormatData(finalSb, "<SummaryReport><Transactions>");
                            break;

                        case SupportedResponse.JSON:
                            handleFormatData(finalSb, addDoubleQutation("SummaryReport") + ": { " + addDoubleQutation("Trasactions") + " : [ ");
                            break;

                        default:
                            handleFormatData(finalSb, "*******  Begin of SummaryReport ***********");
                            break;
                    }
                    // ind tracks the next transaction-type row across schemes; trnCount tracks the
                    // next count, because NET TOTAL rows have no count of their own.
                    int ind = 0;
                    int trnCount = 0;

                    // Scheme rows are written only when more than one card name was received.
                    if (PAX_CardNameList.Count > 1)
                    {

                        for (int i = 0; i < PAX_CardNameList.Count; i++)
                        {
                            if (PAX_CardNameList[i] != "GRAND TOTAL")
                            {
                                // Each scheme continues from row ind, writing rows until its NET
                                // TOTAL row, which is included.
                                for (int j = ind; j < PAX_TransactionTypeDetail.Count; j++)
                                {
                                    switch (responseType)
                                    {
                                        case SupportedResponse.XML:
                                            handleFormatData(finalSb, "<Transaction>");
                                            break;

                                        case SupportedResponse.JSON:
                                            handleFormatData(finalSb, "{");
                                            break;

                                        default:
                                            handleFormatData(finalSb, "***********************************************");
                                            break;
                                    }

                                    handleFormatData(finalSb, buildTag(responseType, "SchemeName", PAX_CardNameList[i]));
                                    handleFormatData(finalSb, buildTag(responseType, "TransactionType", PAX_TransactionTypeDetail[j]));

                                    // NET TOTAL rows carry no transaction count, so they do not
                                    // consume an entry of PAX_TotalCountSummary.
                                    if (PAX_TransactionTypeDetail[j] != "NET TOTAL")
                                    {
                                        handleFormatData(finalSb, buildTag(responseType, "NoOfTransactions", PAX_TotalCountSummary[trnCount]));
                                        trnCount++;
                                    }

                                    handleFormatData(finalSb, buildTag(responseType, "TotalAmount", PAX_TotalAmountSummary[j], true));

                                    switch (responseType)
                                    {
                                        case SupportedResponse.XML:
                                            handleFormatData(finalSb, "</Transaction>");
                                            break;

                                        case SupportedResponse.JSON:
                                            // In JSON the row at Count - 4 closes without a comma;
                                            // this assumes that the last three transaction-type
                                            // entries belong to the grand total.
                                            if (j == PAX_TransactionTypeDetail.Count - 4)
                                                handleFormatData(finalSb, "}");
                                            else
                                                handleFormatData(finalSb, "},");
                                            break;

                                        case SupportedResponse.DATA:
                                            handleFormatData(finalSb, "***********************************************");
                                            break;
                                    }

                                    ind++;
                                    if (PAX_TransactionTypeDetail[j] == "NET TOTAL")
                                    {
                                        break;
                                    }
                                }

                            }
                            else
                            {
                                // The GRAND TOTAL entry closes the scheme rows. Its debit, credit
                                // and net amounts are the three total amounts at ind, ind + 1 and
                                // ind + 2.
                                switch (responseType)
                                {
                                    case SupportedResponse.XML:
                                        handleFormatData(finalSb, "</Transactions><Totals>");
                                        break;

                                    case SupportedResponse.JSON:
                                        handleFormatData(finalSb, "]," + addDoubleQutation("Totals") + ": {");
                                        break;

                                    default:
                                        handleFormatData(finalSb, "***********************************************");
                                        break;
                                }

                                handleFormatData(finalSb, buildTag(responseType, "Description", PAX_CardNameList[i]));
                                handleFormatData(finalSb, buildTag(responseType, "Debit", PAX_TotalAmountSummary[ind]));
                                handleFormatData(finalSb, buildTag(responseType, "Credit", PAX_TotalAmountSummary[ind + 1]));
                                handleFormatData(finalSb, buildTag(responseType, "NetTotal", PAX_TotalAmountSummary[ind + 2] , true));

                                switch (responseType)
                                {
                                    case SupportedResponse.XML:
                                        handleFormatData(finalSb, "</Totals>");
                                        break;

                                    case SupportedResponse.JSON:
                                        handleFormatData(finalSb, "}");
                                        break;

                                    case SupportedResponse.DATA:
                                        handleFormatData(finalSb, "***********************************************");
                                        break;
                                }
                            }
                        }
                    }

                    // One row per received credit count, reading the other summary lists at the
                    // same index.
                    for (int i = 0; i < PAX_TotalCrCountSummary.Count; i++)
                    {
                        switch (responseType)
                        {
                            case SupportedResponse.XML:
                                handleFormatData(finalSb, "<Transaction>");
                                break;

                            case SupportedResponse.JSON:
                                handleFormatData(finalSb, "{");
                                break;

                            case SupportedResponse.DATA:
                                handleFormatData(finalSb, "**********  Transaction    **************");
                                break;
                        }



                        handleFormatData(finalSb, buildTag(responseType, "CardName", PAX_CardNameList[i]));
                        handleFormatData(finalSb, buildTag(responseType, "DebitQty", PAX_TotalDbCountSummary[i]));
                        handleFormatData(finalSb, buildTag(responseType, "DebitAmount", PAX_TotalDbAmountSummary[i]));
                        handleFormatData(finalSb, buildTag(responseType, "CreditQty", PAX_TotalCrCountSummary[i]));
                        handleFormatData(finalSb, buildTag(responseType, "CreditAmount", PAX_TotalCrAmountSummary[i]));
                        handleFormatData(finalSb, buildTag(responseType, "TotalQty", PAX_TotalCountSummary[i]));
                        handleFormatData(finalSb, buildTag(responseType, "TotalValue", PAX_TotalAmountSummary[i], true));


                        switch (responseType)
                        {
                            case SupportedResponse.XML:
                                handleFormatData(finalSb, "</Transaction>");
                                break;

                            case SupportedResponse.JSON:
                                // The last row closes without a comma so the JSON array stays
                                // valid.
                                if (i == PAX_TotalCrCountSummary.Count - 1)
                                    handleFormatData(finalSb, "}");
                                else
                                    handleFormatData(finalSb, "},");
                                break;

                            default:
                                handleFormatData(finalSb, "**********  Transaction End **************");
                                break;
                        }
                    }

                    switch (responseType)
                    {
                        case SupportedResponse.XML:
                            handleFormatData(finalSb, "</SummaryReport>");
                            break;

                        case SupportedResponse.JSON:
                            handleFormatData(finalSb, "} ");
                            break;

                        default:
                            handleFormatData(finalSb, "*******  end of SummaryReport ***********");
                            break;
                    }

                }
                else if(paxControlFlags.lastUsedTransaction == "PAX_DetailReportWithResponse")
                {
                    // With a single terminal id, the merchant header appears once here instead of
                    // in every row.
                    if(PAX_TIDList.Count == 1)
                    {
                        handleFormatData(finalSb, buildTag(responseType, "TID", PAX_TID));
                        handleFormatData(finalSb, buildTag(responseType, "MID", PAX_MID));
                        handleFormatData(finalSb, buildTag(responseType, "MerchantName", PAX_MerchantName));
                    }
                    handleFormatData(finalSb, buildTag(responseType, "MerchantAddress1", PAX_MerchantAddressL1));
                    handleFormatData(finalSb, buildTag(responseType, "MerchantAddress2", PAX_MerchantAddressL2));
                    handleFormatData(finalSb, buildTag(responseType, "MerchantAddress3", PAX_MerchantAddressL3));


                    switch (responseType)
                    {
                        case SupportedResponse.XML:
                            handleFormatData(finalSb, "<TrxDetails>");
                            break;

                        case SupportedResponse.JSON:
                            handleFormatData(finalSb, addDoubleQutation("TrxDetails") + ": [");
                            break;
                    }

                    // One item per POS invoice; the other detail lists are read at the same index,
                    // so they must hold at least as many entries.
                    for (int i = 0; i < PAX_PosInvoiceDetail.Count; i++)
                    {
                        switch (responseType)
                        {
                            case SupportedResponse.XML:
                                handleFormatData(finalSb, "<TrxItem>");
                                break;

                            case SupportedResponse.JSON:
                                handleFormatData(finalSb, "{");
                                break;

                            case SupportedResponse.DATA:
                                handleFormatData(finalSb, "************ Transactoin Detail ******************");
                                break;
                        }

                        handleFormatData(finalSb, buildTag(responseType, "TrxNo", PAX_PosInvoiceDetail[i]));
                        handleFormatData(finalSb, buildTag(responseType, "CardName", PAX_CardNameList[i]));
                        handleFormatData(finalSb, buildTag(responseType, "TrxrequiredField", PAX_TransactionTypeDetail[i]));

                        var dateX = PAX_TxnDateTimeDetail[i];
                        // Each row's raw YYYYMMDDhhmmss becomes DD-MM-YYYY hh:mm:ss.
                        var dateResult = dateX.Substring(6, 2) + "-" + dateX.Substring(4, 2) + "-" + dateX.Substring(0, 4);
                        dateResult = dateResult + " " + dateX.Substring(8, 2) + ":" + dateX.Substring(10, 2) + ":" + dateX.Substring(12, 2);

                        handleFormatData(finalSb, buildTag(responseType, "TrxDateTime", dateResult));
                        handleFormatData(finalSb, buildTag(responseType, "MaskedCardNo", PAX_CardNumberDetail[i]));
                        handleFormatData(finalSb, buildTag(responseType, "CardExpiryDate", PAX_ExpiryDetail[i]));
                        handleFormatData(finalSb, buildTag(responseType, "CardHolderVerf", PAX_CardHolderVerfDetail[i]));
                        handleFormatData(finalSb, buildTag(responseType, "TrxAmount", PAX_TxnAmountDetail[i]));
                        handleFormatData(finalSb, buildTag(responseType, "Currency", PAX_CurrencyDetail[i]));
                        handleFormatData(finalSb, buildTag(responseType, "AuthCode", PAX_AuthCodeDetail[i]));

                        try
                        {
                            // If the list is shorter than the row index, the exception falls back
                            // to the scalar value; the same fallback follows for order id, RRN,
                            // MID, TID, merchant name and invoice.
                            handleFormatData(finalSb, buildTag(responseType, "RefrenceNumber", PAX_RefrenceNumberList[i].Trim()));
                        }
                        catch (Exception) { handleFormatData(finalSb, buildTag(responseType, "RefrenceNumber", PAX_RefrenceNumber.Trim())); }

                        try
                        {
                            handleFormatData(finalSb, buildTag(responseType, "OrderId", PAX_OrderIdList[i].Trim()));
                        }
                        catch (Exception) { handleFormatData(finalSb, buildTag(responseType, "OrderId", PAX_OrderId.Trim())); }

                        
                        try
                        {
                            handleFormatData(finalSb, buildTag(responseType, "RRN", PAX_RRNDetail[i]));
                        }
                        catch (Exception) { handleFormatData(finalSb, buildTag(responseType, "RRN", PAX_RRN)); }

                        try
                        {
                            // Per-row merchant data is written only when more than one terminal id
                            // was received.
                            if (PAX_TIDList.Count > 1)
                                handleFormatData(finalSb, buildTag(responseType, "MID", PAX_MIDList[i]));
                        }
                        catch (Exception) { handleFormatData(finalSb, buildTag(responseType, "MID", PAX_MID)); }

                        try
                        {
                            if (PAX_TIDList.Count > 1)
                                handleFormatData(finalSb, buildTag(responseType, "TID", PAX_TIDList[i]));
                        }
                        catch (Exception) { handleFormatData(finalSb, buildTag(responseType, "TID", PAX_TID)); }

                        try
                        {
                            if (PAX_TIDList.Count > 1)
                                handleFormatData(finalSb, buildTag(responseType, "Merchant Name", PAX_MerchantNameList[i]));
                        }
                        catch (Exception) { handleFormatData(finalSb, buildTag(responseType, "Merchant Name", PAX_MerchantName)); }

                        try
                        {
                            handleFormatData(finalSb, buildTag(responseType, "ePosInvoice", PAX_eposInvoiceDetail[i] , true));
                        }
                        catch (Exception) { handleFormatData(finalSb, buildTag(responseType, "ePosInvoice", PAX_ePosInvoice , true)); }


                        switch (responseType)
                        {
                            case SupportedResponse.XML:
                                handleFormatData(finalSb, "</TrxItem>");
                                break;

                            case SupportedResponse.JSON:
                                if (i == PAX_PosInvoiceDetail.Count - 1)
                                    handleFormatData(finalSb, "}");
                                else
                                    handleFormatData(finalSb, "},");
                                break;

                            case SupportedResponse.DATA:
                                handleFormatData(finalSb, "********** End Transactoin Item ****************");
                                break;
                        }

                    }
                    switch (responseType)
                    {
                        case SupportedResponse.XML:
                            handleFormatData(finalSb, "</TrxDetails>");
                            break;

                        case SupportedResponse.JSON:
                            handleFormatData(finalSb, "]");
                            break;

                        default:
                            handleFormatData(finalSb, "********** End Transactoin Details ****************");
                            break;

                    }
                }
                else
                {
                    handleFormatData(finalSb, buildTag(responseType, "EDCTrxNo", PAX_ePosInvoice));
                    handleFormatData(finalSb, buildTag(responseType, "TrxrequiredField", PAX_TransactionType));
                    handleFormatData(finalSb, buildTag(responseType, "MID", PAX_MID));
                    handleFormatData(finalSb, buildTag(responseType, "TID", PAX_TID));
                    handleFormatData(finalSb, buildTag(responseType, "MerchantName", PAX_MerchantName));
                    handleFormatData(finalSb, buildTag(responseType, "MerchantAddress1", PAX_MerchantAddressL1));
                    handleFormatData(finalSb, buildTag(responseType, "MerchantAddress2", PAX_MerchantAddressL2));
                    handleFormatData(finalSb, buildTag(responseType, "MerchantAddress3", PAX_MerchantAddressL3));
                    handleFormatData(finalSb, buildTag(responseType, "CardName", PAX_CardName));
                    handleFormatData(finalSb, buildTag(responseType, "MaskedCardNo", PAX_CardNumber));
                    handleFormatData(finalSb, buildTag(responseType, "CardExpiryDate", PAX_Expiry));
                    handleFormatData(finalSb, buildTag(responseType, "CardHolderName", PAX_CardholderName));
                    handleFormatData(finalSb, buildTag(responseType, "CardHolderVerf", PAX_CardHolderVerf));
                    handleFormatData(finalSb, buildTag(responseType, "TrxAmount", PAX_TxnAmount));
                    handleFormatData(finalSb, buildTag(responseType, "Currency", PAX_Currency));
                    try
                    {
                        // TrxStatus is the response message up to its first colon, so "Approved:
                        // 00" gives "Approved". A message without a colon makes Substring throw,
                        // and the whole message is used instead.
                        handleFormatData(finalSb, buildTag(responseType, "TrxStatus", PAX_ResponseMsg.Substring(0, PAX_ResponseMsg.IndexOf(":"))));
                    }
                    catch (Exception) { handleFormatData(finalSb, buildTag(responseType, "TrxStatus", PAX_ResponseMsg)); }

                    handleFormatData(finalSb, buildTag(responseType, "AuthCode", PAX_AuthCode));
                    handleFormatData(finalSb, buildTag(responseType, "EntryMode", PAX_EntryMode));
                    handleFormatData(finalSb, buildTag(responseType, "IsReversed", PAX_IsReversed));
                    handleFormatData(finalSb, buildTag(responseType, "IsEPP", PAX_IsEpp));
                    // DCC details are added when PAX_IsDCC equals the text of ePOS_SALE, which is
                    // "01".
                    isDCC = PAX_IsDCC == ePOS_SALE;
                    handleFormatData(finalSb, buildTag(responseType, "OSVersion", PAX_OS_Version));
                    handleFormatData(finalSb, buildTag(responseType, "EMVVersion", PAX_EMV_Version));
                    handleFormatData(finalSb, buildTag(responseType, "APPLabel", PAX_EmvLabel));
                    handleFormatData(finalSb, buildTag(responseType, "RRN", PAX_RRN));
                    handleFormatData(finalSb, buildTag(responseType, "EMVAID", PAX_EmvAid));
                    handleFormatData(finalSb, buildTag(responseType, "EMVTVR", PAX_EmvTVR));
                    handleFormatData(finalSb, buildTag(responseType, "EMVTSI", PAX_EmvTSI));
                    handleFormatData(finalSb, buildTag(responseType, "EMVAC", PAX_EmvAC));
                    // ACInfo closes the JSON object unless a DCC block follows it.
                    handleFormatData(finalSb, buildTag(responseType, "ACInfo", PAX_ACInfo , !isDCC));

                    if (isDCC) {

                        switch (responseType)
                        {
                            case SupportedResponse.XML:
                                handleFormatData(finalSb, "<DCCResponse>");
                                handleFormatData(finalSb, "<DCC_Details>");
                                break;

                            case SupportedResponse.JSON:
                                handleFormatData(finalSb, addDoubleQutation("DCCResponse") + ": {");
                                handleFormatData(finalSb, addDoubleQutation("DCC_Details") + ": {");
                                break;
                        }


                        handleFormatData(finalSb, buildTag(responseType, "DCC_ForCurrency", PAX_CHCurr));
                        // The DCC amount is shown right-aligned to 12 digits with leading zeros.
                        handleFormatData(finalSb, buildTag(responseType, "DCC_Amount", PAX_CHAmount.PadLeft(12 , '0')));
                        handleFormatData(finalSb, buildTag(responseType, "DCC_Local_Curr", PAX_Currency));
                        handleFormatData(finalSb, buildTag(responseType, "DCC_Local_Amt", PAX_TxnAmount));
                        handleFormatData(finalSb, buildTag(responseType, "DCC_Exchange_Rate", PAX_CHExchange));
                        handleFormatData(finalSb, buildTag(responseType, "DCC_MarkUp", PAX_CHMarkup , true));


                        switch (responseType)
                        {
                            case SupportedResponse.XML:
                                handleFormatData(finalSb, "</DCC_Details></DCCResponse>");
                                break;

                            case SupportedResponse.JSON:
                                handleFormatData(finalSb, "} }");
                                break;
                        }
                    }
                }

                switch (responseType)
                {
                    case SupportedResponse.XML:
                        handleFormatData(finalSb, "</Response>");
                        break;

                    case SupportedResponse.JSON:
                        handleFormatData(finalSb, "}}");
                        break;
                }


                return finalSb.ToString();
            }
            catch (Exception ex)
            {
                // The fallback keeps the same outer wrapper as a normal response, so XML and JSON
                // callers still get a well-formed envelope.
                StringBuilder sb = new StringBuilder();
                switch (responseType)
                {
                    case SupportedResponse.XML:
                        handleFormatData(sb, "<?xml version=" + addDoubleQutation("1.0") + " encoding=" + addDoubleQutation("utf-16") + "?>");
                        handleFormatData(sb, "<Response xmlns:xsi=" + addDoubleQutation("http://www.w3.org/2001/XMLSchema-instance") + " xmlns:xsd=" + addDoubleQutation("http://www.w3.org/2001/XMLSchema") + ">");
                        break;

                    case SupportedResponse.JSON:
                        handleFormatData(sb, "{" + addDoubleQutation("Response") + ":{");
                        break;
                }


                handleFormatData(sb, buildTag(responseType, "ResponseCode", "1"));
                handleFormatData(sb, buildTag(responseType, "ResponseDesc", ex.Message, true));

                switch (responseType)
                {
                    case SupportedResponse.XML:
                        handleFormatData(sb, "</Response>");
                        break;

                    case SupportedResponse.JSON:
                        handleFormatData(sb, "}}");
                        break;
                }

                return sb.ToString();
            }
        }
        #endregion
    }
}
