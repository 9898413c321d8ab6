/*
 * Holds a spider's launch, parameters and the modes read from them; Initialize stores the
 * parameters, and subclasses set LaunchId and may extend Initialize.
 */
using EvdeVel.Common;
using System.Collections.Generic;

namespace EvdeVel.Spider
{
    /// <summary>
    /// What every spider keeps: its launch, its parameters and the modes they ask for.
    /// </summary>
    public class SpiderBase : ISpider
    {
        public int LaunchId { get; protected set; }

        /// <summary>
        /// A spider continues the launch unless told otherwise.
        /// </summary>
        public bool ContinueLaunch { get; set; } = true;

        public string DeploymentLocation { get; set; }

        public SpiderParameters Parameters { get; set; }

        public IList<KeyValuePair<string, string>> SiteAdminParameters { get; set; }

        public bool CommonMode
        {
            // False until Initialize has stored parameters.
            get { return Parameters != null && Parameters.CommonMode; }
        }

        public bool SharedMode
        {
            get { return Parameters != null && Parameters.SharedMode; }
        }

        public virtual void Initialize(SpiderParameters parameters)
        {
            Parameters = parameters;
        }
    }
}
