/*
 * Holds the string and character constants the launcher uses for command-line switches, client and
 * required file names, URL schemes and configuration keys. It also holds three sets that classify
 * switches: NameAndValueArgs lists the switches that take a value, NameOnlyArgs those that stand
 * alone, and ValidUrlArgs the accepted URL arguments. The file also defines FontSizeConverter, a
 * one-way WPF value converter that halves a numeric font size.
 */
using System.Collections.Generic;

namespace PELROBEXClientLauncher
{
    #region Constants
    /// <summary>
    /// Constants used by Launcher.
    /// </summary>
    public static class Constants
    {
        public const string TRUE = "true";
        public const string CLIENTID = "ClientId";
        public const string TD_80 = "TD_80";
        public const string QCBIN = "qcbin";
        public const string SITEADMIN = "siteadmin";
        public const string LAB = "lab";
        /// <summary>
        /// Same text as LAB_ARG below, so the long lab switch and this name compare equal.
        /// </summary>
        public const string LABMANAGEMENT = "labmanagement";
        public const string IDPID = "idpId";

        #region Client name
        public const string PELROBEX_CLIENT_FILE = "PELROBEX-Client.exe";
        public const string SA_FILE = "SiteAdmin.exe";
        public const string SA_CLIENT_FILE = "SiteAdmin.ocx";
        public const string PELROBEX_CLIENT_MANIFEST_FILE_NAME = "PELROBEX-Client.exe.manifest";
        public const string SITEADMIN_MANIFEST_FILE_NAME = "SiteAdmin.manifest";
        #endregion

        #region Required files
        /// <summary>
        /// Required files
        /// </summary>
        public const string OTA_CLIENT = "otaclient.dll";
        public const string WEB_CLIENT = "webclient.dll";

        // SSO files
        public const string SLM = "SharedLoginModule.dll";
        public const string WebGateControlFileName = "WebGateControl.dll";
        #endregion

        #region Switch
        /// <summary>
        /// Characters for switch prefixes (dash, slash) and name/value separators (equals, colon),
        /// matching the forms shown in the NameAndValueArgs example.
        /// </summary>
        public const char DASH = '-';
        public const char SLASH = '/';
        public const char EQUAL = '=';
        public const char COLON = ':';

        public const string QUESTIONMARK = "?";

        // parameter name and value
        public const string URL_ARG = "url";
        public const string LAB_ARG = "labmanagement";
        public const string LARGEUI_ARG = "largeui";
        /// <summary>
        /// Shares the text lab with the LAB constant near the top of the class.
        /// </summary>
        public const string SHORT_LAB_ARG = "lab";
        /// <summary>
        /// Appears in neither NameAndValueArgs nor NameOnlyArgs.
        /// </summary>
        public const string SHORT_DOWNLOAD_ARG = "d";
        public const string CLIENT_PATH_ARG = "clientpath";
        /// <summary>
        /// Short alias of clientpath; both spellings are in NameAndValueArgs, so each takes a
        /// value.
        /// </summary>
        public const string SHORT_CLIENT_PATH_ARG = "cp";

        // name only
        public const string REG_ARG = "reg";
        public const string SHORT_REG_ARG = "r";
        public const string UNREG_ARG = "unreg";
        public const string SHORT_UNREG_ARG = "u";
        public const string HELP_ARG = "help";
        /// <summary>
        /// Same text as QUESTIONMARK, so both refer to the help switch.
        /// </summary>
        public const string SHORT_HELP_ARG = "?";

        #region misc
        public const string DEBUG_ARG = "debug";
        public const string LIVEDEBUG_ARG = "livedebug";
        public const string NOCONFIG_ARG = "noconfig";
        public const string NOLOG_ARG = "nolog";
        public const string NOUPDATE_ARG = "noupdate";
        public const string NOREGISTRY_ARG = "noregistry";
        public const string NOFILE_ARG = "nofile";
        public const string READONLY_ARG = "readonly";
        
        public const string CONFIGPATH_ARG = "configpath";

        #endregion
        #endregion

        #region URL
        public const string HTTP = "http://";
        public const string HTTPS = "https://";
        public const string LAUNCH_LINK_HEADER = "qc://";
        public const string LAUNCHS_LINK_HEADER = "qcs://";
        public const string TD_LINK_HEADER = "td://";
        public const string TDS_LINK_HEADER = "tds://";
        public const string TESTDIRECTOR = "testdirector";
        public const string SAAS_SERVER_URL_DOMAIN = "saas.microfocus.com";
        #endregion

        #region Configuration
        /// <summary>
        /// Preferences
        /// </summary>
        public const string DefaultServerUrl = "DefaultServerUrl";
        public const string DefaultClientPath = "DefaultClientPath";
        public const string RegisterTDLink = "RegisterTDLink";
        public const string UnattendedMode = "UnattendedMode";
        public const string UpdateTDLinkOnStart = "UpdateTDLinkOnStart";
        /// <summary>
        /// The stored key text is TurnOnTDLinkOn rather than the constant's name, so config files
        /// must use that text.
        /// </summary>
        public const string TurnOnTDLink = "TurnOnTDLinkOn";
        public const string EnableLargeUI = "EnableLargeUI";
        public const string lastVisit = "lastVisit";
        public const string LastVisitUrl = "LastVisitUrl";
        /// <summary>
        /// Bypass the http status code check for the url request
        /// </summary>
        public const string BypassStatusCode = "BypassStatusCode";
        /// <summary>
        /// Same text as CLIENTID at the top of the class, so either constant refers to one key.
        /// </summary>
        public const string ClientId = "ClientId";
        public const string EnableGdiScalingForPELROBEXClient = "EnableGdiScalingForPELROBEXClient";
        public const string ValidServerConfigurationState = "ValidServerConfigurationState";
        public const string DisableAutoUpdate = "DisableAutoUpdate";
        public const string RequestTimeout = "RequestTimeout";

        /// <summary>
        /// Debug
        /// </summary>
        public const string DEBUG = "Debug";

        /// <summary>
        /// Log
        /// </summary>
        public const string Log = "Log";
        public const string DisableLog = "DisableLog";
        public const string LogFile = "LogFile";
        public const string LogLevel = "LogLevel";
        public const string LogInterval = "LogInterval";
        public const string LogMaxLength = "LogMaxLength";
        public const string LocalLogFile = "LocalLogFile";
        public const string AdditionalParams = "AdditionalParams";

        #region Registered links
        public const string RegisteredLinks = "RegisteredLinks";

        // url
        public const string url = "url";
        /// <summary>
        /// These lowercase key names are grouped under RegisteredLinks; url shares its text with
        /// URL_ARG.
        /// </summary>
        public const string name = "name";
        public const string version = "version";
        public const string clientPath = "clientPath";
        #endregion
        #endregion

        /// <summary>
        /// Name and value pair switches.
        /// e.g. url or -url or /url or url=
        /// </summary>
        public static HashSet<string> NameAndValueArgs =
            new HashSet<string>() { URL_ARG, CONFIGPATH_ARG, CLIENT_PATH_ARG, SHORT_CLIENT_PATH_ARG };

        /// <summary>
        /// Name only switch should equal to constants.
        /// e.g. reg or unreg
        /// </summary>
        public static HashSet<string> NameOnlyArgs =
            new HashSet<string>()
            {
                LARGEUI_ARG, LAB_ARG, SHORT_LAB_ARG,
                HELP_ARG, SHORT_HELP_ARG, SHORT_HELP_ARG,

                DEBUG_ARG, LIVEDEBUG_ARG, NOLOG_ARG, NOCONFIG_ARG, NOREGISTRY_ARG, NOFILE_ARG, READONLY_ARG, NOUPDATE_ARG,
                REG_ARG, SHORT_REG_ARG, UNREG_ARG, SHORT_UNREG_ARG,
            };

        /// <summary>
        /// Valid URL arguments
        /// </summary>
        public static HashSet<string> ValidUrlArgs = new HashSet<string>()
        {
            LAB_ARG, SITEADMIN
        };
    }
    #endregion
    
    /// <summary>
    /// Maps a numeric font size to half its value for display; it works in one direction only.
    /// </summary>
    public class FontSizeConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            //original font * 0.75 (to pt) * 96/96 (from 96 to 96 dpi) div 1.5 so as to get half percent on the screen
            return (int)(System.Convert.ToDouble(value) * 0.5);
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Throws, so bindings that use this converter cannot write values back to the source.
            throw new System.NotSupportedException();
        }
    }
}
