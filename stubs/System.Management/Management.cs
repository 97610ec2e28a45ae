// Plain stand-in for Windows' WMI (System.Management), which Mono does not implement, with only what the library
// calls. It answers the query for Win32_PnPEntity: each port named COM and digits in the working directory (such as
// the link that the terminal stand-in makes) is a PnP serial port of the terminal, "USB Serial Port (PAX) (COMn)",
// kept when it fits the query's LIKE pattern. Any other query finds nothing.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObject
    {
        readonly Dictionary<string, object> properties;

        internal ManagementObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        public object GetPropertyValue(string propertyName)
        {
            return properties[propertyName];
        }
    }

    public class ManagementObjectCollection : IEnumerable<ManagementObject>, IDisposable
    {
        readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public int Count
        {
            get { return objects.Count; }
        }

        public IEnumerator<ManagementObject> GetEnumerator()
        {
            return objects.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        readonly string query;

        public ManagementObjectSearcher(string queryString)
        {
            query = queryString;
        }

        public ManagementObjectCollection Get()
        {
            var found = new List<ManagementObject>();
            Match select = Regex.Match(query, @"^\s*select\s+\*\s+from\s+Win32_PnPEntity\s+where\s+Caption\s+like\s+'(.*)'\s*$", RegexOptions.IgnoreCase);
            if (select.Success)
            {
                string like = "^" + string.Concat(select.Groups[1].Value.Select(c => c == '%' ? ".*" : c == '_' ? "." : Regex.Escape(c.ToString()))) + "$";
                foreach (string port in Directory.GetFileSystemEntries(".").Select(Path.GetFileName).Where(name => Regex.IsMatch(name, @"^COM\d+$")).OrderBy(name => name))
                {
                    string caption = "USB Serial Port (PAX) (" + port + ")";
                    if (Regex.IsMatch(caption, like, RegexOptions.IgnoreCase))
                        found.Add(new ManagementObject(new Dictionary<string, object> { { "Caption", caption }, { "Name", caption } }));
                }
            }
            return new ManagementObjectCollection(found);
        }

        public void Dispose()
        {
        }
    }
}
