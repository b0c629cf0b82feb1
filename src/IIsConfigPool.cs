/*
 * Describes one application pool by its name, status code, framework version, pipeline mode and
 * identity, plus a list of configuration node data that starts out empty.
 */
using System.Collections.Generic;
using Microsoft.Web.Administration;

namespace MeldaVia
{
    public class IIsConfigPool
    {
        public List<IIsConfigNodeData> ConfigData;

        public string PoolName = "";
        public int Status = PoolStatus.UNKNOWN;
        public string VerAspNet = "";
        public string ManagedPipeline = PoolManaged.UNKNOWN;
        public string Identity = "";

        public IIsConfigPool()
        {
            ConfigData = new List<IIsConfigNodeData>();

        }
    }
}
