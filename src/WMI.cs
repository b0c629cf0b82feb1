using System;
using System.Management;
using Microsoft.Win32;

namespace MeldaVia
{
    public class WMI
    {
        ConnectionOptions conn_options;
        ManagementScope scope;
        string host = "";
        string user = "";
        string pwd = "";
        public bool UseLocalhost;

        public WMI(string _host = "", string _user = "", string _pwd = "")
        {
            this.host = _host;
            this.user = _user;
            this.pwd = _pwd;

            // Connection is local unless both host and user are set. A host given alone still uses
            // the local machine.
            this.UseLocalhost = String.IsNullOrEmpty(_host) || String.IsNullOrEmpty(_user);
            this.conn_options = new ConnectionOptions();
            this.conn_options.Username = user;
            this.conn_options.Password = pwd;
            // PacketPrivacy encrypts WMI traffic. Some providers, such as the IIS
            // WebAdministration namespace, demand it.
            this.conn_options.Authentication = AuthenticationLevel.PacketPrivacy;
        }

        public StateResultObject Connect(string path = "")
        {
            StateResultObject SRO = new StateResultObject(StateResultConst.Error, "", null, "WMI");
            if (String.IsNullOrEmpty(path)) path = @"\root\cimv2";

            if (this.UseLocalhost)
            {
                // Credentials are not passed for a local connection, because WMI rejects explicit
                // credentials there.
                this.scope = new ManagementScope(@"\\." + path);
            }
            else
            {
                this.scope = new ManagementScope(@"\\" + this.host + path, this.conn_options);
            }

            try
            {
                this.scope.Connect();
                SRO.Result = this.scope;
                SRO.State = StateResultConst.OK;
                SRO.Message = "WMI connected to " + this.host;
            }
            catch (Exception e)
            {
                SRO.Message = e.Message;
            }

            return SRO;
        }

        /// <summary>
        /// Connect must have run first so the scope is set. Every attribute name must exist on the
        /// object, or the indexer throws and nothing is written, because Put runs only after all
        /// are set.
        /// </summary>
        public StateResultObject SetAttrByLocation(string xml_path, IIsConfigNodeData node)
        {
            StateResultObject SRO = new StateResultObject(StateResultConst.Error, "", null, "WMI");
            try
            {
                ManagementPath p = new ManagementPath(xml_path);
                ManagementObject conSection = new ManagementObject(this.scope, p, null);
                conSection.Get();

                foreach (IIsConfigAttribute attr in node.Attributes)
                {
                    conSection.Properties[attr.Name].Value = attr.Value;
                }

                conSection.Put();

                SRO.State = StateResultConst.OK;
                SRO.Message = "WMI. Set attr: " + xml_path;
            }
            catch (Exception e)
            {
                SRO.Message = e.Message;
            }

            return SRO;
        }

        public StateResultObject GetCollection(string query)
        {
            StateResultObject SRO = new StateResultObject(StateResultConst.Error, "", null, "WMI");

            try
            {
                ObjectQuery oQuery = new ObjectQuery(query);
                ManagementObjectSearcher oSearcher = new ManagementObjectSearcher(this.scope, oQuery);
                ManagementObjectCollection queryCollection = oSearcher.Get();

                SRO.State = StateResultConst.OK;
                // Count runs the enumeration, which can be slow on large remote results.
                SRO.Message = "Collection - items: " + queryCollection.Count;
                SRO.Result = queryCollection;
                SRO.TypeResult = queryCollection.GetType();
            }
            catch (Exception e)
            {
                SRO.Message = e.ToString();
                SRO.Result = e;
                SRO.TypeResult = e.GetType();
            }

            return SRO;
        }
    }
}
