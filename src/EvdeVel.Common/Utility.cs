using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Principal;
using System.Text;

namespace EvdeVel.Common
{
    /// <summary>
    /// URL, path, conversion and process helpers shared by the launcher parts.
    /// </summary>
    public static class Utility
    {
        public static readonly string DIR_SEPARATOR = Path.DirectorySeparatorChar.ToString();

        #region URL

        /// <summary>
        /// The server part of a URL, up to and including "/qcbin", without query, page or trailing
        /// slash; a URL without "qcbin" keeps its path. Works with or without the protocol, so
        /// "host:8080/qcbin/start_a.jsp?x=1" gives "host:8080/qcbin".
        /// </summary>
        public static string GetInvariantServerUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return string.Empty;
            }

            string result = url.Trim();
            int queryIndex = result.IndexOf('?');
            if (queryIndex >= 0)
            {
                result = result.Substring(0, queryIndex);
            }

            int qcbinIndex = result.IndexOf("/" + Constants.QCBIN, StringComparison.OrdinalIgnoreCase);
            if (qcbinIndex >= 0)
            {
                result = result.Substring(0, qcbinIndex + Constants.QCBIN.Length + 1);
            }

            return TrimUrlEnding(result);
        }

        /// <summary>
        /// Joins a base URL and a relative part with exactly one slash; an absolute part is
        /// returned as it is.
        /// </summary>
        public static string CombineUrl(string baseUrl, string relativeUrl)
        {
            if (string.IsNullOrEmpty(relativeUrl))
            {
                return baseUrl;
            }
            if (string.IsNullOrEmpty(baseUrl) || !IsRelativeUrl(relativeUrl))
            {
                return relativeUrl;
            }

            return baseUrl.TrimEnd('/') + "/" + relativeUrl.TrimStart('/');
        }

        public static bool IsValidPELROBEXServerURLFormat(string url)
        {
            Uri uri;
            if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url.Trim(), UriKind.Absolute, out uri))
            {
                return false;
            }

            return (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                && !string.IsNullOrEmpty(uri.Host);
        }

        /// <summary>
        /// Turns an address given in one of the link forms (qc://, qcs://, td://, tds://) into the
        /// http or https address that it stands for; any other address is returned as it is.
        /// </summary>
        public static string ConvertLegacyUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return url;
            }

            string[,] headers =
            {
                { Constants.LAUNCHS_LINK_HEADER, Constants.HTTPS }, { Constants.LAUNCH_LINK_HEADER, Constants.HTTP },
                { Constants.TDS_LINK_HEADER, Constants.HTTPS }, { Constants.TD_LINK_HEADER, Constants.HTTP }
            };
            for (int i = 0; i < headers.GetLength(0); i++)
            {
                if (url.StartsWith(headers[i, 0], StringComparison.OrdinalIgnoreCase))
                {
                    return headers[i, 1] + url.Substring(headers[i, 0].Length);
                }
            }

            return url;
        }

        /// <summary>
        /// The address without query string and trailing slash, in lower case, so that two forms
        /// of one address compare equal.
        /// </summary>
        public static string GetNormalizedServerUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return string.Empty;
            }

            string result = WebUtility.UrlDecode(url.Trim());
            int queryIndex = result.IndexOf('?');
            if (queryIndex >= 0)
            {
                result = result.Substring(0, queryIndex);
            }
            return TrimUrlEnding(result).ToLowerInvariant();
        }

        public static string GetQueryStringFromUrl(string url)
        {
            int queryIndex = string.IsNullOrEmpty(url) ? -1 : url.IndexOf('?');
            return queryIndex >= 0 ? url.Substring(queryIndex + 1) : string.Empty;
        }

        public static string RemoveProtocol(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return string.Empty;
            }

            int index = url.IndexOf("://", StringComparison.Ordinal);
            return index >= 0 ? url.Substring(index + 3) : url;
        }

        public static string TrimUrlEnding(string url)
        {
            return string.IsNullOrEmpty(url) ? string.Empty : url.Trim().TrimEnd('/', '\\', '?', '&', '#');
        }

        public static bool IsRelativeUrl(string url)
        {
            Uri uri;
            return !(Uri.TryCreate(url, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps));
        }

        public static bool IsSiteAdminUrl(string url)
        {
            return !string.IsNullOrEmpty(url)
                && url.IndexOf(Constants.QCBIN + "/" + Constants.SITEADMIN_JSP, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public static string GetSiteAdminUrl(string url)
        {
            return CombineUrl(GetInvariantServerUrl(url), Constants.SITEADMIN_JSP);
        }

        /// <summary>
        /// "host_port" of a URL, a name that can stand as a file name.
        /// </summary>
        public static string GetHostPort(string url)
        {
            Uri uri = new Uri(url);
            return uri.Host + "_" + uri.Port;
        }

        /// <summary>
        /// Cookies given as "name=value; name2=value2", scoped to the URI's host.
        /// </summary>
        public static CookieContainer GetCookieContainer(string cookies, Uri uri)
        {
            CookieContainer container = new CookieContainer();
            foreach (string cookie in cookies.Split(';'))
            {
                int index = cookie.IndexOf('=');
                if (index > 0)
                {
                    container.Add(new Cookie(cookie.Substring(0, index).Trim(), cookie.Substring(index + 1).Trim(), "/", uri.Host));
                }
            }
            return container;
        }

        #endregion

        #region Conversion

        public static bool IsTrueValue(string value)
        {
            return ConvertToBoolean(value);
        }

        /// <summary>
        /// "true", "y", "yes" and "1", in any case, are true; anything else is false.
        /// </summary>
        public static bool ConvertToBoolean(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            switch (value.Trim().ToLowerInvariant())
            {
                case Constants.TRUE:
                case "y":
                case "yes":
                case "1":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The config file's "y"/"n" form.
        /// </summary>
        public static bool ConvertToBoolean2(string value)
        {
            return !string.IsNullOrEmpty(value) && value.Trim().Equals("y", StringComparison.OrdinalIgnoreCase);
        }

        public static int ConvertToInt32(string value)
        {
            int result;
            return int.TryParse(value, out result) ? result : 0;
        }

        /// <summary>
        /// Decodes a Base64 link value; a value that is not Base64 is returned as it is.
        /// </summary>
        public static string Base64Decode(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(value));
            }
            catch (FormatException)
            {
                return value;
            }
        }

        /// <summary>
        /// True for a dotted version of two to four numbers, such as 12.60.1234.0.
        /// </summary>
        public static bool VerifyVersionString(string version)
        {
            Version parsed;
            return !string.IsNullOrEmpty(version) && Version.TryParse(version.Trim(), out parsed);
        }

        public static string ConvertStringArray(string[] args)
        {
            return args == null ? string.Empty : string.Join(" ", args);
        }

        #endregion

        #region Files and folders

        /// <summary>
        /// The folder of the running program, not the working directory.
        /// </summary>
        public static string GetCurrentDirectory()
        {
            Assembly assembly = Assembly.GetEntryAssembly() ?? typeof(Utility).Assembly;
            return Path.GetDirectoryName(assembly.Location);
        }

        public static string GetLocalAppData()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        }

        public static string GetFullPath(string path)
        {
            return string.IsNullOrEmpty(path) ? string.Empty : Path.GetFullPath(path);
        }

        public static bool IsDirectory(string path)
        {
            return !string.IsNullOrEmpty(path) && Directory.Exists(path);
        }

        public static string TrimPathEnding(string path)
        {
            return string.IsNullOrEmpty(path) ? path : path.TrimEnd('\\', '/');
        }

        /// <summary>
        /// The client folder for a server: the default client path, made absolute against the
        /// launcher's folder when it is relative. Environment variables are left for the caller.
        /// </summary>
        public static string GetAbsoluteClientPath(string url, string defaultClientPath)
        {
            if (string.IsNullOrEmpty(defaultClientPath))
            {
                return GetCurrentDirectory();
            }
            if (defaultClientPath.StartsWith("%") || Path.IsPathRooted(defaultClientPath))
            {
                return defaultClientPath;
            }
            return Path.Combine(GetCurrentDirectory(), defaultClientPath);
        }

        /// <summary>
        /// The program the launcher starts for this URL: SiteAdmin.exe for site administration,
        /// otherwise PELROBEX-Client.exe.
        /// </summary>
        private static string GetClientFile(string url, string clientPath)
        {
            string file = IsSiteAdminUrl(url) ? Constants.SA_EXE_FILE : Constants.PELROBEX_CLIENT_FILE;
            return Path.Combine(clientPath ?? string.Empty, file);
        }

        public static bool IsClientFileExist(string url, string clientPath)
        {
            return File.Exists(GetClientFile(url, clientPath));
        }

        public static string GetClientFileVersion(string url, string clientPath)
        {
            string file = GetClientFile(url, clientPath);
            return File.Exists(file) ? FileVersionInfo.GetVersionInfo(file).FileVersion ?? string.Empty : string.Empty;
        }

        #endregion

        #region Process and environment

        /// <summary>
        /// Starts a program and waits for it up to timeout milliseconds; returns its exit code,
        /// or -1 when it could not be started or did not end in time.
        /// </summary>
        public static int RunExeAndWait(string exe, string workingDirectory, string arguments, int timeout)
        {
            try
            {
                using (Process process = new Process())
                {
                    process.StartInfo.FileName = exe;
                    process.StartInfo.WorkingDirectory = workingDirectory;
                    process.StartInfo.Arguments = arguments;
                    process.StartInfo.UseShellExecute = false;
                    Logger.LogFormat("Run {0} {1}", exe, arguments);
                    process.Start();
                    if (!process.WaitForExit(timeout))
                    {
                        Logger.LogFormat("{0} did not end in {1} ms", exe, timeout);
                        return -1;
                    }
                    return process.ExitCode;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
                return -1;
            }
        }

        /// <summary>
        /// True where the running framework offers the .NET Framework 4.7 API, whatever runtime
        /// it is.
        /// </summary>
        public static bool IsNetFramework47()
        {
            return Type.GetType("System.ValueTuple`2", false) != null;
        }

        public static bool IsAdministrator()
        {
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        public static string GetLauncherVersion()
        {
            Assembly assembly = Assembly.GetEntryAssembly() ?? typeof(Utility).Assembly;
            return string.Format("{0} {1}", assembly.GetName().Name, assembly.GetName().Version);
        }

        public static void WriteConsole(string message)
        {
            Console.WriteLine(message);
        }

        #endregion
    }
}
