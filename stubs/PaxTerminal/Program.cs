// Plain stand-in for the card-payment terminal (a device), for running and testing the library on this machine.
// It makes a pseudo-terminal pair with socat: the library's end is a link named after the port (COM7 by default) in
// the working directory, the stand-in's end is a link in the temp folder. It answers each request in the protocol the
// library writes and reads, keeps the approved transactions of its run as the open batch, and runs until stopped.
//   mono PaxTerminal.exe [PORT] [SALE_HOLD_MS]
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using ZylSoft.Serial;

namespace PaxTerminal
{
    /// <summary>
    /// One frame's data: fields (tag, value) in order; a tag may repeat in reports.
    /// </summary>
    class Fields : List<KeyValuePair<byte, byte[]>>
    {
        public byte[] Get(byte tag)
        {
            return this.Where(f => f.Key == tag).Select(f => f.Value).FirstOrDefault();
        }

        public string Text(byte tag)
        {
            byte[] value = Get(tag);
            return value == null ? null : Encoding.ASCII.GetString(value);
        }

        public string Digits(byte tag)
        {
            byte[] value = Get(tag);
            return value == null ? null : BitConverter.ToString(value).Replace("-", "");
        }

        public Fields Add(byte tag, byte[] value)
        {
            Add(new KeyValuePair<byte, byte[]>(tag, value));
            return this;
        }

        public Fields Set(byte tag, byte[] value)
        {
            RemoveAll(f => f.Key == tag);
            return Add(tag, value);
        }

        public static byte[] Ascii(string text)
        {
            return Encoding.ASCII.GetBytes(text);
        }

        /// <summary>
        /// Packs a string of hex digits (BCD for numbers), left-padded with zeros to the given byte count.
        /// </summary>
        public static byte[] Bcd(string digits, int bytes)
        {
            digits = digits.PadLeft(bytes * 2, '0');
            return Enumerable.Range(0, bytes).Select(i => Convert.ToByte(digits.Substring(i * 2, 2), 16)).ToArray();
        }
    }

    class Terminal
    {
        const byte STX = 0x02, ETX = 0x03, ACK = 0x06, NAK = 0x15;
        const byte Command = 0, Amount = 2, ExtraAmount = 3, CardNumber = 5, TerminalInvoice = 6, CardName = 7,
            ActionCode = 10, ResponseMsg = 11, AuthCode = 12, TxnDateTime = 13, TotalDbCount = 19, TotalCrCount = 20,
            TotalDbAmount = 21, TotalCrAmount = 22, RRN = 23, TID = 24, Batch = 25, MID = 26, Expiry = 39, Sign = 40,
            PosVersion = 41, OsVersion = 42, EmvVersion = 43, UniqueNum = 47, TransactionType = 50,
            MerchantName = 51, CardHolderVerf = 55, Currency = 56, TotalCount = 64, TotalAmount = 65, MoreToCome = 66,
            EPosInvoice = 1, RefrenceNumber = 68, OrderId = 69;

        static readonly Dictionary<string, string> transactionNames = new Dictionary<string, string>
        {
            { "01", "SALE" }, { "02", "SALE WITH TIP" }, { "03", "PRE-RECEIPT" }, { "04", "TIP ADJUST" }, { "05", "PRE-AUTH" },
            { "06", "PRE-AUTH COMPLETION" }, { "07", "REFUND" }, { "19", "MANUAL AUTH" }, { "23", "DO TRANSACTION" },
            { "41", "VERIFIED REFUND" }, { "42", "PRE-RECEIPT COMPLETION" }
        };

        readonly SerialPort port = new SerialPort();
        readonly BlockingCollection<byte[]> incoming = new BlockingCollection<byte[]>();
        readonly List<byte> pending = new List<byte>();
        readonly int saleHold;

        // Approved transactions of the open batch, each with its command and whether it was voided.
        readonly List<Tuple<string, Fields>> batch = new List<Tuple<string, Fields>>();
        readonly HashSet<Fields> voided = new HashSet<Fields>();
        Fields last;
        int nextInvoice = 1, batchNumber = 1;

        public Terminal(string path, int saleHold)
        {
            this.saleHold = saleHold;
            port.Port = SerialCommPort.Custom;
            port.CustomPortName = path;
            port.Received += (s, e) => incoming.Add(e.Buffer);
            port.Open();
            if (!port.IsConnected()) throw new IOException("Cannot open " + path);
        }

        public void Run()
        {
            while (true)
            {
                Fields request = NextRequest(Timeout.Infinite);
                if (request != null) Handle(request);
            }
        }

        /// <summary>
        /// Waits for the next message: a lone control byte or a whole frame. Null when the time runs out.
        /// </summary>
        byte[] NextMessage(int timeout)
        {
            while (true)
            {
                if (pending.Count > 0 && pending[0] != STX)
                {
                    byte[] control = { pending[0] };
                    pending.RemoveAt(0);
                    return control;
                }
                if (pending.Count >= 3 && pending.Count >= pending[1] * 256 + pending[2] + 5)
                {
                    int length = pending[1] * 256 + pending[2] + 5;
                    byte[] frame = pending.Take(length).ToArray();
                    pending.RemoveRange(0, length);
                    return frame;
                }
                byte[] chunk;
                if (!incoming.TryTake(out chunk, timeout)) return null;
                pending.AddRange(chunk);
            }
        }

        /// <summary>
        /// Waits for the next request frame and acknowledges it: ACK when its LRC checks, NAK when not.
        /// Returns its fields, or null when none came in time or it was refused.
        /// </summary>
        Fields NextRequest(int timeout)
        {
            byte[] frame = NextMessage(timeout);
            if (frame == null || frame.Length == 1) return null;
            byte[] data = frame.Skip(3).Take(frame.Length - 5).ToArray();
            if (frame[frame.Length - 2] != ETX || frame[frame.Length - 1] != Lrc(data))
            {
                port.SendByte(NAK);
                return null;
            }
            port.SendByte(ACK);
            Fields fields = new Fields();
            for (int i = 0; i + 2 < data.Length && data[i] == 0x6F; i += 3 + data[i + 2])
                fields.Add(data[i + 1], data.Skip(i + 3).Take(data[i + 2]).ToArray());
            return fields;
        }

        /// <summary>
        /// Sends answer frames one by one, each after a short pause and each waiting for the library's ACK.
        /// The request's fields are echoed and its sign (field 40) closes every frame.
        /// </summary>
        void Answer(Fields request, params Fields[] frames)
        {
            for (int i = 0; i < frames.Length; i++)
            {
                Fields answer = frames[i];
                answer.Set(MoreToCome, new byte[] { (byte)(i == frames.Length - 1 ? 0 : 1) });
                answer.Set(Sign, request.Get(Sign));
                byte[] data = answer.SelectMany(f => new byte[] { 0x6F, f.Key, (byte)f.Value.Length }.Concat(f.Value)).ToArray();
                byte[] frame = new byte[] { STX, (byte)(data.Length / 256), (byte)(data.Length % 256) }
                    .Concat(data).Concat(new byte[] { ETX, Lrc(data) }).ToArray();
                Thread.Sleep(200);
                port.SendByteArray(frame);
                Console.WriteLine("  answer " + answer.Text(ResponseMsg));
                // The library may drop its ACK unsent when it clears its output for the next request: a frame that
                // comes instead is that request.
                byte[] reply = NextMessage(5000);
                if (reply != null && reply.Length > 1) pending.InsertRange(0, reply);
            }
        }

        static byte Lrc(byte[] data)
        {
            return data.Aggregate((byte)0, (a, b) => (byte)(a ^ b));
        }

        static Fields Reply(Fields request, bool approved, string message, IEnumerable<KeyValuePair<byte, byte[]>> record = null)
        {
            Fields answer = new Fields();
            answer.AddRange(request.Where(f => f.Key != Sign && f.Key != MoreToCome && (record == null || record.All(r => r.Key != f.Key))));
            if (record != null) answer.AddRange(record);
            answer.Set(ActionCode, new byte[] { (byte)(approved ? 1 : 2) });
            return answer.Set(ResponseMsg, Fields.Ascii(message));
        }

        void Handle(Fields request)
        {
            string command = request.Digits(Command);
            Console.WriteLine("request " + command);
            Fields found;
            switch (command)
            {
                case "01":
                    // A sale waits before its answer; a Cancel that comes meanwhile drops it.
                    DateTime until = DateTime.Now.AddMilliseconds(saleHold);
                    for (int left; (left = (int)(until - DateTime.Now).TotalMilliseconds) > 0;)
                    {
                        Fields cancel = NextRequest(left);
                        if (cancel == null || cancel.Digits(Command) != "40") continue;
                        Answer(cancel, Reply(cancel, false, "TRANSACTION CANCELLED"));
                        return;
                    }
                    Answer(request, Transaction(command, request));
                    break;

                case "08":
                    found = Find(request.Digits(TerminalInvoice));
                    if (found != null) voided.Add(found);
                    Answer(request, Reply(request, found != null, found != null ? "VOIDED" : "INVOICE NOT FOUND", found));
                    break;

                case "18":
                    found = Find(request.Digits(TerminalInvoice));
                    Answer(request, Reply(request, found != null, found != null ? "APPROVED" : "INVOICE NOT FOUND", found));
                    break;

                case "17":
                case "34":
                    Answer(request, Reply(request, last != null, last != null ? "APPROVED" : "NO TRANSACTION", last));
                    break;

                case "25":
                    found = batch.Where(t => t.Item1 == "23" && t.Item2.Text(UniqueNum) == request.Text(UniqueNum))
                        .Select(t => t.Item2).LastOrDefault();
                    Answer(request, Reply(request, found != null, found != null ? "APPROVED" : "TRANSACTION NOT FOUND", found));
                    break;

                case "36":
                    Fields[] items = Open().Select(t => Reply(request, true, "APPROVED", t.Item2)).ToArray();
                    Answer(request, items.Length > 0 ? items : new[] { Reply(request, true, "NO TRANSACTION") });
                    break;

                case "35":
                    Answer(request, Summary(request));
                    break;

                case "09":
                    Answer(request, Reply(request, true, "SETTLEMENT DONE", Totals(Open())
                        .Add(Batch, Fields.Bcd(batchNumber.ToString(), 3))));
                    batch.Clear();
                    voided.Clear();
                    batchNumber++;
                    break;

                case "22":
                    Answer(request, Reply(request, true, "APPROVED", new Fields()
                        .Add(PosVersion, Fields.Ascii("1.0.0")).Add(OsVersion, Fields.Ascii("PAXOS 1.0")).Add(EmvVersion, Fields.Ascii("EMV 4.3"))));
                    break;

                case "40":
                    Answer(request, Reply(request, false, "NO TRANSACTION TO CANCEL"));
                    break;

                default:
                    if (transactionNames.ContainsKey(command)) Answer(request, Transaction(command, request));
                    else Answer(request, Reply(request, true, "APPROVED"));
                    break;
            }
        }

        /// <summary>
        /// Approves a transaction: adds what a terminal adds, and keeps it in the open batch.
        /// </summary>
        Fields Transaction(string command, Fields request)
        {
            string card = request.Digits(CardNumber) ?? "4111111111111111";
            card = card.TrimStart('0');
            // A transaction that names an open one by terminal invoice (a completion, a tip adjust) replaces it.
            Fields original = Find(request.Digits(TerminalInvoice));
            if (original != null) voided.Add(original);
            int invoice = nextInvoice++;
            DateTime now = DateTime.Now;
            Fields record = new Fields()
                .Add(TerminalInvoice, Fields.Bcd(invoice.ToString(), 3))
                .Add(Amount, request.Get(Amount) ?? (original != null ? original.Get(Amount) : Fields.Bcd("0", 6)))
                .Add(AuthCode, Fields.Ascii((invoice * 7919 % 1000000).ToString("D6")))
                .Add(RRN, Fields.Ascii(now.ToString("yyMMdd") + invoice.ToString("D6")))
                .Add(TID, Fields.Ascii("12345678"))
                .Add(MID, Fields.Ascii("000000000123456"))
                .Add(MerchantName, Fields.Ascii("IXVOTEC TEST MERCHANT"))
                .Add(CardName, Fields.Ascii(card.StartsWith("5") ? "MASTERCARD" : "VISA"))
                .Add(CardNumber, Fields.Bcd(card.Substring(0, 6) + new string('F', card.Length - 10) + card.Substring(card.Length - 4), (card.Length + 1) / 2))
                .Add(Expiry, request.Get(Expiry) ?? Fields.Bcd("2812", 2))
                .Add(TxnDateTime, Fields.Bcd(now.ToString("yyyyMMddHHmmss"), 7))
                .Add(CardHolderVerf, new byte[] { 1 })
                .Add(Currency, Fields.Ascii("USD"))
                .Add(TransactionType, Fields.Ascii(transactionNames[command]));
            // Reports read these of every transaction, so they are kept even when the request left them out.
            foreach (byte tag in new[] { EPosInvoice, RefrenceNumber, OrderId }) record.Add(tag, request.Get(tag) ?? new byte[0]);
            Fields answer = Reply(request, true, "APPROVED", record);
            last = new Fields();
            last.AddRange(answer.Where(f => f.Key != ActionCode && f.Key != ResponseMsg));
            batch.Add(Tuple.Create(command, last));
            return answer;
        }

        Fields Find(string terminalInvoice)
        {
            return Open().Select(t => t.Item2).FirstOrDefault(t => t.Digits(TerminalInvoice) == terminalInvoice);
        }

        IEnumerable<Tuple<string, Fields>> Open()
        {
            return batch.Where(t => !voided.Contains(t.Item2));
        }

        static bool IsRefund(string command)
        {
            return command == "07" || command == "41";
        }

        static long Value(Fields record)
        {
            return long.Parse(record.Digits(Amount) ?? "0") + long.Parse(record.Digits(ExtraAmount) ?? "0");
        }

        static Fields Totals(IEnumerable<Tuple<string, Fields>> transactions)
        {
            var debits = transactions.Where(t => !IsRefund(t.Item1)).ToList();
            var credits = transactions.Where(t => IsRefund(t.Item1)).ToList();
            return new Fields()
                .Add(TotalDbCount, Fields.Bcd(debits.Count.ToString(), 3))
                .Add(TotalCrCount, Fields.Bcd(credits.Count.ToString(), 3))
                .Add(TotalDbAmount, Fields.Bcd(debits.Sum(t => Value(t.Item2)).ToString(), 6))
                .Add(TotalCrAmount, Fields.Bcd(credits.Sum(t => Value(t.Item2)).ToString(), 6));
        }

        /// <summary>
        /// One frame per card name (SALE and REFUND rows with count and amount, then NET TOTAL), then the grand total
        /// (DEBIT, CREDIT and NET TOTAL amounts).
        /// </summary>
        Fields[] Summary(Fields request)
        {
            var frames = new List<Fields>();
            foreach (var card in Open().GroupBy(t => t.Item2.Text(CardName)))
            {
                long sales = card.Where(t => !IsRefund(t.Item1)).Sum(t => Value(t.Item2));
                long refunds = card.Where(t => IsRefund(t.Item1)).Sum(t => Value(t.Item2));
                frames.Add(Reply(request, true, "APPROVED", new Fields()
                    .Add(CardName, Fields.Ascii(card.Key))
                    .Add(TransactionType, Fields.Ascii("SALE"))
                    .Add(TotalCount, Fields.Bcd(card.Count(t => !IsRefund(t.Item1)).ToString(), 3))
                    .Add(TotalAmount, Fields.Bcd(sales.ToString(), 6))
                    .Add(TransactionType, Fields.Ascii("REFUND"))
                    .Add(TotalCount, Fields.Bcd(card.Count(t => IsRefund(t.Item1)).ToString(), 3))
                    .Add(TotalAmount, Fields.Bcd(refunds.ToString(), 6))
                    .Add(TransactionType, Fields.Ascii("NET TOTAL"))
                    .Add(TotalAmount, Fields.Bcd((sales - refunds).ToString(), 6))));
            }
            long debit = Open().Where(t => !IsRefund(t.Item1)).Sum(t => Value(t.Item2));
            long credit = Open().Where(t => IsRefund(t.Item1)).Sum(t => Value(t.Item2));
            frames.Add(Reply(request, true, "APPROVED", new Fields()
                .Add(CardName, Fields.Ascii("GRAND TOTAL"))
                .Add(TransactionType, Fields.Ascii("DEBIT"))
                .Add(TotalAmount, Fields.Bcd(debit.ToString(), 6))
                .Add(TransactionType, Fields.Ascii("CREDIT"))
                .Add(TotalAmount, Fields.Bcd(credit.ToString(), 6))
                .Add(TransactionType, Fields.Ascii("NET TOTAL"))
                .Add(TotalAmount, Fields.Bcd((debit - credit).ToString(), 6))));
            return frames.ToArray();
        }
    }

    static class Program
    {
        static void Main(string[] args)
        {
            string portName = args.Length > 0 ? args[0] : "COM7";
            int saleHold = args.Length > 1 ? int.Parse(args[1]) : 300;
            string far = Path.Combine(Path.GetTempPath(), "paxterminal-" + Process.GetCurrentProcess().Id);

            // socat ends when this program does: the shell's read ends with the closed input and stops it.
            Process.Start(new ProcessStartInfo("/bin/sh",
                "-c \"socat pty,raw,echo=0,link=" + portName + " pty,raw,echo=0,link=" + far + " & read x; kill $!\"")
                { UseShellExecute = false, RedirectStandardInput = true });
            while (!File.Exists(far) || !File.Exists(portName)) Thread.Sleep(20);

            Terminal terminal = new Terminal(far, saleHold);
            Console.WriteLine("Terminal ready on " + portName);
            terminal.Run();
        }
    }
}
