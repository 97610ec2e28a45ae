// Example caller: plays the point-of-sale program that loads the library.
//   Example.exe [--static|--java] ARG...
// N=value calls SetVariable(N, value), PAX_Name=value sets that property, any other word Name calls PAX_Name();
// Name@MS calls PAX_Name() from a timer MS milliseconds later, while the next operation waits (e.g. CancelTransaction@500).
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using IXVOTEC.IXVOTEC;

namespace Example
{
    static class Program
    {
        /// <summary>
        /// Only the default type gets an instance; for --static and --java, pos stays null, so
        /// reflection calls their members with no target object.
        /// </summary>
        static void Main(string[] args)
        {
            Type type = typeof(ePOS);
            if (args.FirstOrDefault() == "--static") type = typeof(ePOSStatic);
            if (args.FirstOrDefault() == "--java") type = typeof(IXVOTEC.JAVA.ePOS);
            object pos = type == typeof(ePOS) ? new ePOS() : null;

            // A type without a dataReceived event gets no handler. OnDataReceived must stay
            // public, because GetMethod(name) without binding flags finds only public methods.
            EventInfo dataReceived = type.GetEvent("dataReceived");
            if (dataReceived != null)
                dataReceived.AddEventHandler(pos, Delegate.CreateDelegate(dataReceived.EventHandlerType, typeof(Program).GetMethod("OnDataReceived")));

            foreach (string arg in args.Where(a => !a.StartsWith("--")))
            {
                int split = arg.IndexOf('=');
                int index;
                // A numeric prefix before '=' selects SetVariable, e.g. "5=abc" calls
                // SetVariable(5, "abc"). The check split > 0 sends a leading '=' to the later
                // branches.
                if (split > 0 && int.TryParse(arg.Substring(0, split), out index))
                {
                    Call(type, pos, "SetVariable", index, arg.Substring(split + 1));
                }
                else if (split > 0)
                {
                    PropertyInfo property = type.GetProperty(arg.Substring(0, split));
                    string value = arg.Substring(split + 1);
                    // Only bool properties are parsed, from "true" or "false"; every other
                    // property receives the raw string.
                    property.SetValue(pos, property.PropertyType == typeof(bool) ? (object)bool.Parse(value) : value);
                }
                else if (arg.Contains("@"))
                {
                    string[] parts = arg.Split('@');
                    Timer timer = new Timer { Interval = int.Parse(parts[1]) };
                    // The timer stops on its first tick, so the delayed operation runs once.
                    timer.Tick += (sender, e) => { timer.Stop(); Run(type, pos, parts[0]); };
                    timer.Start();
                }
                else
                {
                    Run(type, pos, arg);
                }
            }
        }

        static void Run(Type type, object pos, string operation)
        {
            // Each operation prints its return value, then variables 10 and 11, then the
            // transaction result.
            Console.WriteLine(operation + ": " + Call(type, pos, "PAX_" + operation));
            Console.WriteLine("  10 (ActionCode): " + Call(type, pos, "GetVariable", 10));
            Console.WriteLine("  11 (ResponseMsg): " + Call(type, pos, "GetVariable", 11));
            Console.WriteLine(Call(type, pos, "PAX_GetTransactionResult"));
        }

        static object Call(Type type, object pos, string name, params object[] parameters)
        {
            // The name must match exactly one public method; an overloaded name makes GetMethod
            // throw, and a missing one returns null before Invoke.
            return type.GetMethod(name).Invoke(pos, parameters);
        }

        public static void OnDataReceived(object source, dataReceivedEventArgs args)
        {
            Console.WriteLine("dataReceived: " + args.data);
        }
    }
}
