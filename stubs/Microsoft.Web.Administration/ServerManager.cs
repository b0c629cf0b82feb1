// Stand-in for Microsoft.Web.Administration, the IIS management API, which NuGet does not serve and which needs IIS
// itself. It plays the IIS server of this machine: it reads the applicationHost.config that the registry names
// (InetStp InstallPath + \config\applicationHost.config) and gives each site and pool the state that IIS gives it when
// it starts. It holds only the members that MeldaVia calls.
using System;
using System.Collections.Generic;
using System.Xml;

namespace Microsoft.Web.Administration
{
    public enum ObjectState
    {
        Starting = 0,
        Started = 1,
        Stopping = 2,
        Stopped = 3,
        Unknown = 4
    }

    public class ConfigurationElementSchema
    {
        public string Name { get; internal set; }
    }

    public class Binding
    {
        public string Protocol { get; internal set; }
        public string BindingInformation { get; internal set; }
        public byte[] CertificateHash { get; internal set; }
        public string CertificateStoreName { get; internal set; }
        public ConfigurationElementSchema Schema { get; } = new ConfigurationElementSchema { Name = "binding" };
    }

    public class Site
    {
        public string Name { get; internal set; }
        public ObjectState State { get; internal set; }
        public List<Binding> Bindings { get; } = new List<Binding>();
    }

    public class SiteCollection : List<Site>
    {
        /// <summary>
        /// The site of that name, ignoring case, or null.
        /// </summary>
        public Site this[string name]
        {
            get { return Find(s => s.Name.Equals(name, StringComparison.OrdinalIgnoreCase)); }
        }
    }

    public class ApplicationPool
    {
        public string Name { get; internal set; }
        public ObjectState State { get; internal set; }
    }

    public class ServerManager : IDisposable
    {
        public SiteCollection Sites { get; } = new SiteCollection();
        public List<ApplicationPool> ApplicationPools { get; } = new List<ApplicationPool>();

        /// <summary>
        /// Throws where IIS is not set up: no InstallPath in the registry, or no host file under it.
        /// </summary>
        public ServerManager()
        {
            string install_path;
            using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\InetStp", false))
            {
                install_path = key?.GetValue("InstallPath") as string;
            }
            if (String.IsNullOrEmpty(install_path))
            {
                throw new InvalidOperationException("IIS is not installed: no InetStp InstallPath in the registry.");
            }

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(install_path + @"\config\applicationHost.config");

            foreach (XmlElement node in doc.SelectNodes("/configuration/system.applicationHost/sites/site"))
            {
                Site site = new Site { Name = node.GetAttribute("name"), State = start_state(node, "serverAutoStart") };
                foreach (XmlElement b in node.SelectNodes("bindings/binding"))
                {
                    site.Bindings.Add(new Binding
                    {
                        Protocol = b.GetAttribute("protocol"),
                        BindingInformation = b.GetAttribute("bindingInformation"),
                        CertificateHash = from_hex(b.GetAttribute("certificateHash")),
                        CertificateStoreName = b.GetAttribute("certificateStoreName")
                    });
                }
                Sites.Add(site);
            }
            foreach (XmlElement node in doc.SelectNodes("/configuration/system.applicationHost/applicationPools/add"))
            {
                ApplicationPools.Add(new ApplicationPool { Name = node.GetAttribute("name"), State = start_state(node, "autoStart") });
            }
        }

        private static ObjectState start_state(XmlElement node, string auto_start)
        {
            return node.GetAttribute(auto_start).Equals("false", StringComparison.OrdinalIgnoreCase) ? ObjectState.Stopped : ObjectState.Started;
        }

        private static byte[] from_hex(string hex)
        {
            byte[] res = new byte[hex.Length / 2];
            for (int i = 0; i < res.Length; i++)
            {
                res[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return res;
        }

        public void Dispose() { }
    }
}
