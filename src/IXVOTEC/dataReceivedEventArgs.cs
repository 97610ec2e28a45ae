/*
 * Holds three settable strings passed with an event; all start null and nothing here validates
 * them.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;
using System.IO.Ports;
using ZylSoft.Serial;

namespace IXVOTEC.IXVOTEC
{
    public class dataReceivedEventArgs : EventArgs
    {
        public string data { get; set; }
        public string errorCode { get; set; }
        public string fulldata { get; set; }
    }
}
