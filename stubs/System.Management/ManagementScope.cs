// Stand-in for System.Management, the WMI client: Mono's throws NotImplementedException on Connect, and the WMI
// service is Windows' own. It serves one repository file, an XML file named by the environment variable
// WMI_REPOSITORY, that lists namespaces and in each the objects by path with their properties:
//   <repository><namespace name="root\cimv2"><object path="Win32_Service.Name='W3SVC'">
//     <property name="State" value="Running" /></object></namespace></repository>
// Only this machine answers. It holds only the members that MeldaVia calls.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace System.Management
{
    public enum AuthenticationLevel
    {
        PacketPrivacy = 6
    }

    public class ConnectionOptions
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public AuthenticationLevel Authentication { get; set; }
    }

    public class ObjectGetOptions { }

    public class ManagementPath
    {
        public string Path { get; private set; }

        public ManagementPath(string path) { Path = path; }
    }

    public class ObjectQuery
    {
        public string QueryString { get; private set; }

        public ObjectQuery(string query) { QueryString = query; }
    }

    public class ManagementScope
    {
        private readonly string path;
        internal string Repository;
        internal XmlElement Namespace;

        public ManagementScope(string path) : this(path, null) { }

        public ManagementScope(string path, ConnectionOptions options) { this.path = path; }

        public bool IsConnected { get { return Namespace != null; } }

        /// <summary>
        /// Opens \\HOST\NAMESPACE where HOST is this machine and the namespace is in the repository; throws otherwise.
        /// </summary>
        public void Connect()
        {
            Match m = Regex.Match(path, @"^\\\\([^\\]+)\\(.+)$");
            string host = m.Groups[1].Value;
            if (!m.Success || !(host == "." || host.Equals("localhost", StringComparison.OrdinalIgnoreCase) || host.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase)))
            {
                throw new InvalidOperationException("The RPC server is unavailable: " + path);
            }
            Repository = Environment.GetEnvironmentVariable("WMI_REPOSITORY");
            Namespace = find(Load().DocumentElement, "namespace", "name", m.Groups[2].Value);
            if (Namespace == null)
            {
                throw new InvalidOperationException("Invalid namespace: " + m.Groups[2].Value);
            }
        }

        internal XmlDocument Load()
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(Repository);
            return doc;
        }

        /// <summary>
        /// The child element tag whose attribute key equals value, ignoring case, or null.
        /// </summary>
        internal static XmlElement find(XmlElement parent, string tag, string key, string value)
        {
            return parent.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.Name == tag && e.GetAttribute(key).Equals(value, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class PropertyData
    {
        public string Name { get; internal set; }
        public object Value { get; set; }
    }

    public class PropertyDataCollection : IEnumerable<PropertyData>
    {
        private readonly List<PropertyData> items = new List<PropertyData>();

        /// <summary>
        /// Throws for a name the object does not have.
        /// </summary>
        public PropertyData this[string name]
        {
            get { return items.Find(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase)) ?? throw new ArgumentException("Not found: " + name); }
        }

        internal void Add(PropertyData p) { items.Add(p); }

        public IEnumerator<PropertyData> GetEnumerator() { return items.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
    }

    public class ManagementObject
    {
        private readonly ManagementScope scope;
        private readonly ManagementPath path;

        public PropertyDataCollection Properties { get; } = new PropertyDataCollection();

        public ManagementObject(ManagementScope scope, ManagementPath path, ObjectGetOptions options)
        {
            this.scope = scope;
            this.path = path;
        }

        internal ManagementObject(ManagementScope scope, XmlElement node) : this(scope, new ManagementPath(node.GetAttribute("path")), null)
        {
            read(node);
        }

        /// <summary>
        /// Loads the object at its path; throws where the namespace has none.
        /// </summary>
        public void Get()
        {
            if (!scope.IsConnected)
            {
                scope.Connect();
            }
            read(ManagementScope.find(scope.Namespace, "object", "path", path.Path) ?? throw new InvalidOperationException("Not found: " + path.Path));
        }

        private void read(XmlElement node)
        {
            foreach (XmlElement p in node.SelectNodes("property"))
            {
                Properties.Add(new PropertyData { Name = p.GetAttribute("name"), Value = p.GetAttribute("value") });
            }
        }

        /// <summary>
        /// Writes the property values back into the repository file.
        /// </summary>
        public void Put()
        {
            XmlDocument doc = scope.Load();
            XmlElement ns = ManagementScope.find(doc.DocumentElement, "namespace", "name", scope.Namespace.GetAttribute("name"));
            XmlElement node = ManagementScope.find(ns, "object", "path", path.Path);
            foreach (PropertyData p in Properties)
            {
                ((XmlElement)node.SelectSingleNode("property[@name='" + p.Name + "']")).SetAttribute("value", Convert.ToString(p.Value));
            }
            doc.Save(scope.Repository);
        }
    }

    public class ManagementObjectCollection : IEnumerable<ManagementObject>
    {
        private readonly List<ManagementObject> items;

        internal ManagementObjectCollection(List<ManagementObject> items) { this.items = items; }

        public int Count { get { return items.Count; } }

        public IEnumerator<ManagementObject> GetEnumerator() { return items.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
    }

    public class ManagementObjectSearcher
    {
        private readonly ManagementScope scope;
        private readonly ObjectQuery query;

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            this.scope = scope;
            this.query = query;
        }

        /// <summary>
        /// Answers SELECT * FROM Class with the objects whose path starts with that class; throws for any other query.
        /// </summary>
        public ManagementObjectCollection Get()
        {
            Match m = Regex.Match(query.QueryString, @"^\s*SELECT\s+\*\s+FROM\s+(\w+)\s*$", RegexOptions.IgnoreCase);
            if (!m.Success)
            {
                throw new InvalidOperationException("Invalid query: " + query.QueryString);
            }
            if (!scope.IsConnected)
            {
                scope.Connect();
            }
            return new ManagementObjectCollection(scope.Namespace.SelectNodes("object").Cast<XmlElement>()
                .Where(o => o.GetAttribute("path").Split('.')[0].Equals(m.Groups[1].Value, StringComparison.OrdinalIgnoreCase))
                .Select(o => new ManagementObject(scope, o)).ToList());
        }
    }
}
