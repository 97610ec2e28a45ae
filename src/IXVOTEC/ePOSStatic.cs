/*
 * Drives a card payment terminal over a serial link. Each public PAX_ method lists the fields its
 * request needs and calls coreFunction, which validates them, resets old results, opens the port,
 * packs tag-length-value fields into an STX/length/ETX frame with an XOR check byte, sends it and
 * pumps the message loop until flags change. SerialPort_Received acknowledges each reply frame and
 * hands its body to resposeDataUnPack, which fills the static PAX_ properties and lists and
 * verifies a DES stamp. All state is static and shared, settings come from
 * RegistryHandler.dllSettings, and results are read afterwards through GetVariable or
 * PAX_GetTransactionResult.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Management;
using System.Runtime.InteropServices;
using ZylSoft.Serial;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Xml.Linq;
using System.Linq;

namespace IXVOTEC.IXVOTEC
{
	/// <summary>
	/// Every member is static, so there is one terminal session per process: one serial port, one
	/// set of control flags and one set of input and output properties. A second request cannot
	/// start while paxControlFlags.transInProcess is set, except a cancel.
	/// </summary>
	public static class ePOSStatic
	{
		/// <summary>
		/// Signature of the event used to push intermediate terminal results to a subscriber while
		/// a multi-part response is still arriving.
		/// </summary>
		public delegate void dataReceivedEventHandler(object source, dataReceivedEventArgs args);

		/// <summary>
		/// Raised by resposeDataUnPack with a null source when a reply carries tag 6F66 and mirror
		/// mode is not turned off in the settings; fulldata holds the result formatted as
		/// PAX_GetTransactionResult would return it at that moment.
		/// </summary>
		public static event dataReceivedEventHandler dataReceived;
		/// <summary>
		/// Stamped by SerialPort_Sent on every send; SerialPort_Received measures its ACK and
		/// response timeouts from here. Starting at DateTime.MinValue makes the difference
		/// enormous, so any data that arrives before the first send is ignored.
		/// </summary>
		static DateTime lastTrxTime = DateTime.MinValue;
		/// <summary>
		/// Output formats for buildResponse; PAX_GetTransactionResult picks one from the configured
		/// responseFormatType string, falling back to DATA for anything other than "XML" or "JSON".
		/// </summary>
		internal enum SupportedResponse
		{
			DATA,
			XML,
			JSON
		}


		/// <summary>
		/// Handshake state shared by the sending path and the receive handler. It is a struct held
		/// in a static field and always mutated through that field, so every assignment changes the
		/// one stored copy.
		/// </summary>
		struct ControlFlags
		{
			/// <summary>
			/// Set by SerialPort_Received when a single ACK byte arrives in time; cleared just
			/// before each send so a stale ACK cannot satisfy the next wait.
			/// </summary>
			internal bool ackReceived;
			internal bool rspReceived;
			/// <summary>
			/// Full public method name (for example "PAX_Sale") of the last non-cancel request;
			/// unpacking and buildResponse branch on it to choose between single-transaction,
			/// detail-report and summary-report handling.
			/// </summary>
			internal string lastUsedTransaction;

			/// <summary>
			/// Driven by SerialPort_LineStatusChanged; the wait loops abort on it and
			/// terminalDisconnectionErrorHandler closes the port when it is set.
			/// </summary>
			internal bool isDisconnected;
			/// <summary>
			/// Set true when a reply has tag 6F66 equal to "00" or has no 6F66 at all; waitTimeout
			/// mode 1 only succeeds once this and rspReceived are both true.
			/// </summary>
			internal bool isFinalMessage;

			/// <summary>
			/// Busy flag: set when a request starts, cleared on every failure path and once the
			/// final message is processed. While it is set, only a cancel request gets through
			/// coreFunction.
			/// </summary>
			internal bool transInProcess;
			/// <summary>
			/// Marks that a cancel has already been issued for the running transaction, so a
			/// repeated cancel returns early instead of sending again.
			/// </summary>
			internal bool isItCancelTrans;
			/// <summary>
			/// Cleared when a multi-byte frame arrives and set when unpacking ends, whether it
			/// succeeded or threw; coreFunction spins on it so it never returns while the last
			/// frame is still being decoded.
			/// </summary>
			internal bool isProcessingRspOver;
		}


		/// <summary>
		/// Names of the request inputs a public method can ask for. coreFunction maps each to a
		/// wire tag, isAllRequiredFieldsOk validates it, and clearFields resets the ones a method
		/// does not list.
		/// </summary>
		private enum RequiredFields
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
            reqEntryMode,refrenceNumber,orderId,
            controlCardType
        }

		/// <summary>
		/// One entry of a method's field list. Listing a field protects it from clearFields and
		/// makes coreFunction consider it for the request.
		/// </summary>
		struct RequiredFielsStruct {
			public RequiredFields requiredField;
			/// <summary>
			/// When true the field must pass isAllRequiredFieldsOk; when false it is optional,
			/// skipped by validation and, for several fields, left out of the request when empty.
			/// </summary>
			public bool shoudBeChecked;
		}

		#region Constants
		/// <summary>
		/// These numbers play two roles: they are the indexes accepted by SetVariable and
		/// GetVariable, and they are the second byte of a request tag. Replies use the same
		/// numbering, so tag bytes 0x6F, 0x0C read back as "6F12" and land in the AuthCode field
		/// (12).
		/// </summary>
		const int VAR_Command = 0;
		const int VAR_ePosInvoice = 1;
		const int VAR_TxnAmount = 2;
		const int VAR_ExtraAmount = 3;
		const int VAR_CardholderName = 4;
		const int VAR_CardNumber = 5;
		const int VAR_PosInvoice = 6;
		const int VAR_CardName = 7;
		const int VAR_EntryMode = 8;
		const int VAR_SignRequired = 9;
		const int VAR_ActionCode = 10;
		const int VAR_ResponseMsg = 11;
		const int VAR_AuthCode = 12;
		const int VAR_TxnDateTime = 13;
		const int VAR_EmvLabel = 14;
		const int VAR_EmvAid = 15;
		const int VAR_EmvTVR = 16;
		const int VAR_EmvTSI = 17;
		const int VAR_EmvAC = 18;
		const int VAR_TotalDbCount = 19;
		const int VAR_TotalCrCount = 20;
		const int VAR_TotalDbAmount = 21;
		const int VAR_TotalCrAmount = 22;
		const int VAR_RRN = 23;
		const int VAR_TID = 24;
		const int VAR_Batch = 25;
		const int VAR_MID = 26;
		const int VAR_CHCurr = 27;
		const int VAR_CHCurrExp = 28;
		const int VAR_CHAmount = 29;
		const int VAR_CHExchange = 30;
		const int VAR_CHMarkup = 31;
		const int VAR_FunctionCode = 32;
		const int VAR_GenericField1 = 33;
		const int VAR_GenericField2 = 34;
		const int VAR_GenericField3 = 35;
		const int VAR_GenericField4 = 36;
		const int VAR_GenericField5 = 37;
		const int VAR_Version = 38;
		const int VAR_Expiry = 39;
		const int VAR_Cancel = 40;
		const int VAR_POS_Version = 41;
		const int VAR_OS_Version = 42;
		const int VAR_EMV_Version = 43;
		const int VAR_TerminalIndex = 44;
		const int VAR_ActivityType = 45;
		const int VAR_SchemeType = 46;
		const int VAR_UniqueNum = 47;
		const int VAR_OrgUniqueNum = 48;
		const int VAR_AddData = 49;
		const int VAR_ComPort = 50;
		const int VAR_ACKTimeout = 51;
		const int VAR_TxnTimeout = 52;
		const int VAR_SettleTimeout = 53;
		const int VAR_DataLogPath = 54;
		const int VAR_LogCaptureFlag = 55;
		const int VAR_OutputFormat = 56;
		const int VAR_FormatOutput = 57;

        /// <summary>
        /// Numbering resumes at 66; nothing between 58 and 65 is declared here.
        /// </summary>
        const int VAR_MerchantId = 66;
        const int VAR_ReqEntryMode = 67;
        const int VAR_RefrenceNumber = 68;
        const int VAR_OrderId = 69;
        const int VAR_IsMultiMerchantEnabled = 70;
        const int VAR_controlCardType = 71;

		/// <summary>
		/// Command codes are two-character strings that stringToByte reads as hex, so each becomes
		/// one command byte: "09" is sent as 0x09, but "10" becomes 0x10 (decimal 16) and "40"
		/// becomes 0x40.
		/// </summary>
		public const string ePOS_SALE = "01";
		public const string ePOS_TIPSALE ="02";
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
		/// The only command coreFunction lets through while another transaction is in process.
		/// </summary>
		public const string ePOS_CANCEL = "40";

        public const string ePOS_VerifiedRefund = "41";
        public const string ePOS_PreReceiptCompletion = "42";
        
		/// <summary>
		/// Frame markers and reply bytes. A request frame is STX, a two-byte big-endian body
		/// length, the body, ETX and an XOR check byte; the terminal answers with a single ACK or
		/// NAK byte.
		/// </summary>
		const byte STX = 0x02;
		const byte ETX = 0x03;
		const byte ACK = 0x06;
		const byte NAK = 0x15;
		/// <summary>
		/// First byte of every tag-length-value field in both directions; unpacking rejects a body
		/// whose field does not start with it.
		/// </summary>
		const byte TAG = 0x6F;
		#endregion


		#region Properties

		/// <summary>
		/// Shared between the sending path and the serial receive handler; see ControlFlags for
		/// which side sets each flag.
		/// </summary>
		static ControlFlags paxControlFlags;
		/// <summary>
		/// Serializes log file writes in writeOnLog so two callers never open the same daily file
		/// at once.
		/// </summary>
		static  object locker = new object();
		/// <summary>
		/// Serializes resposeDataUnPack so two reply frames never fill the shared properties and
		/// lists at the same time.
		/// </summary>
		static  object LOCK = new object();

		/// <summary>
		/// Scalar fields shared by requests and replies: the caller sets the inputs (directly or
		/// through SetVariable) before a PAX_ call, and resposeDataUnPack overwrites them with the
		/// terminal's values. clearFields resets the ones the next request does not list.
		/// </summary>
		public static string PAX_ePosInvoice { get; set; }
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
		/// <summary>
		/// Configuration inputs; PAX_SetConfiguration validates and copies them into a
		/// SystemSettings object saved through RegistryHandler, and the transaction path itself
		/// reads only RegistryHandler.dllSettings.
		/// </summary>
		public static string PAX_ComPort { get; set; }
		public static string PAX_ACKTimeout { get; set; }
		public static string PAX_TxnTimeout { get; set; }
		public static string PAX_SettleTimeout { get; set; }
		public static string PAX_DataLogPath { get; set; }
		public static string PAX_LogCaptureFlag { get; set; }
		public static string PAX_ResOutputFormat { get; set; }
		public static bool PAX_TurnOffMirrorMode { get; set; }
		public static string PAX_FormatOutputResult { get; set; }
		public static bool PAX_EnableBluetooth { get; set; }
		public static string PAX_BluetoothDeviceInUse { get; set; }
		/// <summary>
		/// Per-record lists filled by resposeDataUnPack; a detail or summary report adds one entry
		/// per record, and buildResponse walks them by index. clearFields empties all of them
		/// before each request.
		/// </summary>
		public static List<string> PAX_CardNameList = new List<string>();
		public static List<string> PAX_TotalDbCountSummary = new List<string>();
		public static List<string> PAX_TotalCrCountSummary = new List<string>();
		public static List<string> PAX_TotalDbAmountSummary = new List<string>();
		public static List<string> PAX_TotalCrAmountSummary = new List<string>();
		public static List<string> PAX_TotalCountSummary = new List<string>();
		public static List<string> PAX_TotalAmountSummary = new List<string>();
		public static List<string> PAX_PosInvoiceDetail = new List<string>();
		public static List<string> PAX_TransactionTypeDetail = new List<string>();
		public static List<string> PAX_TxnDateTimeDetail = new List<string>();
		public static List<string> PAX_CardNumberDetail = new List<string>();
		public static List<string> PAX_ExpiryDetail = new List<string>();
		public static List<string> PAX_CardHolderVerfDetail = new List<string>();
		public static List<string> PAX_TxnAmountDetail = new List<string>();
		public static List<string> PAX_CurrencyDetail = new List<string>();
		public static List<string> PAX_AuthCodeDetail = new List<string>();
		public static List<string> PAX_RRNDetail = new List<string>();
		public static List<string> PAX_eposInvoiceDetail = new List<string>();
		public static List<string> PAX_MerchantNameList = new List<string>();
		public static List<string> PAX_TIDList = new List<string>();
		public static List<string> PAX_MIDList = new List<string>();



		/// <summary>
		/// Output-only values with no SetVariable index; they are filled from reply tags 6F50 to
		/// 6F65 and read through buildResponse.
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
        /// Newer request fields; PAX_MerchantId, PAX_ReqEntryMode, PAX_RefrenceNumber and
        /// PAX_controlCardType are sent only when non-empty.
        /// </summary>
        public static string PAX_MerchantId { get; set; }
        public static string PAX_ReqEntryMode { get; set; }
        public static string PAX_RefrenceNumber { get; set; }
        public static string PAX_OrderId { get; set; }
        public static string PAX_IsMultiMerchantEnabled { get; set; }
        public static string PAX_controlCardType { get; set; }

        /// <summary>
        /// Per-record reference numbers and order ids for detail reports; buildResponse falls back
        /// to the scalar when an index is missing.
        /// </summary>
        public static List<string> PAX_RefrenceNumberList = new List<string>();
        public static List<string> PAX_OrderIdList = new List<string>();

        #endregion

		/// <summary>
		/// Wires the serial events once per process. Static field initializers run before the
		/// static constructor body, so serialPort is already created here even though it is
		/// declared further down.
		/// </summary>
		static ePOSStatic()
		{
			serialPort.Sent += new EventHandler<DataEventArgs>(SerialPort_Sent);
			serialPort.Received += new EventHandler<DataEventArgs>(SerialPort_Received);
			serialPort.LineStatusChanged += new EventHandler<LineStatusEventArgs>(SerialPort_LineStatusChanged);
		}

		#region Helper Methods

        /// <summary>
        /// Writes a 100-character banner so each public call is easy to find in the log. An
        /// odd-length name gets a trailing space first so both star runs are equal; for "PAX_Sale"
        /// (8 characters) st is (100 - 8 - 2) / 2 = 45, giving 45 stars, " PAX_Sale " and 45 stars.
        /// </summary>
        private static void formatLogHeader(string functionName)
        {
            if(functionName.Length % 2 !=0)
            {
                functionName += " ";
            }

            int st = (100 -functionName.Length - 2) / 2;
            
            string str = string.Empty;

            for (int i = 0; i < st; i++)
                str += "*";

            str = str + " " + functionName + " " + str;
            writeOnLog(str);

        }


		/// <summary>
		/// Appends one timestamped line to a per-day file named PAX_ plus the current date under
		/// the configured trace path, creating the folder if needed. With tracing disabled it does
		/// nothing and reports success; any I/O error is swallowed and returns false, so logging
		/// never breaks a transaction.
		/// </summary>
		private static bool writeOnLog(string message, bool isError = false)
		{
			lock (locker)
			{
				FileStream fileObj = null;
				StreamWriter streamObj = null;

				if (!RegistryHandler.dllSettings.enableTraceLog)
					return true;
				try
				{ 
					
					// Runs before opening the file because FileStream cannot create missing
					// folders.
					if (!Directory.Exists(RegistryHandler.dllSettings.tracePath))
						Directory.CreateDirectory(RegistryHandler.dllSettings.tracePath);

					// OpenOrCreate plus the seek to the end gives append behaviour while still
					// allowing the first write of the day to create the file.
					fileObj = new FileStream(RegistryHandler.dllSettings.tracePath + $"\\PAX_{DateTime.Now.ToString("yyyyMMdd")}"+ ".log", FileMode.OpenOrCreate);

					// Set the stream position to the end of the file. 
					fileObj.Seek(0, SeekOrigin.End);

					streamObj = new StreamWriter(fileObj);
					streamObj.AutoFlush = true;
					string currentDateTime = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss : ");
					currentDateTime += "{sydarel ePOS Static} : ";
					if (isError)
						currentDateTime += "{Error} ";
					currentDateTime += message;
					streamObj.WriteLine(currentDateTime);
					return true;
				}
				catch (Exception)
				{
					return false;
				}
				finally
				{
					// Closing the writer first flushes it; the stream is closed as well in case
					// the writer was never created.
					streamObj?.Close();
					fileObj?.Close();
				}
			}
		}
		/// <summary>
		/// Logs a byte buffer as continuous uppercase hex after a header, used for raw sent and
		/// received frames; an error during conversion is logged instead of thrown.
		/// </summary>
		private static void writeOnLog(string headerMessage, byte[] data, int length)
		{
			try
			{
				string outData = string.Empty;
				byteArrayToString(data, 0, ref outData, length);
				writeOnLog(headerMessage + " " + outData);
			}
			catch (Exception ex)
			{
				writeOnLog(ex.Message);
			}
		}
		/// <summary>
		/// Logs a decoded reply tag next to its raw hex so unpacking can be checked against the
		/// wire data.
		/// </summary>
		private static void writeOnLog(string tagName, string originalValue, string encodedValue)
		{
			writeOnLog("Tag " + tagName + " received, Original values is [" + originalValue + "] , The encoded value is [" + encodedValue + "]");
		}

		/// <summary>
		/// Parses dataIn as pairs of hex digits and copies the first requiredLength bytes into
		/// outHexArray at startLocation. "0A1F" gives 0x0A, 0x1F; this is how packed BCD values
		/// such as amounts go out, since "001250" becomes 0x00, 0x12, 0x50.
		/// </summary>
		private static void stringToByte(byte[] outHexArray, int startLocation, string dataIn, int requiredLength)
		{
			byte[] data = Enumerable.Range(0, dataIn.Length)
			.Where(x => x % 2 == 0)
			.Select(x => Convert.ToByte(dataIn.Substring(x, 2), 16))
			.ToArray();
			// Array.Copy throws if dataIn holds fewer than requiredLength byte pairs or the target
			// lacks room, and the exception reaches the caller's catch.
			Array.Copy(data, 0, outHexArray, startLocation, requiredLength);
		}

		/// <summary>
		/// Inverse of stringToByte: renders requiredLength bytes from startLocation as uppercase
		/// hex without separators, so 0x6F, 0x01 becomes "6F01". Unpacking builds every tag id and
		/// value string this way.
		/// </summary>
		private static void byteArrayToString(byte[] hexArrayIn, int startLocation, ref string outputData, int requiredLength)
		{
			outputData = BitConverter.ToString(hexArrayIn.Skip(startLocation).Take(requiredLength).ToArray()).Replace("-", "");
		}
		/// <summary>
		/// Turns a hex string back into ASCII text, used for reply fields the terminal sends as
		/// characters; "414243" yields "ABC". An odd trailing hex digit is dropped by the halved
		/// length.
		/// </summary>
		private static string encodeBytes(string InputString)
		{

			byte[] bytesInHex = new byte[InputString.Length / 2];
			stringToByte(bytesInHex, 0, InputString, InputString.Length / 2);
			return Encoding.ASCII.GetString(bytesInHex);
		}
		/// <summary>
		/// Walks the method's field list in order and stops at the first failure; ePOSErrorMessage
		/// has then set PAX_ResponseMsg to that field's message. Entries with shoudBeChecked false
		/// are skipped, and the field value is logged before each check.
		/// </summary>
		private static bool isAllRequiredFieldsOk(List<RequiredFielsStruct> fieldToCheck)
		{

			foreach (RequiredFielsStruct i in fieldToCheck)
			{
				switch (i.requiredField)
				{
					case RequiredFields.invoice:
						if (i.shoudBeChecked)
						{
							writeOnLog(RequiredFields.invoice.ToString() + " is required, field data is [ " + PAX_ePosInvoice + " ]");
							if (!checkTextField(PAX_ePosInvoice, "ePosInvoice Number Missing"))
								return false;
						}
						break;
					case RequiredFields.amount:
						if (i.shoudBeChecked)
						{
							writeOnLog(RequiredFields.amount.ToString() + " is required, field data is [ " + PAX_TxnAmount + " ]");
							if (!checkTextField(PAX_TxnAmount, "Transaction Amount Missing"))
								return false;
							if (!checkAmountField(PAX_TxnAmount, "Invalid Transaction Amount"))
								return false;
						}
						break;
					case RequiredFields.extraAmount:
						if (i.shoudBeChecked)
						{
							writeOnLog(RequiredFields.extraAmount.ToString() + " is required, field data is [ " + PAX_ExtraAmount + " ]");
							if (!checkTextField(PAX_ExtraAmount, "TIP Amount Missing"))
								return false;
							if (!checkAmountField(PAX_ExtraAmount, "Invalid TIP Amount"))
								return false;
						}
						break;
					case RequiredFields.terminalIndex:
						if (i.shoudBeChecked)
						{
							writeOnLog(RequiredFields.terminalIndex.ToString() + " is required, field data is [ " + PAX_TerminalIndex + " ]");
							if (!checkTextField(PAX_TerminalIndex, "Terminal Index Missing"))
								return false;
							// Accepts only whole indexes 0 to 9 after the text check has passed.
							if (!checkTerminalIndex(PAX_TerminalIndex, "Invalid Terminal Index", 0, 9))
								return false;
						}
						break;
					case RequiredFields.rrn:
						if (i.shoudBeChecked)
						{
							writeOnLog(RequiredFields.rrn.ToString() + " is required, field data is [ " + PAX_RRN + " ]");
							if (!checkTextField(PAX_RRN, "Retrival Referance Number(RRN) Missing"))
								return false;
						}
						break;
					case RequiredFields.terminalInvoice:
						if (i.shoudBeChecked)
						{
							writeOnLog(RequiredFields.terminalInvoice.ToString() + " is required, field data is [ " + PAX_PosInvoice + " ]");
							if (!checkTextField(PAX_PosInvoice, "Terminal Invoice Number Missing"))
								return false;
						}
						break;
					case RequiredFields.additionalData:
						if (i.shoudBeChecked)
						{
							writeOnLog(RequiredFields.additionalData.ToString() + " is required, field data is [ " + PAX_AddData + " ]");
							if (!checkTextField(PAX_AddData, "Addtional Data is missing"))
								return false;
						}
						break;
					case RequiredFields.functionCode:
						if (i.shoudBeChecked)
						{
							writeOnLog(RequiredFields.functionCode.ToString() + " is required, field data is [ " + PAX_FunctionCode + " ]");
							if (!checkTextField(PAX_FunctionCode, "Function Code Missing"))
								return false;
						}
						break;
					// Generic fields are never validated, whatever their flag says.
					case RequiredFields.genericField1:
					case RequiredFields.genericField2:
					case RequiredFields.genericField3:
					case RequiredFields.genericField4:
					case RequiredFields.genericField5:
						break;
					case RequiredFields.uniqueNumber:
						if (i.shoudBeChecked)
						{
							writeOnLog(RequiredFields.uniqueNumber.ToString() + " is required, field data is [ " + PAX_UniqueNum + " ]");
							if (!checkTextField(PAX_UniqueNum, "TXN Unique Number Missing"))
								return false;
						}
						break;
					case RequiredFields.cardNumber:
						if (i.shoudBeChecked)
						{
							writeOnLog(RequiredFields.cardNumber.ToString() + " is required, field data is [ " + PAX_CardNumber + " ]");
							if (!checkTextField(PAX_CardNumber, "Card Number Missing"))
								return false;
							// Only the length is checked; twelve characters is the minimum
							// accepted card number.
							if (PAX_CardNumber.Length < 12)
							{
								ePOSErrorMessage("Invalid Card number");
								return false;
							}
						}
						break;
					case RequiredFields.expiryDate:
						if (i.shoudBeChecked)
						{
							writeOnLog(RequiredFields.expiryDate.ToString() + " is required, field data is [ " + PAX_Expiry + " ]");
							if (!checkTextField(PAX_Expiry, "Expiry Date Missing"))
								return false;
							// Expiry must be exactly four characters because coreFunction sends it
							// as two packed bytes.
							if (PAX_Expiry.Length != 4)
							{
								ePOSErrorMessage("Invalid Expiry Date");
								return false;
							}
						}
						break;
					case RequiredFields.authCode:
						if (i.shoudBeChecked)
						{
							writeOnLog(RequiredFields.authCode.ToString() + " is required, field data is [ " + PAX_AuthCode + " ]");
							if (!checkTextField(PAX_AuthCode, "Auth Code Missing"))
								return false;
						}
						break;
					case RequiredFields.activityType:
						if (i.shoudBeChecked)
						{
							writeOnLog(RequiredFields.activityType.ToString() + " is required, field data is [ " + PAX_ActivityType + " ]");
							if (!checkTextField(PAX_ActivityType, "Activity requiredField Missing"))
								return false;
						}
						break;
					case RequiredFields.originalUniqueNumber:
						if (i.shoudBeChecked)
						{
							writeOnLog(RequiredFields.originalUniqueNumber.ToString() + " is required, field data is [ " + PAX_OrgUniqueNum + " ]");
							if (!checkTextField(PAX_OrgUniqueNum, "Original uniquie number is Missing"))
								return false;
						}
						break;
					case RequiredFields.schemeType:
						if (i.shoudBeChecked)
						{
							writeOnLog(RequiredFields.schemeType.ToString() + " is required, field data is [ " + PAX_SchemeType + " ]");
							if (!checkTextField(PAX_SchemeType, "Scheme requiredField Missing"))
								return false;
						}
						break;
					case RequiredFields.cardEntry:
						if (i.shoudBeChecked)
						{
							writeOnLog(RequiredFields.cardEntry.ToString() + " is required, field data is [ " + PAX_EntryMode + " ]");
							if (!checkTextField(PAX_EntryMode, "Card Entry Mode Missing"))
								return false;
						}
						break;
					case RequiredFields.refrenceNumber:
						if (i.shoudBeChecked)
						{
							writeOnLog(RequiredFields.refrenceNumber.ToString() + " is required, field data is [ " + PAX_RefrenceNumber + " ]");
							// These two fields may never have been set, so null is turned into an
							// empty string before checkTextField trims it.
							if (!checkTextField(PAX_RefrenceNumber ?? string.Empty, "Reference Number Missing"))
								return false;
						}
						break;
					case RequiredFields.orderId:
						if (i.shoudBeChecked)
						{
							writeOnLog(RequiredFields.orderId.ToString() + " is required, field data is [ " + PAX_OrderId + " ]");
							if (!checkTextField(PAX_OrderId ?? string.Empty, "Order Id Missing"))
								return false;
						}
						break;
					// Version has no validation; it appears in buildFullList only so clearFields
					// resets it.
					case RequiredFields.version:
						break;
					default:
						break;
				}
			}
			return true;
		}
		/// <summary>
		/// Writes the mandatory first field: TAG, tag byte 0 (VAR_Command), length 1 and the
		/// command code parsed as hex. For a sale ("01") this is 6F 00 01 01, and index advances by
		/// four.
		/// </summary>
		private static void buildTransactionRequestHeader(ref int index, byte[] transArray, string commandToUse)
		{
			transArray[index] = TAG;
			index++;

			transArray[index] = VAR_Command;
			index++;

			int len = 1;
			string data = string.Format("{0:x2}", len);
			stringToByte(transArray, index, data, 1);
			index++;

			stringToByte(transArray, index, commandToUse, len);
			index++;
		}
		/// <summary>
		/// Appends one tag-length-value field at index and moves index past it. With convertIt the
		/// text goes out as ASCII bytes; otherwise it is hex digits packed into bytes. readHalfOfIt
		/// halves the length for packed values and lengthAs1 forces a one-byte value.
		/// </summary>
		private static void buildTransactionRequestFields(ref int index, byte[] transArray, int commandToUse, string dataToSend, bool convertIt = true, bool readHalfOfIt = false, bool lengthAs1 = false)
		{
			transArray[index] = TAG;
			index++;

			transArray[index] = (byte)commandToUse;
			index++;

			int length = 0;
			// Example: amount "000000001250" with readHalfOfIt gives length 6; the field is 6F 02
			// 06 00 00 00 00 12 50, ten bytes in all.
			if (lengthAs1)
				length = 1;
			else
				length = dataToSend.Length;
			if (readHalfOfIt)
				length = length / 2;

			string data = string.Format("{0:x2}", length);
			stringToByte(transArray, index, data, 1);
			index++;

			// ASCII path, used for invoices, RRNs, unique numbers and similar text; the length
			// byte equals the character count.
			if (convertIt)
				Encoding.ASCII.GetBytes(dataToSend, 0, length, transArray, index);
			else
			{
				// A bare "1" is widened to "01" so it parses as one hex byte; other single-byte
				// values must already be two hex digits such as "05".
				if (dataToSend == "1")
					data = string.Format("{0:x2}", Convert.ToInt32(dataToSend));
				else
					data = dataToSend;
				stringToByte(transArray, index, data, length);
			}
			index += length;
		}

		/// <summary>
		/// Completes the body and frames it. A stamp field, tag 40 with eight bytes, is appended:
		/// the current day and time as packed digits plus the first four bytes of calculateSign
		/// over them. Then STX, a two-byte length, the body, ETX and the XOR byte are written into
		/// a new 1024-byte buffer, and length is updated to the full frame size.
		/// </summary>
		private static byte[] buildEntireMessageForSending(byte[] data, ref int length)
		{

			byte[] finalData = new byte[1024];
			string timeData = string.Empty;
			string calData = string.Empty;
			byte[] calTimeData = new byte[8];

			writeOnLog("buildEntireMessageForSending");
			try
			{
				// "ddHHmmss" gives eight digits that pack into four bytes; the first eight hex
				// characters of the DES result add four more, so the 16-digit string becomes
				// exactly the eight stamp bytes.
				timeData = DateTime.Now.ToString("ddHHmmss");
				calData = calculateSign(timeData);
				timeData += calData.Substring(0, 8);
				stringToByte(calTimeData, 0, timeData, 8);
				// The stamp is written straight into the caller's body buffer after the last
				// field, so the body must leave at least eleven free bytes.
				data[length] = TAG;
				data[length + 1] = VAR_Cancel;
				data[length + 2] = 8;
				length += 3;
				Array.Copy(calTimeData, 0, data, length, 8);
				length += 8;
				finalData[0] = STX;
				// Body length in big-endian order: a 31-byte body gives bytes 0x00 and 0x1F.
				// length is then moved to the frame offset where ETX goes.
				finalData[1] = (byte)(length / 256);
				finalData[2] = (byte)(length % 256);
				length += 3;
				Array.Copy(data, 0, finalData, 3, length);

				finalData[length] = ETX;
				// Check byte over the body; with a 31-byte body the frame ends up 31 + 3 + 2 = 36
				// bytes long.
				finalData[length + 1] = calculateLRC(data, length);
				length += 2;

				return finalData;
			}

			catch (Exception e1)
			{
				// On failure PAX_ResponseMsg holds the exception text and null is returned, which
				// makes the caller's next Array.Copy throw into its own catch.
				ePOSErrorMessage(e1.Message);
				return null;
			}
		}

		/// <summary>
		/// Resets every input field the current method does not list, so values left from an
		/// earlier call are not sent again, and then clears every output field and list
		/// unconditionally. Listed fields keep the values the caller set.
		/// </summary>
		private static void clearFields(List<RequiredFielsStruct> fieldsToCheck)
		{
			// The full field list minus the listed ones; an empty list, as used by settle or
			// cancel, clears every field buildFullList knows.
			List<RequiredFielsStruct> clearOut = buildFullList().Where(f => !fieldsToCheck.Any(c => c.requiredField == f.requiredField)).ToList();
			foreach (var i in clearOut)
			{
				switch (i.requiredField)
				{
					case RequiredFields.invoice:
						PAX_ePosInvoice = string.Empty;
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


                    default:
						break;
				}
			}
			// Output values are always reset so a failed request never shows a previous
			// transaction's result.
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
            PAX_IsMultiMerchantEnabled=string.Empty;
            PAX_CardNameList.Clear();
			PAX_TotalDbCountSummary.Clear();
			PAX_TotalCrCountSummary.Clear();
			PAX_TotalDbAmountSummary.Clear();
			PAX_TotalCrAmountSummary.Clear();
			PAX_TotalCountSummary.Clear();
			PAX_TotalAmountSummary.Clear();
			PAX_PosInvoiceDetail.Clear();
			PAX_TransactionTypeDetail.Clear();
			PAX_TxnDateTimeDetail.Clear() ;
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
		/// Records a failure or informational message as the call's result: PAX_ResponseMsg always
		/// gets the text, while PAX_ActionCode is only set ("2" for error, "1" otherwise) if
		/// nothing set it before, so a code from the terminal is not overwritten.
		/// </summary>
		private static void ePOSErrorMessage(string generalErrorMessage, bool isError = true, string funName = "", string fullError = "")
		{
			
			if (string.IsNullOrEmpty(PAX_ActionCode))
				PAX_ActionCode = isError ? "2" : "1";
			PAX_ResponseMsg = generalErrorMessage;
			string writeToLog = string.IsNullOrEmpty(funName) ? generalErrorMessage : funName + " : " + generalErrorMessage;
			if (!string.IsNullOrEmpty(fullError))
				writeToLog += " : " + fullError;
			writeOnLog(writeToLog, isError);
		}
		/// <summary>
		/// Fails when the value is empty or whitespace and records responseMessage as the result;
		/// value must not be null.
		/// </summary>
		private static bool checkTextField(string value, string responseMessage = "")
		{
			if (!string.IsNullOrEmpty(value.Trim()))
				return true;
			else
			{
				ePOSErrorMessage(responseMessage);
				return false;
			}
		}
		/// <summary>
		/// Accepts an amount only if, with dots removed, it parses as a non-zero int: "12.50"
		/// becomes "1250" and passes, "0.00" becomes "000" and fails, and text fails. Dots are just
		/// removed, so "12.5" is read as 125.
		/// </summary>
		private static bool checkAmountField(string value, string responseMessage = "")
		{
			try
			{

				value = value.Replace(".", "");
				if (!isNumeric(value) || Convert.ToInt32(value) == 0)
				{
					ePOSErrorMessage(responseMessage);
					return false;
				}
				return true;
			}

			catch (Exception e1)
			{
				ePOSErrorMessage(e1.Message);
				return false;
			}
		}
		/// <summary>
		/// Converts and range-checks the index; bounds are inclusive, so with the defaults 0 and 9
		/// both pass and 10 fails.
		/// </summary>
		private static bool checkTerminalIndex(string value, string responseMessage = "", int lowerBound = 0, int upperBound = 9)
		{
			int index = Convert.ToInt32(value);
			if (index < lowerBound || index > upperBound)
			{
				ePOSErrorMessage(responseMessage);
				return false;
			}
			else
				return true;
		}
		/// <summary>
		/// True only for text that fits a 32-bit int, so amounts whose digits exceed 2147483647
		/// fail checkAmountField.
		/// </summary>
		private static Boolean isNumeric(string value)
		{
			int outVar = 0;

			return int.TryParse(value, out outVar);
		}
		/// <summary>
		/// Places a decimal point decValue digits from the right: "1250" with "2" gives "12.50",
		/// "25" with "2" gives "0.25". Empty input or empty decimals return the value unchanged.
		/// </summary>
		private static string insertDecimal(string value, string decValue)
		{
			if (string.IsNullOrEmpty(decValue) || string.IsNullOrEmpty(value))
				return value;
			else
			{
				int decIndex = Convert.ToInt32(decValue);
				string decPart = string.Empty;
				string intPart = string.Empty;
				if (value.Length < decIndex)
				{
					decPart = value.PadRight(decIndex, '0');
					intPart = "0";
				}
				else if (value.Length == decIndex)
				{
					intPart = "0";
					decPart = value;
				}
				else
				{
					intPart = value.Substring(0, value.Length - decIndex);
					decPart = value.Substring(value.Length - decIndex, decIndex);
				}
				return intPart + "." + decPart;
			}
		}
		/// <summary>
		/// Builds the stamp used in both directions: the first eight ASCII characters of MacData
		/// are DES-encrypted under the fixed key and the eight output bytes are returned as 16 hex
		/// characters. Callers compare or send only the first eight characters. Any crypto error is
		/// logged and yields an empty string.
		/// </summary>
		private static string calculateSign(string MacData)
		{

			byte[] calData = new byte[8];
			byte[] key = {
							0x01,
							0x23,
							0x45,
							0x67,
							0x89,
							0xAB,
							0xCD,
							0xEF
						};
			DESCryptoServiceProvider des = new DESCryptoServiceProvider();
			ICryptoTransform desEncrypt;

			byte[] BufOut = new byte[8];
			byte[] BufIn = new byte[24];
			try
			{
				BufIn = System.Text.Encoding.ASCII.GetBytes(MacData);
				desEncrypt = des.CreateEncryptor(key, calData);
				// Only one eight-byte block is transformed, so MacData must have at least eight
				// characters and anything past the eighth is ignored.
				desEncrypt.TransformBlock(BufIn, 0, 8, BufOut, 0);
				string hex = BitConverter.ToString(BufOut, 0, BufOut.Length).Replace("-", "");

				return hex;
			}
			catch (Exception ex)
			{
				writeOnLog("Error in create key: " + ex.Message);

				return string.Empty;
			}

		}
		/// <summary>
		/// XOR of the first Length bytes; both the sender and SerialPort_Received use it over the
		/// frame body. Fewer than three bytes returns 0 without computing.
		/// </summary>
		private static byte calculateLRC(byte[] Rx, int Length)
		{

			byte lrc = 0;
			try
			{
				if (Length < 3)
					return lrc;
				for (int i = 0; i < Length; i++)
				{
					lrc ^= Rx[i];
				}
				return lrc;
			}
			catch (Exception exp)
			{
				ePOSErrorMessage(exp.Message, true, "calculateLRC");
				return 0;
			}
		}
		/// <summary>
		/// Wraps a value in double quotes for hand-built XML attributes and JSON keys; no escaping
		/// is done here.
		/// </summary>
		private static string addDoubleQutation(string value)
		{
			return "\"" + value + "\"";
		}

		/// <summary>
		/// Uses a WMI query to find serial devices whose caption matches the pattern and fills
		/// Ports with their COM names, at most ten. Returns the count, or -1 when nothing matches
		/// or the query fails.
		/// </summary>
		private static int getSystemUSBDevices(ref string[] Ports)
		{
			int nCount = 0;
			string availableDevices = string.Empty;

			try
			{
				using (var searcher = new ManagementObjectSearcher("Select * From Win32_PnPEntity WHERE Caption LIKE '% Serial Port (PAX) (COM%'"))
				{
					using (var filteredItems = searcher.Get())
					{
						if (filteredItems.Count > 0)
						{
							foreach (var queryObj in filteredItems)
							{
								availableDevices = Convert.ToString(queryObj.GetPropertyValue("Name"));
								int comIndex = availableDevices.IndexOf("COM");
								// Cuts from "COM" to just before the last character, so a name
								// ending "(COM5)" yields "COM5".
								Ports[nCount] = availableDevices.Substring(comIndex, availableDevices.Length - 1 - comIndex);
								nCount++;
								// Ports holds ten entries, so the loop stops after the tenth port.
								if (nCount > 9)
								{
									break;
								}
							}
						}
						else
						{
							return -1;
						}
					}
				}
				return nCount;

			}
			catch (Exception e)
			{
				ePOSErrorMessage(e.Message, true, "Get system usb devices");
				return -1;
			}
		}
		/// <summary>
		/// Picks the first detected port and stores it in PAX_ComPort for PAX_SetConfiguration to
		/// save.
		/// </summary>
		private static bool getPaxSerialPort()
		{

			string[] portsDetails = new string[10];
			int countOfAvlPorts = getSystemUSBDevices(ref portsDetails);
			if (countOfAvlPorts == -1)
			{
				writeOnLog("Number of available ports is zero, exit function");
				return false;
			}
			else
			{
				writeOnLog("Port found, port in use will be " + portsDetails[0]);
				PAX_ComPort = portsDetails[0];
				return true;
			}
		}


		/// <summary>
		/// Pretty-prints XML through XDocument; input that does not parse is returned unchanged.
		/// </summary>
		private static string reformatXML(string value)
		{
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
		/// The single serial connection used for every request; it stays open between calls and is
		/// reused by openPort.
		/// </summary>
		static SerialPort serialPort = new SerialPort();

		/// <summary>
		/// Reuses an open connection; otherwise checks that the configured port exists and opens it
		/// at 115200 baud, 8 data bits, no parity, one stop bit. Failures other than a missing port
		/// are reported through PAX_ResponseMsg; an exception returns false with no message.
		/// </summary>
		private static bool openPort(string reqFunName)
		{
			try
			{

				if (serialPort.IsConnected())
				{
					return true;
				}

				// Checked first so a missing port gives a clear message; the name is shown in
				// brackets only when one is configured.
				if (!SerialPort.IsCommPortAvailable(RegistryHandler.dllSettings.comPortName))
				{
					string portText = RegistryHandler.dllSettings.comPortName;
					if (portText != null)
						portText = " (" + portText + ")";
					ePOSErrorMessage("COM port" + portText + " not available", true, "Open Connection");
					return false;
				}

				serialPort.Port = SerialCommPort.Custom;
				serialPort.CustomPortName = RegistryHandler.dllSettings.comPortName;
				serialPort.BaudRate = SerialBaudRate.Baud115200;
				serialPort.ParityBits = SerialParityBits.None;
				serialPort.StopBits = SerialStopBits.One;
				serialPort.DataWidth = SerialDataWidth.Eight;
				serialPort.Open();
				bool isOpen = serialPort.IsConnected();
				if (!isOpen)
					ePOSErrorMessage($"Unable to connect to port {RegistryHandler.dllSettings.comPortName}", true, reqFunName);
				return isOpen;
			}
			catch (Exception)
			{
				return false;
			}
		}
		/// <summary>
		/// Handles everything the terminal sends. A one-byte chunk is treated as an ACK reply;
		/// anything longer is a framed message whose check byte is verified, answered with ACK or
		/// NAK, and unpacked if a transaction is running. Exceptions only mark processing as over
		/// so coreFunction's wait loop can end.
		/// </summary>
		private static void SerialPort_Received(object sender, ZylSoft.Serial.DataEventArgs e)
		{

			try
			{
				TimeSpan difference = DateTime.Now - lastTrxTime;

				if (e.Buffer.Length == 1)
				{
					// An ACK later than ackTimeout seconds after the last send is dropped, leaving
					// ackReceived false so the ACK wait fails.
					if (difference.TotalSeconds> RegistryHandler.dllSettings.ackTimeout)
						return;
					if (e.Buffer[0] ==ACK)
					{
						paxControlFlags.ackReceived = true;
					}
					writeOnLog("ACK received from terminal");
				}
				else
				{

					// Messages arriving more than txnTimeout seconds after the last send are
					// ignored.
					if (difference.TotalSeconds > RegistryHandler.dllSettings.txnTimeout)
						return;

					// Marks that a reply is being processed before anything else so coreFunction
					// keeps waiting until unpacking finishes.
					paxControlFlags.isProcessingRspOver = false;
					paxControlFlags.rspReceived = true;

					writeOnLog("Recived the followoing data : ", e.Buffer, e.Buffer.Length);

					int lenght = e.Buffer.Length;
					byte receivedLrc = 0;
					byte generatedLrc = 0;
					// Frame layout is STX, two length bytes, body, ETX, check byte; removing those
					// five bytes leaves the body, so a 36-byte frame gives a 31-byte body copied
					// from offset 3.
					receivedLrc = e.Buffer[e.Buffer.Length - 1];
					lenght = lenght - 5;

					Byte[] data = new Byte[lenght];
					Array.Copy(e.Buffer, 3, data, 0, lenght);
					generatedLrc = calculateLRC(data, lenght);
					// A matching check byte is answered with ACK, a mismatch with NAK.
					if (generatedLrc == receivedLrc)
						generatedLrc = ACK;
					else
						generatedLrc = NAK;
					if (generatedLrc == ACK)
					{
						writeOnLog("sending ack to terminal : ACK Sent");
						serialPort.SendByte(generatedLrc);
					}
					else
					{
						writeOnLog("TX : NAK Sent");
						serialPort.SendByte(NAK);
					}

					// Frames that arrive while no transaction is running are acknowledged but not
					// decoded, so they never overwrite results.
					if (paxControlFlags.transInProcess)
						resposeDataUnPack(data, data.Length);
				}
			}
			catch (Exception)
			{
				paxControlFlags.isProcessingRspOver = true;
			}

		}
		/// <summary>
		/// Every send, including the ACK and NAK replies, restarts the timeout window measured in
		/// SerialPort_Received.
		/// </summary>
		private static void SerialPort_Sent(object sender, ZylSoft.Serial.DataEventArgs e)
		{

			lastTrxTime = DateTime.Now;
		}
		/// <summary>
		/// A line status of None is taken as the terminal being unplugged; any other status clears
		/// the flag.
		/// </summary>
		private static void SerialPort_LineStatusChanged(object sender, LineStatusEventArgs e)
		{
			if (e.LineStatus == SerialPortLineStatus.None)
				paxControlFlags.isDisconnected = true;
			else
				paxControlFlags.isDisconnected = false;
		}
		/// <summary>
		/// Shared failure exit for the ACK and response waits: reports "Terminal disconnected" and
		/// closes the port when the line dropped, otherwise reports errorMsg. Either way the busy
		/// flag is released, and it always returns false so callers can return its result.
		/// </summary>
		private static bool terminalDisconnectionErrorHandler(string errorMsg)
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
		/// Busy-waits for a handshake stage: mode 0 for the ACK, 1 for the final response, 2 for
		/// the end of response processing. The limit is compared with elapsed seconds. Modes 0 and
		/// 1 fail at once on disconnection; mode 2 instead cuts its limit to ten seconds from the
		/// start.
		/// </summary>
		private static bool waitTimeout(int what, int ms)
		{
			DateTime dt = DateTime.Now;
			
			while ((DateTime.Now - dt).TotalSeconds < ms)
			{
				if (paxControlFlags.isDisconnected && what == 0)
				{
					writeOnLog("Terminal disconnected while waiting ACK messages", true);
					return false;
				}
				else if (paxControlFlags.isDisconnected && what == 2)
				{
					ms = 10;
				}
				else if (paxControlFlags.isDisconnected && what == 1)
				{
					writeOnLog("Terminal disconnected while waiting response messages", true);
					return false;
				}
				// Pumps pending window messages on each pass so the UI stays responsive; this also
				// means another public method, such as PAX_CancelTransaction, can run while this
				// wait is in progress.
				Application.DoEvents();

				if (what == 0)
				{
					if (paxControlFlags.ackReceived)
						return true;
				}
				else if (what == 1)
				{
					if (paxControlFlags.rspReceived && paxControlFlags.isFinalMessage)
						return true;
				}
				else if (what == 2)
				{
					if (paxControlFlags.isProcessingRspOver)
						return true;
				}
				
			}
			return false;
		}

		/// <summary>
		/// Renders one key/value pair after trimming the value and removing NUL characters. DATA
		/// gives the key padded to 30 columns then ": value"; XML gives
		/// "&lt;BatchNo&gt;12&lt;/BatchNo&gt;", or "&lt;BatchNo/&gt;" when empty, with the value
		/// escaped; JSON gives "\"BatchNo\":\"12\"," with the comma dropped when isItEnd marks the
		/// last member.
		/// </summary>
		private static string buildTag(SupportedResponse responseType, string key, string value, bool isItEnd = false)
		{
			value = string.IsNullOrEmpty(value) ? string.Empty : value.Trim();
			value = value.Replace("\0", string.Empty);

			switch (responseType)
			{
				case SupportedResponse.XML:
					string xmlTag = "<" + key;
					xmlTag += string.IsNullOrEmpty(value) ? "/>" : ">" + System.Security.SecurityElement.Escape(value) + "</" + key + ">";
					return xmlTag;
				case SupportedResponse.JSON:
					string jsonTag = addDoubleQutation(key) + ":" + addDoubleQutation(value.Replace("\\", "\\\\").Replace("\"", "\\\""));
					return isItEnd ? jsonTag : jsonTag + ",";
				default:
					return key.PadRight(30, ' ') + ": " + value;
			}
		}

		/// <summary>
		/// Adds a newline after each piece only when formatResponse is configured, so the
		/// unformatted output is one continuous string.
		/// </summary>
		private static void handleFormatData(StringBuilder sb, string text)
		{
			if (RegistryHandler.dllSettings.formatResponse)
				sb.Append(text + "\n");
			else
				sb.Append(text);
		}

		/// <summary>
		/// Builds the caller-facing result from the current static fields in the chosen format.
		/// Shared header fields come first, then one of three bodies chosen by lastUsedTransaction:
		/// summary report, detail report, or a single transaction. Any exception is turned into a
		/// minimal response carrying ResponseCode 1 and the exception text.
		/// </summary>
		private static string buildResponse(SupportedResponse responseType)
		{
			StringBuilder response = new StringBuilder();
			bool isDcc = false;
			const string separator = "***********************************************";
			try
			{
				switch (responseType)
				{
					case SupportedResponse.XML:
						handleFormatData(response, "<?xml version=" + addDoubleQutation("1.0") + " encoding=" + addDoubleQutation("utf-16") + "?>");
						handleFormatData(response, "<Response xmlns:xsi=" + addDoubleQutation("http://www.w3.org/2001/XMLSchema-instance") + " xmlns:xsd=" + addDoubleQutation("http://www.w3.org/2001/XMLSchema") + ">");
						break;
					case SupportedResponse.JSON:
						handleFormatData(response, "{" + addDoubleQutation("Response") + ":{");
						break;
				}

				string trxDate = string.Empty;
				string trxTime = string.Empty;
				try
				{
					// Takes characters 6-7, 4-5 and 0-3 of the terminal's date-time, in that
					// order, for the date and characters 8-13 for the time. A value that is
					// missing or too short leaves both empty instead of failing the response.
					trxDate = PAX_TxnDateTime.Substring(6, 2) + PAX_TxnDateTime.Substring(4, 2) + PAX_TxnDateTime.Substring(0, 4);
					trxTime = PAX_TxnDateTime.Substring(8, 6);
				}
				catch (Exception)
				{
					trxDate = string.Empty;
					trxTime = string.Empty;
				}

				handleFormatData(response, buildTag(responseType, "TrxDate", trxDate));
				handleFormatData(response, buildTag(responseType, "TrxTime", trxTime));

				// Only the "WithResponse" report methods get report bodies; PAX_DetailReport and
				// PAX_DetailReportPrintOnly store a different name and fall into the
				// single-transaction body.
				bool isDetailReport = paxControlFlags.lastUsedTransaction == "PAX_DetailReportWithResponse";
				bool isSummaryReport = paxControlFlags.lastUsedTransaction == "PAX_SummaryReportWithResponse";

				// Report responses carry these per record instead, so they are left out of the
				// header.
				if (!isDetailReport && !isSummaryReport)
				{
					handleFormatData(response, buildTag(responseType, "RefrenceNumber", PAX_RefrenceNumber));
					handleFormatData(response, buildTag(responseType, "OrderId", PAX_OrderId));
				}
				handleFormatData(response, buildTag(responseType, "isMultiMerchantEnabled", PAX_IsMultiMerchantEnabled));
				handleFormatData(response, buildTag(responseType, "BatchNo", PAX_Batch));
				handleFormatData(response, buildTag(responseType, "ActionCode", PAX_ActionCode));
				handleFormatData(response, buildTag(responseType, "ResponseCode", PAX_ResponseCode));
				handleFormatData(response, buildTag(responseType, "ResponseDesc", PAX_ResponseMsg));
				handleFormatData(response, buildTag(responseType, "ErrorCode", PAX_ErrorCode));
				handleFormatData(response, buildTag(responseType, "ErrorDescription", PAX_ErrorDescription));
				handleFormatData(response, buildTag(responseType, "APPVersion", PAX_POS_Version));

				if (isSummaryReport)
				{
					handleFormatData(response, buildTag(responseType, "MID", PAX_MID));
					handleFormatData(response, buildTag(responseType, "TID", PAX_TID));
					handleFormatData(response, buildTag(responseType, "MerchantName", PAX_MerchantName));
					handleFormatData(response, buildTag(responseType, "MerchantAddress1", PAX_MerchantAddressL1));
					handleFormatData(response, buildTag(responseType, "MerchantAddress2", PAX_MerchantAddressL2));
					handleFormatData(response, buildTag(responseType, "MerchantAddress3", PAX_MerchantAddressL3));

					switch (responseType)
					{
						case SupportedResponse.XML:
							handleFormatData(response, "<SummaryReport><Transactions>");
							break;
						case SupportedResponse.JSON:
							handleFormatData(response, addDoubleQutation("SummaryReport") + ": { " + addDoubleQutation("Trasactions") + " : [ ");
							break;
						default:
							handleFormatData(response, "*******  Begin of SummaryReport ***********");
							break;
					}

					// Walks scheme names in order. Each name except "GRAND TOTAL" consumes
					// transaction-type rows from typeIndex up to and including its "NET TOTAL"
					// row; countIndex advances only on rows that are not net totals, because those
					// rows have no count of their own.
					if (PAX_CardNameList.Count > 1)
					{
						int typeIndex = 0;
						int countIndex = 0;
						for (int cardIndex = 0; cardIndex < PAX_CardNameList.Count; cardIndex++)
						{
							if (PAX_CardNameList[cardIndex] != "GRAND TOTAL")
							{
								for (int i = typeIndex; i < PAX_TransactionTypeDetail.Count; i++)
								{
									switch (responseType)
									{
										case SupportedResponse.XML:
											handleFormatData(response, "<Transaction>");
											break;
										case SupportedResponse.JSON:
											handleFormatData(response, "{");
											break;
										default:
											handleFormatData(response, separator);
											break;
									}

									handleFormatData(response, buildTag(responseType, "SchemeName", PAX_CardNameList[cardIndex]));
									handleFormatData(response, buildTag(responseType, "TransactionType", PAX_TransactionTypeDetail[i]));
									if (PAX_TransactionTypeDetail[i] != "NET TOTAL")
									{
										handleFormatData(response, buildTag(responseType, "NoOfTransactions", PAX_TotalCountSummary[countIndex]));
										countIndex++;
									}
									// Amounts are indexed by row, counts by countIndex, so the two
									// lists advance at different rates.
									handleFormatData(response, buildTag(responseType, "TotalAmount", PAX_TotalAmountSummary[i], true));

									switch (responseType)
									{
										case SupportedResponse.XML:
											handleFormatData(response, "</Transaction>");
											break;
										case SupportedResponse.JSON:
											if (i == PAX_TransactionTypeDetail.Count - 4)
												handleFormatData(response, "}");
											else
												handleFormatData(response, "},");
											break;
										case SupportedResponse.DATA:
											handleFormatData(response, separator);
											break;
									}

									typeIndex++;
									if (PAX_TransactionTypeDetail[i] == "NET TOTAL")
										break;
								}
							}
							else
							{
								// The "GRAND TOTAL" entry switches from the per-scheme array to a
								// totals object.
								switch (responseType)
								{
									case SupportedResponse.XML:
										handleFormatData(response, "</Transactions><Totals>");
										break;
									case SupportedResponse.JSON:
										handleFormatData(response, "]," + addDoubleQutation("Totals") + ": {");
										break;
									default:
										handleFormatData(response, separator);
										break;
								}

								handleFormatData(response, buildTag(responseType, "Description", PAX_CardNameList[cardIndex]));
								// The grand total reads three consecutive amount entries after the
								// last scheme row: debit, credit and net.
								handleFormatData(response, buildTag(responseType, "Debit", PAX_TotalAmountSummary[typeIndex]));
								handleFormatData(response, buildTag(responseType, "Credit", PAX_TotalAmountSummary[typeIndex + 1]));
								handleFormatData(response, buildTag(responseType, "NetTotal", PAX_TotalAmountSummary[typeIndex + 2], true));

								switch (responseType)
								{
									case SupportedResponse.XML:
										handleFormatData(response, "</Totals>");
										break;
									case SupportedResponse.JSON:
										handleFormatData(response, "}");
										break;
									case SupportedResponse.DATA:
										handleFormatData(response, separator);
										break;
								}
							}
						}
					}

					// Second section: one block per entry in the credit-count list, pairing
					// entries of the debit, credit, count and amount lists that share the same
					// index.
					for (int i = 0; i < PAX_TotalCrCountSummary.Count; i++)
					{
						switch (responseType)
						{
							case SupportedResponse.XML:
								handleFormatData(response, "<Transaction>");
								break;
							case SupportedResponse.JSON:
								handleFormatData(response, "{");
								break;
							case SupportedResponse.DATA:
								handleFormatData(response, "**********  Transaction    **************");
								break;
						}

						handleFormatData(response, buildTag(responseType, "CardName", PAX_CardNameList[i]));
						handleFormatData(response, buildTag(responseType, "DebitQty", PAX_TotalDbCountSummary[i]));
						handleFormatData(response, buildTag(responseType, "DebitAmount", PAX_TotalDbAmountSummary[i]));
						handleFormatData(response, buildTag(responseType, "CreditQty", PAX_TotalCrCountSummary[i]));
						handleFormatData(response, buildTag(responseType, "CreditAmount", PAX_TotalCrAmountSummary[i]));
						handleFormatData(response, buildTag(responseType, "TotalQty", PAX_TotalCountSummary[i]));
						handleFormatData(response, buildTag(responseType, "TotalValue", PAX_TotalAmountSummary[i], true));

						switch (responseType)
						{
							case SupportedResponse.XML:
								handleFormatData(response, "</Transaction>");
								break;
							case SupportedResponse.JSON:
								// In JSON the last block gets no trailing comma so the array stays
								// valid.
								if (i == PAX_TotalCrCountSummary.Count - 1)
									handleFormatData(response, "}");
								else
									handleFormatData(response, "},");
								break;
							default:
								handleFormatData(response, "**********  Transaction End **************");
								break;
						}
					}

					switch (responseType)
					{
						case SupportedResponse.XML:
							handleFormatData(response, "</SummaryReport>");
							break;
						case SupportedResponse.JSON:
							handleFormatData(response, "} ");
							break;
						default:
							handleFormatData(response, "*******  end of SummaryReport ***********");
							break;
					}
				}
				else if (isDetailReport)
				{
					// With a single terminal the TID, MID and merchant name go in the header; with
					// several, each item carries its own further down.
					if (PAX_TIDList.Count == 1)
					{
						handleFormatData(response, buildTag(responseType, "TID", PAX_TID));
						handleFormatData(response, buildTag(responseType, "MID", PAX_MID));
						handleFormatData(response, buildTag(responseType, "MerchantName", PAX_MerchantName));
					}
					handleFormatData(response, buildTag(responseType, "MerchantAddress1", PAX_MerchantAddressL1));
					handleFormatData(response, buildTag(responseType, "MerchantAddress2", PAX_MerchantAddressL2));
					handleFormatData(response, buildTag(responseType, "MerchantAddress3", PAX_MerchantAddressL3));

					switch (responseType)
					{
						case SupportedResponse.XML:
							handleFormatData(response, "<TrxDetails>");
							break;
						case SupportedResponse.JSON:
							handleFormatData(response, addDoubleQutation("TrxDetails") + ": [");
							break;
					}

					// One item per terminal invoice received; the other detail lists are read at
					// the same index, so a missing entry in a list accessed without a fallback
					// throws and produces the error response.
					for (int i = 0; i < PAX_PosInvoiceDetail.Count; i++)
					{
						switch (responseType)
						{
							case SupportedResponse.XML:
								handleFormatData(response, "<TrxItem>");
								break;
							case SupportedResponse.JSON:
								handleFormatData(response, "{");
								break;
							case SupportedResponse.DATA:
								handleFormatData(response, "************ Transactoin Detail ******************");
								break;
						}

						handleFormatData(response, buildTag(responseType, "TrxNo", PAX_PosInvoiceDetail[i]));
						handleFormatData(response, buildTag(responseType, "CardName", PAX_CardNameList[i]));
						handleFormatData(response, buildTag(responseType, "TrxrequiredField", PAX_TransactionTypeDetail[i]));

						// Reformats positions 6-7, 4-5, 0-3 and 8-9, 10-11, 12-13 of the raw value
						// into "dd-MM-yyyy HH:mm:ss".
						string rawDateTime = PAX_TxnDateTimeDetail[i];
						string trxDateTime = rawDateTime.Substring(6, 2) + "-" + rawDateTime.Substring(4, 2) + "-" + rawDateTime.Substring(0, 4);
						trxDateTime = trxDateTime + " " + rawDateTime.Substring(8, 2) + ":" + rawDateTime.Substring(10, 2) + ":" + rawDateTime.Substring(12, 2);
						handleFormatData(response, buildTag(responseType, "TrxDateTime", trxDateTime));

						handleFormatData(response, buildTag(responseType, "MaskedCardNo", PAX_CardNumberDetail[i]));
						handleFormatData(response, buildTag(responseType, "CardExpiryDate", PAX_ExpiryDetail[i]));
						handleFormatData(response, buildTag(responseType, "CardHolderVerf", PAX_CardHolderVerfDetail[i]));
						handleFormatData(response, buildTag(responseType, "TrxAmount", PAX_TxnAmountDetail[i]));
						handleFormatData(response, buildTag(responseType, "Currency", PAX_CurrencyDetail[i]));
						handleFormatData(response, buildTag(responseType, "AuthCode", PAX_AuthCodeDetail[i]));

						// Where the list has no entry at this index, the catch falls back to the
						// single value received for the whole report.
						try
						{
							handleFormatData(response, buildTag(responseType, "RefrenceNumber", PAX_RefrenceNumberList[i].Trim()));
						}
						catch (Exception)
						{
							handleFormatData(response, buildTag(responseType, "RefrenceNumber", PAX_RefrenceNumber.Trim()));
						}
						try
						{
							handleFormatData(response, buildTag(responseType, "OrderId", PAX_OrderIdList[i].Trim()));
						}
						catch (Exception)
						{
							handleFormatData(response, buildTag(responseType, "OrderId", PAX_OrderId.Trim()));
						}
						try
						{
							handleFormatData(response, buildTag(responseType, "RRN", PAX_RRNDetail[i]));
						}
						catch (Exception)
						{
							handleFormatData(response, buildTag(responseType, "RRN", PAX_RRN));
						}
						try
						{
							// These per-item merchant fields are written only when more than one
							// TID was received.
							if (PAX_TIDList.Count > 1)
								handleFormatData(response, buildTag(responseType, "MID", PAX_MIDList[i]));
						}
						catch (Exception)
						{
							handleFormatData(response, buildTag(responseType, "MID", PAX_MID));
						}
						try
						{
							if (PAX_TIDList.Count > 1)
								handleFormatData(response, buildTag(responseType, "TID", PAX_TIDList[i]));
						}
						catch (Exception)
						{
							handleFormatData(response, buildTag(responseType, "TID", PAX_TID));
						}
						try
						{
							if (PAX_TIDList.Count > 1)
								handleFormatData(response, buildTag(responseType, "Merchant Name", PAX_MerchantNameList[i]));
						}
						catch (Exception)
						{
							handleFormatData(response, buildTag(responseType, "Merchant Name", PAX_MerchantName));
						}
						try
						{
							handleFormatData(response, buildTag(responseType, "ePosInvoice", PAX_eposInvoiceDetail[i], true));
						}
						catch (Exception)
						{
							handleFormatData(response, buildTag(responseType, "ePosInvoice", PAX_ePosInvoice, true));
						}

						switch (responseType)
						{
							case SupportedResponse.XML:
								handleFormatData(response, "</TrxItem>");
								break;
							case SupportedResponse.JSON:
								if (i == PAX_PosInvoiceDetail.Count - 1)
									handleFormatData(response, "}");
								else
									handleFormatData(response, "},");
								break;
							case SupportedResponse.DATA:
								handleFormatData(response, "********** End Transactoin Item ****************");
								break;
						}
					}

					switch (responseType)
					{
						case SupportedResponse.XML:
							handleFormatData(response, "</TrxDetails>");
							break;
						case SupportedResponse.JSON:
							handleFormatData(response, "]");
							break;
						default:
							handleFormatData(response, "********** End Transactoin Details ****************");
							break;
					}
				}
				else
				{
					handleFormatData(response, buildTag(responseType, "EDCTrxNo", PAX_ePosInvoice));
					handleFormatData(response, buildTag(responseType, "TrxrequiredField", PAX_TransactionType));
					handleFormatData(response, buildTag(responseType, "MID", PAX_MID));
					handleFormatData(response, buildTag(responseType, "TID", PAX_TID));
					handleFormatData(response, buildTag(responseType, "MerchantName", PAX_MerchantName));
					handleFormatData(response, buildTag(responseType, "MerchantAddress1", PAX_MerchantAddressL1));
					handleFormatData(response, buildTag(responseType, "MerchantAddress2", PAX_MerchantAddressL2));
					handleFormatData(response, buildTag(responseType, "MerchantAddress3", PAX_MerchantAddressL3));
					handleFormatData(response, buildTag(responseType, "CardName", PAX_CardName));
					handleFormatData(response, buildTag(responseType, "MaskedCardNo", PAX_CardNumber));
					handleFormatData(response, buildTag(responseType, "CardExpiryDate", PAX_Expiry));
					handleFormatData(response, buildTag(responseType, "CardHolderName", PAX_CardholderName));
					handleFormatData(response, buildTag(responseType, "CardHolderVerf", PAX_CardHolderVerf));
					handleFormatData(response, buildTag(responseType, "TrxAmount", PAX_TxnAmount));
					handleFormatData(response, buildTag(responseType, "Currency", PAX_Currency));
					try
					{
						// Status is the response message up to its first colon, so "APPROVED: 00"
						// gives "APPROVED"; without a colon IndexOf returns -1, Substring throws
						// and the whole message is used.
						handleFormatData(response, buildTag(responseType, "TrxStatus", PAX_ResponseMsg.Substring(0, PAX_ResponseMsg.IndexOf(":"))));
					}
					catch (Exception)
					{
						handleFormatData(response, buildTag(responseType, "TrxStatus", PAX_ResponseMsg));
					}
					handleFormatData(response, buildTag(responseType, "AuthCode", PAX_AuthCode));
					handleFormatData(response, buildTag(responseType, "EntryMode", PAX_EntryMode));
					handleFormatData(response, buildTag(responseType, "IsReversed", PAX_IsReversed));
					handleFormatData(response, buildTag(responseType, "IsEPP", PAX_IsEpp));

					// DCC details follow only when the terminal sent "01" in tag 6F60.
					isDcc = PAX_IsDCC == "01";

					handleFormatData(response, buildTag(responseType, "OSVersion", PAX_OS_Version));
					handleFormatData(response, buildTag(responseType, "EMVVersion", PAX_EMV_Version));
					handleFormatData(response, buildTag(responseType, "APPLabel", PAX_EmvLabel));
					handleFormatData(response, buildTag(responseType, "RRN", PAX_RRN));
					handleFormatData(response, buildTag(responseType, "EMVAID", PAX_EmvAid));
					handleFormatData(response, buildTag(responseType, "EMVTVR", PAX_EmvTVR));
					handleFormatData(response, buildTag(responseType, "EMVTSI", PAX_EmvTSI));
					handleFormatData(response, buildTag(responseType, "EMVAC", PAX_EmvAC));
					// ACInfo closes the JSON object unless a DCC block follows it, keeping commas
					// valid either way.
					handleFormatData(response, buildTag(responseType, "ACInfo", PAX_ACInfo, !isDcc));

					if (isDcc)
					{
						switch (responseType)
						{
							case SupportedResponse.XML:
								handleFormatData(response, "<DCCResponse>");
								handleFormatData(response, "<DCC_Details>");
								break;
							case SupportedResponse.JSON:
								handleFormatData(response, addDoubleQutation("DCCResponse") + ": {");
								handleFormatData(response, addDoubleQutation("DCC_Details") + ": {");
								break;
						}

						handleFormatData(response, buildTag(responseType, "DCC_ForCurrency", PAX_CHCurr));
						// The foreign amount is left-padded with zeros to twelve digits.
						handleFormatData(response, buildTag(responseType, "DCC_Amount", PAX_CHAmount.PadLeft(12, '0')));
						handleFormatData(response, buildTag(responseType, "DCC_Local_Curr", PAX_Currency));
						handleFormatData(response, buildTag(responseType, "DCC_Local_Amt", PAX_TxnAmount));
						handleFormatData(response, buildTag(responseType, "DCC_Exchange_Rate", PAX_CHExchange));
						handleFormatData(response, buildTag(responseType, "DCC_MarkUp", PAX_CHMarkup, true));

						switch (responseType)
						{
							case SupportedResponse.XML:
								handleFormatData(response, "</DCC_Details></DCCResponse>");
								break;
							case SupportedResponse.JSON:
								handleFormatData(response, "} }");
								break;
						}
					}
				}

				switch (responseType)
				{
					case SupportedResponse.XML:
						handleFormatData(response, "</Response>");
						break;
					case SupportedResponse.JSON:
						handleFormatData(response, "}}");
						break;
				}
				return response.ToString();
			}
			catch (Exception ex)
			{
				// The error response is built from scratch so a partly written body is never
				// returned.
				StringBuilder errorResponse = new StringBuilder();
				switch (responseType)
				{
					case SupportedResponse.XML:
						handleFormatData(errorResponse, "<?xml version=" + addDoubleQutation("1.0") + " encoding=" + addDoubleQutation("utf-16") + "?>");
						handleFormatData(errorResponse, "<Response xmlns:xsi=" + addDoubleQutation("http://www.w3.org/2001/XMLSchema-instance") + " xmlns:xsd=" + addDoubleQutation("http://www.w3.org/2001/XMLSchema") + ">");
						break;
					case SupportedResponse.JSON:
						handleFormatData(errorResponse, "{" + addDoubleQutation("Response") + ":{");
						break;
				}

				handleFormatData(errorResponse, buildTag(responseType, "ResponseCode", "1"));
				handleFormatData(errorResponse, buildTag(responseType, "ResponseDesc", ex.Message, true));

				switch (responseType)
				{
					case SupportedResponse.XML:
						handleFormatData(errorResponse, "</Response>");
						break;
					case SupportedResponse.JSON:
						handleFormatData(errorResponse, "}}");
						break;
				}
				return errorResponse.ToString();
			}
		}
		#endregion

		#region Secondary Methods

		/// <summary>
		/// Runs one request end to end and returns true once the exchange finishes, whatever the
		/// terminal decided; the outcome is read from PAX_ActionCode and the other fields. Order
		/// matters: busy and cancel rules, buffer clearing, clearFields, validation, port opening,
		/// building and framing, resetting flags, sending, then waiting for ACK, the final response
		/// and the end of processing.
		/// </summary>
		private static bool coreFunction(string requestedFunctionName, string tranRequiredCode, List<RequiredFielsStruct> fieldsToCheck)
		{
			// Recorded before the busy check; a cancel never overwrites it, so the cancel logic
			// still sees the name of the running transaction.
			if (tranRequiredCode != ePOS_CANCEL && !paxControlFlags.transInProcess)
				paxControlFlags.lastUsedTransaction = requestedFunctionName;

			requestedFunctionName = requestedFunctionName.Replace("PAX_", "");
			// A second non-cancel request while one is running is refused and logged without
			// changing any result fields.
			if (paxControlFlags.transInProcess && tranRequiredCode != ePOS_CANCEL)
			{
				writeOnLog("Trying to perform a " + requestedFunctionName + " transaction while another in process, exit function.", true);
				return false;
			}
			else
			{
				if (tranRequiredCode != ePOS_CANCEL)
				{
					paxControlFlags.transInProcess = true;
					paxControlFlags.isItCancelTrans = false;
				}
				else
				{
					// Cancel rules: a repeated cancel returns true without sending, only a running
					// PAX_Sale can be cancelled, and with nothing running an informational message
					// is recorded.
					if (paxControlFlags.transInProcess && paxControlFlags.isItCancelTrans)
					{
						writeOnLog("Previous cancel command alreay sent",true);
						return true;
					}
					else if (paxControlFlags.transInProcess)
					{
						if (paxControlFlags.lastUsedTransaction != "PAX_Sale")
						{
							writeOnLog("For now cancel command only allowed for sale trasaction.",true);
							return true;
						}
						// Releasing the busy flag lets the sale's final wait loop exit while the
						// cancel frame goes out.
						paxControlFlags.transInProcess = false;
						paxControlFlags.isItCancelTrans = true;
					}
					else
					{
						ePOSErrorMessage($"No transaction to cancel, exit",false, requestedFunctionName);
						return true;
					}
				}

				// Buffers are kept for a cancel so the running sale's unread data is not
				// discarded.
				if (tranRequiredCode != ePOS_CANCEL)
				{
					serialPort.ClearInputBuffer();
					serialPort.ClearOutputBuffer();
				}

				paxControlFlags.isFinalMessage = false;
				// Must run before validation: it keeps the listed inputs but empties everything
				// else, including all results from the previous call.
				clearFields(fieldsToCheck);
				Byte[] dataToSend = new Byte[1024];
				writeOnLog("Core Function : " + requestedFunctionName);
				try
				{

					if (!isAllRequiredFieldsOk(fieldsToCheck))
					{
						writeOnLog("Some required fields are missing, function will exit",true);
						paxControlFlags.transInProcess = false;
						return false;
					}
					else
					{
						writeOnLog("All required fields are ok, proceed with the request");
						// With Bluetooth enabled in the settings, the request is not sent and the
						// call returns false without setting a message.
						if (!RegistryHandler.dllSettings.enablebluetooth)
						{
							if (!openPort(requestedFunctionName))
							{
								paxControlFlags.transInProcess = false;
								return false;
							}
						}
						else
						{
							paxControlFlags.transInProcess = false;

							return false;
						}
					}
					int index = 0;

					// The command field always comes first, then the listed fields in list order.
					buildTransactionRequestHeader(ref index, dataToSend, tranRequiredCode);
					string tmpData = string.Empty;
					foreach (var i in fieldsToCheck)
					{
						switch (i.requiredField)
						{
							case RequiredFields.invoice:
								buildTransactionRequestFields(ref index, dataToSend, VAR_ePosInvoice, PAX_ePosInvoice);
								break;
							case RequiredFields.amount:
								// Amounts go as twelve digits packed into six bytes, so "1250" is
								// sent as 00 00 00 00 12 50.
								tmpData = PAX_TxnAmount.Trim().PadLeft(12, '0');
								buildTransactionRequestFields(ref index, dataToSend, VAR_TxnAmount, tmpData, false, true);
								break;
							case RequiredFields.extraAmount:
								tmpData = PAX_ExtraAmount.Trim().PadLeft(12, '0');
								buildTransactionRequestFields(ref index, dataToSend, VAR_ExtraAmount, tmpData, false, true);
								break;
							case RequiredFields.terminalIndex:
								buildTransactionRequestFields(ref index, dataToSend, VAR_TerminalIndex, PAX_TerminalIndex);
								break;
							case RequiredFields.rrn:
								// An empty RRN or terminal invoice is skipped entirely with
								// continue rather than sent as an empty field.
								if (string.IsNullOrEmpty(PAX_RRN)) continue;
								tmpData = PAX_RRN.Trim().PadLeft(12, '0');
								buildTransactionRequestFields(ref index, dataToSend, VAR_RRN, PAX_RRN);
								break;
							case RequiredFields.terminalInvoice:
								if (string.IsNullOrEmpty(PAX_PosInvoice)) continue;
								// The terminal invoice goes as six digits packed into three bytes.
								tmpData = PAX_PosInvoice.Trim().PadLeft(6, '0');
								buildTransactionRequestFields(ref index, dataToSend, VAR_PosInvoice, tmpData, false, true);
								break;
							case RequiredFields.additionalData:
								buildTransactionRequestFields(ref index, dataToSend, VAR_AddData, PAX_AddData);
								break;
							case RequiredFields.functionCode:
								buildTransactionRequestFields(ref index, dataToSend, VAR_FunctionCode, PAX_FunctionCode);
								break;
							case RequiredFields.genericField1:
								buildTransactionRequestFields(ref index, dataToSend, VAR_GenericField1, PAX_GenericField1);
								break;
							case RequiredFields.genericField2:
								buildTransactionRequestFields(ref index, dataToSend, VAR_GenericField2, PAX_GenericField2);
								break;
							case RequiredFields.genericField3:
								buildTransactionRequestFields(ref index, dataToSend, VAR_GenericField3, PAX_GenericField3);
								break;
							case RequiredFields.genericField4:
								buildTransactionRequestFields(ref index, dataToSend, VAR_GenericField4, PAX_GenericField4);
								break;
							case RequiredFields.genericField5:
								buildTransactionRequestFields(ref index, dataToSend, VAR_GenericField5, PAX_GenericField5);
								break;
							case RequiredFields.uniqueNumber:
								buildTransactionRequestFields(ref index, dataToSend, VAR_UniqueNum, PAX_UniqueNum);
								break;
							case RequiredFields.cardNumber:
								// Card numbers are packed two digits per byte, so an odd digit
								// count gets a leading zero: 15 digits become 16 and eight bytes.
								tmpData = PAX_CardNumber.Trim();
								if (tmpData.Length % 2 == 1)
									tmpData = tmpData.PadLeft(tmpData.Length + 1, '0');
								buildTransactionRequestFields(ref index, dataToSend, VAR_CardNumber, tmpData, false, true);
								break;
							case RequiredFields.expiryDate:
								tmpData = PAX_Expiry.Trim();
								buildTransactionRequestFields(ref index, dataToSend, VAR_Expiry, tmpData, false, true);
								break;
							case RequiredFields.authCode:
								tmpData = PAX_AuthCode.Trim().PadLeft(6, '0');
								buildTransactionRequestFields(ref index, dataToSend, VAR_AuthCode, PAX_AuthCode);
								break;
							case RequiredFields.activityType:
								buildTransactionRequestFields(ref index, dataToSend, VAR_ActivityType, PAX_ActivityType, false, false, true);
								break;
							case RequiredFields.originalUniqueNumber:
								buildTransactionRequestFields(ref index, dataToSend, VAR_OrgUniqueNum, PAX_OrgUniqueNum);
								break;
							case RequiredFields.schemeType:
								buildTransactionRequestFields(ref index, dataToSend, VAR_SchemeType, PAX_SchemeType, false, false, true);
								break;
							case RequiredFields.cardEntry:
								buildTransactionRequestFields(ref index, dataToSend, VAR_EntryMode, PAX_EntryMode, false, false, true);
								break;


                            // Optional newer fields are only sent when the caller set a value.
                            case RequiredFields.merchantId:
                                if(string.IsNullOrEmpty(PAX_MerchantId))
                                {
                                    break;
                                }
                                    buildTransactionRequestFields(ref index, dataToSend, VAR_MerchantId, PAX_MerchantId);
                                break;

                            case RequiredFields.controlCardType:
                                if (string.IsNullOrEmpty(PAX_controlCardType))
                                {
                                    break;
                                }

                                buildTransactionRequestFields(ref index, dataToSend, VAR_controlCardType, PAX_controlCardType);
                                break;

                            case RequiredFields.reqEntryMode:
                                
                                if (string.IsNullOrEmpty(PAX_ReqEntryMode))
                                {
                                    break;
                                }

                                buildTransactionRequestFields(ref index, dataToSend, VAR_ReqEntryMode, PAX_ReqEntryMode);
                                break;

                            case RequiredFields.refrenceNumber:

                                if (string.IsNullOrEmpty(PAX_RefrenceNumber))
                                {
                                    break;
                                }




                                buildTransactionRequestFields(ref index, dataToSend, VAR_RefrenceNumber, PAX_RefrenceNumber);
                                break;


                            case RequiredFields.orderId:
                                if (string.IsNullOrEmpty(PAX_OrderId))
                                {
                                    break;
                                }




                                buildTransactionRequestFields(ref index, dataToSend, VAR_OrderId, PAX_OrderId);
                            break;
                            
                            
                            default:
								break;
						}
					}

					// Appends the stamp and wraps the body; index then holds the full frame
					// length, and only that many bytes are sent.
					dataToSend = buildEntireMessageForSending(dataToSend, ref index);
					Byte[] dataToSendP = new byte[index];
					Array.Copy(dataToSend, dataToSendP, index);

					// Flags are reset just before sending so an ACK or reply left over from an
					// earlier exchange cannot satisfy the new waits.
					paxControlFlags.ackReceived = false;
					paxControlFlags.rspReceived = false;
					paxControlFlags.transInProcess = true;


					writeOnLog("Sending message to terminal", dataToSendP, dataToSendP.Length);

					if (!paxControlFlags.isDisconnected)
					{
						serialPort.SendByteArray(dataToSendP);
						writeOnLog("Waiting ack message from temrinal ");

					}
					else
					{
						ePOSErrorMessage("Connection with the terminal has been interupted, exit transaction");
						paxControlFlags.transInProcess = false;
						return false;
					}
					// Waits up to ackTimeout seconds for the terminal's ACK.
					if (!waitTimeout(0, RegistryHandler.dllSettings.ackTimeout))
					{
						return terminalDisconnectionErrorHandler("Terminal didn't respond to our request, acknowledgement messgae was not recieved from the terminal");						
					}

					// Then waits up to txnTimeout seconds for the final message; intermediate
					// messages raise dataReceived but keep this wait going.
					if (!waitTimeout(1, RegistryHandler.dllSettings.txnTimeout))
					{
						return terminalDisconnectionErrorHandler("Request Timeout");
					}

					// The final frame may still be being decoded; this spins until that ends, the
					// line drops or the busy flag is released by a cancel or PAX_ClearBuffer.
					while (!paxControlFlags.isProcessingRspOver && !paxControlFlags.isDisconnected && paxControlFlags.transInProcess)
						Application.DoEvents();
					// The busy flag is released only after the final message has been seen.
					if (paxControlFlags.isFinalMessage)
						paxControlFlags.transInProcess = false;
					return true;
				}

				catch (Exception e1)
				{
					// Any exception while building or sending becomes the call's result and
					// releases the busy flag.
					ePOSErrorMessage(e1.Message, true, requestedFunctionName);
					paxControlFlags.transInProcess = false;
					return false;
				}

			}
		}
		/// <summary>
		/// Decodes one reply body into the static fields. Each field is TAG, a tag number byte, a
		/// length byte and that many value bytes; the tag number is written in decimal after "6F",
		/// so byte 0x0C becomes "6F12". After all fields, the 6F40 stamp is verified and the
		/// final-message and mirror handling run.
		/// </summary>
		private static Boolean resposeDataUnPack(Byte[] Rx, int RxLen)
		{
			lock (LOCK)
			{
				
				int index = 0;
				int readLength = 0;
				string temp = string.Empty;
				string receivedData = string.Empty;
				string messageId = string.Empty;
				string signField = string.Empty;
				bool receivedTag66 = false;

                writeOnLog("Unpacking received message");
                
                try
				{
					index = 0;
					while (index < RxLen)
					{
						readLength = 0;
						receivedData = string.Empty;
						temp = string.Empty;
						// Any byte other than TAG at a field boundary rejects the whole message as
						// invalid terminal data.
						if (Rx[index] == TAG)
						{
							byteArrayToString(Rx, index, ref messageId, 1);
							index++;

							// Decimal tag numbers below 10 get a leading zero, so byte 0x05 gives
							// "6F05" and byte 0x42 gives "6F66".
							if (Rx[index] <= 0x09)
							{
								messageId = messageId + "0" + Rx[index].ToString();
								index++;
							}
							else
							{
								messageId = messageId + Rx[index].ToString();
								index++;
							}


							byteArrayToString(Rx, index, ref temp, 1);
							index++;
							// The length byte is read through its hex text; the value is then kept
							// as a hex string of that many bytes and each case decides how to
							// decode it.
							readLength = Convert.ToInt32(temp, 16);
							byteArrayToString(Rx, index, ref receivedData, readLength);
							index += readLength;


                            switch (messageId)
							{
								// List-backed tags append every occurrence, so a report with many
								// records keeps them all, while the scalar keeps the newest value
								// for single-transaction use.
								case "6F01":
									PAX_ePosInvoice = encodeBytes(receivedData);
									writeOnLog("6F01", receivedData, PAX_ePosInvoice);
                                    PAX_eposInvoiceDetail.Add(PAX_ePosInvoice);
                                    if (paxControlFlags.lastUsedTransaction != "PAX_DetailReportWithResponse")
                                        PAX_ePosInvoice = PAX_eposInvoiceDetail[PAX_eposInvoiceDetail.Count - 1];

                                    writeOnLog("6F01", receivedData, PAX_ePosInvoice);
                                    break;
								case "6F02":
									// Packed numbers arrive as hex digits with leading zeros
									// removed: bytes 00 00 00 00 12 50 become "1250".
									PAX_TxnAmount = receivedData.TrimStart(new char[] { '0' });
									PAX_TxnAmountDetail.Add(PAX_TxnAmount);
                                    if (paxControlFlags.lastUsedTransaction != "PAX_DetailReportWithResponse")
                                        PAX_TxnAmount = PAX_TxnAmountDetail[PAX_TxnAmountDetail.Count - 1];

                                    writeOnLog("6F02", receivedData, PAX_TxnAmount);
									break;
								case "6F03":
									PAX_ExtraAmount = receivedData.TrimStart(new char[] { '0' });
									writeOnLog("6F03", receivedData, PAX_ExtraAmount);
									break;
								case "6F04":
									PAX_CardholderName = encodeBytes(receivedData);
									writeOnLog("6F04", receivedData, PAX_CardholderName);
									break;
								case "6F05":
									// Card numbers come packed with F as filler: leading Fs are
									// removed, a single trailing F pad is dropped and masked
									// digits become asterisks, so "123456FFFFFF7890" reads
									// "123456******7890".
									PAX_CardNumber = receivedData.TrimStart(new char[] { 'F' });
                                    if (PAX_CardNumber.Length > 0)
                                    {
                                        string lastChar = PAX_CardNumber.Substring(PAX_CardNumber.Length - 1);
                                        if (lastChar == "F")
                                            PAX_CardNumber = PAX_CardNumber.Substring(0, PAX_CardNumber.Length - 1);
                                        PAX_CardNumber = PAX_CardNumber.Replace("F", "*");
                                        
                                        PAX_CardNumberDetail.Add(PAX_CardNumber);
                                        if (paxControlFlags.lastUsedTransaction != "PAX_DetailReportWithResponse")
                                            PAX_CardNumber = PAX_CardNumberDetail[PAX_CardNumberDetail.Count - 1];
                                    }
                                    writeOnLog("6F05", receivedData, PAX_CardNumber);
									break;
								case "6F06":
									PAX_PosInvoice = receivedData.TrimStart(new char[] { '0' });
									PAX_PosInvoiceDetail.Add(PAX_PosInvoice);
                                    

                                    if (paxControlFlags.lastUsedTransaction != "PAX_DetailReportWithResponse")
                                        PAX_PosInvoice = PAX_PosInvoiceDetail[PAX_PosInvoiceDetail.Count - 1];

                                    writeOnLog("6F06", receivedData, PAX_PosInvoice);
									break;
								case "6F07":
									PAX_CardName = encodeBytes(receivedData);
                                    PAX_CardNameList.Add(PAX_CardName);
                                    if (paxControlFlags.lastUsedTransaction != "PAX_DetailReportWithResponse"
                                        && paxControlFlags.lastUsedTransaction != "PAX_SummaryReportWithResponse")
                                        PAX_CardName = PAX_CardNameList[PAX_CardNameList.Count - 1];

                                    writeOnLog("6F07", receivedData, PAX_CardName);
									break;
								case "6F08":
									PAX_EntryMode = receivedData.TrimStart(new char[] { '0' });
									writeOnLog("6F08", receivedData, PAX_EntryMode);
									break;
								case "6F09":
									PAX_SignRequired = encodeBytes(receivedData);
									writeOnLog("6F09", receivedData, PAX_SignRequired);
									break;
								case "6F10":
									PAX_ActionCode = receivedData.TrimStart(new char[] { '0' });
									writeOnLog("6F10", receivedData, PAX_ActionCode);
									break;
								case "6F11":
									PAX_ResponseMsg = encodeBytes(receivedData);
									writeOnLog("6F11", receivedData, PAX_ResponseMsg);
									break;
								case "6F12":
									// For these tags the scalar always holds the first value
									// received, not the latest.
									PAX_AuthCodeDetail.Add(encodeBytes(receivedData));
									PAX_AuthCode = PAX_AuthCodeDetail[0];
									writeOnLog("6F12", receivedData, PAX_AuthCode);
									break;
								case "6F13":
									PAX_TxnDateTimeDetail.Add(receivedData);
									PAX_TxnDateTime = PAX_TxnDateTimeDetail[0];
									writeOnLog("6F13", receivedData, PAX_TxnDateTime);
									break;
								case "6F14":
									PAX_EmvLabel = encodeBytes(receivedData);
									writeOnLog("6F14", receivedData, PAX_EmvLabel);
									break;
								case "6F15":
									PAX_EmvAid = receivedData;
									writeOnLog("6F15", receivedData, PAX_EmvAid);
									break;
								case "6F16":
									PAX_EmvTVR = receivedData;
									writeOnLog("6F16", receivedData, PAX_EmvTVR);
									break;
								case "6F17":
									PAX_EmvTSI = receivedData;
									writeOnLog("6F17", receivedData, PAX_EmvTSI);
									break;
								case "6F18":
									PAX_EmvAC = receivedData;
									writeOnLog("6F18", receivedData, PAX_EmvAC);
									break;
								case "6F19":
                                   
									PAX_TotalDbCountSummary.Add(receivedData.TrimStart(new char[] { '0' }));
									PAX_TotalDbCount = PAX_TotalDbCountSummary[0];
									writeOnLog("6F19", receivedData, PAX_TotalDbCount);
									break;
								case "6F20":
									PAX_TotalCrCountSummary.Add(receivedData.TrimStart(new char[] { '0' }));
									PAX_TotalCrCount = PAX_TotalCrCountSummary[0];
									writeOnLog("6F20", receivedData, PAX_TotalCrCount);
									break;
								case "6F21":
									PAX_TotalDbAmountSummary.Add(receivedData.TrimStart(new char[] { '0' }));
									PAX_TotalDbAmount = PAX_TotalDbAmountSummary[0];
									writeOnLog("6F21", receivedData, PAX_TotalDbAmount);
									break;
								case "6F22":
									PAX_TotalCrAmountSummary.Add(receivedData.TrimStart(new char[] { '0' }));
									PAX_TotalCrAmount = PAX_TotalCrAmountSummary[0];
									writeOnLog("6F22", receivedData, PAX_TotalCrAmount);
									break;
								case "6F23":
									PAX_RRN = encodeBytes(receivedData);
                                    PAX_RRNDetail.Add(PAX_RRN);
                                    if (paxControlFlags.lastUsedTransaction != "PAX_DetailReportWithResponse")
                                        PAX_RRN = PAX_RRNDetail[PAX_RRNDetail.Count - 1];
                                    writeOnLog("6F02", receivedData, PAX_RRN);
									break;
								case "6F24":
									PAX_TID =encodeBytes(receivedData);
                                    PAX_TIDList.Add(PAX_TID);
                                    if (paxControlFlags.lastUsedTransaction != "PAX_DetailReportWithResponse")
                                        PAX_TID = PAX_TIDList[PAX_TIDList.Count - 1];
                                    writeOnLog("6F24", receivedData, PAX_TID);
									break;
								case "6F25":
									PAX_Batch = receivedData.TrimStart(new char[] { '0' });
									writeOnLog("6F25", receivedData, PAX_Batch);
									break;
								case "6F26":
									PAX_MID= encodeBytes(receivedData);
									PAX_MIDList.Add(PAX_MID);
                                    if (paxControlFlags.lastUsedTransaction != "PAX_DetailReportWithResponse")
                                        PAX_MID = PAX_MIDList[PAX_MIDList.Count - 1];
                                    writeOnLog("6F26", receivedData, PAX_MID);
									break;
								case "6F27":
									PAX_CHCurr = encodeBytes(receivedData);
									writeOnLog("6F27", receivedData, PAX_CHCurr);
									break;
								case "6F28":
									PAX_CHCurrExp = receivedData.TrimStart(new char[] { '0' });
									writeOnLog("6F28", receivedData, PAX_CHCurrExp);
									break;
								case "6F29":
									PAX_CHAmount = encodeBytes(receivedData);
									writeOnLog("6F29", receivedData, PAX_CHAmount);
									break;
								case "6F30":
									PAX_CHExchange = encodeBytes(receivedData);
									writeOnLog("6F30", receivedData, PAX_CHExchange);
									break;
								case "6F31":
									PAX_CHMarkup = encodeBytes(receivedData);
									writeOnLog("6F31", receivedData, PAX_CHMarkup);
									break;
								case "6F38":
									PAX_Version = encodeBytes(receivedData);
									writeOnLog("6F38", receivedData, PAX_Version);
									break;
								case "6F39":
									PAX_Expiry = receivedData;
                                    PAX_ExpiryDetail.Add(PAX_Expiry);
                                    if (paxControlFlags.lastUsedTransaction != "PAX_DetailReportWithResponse")
                                        PAX_Expiry = PAX_ExpiryDetail[PAX_ExpiryDetail.Count - 1];
                                    writeOnLog("6F39", receivedData, PAX_Expiry);
									break;
								case "6F40":
									// Kept for the stamp check after the loop rather than stored
									// in a public field.
									signField = receivedData;
									writeOnLog("6F40", receivedData, signField);
									break;
								case "6F41":
									PAX_POS_Version = encodeBytes(receivedData);
									writeOnLog("6F41", receivedData, PAX_POS_Version);
									break;
								case "6F42":
									PAX_OS_Version = encodeBytes(receivedData);
									writeOnLog("6F42", receivedData, PAX_OS_Version);
									break;
								case "6F43":
									PAX_EMV_Version = encodeBytes(receivedData);
									writeOnLog("6F43", receivedData, PAX_EMV_Version);
									break;
								case "6F44":
									PAX_TerminalIndex = encodeBytes(receivedData);
									writeOnLog("6F44", receivedData, PAX_TerminalIndex);
									break;
								case "6F45":
									PAX_ActivityType = receivedData.TrimStart(new char[] { '0' });
									writeOnLog("6F45", receivedData, PAX_ActivityType);
									break;
								case "6F46":
									PAX_SchemeType = receivedData.TrimStart(new char[] { '0' });
									writeOnLog("6F46", receivedData, PAX_SchemeType);
									break;
								case "6F47":
									PAX_UniqueNum = encodeBytes(receivedData);
									writeOnLog("6F47", receivedData, PAX_UniqueNum);
									break;
								case "6F48":
									PAX_OrgUniqueNum = encodeBytes(receivedData);
									writeOnLog("6F48", receivedData, PAX_OrgUniqueNum);
									break;
								case "6F49":
									PAX_AddData = encodeBytes(receivedData);
									writeOnLog("6F49", receivedData, PAX_AddData);
									break;
								case "6F50":
									PAX_TransactionType = encodeBytes(receivedData); 
									PAX_TransactionTypeDetail.Add(PAX_TransactionType);
                                    if (paxControlFlags.lastUsedTransaction != "PAX_DetailReportWithResponse"
                                        && paxControlFlags.lastUsedTransaction != "PAX_SummaryReportWithResponse")
                                        PAX_TransactionType = PAX_TransactionTypeDetail[PAX_TransactionTypeDetail.Count - 1];
                                    writeOnLog("6F50", receivedData, PAX_TransactionType);
									break;
								case "6F51":
									// Merchant names can be NUL-padded, so trailing NULs and
									// spaces are removed.
									PAX_MerchantName = encodeBytes(receivedData).TrimEnd('\0').Trim();
                                    PAX_MerchantNameList.Add(PAX_MerchantName);
                                    if (paxControlFlags.lastUsedTransaction != "PAX_DetailReportWithResponse")
                                        PAX_MerchantName = PAX_MerchantNameList[PAX_MerchantNameList.Count - 1];
                                    writeOnLog("6F51", receivedData, PAX_MerchantName);
									break;
								case "6F52":
									PAX_MerchantAddressL1 = encodeBytes(receivedData);
									writeOnLog("6F52", receivedData, PAX_MerchantAddressL1);
									break;
								case "6F53":
									PAX_MerchantAddressL2 = encodeBytes(receivedData);
									writeOnLog("6F53", receivedData, PAX_MerchantAddressL2);
									break;
								case "6F54":
									PAX_MerchantAddressL3 = encodeBytes(receivedData);
									writeOnLog("6F54", receivedData, PAX_MerchantAddressL3);
									break;
								case "6F55":
									PAX_CardHolderVerfDetail.Add(receivedData);
									PAX_CardHolderVerf = PAX_CardHolderVerfDetail[0];
									writeOnLog("6F55", receivedData, PAX_CardHolderVerf);
									break;
								case "6F56":
									PAX_CurrencyDetail.Add(encodeBytes(receivedData));
									PAX_Currency = PAX_CurrencyDetail[0];
									writeOnLog("6F56", receivedData, PAX_Currency);
									break;
								case "6F57":
									PAX_IsReversed = receivedData;
									writeOnLog("6F57", receivedData, PAX_IsReversed);
									break;
								case "6F58":
									PAX_ResponseCode = encodeBytes(receivedData);
									writeOnLog("6F58", receivedData, PAX_ResponseCode);
									break;
								case "6F59":
									PAX_IsEpp = receivedData;
									writeOnLog("6F59", receivedData, PAX_IsEpp);
									break;
								case "6F60":
									PAX_IsDCC = receivedData;
									writeOnLog("6F60", receivedData, PAX_IsDCC);
									break;
								case "6F61":
									PAX_ACInfo = encodeBytes(receivedData);
									writeOnLog("6F61", receivedData, PAX_ACInfo);
									break;
								case "6F62":
									PAX_ErrorCode = encodeBytes(receivedData);
									writeOnLog("6F62", receivedData, PAX_ErrorCode);
									break;
								case "6F63":
									PAX_ErrorDescription = encodeBytes(receivedData);
									writeOnLog("6F63", receivedData, PAX_ErrorDescription);
									break;
								case "6F64":
									PAX_TotalCount = receivedData;
									PAX_TotalCountSummary.Add(receivedData);
                                    if (paxControlFlags.lastUsedTransaction != "PAX_DetailReportWithResponse"
                                          && paxControlFlags.lastUsedTransaction != "PAX_SummaryReportWithResponse")
                                        PAX_TotalCount = PAX_TotalCountSummary[PAX_TotalCountSummary.Count - 1];

                                    writeOnLog("6F64", receivedData, PAX_TotalCount);
									break;
								case "6F65":
									PAX_TotalAmount = receivedData;
									PAX_TotalAmountSummary.Add(receivedData);
                                    if (paxControlFlags.lastUsedTransaction != "PAX_DetailReportWithResponse"
                                        && paxControlFlags.lastUsedTransaction != "PAX_SummaryReportWithResponse")
                                        PAX_TotalAmount = PAX_TotalAmountSummary[PAX_TotalAmountSummary.Count - 1];
                                    writeOnLog("6F65", receivedData, PAX_TotalAmount);
									break;
								// "00" marks the final message; any other value means more
								// messages follow. A reply without this tag is treated as final
								// after the loop.
								case "6F66":
									receivedTag66 = true;
									if (receivedData == "00")
										paxControlFlags.isFinalMessage = true;
									else
										paxControlFlags.isFinalMessage = false;
									writeOnLog("6F66", receivedData, receivedData);
									break;

                                    case "6F68":
                                        PAX_RefrenceNumber = encodeBytes(receivedData);
                                     PAX_RefrenceNumberList.Add(PAX_RefrenceNumber);
                                    if (paxControlFlags.lastUsedTransaction != "PAX_DetailReportWithResponse"
                                        && paxControlFlags.lastUsedTransaction != "PAX_SummaryReportWithResponse")
                                        PAX_RefrenceNumber = PAX_RefrenceNumberList[PAX_RefrenceNumberList.Count - 1];
                                    writeOnLog("6F68", receivedData, PAX_RefrenceNumber);
                                    break;
                                case "6F69":
                                    PAX_OrderId = encodeBytes(receivedData);
                                    PAX_OrderIdList.Add(PAX_OrderId);
                                    if (paxControlFlags.lastUsedTransaction != "PAX_DetailReportWithResponse"
                                        && paxControlFlags.lastUsedTransaction != "PAX_SummaryReportWithResponse")
                                        PAX_OrderId = PAX_OrderIdList[PAX_OrderIdList.Count - 1];
                                    writeOnLog("6F69", receivedData, PAX_OrderId);
                                    break;
                                case "6F70":
                                    PAX_IsMultiMerchantEnabled = encodeBytes(receivedData);
                                    writeOnLog("6F70", receivedData, PAX_IsMultiMerchantEnabled);
                                    break;

                                default:
									break;


							}

						}
						else
						{
							ePOSErrorMessage("INVALID TERMINAL data");
							return false;
						}
					}

					// The stamp must be exactly 16 hex characters: the first eight are signed with
					// calculateSign and the first eight characters of that result must equal the
					// last eight. A missing or malformed stamp rejects the reply.
					if (signField.Length == 16)
					{
						string signRecv = signField.Substring(8, 8);
						string signSend = calculateSign(signField.Substring(0, 8));
						if (signSend.Substring(0, 8) != signRecv)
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
					// Replies without tag 6F66 end the exchange.
					if (!receivedTag66)
					{
						paxControlFlags.isFinalMessage = true;
					}
					else if (!RegistryHandler.dllSettings.turnOffMirrorMode && dataReceived != null)
					{
						dataReceived(null, new dataReceivedEventArgs { data = PAX_ResponseMsg, errorCode = "0", fulldata = PAX_GetTransactionResult() });
					}
					// Signals coreFunction's final wait loop that decoding is done.
					paxControlFlags.isProcessingRspOver = true;

                    // For this request a successful decode is reported as approved, overriding
                    // what the terminal sent in 6F10 and 6F11.
                    if (paxControlFlags.lastUsedTransaction == "PAX_LastTransactionWithResponse")
                    {
                        PAX_ActionCode = "1";
                        PAX_ResponseMsg = "Approved";
                    }

                        return true;
				}
				catch (Exception e)
				{
					// The tag id being decoded is added to the message so the failing field can be
					// found in the log.
					ePOSErrorMessage(e.Message + " " + messageId, true, "Response Data UnPack");
					paxControlFlags.isProcessingRspOver = true;
					return false;
				}
			}
		}
		/// <summary>
		/// Returns all twenty-two fields from invoice to version, each marked as required;
		/// clearFields uses it as the set of inputs it may reset.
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
		#endregion

		#region Built-In methods and classes

		/// <summary>
		/// To close the connection with the terminal
		/// </summary>
		public static void dispose()
		{
			// Closes the port if open and records an informational message; any exception is
			// swallowed.
			try
			{
				if (serialPort.IsConnected())
					serialPort.Close();
				ePOSErrorMessage("Closing connection with existing port", false, "Closing application");
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// To Set values of parameters
		/// </summary>
		/// <param name="I"></param>
		/// <param name="Data"></param>
		/// <returns></returns>
		public static bool SetVariable(int I, string Data)
		{
			formatLogHeader("SetVariable");

			try
			{
				if (VAR_ePosInvoice == I)
					PAX_ePosInvoice = Data;

				if (VAR_TxnAmount == I)
					PAX_TxnAmount = Data;

				if (VAR_ExtraAmount == I)
					PAX_ExtraAmount = Data;

				if (VAR_CardholderName == I)
					PAX_CardholderName = Data;

				if (VAR_CardNumber == I)
					PAX_CardNumber = Data;

				if (VAR_PosInvoice == I)
					PAX_PosInvoice = Data;

				if (VAR_CardName == I)
					PAX_CardName = Data;

				if (VAR_EntryMode == I)
					PAX_EntryMode = Data;

				if (VAR_SignRequired == I)
					PAX_SignRequired = Data;

				if (VAR_ActionCode == I)
					PAX_ActionCode = Data;

				if (VAR_ResponseMsg == I)
					PAX_ResponseMsg = Data;

				if (VAR_AuthCode == I)
					PAX_AuthCode = Data;

				if (VAR_TxnDateTime == I)
					PAX_TxnDateTime = Data;

				if (VAR_EmvLabel == I)
					PAX_EmvLabel = Data;

				if (VAR_EmvAid == I)
					PAX_EmvAid = Data;

				if (VAR_EmvTVR == I)
					PAX_EmvTVR = Data;

				if (VAR_EmvTSI == I)
					PAX_EmvTSI = Data;

				if (VAR_EmvAC == I)
					PAX_EmvAC = Data;

				if (VAR_TotalDbCount == I)
					PAX_TotalDbCount = Data;

				if (VAR_TotalCrCount == I)
					PAX_TotalCrCount = Data;

				if (VAR_TotalDbAmount == I)
					PAX_TotalDbAmount = Data;

				if (VAR_TotalCrAmount == I)
					PAX_TotalCrAmount = Data;

				if (VAR_RRN == I)
					PAX_RRN = Data;

				if (VAR_TID == I)
					PAX_TID = Data;

				if (VAR_Batch == I)
					PAX_Batch = Data;

				if (VAR_MID == I)
					PAX_MID = Data;

				if (VAR_CHCurr == I)
					PAX_CHCurr = Data;

				if (VAR_CHCurrExp == I)
					PAX_CHCurrExp = Data;

				if (VAR_CHAmount == I)
					PAX_CHAmount = Data;

				if (VAR_CHExchange == I)
					PAX_CHExchange = Data;

				if (VAR_CHMarkup == I)
					PAX_CHMarkup = Data;

				if (VAR_FunctionCode == I)
					PAX_FunctionCode = Data;

				if (VAR_GenericField1 == I)
					PAX_GenericField1 = Data;

				if (VAR_GenericField2 == I)
					PAX_GenericField2 = Data;

				if (VAR_GenericField3 == I)
					PAX_GenericField3 = Data;

				if (VAR_GenericField4 == I)
					PAX_GenericField4 = Data;

				if (VAR_GenericField5 == I)
					PAX_GenericField5 = Data;

				if (VAR_Version == I)
					PAX_Version = Data;

				if (VAR_Expiry == I)
					PAX_Expiry = Data;

				if (VAR_POS_Version == I)
					PAX_POS_Version = Data;

				if (VAR_OS_Version == I)
					PAX_OS_Version = Data;

				if (VAR_EMV_Version == I)
					PAX_EMV_Version = Data;

				if (VAR_TerminalIndex == I)
					PAX_TerminalIndex = Data;

				if (VAR_ActivityType == I)
					PAX_ActivityType = Data;

				if (VAR_SchemeType == I)
					PAX_SchemeType = Data;

				if (VAR_UniqueNum == I)
					PAX_UniqueNum = Data;

				if (VAR_OrgUniqueNum == I)
					PAX_OrgUniqueNum = Data;

				if (VAR_AddData == I)
					PAX_AddData = Data;

				if (VAR_ComPort == I)
					PAX_ComPort = Data;

				if (VAR_ACKTimeout == I)
					PAX_ACKTimeout = Data;

				if (VAR_TxnTimeout == I)
					PAX_TxnTimeout = Data;

				if (VAR_SettleTimeout == I)
					PAX_SettleTimeout = Data;

				if (VAR_DataLogPath == I)
					PAX_DataLogPath = Data;

				if (VAR_LogCaptureFlag == I)
					PAX_LogCaptureFlag = Data;

				if (VAR_OutputFormat == I)
					PAX_ResOutputFormat = Data;

				if (VAR_FormatOutput == I)
					PAX_FormatOutputResult = Data;


                if (VAR_MerchantId == I)
                    PAX_MerchantId = Data;

                if (VAR_ReqEntryMode == I)
                    PAX_ReqEntryMode = Data;

                if (VAR_RefrenceNumber == I)
                    PAX_RefrenceNumber = Data;

                if (VAR_OrderId == I)
                    PAX_OrderId = Data;


                return true;
			}
			catch (Exception e2)
			{
				ePOSErrorMessage(e2.Message, true, "Set variable");
				return false;
			}
		}

		/// <summary>
		/// To get values of parameters
		/// </summary>
		/// <param name="I"></param>
		/// <returns></returns>
		public static string GetVariable(int I)
		{
			// Returns the property matching I, or an empty string for an index with no branch such
			// as 0 or 40. Results of the last call are read this way after a PAX_ method returns.
			formatLogHeader("GetVariable");

			if (VAR_ePosInvoice == I)
				return PAX_ePosInvoice;

			if (VAR_TxnAmount == I)
				return PAX_TxnAmount;

			if (VAR_ExtraAmount == I)
				return PAX_ExtraAmount;

			if (VAR_CardholderName == I)
				return PAX_CardholderName;

			if (VAR_CardNumber == I)
				return PAX_CardNumber;

			if (VAR_PosInvoice == I)
				return PAX_PosInvoice;

			if (VAR_CardName == I)
				return PAX_CardName;

			if (VAR_EntryMode == I)
				return PAX_EntryMode;

			if (VAR_SignRequired == I)
				return PAX_SignRequired;

			if (VAR_ActionCode == I)
				return PAX_ActionCode;

			if (VAR_ResponseMsg == I)
				return PAX_ResponseMsg;

			if (VAR_AuthCode == I)
				return PAX_AuthCode;

			if (VAR_TxnDateTime == I)
				return PAX_TxnDateTime;

			if (VAR_EmvLabel == I)
				return PAX_EmvLabel;

			if (VAR_EmvAid == I)
				return PAX_EmvAid;

			if (VAR_EmvTVR == I)
				return PAX_EmvTVR;

			if (VAR_EmvTSI == I)
				return PAX_EmvTSI;

			if (VAR_EmvAC == I)
				return PAX_EmvAC;

			if (VAR_TotalDbCount == I)
				return PAX_TotalDbCount;

			if (VAR_TotalCrCount == I)
				return PAX_TotalCrCount;

			if (VAR_TotalDbAmount == I)
				return PAX_TotalDbAmount;

			if (VAR_TotalCrAmount == I)
				return PAX_TotalCrAmount;

			if (VAR_RRN == I)
				return PAX_RRN;

			if (VAR_TID == I)
				return PAX_TID;

			if (VAR_Batch == I)
				return PAX_Batch;

			if (VAR_MID == I)
				return PAX_MID;

			if (VAR_CHCurr == I)
				return PAX_CHCurr;

			if (VAR_CHCurrExp == I)
				return PAX_CHCurrExp;

			if (VAR_CHAmount == I)
				return PAX_CHAmount;

			if (VAR_CHExchange == I)
				return PAX_CHExchange;

			if (VAR_CHMarkup == I)
				return PAX_CHMarkup;

			if (VAR_FunctionCode == I)
				return PAX_FunctionCode;

			if (VAR_GenericField1 == I)
				return PAX_GenericField1;

			if (VAR_GenericField2 == I)
				return PAX_GenericField2;

			if (VAR_GenericField3 == I)
				return PAX_GenericField3;

			if (VAR_GenericField4 == I)
				return PAX_GenericField4;

			if (VAR_GenericField5 == I)
				return PAX_GenericField5;

			if (VAR_Version == I)
				return PAX_Version;

			if (VAR_Expiry == I)
				return PAX_Expiry;

			if (VAR_POS_Version == I)
				return PAX_POS_Version;

			if (VAR_OS_Version == I)
				return PAX_OS_Version;

			if (VAR_EMV_Version == I)
				return PAX_EMV_Version;

			if (VAR_TerminalIndex == I)
				return PAX_TerminalIndex;

			if (VAR_ActivityType == I)
				return PAX_ActivityType;

			if (VAR_SchemeType == I)
				return PAX_SchemeType;

			if (VAR_UniqueNum == I)
				return PAX_UniqueNum;

			if (VAR_OrgUniqueNum == I)
				return PAX_OrgUniqueNum;

			if (VAR_AddData == I)
				return PAX_AddData;

			if (VAR_ComPort == I)
				return PAX_ComPort;

			if (VAR_ACKTimeout == I)
				return PAX_ACKTimeout;

			if (VAR_TxnTimeout == I)
				return PAX_TxnTimeout;

			if (VAR_SettleTimeout == I)
				return PAX_SettleTimeout;

			if (VAR_DataLogPath == I)
				return PAX_DataLogPath;

			if (VAR_LogCaptureFlag == I)
				return PAX_LogCaptureFlag;

			if (VAR_OutputFormat == I)
				return PAX_ResOutputFormat;

			if (VAR_FormatOutput == I)
				return PAX_FormatOutputResult;

			if (VAR_MerchantId == I)
				return PAX_MerchantId;

			if (VAR_ReqEntryMode == I)
				return PAX_ReqEntryMode;

			if (VAR_RefrenceNumber == I)
				return PAX_RefrenceNumber;

			if (VAR_OrderId == I)
				return PAX_OrderId;

			if (VAR_IsMultiMerchantEnabled == I)
				return PAX_IsMultiMerchantEnabled;

			if (VAR_controlCardType == I)
				return PAX_controlCardType;

			return string.Empty;
		}

		/// <summary>
		/// To clear buffer and initialise terminal
		/// </summary>
		/// <returns></returns>
		public static bool PAX_Initialisation()
		{
			formatLogHeader("PAX_Initialisation");
			writeOnLog("Clearing buffers");
			// Loads saved settings into RegistryHandler.dllSettings; when none are found, the
			// message says defaults are loaded.
			bool readRegFlag = RegistryHandler.readRegistryValues();
			if (!readRegFlag)
				writeOnLog("Key not found loading default values.");
			else
			{
				writeOnLog("Key found, loading values from it");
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


			// Closing an open port makes coreFunction reopen it with the settings just loaded.
			if (serialPort.IsConnected())
				serialPort.Close();
			// Sends the initialise command with no input fields, so clearFields resets all inputs.
			return coreFunction("PAX_Initialisation", ePOS_INITIALIZE, new List<RequiredFielsStruct>());

		}

		public static bool PAX_Configuration()
		{
			// Shows the settings form modally; Cancel returns false, any other result is reported
			// as success.
			formatLogHeader("PAX_Configuration");
			FrmConfiguration settingUI = new FrmConfiguration();

			try
			{
				writeOnLog(Environment.NewLine + "PAX_Configuration");
				if (settingUI.ShowDialog() == DialogResult.Cancel)
					return false;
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
				settingUI.Dispose();
			}

		}

		/// <summary>
		/// To perform Sale transaction
		/// </summary>
		/// <returns></returns>
		public static bool PAX_Sale()
		{

			// Invoice, amount and terminal index are required; merchant id, requested entry mode,
			// reference number and card type control are optional and sent only when set.
			formatLogHeader("PAX_Sale");

            List<RequiredFielsStruct> fieldsToCheck = new List<RequiredFielsStruct>();
            fieldsToCheck.Add(new RequiredFielsStruct { requiredField = RequiredFields.invoice, shoudBeChecked = true });
            fieldsToCheck.Add(new RequiredFielsStruct { requiredField = RequiredFields.amount, shoudBeChecked = true });
            fieldsToCheck.Add(new RequiredFielsStruct { requiredField = RequiredFields.terminalIndex, shoudBeChecked = true });
            fieldsToCheck.Add(new RequiredFielsStruct { requiredField = RequiredFields.merchantId, shoudBeChecked = false });
            fieldsToCheck.Add(new RequiredFielsStruct { requiredField = RequiredFields.reqEntryMode, shoudBeChecked = false });
            fieldsToCheck.Add(new RequiredFielsStruct { requiredField = RequiredFields.refrenceNumber, shoudBeChecked = false });
            fieldsToCheck.Add(new RequiredFielsStruct { requiredField = RequiredFields.controlCardType, shoudBeChecked = false });
            return coreFunction("PAX_Sale", ePOS_SALE, fieldsToCheck);
        }

        public static bool PAX_VerifiedRefund()

        {

            // Amount, terminal index, reference number and order id are all required.
            formatLogHeader("PAX_VerifiedRefund");

            List<RequiredFielsStruct> fieldsToCheck = new List<RequiredFielsStruct>();
            fieldsToCheck.Add(new RequiredFielsStruct { requiredField = RequiredFields.amount, shoudBeChecked = true });
            fieldsToCheck.Add(new RequiredFielsStruct { requiredField = RequiredFields.terminalIndex, shoudBeChecked = true });
            fieldsToCheck.Add(new RequiredFielsStruct { requiredField = RequiredFields.refrenceNumber, shoudBeChecked = true });
            fieldsToCheck.Add(new RequiredFielsStruct { requiredField = RequiredFields.orderId, shoudBeChecked = true });

            return coreFunction("PAX_VerifiedRefund", ePOS_VerifiedRefund, fieldsToCheck);
        }

        public static bool PAX_PreReceiptCompletion()
        {
            // Terminal index, extra amount, terminal invoice and reference number are required.
            formatLogHeader("PAX_PreReceiptCompletion");

            List<RequiredFielsStruct> fieldsToCheck = new List<RequiredFielsStruct>();
            fieldsToCheck.Add(new RequiredFielsStruct { requiredField = RequiredFields.terminalIndex, shoudBeChecked = true });
            fieldsToCheck.Add(new RequiredFielsStruct { requiredField = RequiredFields.extraAmount, shoudBeChecked = true });
            fieldsToCheck.Add(new RequiredFielsStruct { requiredField = RequiredFields.terminalInvoice, shoudBeChecked = true });
            fieldsToCheck.Add(new RequiredFielsStruct { requiredField = RequiredFields.refrenceNumber, shoudBeChecked = true });

            return coreFunction("PAX_PreReceiptCompletion", ePOS_PreReceiptCompletion, fieldsToCheck);
        }

        public static bool PAX_GetVersion()
		{
			// Sends the version request with no input fields.
			formatLogHeader("PAX_GetVersion");

            PAX_Version = "3.12";
            return coreFunction("PAX_GetVersion",ePOS_VERSION, new List<RequiredFielsStruct>());
		}
		/// <summary>
		/// To perform sales transaction with TIP
		/// </summary>
		/// <returns></returns>
		public static bool PAX_SaleWithTip()
		{
			// Invoice, amount and extra amount are required; terminal index is not requested here.
			formatLogHeader("PAX_SaleWithTip");

            List<RequiredFielsStruct> fieldsToCheck = new List<RequiredFielsStruct>();
            fieldsToCheck.Add(new RequiredFielsStruct { requiredField = RequiredFields.invoice, shoudBeChecked = true });
            fieldsToCheck.Add(new RequiredFielsStruct { requiredField = RequiredFields.amount, shoudBeChecked = true });
            fieldsToCheck.Add(new RequiredFielsStruct { requiredField = RequiredFields.extraAmount, shoudBeChecked = true });
            fieldsToCheck.Add(new RequiredFielsStruct { requiredField = RequiredFields.merchantId, shoudBeChecked = false });
            fieldsToCheck.Add(new RequiredFielsStruct { requiredField = RequiredFields.reqEntryMode, shoudBeChecked = false });
            fieldsToCheck.Add(new RequiredFielsStruct { requiredField = RequiredFields.refrenceNumber, shoudBeChecked = false });
            fieldsToCheck.Add(new RequiredFielsStruct { requiredField = RequiredFields.controlCardType, shoudBeChecked = false });

            return coreFunction("PAX_SaleWithTip", ePOS_TIPSALE, fieldsToCheck);
        }
        /// <summary>
        /// To perform pre-receipt transaction 
        /// </summary>
        /// <returns></returns>
        public static bool PAX_PreReceipt()
        {
            // Sent with the ePOS_TIP command code; invoice and amount are required, the reference
            // number optional.
            formatLogHeader("PAX_PreReceipt");

            List<RequiredFielsStruct> fieldsToCheck = new List<RequiredFielsStruct>();
            fieldsToCheck.Add(new RequiredFielsStruct { requiredField = RequiredFields.invoice, shoudBeChecked = true });
            fieldsToCheck.Add(new RequiredFielsStruct { requiredField = RequiredFields.amount, shoudBeChecked = true });
            fieldsToCheck.Add(new RequiredFielsStruct { requiredField = RequiredFields.refrenceNumber, shoudBeChecked = false });

            return coreFunction("PAX_PreReceipt", ePOS_TIP, fieldsToCheck);

        }
        /// <summary>
        /// To perform refund transaction
        /// </summary>
        /// <returns></returns>
        public static bool PAX_Refund()
		{
			// Invoice, amount and terminal index are required; the reference number is optional.
			formatLogHeader("PAX_Refund");

			List<RequiredFielsStruct> fieldsToCheck = new List<RequiredFielsStruct>()
			{
				new RequiredFielsStruct{requiredField=RequiredFields.invoice,shoudBeChecked=true},
				new RequiredFielsStruct{requiredField=RequiredFields.amount,shoudBeChecked=true},
				new RequiredFielsStruct{requiredField=RequiredFields.terminalIndex,shoudBeChecked=true},
                new RequiredFielsStruct{requiredField=RequiredFields.refrenceNumber,shoudBeChecked=false}
            };

			return coreFunction("PAX_Refund", ePOS_REFUND, fieldsToCheck);
		}

        /// <summary>
        /// To perform preauth transaction 
        /// </summary>
        /// <returns></returns>
        public static bool PAX_Preauth()
        {
            // Invoice and amount are required; the reference number is optional.
            formatLogHeader("PAX_Preauth");

            List<RequiredFielsStruct> fieldsToCheck = new List<RequiredFielsStruct>();
            fieldsToCheck.Add(new RequiredFielsStruct { requiredField = RequiredFields.invoice, shoudBeChecked = true });
            fieldsToCheck.Add(new RequiredFielsStruct { requiredField = RequiredFields.amount, shoudBeChecked = true });
            fieldsToCheck.Add(new RequiredFielsStruct { requiredField = RequiredFields.refrenceNumber, shoudBeChecked = false });

            return coreFunction("PAX_Preauth", ePOS_PREAUTH, fieldsToCheck);

        }
        /// <summary>
        /// To perform tip adjustment 
        /// </summary>
        /// <returns></returns>
        public static bool PAX_TipAdjust()
        {
            // Invoice, terminal invoice, extra amount and RRN are required; the reference number
            // is optional.
            formatLogHeader("PAX_TipAdjust");

            List<RequiredFielsStruct> fieldsToCheck = new List<RequiredFielsStruct>();
            fieldsToCheck.Add(new RequiredFielsStruct { requiredField = RequiredFields.invoice, shoudBeChecked = true });
            fieldsToCheck.Add(new RequiredFielsStruct { requiredField = RequiredFields.terminalInvoice, shoudBeChecked = true });
            fieldsToCheck.Add(new RequiredFielsStruct { requiredField = RequiredFields.extraAmount, shoudBeChecked = true });
            fieldsToCheck.Add(new RequiredFielsStruct { requiredField = RequiredFields.rrn, shoudBeChecked = true });
            fieldsToCheck.Add(new RequiredFielsStruct { requiredField = RequiredFields.refrenceNumber, shoudBeChecked = false });

            return coreFunction("PAX_TipAdjust", ePOS_TIPADJUST, fieldsToCheck);

        }
        /// <summary>
        /// To perform completion of preauth transaction
        /// </summary>
        /// <returns></returns>
        public static bool PAX_PreauthCompletion()
		{
			// Only the amount is validated; invoice, terminal invoice, RRN, reference number and
			// order id are sent as optional fields.
			formatLogHeader("PAX_PreauthCompletion");

			List<RequiredFielsStruct> fieldsToCheck = new List<RequiredFielsStruct>()
			{
                new RequiredFielsStruct{requiredField=RequiredFields.invoice,shoudBeChecked=false},
                new RequiredFielsStruct{requiredField=RequiredFields.terminalInvoice,shoudBeChecked=false},
                new RequiredFielsStruct{requiredField=RequiredFields.amount,shoudBeChecked=true},
                new RequiredFielsStruct{requiredField=RequiredFields.rrn,shoudBeChecked=false},
                new RequiredFielsStruct{requiredField=RequiredFields.refrenceNumber,shoudBeChecked=false},
                new RequiredFielsStruct{requiredField=RequiredFields.orderId,shoudBeChecked=false},

            };

			return coreFunction("PAX_PreauthCompletion", ePOS_PREAUTHCOMP, fieldsToCheck);
		}
		/// <summary>
		/// To perform void transaction
		/// </summary>
		/// <returns></returns>
		public static bool PAX_Void()
		{
			// Identifies the transaction by terminal invoice and terminal index, both required.
			formatLogHeader("PAX_Void");

			List<RequiredFielsStruct> fieldsToCheck = new List<RequiredFielsStruct>()
			{
				new RequiredFielsStruct{requiredField=RequiredFields.terminalInvoice,shoudBeChecked=true},
				new RequiredFielsStruct{requiredField=RequiredFields.terminalIndex,shoudBeChecked=true}
			};

			return coreFunction("PAX_Void", ePOS_VOID, fieldsToCheck);
		}
		/// <summary>
		/// To perform settlement of the batch
		/// </summary>
		/// <returns></returns>
		public static bool PAX_Settle()
        {
			// Settlement and the following maintenance requests carry no input fields, so every
			// input is cleared before sending.
			formatLogHeader("PAX_Settle");
			return coreFunction("PAX_Settle", ePOS_SETTLE, new List<RequiredFielsStruct>());
        }
		/// <summary>
		/// To cancel pending transaction
		/// </summary>
		/// <returns></returns>
		public static bool PAX_CancelTransaction()
		{
			// Goes through coreFunction's cancel rules: only a running PAX_Sale is cancelled, and
			// a second cancel is not sent again.
			formatLogHeader("PAX_CancelTransaction");

			return coreFunction("PAX_CancelTransaction", ePOS_CANCEL, new List<RequiredFielsStruct>());
		}

		/// <summary>
		/// To perfrom restart transaction
		/// </summary>
		/// <returns></returns>
		public static bool PAX_Restart()
		{
			formatLogHeader("PAX_Restart");

			return coreFunction("PAX_Restart", ePOS_RESTART, new List<RequiredFielsStruct>());
		}
		/// <summary>
		/// To dwonload application at terminal
		/// </summary>
		/// <returns></returns>
		public static bool PAX_DownloadApp()
		{
			formatLogHeader("PAX_DownloadApp");
			return coreFunction("PAX_DownloadApp", ePOS_DOWNLOADAPP, new List<RequiredFielsStruct>());
		}
		/// <summary>
		/// To download parameter
		/// </summary>
		/// <returns></returns>
		public static bool PAX_DownloadParam()
		{
			formatLogHeader("PAX_DownloadParam");
			return coreFunction("PAX_DownloadParam", ePOS_DOWNLOADPARAM, new List<RequiredFielsStruct>());
		}
		/// <summary>
		/// To download ADK
		/// </summary>
		/// <returns></returns>
		public static bool PAX_DownloadADK()
		{
			formatLogHeader("PAX_DownloadADK");
			return coreFunction("PAX_DownloadADK", ePOS_DOWNLOADADK, new List<RequiredFielsStruct>());
		}
		/// <summary>
		/// To download TPK
		/// </summary>
		/// <returns></returns>
		public static bool PAX_DownloadTPK()
		{
			formatLogHeader("PAX_DownloadTPK");
			return coreFunction("PAX_DownloadTPK", ePOS_DOWNLOADTPK, new List<RequiredFielsStruct>());
		}
		/// <summary>
		/// To download sync TMS
		/// </summary>
		/// <returns></returns>
		public static bool PAX_SyncTMS()
		{
			formatLogHeader("PAX_SyncTMS");
			return coreFunction("PAX_SyncTMS", ePOS_SYNCTMS, new List<RequiredFielsStruct>());
		}

		/// <summary>
		/// To get receipt of last transaction
		/// </summary>
		/// <returns></returns>
		public static bool PAX_LastReceipt()
		{
			formatLogHeader("PAX_LastReceipt");
			return coreFunction("PAX_LastReceipt", ePOS_LASTRECEIPT, new List<RequiredFielsStruct>());
		}
		/// <summary>
		/// To get duplicate reliat of requried transaction
		/// </summary>
		/// <returns></returns>
		public static bool PAX_DuplicateReceipt()
		{
			// Only the terminal invoice is sent, and it is required.
			formatLogHeader("PAX_DuplicateReceipt");
			List<RequiredFielsStruct> fieldsToCheck = new List<RequiredFielsStruct>()
			{
					new RequiredFielsStruct{requiredField=RequiredFields.terminalInvoice,shoudBeChecked=true}
			};
			return coreFunction("PAX_DuplicateReceipt", ePOS_DUPLICATERECEIPT, fieldsToCheck);
		}
		/// <summary>
		/// Validates the configuration properties, detects a COM port when none is set, and saves
		/// everything through RegistryHandler. Transaction and ACK timeouts are raised to at least
		/// 120 and 30 seconds; output format defaults to DATA and formatting to false. Nothing is
		/// sent to the terminal.
		/// </summary>
		public static bool PAX_SetConfiguration()
		{
			formatLogHeader("PAX_SetConfiguration");
			try
			{
				writeOnLog("Checking if port is set");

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
				// The log folder must already exist; it is not created here.
				if (!Directory.Exists(PAX_DataLogPath))
				{
					ePOSErrorMessage("Data Log Folder Doesn't exist");
					return false;
				}
				if (string.IsNullOrEmpty(PAX_ResOutputFormat))
					PAX_ResOutputFormat = "DATA";

				if (string.IsNullOrEmpty(PAX_FormatOutputResult))
					PAX_FormatOutputResult = "false";

				if (Convert.ToInt32(PAX_TxnTimeout) < 120)
					PAX_TxnTimeout = "120";

				if (Convert.ToInt32(PAX_ACKTimeout) < 30)
					PAX_ACKTimeout = "30";


				RegistryHandler.SystemSettings settings = new RegistryHandler.SystemSettings();
				// Convert.ToBoolean and Convert.ToInt32 return false and 0 for a null string, so
				// an unset log flag or settlement timeout is saved that way; other non-matching
				// text throws into the catch.
				settings.enableTraceLog = Convert.ToBoolean(PAX_LogCaptureFlag);
				settings.enablebluetooth = PAX_EnableBluetooth;
				settings.ackTimeout = Convert.ToInt32(PAX_ACKTimeout);
				settings.txnTimeout = Convert.ToInt32(PAX_TxnTimeout);
				settings.settlementTimeout = Convert.ToInt32(PAX_SettleTimeout);
				settings.tracePath = PAX_DataLogPath;
				settings.comPortName = PAX_ComPort;
				settings.bluetoothDeviceName = PAX_BluetoothDeviceInUse;									
				settings.responseFormatType = PAX_ResOutputFormat;
                settings.turnOffMirrorMode = PAX_TurnOffMirrorMode;
                settings.formatResponse = Convert.ToBoolean(PAX_FormatOutputResult);




				// Success is reported only when the save succeeds, and the save result is
				// returned.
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

			// Sign-off, sign-on and echo each require additional data.
			List<RequiredFielsStruct> fieldsToCheck = new List<RequiredFielsStruct>()
			{
				new RequiredFielsStruct{requiredField=RequiredFields.additionalData,shoudBeChecked=true}
			};
			return coreFunction("PAX_SignOff", ePOS_SIGNOFF, fieldsToCheck);
		}

		public static bool PAX_SignOn()
		{
			formatLogHeader("PAX_SignOn");

			List<RequiredFielsStruct> fieldsToCheck = new List<RequiredFielsStruct>()
			{
				new RequiredFielsStruct{requiredField=RequiredFields.additionalData,shoudBeChecked=true}
			};
			return coreFunction("PAX_SignOn", ePOS_SIGNON, fieldsToCheck);
		}

		public static bool PAX_Echo()
		{
			formatLogHeader("PAX_Echo");

			List<RequiredFielsStruct> fieldsToCheck = new List<RequiredFielsStruct>()
			{
				new RequiredFielsStruct{requiredField=RequiredFields.additionalData,shoudBeChecked=true}
			};
			return coreFunction("PAX_Echo", ePOS_ECHO, fieldsToCheck);
		}

		public static bool PAX_GenericFunction()
		{
			formatLogHeader("PAX_GenericFunction");

			// The function code is required; generic fields 1 to 5 are sent as they are and never
			// validated.
			List<RequiredFielsStruct> fieldsToCheck = new List<RequiredFielsStruct>()
			{
				new RequiredFielsStruct{requiredField=RequiredFields.functionCode,shoudBeChecked=true},
				new RequiredFielsStruct{requiredField=RequiredFields.genericField1,shoudBeChecked=false},
				new RequiredFielsStruct{requiredField=RequiredFields.genericField2,shoudBeChecked=false},
				new RequiredFielsStruct{requiredField=RequiredFields.genericField3,shoudBeChecked=false},
				new RequiredFielsStruct{requiredField=RequiredFields.genericField4,shoudBeChecked=false},
				new RequiredFielsStruct{requiredField=RequiredFields.genericField5,shoudBeChecked=false}
			};
			return coreFunction("PAX_GenericFunction", ePOS_GENERICFUNC, fieldsToCheck);
		}
		public static bool PAX_TxnInquiry()
		{
			formatLogHeader("PAX_TxnInquiry");

			// Only the unique number is sent, and it is required.
			List<RequiredFielsStruct> fieldsToCheck = new List<RequiredFielsStruct>()
			{
				new RequiredFielsStruct{requiredField=RequiredFields.uniqueNumber,shoudBeChecked=true}
			};
			return coreFunction("PAX_TxnInquiry", ePOS_TXNINQUIRY, fieldsToCheck);
		}
		public static bool PAX_ManualAuth()
		{
			formatLogHeader("PAX_ManualAuth");

			// Sent with the offline command code; invoice, card number, expiry, amount and auth
			// code are all required and validated.
			List<RequiredFielsStruct> fieldsToCheck = new List<RequiredFielsStruct>()
			{
				new RequiredFielsStruct{requiredField=RequiredFields.invoice,shoudBeChecked=true},
				new RequiredFielsStruct{requiredField=RequiredFields.cardNumber,shoudBeChecked=true},
				new RequiredFielsStruct{requiredField=RequiredFields.expiryDate,shoudBeChecked=true},
				new RequiredFielsStruct{requiredField=RequiredFields.amount,shoudBeChecked=true},
				new RequiredFielsStruct{requiredField=RequiredFields.authCode,shoudBeChecked=true}
			};
			return coreFunction("PAX_ManualAuth", ePOS_OFFLINE, fieldsToCheck);
		}
		public static string PAX_GetTransactionResult()
		{
			// Formats the current result fields; with formatResponse set, XML goes through
			// XDocument and JSON through FormatJson, while DATA already has line breaks from
			// handleFormatData.
			switch (RegistryHandler.dllSettings.responseFormatType)
			{
				case "XML":
					string xmlResponse = buildResponse(SupportedResponse.XML);
					if (RegistryHandler.dllSettings.formatResponse)
						return reformatXML(xmlResponse);
					else
						return xmlResponse;
				case "JSON":
					string jsonResponse = buildResponse(SupportedResponse.JSON);
					if (RegistryHandler.dllSettings.formatResponse)
						return FormatJson(jsonResponse, "  ");
					else
						return jsonResponse;

				default:
					return buildResponse(SupportedResponse.DATA);
			}
		}

        /// <summary>
        /// Pretty-prints JSON in one pass over its characters. Outside string literals, colons
        /// become ": ", whitespace is dropped, commas break the line, and braces or brackets open
        /// or close an indentation level; a quote right after a backslash does not toggle the
        /// in-string state.
        /// </summary>
        public static string FormatJson(string json, string indent = "  ")
        {
            int indentation = 0;
            int quoteCount = 0;
            int escapeCount = 0;

            // The let clauses run in order for every character, so the quote count and indentation
            // depth update before the output for that character is chosen.
            var result =
                from ch in json ?? string.Empty
                let escaped = (ch == '\\' ? escapeCount++ : escapeCount > 0 ? escapeCount-- : escapeCount) > 0
                let quotes = ch == '"' && !escaped ? quoteCount++ : quoteCount
                let unquoted = quotes % 2 == 0
                let colon = ch == ':' && unquoted ? ": " : null
                let nospace = char.IsWhiteSpace(ch) && unquoted ? string.Empty : null
                let lineBreak = ch == ',' && unquoted ? ch + Environment.NewLine + string.Concat(Enumerable.Repeat(indent, indentation)) : null
                let openChar = (ch == '{' || ch == '[') && unquoted ? ch + Environment.NewLine + string.Concat(Enumerable.Repeat(indent, ++indentation)) : ch.ToString()
                let closeChar = (ch == '}' || ch == ']') && unquoted ? Environment.NewLine + string.Concat(Enumerable.Repeat(indent, --indentation)) + ch : ch.ToString()
                select colon ?? nospace ?? lineBreak ?? (
                    openChar.Length > 1 ? openChar : closeChar
                );

            return string.Concat(result);
        }

        public static bool PAX_DetailReport()
		{
			formatLogHeader("PAX_DetailReport");
			// Delegates to the print-only report, so the stored name is PAX_DetailReportPrintOnly
			// and buildResponse treats the result as a single transaction.
			return PAX_DetailReportPrintOnly();
		}

		public static bool PAX_DetailReportPrintOnly()
		{
			formatLogHeader("PAX_DetailReportPrintOnly");
			return coreFunction("PAX_DetailReportPrintOnly", ePOS_DETAILREPORT, new List<RequiredFielsStruct>());
		}

		public static bool PAX_DetailReportWithResponse()
		{
			formatLogHeader("PAX_DetailReportWithResponse");
			// The stored name makes unpacking keep every record in the detail lists and
			// buildResponse render them as items.
			return coreFunction("PAX_DetailReportWithResponse", ePOS_DETAILEDREPORTWITHRES, new List<RequiredFielsStruct>());
		}

		public static bool PAX_SummaryReportWithResponse()
		{
			formatLogHeader("PAX_SummaryReportWithResponse");
			// The stored name selects the summary body in buildResponse, which expects scheme rows
			// ending in "NET TOTAL" and a "GRAND TOTAL" entry.
			return coreFunction("PAX_SummaryReportWithResponse", ePOS_SUMMARYREPORTWITHRES, new List<RequiredFielsStruct>());
		}

		public static bool PAX_LastTransactionWithResponse()
		{
			formatLogHeader("PAX_LastTransactionWithResponse");
			// After unpacking, this request's result is reported as approved.
			return coreFunction("PAX_LastTransactionWithResponse", ePOS_LASTTRANASCTIONWITHRES, new List<RequiredFielsStruct>());
		}

		public static bool PAX_DoTransaction()
		{
			formatLogHeader("PAX_DoTransaction");

			// Activity type, unique number, original unique number, scheme type, entry mode and
			// amount are required; activity type, scheme type and entry mode go out as one-byte
			// values, while extra amount and additional data are optional.
			List<RequiredFielsStruct> fieldsToCheck = new List<RequiredFielsStruct>()
			{
				new RequiredFielsStruct{requiredField=RequiredFields.activityType,shoudBeChecked=true},
				new RequiredFielsStruct{requiredField=RequiredFields.uniqueNumber,shoudBeChecked=true},
				new RequiredFielsStruct{requiredField=RequiredFields.originalUniqueNumber,shoudBeChecked=true},
				new RequiredFielsStruct{requiredField=RequiredFields.schemeType,shoudBeChecked=true},
				new RequiredFielsStruct{requiredField=RequiredFields.cardEntry,shoudBeChecked=true},
				new RequiredFielsStruct{requiredField=RequiredFields.amount,shoudBeChecked=true},
				new RequiredFielsStruct{requiredField=RequiredFields.extraAmount,shoudBeChecked=false},
				new RequiredFielsStruct{requiredField=RequiredFields.additionalData,shoudBeChecked=false}
			};

			return coreFunction("PAX_DoTransaction", ePOS_DOTRANSACTION, fieldsToCheck);
		}

		public static bool PAX_ClearBuffer()
		{
			// Forces the handshake flags to idle so a stuck busy state is released and any running
			// wait loop exits, then empties both serial buffers; nothing is sent to the terminal.
			formatLogHeader("PAX_ClearBuffer");
			try
			{
				paxControlFlags.isFinalMessage = true;
				paxControlFlags.transInProcess = false;
				paxControlFlags.isItCancelTrans = false;
				paxControlFlags.isProcessingRspOver = true;

				serialPort.ClearInputBuffer();
				serialPort.ClearOutputBuffer();
				ePOSErrorMessage("Buffers Cleared", false, "PAX_ClearBuffer");
				return true;
			}
			catch (Exception)
			{

				return false;
			}
        }

		#endregion
    }
}
