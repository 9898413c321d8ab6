/*
 * Holds the fixed strings and characters the launcher shares: command-line argument names, lookup
 * sets that sort those names, link and URL prefixes, registry, config and log key names, and the
 * words of the pipe protocol used with the spider host. Nearly everything is a compile-time const.
 * The four HashSet fields are built once, when the class is first used, and they only refer to
 * consts. So their place in the file relative to the consts they list does not affect what they
 * contain.
 */
using System.Collections.Generic;

namespace EvdeVel.Common
{
    public static class Constants
    {
        /// <summary>
        /// This is the lower-case text "true". An ordinal string comparison against it does not
        /// match "True".
        /// </summary>
        public const string TRUE = "true";

        /// <summary>
        /// This differs only in letter case from LAUNCHER_EXE_FILE_NAME below. Windows file lookups
        /// treat the two as the same name, but an ordinal string comparison does not.
        /// </summary>
        public const string LauncherExecutableName = "PELROBEXClientLauncher.exe";

        /// <summary>
        /// This holds the same text as the config key ClientId further down, so either constant
        /// names the same entry.
        /// </summary>
        public const string CLIENTID = "ClientId";
        public const string TD_80 = "TD_80";
        public const string QCBIN = "qcbin";
        public const string SITEADMIN_JSP = "siteadmin.jsp";
        /// <summary>
        /// Format slots: {0} test types, {1} client folder that PELROBEX-Client.exe is appended to, {2}
        /// server URL, {3} extra query parameters; "&amp;embedclient=false" is always added after
        /// {3}, so {3} should not end with '&amp;'.
        /// </summary>
        public const string COMMAND_ARGS = "TDtesttypes=\"{0}\" ConfigurationFile=\"{1}\\PELROBEX-Client.exe\"  PrivatePath=\"3rdParty\"  URL=\"{2}\" AdditionalParams=\"{3}&embedclient=false\"";
        public const string IDPID = "idpId";
        /// <summary>
        /// This holds the same text as DEBUG_CLIENT_REQUEST, "debugclient".
        /// </summary>
        public const string DEBUG_CLIENT = "debugclient";

        /// <summary>
        /// This is a regular literal, so each doubled backslash becomes a single one in the
        /// resulting absolute path on drive c.
        /// </summary>
        public const string DEBUG_CLIENT_PATH = "c:\\QC\\ClientDeployment\\Debug";

        public const string LARGE_UI = "LargeUI";
        public const string PROJECT_TYPE = "projectType";
        public const string LAUNCHER_STARTMENU_FOLDER_NAME = "PELROBEX Client Launcher";

        public const string LAUNCHER_EXE_FILE_NAME = "PelrobexClientLauncher.exe";
        public const string PELROBEX_CLIENT_FILE = "PELROBEX-Client.exe";
        public const string SPIDER_HOST_FILE = "SpiderHost.exe";
        public const string SA_EXE_FILE = "SiteAdmin.exe";
        public const string SA_CLIENT_OCX_FILE = "SiteAdmin.ocx";
        public const string SA_CLIENT_INTEROP_FILE = "Interop.SiteAdmin.dll";
        public const string PELROBEX_CLIENT_MANIFEST_FILE_NAME = "PELROBEX-Client.exe.manifest";
        public const string SITEADMIN_MANIFEST_FILE_NAME = "SiteAdmin.manifest";
        public const string OTA_CLIENT = "otaclient.dll";
        public const string WEB_CLIENT = "webclient.dll";
        public const string SLM = "SharedLoginModule.dll";
        public const string WebGateControlFileName = "WebGateControl.dll";
        /// <summary>
        /// Some separators exist in both char and string form, such as EQUAL and EQUAL_STRING.
        /// QUESTIONMARK is a string, so a caller that needs characters converts it with
        /// ToCharArray, as the download helper does before TrimEnd.
        /// </summary>
        public const char DASH = '-';
        public const char SLASH = '/';
        public const char SPACE = ' ';
        public const char EQUAL = '=';
        public const string EQUAL_STRING = "=";
        public const char COLON = ':';
        public const string QUESTIONMARK = "?";

        /// <summary>
        /// InvokeApplication arguments
        /// </summary>
        public const string URL_ARG = "url";
        /// <summary>
        /// Long and short argument forms pair up as labmanagement/lab, reg/r, unreg/u,
        /// clientpath/cp, addurl/add and help/?. The long lab argument has the same text as
        /// LABMANAGEMENT, and the short one has the same text as LAB.
        /// </summary>
        public const string LAB_ARG = "labmanagement";
        public const string LARGEUI_ARG = "largeui";
        public const string SHORT_LAB_ARG = "lab";
        public const string REG_ARG = "reg";
        public const string SHORT_REG_ARG = "r";
        public const string SHORT_UNREG_ARG = "u";
        public const string UNREG_ARG = "unreg";
        /// <summary>
        /// tdon and tdoff are opposite switches, and both appear in NameOnlyArgs and
        /// CommandOnlyArgs.
        /// </summary>
        public const string TDON_ARG = "tdon";
        public const string TDOFF_ARG = "tdoff";
        public const string CLIENTPATH_ARG = "clientpath";
        public const string SHORT_CLIENTPATH_ARG = "cp";
        public const string ADD_URL_ARG = "addurl";
        public const string REMOVE_URL_ARG = "removeurl";
        public const string ADD_STARTMENU_ARG = "addstartmenu";
        public const string SHORT_ADD_URL_ARG = "add";
        public const string REGISTERED_LINKS_ARG = "registeredlinks";
        public const string ADDITIONAL_PARAMS_ARG = "additionalparams";
        public const string COOKIE_FILE_ARG = "cookiefile";

        public const string HELP_ARG = "help";
        /// <summary>
        /// This "?" has the same text as QUESTIONMARK.
        /// </summary>
        public const string SHORT_HELP_ARG = "?";
        public const string DEBUG_ARG = "debug";
        public const string LIVEDEBUG_ARG = "livedebug";
        public const string NOCONFIG_ARG = "noconfig";
        public const string NOLOG_ARG = "nolog";
        public const string NOUPDATE_ARG = "noupdate";
        public const string NOREGISTRY_ARG = "noregistry";
        public const string NOFILE_ARG = "nofile";
        public const string READONLY_ARG = "readonly";
        public const string SHOWUI_ARG = "showui";
        public const string UNATTENDEDMODE_ARG = "unattended";
        public const string FORCEDOWNLOAD_ARG = "forcedownload";
        public const string CONFIGPATH_ARG = "configpath";
        public const string UNBLOCK_ARG = "unblock";
        /// <summary>
        /// This name has no _ARG suffix, yet it is listed with the value-less switches in
        /// NameOnlyArgs.
        /// </summary>
        public const string PER_MACHINE = "machine";

        public const string PARENT_WINDOW_ARG = "parentwindow";
        public const string PARENT_PROCESS_ARG = "parentprocess";
        public const string IN_PIPE_NAME_ARG = "inpipename";
        public const string OUT_PIPE_NAME_ARG = "outpipename";
        /// <summary>
        /// The four window geometry names are in NameAndValueArgs, so each of them takes a value.
        /// </summary>
        public const string WINDOW_X_ARG = "x";
        public const string WINDOW_Y_ARG = "y";
        public const string WINDOW_WIDTH_ARG = "width";
        public const string WINDOW_HEIGHT_ARG = "height";

        /// <summary>
        /// Use this arguments to verify is supported or not
        /// </summary>
        public static HashSet<string> NameAndValueArgs = new HashSet<string>() {
            URL_ARG, CLIENTPATH_ARG, SHORT_CLIENTPATH_ARG, CONFIGPATH_ARG,
            REGISTERED_LINKS_ARG, ADDITIONAL_PARAMS_ARG, COOKIE_FILE_ARG, PARENT_WINDOW_ARG, PARENT_PROCESS_ARG,
            IN_PIPE_NAME_ARG, OUT_PIPE_NAME_ARG, WINDOW_X_ARG, WINDOW_Y_ARG, WINDOW_WIDTH_ARG, WINDOW_HEIGHT_ARG
        };

        /// <summary>
        /// Switches that take no value; QUESTIONMARK and SHORT_HELP_ARG hold the same text, so the
        /// set stores it once.
        /// </summary>
        public static HashSet<string> NameOnlyArgs = new HashSet<string>() {
             LARGEUI_ARG, UNREG_ARG, REG_ARG, SHORT_REG_ARG, SHORT_UNREG_ARG,
             TDON_ARG,TDOFF_ARG, ADD_URL_ARG, SHORT_ADD_URL_ARG, LAB_ARG, SHORT_LAB_ARG, SHOWUI_ARG, HELP_ARG,
             SHORT_HELP_ARG, QUESTIONMARK, DEBUG_ARG, LIVEDEBUG_ARG, NOLOG_ARG, NOCONFIG_ARG, NOREGISTRY_ARG,
             NOFILE_ARG, READONLY_ARG, UNATTENDEDMODE_ARG, FORCEDOWNLOAD_ARG,
             UNBLOCK_ARG, PER_MACHINE, NOUPDATE_ARG, ADD_STARTMENU_ARG, REMOVE_URL_ARG
         };

        /// <summary>
        /// Each of these 12 names is also in NameOnlyArgs. No name is in both NameOnlyArgs and
        /// NameAndValueArgs, so the set a name belongs to tells whether a value follows it. Each
        /// set uses the default ordinal comparer and every entry is lower case, so "URL" matches
        /// nothing unless the caller lowers its case first.
        /// </summary>
        public static HashSet<string> CommandOnlyArgs = new HashSet<string>() {
            ADD_URL_ARG, SHORT_ADD_URL_ARG, REMOVE_URL_ARG, ADD_STARTMENU_ARG, TDON_ARG, TDOFF_ARG, REG_ARG, SHORT_REG_ARG, UNREG_ARG,
            SHORT_UNREG_ARG,HELP_ARG,SHORT_HELP_ARG
        };

        /// <summary>
        /// This holds "lab" and "siteadmin". LAB is declared further down, but as a const it is
        /// already fixed when this set is built.
        /// </summary>
        public static HashSet<string> ValidUrlArgs = new HashSet<string>() {
            LAB,SITEADMIN
        };

        public const string HTTP = "http://";
        public const string HTTPS = "https://";
        /// <summary>
        /// The four link headers come in plain and "s" pairs (qc/qcs, td/tds), and each ends in
        /// "://" like HTTP and HTTPS.
        /// </summary>
        public const string LAUNCH_LINK_HEADER = "qc://";
        public const string LAUNCHS_LINK_HEADER = "qcs://";
        public const string LAUNCHER_TOKEN = "launcher_uuid";
        /// <summary>
        /// This '&amp;' is the same character that COMMAND_ARGS puts before embedclient=false.
        /// </summary>
        public const char QUERYPARAM_SEPARATOR = '&';
        public const string TD_LINK_HEADER = "td://";
        public const string TDS_LINK_HEADER = "tds://";
        public const string TESTDIRECTOR = "testdirector";

        public const string SAAS_SERVER_URL_DOMAIN = "saas.vendor.example";

        /// <summary>
        /// Both are verbatim strings with no hive. The current path adds one TestDirector level
        /// above the same launcher key.
        /// </summary>
        public const string LEGACY_XML_CONFIG_PATH_REGISTRY_KEY_NAME = @"Software\Mercury Interactive\PELROBEXClientLauncher";
        public const string XML_CONFIG_PATH_REGISTRY_KEY_NAME = @"Software\Mercury Interactive\TestDirector\PELROBEXClientLauncher";
        public const string XML_CONFIG_PATH_REGISTRY_VALUE_NAME = "ConfigPath";
        /// <summary>
        /// This file name and the ConfigPath value name sit next to the registry key paths above.
        /// </summary>
        public const string XML_CONFIG_FILENAME = "Launcher.config";

        /// <summary>
        /// These are fixed default pipe names. The inpipename and outpipename arguments are
        /// separate entries in NameAndValueArgs.
        /// </summary>
        public const string IN_PIPE_NAME = "launcher_spider_in_pipe";
        public const string OUT_PIPE_NAME = "launcher_spider_out_pipe";

        // for launcher config file
        public const string DefaultServerUrl = "DefaultServerUrl";
        public const string DefaultClientPath = "DefaultClientPath";
        public const string RegisterTDLink = "RegisterTDLink";
        public const string UnattendedMode = "UnattendedMode";
        public const string UpdateTDLinkOnStart = "UpdateTDLinkOnStart";
        public const string TurnOnTDLink = "TurnOnTDLink";
        public const string EnableLargeUI = "EnableLargeUI";
        /// <summary>
        /// lastVisit and LastVisitUrl are two distinct key names.
        /// </summary>
        public const string lastVisit = "lastVisit";
        public const string LastVisitUrl = "LastVisitUrl";
        public const string BypassStatusCode = "BypassStatusCode";
        public const string UseLauncherDownload = "UseLauncherDownload";
        public const string ClientId = "ClientId";
        public const string EnableGdiScalingForPELROBEXClient = "EnableGdiScalingForPELROBEXClient";
        public const string ValidServerConfigurationState = "ValidServerConfigurationState";
        public const string DisableAutoUpdate = "DisableAutoUpdate";
        public const string RequestTimeout = "RequestTimeout";
        public const string UseLegacySpider = "UseLegacySpider";

        // for log file
        public const string DEBUG = "Debug";
        /// <summary>
        /// Log is one of several separate log settings keys, alongside DisableLog, LogLevel,
        /// LogInterval and LogMaxLength.
        /// </summary>
        public const string Log = "Log";
        public const string DisableLog = "DisableLog";
        public const string LogFile = "LogFile";
        public const string LogLevel = "LogLevel";
        public const string LogInterval = "LogInterval";
        public const string LogMaxLength = "LogMaxLength";
        public const string LocalLogFile = "LocalLogFile";
        /// <summary>
        /// AdditionalParams and Cookies have the same text as ADDITIONAL_PARAMS and COOKIES in the
        /// launch key group, so either constant matches the same key.
        /// </summary>
        public const string AdditionalParams = "AdditionalParams";
        public const string RegisteredLinks = "RegisteredLinks";
        public const string Cookies = "Cookies";

        /// <summary>
        /// for xml config file.
        /// </summary>
        public const string url = "url";
        public const string name = "name";
        public const string isDefault = "isDefault";
        public const string version = "version";
        /// <summary>
        /// The constant name is Pascal case, but the stored key text is camel case, "clientPath".
        /// </summary>
        public const string ClientPath = "clientPath";
        /// <summary>
        /// Like the other keys in this group, this is the exact text of an XML config name.
        /// </summary>
        public const string TDROOTURL = "TDRootUrl";

        // OTA launch keys
        public const string SETUP_FILE = "SetupFile";
        public const string SETUP_EXT_FILE = "SetupExtFile";
        public const string PLUGIN_EXT_URL = "PluginExtUrl";
        public const string PLUGIN_EXT_FILES = "PluginExtFiles";
        public const string DOMAIN_NAME = "DomainName";
        public const string DOMAIN_PASSWORD = "DomainPassword";
        public const string ADDITIONAL_PARAMS = "AdditionalParams";
        public const string COOKIES = "Cookies";
        /// <summary>
        /// These launch key names are key texts only and carry no values.
        /// </summary>
        public const string CUSTOM_PREREQ_PAGE_URL = "CustomPreReqPageUrl";

        /// <summary>
        /// SITEADMIN and LAB are the two entries of ValidUrlArgs.
        /// </summary>
        public const string SITEADMIN = "siteadmin";
        public const string LAB = "lab";
        public const string LABMANAGEMENT = "labmanagement";
        public const string COMMON_MODE = "common";
        public const string SHARED_MODE = "sharedmode";
        public const string COM_SURROGATE = "comsurrogate";
        public const string LOCAL_MODE = "localnoserver";
        /// <summary>
        /// This is the same parameter name that COMMAND_ARGS always appends with the value false.
        /// </summary>
        public const string EMBED_CLIENT = "embedclient";
        public const string SEPARATE_CLIENT_DEPLOYMENT = "separateclientdeployment";
        public const string CERTIFICATE_SN_TOKEN = "clientcertificatesn";
        public const string CANCEL_CRL_CHECK = "cancelcrlcheck";
        public const string CUSTOM_USER_AGENT = "useragent";
        public const string SKIP_OS_CHECK = "skiposcheck";
        public const string DEBUG_CLIENT_REQUEST = "debugclient";
        public const string IE_VERSION = "ieversion";

        // spider pipe commands (send out)
        public const string PIPE_SPIDER_COMMAND_PREFIX = "SpiderCommand";
        public const string PIPE_SPIDER_PARAMETER_PREFIX = "SpiderParameter";
        /// <summary>
        /// Both pipe separators are one-character strings, equal to the COLON and EQUAL_STRING
        /// values.
        /// </summary>
        public const string PIPE_MESSAGE_SEPARATOR = ":";
        public const string PIPE_SPIDER_PARAMETER_NAME_SEPARATOR = "=";

        // spider pipe messages (receive in)
        public const string SPIDER_MESSAGE_SPIDER_CREATED = "SpiderCreated";
        public const string SPIDER_MESSAGE_SPIDER_UIACTIVE = "SpiderUIActive";
        public const string SPIDER_MESSAGE_DOWNLOAD_START = "DownloadStart";
        public const string SPIDER_MESSAGE_ERROR = "SpiderErrorMessage";
        public const string SPIDER_MESSAGE_FAILURE = "SpiderFailureMessage";
        /// <summary>
        /// These message names are compared as exact text, so their case must match.
        /// </summary>
        public const string SPIDER_MESSAGE_READY = "SpiderReady";

    }
}
