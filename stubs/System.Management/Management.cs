// Stand-in for Windows' WMI (System.Management) and the notebook firmware behind it, so that
// Library and WMIControl run off Windows. It holds only the types and members that 001 calls, and
// answers "select * from <Class>" for the firmware's classes in root\wmi (see Firmware.cs). On
// Windows, Library takes the real System.Management package instead.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace System.Management
{
    public enum ImpersonationLevel
    {
        Impersonate
    }

    public class ConnectionOptions
    {
        public ImpersonationLevel Impersonation { get; set; }

        public bool EnablePrivileges { get; set; }
    }

    public class InvokeMethodOptions
    {
    }

    public class ManagementScope
    {
        private readonly string path;

        public ManagementScope(string path, ConnectionOptions options)
        {
            this.path = path;
        }

        /// <summary>
        /// Only the firmware's namespace, root\wmi, exists here.
        /// </summary>
        public void Connect()
        {
            if (!path.EndsWith(@"root\wmi", StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("Invalid namespace: " + path);
            }
        }
    }

    public class WqlObjectQuery
    {
        public WqlObjectQuery(string queryString)
        {
            QueryString = queryString;
        }

        internal string QueryString { get; }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly WqlObjectQuery query;

        public ManagementObjectSearcher(ManagementScope scope, WqlObjectQuery query)
        {
            this.query = query;
        }

        /// <summary>
        /// Runs the query anew on each call, as WMI does.
        /// </summary>
        public ManagementObjectCollection Get()
        {
            Match m = Regex.Match(query.QueryString, @"^\s*select\s+\*\s+from\s+(\w+)\s*$", RegexOptions.IgnoreCase);
            if (!m.Success)
            {
                throw new InvalidOperationException("Invalid query: " + query.QueryString);
            }
            return new ManagementObjectCollection(Firmware.Instances(m.Groups[1].Value));
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable<ManagementObject>
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator<ManagementObject> GetEnumerator()
        {
            return objects.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class PropertyData
    {
        internal PropertyData(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }

    public class PropertyDataCollection
    {
        private readonly ManagementBaseObject owner;

        internal PropertyDataCollection(ManagementBaseObject owner)
        {
            this.owner = owner;
        }

        public PropertyData this[string propertyName]
        {
            get { return new PropertyData(owner[propertyName]); }
        }
    }

    /// <summary>
    /// A class instance or a method's parameter set: named properties, case-insensitive as in WMI.
    /// A name the class does not declare throws.
    /// </summary>
    public class ManagementBaseObject
    {
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal ManagementBaseObject(params string[] propertyNames)
        {
            foreach (string name in propertyNames)
            {
                values[name] = null;
            }
        }

        public object this[string propertyName]
        {
            get
            {
                if (!values.TryGetValue(propertyName, out object value))
                {
                    throw new ArgumentException("Not found: " + propertyName);
                }
                return value;
            }
        }

        public PropertyDataCollection Properties
        {
            get { return new PropertyDataCollection(this); }
        }

        public void SetPropertyValue(string propertyName, object propertyValue)
        {
            if (!values.ContainsKey(propertyName))
            {
                throw new ArgumentException("Not found: " + propertyName);
            }
            values[propertyName] = propertyValue;
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal string className;

        /// <summary>
        /// An object bound to no instance: its methods throw.
        /// </summary>
        public ManagementObject()
        {
        }

        internal ManagementObject(string className, params string[] propertyNames) : base(propertyNames)
        {
            this.className = className;
        }

        public ManagementBaseObject GetMethodParameters(string methodName)
        {
            return new ManagementBaseObject(Firmware.Method(className, methodName));
        }

        public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, InvokeMethodOptions options)
        {
            Firmware.Method(className, methodName);
            return Firmware.Invoke(className, methodName, inParameters);
        }
    }
}
