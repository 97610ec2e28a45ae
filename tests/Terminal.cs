using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using IXVOTEC.IXVOTEC;
using Xunit;

// The tests share the serial port, the registry and the library's static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IXVOTEC.Tests
{
    /// <summary>
    /// Runs the terminal stand-in (with its socat pair) in a folder of its own, which becomes the working
    /// directory, so that the library finds the port COM7 there.
    /// </summary>
    public class Terminal : IDisposable
    {
        public const int SaleHold = 1000;
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "ixvotec-tests-" + Process.GetCurrentProcess().Id);
        public string LogFolder { get { return Path.Combine(Folder, "logs"); } }
        Process process;

        public Terminal()
        {
            Directory.CreateDirectory(LogFolder);
            Environment.CurrentDirectory = Folder;
            Start();
        }

        public void Start()
        {
            var ready = new ManualResetEventSlim();
            process = new Process
            {
                StartInfo = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PaxTerminal.exe") + "\" COM7 " + SaleHold)
                { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = Folder }
            };
            process.OutputDataReceived += (sender, e) =>
            {
                if (e.Data == null) return;
                File.AppendAllText(Path.Combine(Folder, "terminal.log"), e.Data + "\n");
                if (e.Data.StartsWith("Terminal ready")) ready.Set();
            };
            process.Start();
            process.BeginOutputReadLine();
            Assert.True(ready.Wait(30000), "terminal stand-in did not start");
        }

        /// <summary>
        /// Ends the stand-in; its port goes with it.
        /// </summary>
        public void Stop()
        {
            process.Kill();
            process.WaitForExit();
            while (File.Exists(Path.Combine(Folder, "COM7"))) Thread.Sleep(20);
        }

        /// <summary>
        /// Freezes the stand-in: the port stays, but nothing answers.
        /// </summary>
        public void Pause()
        {
            Process.Start("kill", "-STOP " + process.Id).WaitForExit();
        }

        /// <summary>
        /// Saves the settings through SetConfiguration and reads them back with Initialisation.
        /// </summary>
        public void Configure(Caller pos, string format = "JSON", bool formatted = false, bool mirrorOff = true, string port = "COM7")
        {
            pos.Set(50, port).Set(51, "10").Set(52, "120").Set(53, "600").Set(54, LogFolder).Set(55, "true")
                .Set(56, format).Set(57, formatted ? "true" : "false");
            pos.Property("PAX_TurnOffMirrorMode", mirrorOff);
            pos.Property("PAX_BluetoothDeviceInUse", "");
            Assert.True(pos.Run("SetConfiguration"));
            pos.Run("Initialisation");
        }

        public void Dispose()
        {
            Stop();
        }
    }

    [CollectionDefinition("terminal")]
    public class TerminalCollection : ICollectionFixture<Terminal>
    {
    }

    /// <summary>
    /// Calls one of the library's three classes as a caller does: "ePOS" on an instance, "static" (ePOSStatic) and
    /// "java" (JAVA.ePOS) through their static members.
    /// </summary>
    public class Caller : IDisposable
    {
        readonly Type type;
        readonly object pos;

        public Caller(string kind)
        {
            type = kind == "static" ? typeof(ePOSStatic) : kind == "java" ? typeof(JAVA.ePOS) : typeof(ePOS);
            pos = type == typeof(ePOS) ? new ePOS() : null;
        }

        public object Call(string name, params object[] arguments)
        {
            return type.GetMethod(name).Invoke(pos, arguments);
        }

        public Caller Set(int index, string value)
        {
            Call("SetVariable", index, value);
            return this;
        }

        public string Get(int index)
        {
            return (string)Call("GetVariable", index);
        }

        public bool Run(string operation)
        {
            return (bool)Call("PAX_" + operation);
        }

        public string Result()
        {
            return (string)Call("PAX_GetTransactionResult");
        }

        public void Property(string name, object value)
        {
            type.GetProperty(name).SetValue(pos, value);
        }

        public List<string> List(string name)
        {
            return (List<string>)type.GetField(name).GetValue(pos);
        }

        public void OnDataReceived(Action<object, dataReceivedEventArgs> handler)
        {
            EventInfo dataReceived = type.GetEvent("dataReceived");
            dataReceived.AddEventHandler(pos, Delegate.CreateDelegate(dataReceived.EventHandlerType, handler.Target, handler.Method));
        }

        public void Dispose()
        {
            Call("dispose");
        }
    }
}
