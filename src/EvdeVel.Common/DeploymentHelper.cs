/*
 * Records, in a deployments INI file, which local client folder serves a given server. Publish
 * asks the server for its version, ProcessResult picks the section key from the reply, and
 * PublishClientToIniFile writes that key with the folder. A valid version string becomes the key.
 * A reply containing the force marker uses the URL without its protocol instead, and any other
 * reply writes nothing. All calls share one DeploymentsIniFile created by the static constructor.
 */
using System;

namespace EvdeVel.Common
{
    public class DeploymentHelper
    {
        private const string FORCE_SEPARATE_CLIENT_DEPLOYMENT = "FORCE_SEPARATE_CLIENT_DEPLOYMENT";
        private static DeploymentsIniFile m_iniFile;

        class ServerInfo
        {
            public string url;
            public string clientPath;

            public ServerInfo(string url, string clientPath)
            {
                this.url = url;
                this.clientPath = clientPath;
            }
        }

        static DeploymentHelper()
        {
            m_iniFile = new DeploymentsIniFile(false);
        }

        public static void Publish(string url, string clientPath)
        {
            // A null or empty URL or client path returns at once, without touching the INI file or
            // the network.
            if(string.IsNullOrEmpty(url) || string.IsNullOrEmpty(clientPath))
            {
                return;
            }

            // The file is checked before the server call, so it is ensured even when the reply
            // later turns out to be unusable.
            m_iniFile.EnsureFileExist();

            Logger.Log(String.Format("try to publish {0}:{1}", url, clientPath));
            ServerInfo server = new ServerInfo(url, clientPath);
            ProcessResult(HttpHelper.GetServerVersion(server.url), server.url, server.clientPath);
        }

        private static void ProcessResult(string result, string url, string clientPath)
        {
            Logger.LogFormat("Try parse server version result string: {0}", result);
            string serverVersion = string.Empty;
            bool useServerVersion;

            // The marker is tested before version validation. A reply holding it anywhere
            // publishes under the URL-based key even though it is not a version string.
            if (result.Contains(FORCE_SEPARATE_CLIENT_DEPLOYMENT))
            {
                useServerVersion = false;
                Logger.Log("use server name");
            }
            else
            {
                if (!Utility.VerifyVersionString(result))
                {
                    // not valid version string 
                    Logger.Log(string.Format("result is not server version: {0}", result));
                    Logger.Log("Do not publish to Deployments.ini");
                    return;
                }
                useServerVersion = true;
                serverVersion = result;
                Logger.Log(string.Format("use server version: {0}", serverVersion));
            }

            // serverVersion stays empty on the marker branch, and PublishClientToIniFile ignores
            // it when useServerVersion is false.
            PublishClientToIniFile(url, clientPath, serverVersion, useServerVersion);
        }

        private static void PublishClientToIniFile(string url, string clientPath, string serverVersion, bool useServerVersion)
        {
            string serverKey = string.Empty;
            string clientFolder = clientPath;

            if (useServerVersion)
            {
                // server versoin string
                serverKey = serverVersion;
            }
            else
            {
                serverKey = Utility.RemoveProtocol(url);
            }

            // Calls with the same key (the same version or the same host text) address the same
            // section.
            m_iniFile.WriteServerSection(serverKey, clientFolder);
            Logger.Log(string.Format("published [{0}] Folder={1}", serverKey, clientFolder));
        }
    }
}
