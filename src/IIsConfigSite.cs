/*
 * Models a site as a tree of plain data holders. A site carries its own configuration node data,
 * location-keyed node data, bindings and applications, and each application carries the same two
 * kinds of data plus its virtual directories. Every collection is created in a constructor, so
 * callers can add to it without a null check. BindingHeaderBySite has the same binding fields as
 * BindingHeader, with the site name added.
 */
using System.Collections.Generic;
using Microsoft.Web.Administration;

namespace MeldaVia
{
    public class IIsSiteVirtualDirectory
    {
        public List<IIsConfigNodeData> ConfigData;
        /// <summary>
        /// Keyed by a location string, each key mapping to its own list of node data. SortedList
        /// keeps the keys in order and throws when Add is given a key already present.
        /// </summary>
        public SortedList<string, List<IIsConfigNodeData>> Locations;

        public string Name = "";
        public string Path = "";
        public string PhysicalPath = "";
        public string Tag = "";

        public IIsSiteVirtualDirectory()
        {
            ConfigData = new List<IIsConfigNodeData>();
            Locations = new SortedList<string, List<IIsConfigNodeData>>();
        }
    }

    public class IIsSiteApplication
    {
        /// <summary>
        /// Virtual directories under this application, each with its own configuration data and
        /// location map.
        /// </summary>
        public List<IIsSiteVirtualDirectory> VirtualDir;
        public List<IIsConfigNodeData> ConfigData;
        public SortedList<string, List<IIsConfigNodeData>> Locations;

        public string Name = "";
        public string Path = "";
        public string Pool = "";
        public string PhysicalPath = "";

        public IIsSiteApplication()
        {
            VirtualDir = new List<IIsSiteVirtualDirectory>();
            ConfigData = new List<IIsConfigNodeData>();
            Locations = new SortedList<string, List<IIsConfigNodeData>>();
        }

    }

    public class BindingHeader
    {
        /// <summary>
        /// Every part of a binding, the port included, is held as text and starts as an empty
        /// string.
        /// </summary>
        public string Protocol = "";
        public string IP = "";
        public string Port = "";
        public string Header = "";
        public string CertHash = "";
        public string SSLFlags = "";

        public BindingHeader() { }
    }

    public class BindingHeaderBySite
    {
        public string Site = "";
        public string Protocol = "";
        public string IP = "";
        public string Port = "";
        public string Header = "";
        public string CertHash = "";
        public string SSLFlags = "";

        public BindingHeaderBySite() { }
    }

    public class IIsConfigSite
    {
        public List<IIsConfigNodeData> ConfigData;
        public SortedList<string, List<IIsConfigNodeData>> Locations;
        public List<IIsSiteApplication> Applications;

        public string SiteName = "";
        /// <summary>
        /// ID starts as the text "-1" and State as the number -1, so a site that was never filled
        /// in can be told apart from one with real values.
        /// </summary>
        public string ID = "-1";
        public bool UseSSL = false;
        public string VerAspNet = "1.0";
        public bool UsePoolFromApplicationDefaults = false;
        public string Pool = "";
        public string PoolFromApplicationDefaults = "";
        /// <summary>
        /// Both counters start at zero, and nothing in these classes updates them.
        /// </summary>
        public long CountApps = 0;
        public long CountVirtDirs = 0;
        public bool IsProcessed = false;
        public List<BindingHeader> Headers;
        public bool AnonEnabled = false;
        public bool UseSAP = false;
        public string AnonUser = "";
        public string AnonUserPwd = "";

        public int State = -1;
        public string Tag = "";

        public IIsConfigSite()
        {
            ConfigData = new List<IIsConfigNodeData>();
            Locations = new SortedList<string, List<IIsConfigNodeData>>();
            Applications = new List<IIsSiteApplication>();
            Headers = new List<BindingHeader>();
        }
    }

}
