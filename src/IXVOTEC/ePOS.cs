/*
 * Drives a payment terminal over a serial port. Each public request method lists the fields it
 * needs and calls coreFunction, which validates them, encodes each as 0x6F, id, length and value,
 * appends a time-and-sign block, and frames the payload with STX, a length, ETX and an XOR LRC. It
 * then sends the frame and polls paxControlFlags while pumping Windows messages. The serial
 * handlers set the ACK and response flags, answer frames with ACK or NAK, and hand them to
 * resposeDataUnPack, which fills the PAX_ properties and per-record lists and checks the sign.
 * Inputs must be set before each request, since clearFields empties unlisted inputs and all
 * outputs first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;  // For ManagementObjectSearcher
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Linq;
using System.Xml.Linq;
using ZylSoft.Serial;

namespace IXVOTEC.IXVOTEC
{
    /// <summary>
    /// The ePOS class, contains all the logic between core layer and ui exposed layer.
    /// Basically it encasulate the communication with the PAX device.
    /// </summary>
    public class ePOS : ePOSDLL
    {
        #region control declaration and objects

        /// <summary>
        /// Raised from resposeDataUnPack for each frame that carries the more-frames field (6F66),
        /// unless mirror mode is turned off in the saved settings. The args carry PAX_ResponseMsg,
        /// the fixed error code "0" and the full formatted result from PAX_GetTransactionResult.
        /// </summary>
        public event dataReceivedEventHandler dataReceived;
        /// <summary>
        /// Handler signature for dataReceived; source is the ePOS instance that unpacked the frame.
        /// </summary>
        public delegate void dataReceivedEventHandler(Object source, dataReceivedEventArgs args);

        // Raised whenever dataReceived excutes an operation
        protected virtual void onDataReceived(string data, string errorCode, string fullData)
        {
            // The event fires only when at least one handler is attached; with none, the unpack
            // path goes on without building event args.
            if (dataReceived != null) dataReceived(this, new dataReceivedEventArgs { data = data, errorCode = errorCode, fulldata = fullData });
        }

        /// <summary>
        /// Static, so writeOnLog calls from every ePOS instance in the process share one lock; they
        /// all append to the same daily file and must not interleave or open it at the same moment.
        /// </summary>
        private static object locker = new object();

        /// <summary>
        /// One serial connection per instance. Its Sent, Received and LineStatusChanged events are
        /// wired in the constructor, and openPort configures and opens it on the first request that
        /// needs it.
        /// </summary>
        private SerialPort serialPort = new SerialPort();
        #endregion

        #region bigClasses

        /// <summary>
        /// Stamped by SerialPort_Sent on every outgoing write. SerialPort_Received measures
        /// incoming data against it and drops an ACK older than ackTimeout seconds or a response
        /// older than txnTimeout seconds. While it still holds MinValue, nothing received is
        /// accepted.
        /// </summary>
        DateTime lastTrxTime = DateTime.MinValue;

        /// <summary>
        /// Summary-report accumulators. resposeDataUnPack appends one entry per occurrence of the
        /// matching tag, so a multi-record response keeps every value in arrival order.
        /// buildResponse walks them by index, and clearFields empties them at the start of every
        /// request.
        /// </summary>
        public List<string> PAX_CardNameList = new List<string>();
        public List<string> PAX_TotalDbCountSummary = new List<string>();
        public List<string> PAX_TotalCrCountSummary = new List<string>();
        public List<string> PAX_TotalDbAmountSummary = new List<string>();
        public List<string> PAX_TotalCrAmountSummary = new List<string>();
        public List<string> PAX_TotalCountSummary = new List<string>();
        public List<string> PAX_TotalAmountSummary = new List<string>();

        /// <summary>
        /// Detail-report accumulators, filled the same way with one entry per transaction record.
        /// The detail layout in buildResponse reads them in parallel, so entry i of each list must
        /// belong to the same record.
        /// </summary>
        public List<string> PAX_PosInvoiceDetail = new List<string>();
        public List<string> PAX_TransactionTypeDetail = new List<string>();
        public List<string> PAX_TxnDateTimeDetail = new List<string>();
        public List<string> PAX_CardNumberDetail = new List<string>();
        public List<string> PAX_ExpiryDetail = new List<string>();
        public List<string> PAX_CardHolderVerfDetail = new List<string>();
        public List<string> PAX_TxnAmountDetail = new List<string>();
        public List<string> PAX_CurrencyDetail = new List<string>();
        public List<string> PAX_AuthCodeDetail = new List<string>();
        public List<string> PAX_RRNDetail = new List<string>();
        public List<string> PAX_eposInvoiceDetail = new List<string>();
        public List<string> PAX_MerchantNameList = new List<string>();
        public List<string> PAX_TIDList = new List<string>();
        public List<string> PAX_MIDList = new List<string>();
        public List<string> PAX_RefrenceNumberList = new List<string>();
        public List<string> PAX_OrderIdList = new List<string>();

        /// <summary>
        /// Field ids. In a request frame each field is 0x6F, this id as one byte, a length byte and
        /// the value. In a response the id is turned into a decimal key, so id 23 is matched as
        /// "6F23". The same numbers are the indexes SetVariable and GetVariable accept, and id 0
        /// carries the command code in the header.
        /// </summary>
        private const int VAR_Command = 0;
        private const int VAR_ePosInvoice = 1;
        private const int VAR_TxnAmount = 2; /* source amount for currency conv */
        private const int VAR_ExtraAmount = 3; /* gratuity */
        private const int VAR_CardholderName = 4;
        private const int VAR_CardNumber = 5; /* masked card number */
        private const int VAR_PosInvoice = 6;
        private const int VAR_CardName = 7; /* mcc, visa, ... */
        private const int VAR_EntryMode = 8; /* mpe entry mode */
        private const int VAR_SignRequired = 9;
        private const int VAR_ActionCode = 10;
        private const int VAR_ResponseMsg = 11;
        private const int VAR_AuthCode = 12;
        private const int VAR_TxnDateTime = 13;
        private const int VAR_EmvLabel = 14;
        private const int VAR_EmvAid = 15;
        private const int VAR_EmvTVR = 16;
        private const int VAR_EmvTSI = 17;
        private const int VAR_EmvAC = 18;
        private const int VAR_TotalDbCount = 19;
        private const int VAR_TotalCrCount = 20;
        private const int VAR_TotalDbAmount = 21;
        private const int VAR_TotalCrAmount = 22;
        private const int VAR_RRN = 23;
        private const int VAR_TID = 24;
        private const int VAR_Batch = 25;
        private const int VAR_MID = 26;

        /* currency conversion */
        private const int VAR_CHCurr = 27; /* bin country currency / ccy iso char */
        /// <summary>
        /// Ids 27 to 31 describe currency conversion and are only read from responses (6F27 to
        /// 6F31); no request field writes them.
        /// </summary>
        private const int VAR_CHCurrExp = 28; /* minor unit decimal place */
        private const int VAR_CHAmount = 29; /* dcc destination amount */
        private const int VAR_CHExchange = 30; /* dcc exchange rate */
        private const int VAR_CHMarkup = 31; /* dcc makeup % */

        private const int VAR_FunctionCode = 32;
        private const int VAR_GenericField1 = 33;
        private const int VAR_GenericField2 = 34;
        private const int VAR_GenericField3 = 35;
        private const int VAR_GenericField4 = 36;
        private const int VAR_GenericField5 = 37;
        private const int VAR_Version = 38;
        private const int VAR_Expiry = 39;
        /// <summary>
        /// Id 40 is used by buildEntireMessageForSending for the time-and-sign block appended to
        /// every request, and resposeDataUnPack reads the response field "6F40" as the terminal's
        /// sign block.
        /// </summary>
        private const int VAR_Cancel = 40;
        /// <summary>
        /// Ids 41 to 43 come back from the terminal as "6F41" to "6F43" and fill the app, OS and
        /// EMV version properties shown by buildResponse.
        /// </summary>
        private const int VAR_POS_Version = 41;
        private const int VAR_OS_Version = 42;
        private const int VAR_EMV_Version = 43;
        private const int VAR_TerminalIndex = 44;
        private const int VAR_ActivityType = 45;
        private const int VAR_SchemeType = 46;
        private const int VAR_UniqueNum = 47;
        private const int VAR_OrgUniqueNum = 48;
        private const int VAR_AddData = 49;
        /// <summary>
        /// Ids from VAR_ComPort to VAR_FormatOutput are only SetVariable/GetVariable indexes;
        /// coreFunction never writes them into a frame.
        /// </summary>
        private const int VAR_ComPort = 50;
        private const int VAR_ACKTimeout = 51;
        private const int VAR_TxnTimeout = 52;
        private const int VAR_SettleTimeout = 53;
        private const int VAR_DataLogPath = 54;
        private const int VAR_LogCaptureFlag = 55;
        private const int VAR_OutputFormat = 56;
        private const int VAR_FormatOutput = 57;
        /// <summary>
        /// In requests id 66 carries the merchant id, while in a response the field keyed "6F66" is
        /// read as the more-frames flag; the direction decides the meaning.
        /// </summary>
        private const int VAR_MerchantId = 66;
        private const int VAR_ReqEntryMode = 67;
        private const int VAR_RefrenceNumber = 68;
        private const int VAR_OrderId = 69;
        private const int VAR_IsMultiMerchantEnabled = 70;
        private const int VAR_controlCardType = 71;
        private const int VAR_localCurrencyDecimal = 72;

        /// <summary>
        /// Command codes go into the header through stringToByte, which reads them as hex digits,
        /// so "09" is sent as byte 0x09 but "10" as 0x10 (16) and "40" as 0x40 (64). The text "01"
        /// of ePOS_SALE is also compared with PAX_IsDCC in buildResponse.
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
        /// Cancel gets special handling in coreFunction: it does not claim the busy flag and is let
        /// through only while a PAX_Sale is running.
        /// </summary>
        public const string ePOS_CANCEL = "40";
        public const string ePOS_VerifiedRefund = "41";
        public const string ePOS_PreReceiptCompletion  = "42";

        /// <summary>
        /// Frame delimiters and handshake bytes. A request starts with STX and ends with ETX plus
        /// the LRC, and each received frame is answered with a single ACK or NAK byte.
        /// </summary>
        const byte STX = 0x02;
        const byte ETX = 0x03;
        const byte ACK = 0x06;
        const byte NAK = 0x15;

        /// <summary>
        /// State shared between the request method, which sets and polls these flags, and the
        /// serial event handlers, which set them as bytes arrive. Being a struct field, it is
        /// always updated in place through this field.
        /// </summary>
        ControlFlags paxControlFlags;

        struct ControlFlags
        {
            /// <summary>
            /// Set by SerialPort_Received when a single ACK byte arrives; coreFunction clears it
            /// just before sending and waits on it with the ACK timeout.
            /// </summary>
            internal bool ackReceived;
            /// <summary>
            /// Set when any multi-byte frame arrives; the response wait needs it together with
            /// isFinalMessage.
            /// </summary>
            internal bool rspReceived;
            /// <summary>
            /// Full method name, with its "PAX_" prefix, of the last non-cancel request started
            /// while idle. Unpacking uses it to decide per tag how report lists feed the
            /// properties, buildResponse picks its layout by it, and cancel checks it for
            /// "PAX_Sale".
            /// </summary>
            internal string lastUsedTransaction;
            /// <summary>
            /// Mirrors the serial line status: true once the line reports no status, false on any
            /// other status; the waits stop early on it.
            /// </summary>
            internal bool isDisconnected;
            /// <summary>
            /// True once the last frame of a response is in: either its 6F66 field was "00" or the
            /// frame had no 6F66 field at all.
            /// </summary>
            internal bool isFinalMessage;
            /// <summary>
            /// Busy flag. While it is set, any request other than cancel is refused, and received
            /// frames are only unpacked while it is set.
            /// </summary>
            internal bool transInProcess;
            /// <summary>
            /// Marks that a cancel has been let through for the running sale, so a second cancel
            /// returns at once.
            /// </summary>
            internal bool isItCancelTrans;
            /// <summary>
            /// False from the moment a frame starts being handled until resposeDataUnPack finishes
            /// or fails; coreFunction's last loop waits for it.
            /// </summary>
            internal bool isProcessingRspOver;
        }

        #region publicTags
        /// <summary>
        /// Request inputs and response outputs share these string properties. Callers set them
        /// before a request, resposeDataUnPack overwrites them with decoded values, and clearFields
        /// empties them at each request start. Auto-properties stay null until first set.
        /// </summary>
        public string PAX_ePosInvoice
        {
            get;
            set;
        }

        /// <summary>
        /// As input: digits, validated with any dots removed, then sent as left-zero-padded
        /// 12-digit packed digits. As output: the hex of the 6F02 field with leading zeros removed.
        /// </summary>
        public string PAX_TxnAmount
        {
            get;
            set;
        }

        public string PAX_ExtraAmount
        {
            get;
            set;
        }

        public string PAX_CardholderName
        {
            get;
            set;
        }

        /// <summary>
        /// As input: at least 12 characters, packed two digits per byte. As output: masked, with
        /// each F nibble of the 6F05 field shown as '*'.
        /// </summary>
        public string PAX_CardNumber
        {
            get;
            set;
        }

        public string PAX_PosInvoice
        {
            get;
            set;
        }

        public string PAX_CardName
        {
            get;
            set;
        }

        public string PAX_EntryMode
        {
            get;
            set;
        }

        public string PAX_SignRequired
        {
            get;
            set;
        }

        /// <summary>
        /// Set from the terminal's 6F10 field, or by ePOSErrorMessage to "2" for an error or "1"
        /// for a notice when still empty; PAX_LastTransactionWithResponse forces it to "1".
        /// </summary>
        public string PAX_ActionCode
        {
            get;
            set;
        }

        public string PAX_ResponseMsg
        {
            get;
            set;
        }

        public string PAX_AuthCode
        {
            get;
            set;
        }

        /// <summary>
        /// Response date-time kept as hex digits; buildResponse reads it as four year digits, two
        /// month digits, two day digits and six time digits.
        /// </summary>
        public string PAX_TxnDateTime
        {
            get;
            set;
        }

        public string PAX_EmvLabel
        {
            get;
            set;
        }

        public string PAX_EmvAid
        {
            get;
            set;
        }

        public string PAX_EmvTVR
        {
            get;
            set;
        }

        public string PAX_EmvTSI
        {
            get;
            set;
        }

        public string PAX_EmvAC
        {
            get;
            set;
        }

        public string PAX_TotalDbCount
        {
            get;
            set;
        }

        public string PAX_TotalCrCount
        {
            get;
            set;
        }

        public string PAX_TotalDbAmount
        {
            get;
            set;
        }

        public string PAX_TotalCrAmount
        {
            get;
            set;
        }

        public string PAX_RRN
        {
            get;
            set;
        }

        public string PAX_TID
        {
            get;
            set;
        }

        public string PAX_Batch
        {
            get;
            set;
        }

        public string PAX_MID
        {
            get;
            set;
        }

        /* currency conversion */
        public string PAX_CHCurr
        {
            get;
            set;
        }

        public string PAX_CHCurrExp
        {
            get;
            set;
        }

        public string PAX_CHAmount
        {
            get;
            set;
        }

        public string PAX_CHExchange
        {
            get;
            set;
        }

        public string PAX_CHMarkup
        {
            get;
            set;
        }

        public string PAX_FunctionCode
        {
            get;
            set;
        }

        public string PAX_GenericField1
        {
            get;
            set;
        }

        public string PAX_GenericField2
        {
            get;
            set;
        }

        public string PAX_GenericField3
        {
            get;
            set;
        }

        public string PAX_GenericField4
        {
            get;
            set;
        }

        public string PAX_GenericField5
        {
            get;
            set;
        }

        public string PAX_Version
        {
            get;
            set;
        }

        /// <summary>
        /// As input: exactly four characters, sent as two packed bytes. As output: the raw hex of
        /// the 6F39 field.
        /// </summary>
        public string PAX_Expiry
        {
            get;
            set;
        }

        public string PAX_POS_Version
        {
            get;
            set;
        }

        public string PAX_OS_Version
        {
            get;
            set;
        }

        public string PAX_EMV_Version
        {
            get;
            set;
        }

        /// <summary>
        /// Must parse as an integer from 0 to 9 when validated; it is sent as ASCII text.
        /// </summary>
        public string PAX_TerminalIndex
        {
            get;
            set;
        }

        public string PAX_ActivityType
        {
            get;
            set;
        }

        public string PAX_SchemeType
        {
            get;
            set;
        }

        public string PAX_UniqueNum
        {
            get;
            set;
        }

        public string PAX_OrgUniqueNum
        {
            get;
            set;
        }

        public string PAX_AddData
        {
            get;
            set;
        }

        public string PAX_MerchantId
        {
            get;
            set;
        }

        public string PAX_ReqEntryMode
        {
            get;
            set;
        }

        public string PAX_RefrenceNumber
        {
            get;
            set;
        }

        public string PAX_OrderId
        {
            get;
            set;
        }

        /// <summary>
        /// Filled from 6F70 and shown as isMultiMerchantEnabled; GetVariable reads it with index
        /// 70, but SetVariable has no index for it.
        /// </summary>
        public string PAX_IsMultiMerchantEnabled
        {
            get;
            set;
        }

        #endregion
        #region new tags
        /// <summary>
        /// Used only by PAX_SetConfiguration, which fills it from the first detected port when
        /// empty and saves it; openPort reads the saved name, not this property.
        /// </summary>
        public string PAX_ComPort
        {
            get;
            set;
        }

        /// <summary>
        /// Saved as seconds and raised to at least 10 by PAX_SetConfiguration.
        /// </summary>
        public string PAX_ACKTimeout
        {
            get;
            set;
        }

        /// <summary>
        /// Saved as seconds and raised to at least 120 by PAX_SetConfiguration; it bounds the
        /// response wait of every request.
        /// </summary>
        public string PAX_TxnTimeout
        {
            get;
            set;
        }

        public string PAX_SettleTimeout
        {
            get;
            set;
        }

        public string PAX_DataLogPath
        {
            get;
            set;
        }

        /// <summary>
        /// Parsed with Convert.ToBoolean, so only "true" or "false" in any case is accepted; null
        /// counts as false.
        /// </summary>
        public string PAX_LogCaptureFlag
        {
            get;
            set;
        }

        /// <summary>
        /// Saved as the output format: "XML" and "JSON" select those renderers, anything else gives
        /// the DATA layout, and empty is saved as "DATA".
        /// </summary>
        public string PAX_ResOutputFormat
        {
            get;
            set;
        }

        /// <summary>
        /// When saved true, resposeDataUnPack no longer raises dataReceived.
        /// </summary>
        public bool PAX_TurnOffMirrorMode
        {
            get;
            set;
        }

        /// <summary>
        /// Parsed with Convert.ToBoolean when saved. When true, output pieces are separated by
        /// newlines and XML or JSON is re-indented.
        /// </summary>
        public string PAX_FormatOutputResult
        {
            get;
            set;
        }
        #endregion new tags

        #region extendedTags

        /// <summary>
        /// When saved true, coreFunction refuses every request before opening the serial port.
        /// </summary>
        public bool PAX_EnableBluetooth
        {
            get;
            set;
        }

        public string PAX_BluetoothDeviceInUse
        {
            get;
            set;
        }

        public string PAX_TransactionType
        {
            get;
            set;
        }

        public string PAX_MerchantName
        {
            get;
            set;
        }

        public string PAX_MerchantAddressL1
        {
            get;
            set;
        }

        public string PAX_MerchantAddressL2
        {
            get;
            set;
        }

        public string PAX_MerchantAddressL3
        {
            get;
            set;
        }

        public string PAX_CardHolderVerf
        {
            get;
            set;
        }

        public string PAX_Currency
        {
            get;
            set;
        }

        public string PAX_IsReversed
        {
            get;
            set;
        }

        public string PAX_ResponseCode
        {
            get;
            set;
        }

        public string PAX_IsEpp
        {
            get;
            set;
        }

        /// <summary>
        /// Raw hex of the 6F60 field; buildResponse adds the DCC block only when it equals "01".
        /// </summary>
        public string PAX_IsDCC
        {
            get;
            set;
        }

        public string PAX_ACInfo
        {
            get;
            set;
        }

        /// <summary>
        /// Decoded as text from 6F62; it appears in every response layout next to ErrorDescription
        /// from 6F63.
        /// </summary>
        public string PAX_ErrorCode
        {
            get;
            set;
        }

        public string PAX_ErrorDescription
        {
            get;
            set;
        }

        /// <summary>
        /// Raw hex of 6F64; for reports the matching list holds every row's count.
        /// </summary>
        public string PAX_TotalCount
        {
            get;
            set;
        }

        public string PAX_TotalAmount
        {
            get;
            set;
        }
        /// <summary>
        /// Sent as id 71 only when non-empty. clearFields never empties it, so a value stays for
        /// later requests that list controlCardType.
        /// </summary>
        public string PAX_controlCardType
        {
            get;
            set;
        }
        /// <summary>
        /// Filled from the 6F72 field and shown as LocalCurrencyDecimal; neither SetVariable nor
        /// GetVariable has an index for it, and clearFields does not empty it.
        /// </summary>
        public string PAX_localCurrencyDecimal
        {
            get;
            set;
        }

        #endregion extendedTags
        #endregion publicTags

        #region JnI
        /// <summary>
        /// Names the request fields a method can list. coreFunction writes them into the frame in
        /// the order of the caller's list, isAllRequiredFieldsOk validates them, and clearFields
        /// compares them with buildFullList.
        /// </summary>
        enum RequiredFields
        {
            invoice,
            amount,
            extraAmount,
            terminalIndex,
            rrn,
            terminalInvoice,
            additionalData,
            functionCode,
            genericField1,
            genericField2,
            genericField3,
            genericField4,
            genericField5,
            uniqueNumber,
            cardNumber,
            expiryDate,
            authCode,
            activityType,
            originalUniqueNumber,
            schemeType,
            cardEntry,
            version,
            merchantId,
            reqEntryMode,
            refrenceNumber,
            orderId,
            controlCardType
        }

        /// <summary>
        /// One entry in a request's field list. shoudBeChecked only turns validation on; an entry
        /// with it false is still encoded by coreFunction, unless that field's case skips empty
        /// values.
        /// </summary>
        private struct RequiredFielsStruct
        {
            public RequiredFields requiredField;
            public bool shoudBeChecked;
        }

        /// <summary>
        /// Output renderings chosen by PAX_GetTransactionResult from the saved responseFormatType.
        /// </summary>
        internal enum SupportedResponse
        {
            DATA,
            XML,
            JSON
        }

        /// <summary>
        /// Writes a banner line of about 100 characters with the name centred between runs of
        /// stars, marking in the trace where each public call starts.
        /// </summary>
        private void formatLogHeader(string functionName)
        {
            int functionLength = functionName.Length;
            // An odd-length name gets a trailing space so both star runs can be equal: "PAX_Void"
            // (8) needs none, and "SetVariable" (11) becomes 12.
            if (functionLength % 2 != 0)
            {
                functionLength++;
                functionName += " ";
            }
            // For "PAX_Sale", length 8: (100 - 8 - 2) / 2 = 45 stars a side, giving 45 + 1 + 8 + 1
            // + 45 = 100 characters.
            int stars = (100 - functionLength - 2) / 2;
            string sStars = string.Empty;
            for (int i = 0; i < stars; i++)
                sStars += "*";
            sStars = sStars + " " + functionName + " " + sStars;
            writeOnLog(sStars);
        }

        /// <summary>
        /// A wrapper function to log any string sent from the calling functions.
        /// </summary>
        /// <param name="message">The message/String to print on the trace file.</param>
        /// <param name="isError">Is it error message.</param>
        /// <returns></returns>
        private bool writeOnLog(string message, bool isError = false)
        {
            // The whole open, append and close happens under the shared static lock. Errors are
            // swallowed and reported only as false, so logging can never break a transaction.
            lock (locker)
            {
                FileStream fsOutput = null;
                StreamWriter srOutput = null;

                // With tracing disabled, the call returns before touching any file and still
                // reports success.
                if (!RegistryHandler.dllSettings.enableTraceLog) return true;

                try
                {
                    // Create the Directory
                    if (!Directory.Exists(RegistryHandler.dllSettings.tracePath))
                        Directory.CreateDirectory(RegistryHandler.dllSettings.tracePath);

                    // One file per calendar day, PAX_yyyyMMdd.log under tracePath. OpenOrCreate
                    // plus the seek to the end below makes every call append rather than
                    // overwrite.
                    fsOutput = new FileStream(RegistryHandler.dllSettings.tracePath + "\\PAX_" + DateTime.Now.ToString("yyyyMMdd") + ".log", FileMode.OpenOrCreate);

                    fsOutput.Seek(0, SeekOrigin.End);
                    srOutput = new StreamWriter(fsOutput);
                    srOutput.AutoFlush = true;

                    string toLog = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss : ");
                    // Each line carries the instance hash code, so the output of several ePOS
                    // instances sharing the file can be told apart.
                    toLog = toLog + "{iid " + GetHashCode().ToString() + "} : ";

                    if (isError)
                        toLog += "{Error} ";

                    toLog += message;
                    srOutput.WriteLine(toLog);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
                finally
                {
                    // The writer is closed first, then the stream it wraps; both may be null when
                    // opening failed.
                    if (srOutput != null) srOutput.Close();
                    if (fsOutput != null) fsOutput.Close();
                }
            }

        }

        /// <summary>
        /// A wrapper function to log any array of byte send from the calling functions .
        /// </summary>
        /// <param name="headerMessage">The message/String to print on the trace file.</param>
        /// <param name="data">the array of bytes to print</param>
        /// <param name="length">the length to print</param>
        private void writeOnLog(string headerMessage, byte[] data, int length)
        {
            // Logs a header followed by the first length bytes of data as uppercase hex, so {0x02,
            // 0x00} becomes "0200"; conversion errors are logged instead of thrown.
            try
            {
                string hexString = string.Empty;
                byteArrayToString(data, 0, ref hexString, length);
                writeOnLog(headerMessage + " " + hexString);
            }
            catch (Exception ex)
            {
                writeOnLog(ex.Message);
            }
        }

        /// <summary>
        /// A wrapper function to log any array of byte send from the calling functions .
        /// </summary>
        /// <param name="tagName">The message/String to print on the trace file.</param>
        /// <param name="originalValue">The original value of the tag as recieved from data</param>
        /// <param name="encodedValue">the encoded value of the tag in tion</param>
        private void writeOnLog(string tagName, string originalValue, string encodedValue)
        {
            // Logs a received tag with its raw hex and its decoded value, so the decoding rules
            // can be checked from the trace.
            writeOnLog("Tag " + tagName + " received, Original values is [" + originalValue + "] , The encoded value is [" + encodedValue + "]");
        }

        /// <summary>
        /// Formats the pax tag's found in the reply from the device/simulator
        /// </summary>
        private void stringToByte(byte[] outHexArray, int startLocation, string dataIn, int requiredLength)
        {
            // Reads dataIn as hex digit pairs, so "0150" gives {0x01, 0x50}, then copies
            // requiredLength of those bytes into outHexArray at startLocation. An odd-length
            // string makes the last Substring throw, and a non-hex character throws
            // FormatException. Asking for more bytes than were parsed makes Array.Copy throw,
            // which is why card numbers are padded to even length before reaching it.
            byte[] data = Enumerable.Range(0, dataIn.Length)
                .Where(x => x % 2 == 0)
                .Select(x => Convert.ToByte(dataIn.Substring(x, 2), 16))
                .ToArray();

            Array.Copy(data, 0, outHexArray, startLocation, requiredLength);
        }

        /// <summary>
        /// Formats the pax tag's found in the reply from the device/simulator
        /// </summary>
        private void byteArrayToString(byte[] hexArrayIn, int startLocation, ref string outputData, int requiredLength)
        {
            // Renders requiredLength bytes from startLocation as uppercase hex without separators,
            // so {0x12, 0xAB} gives "12AB". Skip and Take return fewer bytes instead of throwing
            // when the range runs past the end of the array.
            outputData = BitConverter.ToString(hexArrayIn.Skip(startLocation).Take(requiredLength).ToArray()).Replace("-", "");
        }

        /// <summary>
        /// Formats the pax tag's found in the reply from the device/simulator
        /// </summary>
        private string encodeBytes(string InputString)
        {
            // Turns a hex string of ASCII codes into text, so "414243" gives "ABC". Bytes above
            // 0x7F come out as '?' through the ASCII decoder, and an odd-length input throws in
            // stringToByte.
            byte[] TmpBytes = new byte[InputString.Length / 2];
            stringToByte(TmpBytes, 0, InputString, InputString.Length / 2);
            return Encoding.ASCII.GetString(TmpBytes);
        }

        /// <summary>
        /// Verifies that all required fields are correct.
        /// </summary>
        /// <param name="fieldToCheck">a list of the "required flags" that should be verified</param>
        private bool isAllRequiredFieldsOk(List<RequiredFielsStruct> fieldToCheck)
        {
            // Validates the entries in list order and stops at the first failure, which has
            // already set PAX_ResponseMsg through ePOSErrorMessage. Entries with shoudBeChecked
            // false pass untouched. merchantId, reqEntryMode, controlCardType, version and the
            // generic fields have no check at all.
            foreach (RequiredFielsStruct req in fieldToCheck)
            {
                switch (req.requiredField)
                {
                    case RequiredFields.invoice:
                        if (req.shoudBeChecked)
                        {
                            writeOnLog(RequiredFields.invoice.ToString() + " is required, field data is [ " + PAX_ePosInvoice + " ]");
                            // A null property makes checkTextField throw from Trim; the exception
                            // reaches coreFunction's catch, which reports it and returns false.
                            if (!checkTextField(PAX_ePosInvoice, "ePosInvoice Number Missing")) return false;
                        }
                        break;

                    case RequiredFields.amount:
                        if (req.shoudBeChecked)
                        {
                            writeOnLog(RequiredFields.amount.ToString() + " is required, field data is [ " + PAX_TxnAmount + " ]");
                            if (!checkTextField(PAX_TxnAmount, "Transaction Amount Missing")) return false;
                            // The amount must first be non-blank, then numeric and non-zero after
                            // dots are removed: "12.50" checks as 1250 and passes, while "0.00"
                            // checks as 0 and fails.
                            if (!checkAmountField(PAX_TxnAmount, "Invalid Transaction Amount")) return false;
                        }
                        break;

                    case RequiredFields.extraAmount:
                        if (req.shoudBeChecked)
                        {
                            writeOnLog(RequiredFields.extraAmount.ToString() + " is required, field data is [ " + PAX_ExtraAmount + " ]");
                            if (!checkTextField(PAX_ExtraAmount, "TIP Amount Missing")) return false;
                            if (!checkAmountField(PAX_ExtraAmount, "Invalid TIP Amount")) return false;
                        }
                        break;

                    case RequiredFields.terminalIndex:
                        if (req.shoudBeChecked)
                        {
                            writeOnLog(RequiredFields.terminalIndex.ToString() + " is required, field data is [ " + PAX_TerminalIndex + " ]");
                            if (!checkTextField(PAX_TerminalIndex, "Terminal Index Missing")) return false;
                            // The 0 to 9 range comes from the arguments here; a non-numeric index
                            // throws inside checkTerminalIndex and ends in coreFunction's catch.
                            if (!checkTerminalIndex(PAX_TerminalIndex, "Invalid Terminal Index", 0, 9)) return false;
                        }
                        break;

                    case RequiredFields.rrn:
                        if (req.shoudBeChecked)
                        {
                            writeOnLog(RequiredFields.rrn.ToString() + " is required, field data is [ " + PAX_RRN + " ]");
                            if (!checkTextField(PAX_RRN, "Retrival Referance Number(RRN) Missing")) return false;
                        }
                        break;

                    case RequiredFields.terminalInvoice:
                        if (req.shoudBeChecked)
                        {
                            writeOnLog(RequiredFields.terminalInvoice.ToString() + " is required, field data is [ " + PAX_PosInvoice + " ]");
                            if (!checkTextField(PAX_PosInvoice, "Terminal Invoice Number Missing")) return false;
                        }
                        break;

                    case RequiredFields.additionalData:
                        if (req.shoudBeChecked)
                        {
                            writeOnLog(RequiredFields.additionalData.ToString() + " is required, field data is [ " + PAX_AddData + " ]");
                            if (!checkTextField(PAX_AddData, "Addtional Data is missing")) return false;
                        }
                        break;

                    case RequiredFields.functionCode:
                        if (req.shoudBeChecked)
                        {
                            writeOnLog(RequiredFields.functionCode.ToString() + " is required, field data is [ " + PAX_FunctionCode + " ]");
                            if (!checkTextField(PAX_FunctionCode, "Function Code Missing")) return false;
                        }
                        break;

                    // Generic fields are optional text and are never validated, even when listed
                    // as checked.
                    case RequiredFields.genericField1:
                        break;
                    case RequiredFields.genericField2:
                        break;
                    case RequiredFields.genericField3:
                        break;
                    case RequiredFields.genericField4:
                        break;
                    case RequiredFields.genericField5:
                        break;

                    case RequiredFields.uniqueNumber:
                        if (req.shoudBeChecked)
                        {
                            writeOnLog(RequiredFields.uniqueNumber.ToString() + " is required, field data is [ " + PAX_UniqueNum + " ]");
                            if (!checkTextField(PAX_UniqueNum, "TXN Unique Number Missing")) return false;
                        }
                        break;

                    // cardNumber, expiryDate, authCode, activityType, originalUniqueNumber, schemeType, cardEntry
                    case RequiredFields.cardNumber:
                        if (req.shoudBeChecked)
                        {
                            // The card number itself is kept out of the trace; only the word
                            // masked is logged.
                            writeOnLog(RequiredFields.cardNumber.ToString() + " is required, field data is [ masked ]");
                            if (!checkTextField(PAX_CardNumber, "Card Number Missing")) return false;

                            // Only a floor of 12 characters is enforced here; non-hex characters
                            // fail later in the encoder.
                            if (PAX_CardNumber.Length < 12)
                            {
                                ePOSErrorMessage("Invalid Card number");
                                return false;
                            }
                        }
                        break;

                    case RequiredFields.expiryDate:
                        if (req.shoudBeChecked)
                        {
                            writeOnLog(RequiredFields.expiryDate.ToString() + " is required, field data is [ " + PAX_Expiry + " ]");
                            if (!checkTextField(PAX_Expiry, "Expiry Date Missing")) return false;

                            // Exactly four characters are required because coreFunction packs them
                            // into two bytes.
                            if (PAX_Expiry.Length != 4)
                            {
                                ePOSErrorMessage("Invalid Expiry Date");
                                return false;
                            }
                        }
                        break;

                    case RequiredFields.authCode:
                        if (req.shoudBeChecked)
                        {
                            writeOnLog(RequiredFields.authCode.ToString() + " is required, field data is [ " + PAX_AuthCode + " ]");
                            if (!checkTextField(PAX_AuthCode, "Auth Code Missing")) return false;
                        }
                        break;

                    case RequiredFields.activityType:
                        if (req.shoudBeChecked)
                        {
                            writeOnLog(RequiredFields.activityType.ToString() + " is required, field data is [ " + PAX_ActivityType + " ]");
                            if (!checkTextField(PAX_ActivityType, "Activity requiredField Missing")) return false;
                        }
                        break;

                    case RequiredFields.originalUniqueNumber:
                        if (req.shoudBeChecked)
                        {
                            writeOnLog(RequiredFields.originalUniqueNumber.ToString() + " is required, field data is [ " + PAX_OrgUniqueNum + " ]");
                            if (!checkTextField(PAX_OrgUniqueNum, "Original uniquie number is Missing")) return false;
                        }
                        break;

                    case RequiredFields.schemeType:
                        if (req.shoudBeChecked)
                        {
                            writeOnLog(RequiredFields.schemeType.ToString() + " is required, field data is [ " + PAX_SchemeType + " ]");
                            if (!checkTextField(PAX_SchemeType, "Scheme requiredField Missing")) return false;
                        }
                        break;
                    case RequiredFields.cardEntry:
                        if (req.shoudBeChecked)
                        {
                            writeOnLog(RequiredFields.cardEntry.ToString() + " is required, field data is [ " + PAX_EntryMode + " ]");
                            if (!checkTextField(PAX_EntryMode, "Card Entry Mode Missing")) return false;
                        }
                        break;

                    case RequiredFields.refrenceNumber:
                        if (req.shoudBeChecked)
                        {
                            writeOnLog(RequiredFields.refrenceNumber.ToString() + " is required, field data is [ " + PAX_RefrenceNumber + " ]");
                            // Reference number and order id are compared after replacing null with
                            // empty, so an unset value reports as missing instead of throwing.
                            if (!checkTextField(PAX_RefrenceNumber ?? string.Empty, "Reference Number Missing")) return false;
                        }
                        break;

                    case RequiredFields.orderId:
                        if (req.shoudBeChecked)
                        {
                            writeOnLog(RequiredFields.orderId.ToString() + " is required, field data is [ " + PAX_OrderId + " ]");
                            if (!checkTextField(PAX_OrderId ?? string.Empty, "Order Id Missing")) return false;
                        }
                        break;

                    case RequiredFields.version:
                        break;

                    default:
                        break;
                }
            }
            // Reached only when every listed entry passed or was skipped.
            return true;
        }

        /// <summary>
        /// Builds the transaction header message to be sent to the device.
        /// </summary>
        /// <param name="index">reference Index number to be incremented to help position the packet correctly</param>
        /// <param name="transArray">Array of bytes to be built along this function feilds.</param>
        /// <param name="commandToUse">The PAX command used in this transaction.</param>
        private void buildTransactionRequestHeader(ref int index, byte[] transArray, string commandToUse)
        {
            // Writes the command header as an ordinary field with id VAR_Command and length 1. For
            // ePOS_SALE the four bytes are 6F 00 01 01, and index ends four past its start.
            transArray[index] = 0x6F; // header
            index++;
            transArray[index] = VAR_Command; // header
            index++;

            int iRequestedLen = 1;
            // Length 1 is formatted as two hex digits, "01", then stored as one byte.
            string iReqLen = string.Format("{0:x2}", iRequestedLen);
            stringToByte(transArray, index, iReqLen, 1);
            index++;

            // The command string is read as hex, so codes such as "10" or "40" become 0x10 or
            // 0x40.
            stringToByte(transArray, index, commandToUse, iRequestedLen); // credit/debit
            index++;
        }

        /// <summary>
        /// Builds a single transaction request feild, to be sent to the device.
        /// </summary>
        /// <param name="index">reference Index number to be incremented to help position the packet correctly.</param>
        /// <param name="transArray">Array of bytes to be built along this function feilds.</param>
        /// <param name="commandToUse">The PAX command used in this field.</param>
        /// <param name="dataToSend">The Actual string to be sent.</param>
        /// <param name="convert">Convert the value received to readable bytes.</param>
        /// <param name="readHalfOfIt">Reads half of the received string. Used for some feilds that should be cleaned, after applying the convert.</param>
        /// <param name="lengthAs1">A helper flag, to force the length parameter be 1 always.</param>
        private void buildTransactionRequestFields(ref int index, byte[] transArray, int commandToUse, string dataToSend, bool convert = true, bool readHalfOfIt = false, bool lengthAs1 = false)
        {
            // Appends one field at index as 0x6F, the id, a length byte and the value, then
            // advances index past it. With convert true the value goes out as ASCII, so invoice
            // "INV7" becomes 6F 01 04 49 4E 56 37. With convert false and readHalfOfIt true the
            // text is packed as hex digit pairs, so "000000001250" becomes the six-byte value 00
            // 00 00 00 12 50.
            transArray[index] = 0x6F; // header   
            index++;

            transArray[index] = (byte)commandToUse; // header
            index++;

            // The value length must fit in the single length byte, so a value can be at most 255
            // bytes.
            int iActualLen = 0;

            // lengthAs1 is used for one-byte codes such as activity type, scheme type and entry
            // mode.
            if (lengthAs1) iActualLen = 1;
            else iActualLen = dataToSend.Length;

            // Halving turns a digit count into a byte count: 12 digits become 6 bytes.
            if (readHalfOfIt) iActualLen = iActualLen / 2;

            string iReqLen = string.Format("{0:x2}", iActualLen);

            // The length byte, 0x06 for a packed amount, goes right after the id.
            stringToByte(transArray, index, iReqLen, 1);
            index++;

            // ASCII encoding writes one byte per character and replaces any non-ASCII character
            // with '?'.
            if (convert) Encoding.ASCII.GetBytes(dataToSend, 0, iActualLen, transArray, index);
            else
            {

                // A one-byte code of "1" is reformatted to "01" so it parses as a digit pair; any
                // other value is taken as hex digits as it stands, so "05" gives 0x05.
                if (dataToSend == "1") iReqLen = string.Format("{0:x2}", Convert.ToInt32(dataToSend));
                else iReqLen = dataToSend;

                stringToByte(transArray, index, iReqLen, iActualLen);
            }
            // Advancing by the value length leaves index on the slot for the next field's 0x6F.
            index += iActualLen;
        }

        /// <summary>
        /// Builds the Transaction message, to be sent to the device, it builds the header, data, lrc, and cancel messages.
        /// </summary>
        /// <param name="data">the byte array, that should contain all data fields of the transaction.</param>
        /// <param name="length">the maximum length, and also reference number to be incremented to help position the packet correctly inside this function</param>
        /// <returns>Returns a full massage ready to be sent to the Device.</returns>
        private byte[] buildEntireMessageForSending(byte[] data, ref int length)
        {
            // Appends the time-and-sign field, then wraps the payload as STX, a two-byte
            // big-endian payload length, the payload, ETX and the LRC in a new 1024-byte buffer.
            // On return, length holds the full frame size, payload plus five, which coreFunction
            // uses to trim the buffer. Any failure is logged through ePOSErrorMessage and null is
            // returned, which then makes coreFunction's copy throw into its catch.
            byte[] sendBytes = new byte[1024];
            string unixTime = string.Empty;
            string MacData = string.Empty;
            byte[] MacArray = new byte[8];

            writeOnLog("buildEntireMessageForSending");
            try
            {
                // calculate lpa time
                unixTime = DateTime.Now.ToString("ddHHmmss");

                // calculateSign encrypts the eight ASCII characters of the day-and-time stamp and
                // returns 16 hex characters.
                MacData = calculateSign(unixTime);

                // Eight stamp digits plus the first eight hex characters of the cipher give 16 hex
                // characters. If calculateSign failed, it returned an empty string and this
                // Substring throws.
                unixTime = unixTime + MacData.Substring(0, 8);

                // The 16 hex characters become eight bytes: the stamp digits packed into four
                // bytes, then the first four cipher bytes.
                stringToByte(MacArray, 0, unixTime, 8);

                // A field header with id 40 and length 8, placed right after the last request
                // field; resposeDataUnPack reads the same layout back from the terminal.
                data[length] = 0x6F; //Header
                data[length + 1] = VAR_Cancel; //Header Cancel
                data[length + 2] = 8; // length
                length = length + 3;

                Array.Copy(MacArray, 0, data, length, 8);

                // length is now the payload size. For 300 bytes the length bytes are 300 / 256 = 1
                // and 300 % 256 = 44.
                length = length + 8; // lenght is now shifted
                sendBytes[0] = STX;
                sendBytes[1] = (byte)(length / 256);
                sendBytes[2] = (byte)(length % 256);
                // With the three header bytes added, length now points at the ETX slot in
                // sendBytes.
                length = length + 3;

                // Copies the payload to offset 3. The count also takes three bytes past the
                // payload; ETX and the LRC overwrite two of them and the third falls beyond the
                // final length.
                Array.Copy(data, 0, sendBytes, 3, length);

                sendBytes[length] = ETX;
                // The LRC is the XOR of the first length bytes of data: the payload plus three
                // bytes after it that are still zero in the freshly allocated array. It therefore
                // equals the XOR of the payload, which is what SerialPort_Received checks on
                // incoming frames.
                sendBytes[length + 1] = calculateLRC(data, length);

                // Adding ETX and the LRC gives the total frame size, payload plus five.
                length = length + 2; // 3 bytes separator+ 2 bytes end.

                return sendBytes;

            }
            catch (Exception ex)
            {
                ePOSErrorMessage(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// This is the single function to be called from all the dll functions, describing the operation flow.
        /// It verifies the port, opens it, builds the fields, wait response, and unpacks the terminal response
        /// </summary>
        /// <param name="requestedFunctionName">Name of the DLL function requested to do, used in debugging only.</param>
        /// <param name="tranRequiredCode">the PAX Command to be used in this transaction/function</param>
        /// <param name="fieldsToCheck">a list of the "required flags" that should be verified, and built in the transaction</param>
        private bool coreFunction(string requestedFunctionName, string tranRequiredCode, List<RequiredFielsStruct> fieldsToCheck)
        {

            // Only a non-cancel request started while idle records its name. A cancel therefore
            // leaves the running sale's name in place for the check below, and an overlapping
            // request rejected next does not overwrite it.
            if (tranRequiredCode != ePOS_CANCEL && !paxControlFlags.transInProcess)
                paxControlFlags.lastUsedTransaction = requestedFunctionName;

            // remove the "PAX_" from the request
            requestedFunctionName = requestedFunctionName.Replace("PAX_", "");

            // One request at a time: anything but cancel is refused while the busy flag is set.
            if (paxControlFlags.transInProcess && tranRequiredCode != ePOS_CANCEL)
            {
                writeOnLog("Trying to perform a " + requestedFunctionName + " transaction while another in process, exit function.", true);
                return false;
            }

            // cancel transaction is allowed, only if there is a transaction pending to be processed, 
            // and the previous transaction was not cancel.
            if (tranRequiredCode != ePOS_CANCEL)
            {
                // for cancel command no need to change the flag, only if it is another transaction.
                paxControlFlags.transInProcess = true;
                // A new request claims the busy flag before validation, and every failure path
                // below clears it again.
                paxControlFlags.isItCancelTrans = false;
            }

            else
            {
                // check for the previous identification whether the cancel transaction sent previously
                if (paxControlFlags.transInProcess && paxControlFlags.isItCancelTrans)
                {
                    // A second cancel for the same sale is ignored but still reports true.
                    writeOnLog("Previous cancel command alreay sent", true);
                    return true;
                }
                else
                {
                    if (paxControlFlags.transInProcess)
                    {
                        // The stored name still has its "PAX_" prefix, since only the local copy
                        // was stripped. If any request other than PAX_Sale is running, cancel only
                        // logs and returns true.
                        if (paxControlFlags.lastUsedTransaction != "PAX_Sale")
                        {
                            writeOnLog("For now cancel command only allowed for sale trasaction.", true);
                            return true;
                        }
                        // Clearing the busy flag lets this cancel pass the steps below. The flag
                        // is set again just before sending, and isItCancelTrans blocks a repeat.
                        paxControlFlags.transInProcess = false;
                        paxControlFlags.isItCancelTrans = true;
                    }
                    else
                    {
                        // Logged as a notice (isError false), so ActionCode becomes "1" if still
                        // empty; the call still returns true.
                        ePOSErrorMessage("No transaction to cancel, exit", false, requestedFunctionName);
                        return true;
                    }
                }
            }

            if (tranRequiredCode != ePOS_CANCEL)
            {
                // Stale bytes are dropped before a new exchange. A cancel skips this so the
                // running sale's data stays in the buffers.
                serialPort.ClearInputBuffer();
                serialPort.ClearOutputBuffer();
            }
            // The final-frame flag must be cleared before sending; otherwise the response wait
            // would be satisfied by the previous exchange.
            paxControlFlags.isFinalMessage = false;
            // Resets the outputs and every field this request does not list, so inputs must be set
            // anew before each call.
            clearFields(fieldsToCheck);

            byte[] pSendBytes = new byte[1024];
            byte[] transArray = new byte[1024];

            writeOnLog("Core Function : " + requestedFunctionName);
            try
            {
                /*--------------- <1> check the existence of some required field --------------*/

                if (!isAllRequiredFieldsOk(fieldsToCheck))
                {
                    // PAX_ResponseMsg already holds the reason from the failed check.
                    writeOnLog("Some required fields are missing, function will exit", true);
                    paxControlFlags.transInProcess = false;
                    return false;
                }
                writeOnLog("All required fields are ok, proceed with the request");

                /*--------------- <2> make sure com port is open --------------*/

                if (!RegistryHandler.dllSettings.enablebluetooth)
                {
                    // openPort returns at once when the port is already connected. On failure it
                    // has set the response message, except when an exception occurred.
                    if (!openPort(requestedFunctionName))
                    {
                        paxControlFlags.transInProcess = false;
                        return false;
                    }
                }
                else
                {
                    // With Bluetooth enabled in the settings, every request stops here with false
                    // and no response message.
                    paxControlFlags.transInProcess = false;
                    return false;
                }

                /*--------------- <3> build the request fields --------------*/

                int iStartLocation = 0;

                // The command header comes first, and the fields follow in the order of
                // fieldsToCheck, so the caller's list order is the wire order.
                buildTransactionRequestHeader(ref iStartLocation, transArray, tranRequiredCode);

                string fieldValue = string.Empty;
                foreach (RequiredFielsStruct req in fieldsToCheck)
                {

                    switch (req.requiredField)
                    {
                        case RequiredFields.invoice:
                            buildTransactionRequestFields(ref iStartLocation, transArray, VAR_ePosInvoice, PAX_ePosInvoice);
                            break;

                        case RequiredFields.amount:
                            // The amount is left-padded to 12 digits and packed two digits per
                            // byte, so "1250" becomes 00 00 00 00 12 50. It must contain only
                            // digits here, since every pair is parsed as hex.
                            fieldValue = PAX_TxnAmount.Trim().PadLeft(12, '0');
                            buildTransactionRequestFields(ref iStartLocation, transArray, VAR_TxnAmount, fieldValue, false, true);
                            break;

                        case RequiredFields.extraAmount:
                            // continue moves on to the next listed field, so an empty optional
                            // amount leaves no field in the frame.
                            if (string.IsNullOrEmpty(PAX_ExtraAmount)) continue;
                            fieldValue = PAX_ExtraAmount.Trim().PadLeft(12, '0');
                            buildTransactionRequestFields(ref iStartLocation, transArray, VAR_ExtraAmount, fieldValue, false, true);
                            break;

                        case RequiredFields.terminalIndex:
                            buildTransactionRequestFields(ref iStartLocation, transArray, VAR_TerminalIndex, PAX_TerminalIndex);
                            break;

                        case RequiredFields.rrn:
                            // An empty RRN is left out; otherwise the value is sent as ASCII text.
                            if (string.IsNullOrEmpty(PAX_RRN)) continue;
                            fieldValue = PAX_RRN.Trim().PadLeft(12, '0');
                            buildTransactionRequestFields(ref iStartLocation, transArray, VAR_RRN, PAX_RRN);
                            break;

                        case RequiredFields.terminalInvoice:
                            if (string.IsNullOrEmpty(PAX_PosInvoice)) continue;
                            // The terminal invoice is padded to 6 digits and packed into 3 bytes,
                            // so "42" gives 00 00 42.
                            fieldValue = PAX_PosInvoice.Trim().PadLeft(6, '0');
                            buildTransactionRequestFields(ref iStartLocation, transArray, VAR_PosInvoice, fieldValue, false, true);
                            break;

                        case RequiredFields.additionalData:
                            buildTransactionRequestFields(ref iStartLocation, transArray, VAR_AddData, PAX_AddData);
                            break;

                        case RequiredFields.functionCode:
                            buildTransactionRequestFields(ref iStartLocation, transArray, VAR_FunctionCode, PAX_FunctionCode);
                            break;

                        case RequiredFields.genericField1:
                            buildTransactionRequestFields(ref iStartLocation, transArray, VAR_GenericField1, PAX_GenericField1);
                            break;

                        case RequiredFields.genericField2:
                            buildTransactionRequestFields(ref iStartLocation, transArray, VAR_GenericField2, PAX_GenericField2);
                            break;

                        case RequiredFields.genericField3:
                            buildTransactionRequestFields(ref iStartLocation, transArray, VAR_GenericField3, PAX_GenericField3);
                            break;

                        case RequiredFields.genericField4:
                            buildTransactionRequestFields(ref iStartLocation, transArray, VAR_GenericField4, PAX_GenericField4);
                            break;

                        case RequiredFields.genericField5:
                            buildTransactionRequestFields(ref iStartLocation, transArray, VAR_GenericField5, PAX_GenericField5);
                            break;

                        case RequiredFields.uniqueNumber:
                            buildTransactionRequestFields(ref iStartLocation, transArray, VAR_UniqueNum, PAX_UniqueNum);
                            break;

                        case RequiredFields.cardNumber:
                            fieldValue = PAX_CardNumber.Trim();
                            // An odd digit count gets a leading zero so the digits pair up: 15
                            // digits become 16, sent as 8 bytes.
                            if (fieldValue.Length % 2 == 1) fieldValue = fieldValue.PadLeft(fieldValue.Length + 1, '0');

                            buildTransactionRequestFields(ref iStartLocation, transArray, VAR_CardNumber, fieldValue, false, true);
                            break;

                        case RequiredFields.expiryDate:
                            fieldValue = PAX_Expiry.Trim();
                            // Four expiry digits become two packed bytes.
                            buildTransactionRequestFields(ref iStartLocation, transArray, VAR_Expiry, fieldValue, false, true);
                            break;

                        case RequiredFields.authCode:
                            fieldValue = PAX_AuthCode.Trim().PadLeft(6, '0');
                            // The auth code goes out as the ASCII text of the property value.
                            buildTransactionRequestFields(ref iStartLocation, transArray, VAR_AuthCode, PAX_AuthCode);
                            break;

                        case RequiredFields.activityType:
                            // Activity type, scheme type and entry mode are one-byte codes: "1" is
                            // sent as 0x01, and other values are read as hex digit pairs.
                            buildTransactionRequestFields(ref iStartLocation, transArray, VAR_ActivityType, PAX_ActivityType, false, false, true);
                            break;

                        case RequiredFields.originalUniqueNumber:
                            buildTransactionRequestFields(ref iStartLocation, transArray, VAR_OrgUniqueNum, PAX_OrgUniqueNum);
                            break;

                        case RequiredFields.schemeType:
                            buildTransactionRequestFields(ref iStartLocation, transArray, VAR_SchemeType, PAX_SchemeType, false, false, true);
                            break;

                        case RequiredFields.cardEntry:
                            buildTransactionRequestFields(ref iStartLocation, transArray, VAR_EntryMode, PAX_EntryMode, false, false, true);
                            break;
                        case RequiredFields.merchantId:
                            // Merchant id, control card type, requested entry mode, reference
                            // number and order id are optional on the wire: empty values add no
                            // field.
                            if (string.IsNullOrEmpty(PAX_MerchantId)) continue;
                            buildTransactionRequestFields(ref iStartLocation, transArray, VAR_MerchantId, PAX_MerchantId);
                            break;

                        case RequiredFields.controlCardType:
                            if (string.IsNullOrEmpty(PAX_controlCardType)) continue;
                            buildTransactionRequestFields(ref iStartLocation, transArray, VAR_controlCardType, PAX_controlCardType);
                            break;
                        case RequiredFields.reqEntryMode:
                            if (string.IsNullOrEmpty(PAX_ReqEntryMode)) continue;
                            buildTransactionRequestFields(ref iStartLocation, transArray, VAR_ReqEntryMode, PAX_ReqEntryMode);
                            break;

                        case RequiredFields.refrenceNumber:
                            if (string.IsNullOrEmpty(PAX_RefrenceNumber)) continue;
                            buildTransactionRequestFields(ref iStartLocation, transArray, VAR_RefrenceNumber, PAX_RefrenceNumber);
                            break;

                        case RequiredFields.orderId:
                            if (string.IsNullOrEmpty(PAX_OrderId)) continue;
                            buildTransactionRequestFields(ref iStartLocation, transArray, VAR_OrderId, PAX_OrderId);
                            break;
                        default:
                            break;
                    }
                }

                // Adds the time-and-sign field and the framing; iStartLocation comes back as the
                // full frame length.
                pSendBytes = buildEntireMessageForSending(transArray, ref iStartLocation);

                byte[] sendingArray = new byte[iStartLocation];
                // Only the used part of the 1024-byte buffer is sent.
                Array.Copy(pSendBytes, sendingArray, iStartLocation);

                /*--------------- <4> Send Data --------------*/

                paxControlFlags.ackReceived = false;
                // The flags are reset before the write so that an ACK or frame from an earlier
                // exchange cannot satisfy the waits below.
                paxControlFlags.rspReceived = false;
                paxControlFlags.transInProcess = true;

                writeOnLog("Sending message to terminal", sendingArray, sendingArray.Length);
                // A line already reported as down ends the request before anything is written.
                if (!paxControlFlags.isDisconnected)
                {
                    // SerialPort_Sent stamps lastTrxTime for this write, which starts the windows
                    // in which replies are accepted.
                    serialPort.SendByteArray(sendingArray);
                    writeOnLog("Waiting ack message from temrinal ");
                }
                else
                {
                    ePOSErrorMessage("Connection with the terminal has been interupted, exit transaction");
                    paxControlFlags.transInProcess = false;
                    return false;
                }

                /*--------------- <5> Wait Acknowledgement --------------*/

                if (!waitTimeout(0, RegistryHandler.dllSettings.ackTimeout))
                {
                    // No ACK within ackTimeout seconds, or a disconnect during the wait, ends the
                    // request through the shared handler, which clears the busy flag.
                    return terminalDisconnectionErrorHandler("Terminal didn't respond to our request, acknowledgement messgae was not recieved from the terminal");
                }

                /*--------------- <6> Wait Response --------------*/

                if (!waitTimeout(1, RegistryHandler.dllSettings.txnTimeout))
                {
                    // This wait ends only when a frame has arrived and the final-frame flag is
                    // set, so a multi-frame report keeps waiting through its intermediate frames.
                    // It is bounded by txnTimeout seconds; the settlement timeout is not consulted
                    // here.
                    return terminalDisconnectionErrorHandler("Request Timeout");
                }


                // Holds the caller until the unpack of the last frame has finished, a disconnect
                // is seen or the busy flag has been dropped, pumping Windows messages while it
                // spins.
                while (!paxControlFlags.isProcessingRspOver && !paxControlFlags.isDisconnected && paxControlFlags.transInProcess)
                {
                    //Wait for response unpackage to complete
                    Application.DoEvents();
                }
            }
            catch (Exception ex)
            {
                // Any exception in building, sending or waiting ends here as a false result, with
                // the message in PAX_ResponseMsg.
                ePOSErrorMessage(ex.Message, true, requestedFunctionName);
                paxControlFlags.transInProcess = false;
                return false;
            }

            // A true result means the exchange finished, not that the terminal approved; the
            // outcome is in PAX_ActionCode and PAX_ResponseMsg.
            if (paxControlFlags.isFinalMessage) paxControlFlags.transInProcess = false;
            return true;
        }

        /// <summary>
        /// Common exit for failed waits. A disconnect also clears the buffers and closes the port,
        /// so the next request reopens it through openPort; otherwise the given message is
        /// reported. It always clears the busy flag and returns false for the caller to pass on.
        /// </summary>
        private bool terminalDisconnectionErrorHandler(string errorMsg)
        {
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
        /// wait for a 'message' for a specific 'time' to come
        /// </summary>
        /// <param name="what">0 for ACK, 1 for RSP, 2 for both</param>
        /// <param name="ms">Timout to wait before stoping the check process</param>
        private bool waitTimeout(int what, int ms)
        {
            // Polls until the awaited flag is set or the limit passes. The limit is compared with
            // elapsed seconds, so the timeouts from the settings are in seconds. what 0 waits for
            // the ACK, 1 for the final response frame and 2 for the end of unpacking.
            DateTime initialDateTime = DateTime.Now;

            // wait for WaitTimeOut milliseconds 
            while ((DateTime.Now - initialDateTime).TotalSeconds < ms)
            {
                // A disconnect ends the ACK and response waits at once with false.
                if (paxControlFlags.isDisconnected && what == 0)
                {
                    writeOnLog("Terminal disconnected while waiting ACK messages", true);
                    return false;
                }
                else if (paxControlFlags.isDisconnected && what == 2)
                {
                    // For the unpack wait, a disconnect only shortens the limit to 10 seconds,
                    // giving a running unpack time to finish.
                    ms = 10;
                }
                else if (paxControlFlags.isDisconnected && what == 1)
                {
                    writeOnLog("Terminal disconnected while waiting response messages", true);
                    return false;
                }
                // Lets pending Windows messages run on this thread between polls, which keeps a
                // form-based caller responsive while it waits.
                Application.DoEvents();

                if (what == 0)
                {
                    if (paxControlFlags.ackReceived) return true;
                }
                else if (what == 1)
                {
                    // A non-final frame sets rspReceived but leaves isFinalMessage false, so the
                    // wait goes on.
                    if (paxControlFlags.rspReceived && paxControlFlags.isFinalMessage) return true;
                }
                else if (what == 2)
                {
                    if (paxControlFlags.isProcessingRspOver) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Unpacks the message from the terminal, and uploads the Necessary tags, to be used by the rest of the system.
        /// </summary>
        /// <param name="Rx">the message received from the terminal</param>
        /// <param name="RxLen">the length of the message received</param>
        private bool resposeDataUnPack(byte[] Rx, int RxLen)
        {
            // Decodes one payload, already stripped of STX, length, ETX and LRC, as a run of
            // fields: 0x6F, id, length, value. Each id is keyed as "6F" plus its decimal value, so
            // bytes 6F 02 06 00 00 00 00 12 50 set PAX_TxnAmount to "1250". After the loop, the
            // sign block is checked, the final-frame flag settled and the mirror event raised; the
            // lock serializes unpacking per instance.
            lock (this)
            {
                int iCurrentReadLocation = 0;
                int iRequiredLen = 0;
                string hexString = string.Empty;
                string outData = string.Empty;
                string unpackField = string.Empty;
                string signField = string.Empty;
                bool isFieldFound = false;

                writeOnLog("Unpacking received message");

                try
                {
                    // Get each Payment app variable
                    iCurrentReadLocation = 0;
                    while (iCurrentReadLocation < RxLen)
                    {
                        iRequiredLen = 0;
                        hexString = string.Empty;
                        outData = string.Empty;

                        // Every field must start with 0x6F; anything else aborts the whole payload
                        // with "INVALID TERMINAL data" and false.
                        if (Rx[iCurrentReadLocation] == 0x6F)        // Found packet header 
                        {
                            // get Command byte.
                            byteArrayToString(Rx, iCurrentReadLocation, ref unpackField, 1);
                            iCurrentReadLocation++;
                            // Ids up to 9 get a leading zero, so id 9 keys as "6F09" and id 23 as
                            // "6F23"; ids above 99 give three digits and match no case.
                            if (Rx[iCurrentReadLocation] <= 9) // total len, get total length of payment application fields
                            {
                                unpackField = unpackField + "0" + Rx[iCurrentReadLocation].ToString();
                                iCurrentReadLocation++;
                            }
                            else
                            {
                                unpackField = unpackField + Rx[iCurrentReadLocation].ToString();
                                iCurrentReadLocation++;
                            }

                            byteArrayToString(Rx, iCurrentReadLocation, ref outData, 1);//Length
                            iCurrentReadLocation++;
                            // The length byte is re-read from its hex text, so 0x06 gives 6.
                            iRequiredLen = Convert.ToInt32(outData, 16);

                            // Get the value of the field
                            byteArrayToString(Rx, iCurrentReadLocation, ref hexString, iRequiredLen);
                            // The read position moves past the value even for keys that match no
                            // case below, so unknown fields are skipped.
                            iCurrentReadLocation = iCurrentReadLocation + iRequiredLen;

                            switch (unpackField)
                            {
                                //* ePosInvoice -------------------------------------- */
                                case "6F01": PAX_ePosInvoice = encodeBytes(hexString);
                                    writeOnLog("6F01", hexString, PAX_ePosInvoice);
                                    // Every occurrence is appended, so a report keeps one invoice
                                    // per record while the property shows the latest one.
                                    PAX_eposInvoiceDetail.Add(PAX_ePosInvoice);
                                    if (paxControlFlags.lastUsedTransaction != "PAX_DetailReportWithResponse")
                                        PAX_ePosInvoice = PAX_eposInvoiceDetail[PAX_eposInvoiceDetail.Count - 1];
                                    writeOnLog("6F01", hexString, PAX_ePosInvoice);
                                    break;

                                //* Amount -------------------------------------- */
                                case "6F02": PAX_TxnAmount = hexString.TrimStart(new char[] { '0' });
                                    // Amounts arrive as packed digits whose hex text is the number
                                    // itself. Trimming zeros turns "000000001250" into "1250" and
                                    // an all-zero amount into an empty string.
                                    PAX_TxnAmountDetail.Add(PAX_TxnAmount);
                                    if (paxControlFlags.lastUsedTransaction != "PAX_DetailReportWithResponse")
                                        PAX_TxnAmount = PAX_TxnAmountDetail[PAX_TxnAmountDetail.Count - 1];
                                    writeOnLog("6F02", hexString, PAX_TxnAmount);
                                    break;

                                //* Amount2 -------------------------------------- */
                                case "6F03": PAX_ExtraAmount = hexString.TrimStart(new char[] { '0' });
                                    writeOnLog("6F03", hexString, PAX_ExtraAmount); break;

                                //* CardholderName -------------------------------------- */
                                case "6F04": PAX_CardholderName = encodeBytes(hexString);
                                    writeOnLog("6F04", hexString, PAX_CardholderName); break;

                                //* CardNumber -------------------------------------- */
                                case "6F05": PAX_CardNumber = hexString.TrimStart(new char[] { 'F' });
                                    // The number arrives as hex, with F nibbles as padding and
                                    // mask. Leading Fs are dropped, one trailing F is removed and
                                    // the rest are shown as '*', so "1234FFFF567F" becomes
                                    // "1234****567". An all-F value becomes empty and is not added
                                    // to the list.
                                    if (PAX_CardNumber.Length > 0)
                                    {
                                        string LastChar = PAX_CardNumber.Substring(PAX_CardNumber.Length - 1);
                                        if (LastChar == "F")
                                            PAX_CardNumber = PAX_CardNumber.Substring(0, PAX_CardNumber.Length - 1);
                                        PAX_CardNumber = PAX_CardNumber.Replace("F", "*");
                                        PAX_CardNumberDetail.Add(PAX_CardNumber);
                                        if (paxControlFlags.lastUsedTransaction != "PAX_DetailReportWithResponse")
                                            PAX_CardNumber = PAX_CardNumberDetail[PAX_CardNumberDetail.Count - 1];
                                    }
                                    writeOnLog("6F05", hexString, PAX_CardNumber); break;

                                //* PosInvoice -------------------------------------- */
                                case "6F06": PAX_PosInvoice = hexString.TrimStart(new char[] { '0' });
                                    PAX_PosInvoiceDetail.Add(PAX_PosInvoice);
                                    if (paxControlFlags.lastUsedTransaction != "PAX_DetailReportWithResponse")
                                        PAX_PosInvoice = PAX_PosInvoiceDetail[PAX_PosInvoiceDetail.Count - 1];
                                    writeOnLog("6F06", hexString, PAX_PosInvoice); break;

                                //* CardName -------------------------------------- */
                                case "6F07": PAX_CardName = encodeBytes(hexString);
                                    PAX_CardNameList.Add(PAX_CardName);
                                    if (paxControlFlags.lastUsedTransaction != "PAX_DetailReportWithResponse" && paxControlFlags.lastUsedTransaction != "PAX_SummaryReportWithResponse")
                                        PAX_CardName = PAX_CardNameList[PAX_CardNameList.Count - 1];
                                    // A card name containing "master" but not "card", in any case,
                                    // gets "CARD" appended for the property; the list keeps the
                                    // name as received.
                                    if (PAX_CardName.ToLower().Contains("master") && !PAX_CardName.ToLower().Contains("card"))
                                    {
                                        PAX_CardName += "CARD";
                                    }
                                    writeOnLog("6F07", hexString, PAX_CardName); break;

                                //* EntryMode -------------------------------------- */
                                case "6F08": PAX_EntryMode = hexString.TrimStart(new char[] { '0' });
                                    writeOnLog("6F08", hexString, PAX_EntryMode); break;

                                //* SignRequired -------------------------------------- */
                                case "6F09": PAX_SignRequired = encodeBytes(hexString);
                                    writeOnLog("6F09", hexString, PAX_SignRequired); break;

                                //* ActionCode -------------------------------------- */
                                case "6F10": PAX_ActionCode = hexString.TrimStart(new char[] { '0' });
                                    writeOnLog("6F10", hexString, PAX_ActionCode); break;

                                //* ResponseMsg -------------------------------------- */
                                case "6F11": PAX_ResponseMsg = encodeBytes(hexString);
                                    writeOnLog("6F11", hexString, PAX_ResponseMsg); break;

                                //* AuthCode -------------------------------------- */
                                case "6F12": PAX_AuthCodeDetail.Add(encodeBytes(hexString));
                                    // For the auth code, the property keeps the first occurrence,
                                    // not the latest, while the list collects all of them.
                                    // Date-time, the count and amount totals, cardholder
                                    // verification and currency below work the same way.
                                    PAX_AuthCode = PAX_AuthCodeDetail[0];
                                    writeOnLog("6F12", hexString, PAX_AuthCode); break;

                                //* TxnDateTime -------------------------------------- */
                                case "6F13": PAX_TxnDateTimeDetail.Add(hexString);
                                    PAX_TxnDateTime = PAX_TxnDateTimeDetail[0];
                                    writeOnLog("6F13", hexString, PAX_TxnDateTime); break;

                                //* EmvLabel -------------------------------------- */
                                case "6F14": PAX_EmvLabel = encodeBytes(hexString);
                                    writeOnLog("6F14", hexString, PAX_EmvLabel); break;

                                //* EmvAid -------------------------------------- */
                                case "6F15": PAX_EmvAid = hexString;
                                    writeOnLog("6F15", hexString, PAX_EmvAid); break;

                                //* EmvTVR -------------------------------------- */
                                case "6F16": PAX_EmvTVR = hexString;
                                    writeOnLog("6F16", hexString, PAX_EmvTVR); break;

                                //* EmvTSI -------------------------------------- */
                                case "6F17": PAX_EmvTSI = hexString;
                                    writeOnLog("6F17", hexString, PAX_EmvTSI); break;

                                case "6F18": PAX_EmvAC = hexString;
                                    writeOnLog("6F18", hexString, PAX_EmvAC); break;

                                // Summary totals per card arrive as packed digits and are stored
                                // without leading zeros.
                                case "6F19": PAX_TotalDbCountSummary.Add(hexString.TrimStart(new char[] { '0' }));
                                    PAX_TotalDbCount = PAX_TotalDbCountSummary[0];
                                    writeOnLog("6F19", hexString, PAX_TotalDbCount); break;

                                case "6F20": PAX_TotalCrCountSummary.Add(hexString.TrimStart(new char[] { '0' }));
                                    PAX_TotalCrCount = PAX_TotalCrCountSummary[0];
                                    writeOnLog("6F20", hexString, PAX_TotalCrCount); break;

                                case "6F21": PAX_TotalDbAmountSummary.Add(hexString.TrimStart(new char[] { '0' }));
                                    PAX_TotalDbAmount = PAX_TotalDbAmountSummary[0];
                                    writeOnLog("6F21", hexString, PAX_TotalDbAmount); break;

                                case "6F22": PAX_TotalCrAmountSummary.Add(hexString.TrimStart(new char[] { '0' }));
                                    PAX_TotalCrAmount = PAX_TotalCrAmountSummary[0];
                                    writeOnLog("6F22", hexString, PAX_TotalCrAmount); break;

                                //* RRN -------------------------------------- */
                                case "6F23": PAX_RRN = encodeBytes(hexString);
                                    // RRN, TID and MID arrive as ASCII text and are collected per
                                    // record for the detail report.
                                    PAX_RRNDetail.Add(PAX_RRN);
                                    if (paxControlFlags.lastUsedTransaction != "PAX_DetailReportWithResponse")
                                        PAX_RRN = PAX_RRNDetail[PAX_RRNDetail.Count - 1];
                                    writeOnLog("6F23", hexString, PAX_RRN); break;

                                //* TID -------------------------------------- */
                                case "6F24": PAX_TID = encodeBytes(hexString);
                                    PAX_TIDList.Add(PAX_TID);
                                    if (paxControlFlags.lastUsedTransaction != "PAX_DetailReportWithResponse")
                                        PAX_TID = PAX_TIDList[PAX_TIDList.Count - 1];
                                    writeOnLog("6F24", hexString, PAX_TID); break;

                                //* Batch -------------------------------------- */
                                case "6F25": PAX_Batch = hexString.TrimStart(new char[] { '0' });
                                    writeOnLog("6F25", hexString, PAX_Batch); break;

                                //* MID -------------------------------------- */
                                case "6F26": PAX_MID = encodeBytes(hexString);
                                    PAX_MIDList.Add(PAX_MID);
                                    if (paxControlFlags.lastUsedTransaction != "PAX_DetailReportWithResponse")
                                        PAX_MID = PAX_MIDList[PAX_MIDList.Count - 1];
                                    writeOnLog("6F26", hexString, PAX_MID); break;

                                //* CHCurr -------------------------------------- */
                                case "6F27": PAX_CHCurr = encodeBytes(hexString);
                                    writeOnLog("6F27", hexString, PAX_CHCurr); break;

                                //* CHCurrExp -------------------------------------- */
                                case "6F28": PAX_CHCurrExp = hexString.TrimStart(new char[] { '0' });
                                    writeOnLog("6F28", hexString, PAX_CHCurrExp); break;

                                //* CHAmount -------------------------------------- */
                                case "6F29": PAX_CHAmount = encodeBytes(hexString);
                                    writeOnLog("6F29", hexString, PAX_CHAmount); break;

                                //* CHExchange -------------------------------------- */
                                case "6F30": PAX_CHExchange = encodeBytes(hexString);
                                    writeOnLog("6F30", hexString, PAX_CHExchange); break;

                                //* CHMarkup -------------------------------------- */
                                case "6F31": PAX_CHMarkup = encodeBytes(hexString);
                                    writeOnLog("6F31", hexString, PAX_CHMarkup); break;

                                case "6F38": PAX_Version = encodeBytes(hexString);
                                    writeOnLog("6F38", hexString, PAX_Version); break;

                                // The expiry is kept as raw hex digits, so two packed bytes read
                                // back as four digits.
                                case "6F39": PAX_Expiry = hexString;
                                    PAX_ExpiryDetail.Add(PAX_Expiry);
                                    if (paxControlFlags.lastUsedTransaction != "PAX_DetailReportWithResponse")
                                        PAX_Expiry = PAX_ExpiryDetail[PAX_ExpiryDetail.Count - 1];
                                    writeOnLog("6F39", hexString, PAX_Expiry); break;

                                // The sign block is only stored here and checked after all fields
                                // are read, so its position in the frame does not matter.
                                case "6F40": signField = hexString;
                                    writeOnLog("6F40", hexString, signField); break;

                                case "6F41": PAX_POS_Version = encodeBytes(hexString);
                                    writeOnLog("6F41", hexString, PAX_POS_Version); break;

                                case "6F42": PAX_OS_Version = encodeBytes(hexString);
                                    writeOnLog("6F42", hexString, PAX_OS_Version); break;

                                case "6F43": PAX_EMV_Version = encodeBytes(hexString);
                                    writeOnLog("6F43", hexString, PAX_EMV_Version); break;

                                // 0x6F44: TerminalIndex, 
                                case "6F44": PAX_TerminalIndex = encodeBytes(hexString);
                                    writeOnLog("6F44", hexString, PAX_TerminalIndex); break;

                                // 0x6F45: ActivityType, 
                                case "6F45": PAX_ActivityType = hexString.TrimStart(new char[] { '0' });
                                    writeOnLog("6F45", hexString, PAX_ActivityType); break;

                                // 0x6F46: SchemeType,
                                case "6F46": PAX_SchemeType = hexString.TrimStart(new char[] { '0' });
                                    writeOnLog("6F46", hexString, PAX_SchemeType); break;

                                // 0x6F47: UniqueNum,
                                case "6F47": PAX_UniqueNum = encodeBytes(hexString);
                                    writeOnLog("6F47", hexString, PAX_UniqueNum); break;

                                // 0x6F48: OrgUniqueNum,
                                case "6F48": PAX_OrgUniqueNum = encodeBytes(hexString);
                                    writeOnLog("6F48", hexString, PAX_OrgUniqueNum); break;

                                // 0x6F49: AdditioanlData,
                                case "6F49": PAX_AddData = encodeBytes(hexString);
                                    writeOnLog("6F49", hexString, PAX_AddData); break;

                                case "6F50": PAX_TransactionType = encodeBytes(hexString);
                                    PAX_TransactionTypeDetail.Add(PAX_TransactionType);
                                    if (paxControlFlags.lastUsedTransaction != "PAX_DetailReportWithResponse" && paxControlFlags.lastUsedTransaction != "PAX_SummaryReportWithResponse")
                                        PAX_TransactionType = PAX_TransactionTypeDetail[PAX_TransactionTypeDetail.Count - 1];
                                    writeOnLog("6F50", hexString, PAX_TransactionType); break;

                                // The merchant name has its trailing NUL padding removed as well
                                // as surrounding spaces.
                                case "6F51": PAX_MerchantName = encodeBytes(hexString).TrimEnd(new char[] { '\0' }).Trim();
                                    PAX_MerchantNameList.Add(PAX_MerchantName);
                                    if (paxControlFlags.lastUsedTransaction != "PAX_DetailReportWithResponse")
                                        PAX_MerchantName = PAX_MerchantNameList[PAX_MerchantNameList.Count - 1];
                                    writeOnLog("6F51", hexString, PAX_MerchantName); break;

                                case "6F52": PAX_MerchantAddressL1 = encodeBytes(hexString);
                                    writeOnLog("6F52", hexString, PAX_MerchantAddressL1); break;

                                case "6F53": PAX_MerchantAddressL2 = encodeBytes(hexString);
                                    writeOnLog("6F53", hexString, PAX_MerchantAddressL2); break;

                                case "6F54": PAX_MerchantAddressL3 = encodeBytes(hexString);
                                    writeOnLog("6F54", hexString, PAX_MerchantAddressL3); break;

                                case "6F55": PAX_CardHolderVerfDetail.Add(hexString);
                                    PAX_CardHolderVerf = PAX_CardHolderVerfDetail[0];
                                    writeOnLog("6F55", hexString, PAX_CardHolderVerf); break;

                                case "6F56": PAX_CurrencyDetail.Add(encodeBytes(hexString));
                                    PAX_Currency = PAX_CurrencyDetail[0];
                                    writeOnLog("6F56", hexString, PAX_Currency); break;

                                case "6F57": PAX_IsReversed = hexString;
                                    writeOnLog("6F57", hexString, PAX_IsReversed); break;

                                case "6F58": PAX_ResponseCode = encodeBytes(hexString);
                                    writeOnLog("6F58", hexString, PAX_ResponseCode); break;

                                case "6F59": PAX_IsEpp = hexString;
                                    writeOnLog("6F59", hexString, PAX_IsEpp); break;

                                case "6F60": PAX_IsDCC = hexString;
                                    writeOnLog("6F60", hexString, PAX_IsDCC); break;

                                case "6F61": PAX_ACInfo = encodeBytes(hexString);
                                    writeOnLog("6F61", hexString, PAX_ACInfo); break;

                                case "6F62": PAX_ErrorCode = encodeBytes(hexString);
                                    writeOnLog("6F62", hexString, PAX_ErrorCode); break;

                                case "6F63": PAX_ErrorDescription = encodeBytes(hexString);
                                    writeOnLog("6F63", hexString, PAX_ErrorDescription); break;

                                case "6F64": PAX_TotalCount = hexString;
                                    PAX_TotalCountSummary.Add(hexString);
                                    if (paxControlFlags.lastUsedTransaction != "PAX_DetailReportWithResponse" && paxControlFlags.lastUsedTransaction != "PAX_SummaryReportWithResponse")
                                        PAX_TotalCount = PAX_TotalCountSummary[PAX_TotalCountSummary.Count - 1];
                                    writeOnLog("6F64", hexString, PAX_TotalCount); break;

                                case "6F65": PAX_TotalAmount = hexString;
                                    PAX_TotalAmountSummary.Add(hexString);
                                    if (paxControlFlags.lastUsedTransaction != "PAX_DetailReportWithResponse" && paxControlFlags.lastUsedTransaction != "PAX_SummaryReportWithResponse")
                                        PAX_TotalAmount = PAX_TotalAmountSummary[PAX_TotalAmountSummary.Count - 1];
                                    writeOnLog("6F65", hexString, PAX_TotalAmount); break;

                                case "6F66":
                                    // Marks that this frame carried the more-frames field: "00"
                                    // means this is the last frame, and any other value means more
                                    // frames follow.
                                    isFieldFound = true;
                                    if (hexString == "00") paxControlFlags.isFinalMessage = true;
                                    else paxControlFlags.isFinalMessage = false;
                                    writeOnLog("6F66", hexString, hexString);
                                    break;

                                case "6F68":
                                    PAX_RefrenceNumber = encodeBytes(hexString);
                                    PAX_RefrenceNumberList.Add(PAX_RefrenceNumber);
                                    if (paxControlFlags.lastUsedTransaction != "PAX_DetailReportWithResponse" && paxControlFlags.lastUsedTransaction != "PAX_SummaryReportWithResponse")
                                        PAX_RefrenceNumber = PAX_RefrenceNumberList[PAX_RefrenceNumberList.Count - 1];
                                    writeOnLog("6F68", hexString, PAX_RefrenceNumber);
                                    break;

                                case "6F69":
                                    PAX_OrderId = encodeBytes(hexString);
                                    PAX_OrderIdList.Add(PAX_OrderId);
                                    if (paxControlFlags.lastUsedTransaction != "PAX_DetailReportWithResponse" && paxControlFlags.lastUsedTransaction != "PAX_SummaryReportWithResponse")
                                        PAX_OrderId = PAX_OrderIdList[PAX_OrderIdList.Count - 1];
                                    writeOnLog("6F69", hexString, PAX_OrderId);
                                    break;

                                case "6F70":
                                    PAX_IsMultiMerchantEnabled = encodeBytes(hexString);
                                    writeOnLog("6F70", hexString, PAX_IsMultiMerchantEnabled);
                                    break;

                                case "6F72":
                                    PAX_localCurrencyDecimal = encodeBytes(hexString);
                                    writeOnLog("6F72", hexString, PAX_localCurrencyDecimal);
                                    break;

                                // Unknown keys are ignored; their bytes were already consumed
                                // above.
                                default: break;
                            }
                        }
                        else
                        {
                            ePOSErrorMessage("INVALID TERMINAL data");
                            return false;
                        }
                    }

                    // ECR Send the response back to its AP
                    if (signField.Length == 16)
                    {
                        // Check SIGN-VALUE, compare if it is the same as PAX-DATA
                        string Rx_macData = signField.Substring(8, 8);
                        // The terminal's block is 8 bytes, 16 hex characters. Its first half is
                        // encrypted again, and the first 8 hex characters of the result must equal
                        // the second half. This mirrors the request side, where the stamp digits
                        // are encrypted as text and then packed, since packed digits print back as
                        // the same digits.
                        string sign = calculateSign(signField.Substring(0, 8));

                        if (sign.Substring(0, 8) != Rx_macData)
                        {
                            ePOSErrorMessage("INVALID SIGNATURE");
                            return false;
                        }
                    }
                    else
                    {
                        // A missing sign block, or one that is not exactly 16 hex characters long,
                        // rejects the frame as well.
                        ePOSErrorMessage("INVALID SIGNATURE");
                        return false;
                    }

                    if (!isFieldFound)
                    {
                        // A frame without the more-frames field is treated as a complete
                        // single-frame response, and no event is raised for it.
                        paxControlFlags.isFinalMessage = true;
                    }
                    else
                    {
                        // Frames with the more-frames field are mirrored to dataReceived
                        // subscribers as they arrive, each with the result formatted from all data
                        // unpacked so far.
                        if (!RegistryHandler.dllSettings.turnOffMirrorMode) onDataReceived(PAX_ResponseMsg, "0", PAX_GetTransactionResult());
                    }
                    // Releases coreFunction's final loop; it is also set in the catch below so
                    // that a bad frame cannot hold that loop.
                    paxControlFlags.isProcessingRspOver = true;

                    // For this request the properties are overwritten with an approved result
                    // after the event has fired. Event handlers saw the terminal's values, while
                    // later readers see "1" and "Approved".
                    if (paxControlFlags.lastUsedTransaction == "PAX_LastTransactionWithResponse")
                    {
                        PAX_ActionCode = "1";
                        PAX_ResponseMsg = "Approved";
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    // unpackField names the key being decoded when the exception occurred, which
                    // locates the bad data in the trace.
                    ePOSErrorMessage(ex.Message + " " + unpackField, true, "Response Data UnPack");
                    paxControlFlags.isProcessingRspOver = true;
                    return false;
                }
            }
        }

        /// <summary>
        /// Build a full list of required fields, to be used in clear out, or feeding to the dll function.
        /// </summary>
        private List<RequiredFielsStruct> buildFullList()
        {
            // Lists the 22 fields clearFields may reset, from invoice to version. Merchant id,
            // requested entry mode, reference number, order id and control card type are not in
            // it, so clearFields never empties those inputs and they persist between requests.
            List<RequiredFielsStruct> fields = new List<RequiredFielsStruct>();

            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.invoice, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.amount, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.extraAmount, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.terminalIndex, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.rrn, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.terminalInvoice, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.additionalData, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.functionCode, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.genericField1, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.genericField2, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.genericField3, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.genericField4, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.genericField5, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.uniqueNumber, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.cardNumber, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.expiryDate, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.authCode, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.activityType, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.originalUniqueNumber, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.schemeType, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.cardEntry, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.version, shoudBeChecked = true });

            return fields;
        }

        /// <summary>
        /// Clears unused fields.
        /// </summary>
        /// <param name="fieldsToCheck">List of required fields, to be checked against the full list, to find what should be cleared.</param>
        private void clearFields(List<RequiredFielsStruct> fieldsToCheck)
        {
            // Works out which fields of the full list the request does not use, empties those
            // inputs, then empties every output property and every accumulator list. For PAX_Void,
            // which lists terminalInvoice and terminalIndex, everything else in the full list is
            // emptied while PAX_PosInvoice and PAX_TerminalIndex survive.
            List<RequiredFielsStruct> fieldNotFound = new List<RequiredFielsStruct>();
            List<RequiredFielsStruct> fullEmptyList = buildFullList();

            for (int f = 0; f < fullEmptyList.Count; f++)
            {
                bool found = false;
                for (int i = 0; i < fieldsToCheck.Count; i++)
                {
                    // Fields match by enum value only; the shoudBeChecked flag plays no part.
                    if (fullEmptyList[f].requiredField == fieldsToCheck[i].requiredField)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    fieldNotFound.Add(fullEmptyList[f]);
                }
            }

            foreach (RequiredFielsStruct req in fieldNotFound)
            {
                switch (req.requiredField)
                {
                    case RequiredFields.invoice:
                        PAX_ePosInvoice = string.Empty;
                        // Clearing an input also drops its per-record list where one exists.
                        PAX_eposInvoiceDetail.Clear();
                        break;

                    case RequiredFields.amount:
                        PAX_TxnAmount = string.Empty;
                        break;

                    case RequiredFields.extraAmount:
                        PAX_ExtraAmount = string.Empty;
                        break;

                    case RequiredFields.terminalIndex:
                        PAX_TerminalIndex = string.Empty;
                        break;

                    case RequiredFields.rrn:
                        PAX_RRN = string.Empty;
                        PAX_RRNDetail.Clear();
                        break;

                    case RequiredFields.terminalInvoice:
                        PAX_PosInvoiceDetail.Clear();
                        PAX_PosInvoice = string.Empty;
                        break;

                    case RequiredFields.additionalData:
                        PAX_AddData = string.Empty;
                        break;

                    case RequiredFields.functionCode:
                        PAX_FunctionCode = string.Empty;
                        break;

                    case RequiredFields.genericField1:
                        PAX_GenericField1 = string.Empty;
                        break;

                    case RequiredFields.genericField2:
                        PAX_GenericField2 = string.Empty;
                        break;

                    case RequiredFields.genericField3:
                        PAX_GenericField3 = string.Empty;
                        break;

                    case RequiredFields.genericField4:
                        PAX_GenericField4 = string.Empty;
                        break;

                    case RequiredFields.genericField5:
                        PAX_GenericField5 = string.Empty;
                        break;

                    case RequiredFields.uniqueNumber:
                        PAX_UniqueNum = string.Empty;
                        break;

                    case RequiredFields.cardNumber:
                        PAX_CardNumber = string.Empty;
                        break;

                    case RequiredFields.expiryDate:
                        PAX_Expiry = string.Empty;
                        PAX_ExpiryDetail.Clear();
                        break;

                    case RequiredFields.authCode:
                        PAX_AuthCodeDetail.Clear();
                        PAX_AuthCode = string.Empty;
                        break;

                    case RequiredFields.activityType:
                        PAX_ActivityType = string.Empty;
                        break;

                    case RequiredFields.originalUniqueNumber:
                        PAX_OrgUniqueNum = string.Empty;
                        break;

                    case RequiredFields.schemeType:
                        PAX_SchemeType = string.Empty;
                        break;

                    case RequiredFields.cardEntry:
                        PAX_EntryMode = string.Empty;
                        break;

                    case RequiredFields.version:
                        PAX_Version = string.Empty;
                        break;
                    case RequiredFields.merchantId:
                        PAX_MerchantId = string.Empty;
                        break;
                    case RequiredFields.refrenceNumber:
                        PAX_RefrenceNumber = string.Empty;
                        break;
                    case RequiredFields.orderId:
                        PAX_OrderId = string.Empty;
                        break;
                }
            }

            // Response fields are emptied on every request, listed or not, so nothing from the
            // previous response leaks into this one. Emptying ActionCode here lets
            // ePOSErrorMessage set a fresh code.
            PAX_CardholderName = string.Empty;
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

        /// <summary>
        /// A wrapper function to post messages and send them to the client, hiding these messages from the PAX device.
        /// </summary>
        /// <param name="generalErrorMessage">The main message to be posted in the tag ActionCode</param>
        /// <param name="isError">describes whether the message is an error or not, this will be written in the File.</param>
        private void ePOSErrorMessage(string generalErrorMessage, bool isError = true, string funName = "", string fullError = "")
        {
            // ActionCode is only set while still empty, so the first code of a request stands: "2"
            // for an error and "1" for a notice. ResponseMsg is overwritten each time and holds
            // the latest message. The log line is prefixed with funName, and fullError is appended
            // when given.
            if (string.IsNullOrEmpty(PAX_ActionCode)) PAX_ActionCode = isError ? "2" : "1";
            PAX_ResponseMsg = generalErrorMessage;
            string err = string.IsNullOrEmpty(funName) ? generalErrorMessage : funName + " : " + generalErrorMessage;

            if (!string.IsNullOrEmpty(fullError))
                err = err + " : " + fullError;
            writeOnLog(err, isError);
        }

        /// <summary>
        /// Simple function to check text field.
        /// </summary>
        /// <param name="value">Value sent to be checked</param>
        /// <param name="responseMessage">message to print if error happened</param>
        /// <returns>True if text is Ok, otherwise False</returns>
        private bool checkTextField(string value, string responseMessage = "")
        {
            // Whitespace-only text counts as missing; a null value throws from Trim instead of
            // returning false.
            if (!string.IsNullOrEmpty(value.Trim())) return true;
            else
            {
                ePOSErrorMessage(responseMessage);
                return false;
            }
        }

        /// <summary>
        /// Simple function to check Amount field.
        /// </summary>
        /// <param name="value">Amount sent to be checked</param>
        /// <param name="responseMessage">message to print if error happened</param>
        /// <returns>True if Amount is Ok, otherwise False</returns>
        private bool checkAmountField(string value, string responseMessage = "")
        {
            try
            {
                // Dots are removed before the check, so decimal points do not matter: "1.00" and
                // "100" both check as 100. Values beyond the int range fail isNumeric and get the
                // invalid-amount message.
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
                // Catches anything thrown, such as a null value, and reports the exception text as
                // the response message.
                ePOSErrorMessage(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// simple function to check index
        /// </summary>
        /// <param name="value">the value to check against the range</param>
        /// <param name="responseMessage">message to print if error happened</param>
        /// <param name="lowerBound">the lower bound of the range</param>
        /// <param name="upperBound">the upper bound of the range</param>
        /// <returns>True if index is Ok, otherwise False</returns>
        private bool checkTerminalIndex(string value, string responseMessage = "", int lowerBound = 0, int upperBound = 9)
        {
            // Convert.ToInt32 throws on non-numeric text rather than failing the check, and the
            // exception surfaces in the caller's catch; both bounds are inclusive.
            int val = Convert.ToInt32(value);
            if (val < lowerBound || val > upperBound)
            {
                ePOSErrorMessage(responseMessage);
                return false;
            }
            else return true;

        }

        /// <summary>
        /// Checks The value sent if it is a number or not.
        /// </summary>
        /// <param name="value">value to check</param>
        /// <returns>True if number, other False</returns>
        private static bool isNumeric(string value)
        {
            int n = 0;
            // int.TryParse with default options, so surrounding whitespace and a sign are accepted
            // and anything beyond the int range is rejected.
            return int.TryParse(value, out n);
        }

        /// <summary>
        /// Function to Calculate sign, used in Building Transaction messages, usually called once.
        /// </summary>
        /// <param name="MacData">the Main dataField to be bult as a "sign"</param>
        /// <returns></returns>
        private string calculateSign(string MacData)
        {
            // Encrypts the first eight ASCII bytes of MacData as one DES block with the fixed key
            // below and returns the result as 16 uppercase hex characters. The request side and
            // the response check both call it, and both use only its first eight hex characters.
            // Inputs shorter than eight characters make TransformBlock throw, which is logged and
            // returned as an empty string.
            var keyString = new byte[8];
            byte[] keyArray = { 0x01, 0x23, 0x45, 0x67, 0x89, 0xAB, 0xCD, 0xEF };

            DESCryptoServiceProvider desProvider = new DESCryptoServiceProvider();
            ICryptoTransform encryptor;

            byte[] encrypted = new byte[8];
            byte[] myData = new byte[8];

            try
            {
                myData = System.Text.Encoding.ASCII.GetBytes(MacData);

                encryptor = desProvider.CreateEncryptor(keyArray, keyString);

                // TransformBlock handles exactly one 8-byte block, and the final-block step is
                // never called, so the output is exactly eight bytes.
                encryptor.TransformBlock(myData, 0, 8, encrypted, 0);

                string hexValue = BitConverter.ToString(encrypted, 0, encrypted.Length).Replace("-", "");
                return hexValue;
            }
            catch (Exception ex)
            {
                writeOnLog("Error in create key: " + ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Function to Calculate LRC, called twice, once in transaction request, and another when a response is received.
        /// </summary>
        /// <param name="Rx">The array of bytes to calculate the LRC for.</param>
        /// <param name="Length">Full length to be used in calculation.</param>
        private byte calculateLRC(byte[] Rx, int Length)
        {
            // XOR of the first Length bytes, so {0x6F, 0x00, 0x01} gives 0x6F ^ 0x00 ^ 0x01 =
            // 0x6E. Buffers shorter than three bytes yield 0, and an out-of-range Length is
            // reported and also yields 0.
            byte ch = 0;

            try
            {
                if (Length < 3)
                    return ch;

                for (int i = 0; i < Length; i++)
                {
                    ch ^= Rx[i];
                }

                return ch;
            }
            catch (Exception ex)
            {
                ePOSErrorMessage(ex.Message, true, "calculateLRC");
                return 0;
            }
        }

        /// <summary>
        /// A small function, to add double qutations to the referenced string.
        /// Used in JSON and XML mostly.
        /// </summary>
        /// <param name="value">The JSON/XML tag value to add the double qutations for.</param>
        private string addDoubleQutation(string value)
        {
            // Wraps a value in double quotes without escaping; buildTag escapes JSON values before
            // calling it.
            return "\"" + value + "\"";
        }

        #endregion JnI

        #region Core dll functions

        /// <summary>
        /// Get the system available com ports, set by PAX.
        /// </summary>
        /// <param name="Ports">An array of strings, to be filled with available port names, the first is always taken, further will be ignored.</param>
        private int getSystemUSBDevices(ref string[] Ports)
        {
            // Queries WMI for Plug and Play devices whose caption matches the terminal's
            // serial-port name pattern and copies each one's "COMn" part into Ports, stopping
            // after ten. Returns the number found, or -1 when none match or the query fails, so 0
            // is never returned.
            int icount = 0;
            string buff = string.Empty;
            try
            {
                using (ManagementObjectSearcher Searcher = new ManagementObjectSearcher("Select * From Win32_PnPEntity WHERE Caption LIKE '% Serial Port (PAX) (COM%'"))
                {
                    ManagementObjectCollection moc = Searcher.Get();

                    if (moc.Count > 0)
                    {
                        // Get Com port device id
                        foreach (ManagementObject mo in moc)
                        {
                            // The name is expected to end with the port in parentheses; the text
                            // from "COM" up to the last character is taken, so "... (COM5)" yields
                            // "COM5".
                            buff = Convert.ToString(mo.GetPropertyValue("Name"));
                            int startIndex = buff.IndexOf("COM");
                            Ports[icount] = buff.Substring(startIndex, (buff.Length - 1) - startIndex);

                            icount++;
                            // Stops after ten entries, the size of the array getPaxSerialPort
                            // passes in.
                            if (icount > 9)
                            {
                                break;
                            }
                        }
                        moc.Dispose();
                        return icount;
                    }
                    else
                        return -1;
                }
            }
            catch (Exception ex)
            {
                ePOSErrorMessage(ex.Message, true, "Get system usb devices");
                return -1;
            }
        }

        /// <summary>
        /// Helper function, that calls the system usb available devices "getSystemUSBDevices", 
        /// and considering the count of the devices available, it takes the first one as the device to be used. 
        /// </summary>
        private bool getPaxSerialPort()
        {
            // Picks the first detected port for PAX_ComPort; with several terminals attached, the
            // rest are ignored.
            string[] availablePorts = new string[10];
            int numberOfAPorts = getSystemUSBDevices(ref availablePorts);

            if (numberOfAPorts == -1)
            {
                writeOnLog("Number of available ports is zero, exit function");
                return false;
            }

            writeOnLog("Port found, port in use will be " + availablePorts[0]);
            PAX_ComPort = availablePorts[0];
            return true;

        }

        /// <summary>
        /// Apply the xml formatting to the returned response
        /// </summary>
        /// <param name="value">The Xml string to format.</param>
        private string reformatXML(string value)
        {
            // Re-indents XML through XDocument. XDocument.ToString leaves out the XML declaration,
            // and text that fails to parse is returned unchanged.
            try
            {
                return XDocument.Parse(value).ToString();
            }
            catch (Exception)
            {
                return value;
            }
        }

        /// <summary>
        /// Open Comunication with the terminal.
        /// </summary>
        /// <param name="reqFunName">Print the request function name, in case of error happend.</param>
        /// <returns>True if port opend, false if error happened.</returns>
        private bool openPort(string reqFunName)
        {
            // Uses the saved port name, not PAX_ComPort. An already connected port is reused as it
            // is, which is why PAX_Initialisation closes it before reloading settings. The line is
            // fixed at 115200 baud, 8 data bits, no parity and one stop bit, and exceptions return
            // false without a response message.
            try
            {
                if (serialPort.IsConnected())
                {
                    return true;
                }
                // An unavailable port is reported, with its name when one is saved.
                if (!SerialPort.IsCommPortAvailable(RegistryHandler.dllSettings.comPortName))
                {
                    ePOSErrorMessage("COM port" + (RegistryHandler.dllSettings.comPortName != null ? " (" + RegistryHandler.dllSettings.comPortName + ")" : "") + " not available", true, "Open Connection");
                    return false;
                }

                serialPort.Port = SerialCommPort.Custom;
                serialPort.CustomPortName =  RegistryHandler.dllSettings.comPortName;
                serialPort.BaudRate = SerialBaudRate.Baud115200;
                serialPort.ParityBits = SerialParityBits.None;
                serialPort.StopBits = SerialStopBits.One;
                serialPort.DataWidth = SerialDataWidth.Eight;

                serialPort.Open();
                // Success is judged by the library's connection state after Open, not by Open
                // returning.
                bool isOpen = serialPort.IsConnected();
                if (!isOpen) ePOSErrorMessage("Unable to connect to port " + RegistryHandler.dllSettings.comPortName, true, reqFunName);

                return isOpen;

            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Deal with received responses from the device
        /// </summary>
        private void SerialPort_Received(object sender, DataEventArgs e)
        {
            // Handles bytes from the serial library. A single byte is taken as the handshake
            // reply; anything longer is taken as a whole frame of STX, two length bytes, payload,
            // ETX and LRC. The frame's LRC is checked and answered with ACK or NAK, and the
            // payload is unpacked while a request is running. Exceptions, such as a frame shorter
            // than five bytes, end with isProcessingRspOver set so that coreFunction does not wait
            // on it.
            try
            {
                TimeSpan t = DateTime.Now - lastTrxTime;
                if (e.Buffer.Length == 1)
                {
                    // Late replies, measured from the last send, are dropped without touching any
                    // flag.
                    if (t.TotalSeconds > RegistryHandler.dllSettings.ackTimeout) return;
                    // Only an ACK sets the flag; a NAK or other single byte leaves the ACK wait to
                    // time out.
                    if (e.Buffer[0] == ACK) paxControlFlags.ackReceived = true;

                    writeOnLog("ACK received from terminal");
                }
                else
                {
                    if (t.TotalSeconds > RegistryHandler.dllSettings.txnTimeout) return;
                    // Cleared first so that coreFunction's final loop waits for this frame's
                    // unpack.
                    paxControlFlags.isProcessingRspOver = false;
                    paxControlFlags.rspReceived = true;

                    writeOnLog("Recived the followoing data : ", e.Buffer, e.Buffer.Length);

                    int iRecvLen = e.Buffer.Length;
                    byte dataSignature = 0;
                    byte sendMsg = 0;

                    dataSignature = e.Buffer[e.Buffer.Length - 1];
                    // Five framing bytes are removed: STX, two length bytes, ETX and the LRC. The
                    // payload length comes from the buffer size, not from the length bytes.
                    iRecvLen -= 5;

                    byte[] array = new byte[iRecvLen];
                    // The payload starts at offset 3, past STX and the length bytes.
                    Array.Copy(e.Buffer, 3, array, 0, iRecvLen);    // set type:  1 byte

                    // The same XOR the sender uses, taken over the payload only.
                    byte ch = calculateLRC(array, iRecvLen);

                    if (ch == dataSignature) sendMsg = ACK;
                    else sendMsg = NAK;

                    if (sendMsg == ACK)
                    {
                        writeOnLog("sending ack to terminal : ACK Sent");
                        serialPort.SendByte(sendMsg);
                    }
                    else
                    {
                        writeOnLog("TX : NAK Sent");
                        serialPort.SendByte(NAK);
                    }

                    // Frames that arrive while no request is running are acknowledged but not
                    // decoded.
                    if (paxControlFlags.transInProcess) resposeDataUnPack(array, array.Length);
                }
            }
            catch (Exception)
            {
                paxControlFlags.isProcessingRspOver = true;
            }
        }

        private void SerialPort_Sent(object sender, DataEventArgs e)
        {
            // Each Sent event from the library restarts the acceptance windows checked in
            // SerialPort_Received.
            lastTrxTime = DateTime.Now;
        }

        private void SerialPort_LineStatusChanged(object sender, LineStatusEventArgs e)
        {
            // Any status other than None counts as connected again, so the flag recovers without
            // the port being reopened.
            if (e.LineStatus == SerialPortLineStatus.None)
                paxControlFlags.isDisconnected = true;
            else
                paxControlFlags.isDisconnected = false;
        }

        /// <summary>
        /// Building a tag, with its content ready to be sent back.
        /// </summary>
        /// <param name="responseType">the kind of the response.</param>
        /// <param name="key">the name of the key tag.</param>
        /// <param name="value">the content of the tag.</param>
        /// <param name="isItEnd">verify whether this tag is the last in the set of tags being built or not.</param>
        private string buildTag(SupportedResponse responseType, string key, string value, bool isItEnd = false)
        {
            // Renders one key/value pair in the chosen format after trimming the value and
            // removing NUL characters. XML gives <Key/> for an empty value and otherwise escapes
            // the text. JSON escapes backslashes and quotes and adds a trailing comma unless
            // isItEnd is set. DATA pads the key to 30 characters, so "ActionCode" becomes the key,
            // 20 spaces, then ": 1".
            try
            {
                // Null and empty both become empty; the catch only guards Trim.
                if (string.IsNullOrEmpty(value)) value = string.Empty;
                else value = value.Trim();
            }
            catch (Exception)
            {
                value = string.Empty;
            }

            if (string.IsNullOrEmpty(value)) value = string.Empty;

            value = value.Replace("\0", string.Empty);

            switch (responseType)
            {
                case SupportedResponse.XML:
                    string xml = "<" + key;
                    xml += string.IsNullOrEmpty(value) ? "/>" : ">" + System.Security.SecurityElement.Escape(value) + "</" + key + ">";
                    return xml;

                case SupportedResponse.JSON:
                    string jsn = addDoubleQutation(key) + ":" + addDoubleQutation(value.Replace("\\", "\\\\").Replace("\"", "\\\""));
                    return isItEnd ? jsn : jsn + ",";

                default:
                    return key.PadRight(30, ' ') + ": " + value;
            }
        }

        /// <summary>
        /// Format the received data from the device, according to the configuration flag in the registry.
        /// </summary>
        /// <param name="sb">the Main string builder, to add the results to.</param>
        /// <param name="text">The response that should be added carefully, depends on the configuration flag in the register.</param>
        private void handleFormatData(StringBuilder sb, string text)
        {
            // With formatResponse on, each piece gets its own line; with it off, everything is
            // concatenated.
            if (RegistryHandler.dllSettings.formatResponse)
                sb.Append(text + "\n");
            else
                sb.Append(text);
        }

        /// <summary>
        /// Handle the response and format according to the output formatting required.
        /// </summary>
        /// <param name="responseType"></param>
        /// <returns></returns>
        private string buildResponse(SupportedResponse responseType)
        {
            // Assembles the full result from the current properties and lists. Common tags come
            // first, then one of three layouts chosen by lastUsedTransaction: the summary report,
            // the detail report, or a single transaction with an optional DCC block. Any
            // exception, such as a list shorter than the layout expects, instead produces a
            // minimal response with ResponseCode "1" and the exception text.
            StringBuilder sb = new StringBuilder();

            bool hasDCC = false;
            try
            {
                switch (responseType)
                {
                    case SupportedResponse.XML:
                        // The XML declaration names utf-16 in every case, since the text is
                        // returned as a string.
                        handleFormatData(sb, "<?xml version=" + addDoubleQutation("1.0") + " encoding=" + addDoubleQutation("utf-16") + "?>");
                        handleFormatData(sb, "<Response xmlns:xsi=" + addDoubleQutation("http://www.w3.org/2001/XMLSchema-instance") + " xmlns:xsd=" + addDoubleQutation("http://www.w3.org/2001/XMLSchema") + ">");
                        break;

                    case SupportedResponse.JSON:
                        handleFormatData(sb, "{" + addDoubleQutation("Response") + ":{");
                        break;

                    default:
                        break;
                }

                string TXDate = string.Empty; ;
                string TXTtime = string.Empty; ;

                try
                {
                    // PAX_TxnDateTime in the form YYYYMMDDhhmmss becomes TrxDate DDMMYYYY and
                    // TrxTime hhmmss; a shorter or empty value leaves both empty.
                    TXDate = PAX_TxnDateTime.Substring(6, 2) + PAX_TxnDateTime.Substring(4, 2) + PAX_TxnDateTime.Substring(0, 4);
                    TXTtime = PAX_TxnDateTime.Substring(8, 6);
                }
                catch (Exception)
                {
                    TXDate = string.Empty;
                    TXTtime = string.Empty;
                }

                handleFormatData(sb, buildTag(responseType, "TrxDate", TXDate));
                handleFormatData(sb, buildTag(responseType, "TrxTime", TXTtime));
                // Reference number and order id appear at the top only for non-report responses;
                // the detail layout shows them per record.
                if (paxControlFlags.lastUsedTransaction != "PAX_DetailReportWithResponse" && paxControlFlags.lastUsedTransaction != "PAX_SummaryReportWithResponse")
                {
                    handleFormatData(sb, buildTag(responseType, "RefrenceNumber", PAX_RefrenceNumber));
                    handleFormatData(sb, buildTag(responseType, "OrderId", PAX_OrderId));
                }
                handleFormatData(sb, buildTag(responseType, "isMultiMerchantEnabled", PAX_IsMultiMerchantEnabled));
                handleFormatData(sb, buildTag(responseType, "BatchNo", PAX_Batch));
                handleFormatData(sb, buildTag(responseType, "ActionCode", PAX_ActionCode));
                handleFormatData(sb, buildTag(responseType, "ResponseCode", PAX_ResponseCode));
                handleFormatData(sb, buildTag(responseType, "ResponseDesc", PAX_ResponseMsg));
                handleFormatData(sb, buildTag(responseType, "ErrorCode", PAX_ErrorCode));
                handleFormatData(sb, buildTag(responseType, "ErrorDescription", PAX_ErrorDescription));
                handleFormatData(sb, buildTag(responseType, "APPVersion", PAX_POS_Version));

                if (paxControlFlags.lastUsedTransaction == "PAX_SummaryReportWithResponse")
                {
                    handleFormatData(sb, buildTag(responseType, "MID", PAX_MID));
                    handleFormatData(sb, buildTag(responseType, "TID", PAX_TID));
                    handleFormatData(sb, buildTag(responseType, "MerchantName", PAX_MerchantName));
                    handleFormatData(sb, buildTag(responseType, "MerchantAddress1", PAX_MerchantAddressL1));
                    handleFormatData(sb, buildTag(responseType, "MerchantAddress2", PAX_MerchantAddressL2));
                    handleFormatData(sb, buildTag(responseType, "MerchantAddress3", PAX_MerchantAddressL3));

                    switch (responseType)
                    {
                        case SupportedResponse.XML:
                            handleFormatData(sb, "<SummaryReport><Transactions>");
                            break;

                        case SupportedResponse.JSON:
                            handleFormatData(sb, addDoubleQutation("SummaryReport") + ": { " + addDoubleQutation("Trasactions") + " : [ ");
                            break;

                        default:
                            handleFormatData(sb, "*******  Begin of SummaryReport ***********");
                            break;
                    }

                    // With more than one card name, the report is grouped by scheme. The type list
                    // runs across all schemes, each scheme's rows end at its "NET TOTAL" row, and
                    // the "GRAND TOTAL" entry switches to the totals block.
                    if (PAX_CardNameList.Count > 1)
                    {
                        // index walks the type and amount lists across schemes and resumes where
                        // the previous scheme stopped; index1 walks the count list, which has no
                        // entry for NET TOTAL rows.
                        int index = 0;
                        int index1 = 0;

                        for (int i = 0; i < PAX_CardNameList.Count; i++)
                        {
                            if (PAX_CardNameList[i] != "GRAND TOTAL")
                            {
                                for (int j = index; j < PAX_TransactionTypeDetail.Count; j++)
                                {
                                    switch (responseType)
                                    {
                                        case SupportedResponse.XML:
                                            handleFormatData(sb, "<Transaction>");
                                            break;

                                        case SupportedResponse.JSON:
                                            handleFormatData(sb, "{");
                                            break;

                                        default:
                                            handleFormatData(sb, "***********************************************");
                                            break;
                                    }

                                    handleFormatData(sb, buildTag(responseType, "SchemeName", PAX_CardNameList[i]));
                                    handleFormatData(sb, buildTag(responseType, "TransactionType", PAX_TransactionTypeDetail[j]));
                                    if (PAX_TransactionTypeDetail[j] != "NET TOTAL")
                                    {
                                        // NET TOTAL rows have no transaction count, so only the
                                        // other rows consume a count entry.
                                        handleFormatData(sb, buildTag(responseType, "NoOfTransactions", PAX_TotalCountSummary[index1]));
                                        index1++;
                                    }
                                    // The amount list is indexed by row, with one amount for every
                                    // type row including NET TOTAL.
                                    handleFormatData(sb, buildTag(responseType, "TotalAmount", PAX_TotalAmountSummary[j], true));

                                    switch (responseType)
                                    {
                                        case SupportedResponse.XML:
                                            handleFormatData(sb, "</Transaction>");
                                            break;

                                        case SupportedResponse.JSON:
                                            if (j == PAX_TransactionTypeDetail.Count - 4) handleFormatData(sb, "}");
                                            else handleFormatData(sb, "},");
                                            break;

                                        case SupportedResponse.DATA:
                                            handleFormatData(sb, "***********************************************");
                                            break;

                                        default:
                                            break;

                                    }

                                    index++;
                                    if (PAX_TransactionTypeDetail[j] == "NET TOTAL")
                                    {
                                        // A scheme's rows end at its NET TOTAL, and the outer loop
                                        // moves to the next card name with index already past it.
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                switch (responseType)
                                {
                                    case SupportedResponse.XML:
                                        handleFormatData(sb, "</Transactions><Totals>");
                                        break;

                                    case SupportedResponse.JSON:
                                        handleFormatData(sb, "]," + addDoubleQutation("Totals") + ": {");
                                        break;

                                    default:
                                        handleFormatData(sb, "***********************************************");
                                        break;
                                }

                                handleFormatData(sb, buildTag(responseType, "Description", PAX_CardNameList[i]));
                                // The grand totals take the three amounts that follow the last
                                // scheme row, read as debit, credit and net.
                                handleFormatData(sb, buildTag(responseType, "Debit", PAX_TotalAmountSummary[index]));
                                handleFormatData(sb, buildTag(responseType, "Credit", PAX_TotalAmountSummary[index + 1]));
                                handleFormatData(sb, buildTag(responseType, "NetTotal", PAX_TotalAmountSummary[index + 2], true));

                                switch (responseType)
                                {
                                    case SupportedResponse.XML:
                                        handleFormatData(sb, "</Totals>");
                                        break;

                                    case SupportedResponse.JSON:
                                        handleFormatData(sb, "}");
                                        break;

                                    case SupportedResponse.DATA:
                                        handleFormatData(sb, "***********************************************");
                                        break;

                                    default:
                                        break;
                                }
                            }
                        }
                    }

                    // A second per-card table is driven by the credit count list. Every summary
                    // list must hold at least that many entries, or the exception falls to the
                    // error response.
                    for (int i = 0; i < PAX_TotalCrCountSummary.Count; i++)
                    {
                        switch (responseType)
                        {
                            case SupportedResponse.XML:
                                handleFormatData(sb, "<Transaction>");
                                break;

                            case SupportedResponse.JSON:
                                handleFormatData(sb, "{");
                                break;

                            case SupportedResponse.DATA:
                                handleFormatData(sb, "**********  Transaction    **************");
                                break;

                            default:
                                break;
                        }

                        handleFormatData(sb, buildTag(responseType, "CardName", PAX_CardNameList[i]));
                        handleFormatData(sb, buildTag(responseType, "DebitQty", PAX_TotalDbCountSummary[i]));
                        handleFormatData(sb, buildTag(responseType, "DebitAmount", PAX_TotalDbAmountSummary[i]));
                        handleFormatData(sb, buildTag(responseType, "CreditQty", PAX_TotalCrCountSummary[i]));
                        handleFormatData(sb, buildTag(responseType, "CreditAmount", PAX_TotalCrAmountSummary[i]));
                        handleFormatData(sb, buildTag(responseType, "TotalQty", PAX_TotalCountSummary[i]));
                        handleFormatData(sb, buildTag(responseType, "TotalValue", PAX_TotalAmountSummary[i], true));

                        switch (responseType)
                        {
                            case SupportedResponse.XML:
                                handleFormatData(sb, "</Transaction>");
                                break;

                            case SupportedResponse.JSON:
                                if (i == PAX_TotalCrCountSummary.Count - 1) handleFormatData(sb, "}");
                                else handleFormatData(sb, "},");
                                break;
                            default:
                                handleFormatData(sb, "**********  Transaction End **************");
                                break;
                        }
                    }

                    switch (responseType)
                    {
                        case SupportedResponse.XML:
                            handleFormatData(sb, "</SummaryReport>");
                            break;

                        case SupportedResponse.JSON:
                            handleFormatData(sb, "} ");
                            break;

                        default:
                            handleFormatData(sb, "*******  end of SummaryReport ***********");
                            break;
                    }
                }
                else if (paxControlFlags.lastUsedTransaction == "PAX_DetailReportWithResponse")
                {
                    // With exactly one TID, the merchant identity is shown once at the top; with
                    // several, MID, TID and name are given per record further down.
                    if (PAX_TIDList.Count == 1)
                    {
                        handleFormatData(sb, buildTag(responseType, "TID", PAX_TID));
                        handleFormatData(sb, buildTag(responseType, "MID", PAX_MID));
                        handleFormatData(sb, buildTag(responseType, "MerchantName", PAX_MerchantName));
                    }
                    handleFormatData(sb, buildTag(responseType, "MerchantAddress1", PAX_MerchantAddressL1));
                    handleFormatData(sb, buildTag(responseType, "MerchantAddress2", PAX_MerchantAddressL2));
                    handleFormatData(sb, buildTag(responseType, "MerchantAddress3", PAX_MerchantAddressL3));

                    switch (responseType)
                    {
                        case SupportedResponse.XML:
                            handleFormatData(sb, "<TrxDetails>");
                            break;

                        case SupportedResponse.JSON:
                            handleFormatData(sb, addDoubleQutation("TrxDetails") + ": [");
                            break;

                        default:
                            break;
                    }
                    // One item per collected terminal invoice. The card name, type, date-time,
                    // card number, expiry, verification, amount, currency and auth code lists are
                    // read without a fallback, so each must be at least as long.
                    for (int i = 0; i < PAX_PosInvoiceDetail.Count; i++)
                    {
                        switch (responseType)
                        {
                            case SupportedResponse.XML:
                                handleFormatData(sb, "<TrxItem>");
                                break;

                            case SupportedResponse.JSON:
                                handleFormatData(sb, "{");
                                break;

                            case SupportedResponse.DATA:
                                handleFormatData(sb, "************ Transactoin Detail ******************");
                                break;

                            default:
                                break;
                        }

                        handleFormatData(sb, buildTag(responseType, "TrxNo", PAX_PosInvoiceDetail[i]));
                        handleFormatData(sb, buildTag(responseType, "CardName", PAX_CardNameList[i]));
                        handleFormatData(sb, buildTag(responseType, "TrxrequiredField", PAX_TransactionTypeDetail[i]));

                        string date = PAX_TxnDateTimeDetail[i];
                        // YYYYMMDDhhmmss becomes "DD-MM-YYYY hh:mm:ss"; a value shorter than 14
                        // characters throws into the error response.
                        string formattedDateTime = date.Substring(6, 2) + "-" + date.Substring(4, 2) + "-" + date.Substring(0, 4);
                        formattedDateTime = formattedDateTime + " " + date.Substring(8, 2) + ":" + date.Substring(10, 2) + ":" + date.Substring(12, 2);

                        handleFormatData(sb, buildTag(responseType, "TrxDateTime", formattedDateTime));
                        handleFormatData(sb, buildTag(responseType, "MaskedCardNo", PAX_CardNumberDetail[i]));
                        handleFormatData(sb, buildTag(responseType, "CardExpiryDate", PAX_ExpiryDetail[i]));
                        handleFormatData(sb, buildTag(responseType, "CardHolderVerf", PAX_CardHolderVerfDetail[i]));
                        handleFormatData(sb, buildTag(responseType, "TrxAmount", PAX_TxnAmountDetail[i]));
                        handleFormatData(sb, buildTag(responseType, "Currency", PAX_CurrencyDetail[i]));
                        handleFormatData(sb, buildTag(responseType, "AuthCode", PAX_AuthCodeDetail[i]));

                        try
                        {
                            // Lists that may be shorter fall back to the single property when the
                            // index is out of range.
                            handleFormatData(sb, buildTag(responseType, "RefrenceNumber", PAX_RefrenceNumberList[i].Trim()));
                        }
                        catch (Exception)
                        {
                            handleFormatData(sb, buildTag(responseType, "RefrenceNumber", PAX_RefrenceNumber.Trim()));
                        }
                        try
                        {
                            handleFormatData(sb, buildTag(responseType, "OrderId", PAX_OrderIdList[i].Trim()));
                        }
                        catch (Exception)
                        {
                            handleFormatData(sb, buildTag(responseType, "OrderId", PAX_OrderId.Trim()));
                        }
                        try
                        {
                            handleFormatData(sb, buildTag(responseType, "RRN", PAX_RRNDetail[i]));
                        }
                        catch (Exception)
                        {
                            handleFormatData(sb, buildTag(responseType, "RRN", PAX_RRN));
                        }
                        try
                        {
                            // Per-record merchant data appears only when there are several TIDs;
                            // the catch fallback is taken only when the list is too short.
                            if (PAX_TIDList.Count > 1)
                                handleFormatData(sb, buildTag(responseType, "MID", PAX_MIDList[i]));
                        }
                        catch (Exception)
                        {
                            handleFormatData(sb, buildTag(responseType, "MID", PAX_MID));
                        }
                        try
                        {
                            if (PAX_TIDList.Count > 1)
                                handleFormatData(sb, buildTag(responseType, "TID", PAX_TIDList[i]));
                        }
                        catch (Exception)
                        {
                            handleFormatData(sb, buildTag(responseType, "TID", PAX_TID));
                        }

                        try
                        {
                            if (PAX_TIDList.Count > 1)
                                handleFormatData(sb, buildTag(responseType, "Merchant Name", PAX_MerchantNameList[i]));
                        }
                        catch (Exception)
                        {
                            handleFormatData(sb, buildTag(responseType, "Merchant Name", PAX_MerchantName));
                        }

                        try
                        {
                            handleFormatData(sb, buildTag(responseType, "ePosInvoice", PAX_eposInvoiceDetail[i], true));
                        }
                        catch (Exception)
                        {
                            handleFormatData(sb, buildTag(responseType, "ePosInvoice", PAX_ePosInvoice, true));
                        }

                        switch (responseType)
                        {
                            case SupportedResponse.XML:
                                handleFormatData(sb, "</TrxItem>");
                                break;

                            case SupportedResponse.JSON:
                                if (i == PAX_PosInvoiceDetail.Count - 1) handleFormatData(sb, "}");
                                else handleFormatData(sb, "},");
                                break;
                            case SupportedResponse.DATA:
                                handleFormatData(sb, "********** End Transactoin Item ****************");
                                break;
                            default:
                                break;
                        }
                    }

                    switch (responseType)
                    {
                        case SupportedResponse.XML:
                            handleFormatData(sb, "</TrxDetails>");
                            break;

                        case SupportedResponse.JSON:
                            handleFormatData(sb, "]");
                            break;

                        default:
                            handleFormatData(sb, "********** End Transactoin Details ****************");
                            break;
                    }
                }
                else
                {

                    // Single-transaction layout built from the scalar properties, which hold the
                    // decoded values of each tag.
                    handleFormatData(sb, buildTag(responseType, "EDCTrxNo", PAX_ePosInvoice));
                    handleFormatData(sb, buildTag(responseType, "TrxrequiredField", PAX_TransactionType));
                    handleFormatData(sb, buildTag(responseType, "MID", PAX_MID));
                    handleFormatData(sb, buildTag(responseType, "TID", PAX_TID));
                    handleFormatData(sb, buildTag(responseType, "MerchantName", PAX_MerchantName));
                    handleFormatData(sb, buildTag(responseType, "MerchantAddress1", PAX_MerchantAddressL1));
                    handleFormatData(sb, buildTag(responseType, "MerchantAddress2", PAX_MerchantAddressL2));
                    handleFormatData(sb, buildTag(responseType, "MerchantAddress3", PAX_MerchantAddressL3));
                    handleFormatData(sb, buildTag(responseType, "CardName", PAX_CardName));
                    handleFormatData(sb, buildTag(responseType, "MaskedCardNo", PAX_CardNumber));
                    handleFormatData(sb, buildTag(responseType, "CardExpiryDate", PAX_Expiry));
                    handleFormatData(sb, buildTag(responseType, "CardHolderName", PAX_CardholderName));
                    handleFormatData(sb, buildTag(responseType, "CardHolderVerf", PAX_CardHolderVerf));
                    handleFormatData(sb, buildTag(responseType, "TrxAmount", PAX_TxnAmount));
                    handleFormatData(sb, buildTag(responseType, "Currency", PAX_Currency));
                    handleFormatData(sb, buildTag(responseType, "LocalCurrencyDecimal", PAX_localCurrencyDecimal));
                    try
                    {
                        // TrxStatus is the response message up to its first colon, so
                        // "Approved:000" gives "Approved". Without a colon, IndexOf returns -1,
                        // Substring throws, and the whole message is used.
                        handleFormatData(sb, buildTag(responseType, "TrxStatus", PAX_ResponseMsg.Substring(0, PAX_ResponseMsg.IndexOf(":"))));
                    }
                    catch (Exception)
                    {
                        handleFormatData(sb, buildTag(responseType, "TrxStatus", PAX_ResponseMsg));
                    }
                    handleFormatData(sb, buildTag(responseType, "AuthCode", PAX_AuthCode));
                    handleFormatData(sb, buildTag(responseType, "EntryMode", PAX_EntryMode));
                    handleFormatData(sb, buildTag(responseType, "IsReversed", PAX_IsReversed));
                    handleFormatData(sb, buildTag(responseType, "IsEPP", PAX_IsEpp));
                    // DCC is present when the 6F60 field's hex is "01"; the ePOS_SALE constant
                    // supplies that text.
                    hasDCC = (PAX_IsDCC == ePOS_SALE);
                    handleFormatData(sb, buildTag(responseType, "OSVersion", PAX_OS_Version));
                    handleFormatData(sb, buildTag(responseType, "EMVVersion", PAX_EMV_Version));
                    handleFormatData(sb, buildTag(responseType, "APPLabel", PAX_EmvLabel));
                    handleFormatData(sb, buildTag(responseType, "RRN", PAX_RRN));
                    handleFormatData(sb, buildTag(responseType, "EMVAID", PAX_EmvAid));
                    handleFormatData(sb, buildTag(responseType, "EMVTVR", PAX_EmvTVR));
                    handleFormatData(sb, buildTag(responseType, "EMVTSI", PAX_EmvTSI));
                    handleFormatData(sb, buildTag(responseType, "EMVAC", PAX_EmvAC));
                    // ACInfo closes the JSON object unless a DCC block follows, which decides
                    // whether it carries a trailing comma.
                    handleFormatData(sb, buildTag(responseType, "ACInfo", PAX_ACInfo, !hasDCC));

                    if (hasDCC)
                    {
                        switch (responseType)
                        {
                            case SupportedResponse.XML:
                                handleFormatData(sb, "<DCCResponse>");
                                handleFormatData(sb, "<DCC_Details>");
                                break;

                            case SupportedResponse.JSON:
                                handleFormatData(sb, addDoubleQutation("DCCResponse") + ": {");
                                handleFormatData(sb, addDoubleQutation("DCC_Details") + ": {");
                                break;
                        }
                        handleFormatData(sb, buildTag(responseType, "DCC_ForCurrency", PAX_CHCurr));
                        // The converted amount is shown padded to 12 digits; a null value throws
                        // and falls to the error response.
                        handleFormatData(sb, buildTag(responseType, "DCC_Amount", PAX_CHAmount.PadLeft(12, '0')));
                        handleFormatData(sb, buildTag(responseType, "DCC_Local_Curr", PAX_Currency));
                        handleFormatData(sb, buildTag(responseType, "DCC_Local_Amt", PAX_TxnAmount));
                        handleFormatData(sb, buildTag(responseType, "DCC_Exchange_Rate", PAX_CHExchange));
                        handleFormatData(sb, buildTag(responseType, "DCC_MarkUp", PAX_CHMarkup));

                        // The last tag of the DCC details, so no JSON comma follows it.
                        handleFormatData(sb, buildTag(responseType, "PAX_CHCurrExp", PAX_CHCurrExp, true));

                        switch (responseType)
                        {
                            case SupportedResponse.XML:
                                handleFormatData(sb, "</DCC_Details></DCCResponse>");
                                break;

                            case SupportedResponse.JSON:
                                handleFormatData(sb, "} }");
                                break;
                        }
                    }
                }


                // Closes the root element or object opened at the start; DATA has no closing text.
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
            catch (Exception ex)
            {
                StringBuilder sbBuilder = new StringBuilder();
                switch (responseType)
                {
                    case SupportedResponse.XML:
                        handleFormatData(sbBuilder, "<?xml version=" + addDoubleQutation("1.0") + " encoding=" + addDoubleQutation("utf-16") + "?>");
                        handleFormatData(sbBuilder, "<Response xmlns:xsi=" + addDoubleQutation("http://www.w3.org/2001/XMLSchema-instance") + " xmlns:xsd=" + addDoubleQutation("http://www.w3.org/2001/XMLSchema") + ">");
                        break;

                    case SupportedResponse.JSON:
                        handleFormatData(sbBuilder, "{" + addDoubleQutation("Response") + ":{");
                        break;
                }



                // The fallback reports the exception text as ResponseDesc with ResponseCode "1",
                // dropping everything built so far.
                handleFormatData(sbBuilder, buildTag(responseType, "ResponseCode", "1"));
                handleFormatData(sbBuilder, buildTag(responseType, "ResponseDesc", ex.Message, true));

                switch (responseType)
                {
                    case SupportedResponse.XML:
                        handleFormatData(sbBuilder, "</Response>");
                        break;

                    case SupportedResponse.JSON:
                        handleFormatData(sbBuilder, "}}");
                        break;
                }

                return sbBuilder.ToString();
            }
        }

        #endregion

        /// <summary>
        /// Only wires the serial events; nothing is opened or read until a request or
        /// PAX_Initialisation runs.
        /// </summary>
        public ePOS()
        {
            // Handle serial port
            serialPort.Sent += new EventHandler<DataEventArgs>(SerialPort_Sent);
            serialPort.Received += new EventHandler<DataEventArgs>(SerialPort_Received);
            serialPort.LineStatusChanged += new EventHandler<LineStatusEventArgs>(SerialPort_LineStatusChanged);
        }

        ~ePOS()
        {
            // Runs on the finalizer thread when the instance is collected; it closes a still-open
            // port and logs through the shared trace lock.
            if (serialPort.IsConnected()) serialPort.Close();
            ePOSErrorMessage("Closing connection with existing port", false, "Closing application");
        }

        /// <summary>
        /// Explicit counterpart of the finalizer: closes the port if connected and logs a notice,
        /// swallowing any error.
        /// </summary>
        public void dispose()
        {
            try
            {
                if (serialPort.IsConnected()) serialPort.Close();
                ePOSErrorMessage("Closing connection with existing port", false, "Closing application");
            }
            catch (Exception)
            {
                //nothing to do
            }
        }



        #region set and get variables Functions

        /// <summary>
        /// Sets variable to the global parameters, called from UI.
        /// </summary>
        /// <param name="I">The feild Index to set its value.</param>
        /// <param name="Data">The feild value to set.</param>
        /// <returns>True if successful, False if not!</returns>
        public bool SetVariable(int I, string Data)
        {
            // Stores Data in the property whose VAR_ index equals I. Each index is compared on its
            // own, and an unknown index changes nothing yet still returns true. Ids 0, 40 and 70
            // to 72 have no setter here. Values set for fields that the next request does not list
            // are emptied by clearFields before it is sent.
            formatLogHeader("SetVariable");

            try
            {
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
        /// Get variable from the global parameters...
        /// </summary>
        /// <param name="I">The feild Index to retrive its value.</param>
        /// <returns>The value implied by the index.</returns>
        public string GetVariable(int I)
        {
            // Returns the property for index I, or an empty string for an index with no property;
            // a property never set returns null. Outputs are read here after a request returns.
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
            else if (VAR_IsMultiMerchantEnabled == I) return PAX_IsMultiMerchantEnabled;
            else if (VAR_controlCardType == I) return PAX_controlCardType;
            else return string.Empty;

        }
        #endregion

        #region PAX API

        #region APP_Initialisation

        /// <summary>
        /// call the ePOS to APP initialisation
        /// </summary>
        /// <returns>
        /// returns true or false
        /// </returns>
        public bool PAX_Initialisation()
        {
            // Reloads the saved settings into RegistryHandler.dllSettings and logs them. It then
            // closes any open port, so the next openPort uses the reloaded name, and sends the
            // initialize command with no fields.
            formatLogHeader("PAX_Initialisation");
            writeOnLog("Clearing buffers");

            // When the read fails, only a note is logged, and the request still goes ahead with
            // whatever settings are loaded.
            bool gotValuesFromRegistry = RegistryHandler.readRegistryValues();

            if (!gotValuesFromRegistry) writeOnLog("Key not found loading default values.");
            else
            {
                writeOnLog("Key found, loading values from it");
                int sizeOfWhiteSpace = 18;

                writeOnLog("Clearing");
                writeOnLog("Log Path".PadRight(sizeOfWhiteSpace) + ": " + RegistryHandler.dllSettings.tracePath);
                writeOnLog("Ack Timeout".PadRight(sizeOfWhiteSpace) + ": " + RegistryHandler.dllSettings.ackTimeout.ToString());
                writeOnLog("Txn Timeout".PadRight(sizeOfWhiteSpace) + ": " + RegistryHandler.dllSettings.txnTimeout.ToString());
                writeOnLog("Set Timeout".PadRight(sizeOfWhiteSpace) + ": " + RegistryHandler.dllSettings.settlementTimeout.ToString());
                writeOnLog("COM Port".PadRight(sizeOfWhiteSpace) + ": " + RegistryHandler.dllSettings.comPortName);
                writeOnLog("Trace Enabled".PadRight(sizeOfWhiteSpace) + ": " + RegistryHandler.dllSettings.enableTraceLog.ToString());
                writeOnLog("Output Format".PadRight(sizeOfWhiteSpace) + ": " + RegistryHandler.dllSettings.responseFormatType);
                writeOnLog("Bluetooth Enabled".PadRight(sizeOfWhiteSpace) + ": " + RegistryHandler.dllSettings.enablebluetooth.ToString());
                writeOnLog("Bluetooth device".PadRight(sizeOfWhiteSpace) + ": " + RegistryHandler.dllSettings.bluetoothDeviceName);
                writeOnLog("Turn off Mirror Mode".PadRight(sizeOfWhiteSpace) + ": " + RegistryHandler.dllSettings.turnOffMirrorMode.ToString());
                writeOnLog("Format Response".PadRight(sizeOfWhiteSpace) + ": " + RegistryHandler.dllSettings.formatResponse.ToString());
            }

            // Closing here forces openPort to reconfigure the port for the request below.
            if (serialPort.IsConnected()) serialPort.Close();

            return coreFunction("PAX_Initialisation", ePOS_INITIALIZE, new List<RequiredFielsStruct>());
        }

        #endregion

        #region Configuration

        /// <summary>
        /// call the ePOS to Configuration
        /// </summary>
        /// <returns>
        /// returns true or false
        /// </returns>
        public bool PAX_Configuration()
        {
            formatLogHeader("PAX_Configuration");
            // Shows the configuration form modally. Cancel returns false, any other result counts
            // as success with a notice message, and the form is disposed in every case.
            FrmConfiguration frm = new FrmConfiguration();
            try
            {
                writeOnLog(Environment.NewLine + "PAX_Configuration");

                if (frm.ShowDialog() == System.Windows.Forms.DialogResult.Cancel) return false;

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
                frm.Dispose();
            }
        }

        #endregion

        #region PAX_Sale

        /// <summary>
        /// Sale transaction overloader
        /// </summary>
        /// <returns></returns>
        public bool PAX_Sale()
        {
            // Invoice, amount and terminal index are validated and sent. Merchant id, requested
            // entry mode, reference number, control card type and RRN go out only when non-empty.
            // The list order is the field order on the wire.
            formatLogHeader("PAX_Sale");
            var fields = new List<RequiredFielsStruct>();

            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.invoice, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.amount, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.terminalIndex, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.merchantId, shoudBeChecked = false });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.reqEntryMode, shoudBeChecked = false });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.refrenceNumber, shoudBeChecked = false });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.controlCardType, shoudBeChecked = false });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.rrn, shoudBeChecked = false });

            return coreFunction("PAX_Sale", ePOS_SALE, fields);
        }

        #endregion

        #region PAX_VerifiedRefund

        /// <summary>
        /// Verified refund transaction
        /// </summary>
        public bool PAX_VerifiedRefund()
        {
            // All four fields are validated: amount, terminal index, reference number and order
            // id.
            formatLogHeader("PAX_VerifiedRefund");
            var fields = new List<RequiredFielsStruct>();

            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.amount, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.terminalIndex, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.refrenceNumber, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.orderId, shoudBeChecked = true});

            return coreFunction("PAX_VerifiedRefund", ePOS_VerifiedRefund, fields);
        }

        #endregion

        #region PAX_PreReceiptCompletion

        /// <summary>
        /// Pre Receipt Completion Overload
        /// </summary>
        public bool PAX_PreReceiptCompletion()
        {
            // Validates terminal index, extra amount, terminal invoice and reference number, in
            // that order, and sends them in the same order.
            formatLogHeader("PAX_PreReceiptCompletion");
            var fields = new List<RequiredFielsStruct>();

                fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.terminalIndex, shoudBeChecked = true });
                fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.extraAmount, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.terminalInvoice, shoudBeChecked = true });
                fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.refrenceNumber, shoudBeChecked = true });

            return coreFunction("PAX_PreReceiptCompletion", ePOS_PreReceiptCompletion, fields);
        }

        #endregion

        #region PAX_GetVersion

        /// <summary>
        /// call the ePOS to get version
        /// </summary>
        /// <returns>
        /// returns true or false
        /// </returns>
        public bool PAX_GetVersion()
        {
            // Sends the version command without fields; the terminal's versions come back in the
            // 6F38 and 6F41 to 6F43 fields.
            formatLogHeader("PAX_GetVersion");
            
            PAX_Version = "3.12";

            return coreFunction("PAX_GetVersion", ePOS_VERSION, new List<RequiredFielsStruct>());
        }

        #endregion

        #region PAX_SaleWithTip

        /// <summary>
        /// Sale Tip transaction
        /// </summary>
        /// <returns></returns>
        public bool PAX_SaleWithTip()
        {
            // Sends the tip-sale command with invoice, amount and tip validated. Terminal index is
            // not in this list, so clearFields empties it first.
            formatLogHeader("PAX_SaleWithTip");
            var fields = new List<RequiredFielsStruct>();

            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.invoice, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.amount, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.extraAmount, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.merchantId, shoudBeChecked = false });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.reqEntryMode, shoudBeChecked = false });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.refrenceNumber, shoudBeChecked = false });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.controlCardType, shoudBeChecked = false });

            return coreFunction("PAX_SaleWithTip", ePOS_TIPSALE, fields);
        }

        #endregion

        #region PAX_PreReceipt

        /// <summary>
        /// PreReceipt transaction
        /// </summary>
        public bool PAX_PreReceipt()
        {
            // Uses the ePOS_TIP command code, with invoice and amount validated and an optional
            // reference number.
            formatLogHeader("PAX_PreReceipt");
            var fields = new List<RequiredFielsStruct>();

            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.invoice, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.amount, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.refrenceNumber, shoudBeChecked = false });

            return coreFunction("PAX_PreReceipt", ePOS_TIP, fields);
        }

        #endregion

        #region PAX_Refund

        /// <summary>
        /// Refund tranction
        /// </summary>
        public bool PAX_Refund()
        {
            // Refund with invoice, amount and terminal index validated and an optional reference
            // number.
            formatLogHeader("PAX_Refund");
            var fields = new List<RequiredFielsStruct>
                         {
                             new RequiredFielsStruct { requiredField = RequiredFields.invoice, shoudBeChecked = true },
                             new RequiredFielsStruct { requiredField = RequiredFields.amount, shoudBeChecked = true },
                             new RequiredFielsStruct { requiredField = RequiredFields.terminalIndex, shoudBeChecked = true },
                             new RequiredFielsStruct { requiredField = RequiredFields.refrenceNumber, shoudBeChecked = false }
                         };

            return coreFunction("PAX_Refund", ePOS_REFUND, fields);
        }

        #endregion

        #region PAX_Preauth

        /// <summary>
        /// Preauth Transaction
        /// </summary>
        public bool PAX_Preauth()
        {
            // Preauth with invoice and amount validated; terminal index is not sent.
            formatLogHeader("PAX_Preauth");
            var fields = new List<RequiredFielsStruct>();

            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.invoice, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.amount, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.refrenceNumber, shoudBeChecked = false });

            return coreFunction("PAX_Preauth", ePOS_PREAUTH, fields);
        }

        #endregion

        #region PAX_TipAdjust

        /// <summary>
        /// Tip Adjustment transaction
        /// </summary>
        public bool PAX_TipAdjust()
        {
            // Validates invoice, terminal invoice, tip amount and RRN; a reference number is added
            // only when set.
            formatLogHeader("PAX_TipAdjust");
            var fields = new List<RequiredFielsStruct>();

            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.invoice, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.terminalInvoice, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.extraAmount, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.rrn, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.refrenceNumber, shoudBeChecked = false });
            return coreFunction("PAX_TipAdjust", ePOS_TIPADJUST, fields);
        }

        #endregion

        #region PAX_PreauthCompletion

        /// <summary>
        /// Preauth Complete Transaction
        /// </summary>
        public bool PAX_PreauthCompletion()
        {
            // Only the amount is validated. Invoice has no empty check in the encoder, so an empty
            // invoice still goes out as a zero-length field (6F 01 00), while empty terminal
            // invoice, RRN, reference number and order id are left out.
            formatLogHeader("PAX_PreauthCompletion");
            var fields = new List<RequiredFielsStruct>();

            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.invoice, shoudBeChecked = false });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.terminalInvoice, shoudBeChecked = false });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.amount, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.rrn, shoudBeChecked = false });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.refrenceNumber, shoudBeChecked = false });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.orderId, shoudBeChecked = false });
            return coreFunction("PAX_PreauthCompletion", ePOS_PREAUTHCOMP, fields);
        }

        #endregion

        #region PAX_Void

        /// <summary>
        /// Void Transaction
        /// </summary>
        public bool PAX_Void()
        {
            // Void needs the terminal invoice, packed into 3 bytes, and the terminal index.
            formatLogHeader("PAX_Void");
            var fields = new List<RequiredFielsStruct>();

            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.terminalInvoice, shoudBeChecked = true });
            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.terminalIndex, shoudBeChecked = true });

            return coreFunction("PAX_Void", ePOS_VOID, fields);
        }

        #endregion

        #region PAX_Settle

        /// <summary>
        /// Settlment transaction
        /// </summary>
        public bool PAX_Settle()
        {
            // Settlement sends no fields, and its response wait uses txnTimeout like every other
            // request.
            formatLogHeader("PAX_Settle");
            return coreFunction("PAX_Settle", ePOS_SETTLE, new List<RequiredFielsStruct>());
        }

        #endregion

        #region PAX_CancelTransaction

        /// <summary>
        /// Cancel Transaction
        /// </summary>
        public bool PAX_CancelTransaction()
        {
            // Has effect only while a PAX_Sale is waiting. On a single thread that means a call
            // made from a UI event pumped by the sale's DoEvents waits; see the cancel branch of
            // coreFunction.
            formatLogHeader("PAX_CancelTransaction");
            return coreFunction("PAX_CancelTransaction", ePOS_CANCEL, new List<RequiredFielsStruct>());
        }

        #endregion

        #region PAX_Restart

        /// <summary>
        /// Restart Simulator
        /// </summary>
        public bool PAX_Restart()
        {
            formatLogHeader("PAX_Restart");
            // This and the other commands here that take no fields follow the same path:
            // clearFields empties every input, and only the command header and sign block are
            // sent.
            return coreFunction("PAX_Restart", ePOS_RESTART, new List<RequiredFielsStruct>());
        }

        #endregion

        #region PAX_DownloadApp

        /// <summary>
        /// Download App
        /// </summary>
        public bool PAX_DownloadApp()
        {
            formatLogHeader("PAX_DownloadApp");
            // No request fields; the outcome is read from the response properties afterwards.
            return coreFunction("PAX_DownloadApp", ePOS_DOWNLOADAPP, new List<RequiredFielsStruct>());
        }

        #endregion

        #region PAX_DownloadParam

        /// <summary>
        /// Download Paramter
        /// </summary>
        public bool PAX_DownloadParam()
        {
            formatLogHeader("PAX_DownloadParam");
            return coreFunction("PAX_DownloadParam", ePOS_DOWNLOADPARAM, new List<RequiredFielsStruct>());
        }

        #endregion

        #region PAX_DownloadADK

        /// <summary>
        /// Download ADK
        /// </summary>
        public bool PAX_DownloadADK()
        {
            formatLogHeader("PAX_DownloadADK");
            return coreFunction("PAX_DownloadADK", ePOS_DOWNLOADADK, new List<RequiredFielsStruct>());
        }

        #endregion

        #region PAX_DownloadTPK

        /// <summary>
        /// Download TPK
        /// </summary>
        public bool PAX_DownloadTPK()
        {
            formatLogHeader("PAX_DownloadTPK");
            return coreFunction("PAX_DownloadTPK", ePOS_DOWNLOADTPK, new List<RequiredFielsStruct>());
        }

        #endregion

        #region PAX_SyncTMS

        /// <summary>
        /// Sync with TMS
        /// </summary>
        public bool PAX_SyncTMS()
        {
            formatLogHeader("PAX_SyncTMS");
            return coreFunction("PAX_SyncTMS", ePOS_SYNCTMS, new List<RequiredFielsStruct>());
        }

        #endregion

        #region PAX_LastReceipt

        /// <summary>
        /// Last Receipt
        /// </summary>
        public bool PAX_LastReceipt()
        {
            formatLogHeader("PAX_LastReceipt");
            return coreFunction("PAX_LastReceipt", ePOS_LASTRECEIPT, new List<RequiredFielsStruct>());
        }

        #endregion

        #region PAX_DuplicateReceipt

        /// <summary>
        /// Duplicate Receipt
        /// </summary>
        public bool PAX_DuplicateReceipt()
        {
            // Needs the terminal invoice of the receipt to reprint, sent as 3 packed bytes.
            formatLogHeader("PAX_DuplicateReceipt");
            var fields = new List<RequiredFielsStruct>();

            fields.Add(new RequiredFielsStruct { requiredField = RequiredFields.terminalInvoice, shoudBeChecked = true });

            return coreFunction("PAX_DuplicateReceipt", ePOS_DUPLICATERECEIPT, fields);
        }

        #endregion

        #region PAX_SetConfiguration

        /// <summary>
        /// Set Configurations.
        /// </summary>
        public bool PAX_SetConfiguration()
        {
            // Validates the configuration properties, fills in defaults and minimum timeouts, and
            // saves them through RegistryHandler.saveRegistryValues. It sends nothing to the
            // terminal.
            formatLogHeader("PAX_SetConfiguration");

            try
            {
                writeOnLog("Checking if port is set");
                // An empty COM port is filled from the first detected terminal port; if none is
                // found, the call fails.
                if (string.IsNullOrEmpty(PAX_ComPort))
                {
                    writeOnLog("Port not found, trying to get available port.");
                    if (!getPaxSerialPort())
                    {
                        ePOSErrorMessage("COM Port Not Found");
                        return false;
                    }
                }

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

                // The log folder must already exist. It is not created here, unlike writeOnLog,
                // which creates the trace folder itself.
                if (!Directory.Exists(PAX_DataLogPath))
                {
                    ePOSErrorMessage("Data Log Folder Doesn't exist");
                    return false;
                }

                if (string.IsNullOrEmpty(PAX_ResOutputFormat)) PAX_ResOutputFormat = "DATA";
                if (string.IsNullOrEmpty(PAX_FormatOutputResult)) PAX_FormatOutputResult = "false";

                // Timeouts below the minimum are replaced, and the property is rewritten too: "30"
                // becomes "120" for the transaction timeout, and "5" becomes "10" for the ACK
                // timeout. Non-numeric text throws into the catch.
                int selectedTimeOut = Convert.ToInt32(PAX_TxnTimeout) >= 120 ? Convert.ToInt32(PAX_TxnTimeout) : Convert.ToInt32(PAX_TxnTimeout = "120");
                int selectedAckTimeout = Convert.ToInt32(PAX_ACKTimeout) >= 10 ? Convert.ToInt32(PAX_ACKTimeout) : Convert.ToInt32(PAX_ACKTimeout = "10");

                // A struct local, so every field must be assigned before it is passed on; a new
                // settings field needs a line here.
                RegistryHandler.SystemSettings systemConfigurations;

                systemConfigurations.enableTraceLog = Convert.ToBoolean(PAX_LogCaptureFlag);
                systemConfigurations.enablebluetooth = PAX_EnableBluetooth;
                systemConfigurations.ackTimeout = Convert.ToInt32(PAX_ACKTimeout);
                systemConfigurations.txnTimeout = Convert.ToInt32(PAX_TxnTimeout);
                // A null settlement timeout converts to 0; any other non-numeric text throws.
                systemConfigurations.settlementTimeout = Convert.ToInt32(PAX_SettleTimeout);
                systemConfigurations.tracePath = PAX_DataLogPath;
                systemConfigurations.comPortName = PAX_ComPort;
                systemConfigurations.bluetoothDeviceName = PAX_BluetoothDeviceInUse;
                systemConfigurations.responseFormatType = PAX_ResOutputFormat;
                systemConfigurations.turnOffMirrorMode = PAX_TurnOffMirrorMode;
                systemConfigurations.formatResponse = Convert.ToBoolean(PAX_FormatOutputResult);

                // Returns the save result; only success sets the notice message.
                bool success = RegistryHandler.saveRegistryValues(systemConfigurations);
                if (success)
                    ePOSErrorMessage("Successfully Processed !!!", false);
                return success;
            }
            catch (Exception ex)
            {
                ePOSErrorMessage(ex.Message);
                writeOnLog("PAX_SetConfiguration" + ex.Message);
                return false;
            }
        }

        #endregion

        #region PAX_SignOff

        /// <summary>
        /// Sign Off
        /// </summary>
        public bool PAX_SignOff()
        {
            formatLogHeader("PAX_SignOff");
            // Sign-off needs additional data; SignOn and Echo below take the same single field.
            var fields = new List<RequiredFielsStruct> { new RequiredFielsStruct { requiredField = RequiredFields.additionalData, shoudBeChecked = true } };

            return coreFunction("PAX_SignOff", ePOS_SIGNOFF, fields);
        }

        #endregion

        #region PAX_SignOn

        /// <summary>
        /// Sign On
        /// </summary>
        public bool PAX_SignOn()
        {
            formatLogHeader("PAX_SignOn");
            var fields = new List<RequiredFielsStruct> { new RequiredFielsStruct { requiredField = RequiredFields.additionalData, shoudBeChecked = true } };

            return coreFunction("PAX_SignOn", ePOS_SIGNON, fields);
        }

        #endregion

        #region PAX_Echo

        /// <summary>
        /// Echo
        /// </summary>
        public bool PAX_Echo()
        {
            formatLogHeader("PAX_Echo");
            var fields = new List<RequiredFielsStruct> { new RequiredFielsStruct { requiredField = RequiredFields.additionalData, shoudBeChecked = true } };

            return coreFunction("PAX_Echo", ePOS_ECHO, fields);
        }

        #endregion

        #region PAX_GenericFunction

        /// <summary>
        /// Generic Function
        /// </summary>
        public bool PAX_GenericFunction()
        {
            formatLogHeader("PAX_GenericFunction");
            // Function code is required. The five generic fields are sent as ASCII even when
            // empty, giving zero-length fields, and a null one throws into coreFunction's catch.
            var fields = new List<RequiredFielsStruct>
                         {
                             new RequiredFielsStruct { requiredField = RequiredFields.functionCode, shoudBeChecked = true },
                             new RequiredFielsStruct { requiredField = RequiredFields.genericField1, shoudBeChecked = false },
                             new RequiredFielsStruct { requiredField = RequiredFields.genericField2, shoudBeChecked = false },
                             new RequiredFielsStruct { requiredField = RequiredFields.genericField3, shoudBeChecked = false },
                             new RequiredFielsStruct { requiredField = RequiredFields.genericField4, shoudBeChecked = false },
                             new RequiredFielsStruct { requiredField = RequiredFields.genericField5, shoudBeChecked = false }
                         };

            return coreFunction("PAX_GenericFunction", ePOS_GENERICFUNC, fields);
        }

        #endregion

        #region PAX_TxnInquiry

        /// <summary>
        /// TxnInquiry
        /// </summary>
        public bool PAX_TxnInquiry()
        {
            formatLogHeader("PAX_TxnInquiry");
            // Looks up a transaction by its unique number, sent as ASCII.
            var fields = new List<RequiredFielsStruct> { new RequiredFielsStruct { requiredField = RequiredFields.uniqueNumber, shoudBeChecked = true } };

            return coreFunction("PAX_TxnInquiry", ePOS_TXNINQUIRY, fields);
        }

        #endregion

        #region PAX_ManualAuth

        /// <summary>
        /// ManualAuth
        /// </summary>
        public bool PAX_ManualAuth()
        {
            formatLogHeader("PAX_ManualAuth");
            // Manual authorisation sent with the offline command. Invoice, a card number of at
            // least 12 characters, a four-character expiry, amount and auth code are all validated
            // and sent in this order.
            var fields = new List<RequiredFielsStruct>
                         {
                             new RequiredFielsStruct{ requiredField = RequiredFields.invoice, shoudBeChecked = true },
                             new RequiredFielsStruct{ requiredField = RequiredFields.cardNumber, shoudBeChecked = true },
                             new RequiredFielsStruct{ requiredField = RequiredFields.expiryDate, shoudBeChecked = true },
                             new RequiredFielsStruct{ requiredField = RequiredFields.amount, shoudBeChecked = true },
                             new RequiredFielsStruct{ requiredField = RequiredFields.authCode, shoudBeChecked = true }
                         };

            return coreFunction("PAX_ManualAuth", ePOS_OFFLINE, fields);
        }
        #endregion

        #region PAX_GetTransactionResult

        /// <summary>
        /// Returns the result of the last transaction, in the output format set in the configuration.
        /// </summary>
        public string PAX_GetTransactionResult()
        {
            // Renders the last response in the saved format; resposeDataUnPack also calls it for
            // the mirror event. With formatting on, XML is re-indented through reformatXML and
            // JSON through FormatJson.
            switch (RegistryHandler.dllSettings.responseFormatType)
            {
                case "XML":
                    string xmlResponse = buildResponse(SupportedResponse.XML);
                    if (RegistryHandler.dllSettings.formatResponse) return reformatXML(xmlResponse);
                    return xmlResponse;

                case "JSON":
                    string jsonResponse = buildResponse(SupportedResponse.JSON);
                    if (!RegistryHandler.dllSettings.formatResponse) return jsonResponse;
                    return FormatJson(jsonResponse, "  ");

                default:
                    return buildResponse(SupportedResponse.DATA);
            }
        }

        /// <summary>
        /// Indents a JSON string, one line per value.
        /// </summary>
        /// <param name="json">The JSON text to format.</param>
        /// <param name="indent">The text used for one level of indentation.</param>
        public static string FormatJson(string json, string indent = "  ")
        {
            // Pretty-prints JSON in one pass over its characters. Outside strings, whitespace is
            // dropped, ':' becomes ": ", ',' ends the line, '{' and '[' open a deeper indented
            // line, and '}' and ']' close onto a shallower one; inside strings every character is
            // copied. {"a":{}} becomes five lines: "{", "  "a": {", a line of indentation only, "
            // }" and "}".
            int indentation = 0;
            int quoteCount = 0;
            int escapeCount = 0;

            // The counters are captured locals updated by side effects in the let clauses, so the
            // query depends on being enumerated exactly once and in order, which string.Concat
            // below does. A backslash marks the next character as escaped, so an escaped quote
            // does not toggle the in-string state.
            var formatted =
                from ch in json ?? string.Empty
                let escaped = (ch == '\\' ? escapeCount++ : escapeCount > 0 ? escapeCount-- : escapeCount) > 0
                let quotes = ch == '"' && !escaped ? quoteCount++ : quoteCount
                let unquoted = quotes % 2 == 0
                let colon = ch == ':' && unquoted ? ": " : null
                let nospace = char.IsWhiteSpace(ch) && unquoted ? string.Empty : null
                let lineBreak = ch == ',' && unquoted ? string.Concat(ch.ToString(), Environment.NewLine, string.Concat(Enumerable.Repeat(indent, indentation))) : null
                let openChar = (ch == '{' || ch == '[') && unquoted ? string.Concat(ch.ToString(), Environment.NewLine, string.Concat(Enumerable.Repeat(indent, ++indentation))) : ch.ToString()
                let closeChar = (ch == '}' || ch == ']') && unquoted ? string.Concat(Environment.NewLine, string.Concat(Enumerable.Repeat(indent, --indentation)), ch.ToString()) : ch.ToString()
                select colon ?? nospace ?? lineBreak ?? (openChar.Length > 1 ? openChar : closeChar);

            return string.Concat(formatted);
        }

        #endregion

        #region PAX_DetailReport

        /// <summary>
        /// Detail report
        /// </summary>
        public bool PAX_DetailReport()
        {
            // Delegates to the print-only report, so the name recorded is
            // PAX_DetailReportPrintOnly and buildResponse uses the single-transaction layout.
            formatLogHeader("PAX_DetailReport");
            return PAX_DetailReportPrintOnly();
        }

        #endregion

        #region PAX_DetailReportPrintOnly

        /// <summary>
        /// Detail report Print Only
        /// </summary>

        public bool PAX_DetailReportPrintOnly()
        {
            formatLogHeader("PAX_DetailReportPrintOnly");
            // Because this name is not PAX_DetailReportWithResponse, unpacking and buildResponse
            // treat the reply like a single transaction.
            return coreFunction("PAX_DetailReportPrintOnly", ePOS_DETAILREPORT, new List<RequiredFielsStruct>());
        }

        #endregion

        #region PAX_DetailReportWithResponse

        /// <summary>
        /// Detail Report with response
        /// </summary>
        public bool PAX_DetailReportWithResponse()
        {
            formatLogHeader("PAX_DetailReportWithResponse");
            // The exact name PAX_DetailReportWithResponse switches unpacking and buildResponse to
            // the per-record detail layout, so renaming this string changes both.
            return coreFunction("PAX_DetailReportWithResponse", ePOS_DETAILEDREPORTWITHRES, new List<RequiredFielsStruct>());
           }

        #endregion

        #region PAX_SummaryReportWithResponse

        /// <summary>
        /// Summary Report With Response
        /// </summary>
        public bool PAX_SummaryReportWithResponse()
        {
            formatLogHeader("PAX_SummaryReportWithResponse");
            // The exact name PAX_SummaryReportWithResponse selects the summary layout in
            // buildResponse and keeps report lists from overriding several properties during
            // unpacking.
            return coreFunction("PAX_SummaryReportWithResponse", ePOS_SUMMARYREPORTWITHRES, new List<RequiredFielsStruct>());
        }

        #endregion

        #region PAX_LastTransactionWithResponse

        /// <summary>
        /// Last Transaction With Response
        /// </summary>
        public bool PAX_LastTransactionWithResponse()
        {
            formatLogHeader("PAX_LastTransactionWithResponse");
            // After unpacking, the action code and message of this request are forced to an
            // approved result.
            return coreFunction("PAX_LastTransactionWithResponse", ePOS_LASTTRANASCTIONWITHRES, new List<RequiredFielsStruct>());
        }

        #endregion

        #region PAX_DoTransaction

        /// <summary>
        /// Do Transaction
        /// </summary>
        public bool PAX_DoTransaction()
        {
            // Activity type, unique number, original unique number, scheme type, entry mode and
            // amount are required. A tip is added only when set, while additional data is always
            // sent, as a zero-length field when empty.
            formatLogHeader("PAX_DoTransaction");
            var fields = new List<RequiredFielsStruct>();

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

        #endregion

        #region PAX_ClearBuffer

        /// <summary>
        /// Clear Buffer
        /// </summary>
        public bool PAX_ClearBuffer()
        {
            // Recovery call: resets the control flags to idle, which releases a stuck busy flag
            // and lets the next request start, and discards pending serial bytes. The port stays
            // open and no properties are cleared.
            formatLogHeader("PAX_ClearBuffer");
            try
            {
                paxControlFlags.isFinalMessage = true;
                paxControlFlags.transInProcess = false;
                paxControlFlags.isItCancelTrans = false;
                paxControlFlags.isProcessingRspOver = true;

                serialPort.ClearInputBuffer();
                serialPort.ClearOutputBuffer();

                // Reported as a notice; ActionCode changes only if it is still empty.
                ePOSErrorMessage("Buffers Cleared", false, "PAX_ClearBuffer");

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion
        #endregion
    }
}
