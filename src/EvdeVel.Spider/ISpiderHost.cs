using EvdeVel.Common;
using System;

namespace EvdeVel.Spider
{
    /// <summary>
    /// What hosts the spider of a launch: it starts the spider and tells when the client is
    /// deployed.
    /// </summary>
    public interface ISpiderHost
    {
        void StartSpider();

        ISpider Spider { get; }

        /// <summary>
        /// Raised with the deployment folder when the spider is ready; the sender is the spider.
        /// </summary>
        event EventHandler<MessageEventArgs> SpiderReady;
    }
}
