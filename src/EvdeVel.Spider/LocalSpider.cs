using System;
using EvdeVel.Common;

namespace EvdeVel.Spider;


public class LocalSpider : SpiderBase
{
    public LocalSpider(Guid launchId) : base(launchId)
    {
    }

    public override bool Initialize(LauncherOption option)
    {
        Logger.Log("LocalSpider initialize");

        base.Initialize(option);

        string dlUriString = Parameters.TDRootURL;
        // The deployment location comes from the configured root URL and must be set before the
        // existence check below, which reads it.
        DeploymentLocation = option.GetClientPath(dlUriString);

        if(! Utility.IsClientFileExist(option.LaunchUrl, DeploymentLocation))
        {
            Logger.LogFormat("client file check failed: {0}", option.LaunchUrl);
            return false;
        }

        // Launch parameters load only after the client file is found; a failed check returns false
        // first.
        LoadLaunchParameters(option.LaunchUrl);

        return true;
    }
}
