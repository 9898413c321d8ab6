/*
 * Turns a launcher argument list into the settings for a client setup run, and can hand those
 * settings back as a flat key/value dictionary. The constructor copies the argument pairs into a
 * dictionary and may add a LargeUI flag. It then calls InitializeParameters, which works in a
 * fixed order: it reads the URL, derives the server root from it, and resolves file and extension
 * names against that root. Next it reads the mode flags, fills empty values with defaults, and
 * appends a query string built from selected raw keys to AdditionalParams. RawParameters later
 * reads the finished properties back out under its own key names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;

namespace EvdeVel.Common
{
    public class SpiderParameters
    {
        /// <summary>
        /// The file and path names below are relative. They are combined with TDRootURL only when
        /// the caller supplied no value for the matching key. The site-admin name is also checked
        /// in RawParameters to decide whether the extension keys are emitted.
        /// </summary>
        private const string SETUP_FILE = "setup_a.cab";
        private const string SETUP_SITEADMIN_FILE = "SiteAdmin_setup.cab";
        private const string SETUP_EXT_FILE = "custom_modules.cab";
        private const string PLUGIN_EXT_URL = "Extensions";
        private const string PLUGIN_EXT_FILES = "servlet/tdservlet?method=ListExtensionFolder";
        private const string DEFAULT_DOMAIN_NAME = "";
        private const string DEFAULT_DOMAIN_PASSWORD = "";
        /// <summary>
        /// Query-string fragments built by ComposeQueryString start with "&amp;" and are appended
        /// to this value, which keeps its key=value&amp;key=value shape.
        /// </summary>
        private const string DEFAULT_ADDITIONAL_PARAMS = "Brand=PELROBEX&BrandDisplayName=Application Lifecycle Management&IEVersion=11";

        #region Properties
        public string SetupFile
        {
            get;
            set;
        }
        public string SetupExtFile
        {
            get;
            set;
        }
        public string PluginExtUrl
        {
            get;
            set;
        }
        public string PluginExtFiles
        {
            get;
            set;
        }
        public string DomainName
        {
            get;
            set;
        }
        public string DomainPassword
        {
            get;
            set;
        }
        public string URL
        {
            get;
            set;
        }
        public string TDRootURL
        {
            get;
            set;
        }
        public string AdditionalParams
        {
            get;
            set;
        }
        /// <summary>
        /// Nullable so that a missing or unparseable "skiposcheck" (null) differs from an explicit
        /// false; RawParameters emits that key only when a value is present.
        /// </summary>
        public bool? SkipPreReqCheck
        {
            get;
            set;
        }
        public string CustomPreReqPageUrl
        {
            get;
            set;
        }
        public string ClientPath
        {
            get;
            set;
        }
        public bool DownloadClient
        {
            get;
            set;
        }
        public bool MsiDeployment
        {
            get;
            set;
        }
        public bool CommonMode
        {
            get;
            set;
        }
        public bool SharedMode
        {
            get;
            set;
        }
        public string Cookies
        {
            get;
            set;
        }
        #endregion

        public SpiderParameters(Argument argument, bool enableLargeUI)
        {
            // ToDictionary uses the default case-sensitive comparer, so "url" and "URL" are
            // different keys. It throws ArgumentException if ArgList yields the same key twice.
            Dictionary<string, string> parameters = argument.ArgList.ToDictionary(entry => entry.Key, entry => entry.Value);
            // A LargeUI value supplied by the caller is kept as given; "true" is added only when
            // the key is missing. A lowercase "largeui" key is a different entry, so both can be
            // present, and ComposeQueryString then prefers "LargeUI".
            if ((argument.EnableLargeUI || enableLargeUI) && !parameters.ContainsKey("LargeUI"))
            {
                parameters.Add("LargeUI", "true");
            }

            InitializeParameters(parameters);
        }

        /// <summary>
        /// Builds a new dictionary on every read. Some key names differ from the input names, e.g.
        /// "TDRootUrl" instead of "url", and "skiposcheck" carries the parsed nullable rather than
        /// the raw text.
        /// </summary>
        public IDictionary<string, string> RawParameters
        {
            get
            {
                IDictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("TDRootUrl", TDRootURL);
                parameters.Add("SetupFile", SetupFile);
                // A run counts as site-admin either by its URL or by its setup file name. For
                // example, a caller-supplied setup file ending in SiteAdmin_setup.cab on an
                // ordinary URL still drops the three extension keys.
                bool isSiteAdmin = Utility.IsSiteAdminUrl(URL);
                if (SetupFile.Contains(SETUP_SITEADMIN_FILE))
                {
                    isSiteAdmin = true;
                }
                if (!isSiteAdmin)
                {
                    parameters.Add("SetupExtFile", SetupExtFile);
                    parameters.Add("PluginExtUrl", PluginExtUrl);
                    parameters.Add("PluginExtFiles", PluginExtFiles);
                }
                parameters.Add("DomainName", DomainName);
                parameters.Add("DomainPassword", DomainPassword);
                parameters.Add("AdditionalParams", AdditionalParams);
                // These three flags are emitted only when true; a false flag leaves its key out
                // entirely rather than writing "false".
                if (MsiDeployment)
                {
                    parameters.Add("localnoserver", "true");
                }
                if (CommonMode)
                {
                    parameters.Add("common", "true");
                }
                if (SharedMode)
                {
                    parameters.Add("sharedmode", "true");
                }
                parameters.Add("Cookies", Cookies);
                if (SkipPreReqCheck.HasValue)
                {
                    // Nullable<bool>.ToString gives "True" or "False" with a capital letter, not
                    // the lowercase form that was parsed.
                    parameters.Add("skiposcheck", SkipPreReqCheck.ToString());
                }
                parameters.Add("CustomPreReqPageUrl", CustomPreReqPageUrl);

                return parameters;
            }
        }

        /// <summary>
        /// The order matters. URL must be read first, TDRootURL derived from it, and only then can
        /// names be combined with the root. Defaults are applied after all caller values so they
        /// fill only what is still empty, and the query string is appended last so it lands after
        /// either the supplied or the default AdditionalParams.
        /// </summary>
        private void InitializeParameters(IDictionary<string, string> parameters)
        {
            if (parameters.TryGetValue("url", out string innerUrl))
            {
                URL = innerUrl;
                Logger.LogFormat("Spider parameter: URL: {0}", URL);
            }
            // Every CombineUrl call below depends on this value, so it must stay ahead of them.
            TDRootURL = Utility.GetInvariantServerUrl(URL);

            if (parameters.TryGetValue("ClientPath", out string clientPath))
            {
                ClientPath = clientPath;
                Logger.LogFormat("Spider parameter: ClientPath: {0}", ClientPath);
            }

            if (parameters.TryGetValue("DownloadClient", out string downloadClient))
            {
                // bool.Parse throws FormatException for text other than true/false (any case), and
                // the exception leaves the constructor.
                DownloadClient = bool.Parse(downloadClient);
                Logger.LogFormat("Spider parameter: DownloadClient: {0}", DownloadClient);
            }
            DownloadClient = true;

            if (parameters.TryGetValue("SetupFile", out string setupFile))
            {
                // Caller-supplied names are also resolved against the server root rather than used
                // as given, as are the three extension values below.
                SetupFile = Utility.CombineUrl(TDRootURL, setupFile);
                Logger.LogFormat("Spider parameter: SetupFile: {0}", SetupFile);
            }

            if (parameters.TryGetValue("SetupExtFile", out string setupExtFile))
            {
                SetupExtFile = Utility.CombineUrl(TDRootURL, setupExtFile);
                Logger.LogFormat("Spider parameter: SetupExtFile: {0}", SetupExtFile);
            }

            if (parameters.TryGetValue("PluginExtUrl", out string pluginExtUrl))
            {
                PluginExtUrl = Utility.CombineUrl(TDRootURL, pluginExtUrl);
                Logger.LogFormat("Spider parameter: PluginExtUrl: {0}", PluginExtUrl);
            }

            if (parameters.TryGetValue("PluginExtFiles", out string pluginExtFiles))
            {
                PluginExtFiles = Utility.CombineUrl(TDRootURL, pluginExtFiles);
                Logger.LogFormat("Spider parameter: PluginExtFiles: {0}", PluginExtFiles);
            }

            if (parameters.TryGetValue("DomainName", out string domainName))
            {
                DomainName = domainName;
                Logger.LogFormat("Spider parameter: DomainName: {0}", DomainName);
            }

            if (parameters.TryGetValue("DomainPassword", out string domainPassword))
            {
                DomainPassword = domainPassword;
                // Only whether a password was given is logged; the value itself is masked. Cookies
                // below are handled the same way.
                Logger.LogFormat("Spider parameter: DomainPassword: {0}", string.IsNullOrEmpty(DomainPassword) ? string.Empty : "******");
            }

            if (parameters.TryGetValue("AdditionalParams", out string additionalParams))
            {
                AdditionalParams = additionalParams;
                Logger.LogFormat("Spider parameter: AdditionalParams: {0}", AdditionalParams);
            }

            if (parameters.TryGetValue("Cookies", out string cookies))
            {
                Cookies = cookies;
                Logger.Log($"Spider parameter: Cookies: {(string.IsNullOrEmpty(Cookies) ? string.Empty : "******")}", LogLevel.Debug);
            }

            // These flags can only be switched on: a value that IsTrueValue rejects leaves the
            // default false, yet is still logged. Nothing is logged when the key is absent. The
            // same holds for sharedmode and localnoserver below.
            if (parameters.TryGetValue("common", out string common))
            {
                if (Utility.IsTrueValue(common))
                {
                    CommonMode = true;
                }
                Logger.Log($"Spider parameter: CommonMode: {CommonMode}", LogLevel.Debug);
            }

            if (parameters.TryGetValue("sharedmode", out string shared))
            {
                if (Utility.IsTrueValue(shared))
                {
                    SharedMode = true;
                }
                Logger.Log($"Spider parameter: SharedMode: {SharedMode}", LogLevel.Debug);
            }

            if (parameters.TryGetValue("localnoserver", out string localnoserver))
            {
                if (Utility.IsTrueValue(localnoserver))
                {
                    MsiDeployment = true;
                }
                Logger.Log($"Spider parameter: MsiDeployment: {MsiDeployment}", LogLevel.Debug);
            }

            if (parameters.TryGetValue("skiposcheck", out string skiposcheck))
            {
                // TryParse accepts "true" or "false" in any case. Any other text leaves
                // SkipPreReqCheck null, which is then logged as empty.
                if (bool.TryParse(skiposcheck, out bool skipOsCheck))
                    SkipPreReqCheck = skipOsCheck;
                Logger.LogFormat("Spider parameter: SkipPreReqCheck: {0}", SkipPreReqCheck);
            }

            if (parameters.TryGetValue("CustomPreReqPageUrl", out string customPreReqPageUrl))
            {
                CustomPreReqPageUrl = customPreReqPageUrl;
                Logger.LogFormat("Spider parameter: CustomPreReqPageUrl: {0}", CustomPreReqPageUrl);
            }

            // Defaults only replace null or empty values. A site-admin URL gets just the
            // site-admin setup file, and its extension properties stay null unless supplied;
            // RawParameters omits those keys for such URLs anyway.
            if (!Utility.IsSiteAdminUrl(URL))
            {
                if (string.IsNullOrEmpty(SetupFile))
                    SetupFile = Utility.CombineUrl(TDRootURL, SETUP_FILE);
                if (string.IsNullOrEmpty(SetupExtFile))
                    SetupExtFile = Utility.CombineUrl(TDRootURL, SETUP_EXT_FILE);
                if (string.IsNullOrEmpty(PluginExtUrl))
                    PluginExtUrl = Utility.CombineUrl(TDRootURL, PLUGIN_EXT_URL);
                if (string.IsNullOrEmpty(PluginExtFiles))
                    PluginExtFiles = Utility.CombineUrl(TDRootURL, PLUGIN_EXT_FILES);
            }
            else
            {
                if (string.IsNullOrEmpty(SetupFile))
                    SetupFile = Utility.CombineUrl(TDRootURL, SETUP_SITEADMIN_FILE);
            }

            // An explicitly empty value from the caller is treated the same as a missing one and
            // falls back here.
            if (string.IsNullOrEmpty(DomainName))
                DomainName = DEFAULT_DOMAIN_NAME;
            if (string.IsNullOrEmpty(DomainPassword))
                DomainPassword = DEFAULT_DOMAIN_PASSWORD;
            if (string.IsNullOrEmpty(AdditionalParams))
                AdditionalParams = DEFAULT_ADDITIONAL_PARAMS;

            // Built from the raw dictionary, not from the properties. Example: no
            // AdditionalParams, plus {sharedmode: "true", lab: "x"}, gives
            // DEFAULT_ADDITIONAL_PARAMS + "&sharedmode=true&projectType=LabManagement".
            string queryString = ComposeQueryString(parameters);
            if (!string.IsNullOrEmpty(queryString))
            {
                Logger.LogFormat("QueryString is: {0}", queryString);
                AdditionalParams += queryString;
            }
        }

        /// <summary>
        /// Fragments appear in the fixed order of the checks below, not in dictionary order. Each
        /// fragment starts with "&amp;", so the result can be appended directly to an existing
        /// parameter string.
        /// </summary>
        private string ComposeQueryString(IDictionary<string, string> parameters)
        {
            StringBuilder queryString = new StringBuilder();

            string rawQueryString = GetQueryString(parameters, "sharedmode");
            if (!string.IsNullOrEmpty(rawQueryString))
            {
                queryString.Append(rawQueryString);
            }

            rawQueryString = GetQueryString(parameters, "comsurrogate");
            if (!string.IsNullOrEmpty(rawQueryString))
            {
                queryString.Append(rawQueryString);
            }

            rawQueryString = GetQueryString(parameters, "embedclient");
            if (!string.IsNullOrEmpty(rawQueryString))
            {
                queryString.Append(rawQueryString);
            }

            rawQueryString = GetQueryString(parameters, "separateclientdeployment");
            if (!string.IsNullOrEmpty(rawQueryString))
            {
                queryString.Append(rawQueryString);
            }

            rawQueryString = GetQueryString(parameters, "clientcertificatesn");
            if (!string.IsNullOrEmpty(rawQueryString))
            {
                queryString.Append(rawQueryString);
            }

            rawQueryString = GetQueryString(parameters, "cancelcrlcheck");
            if (!string.IsNullOrEmpty(rawQueryString))
            {
                queryString.Append(rawQueryString);
            }

            rawQueryString = GetQueryString(parameters, "useragent");
            if (!string.IsNullOrEmpty(rawQueryString))
            {
                queryString.Append(rawQueryString);
            }

            rawQueryString = GetQueryString(parameters, "skiposcheck");
            if (!string.IsNullOrEmpty(rawQueryString))
            {
                queryString.Append(rawQueryString);
            }

            rawQueryString = GetQueryString(parameters, "debugclient");
            if (!string.IsNullOrEmpty(rawQueryString))
            {
                queryString.Append(rawQueryString);
            }

            rawQueryString = GetQueryString(parameters, "ieversion");
            if (!string.IsNullOrEmpty(rawQueryString))
            {
                queryString.Append(rawQueryString);
            }

            // An explicit projectType wins. Otherwise the mere presence of a "labmanagement" or
            // "lab" key, whatever its value, adds the LabManagement project type.
            rawQueryString = GetQueryString(parameters, "projectType");
            if (!string.IsNullOrEmpty(rawQueryString))
            {
                queryString.Append(rawQueryString);
            }
            else if (parameters.ContainsKey("labmanagement") || parameters.ContainsKey("lab"))
            {
                queryString.Append("&projectType=LabManagement");
            }

            rawQueryString = GetQueryString(parameters, "LargeUI");
            if (!string.IsNullOrEmpty(rawQueryString))
            {
                queryString.Append(rawQueryString);
            }
            else if (parameters.ContainsKey("largeui"))
            {
                queryString.Append("&LargeUI=true");
            }

            return queryString.ToString();
        }

        /// <summary>
        /// The value is inserted verbatim. A key that is present with an empty value still yields
        /// "&amp;name=", which is non-empty, so the caller appends it.
        /// </summary>
        private string GetQueryString(IDictionary<string, string> parameters, string queryName)
        {
            if (parameters.TryGetValue(queryName, out string value))
            {
                return "&" + queryName + "=" + value;
            }

            return string.Empty;
        }
    }
}
