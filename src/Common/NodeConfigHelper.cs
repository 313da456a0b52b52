using System.Configuration;

namespace Torrimex.Obdatra.Common
{
    /// <summary>
    /// The node's role: only the master node runs the alarm manager.
    /// </summary>
    public class NodeConfigHelper
    {
        private static readonly NodeConfigHelper _Instance = new NodeConfigHelper();

        public static NodeConfigHelper Instance
        {
            get { return _Instance; }
        }

        public bool IsMaster
        {
            get { return bool.Parse(ConfigurationManager.AppSettings["IsMaster"]); }
        }
    }
}
