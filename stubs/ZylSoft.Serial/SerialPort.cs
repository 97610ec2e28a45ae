// Replacement of the commercial ZylSoft.Serial library for this project, with only the members that
// src/ calls. It opens the port name as a path (a relative name such as COM7 is a file in the working
// directory, e.g. the pseudo-terminal link that socat makes), reads on a background thread and raises
// Received with the bytes of each read. It runs on Linux under Mono: it calls the C library directly,
// since Mono's System.IO.Ports cannot open a pseudo-terminal.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace ZylSoft.Serial
{
    public enum SerialCommPort { Custom }

    public enum SerialBaudRate { Baud115200 }

    public enum SerialParityBits { None }

    public enum SerialStopBits { One }

    public enum SerialDataWidth { Eight }

    /// <summary>
    /// State of the line: None when the port is lost, Connected while it is open.
    /// </summary>
    public enum SerialPortLineStatus { None = 0, Connected = 1 }

    public class DataEventArgs : EventArgs
    {
        public DataEventArgs(byte[] buffer)
        {
            Buffer = buffer;
        }

        public byte[] Buffer { get; private set; }
    }

    public class LineStatusEventArgs : EventArgs
    {
        public LineStatusEventArgs(SerialPortLineStatus lineStatus)
        {
            LineStatus = lineStatus;
        }

        public SerialPortLineStatus LineStatus { get; private set; }
    }

    public class SerialPort : IDisposable
    {
        const int O_RDWR = 2;
        const int O_NOCTTY = 0x100;
        const short POLLIN = 1;
        const int TCIFLUSH = 0;
        const int TCOFLUSH = 1;

        [StructLayout(LayoutKind.Sequential)]
        struct PollFd
        {
            public int fd;
            public short events;
            public short revents;
        }

        [DllImport("libc", SetLastError = true)]
        static extern int open(string path, int flags);

        [DllImport("libc", SetLastError = true)]
        static extern IntPtr read(int fd, byte[] buffer, IntPtr count);

        [DllImport("libc", SetLastError = true)]
        static extern IntPtr write(int fd, byte[] buffer, IntPtr count);

        [DllImport("libc")]
        static extern int close(int fd);

        [DllImport("libc")]
        static extern int poll([In, Out] PollFd[] fds, uint nfds, int timeout);

        [DllImport("libc")]
        static extern int tcflush(int fd, int queue);

        int handle = -1;
        Thread reader;
        // Taken around a write and its Sent, and by the reader before it raises Received,
        // so that Sent for a write comes before Received for an answer to it.
        readonly object eventOrder = new object();
        bool disposed;

        public event EventHandler<DataEventArgs> Received;
        public event EventHandler<DataEventArgs> Sent;
        public event EventHandler<LineStatusEventArgs> LineStatusChanged;

        public SerialCommPort Port { get; set; }
        public string CustomPortName { get; set; }
        public SerialBaudRate BaudRate { get; set; }
        public SerialParityBits ParityBits { get; set; }
        public SerialStopBits StopBits { get; set; }
        public SerialDataWidth DataWidth { get; set; }

        /// <summary>
        /// True when a port of that name exists.
        /// </summary>
        public static bool IsCommPortAvailable(string portName)
        {
            return !string.IsNullOrEmpty(portName) && File.Exists(portName);
        }

        public bool IsConnected()
        {
            return handle >= 0;
        }

        /// <summary>
        /// Opens CustomPortName for reading and writing; the port stays closed when that fails.
        /// A disposed port can't be opened again.
        /// </summary>
        public void Open()
        {
            if (disposed) throw new ObjectDisposedException(GetType().Name);
            if (IsConnected()) return;
            int fd = open(CustomPortName, O_RDWR | O_NOCTTY);
            if (fd < 0) return;
            handle = fd;
            reader = new Thread(() => readLoop(fd)) { IsBackground = true };
            reader.Start();
            LineStatusChanged?.Invoke(this, new LineStatusEventArgs(SerialPortLineStatus.Connected));
        }

        public void Close()
        {
            int fd = handle;
            if (fd < 0) return;
            handle = -1;
            if (reader != null && reader != Thread.CurrentThread) reader.Join();
            close(fd);
        }

        public void Dispose()
        {
            Close();
            disposed = true;
        }

        public void SendByte(byte value)
        {
            SendByteArray(new byte[] { value });
        }

        public void SendByteArray(byte[] buffer)
        {
            if (!IsConnected()) throw new IOException("Port not open");
            lock (eventOrder)
            {
                write(handle, buffer, (IntPtr)buffer.Length);
                Sent?.Invoke(this, new DataEventArgs(buffer));
            }
        }

        public void ClearInputBuffer()
        {
            if (IsConnected()) tcflush(handle, TCIFLUSH);
        }

        public void ClearOutputBuffer()
        {
            if (IsConnected()) tcflush(handle, TCOFLUSH);
        }

        /// <summary>
        /// Raises Received for each read, until the port is closed; a failed read means the port
        /// is lost, which closes it and raises LineStatusChanged with None.
        /// </summary>
        void readLoop(int fd)
        {
            byte[] buffer = new byte[4096];
            PollFd[] fds = { new PollFd { fd = fd, events = POLLIN } };
            while (handle == fd)
            {
                fds[0].revents = 0;
                if (poll(fds, 1, 50) <= 0) continue;
                long count = (long)read(fd, buffer, (IntPtr)buffer.Length);
                if (count <= 0)
                {
                    Close();
                    LineStatusChanged?.Invoke(this, new LineStatusEventArgs(SerialPortLineStatus.None));
                    return;
                }
                byte[] data = new byte[count];
                Array.Copy(buffer, data, count);
                lock (eventOrder) Received?.Invoke(this, new DataEventArgs(data));
            }
        }
    }
}
