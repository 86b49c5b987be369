// Stand-in for System.Management's WMI query on Mono, whose System.Management has no WMI. It
// answers "SELECT * FROM Win32_BIOS" from this machine's firmware data: the vendor and serial in
// /sys/class/dmi/id where present, else /etc/machine-id as the serial number. It holds no handles,
// so Dispose has nothing to release.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObject : IDisposable
    {
        private readonly Dictionary<string, object> _properties;

        internal ManagementObject(Dictionary<string, object> properties)
        {
            _properties = properties;
        }

        public object this[string propertyName] =>
            _properties.TryGetValue(propertyName, out var value) ? value : throw new ManagementException("Not found: " + propertyName);

        public void Dispose() { }
    }

    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message) { }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> _objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            _objects = objects;
        }

        public IEnumerator GetEnumerator() => _objects.GetEnumerator();

        public void Dispose() { }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string _query;

        public ManagementObjectSearcher(string queryString)
        {
            _query = queryString;
        }

        public ManagementObjectCollection Get()
        {
            // Any other query throws here, while WMI on Windows answers every valid WQL query for
            // its classes.
            if (!Regex.IsMatch(_query, @"^\s*SELECT\s+\*\s+FROM\s+Win32_BIOS\s*$", RegexOptions.IgnoreCase))
                throw new ManagementException("Only SELECT * FROM Win32_BIOS is answered here: " + _query);

            var serial = Read("/sys/class/dmi/id/product_serial") ?? Read("/etc/machine-id");
            return new ManagementObjectCollection(new List<ManagementObject>
            {
                new ManagementObject(new Dictionary<string, object>
                {
                    ["Manufacturer"] = Read("/sys/class/dmi/id/bios_vendor") ?? "",
                    ["SerialNumber"] = serial ?? ""
                })
            });
        }

        private static string Read(string path)
        {
            try
            {
                var text = File.ReadAllText(path).Trim();
                return text.Length > 0 ? text : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void Dispose() { }
    }
}
