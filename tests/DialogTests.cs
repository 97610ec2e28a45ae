/*
 * Drives the library's settings dialogs and its SetConfiguration rules for each caller kind,
 * against the shared Terminal fixture whose COM7 link sits in the working directory. Dialog tests
 * open a dialog through Configuration, which queues steps for one WinForms timer and closes every
 * message box with another, collecting their texts in messages. Each test then checks those texts,
 * the run's result and what Saved reads back from the registry. The port-detection test stops the
 * terminal and restarts it in finally, because every test in the collection shares that one
 * terminal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Win32;
using Xunit;

namespace IXVOTEC.Tests
{
    /// <summary>
    /// The settings dialogs and the port detection, through the classes as a caller uses them.
    /// </summary>
    [Collection("terminal")]
    public class DialogTests : IDisposable
    {
        /// <summary>
        /// One terminal serves the whole "terminal" collection, and xUnit passes it in; the test
        /// here that stops it starts it again before leaving.
        /// </summary>
        readonly Terminal terminal;
        /// <summary>
        /// Texts of the message boxes closed during this test, in the order they appeared; xUnit
        /// builds a new instance per test, so each test starts with an empty list.
        /// </summary>
        readonly List<string> messages = new List<string>();
        /// <summary>
        /// Each test sets this itself; Dispose calls the library's dispose on it, and skips it when
        /// a test failed before creating it.
        /// </summary>
        Caller pos;

        public DialogTests(Terminal terminal)
        {
            this.terminal = terminal;
        }

        public void Dispose()
        {
            if (pos != null) pos.Dispose();
        }

        /// <summary>
        /// Reads one saved setting under HKCU\SOFTWARE\TRUST\IXVOTEC. Convert.ToString turns an
        /// absent value into an empty string, while an absent key leaves key null and throws.
        /// </summary>
        static string Saved(string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\TRUST\IXVOTEC"))
                return Convert.ToString(key.GetValue(name));
        }

        /// <summary>
        /// Looks the control up among the dialog's direct children by its name exactly as written;
        /// a wrong name gives null, and a control of another type gives an InvalidCastException.
        /// </summary>
        static T Field<T>(Form dialog, string name) where T : Control
        {
            return (T)dialog.Controls[name];
        }

        /// <summary>
        /// Opens the dialog through PAX_Configuration() and drives it from timers that run inside its modal loop: one
        /// does the steps on the dialog, one at a time; the other closes each message box the code shows (a timer does
        /// not tick again while its own handler waits on that box), keeping its text in messages.
        /// </summary>
        bool Configuration(params Action<Form>[] steps)
        {
            // Steps are taken in the order given, one per tick, so each step sees the fields as
            // the previous step left them.
            var pending = new Queue<Action<Form>>(steps);
            using (var stepper = new Timer { Interval = 100 })
            using (var closer = new Timer { Interval = 100 })
            {
                stepper.Tick += (sender, e) =>
                {
                    // Waits until a form is open and treats the first open form as the dialog;
                    // once the queue is empty the timer keeps ticking without effect.
                    if (pending.Count > 0 && Application.OpenForms.Count > 0) pending.Dequeue()(Application.OpenForms[0]);
                };
                closer.Tick += (sender, e) =>
                {
                    // MessageBoxForm and its private msgbox_text field are found by name through
                    // reflection. ToArray copies the matches first, because closing a box removes
                    // it from OpenForms while the list is being walked.
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToArray())
                    {
                        messages.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                        box.Close();
                    }
                };
                stepper.Start();
                closer.Start();
                // PAX_Configuration's modal loop drives both timers, which are disposed only after
                // it returns; it returns true in the tests where the dialog saved and false where
                // it was closed or cancelled.
                return pos.Run("Configuration");
            }
        }

        [Theory, InlineData("ePOS"), InlineData("static")]
        public void ConfigurationDialogSaves(string kind)
        {
            pos = new Caller(kind);
            terminal.Configure(pos);
            string savedAckTimeout = Saved("AckTimeout");
            object[] ports = null;
            string shownAckTimeout = null;

            // A single step reads the port list and the shown timeout before changing anything,
            // then saves; the closer shuts the success box and records its text.
            Assert.True(Configuration(dialog =>
            {
                ports = Field<ComboBox>(dialog, "cmbComport").Items.Cast<object>().ToArray();
                shownAckTimeout = Field<TextBox>(dialog, "txtAckTimeout").Text;
                Field<TextBox>(dialog, "txtAckTimeout").Text = "45";
                Field<ComboBox>(dialog, "cmbOutFormat").Text = "XML";
                Field<Button>(dialog, "cmdSave").PerformClick();
            }));

            // COM7, the link the terminal makes, is the only COM entry in the working directory,
            // so it is the only port listed.
            Assert.Equal(new object[] { "COM7" }, ports);
            Assert.Equal(savedAckTimeout, shownAckTimeout);
            Assert.Equal(new[] { "Successfully Saved Settings !!!" }, messages);
            Assert.Equal("45", Saved("AckTimeout"));
            // Initialisation reads the settings back. The answer parses as XML once the text after
            // the declaration's ?> is taken, which shows the format chosen in the dialog was
            // applied.
            Assert.True(pos.Run("Initialisation"));
            Assert.Equal("1", XElement.Parse(pos.Result().Substring(pos.Result().IndexOf("?>") + 2)).Element("ActionCode").Value);
        }

        [Theory, InlineData("ePOS"), InlineData("static")]
        public void ConfigurationDialogRefusals(string kind)
        {
            pos = new Caller(kind);
            terminal.Configure(pos);
            string savedAckTimeout = Saved("AckTimeout");

            // Each step fixes the field the previous step left invalid and breaks another, so each
            // Save shows one refusal: an empty ACK timeout, a TXN timeout of 12.5, then a missing
            // trace folder with log capture on. The last step closes without saving, so the run
            // returns false.
            Assert.False(Configuration(
                dialog =>
                {
                    Field<TextBox>(dialog, "txtAckTimeout").Text = "";
                    Field<Button>(dialog, "cmdSave").PerformClick();
                },
                dialog =>
                {
                    Field<TextBox>(dialog, "txtAckTimeout").Text = "20";
                    Field<TextBox>(dialog, "txtTxnTimeOut").Text = "12.5";
                    Field<Button>(dialog, "cmdSave").PerformClick();
                },
                dialog =>
                {
                    Field<TextBox>(dialog, "txtTxnTimeOut").Text = "120";
                    Field<TextBox>(dialog, "txtTracepath").Text = "/no/such/folder";
                    Field<CheckBox>(dialog, "chkLogCapture").Checked = true;
                    Field<Button>(dialog, "cmdSave").PerformClick();
                },
                dialog => Field<Button>(dialog, "cmdClose").PerformClick()));

            Assert.Equal(new[] { "Please Enter ACK/NAK Timeout", "Please Enter TXN Timeout", "Trace Folder Missing. Please create and SAVE" }, messages);
            // None of the refused saves wrote to the registry.
            Assert.Equal(savedAckTimeout, Saved("AckTimeout"));
        }

        [Fact]
        public void JavaConfigurationDialogFillsTheSettings()
        {
            // Configure is not called here. The step fills every field of the Java dialog, and OK
            // copies the values into JAVA.ePOS's static properties.
            pos = new Caller("java");
            object[] ports = null;

            Assert.True(Configuration(dialog =>
            {
                ports = Field<ComboBox>(dialog, "cmbComPort").Items.Cast<object>().ToArray();
                Field<ComboBox>(dialog, "cmbComPort").Text = "COM7";
                Field<TextBox>(dialog, "txtAckTimeout").Text = "40";
                Field<TextBox>(dialog, "txtTxnTimeout").Text = "130";
                Field<TextBox>(dialog, "txtSettleTimeout").Text = "700";
                Field<ComboBox>(dialog, "cmbOutputFromat").Text = "XML";
                Field<TextBox>(dialog, "txtLogPath").Text = terminal.LogFolder;
                Field<CheckBox>(dialog, "chkLogCaptureFlag").Checked = true;
                Field<Button>(dialog, "btnOK").PerformClick();
            }));

            Assert.Equal(new object[] { "COM7" }, ports);
            // Each expected value is compared as an object with the property's value, so every
            // property, the log capture flag included, must hold that exact string.
            Assert.Equal(new[] { "COM7", "40", "130", "700", "XML", "true" },
                new[] { "PAX_ComPort", "PAX_ACKTimeout", "PAX_TxnTimeout", "PAX_SettleTimeout", "PAX_ResOutputFormat", "PAX_LogCaptureFlag" }
                .Select(name => typeof(JAVA.ePOS).GetProperty(name).GetValue(null)));
            // SetConfiguration saves from those properties, so only the Bluetooth device is set
            // before it writes each value under its registry name.
            pos.Property("PAX_BluetoothDeviceInUse", "");
            Assert.True(pos.Run("SetConfiguration"));
            Assert.Equal(new[] { "COM7", "40", "130", "700", "XML" }, new[] { "Port", "AckTimeout", "TxnTimout", "SettleTimeout", "ResOutputFormat" }.Select(Saved));
        }

        [Fact]
        public void JavaConfigurationDialogRefusals()
        {
            pos = new Caller("java");

            // The steps run in order on one dialog: no output format selected, then log capture on
            // with an empty path, then a settle timeout that is not a number, then one of 100.
            // Both settle values give the same message, while 700 passed in the previous test.
            // Cancel ends the run with false.
            Assert.False(Configuration(
                dialog =>
                {
                    Field<ComboBox>(dialog, "cmbOutputFromat").SelectedIndex = -1;
                    Field<Button>(dialog, "btnOK").PerformClick();
                },
                dialog =>
                {
                    Field<ComboBox>(dialog, "cmbOutputFromat").Text = "JSON";
                    Field<CheckBox>(dialog, "chkLogCaptureFlag").Checked = true;
                    Field<TextBox>(dialog, "txtLogPath").Text = "";
                    Field<Button>(dialog, "btnOK").PerformClick();
                },
                dialog =>
                {
                    Field<CheckBox>(dialog, "chkLogCaptureFlag").Checked = false;
                    Field<TextBox>(dialog, "txtAckTimeout").Text = "40";
                    Field<TextBox>(dialog, "txtTxnTimeout").Text = "130";
                    Field<TextBox>(dialog, "txtSettleTimeout").Text = "six hundred";
                    Field<Button>(dialog, "btnOK").PerformClick();
                },
                dialog =>
                {
                    Field<TextBox>(dialog, "txtSettleTimeout").Text = "100";
                    Field<Button>(dialog, "btnOK").PerformClick();
                },
                dialog => Field<Button>(dialog, "btnCancel").PerformClick()));

            Assert.Equal(new[] { "Invalid \"Output Value\"", "Invalid \"Log Path\" Value", "Invalid \"TMS Timeout (Sec)\"", "Invalid \"TMS Timeout (Sec)\"" }, messages);
        }

        /// <summary>
        /// The minimum ACK timeout differs by class: 10 for ePOS, and 30 for ePOSStatic and
        /// JAVA.ePOS. An ACK timeout of 5 is saved as that minimum.
        /// </summary>
        [Theory, InlineData("ePOS", "10"), InlineData("static", "30"), InlineData("java", "30")]
        public void SetConfigurationRules(string kind, string minimumAckTimeout)
        {
            pos = new Caller(kind);
            terminal.Configure(pos);

            // Variables stay set between runs, so each step changes only what it tests, on top of
            // the values Configure set.
            pos.Set(51, "");
            Assert.False(pos.Run("SetConfiguration"));
            Assert.Equal("ACK Timeout Missing", pos.Get(11));
            pos.Set(51, "10").Set(54, "/no/such/folder");
            Assert.False(pos.Run("SetConfiguration"));
            Assert.Equal("Data Log Folder Doesn't exist", pos.Get(11));

            // Timeouts under their minimum are saved as the minimum.
            pos.Set(51, "5").Set(52, "90").Set(54, terminal.LogFolder);
            Assert.True(pos.Run("SetConfiguration"));
            // A TXN timeout of 90 is saved as 120.
            Assert.Equal(new[] { minimumAckTimeout, "120" }, new[] { "AckTimeout", "TxnTimout" }.Select(Saved));
        }

        [Theory, InlineData("ePOS"), InlineData("static"), InlineData("java")]
        public void SetConfigurationFindsThePort(string kind)
        {
            pos = new Caller(kind);
            // The port is first configured as COM9, which does not exist. Then an empty port lets
            // SetConfiguration fill it by detection, and COM7 is the only port it can find.
            terminal.Configure(pos, port: "COM9");

            pos.Set(50, "");
            Assert.True(pos.Run("SetConfiguration"));
            Assert.Equal("COM7", Saved("Port"));

            // Stop waits until the COM7 link is gone, so detection finds no port. The finally
            // restarts the terminal for the tests that follow, even when an assertion fails.
            terminal.Stop();
            try
            {
                pos.Set(50, "");
                Assert.False(pos.Run("SetConfiguration"));
                Assert.Equal("COM Port Not Found", pos.Get(11));
            }
            finally
            {
                terminal.Start();
            }
        }
    }
}
