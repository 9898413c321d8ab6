/*
 * Holds the launcher's settings as one shared object, filled from a command-line or link argument
 * and from a config file read through the shared Configuration object. Callers get it through
 * Instance() and call one LoadOptions overload. The Argument overload decides NoConfig and the
 * config path first, then pulls values from the file through LoadOptionsFromConfig. NoConfig is
 * the common switch: it blanks ConfigFile, stops loading and both write-back methods, and is
 * forced on when loading the file throws. SaveOptionsToConfig and
 * TransferOptionFromConfigToRegistry also need SaveOption, which either LoadOptions overload turns
 * on.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace EvdeVel.Common
{
    public class LauncherOption
    {
        /// <summary>
        /// LoadOptionsFromConfig replaces this list rather than filling it, so a reference taken
        /// from ServerUrls before loading still points at the old list.
        /// </summary>
        private List<UrlElement> m_serverUrls = new List<UrlElement>();
        /// <summary>
        /// Stays null until a LoadOptions overload runs; AddOption, GetOption, LaunchUrl and
        /// IsAdministratorRequired check for that and fall back.
        /// </summary>
        private Argument m_argument = null;
        /// <summary>
        /// Captured once when the object is built; the Configuration property instead calls
        /// Instance() on every read.
        /// </summary>
        private Configuration m_configuration = Configuration.Instance();
        private string m_lastVisitUrl;
        /// <summary>
        /// Null or empty means DefaultClientPath falls back to the current directory.
        /// </summary>
        private string m_defaultClientPath;

        /// <summary>
        /// The constructor is private, so the static field at the end is the only instance and
        /// these defaults apply once; DisableLog starts true until a loaded config sets it from
        /// EnableLogging.
        /// </summary>
        private LauncherOption()
        {
            HasArgument = false;
            this.NoConfig = false;
            this.SaveOption = false;
            this.VerifyFile = false;
            this.ClientId = string.Empty;
            this.DisableLog = true;
            this.DebugClient = false;
            this.DisableAutoUpdate = false;
            this.IsDebug = false;
        }

        /// <summary>
        /// Returns the instance built by the static field initializer, which runs before the first
        /// access.
        /// </summary>
        public static LauncherOption Instance()
        {
            return m_instance;
        }

        public bool CommonMode { get; set; }
        public bool UseLegacySpider { get; set; }
        public string MSIFile { get; set; }
        public bool LaunchMSI { get; set; }
        public bool HasArgument { get; set; }
        public bool TurnOnTDLink { get; set; }
        public string ClientId { get; set; }
        public string ValidServerConfigurationState { get; set; }
        public bool DisableLog { get; set; }
        public string LogFile { get; set; }
        public string LogLevelString { get; set; }
        public int LogInterval { get; set; }
        public int LogMaxLength { get; set; }
        public bool IsDebug { get; set; }
        public string RequestTimeout { get; set; }
        public bool DisableAutoUpdate { get; set; }
        public bool DebugClient { get; set; }
        public string LocalLogFile { get; set; }

        private string m_configFile;
        /// <summary>
        /// The getter checks in order: NoConfig gives an empty path even if one was stored, then an
        /// explicitly set path, then Launcher.config under local app data. The setter ignores null
        /// or empty input and keeps any earlier path; a directory gets the file name appended, so
        /// "C:\cfg" becomes "C:\cfg\Launcher.config".
        /// </summary>
        public string ConfigFile
        {
            get
            {
                if (this.NoConfig)
                {
                    return string.Empty;
                }
                else if (!string.IsNullOrEmpty(m_configFile))
                {
                    return m_configFile;
                }
                else
                {
                    return Path.Combine(Utility.GetLocalAppData(), "Launcher.config");
                }
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    string path = value;
                    if (Utility.IsDirectory(path))
                    {
                        m_configFile = Path.Combine(path, "Launcher.config");
                    }
                    else
                    {
                        m_configFile = value;
                    }
                    Logger.LogFormat("set config path value {0}", m_configFile);
                }
            }
        }

        public bool EnablePELROBEXClientGdiScaling
        {
            get
            {
                // Reloads from the registry on every read, so the result tracks the current
                // registry value rather than a cached one.
                m_configuration.LoadEnablePELROBEXClientGdiScalingFromRegistry();
                return m_configuration.EnablePELROBEXClientGdiScaling;
            }
        }

        public bool UnattendedMode { get; set; }
        public IList<UrlElement> ServerUrls { get { return m_serverUrls; } }
        public string DefaultUrl { get; set; }
        public string ClientPath { get; set; }
        public string RawCommandLine { get; set; }
        public bool CloseLauncher { get; set; }
        public bool SaveOption { get; set; }
        public bool VerifyFile { get; set; }
        public bool NoConfig { get; set; }
        public bool NoRegistry { get; set; }
        public bool NoFile { get; set; }
        public bool UseLauncherDownload { get; set; }
        public string Cookies { get; set; }

        public void AddOption(string optionName, string optionValue)
        {
            // An option added before any LoadOptions call is dropped and only logged.
            if (m_argument != null)
            {
                m_argument.AddArg(optionName, optionValue);
            }
            else
            {
                Logger.LogFormat("Add option {0}, while Argument list is empty", optionName);
            }
        }

        public string GetOption(string optionName)
        {
            if (m_argument != null)
            {
                return m_argument.GetArg(optionName);
            }

            return string.Empty;
        }

        public Configuration Configuration
        {
            get { return Configuration.Instance(); }
        }

        /// <summary>
        /// Wraps a bare URL and allows saving, but leaves HasArgument false and loads no config, so
        /// the link-type properties guarded by HasArgument still return false or empty.
        /// </summary>
        public void LoadOptions(string url)
        {
            m_argument = new Argument(url);
            this.SaveOption = true;
        }

        public void LoadOptions(Argument argument)
        {
            // SaveOption is set even for a null argument; in that case only the config file at the
            // current or default path is loaded.
            this.SaveOption = true;
            if (argument != null)
            {
                m_argument = argument;
                this.HasArgument = true;
                // NoConfig is decided before the path because the ConfigFile getter and the final
                // load step both depend on it.
                this.NoConfig = argument.HasArg("noconfig");
                if (!this.NoConfig)
                {
                    string configPath = argument.GetArg("configpath");
                    if (!string.IsNullOrEmpty(configPath))
                    {
                        // The configpath argument wins over the registry value; a directory here
                        // is resolved by the ConfigFile setter.
                        this.ConfigFile = configPath;
                    }
                    else
                    {
                        // If the registry holds no path, the setter ignores the empty string and
                        // the getter later falls back to the default location.
                        this.ConfigFile = GetClientConfigFileFromRegistry();
                    }
                }
                else
                {
                    this.ConfigFile = string.Empty;
                }

                this.NoRegistry = argument.HasArg("noregistry");
                //
                // Readonly is used for command line
                // It has the equal effect of noconfig & noregistry
                //
                if (argument.HasArg("readonly"))
                {
                    DisableLog = true;

                    // Applied after the path was chosen, so a stored path is kept but the
                    // ConfigFile getter returns empty because NoConfig is now true.
                    this.NoFile = this.NoRegistry = this.NoConfig = true;
                }
                //
                // Unattended mode
                //
                if (argument.HasArg("unattended"))
                {
                    UnattendedMode = true;
                }
            }

            // With noconfig or readonly, nothing is read from the file and the defaults stay in
            // place.
            if (!this.NoConfig)
            {
                LoadOptionsFromConfig();
            }
        }

        /// <summary>
        /// Tries the ConfigPath value under one registry key, then under a second if the first is
        /// empty. A value such as "%APPDATA%\x" has its environment variables expanded; the result
        /// is empty when neither key holds a value.
        /// </summary>
        private string GetClientConfigFileFromRegistry()
        {
            string configPath = string.Empty;

            Logger.LogFormat("Try read config path value from HKCR\\{0}\\{1}", "Software\\Mercury Interactive\\TestDirector\\PELROBEXClientLauncher", "ConfigPath");
            configPath = RegistryUtility.ReadStringValue("Software\\Mercury Interactive\\TestDirector\\PELROBEXClientLauncher", "ConfigPath");
            Logger.LogFormat("value is {0}", configPath);

            if (string.IsNullOrEmpty(configPath))
            {
                Logger.LogFormat("Try read config path value from HKCR\\{0}\\{1}", "Software\\Mercury Interactive\\PELROBEXClientLauncher", "ConfigPath");
                configPath = RegistryUtility.ReadStringValue("Software\\Mercury Interactive\\PELROBEXClientLauncher", "ConfigPath");
            }

            if (!string.IsNullOrEmpty(configPath))
            {
                configPath = Environment.ExpandEnvironmentVariables(configPath);
                Logger.LogFormat("Use config path {0}", configPath);
            }

            return configPath;
        }

        /// <summary>
        /// NOTE: Should not call if NoConfig is TRUE
        /// </summary>
        public void SaveOptionsToConfig()
        {
            // Both this and TransferOptionFromConfigToRegistry return early, in the same order,
            // when saving is off or no config is in use.
            if (!this.SaveOption)
            {
                Logger.Log("SaveOption = false.");
                return;
            }

            if (this.NoConfig)
            {
                NativeMethods.OutputDebugStringA("Launcher option save with no config");
                Logger.Log("Launcher option save with no config");
                return;
            }

            // Copies the current local log file setting onto Configuration before writing, so a
            // changed LocalLogFile reaches the file.
            this.Configuration.LocalLogFile = this.LocalLogFile;
            this.Configuration.SaveOptionsToConfig(ConfigFile);
        }

        public void TransferOptionFromConfigToRegistry()
        {
            if (!this.SaveOption)
            {
                Logger.Log("SaveOption = false.");
                return;
            }

            if (this.NoConfig)
            {
                NativeMethods.OutputDebugStringA("Launcher option save with no config");
                Logger.Log("Launcher option save with no config");
                return;
            }

            this.Configuration.TransferOptionFromConfigToRegistry();
        }

        /// <summary>
        /// Reads the file named by ConfigFile into Configuration and copies its values onto this
        /// object. Any exception turns NoConfig on, so later ConfigFile reads return empty and
        /// saves are skipped. The finally block runs even after the return in catch, so the server
        /// list is never left null.
        /// </summary>
        public void LoadOptionsFromConfig()
        {
            if (this.NoConfig)
            {
                NativeMethods.OutputDebugStringA("Launcher options is no config");
                Logger.Log("Launcher options is no config");
                m_serverUrls = new List<UrlElement>();
                return;
            }

            try
            {
                m_configuration.LoadConfig(this.ConfigFile);
                this.DefaultUrl = m_configuration.DefaultServerUrl;

                // The as-cast yields null when the configuration's list is not a List<UrlElement>;
                // the Sort below then throws, the catch turns NoConfig on, and finally puts in an
                // empty list.
                m_serverUrls = m_configuration.ServerUrls as List<UrlElement>;
                //
                // Sort by last visit
                //
                m_serverUrls.Sort(UrlComparer.Compare);

                var isEnable = RegistryUtility.IsEnabledTdForLauncher();
                var turnOn = m_configuration.TurnOnTDLink;

                if ((turnOn != isEnable) && (m_configuration.TurnOnTDLink))
                {
                    var ret = false;
                    if (turnOn)
                    {
                        Logger.Log("Try enable TDLink by configuration value");
                        ret = RegistryUtility.TurnOnTDLink();
                    }
                    else
                    {
                        Logger.Log("Try disable TDLink by configuration value");
                        ret = RegistryUtility.TurnOffTDLink();
                    }
                    if (!ret)
                    {
                        Logger.Log("Enable/disable TDLink failed");
                        turnOn = isEnable;
                    }
                }

                // Loading a config always resets these two flags, overriding whatever was set
                // before.
                this.CloseLauncher = true;
                this.VerifyFile = false;

                // A missing client id is created as a new GUID and kept on Configuration, so later
                // reads there and here give the same id.
                if (string.IsNullOrEmpty(this.Configuration.ClientId))
                {
                    this.Configuration.ClientId = Guid.NewGuid().ToString();
                }
                this.ClientId = this.Configuration.ClientId;

                this.LocalLogFile = m_configuration.LocalLogFile;

                // The inverse of EnableLogging replaces the constructor's default of logging being
                // disabled.
                this.DisableLog = !m_configuration.EnableLogging;
                this.LogFile = m_configuration.LogFile;
                this.LogLevelString = m_configuration.LogLevelString;

                this.LogInterval = m_configuration.LogInterval;
                this.LogMaxLength = m_configuration.LogMaxLength;

                this.UseLegacySpider = m_configuration.UseLegacySpider;

                this.UseLauncherDownload = m_configuration.UseLauncherDownload;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
                // can not load configure file,
                // treat it like no config
                this.NoConfig = true;
                return;
            }
            finally
            {
                if (m_serverUrls == null)
                {
                    Logger.Log("Url dictionary is empty.");
                    m_serverUrls = new List<UrlElement>();
                }
            }
        }

        /// <summary>
        /// Load Spider command line option
        /// </summary>
        public SpiderParameters SpiderParameters
        {
           get {
                // Builds a new SpiderParameters on every read, with the large-UI flag freshly
                // loaded from the registry and the stored argument, which is null before
                // LoadOptions.
                m_configuration.LoadEnableLargeUIFromRegistry();
                return new SpiderParameters(m_argument, m_configuration.EnableLargeUI);
            }
        }

        public Argument Argument
        {
            get { return m_argument; }
        }

        public string LaunchUrl
        {
            // The argument's URL wins; without an argument the config's default server URL is used
            // unless NoConfig is set; otherwise the result is empty.
            get
            {
                if (m_argument != null)
                {
                    return m_argument.URL;
                }
                else if (!this.NoConfig)
                {
                    return this.Configuration.DefaultServerUrl;
                }
                return string.Empty;
            }
        }

        public string LastVisitUrl
        {
            get { return m_lastVisitUrl; }
            // Stores the value, then stamps LastVisit on the first server entry that matches,
            // trying the raw URL before its normalized form. When neither matches, only the stored
            // value changes.
            set
            {
                m_lastVisitUrl = value;
                bool urlFound = false;
                foreach (var urlElement in m_serverUrls)
                {
                    if (urlElement.EqualUrl(value))
                    {
                        // DateTime.Now.ToString() uses the current culture's format, so the stored
                        // text varies with machine settings.
                        urlElement.LastVisit = DateTime.Now.ToString();
                        urlFound = true;
                        break;
                    }
                }
                //
                // if the url is not found in server url list, try with parse normalized url
                // This can help bypass the problem caused by Internet Explorer encode the long url
                // 
                if (!urlFound)
                {
                    var normalizedUrl = Utility.GetNormalizedServerUrl(value);
                    foreach (var urlElement in m_serverUrls)
                    {
                        if (urlElement.EqualUrl(normalizedUrl))
                        {
                            urlElement.LastVisit = DateTime.Now.ToString();
                            urlFound = true;
                            break;
                        }
                    }
                }
            }
        }

        public string GetClientPath(string url)
        {
            return this.Configuration.GetClientPath(url, true);
        }

        public bool IsTDLink
        {
            // True for either of the argument's two link kinds, and false when no argument was
            // loaded through the Argument overload.
            get { return this.HasArgument ? (m_argument.IsTDLink || m_argument.IsTestDirectorLink) : false; }
        }

        public bool IsLaunchLink
        {
            get { return this.HasArgument ? (m_argument.IsLaunchLink) : false; }
        }

        public bool IsCommandline
        {
            get { return this.HasArgument ? (m_argument.IsCommandline) : false; }
        }

        public bool IsPasswordResetLink
        {
            get { return this.HasArgument ? (m_argument.IsPasswordResetLink) : false; }
        }

        public string GoToUrl
        {
            get { return this.HasArgument ? m_argument.GoToUrl : string.Empty; }
        }

        public string TDLink
        {
            // Empty unless IsTDLink holds, so callers don't need to check the link kind first.
            get { return IsTDLink ? m_argument.TDLink : string.Empty; }
        }

        public bool IsLabManagement
        {
            get { return m_argument.IsLabManagement; }
        }

        public bool EnableLargeUI
        {
            get { return m_argument.EnableLargeUI; }
        }

        public bool IsSiteAdmin
        {
            get { return m_argument.IsSiteAdmin; }
        }

        public string DefaultClientPath
        {
            get {
                // Computed on every read while unset, so assigning null or empty brings back the
                // current-directory fallback.
                return string.IsNullOrEmpty(m_defaultClientPath) ? Utility.GetCurrentDirectory() : m_defaultClientPath;
            }
            set
            {
                m_defaultClientPath = value;
            }
        }

        private void LogUrlElements(IDictionary<int, UrlElement> urlElements)
        {
            // Writes one log line per element with its URL, client path and last visit; the
            // dictionary keys are not logged.
            foreach (UrlElement element in urlElements.Values)
            {
                Logger.Log(string.Format("url={0}, clientPath={1},lastVisit={2}", element.Url, element.ClientPath, element.LastVisit));
            }
        }

        public bool IsAdministratorRequired
        {
            get
            {
                // True when either the common or the sharedmode argument holds a value that
                // Utility.IsTrueValue accepts; false with no argument.
                if (m_argument != null)
                {
                    string common = m_argument.GetArg("common");
                    if (!string.IsNullOrEmpty(common) && Utility.IsTrueValue(common))
                    {
                        return true;
                    }

                    string sharedMode = m_argument.GetArg("sharedmode");
                    if (!string.IsNullOrEmpty(sharedMode) && Utility.IsTrueValue(sharedMode))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool IsDefaultFileExist(string url)
        {
            // Checks the configuration's default client location for the URL, not the per-URL path
            // that IsClientFileExist uses.
            string defaultPath = this.Configuration.GetDefaultClientPath(url);
            return Utility.IsClientFileExist(url, defaultPath);
        }

        public bool IsClientFileExist(string url)
        {
            // Returns false when the configuration has no entry for the URL; otherwise checks
            // using the entry's stored Url rather than the caller's string.
            var urlElement = this.Configuration.GetUrlElement(url);
            if (urlElement != null)
            {
                string clientPath = this.Configuration.GetClientPath(urlElement, true);
                return Utility.IsClientFileExist(urlElement.Url, clientPath);
            }
            else
            {
                return false;
            }
        }

        public string GetVersionFromServer(string url)
        {
            return HttpHelper.GetServerVersion(url);
        }

        public string GetVersionFromLocal(string url)
        {
            // Uses the same client path lookup as GetClientPath, so the local version matches the
            // client that would be launched.
            string clientPath = this.Configuration.GetClientPath(url, true);
            return Utility.GetClientFileVersion(url, clientPath);
        }

        /// <summary>
        /// Scans the loaded server list for the first entry whose name matches exactly under
        /// current-culture comparison. On a null or empty name or no match, it returns false with
        /// url set to empty.
        /// </summary>
        public bool GetUrlByName(string name, out string url)
        {
            url = string.Empty;
            if (!string.IsNullOrEmpty(name))
            {
                foreach(var urlElement in m_serverUrls)
                {
                    if (urlElement.Name.Equals(name, StringComparison.CurrentCulture))
                    {
                        url = urlElement.Url;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Built once per application domain by the static initializer, so every Instance() call
        /// returns this same object.
        /// </summary>
        private static LauncherOption m_instance = new LauncherOption();
    }
}
