/*
 * Runs every library operation through each caller kind against the shared terminal: ePOS on an
 * instance, and ePOSStatic and JAVA.ePOS through their static members. Open disposes the previous
 * caller, then configures and initialises a new one through Terminal.Configure with the chosen
 * format and mirror mode. Sale, Approved and Declined run one operation and check the response
 * variables: 10 for the code, 11 for the message and 6 for the terminal invoice. Results are read
 * through Json, or parsed as XML. Tests that stop or freeze the terminal restart it in finally,
 * because the collection shares it.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using IXVOTEC.IXVOTEC;
using Xunit;

namespace IXVOTEC.Tests
{
    /// <summary>
    /// Each job of the library, through each class as a caller uses it, against the terminal stand-in.
    /// </summary>
    [Collection("terminal")]
    public class ePOSTests : IDisposable
    {
        readonly Terminal terminal;
        /// <summary>
        /// The caller in use; Open replaces it, and the test's Dispose releases the last one.
        /// </summary>
        Caller pos;

        public ePOSTests(Terminal terminal)
        {
            this.terminal = terminal;
        }

        public void Dispose()
        {
            if (pos != null) pos.Dispose();
        }

        /// <summary>
        /// Calls Dispose first, so a test can open a second caller with another format without
        /// leaving the previous one open.
        /// </summary>
        Caller Open(string kind, string format = "JSON", bool formatted = false, bool mirrorOff = true)
        {
            Dispose();
            pos = new Caller(kind);
            terminal.Configure(pos, format, formatted, mirrorOff);
            return pos;
        }

        /// <summary>
        /// JsonReaderWriterFactory maps JSON to XML elements named by their keys under a root
        /// element, so the answer's Response object becomes an XElement whose fields are read with
        /// Element.
        /// </summary>
        static XElement Json(string json)
        {
            using (XmlDictionaryReader reader = JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(json), XmlDictionaryReaderQuotas.Max))
                return XElement.Load(reader).Element("Response");
        }

        /// <summary>
        /// Runs a sale and returns its terminal invoice.
        /// </summary>
        string Sale(string invoice, string amount)
        {
            // Sets the invoice, the amount and variable 44 to 0. The terminal invoice returned
            // from variable 6 is what later voids, tip adjusts and receipts use.
            pos.Set(1, invoice).Set(2, amount).Set(44, "0");
            Assert.True(pos.Run("Sale"));
            Assert.Equal("APPROVED", pos.Get(11));
            return pos.Get(6);
        }

        void Approved(string operation)
        {
            // Run returns true for a declined answer too, so the code in variable 10 tells the two
            // apart: 1 for approved, 2 for declined.
            Assert.True(pos.Run(operation), operation);
            Assert.Equal("1", pos.Get(10));
        }

        void Declined(string operation, string message)
        {
            Assert.True(pos.Run(operation), operation);
            Assert.Equal("2", pos.Get(10));
            Assert.Equal(message, pos.Get(11));
        }

        [Fact]
        public void SaleWithoutAmountIsRefused()
        {
            // A local ePOS that hides the field: it is never configured, and the test's Dispose
            // never disposes it.
            var pos = new ePOS();
            pos.SetVariable(1, "INV001");
            pos.SetVariable(2, "");
            pos.SetVariable(44, "0");

            Assert.False(pos.PAX_Sale());
            Assert.Equal("Transaction Amount Missing", pos.GetVariable(11));
        }

        [Theory, InlineData("ePOS"), InlineData("static"), InlineData("java")]
        public void SetConfigurationIsReadBackByInitialisation(string kind)
        {
            Open(kind, "XML", true);

            XElement answer = XElement.Parse(pos.Result());
            Assert.Equal("1", answer.Element("ActionCode").Value);
            Assert.Equal("APPROVED", answer.Element("ResponseDesc").Value);
        }

        [Theory, InlineData("ePOS"), InlineData("static"), InlineData("java")]
        public void Sales(string kind)
        {
            Open(kind);
            Sale("INV001", "1250");
            XElement answer = Json(pos.Result());
            Assert.Equal("INV001", answer.Element("EDCTrxNo").Value);
            Assert.Equal("1250", answer.Element("TrxAmount").Value);
            Assert.Equal("SALE", answer.Element("TrxrequiredField").Value);
            Assert.Equal("411111******1111", answer.Element("MaskedCardNo").Value);
            // TrxDate is today's date as day, month and four-digit year with no separators.
            Assert.Equal(DateTime.Now.ToString("ddMMyyyy"), answer.Element("TrxDate").Value);

            // The tip goes in variable 3 and comes back unchanged.
            pos.Set(1, "INV002").Set(2, "500").Set(3, "100");
            Approved("SaleWithTip");
            Assert.Equal("100", pos.Get(3));
            Assert.Equal("SALE WITH TIP", Json(pos.Result()).Element("TrxrequiredField").Value);
        }

        [Theory, InlineData("ePOS"), InlineData("static"), InlineData("java")]
        public void PreReceiptAndCompletion(string kind)
        {
            Open(kind);
            pos.Set(1, "INV003").Set(2, "700");
            Approved("PreReceipt");
            string terminalInvoice = pos.Get(6);

            // The completion names the pre-receipt by its terminal invoice. The amount is not set
            // again, yet variable 2 comes back as the original 700.
            pos.Set(44, "0").Set(3, "50").Set(6, terminalInvoice).Set(68, "REF1");
            Approved("PreReceiptCompletion");
            Assert.Equal("700", pos.Get(2));
            Assert.Equal("PRE-RECEIPT COMPLETION", Json(pos.Result()).Element("TrxrequiredField").Value);
        }

        [Theory, InlineData("ePOS"), InlineData("static"), InlineData("java")]
        public void TipAdjust(string kind)
        {
            Open(kind);
            string terminalInvoice = Sale("INV004", "900");

            // Get(23) is evaluated before Set runs, so the sale's variable 23 is sent back as it
            // is. The amount stays 900 and only the tip changes.
            pos.Set(1, "INV004").Set(6, terminalInvoice).Set(3, "20").Set(23, pos.Get(23));
            Approved("TipAdjust");
            Assert.Equal("20", pos.Get(3));
            Assert.Equal("900", pos.Get(2));
            Assert.Equal("TIP ADJUST", Json(pos.Result()).Element("TrxrequiredField").Value);
        }

        [Theory, InlineData("ePOS"), InlineData("static"), InlineData("java")]
        public void PreauthAndCompletion(string kind)
        {
            Open(kind);
            pos.Set(1, "INV005").Set(2, "1000");
            Approved("Preauth");
            string terminalInvoice = pos.Get(6), rrn = pos.Get(23);

            // The completion asks for 1100 against a preauth of 1000, and it is matched by the
            // terminal invoice and variable 23.
            pos.Set(1, "INV005").Set(2, "1100").Set(6, terminalInvoice).Set(23, rrn);
            Approved("PreauthCompletion");
            Assert.Equal("INV005", pos.Get(1));
            Assert.Equal("1100", pos.Get(2));
            Assert.Equal("PRE-AUTH COMPLETION", Json(pos.Result()).Element("TrxrequiredField").Value);
        }

        [Theory, InlineData("ePOS"), InlineData("static"), InlineData("java")]
        public void Refunds(string kind)
        {
            Open(kind);
            pos.Set(1, "INV006").Set(2, "300").Set(44, "0");
            Approved("Refund");
            Assert.Equal("REFUND", Json(pos.Result()).Element("TrxrequiredField").Value);

            // Variable 1 still holds INV006 from the refund; only the amount and variables 68 and
            // 69 change, and 69 comes back as OrderId.
            pos.Set(2, "200").Set(44, "0").Set(68, "REF2").Set(69, "ORD2");
            Approved("VerifiedRefund");
            XElement answer = Json(pos.Result());
            Assert.Equal("VERIFIED REFUND", answer.Element("TrxrequiredField").Value);
            Assert.Equal("ORD2", answer.Element("OrderId").Value);
        }

        [Theory, InlineData("ePOS"), InlineData("static"), InlineData("java")]
        public void VoidOfAKnownInvoiceOnly(string kind)
        {
            Open(kind);
            string terminalInvoice = Sale("INV007", "400");

            pos.Set(6, terminalInvoice).Set(44, "0");
            Approved("Void");
            Assert.Equal("VOIDED", pos.Get(11));

            // A voided invoice can't be voided again: the terminal declines it, and Run still
            // returns true.
            pos.Set(6, terminalInvoice).Set(44, "0");
            Declined("Void", "INVOICE NOT FOUND");
        }

        [Theory, InlineData("ePOS"), InlineData("static"), InlineData("java")]
        public void ManualAuth(string kind)
        {
            Open(kind);
            // The card number in variable 5 comes back masked to its first six and last four
            // digits, and variable 7 names the card scheme.
            pos.Set(1, "INV008").Set(5, "5500000000000004").Set(39, "2901").Set(2, "4200").Set(12, "ABC123");
            Approved("ManualAuth");
            Assert.Equal("MASTERCARD", pos.Get(7));
            Assert.Equal("550000******0004", pos.Get(5));
            Assert.Equal("2901", pos.Get(39));
        }

        [Theory, InlineData("ePOS"), InlineData("static"), InlineData("java")]
        public void DoTransactionAndTxnInquiry(string kind)
        {
            Open(kind);
            // A new instance that has not run an operation yet, without the optional extra amount.
            Dispose();
            pos = new Caller(kind);
            pos.Set(45, "1").Set(47, "U100").Set(48, "U000").Set(46, "1").Set(8, "1").Set(2, "1500").Set(49, "MORE");
            Approved("DoTransaction");
            Assert.Equal("MORE", pos.Get(49));

            // TxnInquiry looks up by variable 47. U100 finds the DoTransaction and gives back its
            // amount, while U999 finds nothing and is declined.
            pos.Set(47, "U100");
            Approved("TxnInquiry");
            Assert.Equal("1500", pos.Get(2));
            Assert.Equal("DO TRANSACTION", Json(pos.Result()).Element("TrxrequiredField").Value);

            pos.Set(47, "U999");
            Declined("TxnInquiry", "TRANSACTION NOT FOUND");
        }

        [Theory, InlineData("ePOS"), InlineData("static"), InlineData("java")]
        public void CancelTransaction(string kind)
        {
            Open(kind);
            // With nothing running, the cancel still succeeds and says so in variable 11.
            Assert.True(pos.Run("CancelTransaction"));
            Assert.Equal("No transaction to cancel, exit", pos.Get(11));

            bool cancelled = false;
            // A WinForms timer ticks only while the thread handles window messages. The cancel 300
            // ms in can run only if Sale keeps processing messages while it waits for the
            // terminal; otherwise cancelled stays false. Stop in the handler makes the timer fire
            // once.
            var timer = new System.Windows.Forms.Timer { Interval = 300 };
            timer.Tick += (sender, e) => { timer.Stop(); cancelled = pos.Run("CancelTransaction"); };
            timer.Start();
            pos.Set(1, "INV009").Set(2, "100").Set(44, "0");
            Assert.True(pos.Run("Sale"));
            Assert.True(cancelled);
            // The cancelled sale is declined, not refused: Run returned true with code 2.
            Assert.Equal("2", pos.Get(10));
            Assert.Equal("TRANSACTION CANCELLED", pos.Get(11));
        }

        [Theory, InlineData("ePOS"), InlineData("static"), InlineData("java")]
        public void SettleGivesTheBatchTotals(string kind)
        {
            Open(kind);
            // Settling first empties the batch, so the totals cover only the sale and refund
            // below: one sale and one refund, 1000 and 300, in variables 19 to 22.
            Approved("Settle");
            Sale("INV010", "1000");
            pos.Set(1, "INV011").Set(2, "300").Set(44, "0");
            Approved("Refund");

            Approved("Settle");
            Assert.Equal(new[] { "1", "1", "1000", "300" }, new[] { 19, 20, 21, 22 }.Select(pos.Get));
            Assert.NotEqual("", pos.Get(25));
            // A settle of the now empty batch leaves variable 19 empty.
            Approved("Settle");
            Assert.Equal("", pos.Get(19));
        }

        [Theory, InlineData("ePOS"), InlineData("static"), InlineData("java")]
        public void HostSession(string kind)
        {
            Open(kind);
            foreach (string operation in new[] { "SignOn", "SignOff", "Echo" })
            {
                // Each session operation returns variable 49 as it was sent.
                pos.Set(49, operation + "DATA");
                Approved(operation);
                Assert.Equal(operation + "DATA", pos.Get(49));
            }
        }

        [Theory, InlineData("ePOS"), InlineData("static"), InlineData("java")]
        public void TerminalMaintenance(string kind)
        {
            Open(kind);
            foreach (string operation in new[] { "Restart", "DownloadApp", "DownloadParam", "DownloadADK", "DownloadTPK", "SyncTMS" })
                Approved(operation);
        }

        [Theory, InlineData("ePOS"), InlineData("static"), InlineData("java")]
        public void GenericFunction(string kind)
        {
            Open(kind);
            // Variables 32, 33 and 37 are set; 33 and 37 come back unchanged.
            pos.Set(32, "F1").Set(33, "G1").Set(37, "G5");
            Approved("GenericFunction");
            Assert.Equal("G1", pos.Get(33));
            Assert.Equal("G5", pos.Get(37));
        }

        [Theory, InlineData("ePOS"), InlineData("static"), InlineData("java")]
        public void GetVersion(string kind)
        {
            Open(kind);
            Approved("GetVersion");
            Assert.Equal(new[] { "1.0.0", "PAXOS 1.0", "EMV 4.3" }, new[] { 41, 42, 43 }.Select(pos.Get));
        }

        [Theory, InlineData("ePOS"), InlineData("static"), InlineData("java")]
        public void Receipts(string kind)
        {
            Open(kind);
            // LastReceipt gives the latest sale, INV013. DuplicateReceipt finds INV012 by its
            // terminal invoice, and an unknown terminal invoice is declined.
            string first = Sale("INV012", "110");
            Sale("INV013", "120");

            Approved("LastReceipt");
            Assert.Equal("INV013", pos.Get(1));
            pos.Set(6, first);
            Approved("DuplicateReceipt");
            Assert.Equal("INV012", pos.Get(1));
            pos.Set(6, "999999");
            Declined("DuplicateReceipt", "INVOICE NOT FOUND");
        }

        [Theory, InlineData("ePOS"), InlineData("static"), InlineData("java")]
        public void DetailReports(string kind)
        {
            Open(kind);
            // Settling first leaves only these two sales in the batch, so the detail list holds
            // exactly INV014 and INV015, in that order.
            Approved("Settle");
            Sale("INV014", "210");
            Sale("INV015", "220");

            Approved("DetailReport");
            Approved("DetailReportPrintOnly");
            Approved("DetailReportWithResponse");
            XElement[] items = Json(pos.Result()).Element("TrxDetails").Elements().ToArray();
            Assert.Equal(new[] { "INV014", "INV015" }, items.Select(i => i.Element("ePosInvoice").Value));
            Assert.Equal(new[] { "210", "220" }, items.Select(i => i.Element("TrxAmount").Value));
        }

        [Theory, InlineData("ePOS"), InlineData("static"), InlineData("java")]
        public void SummaryReport(string kind)
        {
            Open(kind);
            Approved("Settle");
            Sale("INV016", "500");
            pos.Set(1, "INV017").Set(2, "200").Set(44, "0");
            Approved("Refund");

            Approved("SummaryReportWithResponse");
            XElement report = Json(pos.Result()).Element("SummaryReport");
            // Totals are zero-padded to 12 digits. A debit of 500, a credit of 200 and a net of
            // 500 - 200 = 300 become 000000000500, 000000000200 and 000000000300; element names
            // are as the library writes them.
            Assert.Equal(new[] { "SALE", "REFUND", "NET TOTAL" }, report.Element("Trasactions").Elements().Select(t => t.Element("TransactionType").Value));
            XElement totals = report.Element("Totals");
            Assert.Equal(new[] { "000000000500", "000000000200", "000000000300" }, new[] { "Debit", "Credit", "NetTotal" }.Select(n => totals.Element(n).Value));
        }

        [Theory, InlineData("ePOS"), InlineData("static"), InlineData("java")]
        public void LastTransactionWithResponse(string kind)
        {
            Open(kind);
            Sale("INV018", "130");
            Approved("LastTransactionWithResponse");
            // The message here is Approved in mixed case, not the APPROVED that Sale gives.
            Assert.Equal("Approved", pos.Get(11));
            Assert.Equal("INV018", pos.Get(1));
        }

        [Theory, InlineData("ePOS"), InlineData("static"), InlineData("java")]
        public void TransactionResultFormats(string kind)
        {
            Open(kind, "DATA", true);
            Sale("INV019", "140");
            // In the DATA format each name is padded to 30 characters before the colon. TrxAmount
            // has 9 characters, so 21 spaces follow it, then ": 140" and a newline.
            Assert.Contains("TrxAmount".PadRight(30) + ": 140\n", pos.Result());

            // Text from the terminal is escaped: the invoice comes back as it was sent.
            Open(kind, "XML");
            Sale("INV<&\"020", "150");
            // Relies on the answer starting with an XML declaration: the element is parsed from
            // just after its ?>. Without the declaration, IndexOf gives -1 and Substring(1) would
            // drop the first '<'.
            XElement xml = XElement.Parse(pos.Result().Substring(pos.Result().IndexOf("?>") + 2));
            Assert.Equal("150", xml.Element("TrxAmount").Value);
            Assert.Equal("INV<&\"020", xml.Element("EDCTrxNo").Value);

            Open(kind, "JSON", true);
            Sale("INV\"\\021", "160");
            // Formatted JSON spreads over several lines, and the quote and backslash in the
            // invoice survive the escaping.
            Assert.Contains("\n", pos.Result());
            Assert.Equal("160", Json(pos.Result()).Element("TrxAmount").Value);
            Assert.Equal("INV\"\\021", Json(pos.Result()).Element("EDCTrxNo").Value);

            // An answer that cannot be laid out gives the error answer, still valid JSON (no comma before a brace).
            Approved("DetailReportWithResponse");
            // List returns the library's own list object, so setting its first entry to null
            // changes the data the next Result lays out.
            pos.List("PAX_TxnDateTimeDetail")[0] = null;
            Assert.Equal("1", Json(pos.Result()).Element("ResponseCode").Value);
            // The pattern matches a comma followed only by whitespace and a closing brace, which
            // JSON does not allow.
            Assert.DoesNotMatch(",\\s*}", pos.Result());
        }

        [Theory, InlineData("ePOS"), InlineData("static"), InlineData("java")]
        public void ClearBufferAndDispose(string kind)
        {
            Open(kind);
            Assert.True(pos.Run("ClearBuffer"));
            Assert.Equal("Buffers Cleared", pos.Get(11));
            // The same caller still runs a sale after dispose, and the test's Dispose later calls
            // dispose on it again.
            pos.Dispose();
            Sale("INV022", "170");
        }

        [Theory, InlineData("ePOS"), InlineData("static"), InlineData("java")]
        public void TraceLog(string kind)
        {
            Open(kind);
            Sale("INV023", "180");
            // Configure turned log capture on with LogFolder as the folder. The log is one file
            // per day, named PAX_ plus the date as yyyyMMdd.
            string log = File.ReadAllText(Path.Combine(terminal.LogFolder, "PAX_" + DateTime.Now.ToString("yyyyMMdd") + ".log"));
            Assert.Contains("PAX_Sale", log);
            Assert.Contains("INV023", log);
        }

        [Theory, InlineData("ePOS"), InlineData("static")]
        public void MirrorMode(string kind)
        {
            Open(kind, mirrorOff: false);
            string mirrored = null;
            // OnDataReceived adds the handler through reflection, building a delegate of the
            // event's own type from the lambda's target and method. With mirror mode on, the
            // handler receives the sale's message.
            pos.OnDataReceived((source, e) => mirrored = e.data);
            Sale("INV024", "190");
            Assert.Equal("APPROVED", mirrored);
        }

        [Theory, InlineData("ePOS"), InlineData("static"), InlineData("java")]
        public void RequiredFieldErrors(string kind)
        {
            Open(kind);
            // Three refusals, each with Run returning false: an amount containing a letter,
            // variable 44 set to 12, and a card number of four digits.
            pos.Set(1, "INV025").Set(2, "12A").Set(44, "0");
            Assert.False(pos.Run("Sale"));
            Assert.Equal("Invalid Transaction Amount", pos.Get(11));
            pos.Set(1, "INV025").Set(2, "100").Set(44, "12");
            Assert.False(pos.Run("Sale"));
            Assert.Equal("Invalid Terminal Index", pos.Get(11));
            pos.Set(1, "INV025").Set(5, "1234").Set(39, "2901").Set(2, "100").Set(12, "A1");
            Assert.False(pos.Run("ManualAuth"));
            Assert.Equal("Invalid Card number", pos.Get(11));
        }

        [Theory, InlineData("ePOS"), InlineData("static"), InlineData("java")]
        public void ConfiguredPortMissing(string kind)
        {
            pos = new Caller(kind);
            // Configure's SetConfiguration still succeeds with a missing port. The Initialisation
            // that follows leaves the port error in variable 11, and a sale then returns false.
            terminal.Configure(pos, port: "COM9");
            Assert.Equal("COM port (COM9) not available", pos.Get(11));
            pos.Set(1, "INV026").Set(2, "100").Set(44, "0");
            Assert.False(pos.Run("Sale"));
        }

        [Theory, InlineData("ePOS"), InlineData("static"), InlineData("java")]
        public void TerminalDisconnectsDuringSale(string kind)
        {
            Open(kind);
            // The timer needs the sale to keep handling window messages; 300 ms in, it stops the
            // terminal, and Stop waits until COM7 is gone.
            var timer = new System.Windows.Forms.Timer { Interval = 300 };
            timer.Tick += (sender, e) => { timer.Stop(); terminal.Stop(); };
            timer.Start();
            try
            {
                pos.Set(1, "INV028").Set(2, "100").Set(44, "0");
                Assert.False(pos.Run("Sale"));
                Assert.Equal("Terminal disconnected", pos.Get(11));
            }
            finally
            {
                terminal.Start();
            }
            // After the restart, a sale on the same caller succeeds again.
            Sale("INV029", "100");
        }

        [Theory, InlineData("ePOS"), InlineData("static"), InlineData("java")]
        public void NoAckFromTerminal(string kind)
        {
            Open(kind);
            // SIGSTOP freezes the process, so COM7 stays but nothing answers. The finally kills
            // it, which works on a stopped process, and starts a new one, since nothing resumes
            // the frozen one.
            terminal.Pause();
            try
            {
                pos.Set(1, "INV027").Set(2, "100").Set(44, "0");
                Assert.False(pos.Run("Sale"));
                Assert.StartsWith("Terminal didn't respond to our request", pos.Get(11));
            }
            finally
            {
                terminal.Stop();
                terminal.Start();
            }
        }
    }
}
