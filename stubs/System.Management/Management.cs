// Stand-in for WMI (System.Management) and the monitor it controls, used on every system but Windows.
// The monitor is the text file named by the environment variable WMI_MONITOR, with lines such as
// "Level=0,25,50,75,100" and "CurrentBrightness=50"; without that file there is no monitor.
using System.Collections;
using System.IO;
using System.Linq;

namespace System.Management
{
    public class ManagementScope
    {
        /// <summary>
        /// The path is ignored in this stub, unlike the real ManagementScope, which keeps it as the
        /// namespace to connect to.
        /// </summary>
        public ManagementScope(string path)
        {
        }
    }

    public class SelectQuery
    {
        internal readonly string ClassName;

        public SelectQuery(string className)
        {
            ClassName = className;
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly SelectQuery query;

        public ManagementObjectSearcher(ManagementScope scope, SelectQuery query)
        {
            this.query = query;
        }

        public ManagementObjectCollection Get()
        {
            string file = Environment.GetEnvironmentVariable("WMI_MONITOR");
            bool found = File.Exists(file) && (query.ClassName == "WmiMonitorBrightness" || query.ClassName == "WmiMonitorBrightnessMethods");
            return new ManagementObjectCollection(found ? new[] { new ManagementObject(file) } : new ManagementObject[0]);
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly ManagementObject[] objects;

        internal ManagementObjectCollection(ManagementObject[] objects)
        {
            this.objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObject
    {
        private readonly string file;

        internal ManagementObject(string file)
        {
            this.file = file;
        }

        public object GetPropertyValue(string propertyName)
        {
            string value = File.ReadAllLines(file).First(line => line.StartsWith(propertyName + "=")).Substring(propertyName.Length + 1);
            if (propertyName == "Level")
            {
                return value.Split(',').Select(byte.Parse).ToArray();
            }
            return byte.Parse(value);
        }

        public object InvokeMethod(string methodName, object[] args)
        {
            // Only WmiSetBrightness works here, and only its second argument is used, unlike WMI,
            // which runs any method the class defines.
            if (methodName != "WmiSetBrightness")
            {
                throw new NotSupportedException(methodName);
            }
            string brightness = "CurrentBrightness=" + Convert.ToByte(args[1]);
            File.WriteAllLines(file, File.ReadAllLines(file).Select(line => line.StartsWith("CurrentBrightness=") ? brightness : line));
            return null;
        }
    }
}
