/*
 * Downloads files for the client. A parameter of the form "url;path" is split, the URL is fetched
 * with cookies taken from LauncherOption, and the bytes are saved to the path. Each public method
 * returns an int status: 0 means success, or nothing to do, and -1 means failure. ApiWebClient
 * applies the WebGate settings and a cookie container to every HTTP request it creates. The static
 * constructor reads the cookies and loads the WebGate settings before any of these methods runs.
 */
using System;
using System.Net;
using System.IO;

namespace EvdeVel.Common
{
    public class DownloadHelper
    {

        /// <summary>
        /// The cookie string is read once, when the class is first used. Later changes to
        /// LauncherOption are not seen by these downloads.
        /// </summary>
        static string m_cookies = String.Empty;

        static DownloadHelper()
        {
            m_cookies = LauncherOption.Instance().Cookies;

            WebGateHelper.LoadWebGateSettings();
        }

        /// <summary>
        /// param is ignored. The result only reports the option, 0 when launcher download is on and
        /// -1 otherwise.
        /// </summary>
        public static int UseLauncherDownload(string param)
        {
            if (LauncherOption.Instance().UseLauncherDownload)
            {
                return 0;
            }
            return -1;
        }

        public static int Download(string param)
        {
            return DownloadFile(param);
        }

        /// <summary>
        /// Download file from server
        /// </summary>
        public static int DownloadFile(string param)
        {
            // An empty request counts as success (0), while a malformed one returns -1 further
            // down.
            if (string.IsNullOrEmpty(param))
            {
                return 0;
            }

            string url = string.Empty;
            string file = string.Empty;

            int sepIndex = param.LastIndexOf(";");
            if (sepIndex > 0 && sepIndex < param.Length)
            {
                url = param.Substring(0, sepIndex);
                file = param.Substring(sepIndex + 1, param.Length - sepIndex - 1);
            }

            if (!string.IsNullOrEmpty(url) && !string.IsNullOrEmpty(file))
            {
                ApiWebClient client = new ApiWebClient();
                try
                {
                    if (!string.IsNullOrEmpty(m_cookies))
                    {
                        client.Cookies = m_cookies;
                    }

                    // ServicePointManager is process-wide, so each call sets TLS 1.1 and 1.2 for
                    // all later connections in the process, not only this one.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                    Logger.LogFormat(".net download: url={0} file={1}", url, file);

                    // the data increment download will not return file in OTA.
                    if (!url.Contains("tdservlet"))
                    {
                        url = url.TrimEnd(Constants.QUESTIONMARK.ToCharArray());
                        client.DownloadFile(url, file);
                        Logger.LogFormat("download file succeed", url, file);
                    }
                    else
                    {
                        // need all return bytes from server if OTA not returned.
                        byte[] data = client.DownloadData(url);
                        // WriteAllBytes creates the file or replaces an existing one.
                        File.WriteAllBytes(file, data);
                        Logger.LogFormat("download data succeed", url, file);
                    }

                    return 0;
                }
                catch (Exception e)
                {
                    // Any exception, from the web request or from the file write, is logged with
                    // its inner messages and returns -1. The finally block still disposes the
                    // client.
                    Logger.Log(String.Format("Download {0} failed", url));
                    Logger.Log(GetDetailedExceptionMessage(e));
                    return -1;
                }
                finally
                {
                    client.Dispose();
                }
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Download file from server
        /// </summary>
        public static int DownloadData(string param)
        {
            if (string.IsNullOrEmpty(param))
            {
                return 0;
            }

            string url = string.Empty;
            string file = string.Empty;
            // The parsing matches DownloadFile. Unlike it, this path always fetches raw bytes and
            // leaves any trailing '?' on the URL.
            int sepIndex = param.LastIndexOf(";");
            if (sepIndex > 0 && sepIndex < param.Length)
            {
                url = param.Substring(0, sepIndex);
                file = param.Substring(sepIndex + 1, param.Length - sepIndex - 1);
            }

            if (!string.IsNullOrEmpty(url) && !string.IsNullOrEmpty(file))
            {
                ApiWebClient client = new ApiWebClient();
                try
                {
                    if (!string.IsNullOrEmpty(m_cookies))
                    {
                        client.Cookies = m_cookies;
                    }

                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                    Logger.LogFormat(".net download: url={0} file={1}", url, file);
                    
                    // need all return bytes from server if OTA not returned.
                    byte[] data = client.DownloadData(url);
                    File.WriteAllBytes(file, data);
                    Logger.LogFormat("download data succeed", url, file);

                    return 0;
                }
                catch (Exception e)
                {
                    Logger.Log(String.Format("Download {0} failed", url));
                    Logger.Log(GetDetailedExceptionMessage(e));
                    return -1;
                }
                finally
                {
                    client.Dispose();
                }
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Messages are collected up to three inner exceptions deep, and deeper ones are dropped.
        /// Each inner message is appended directly after the text before it.
        /// </summary>
        private static string GetDetailedExceptionMessage(Exception ex)
        {
            string msg = ex.Message;

            if (ex.InnerException != null)
            {
                msg += "inner exception is: " + ex.InnerException.Message;
                if (ex.InnerException.InnerException != null)
                {
                    msg += "inner exception is: " + ex.InnerException.InnerException.Message;
                    if (ex.InnerException.InnerException.InnerException != null)
                    {
                        msg += "inner exception is: " + ex.InnerException.InnerException.InnerException.Message;
                    }
                }
            }
            return msg;
        }
    }

    /// <summary>
    /// WebClient builds each request through GetWebRequest, so every download made with this client
    /// passes through the override.
    /// </summary>
    public class ApiWebClient : WebClient
    {
        public string Cookies { get; set; }

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest baseRequest = base.GetWebRequest(address);
            // The as-cast gives null for non-HTTP requests. Those are returned without WebGate
            // settings or cookies.
            HttpWebRequest request = baseRequest as HttpWebRequest;
            if (request != null)
            {
                WebGateHelper.SetWebGateSettings(request);
            }

            if (!String.IsNullOrEmpty(Cookies) && null != request)
            {
                // A new container is built from the cookie string for this request's URI,
                // replacing whatever container the request had.
                System.Net.CookieContainer cookieContainer =
                    Utility.GetCookieContainer(Cookies, request.RequestUri);
                request.CookieContainer = cookieContainer;

            }
            
            // For HTTP, baseRequest is the same object as request, so the settings applied above
            // are kept.
            return baseRequest;
        }
    }
}
