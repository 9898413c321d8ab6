/*
 * Finds the local client folder for a server by looking up a section in the deployments ini file
 * and reading its Folder value. The ini is searched with commonMode false and then true. The
 * section is keyed by server version, or by the url's host when the version is the forced
 * separate-deployment marker.
 */
using System;
using System.Web;

namespace EvdeVel.Common
{
    public class ClientProbing
    {
        /// <summary>
        /// Probe client
        /// </summary>
        public static string Probe(string url, string version)
        {
            // An empty version is fetched from the server itself, so the lookup key is normally
            // the server's version string.
            if (string.IsNullOrEmpty(version))
            {
                version = HttpHelper.GetServerVersion(url);
            }

            string deploymentFolder = GetDeploymentFolderForUrl(false, url, version);

            if (string.IsNullOrEmpty(deploymentFolder))
            {
                deploymentFolder = GetDeploymentFolderForUrl(true, url, version);
            }

            return deploymentFolder;
        }

        private static string GetDeploymentFolderForUrl(bool commonMode, string url, string version)
        {
            string searchKey;
            // The exact, case-sensitive marker switches the key to the url host, so each host gets
            // its own section.
            if (version.Equals("FORCE_SEPARATE_CLIENT_DEPLOYMENT"))
            {
                Uri uri = new Uri(url);
                searchKey = uri.Host;
            }
            else
            {
                searchKey = version;
            }

            // A failure while reading the ini is logged and treated like a miss, which returns an
            // empty string so that Probe falls back to common mode.
            try
            {
                DeploymentsIniFile deployIni = new DeploymentsIniFile(commonMode);
                if (deployIni.Sections != null)
                {
                    foreach (Section section in deployIni.Sections)
                    {
                        if (section.Name.Equals(searchKey, StringComparison.InvariantCultureIgnoreCase))
                        {
                            string clientFolder = section.GetValue("Folder");
                            Logger.Log(string.Format("found {0} client in {1}", url, clientFolder));

                            return clientFolder;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogFormat("Parse failed with {0}", ex.Message);
            }

            Logger.Log(string.Format("could not find client for {0}", url));

            return string.Empty;
        }
    }
}
