using EvdeVel.Common;
using System.Collections.Generic;

namespace EvdeVel.Spider
{
    /// <summary>
    /// A spider deploys the client of one launch: the launcher hands it the spider parameters and
    /// reads back where the client was deployed.
    /// </summary>
    public interface ISpider
    {
        /// <summary>
        /// The launch this spider works for; the launcher goes on only with a spider of its own
        /// launch.
        /// </summary>
        int LaunchId { get; }

        bool ContinueLaunch { get; }

        string DeploymentLocation { get; set; }

        SpiderParameters Parameters { get; }

        /// <summary>
        /// Extra arguments for SiteAdmin (AdditionalParams, RegisteredLinks); may be null.
        /// </summary>
        IList<KeyValuePair<string, string>> SiteAdminParameters { get; }

        bool CommonMode { get; }

        bool SharedMode { get; }

        void Initialize(SpiderParameters parameters);
    }
}
