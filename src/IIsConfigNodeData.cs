/*
 * Holds one configuration section's data as a list of name/value attribute pairs. Alongside the
 * list it keeps a schema path, a type code that defaults to IisConfigTypes.HostConfig, and a free
 * tag.
 */
using System.Collections.Generic;
using Microsoft.Web.Administration;

namespace MeldaVia
{
    public class IIsConfigAttribute
    {
        public string Name = "";
        public string Value = "";


    }

    public class IIsConfigNodeData
    {
        public List<IIsConfigAttribute> Attributes;
        public string IisSchemaPath = "";
        public int ConfigType = -1;         
        public string Tag = "";

        public IIsConfigNodeData(int cfg_type = IisConfigTypes.HostConfig)
        {
            Attributes = new List<IIsConfigAttribute>();
            ConfigType = cfg_type;
        }

        public string DebugAttributesToString()
        {
            string res = "";
            foreach (var a in Attributes)
            {
                res += $"{a.Name}={a.Value},";
            }
            // Each pair is written with a trailing comma, and the last comma is then cut off.
            // Attributes a=1 and b=2 give "a=1,b=2", and an empty list gives an empty string.
            return (res.Length>0) ? res.Substring(0, res.Length-1) : ""; 
        }
    }
}
