/*
 * Holds the string and character constants the launcher shares. These cover client file and
 * library names, command-line switch names with their short forms, protocol and quick-link
 * prefixes, and the key names for launcher options, debug settings and registered links. Three
 * hash sets group switch names: those that take a value, those that stand alone, and ValidUrlArgs.
 * Because the switch names are const, the sets can list switches declared further down the class.
 */
using System.Collections.Generic;

namespace EvdeVel
{
    public static class Constants
    {
        public const string TRUE = "true";

        /// <summary>
        /// CLIENTID and ClientId further down hold the same text, so either one matches the same
        /// key.
        /// </summary>
        public const string CLIENTID = "ClientId";
        public const string TD_80 = "TD_80";
        public const string QCBIN = "qcbin";
        public const string SITEADMIN = "siteadmin";
        public const string LAB = "lab";
        public const string LABMANAGEMENT = "labmanagement";
        public const string IDPID = "idpId";

        public const string PELROBEX_CLIENT_FILE = "PELROBEX-Client.exe";
        public const string SA_FILE = "SiteAdmin.exe";
        public const string SA_CLIENT_FILE = "SiteAdmin.ocx";

        public const string PELROBEX_CLIENT_MANIFEST_FILE_NAME = "PELROBEX-Client.exe.manifest";
        public const string SITEADMIN_MANIFEST_FILE_NAME = "SiteAdmin.manifest";
        public const string OTA_CLIENT = "otaclient.dll";
        public const string WEB_CLIENT = "webclient.dll";
        public const string SLM = "SharedLoginModule.dll";
        public const string WebGateControlFileName = "WebGateControl.dll";

        // argument name for command line
        public const char DASH = '-';
        public const char SLASH = '/';
        public const char EQUAL = '=';
        public const char COLON = ':';
        public const string QUESTIONMARK = "?";
        public const string URL_ARG = "url";
        /// <summary>
        /// LAB_ARG has the same value as LABMANAGEMENT, and SHORT_LAB_ARG the same as LAB, so each
        /// pair compares equal.
        /// </summary>
        public const string LAB_ARG = "labmanagement";
        public const string LARGEUI_ARG = "largeui";

        public const string SHORT_LAB_ARG = "lab";
        public const string CLIENT_PATH_ARG = "clientpath";
        public const string SHORT_CLIENT_PATH_ARG = "cp";
        public const string REG_ARG = "reg";
        public const string SHORT_REG_ARG = "r";
        public const string UNREG_ARG = "unreg";
        public const string SHORT_UNREG_ARG = "u";
        public const string HELP_ARG = "help";
        /// <summary>
        /// SHORT_HELP_ARG is QUESTIONMARK itself, so NameOnlyArgs lists "?" twice. The HashSet
        /// keeps a single entry and ignores the duplicate.
        /// </summary>
        public const string SHORT_HELP_ARG = QUESTIONMARK;
        /// <summary>
        /// These sets use the default string comparer, which is ordinal and case-sensitive, so
        /// "URL" does not match "url" unless the caller lowercases first. The literal "configpath"
        /// equals CONFIGPATH_ARG.
        /// </summary>
        public static HashSet<string> NameAndValueArgs = new HashSet<string>
        {
            URL_ARG,
            "configpath",
            CLIENT_PATH_ARG,
            SHORT_CLIENT_PATH_ARG
        };

        /// <summary>
        /// REG_ARG, UNREG_ARG and their short forms appear here as value-less switches. The TD and
        /// add-URL flags used by CommandLine come from the other Constants class and are not in
        /// this set.
        /// </summary>
        public static HashSet<string> NameOnlyArgs = new HashSet<string>
        {
            LARGEUI_ARG,
            LAB_ARG,
            SHORT_LAB_ARG,
            HELP_ARG,
            SHORT_HELP_ARG,
            QUESTIONMARK,
            DEBUG_ARG,
            LIVEDEBUG_ARG,
            NOLOG_ARG,
            NOCONFIG_ARG,
            NOREGISTRY_ARG,
            NOFILE_ARG,
            READONLY_ARG,
            NOUPDATE_ARG,
            REG_ARG,
            SHORT_REG_ARG,
            UNREG_ARG,
            SHORT_UNREG_ARG
        };

        /// <summary>
        /// Holds only "labmanagement" and "siteadmin".
        /// </summary>
        public static HashSet<string> ValidUrlArgs = new HashSet<string>
        {
            LAB_ARG, SITEADMIN
        };

        public const string DEBUG_ARG = "debug";
        public const string LIVEDEBUG_ARG = "livedebug";
        public const string NOCONFIG_ARG = "noconfig";
        public const string NOLOG_ARG = "nolog";
        public const string NOUPDATE_ARG = "noupdate";
        public const string NOREGISTRY_ARG = "noregistry";
        public const string NOFILE_ARG = "nofile";
        public const string READONLY_ARG = "readonly";
        public const string CONFIGPATH_ARG = "configpath";

        // protocols
        public const string HTTP = "http://";
        public const string HTTPS = "https://";

        // quick link header
        public const string LAUNCH_LINK_HEADER = "qc://";
        /// <summary>
        /// Each quick-link scheme has a plain and an "s"-suffixed form: qc and qcs, td and tds.
        /// </summary>
        public const string LAUNCHS_LINK_HEADER = "qcs://";
        public const string TD_LINK_HEADER = "td://";
        public const string TDS_LINK_HEADER = "tds://";

        public const string TESTDIRECTOR = "testdirector";

        public const string SAAS_SERVER_URL_DOMAIN = "saas.vendor.example";

        #region LauncherOption
        public const string DefaultServerUrl = "DefaultServerUrl";
        public const string DefaultClientPath = "DefaultClientPath";
        public const string RegisterTDLink = "RegisterTDLink";
        public const string UnattendedMode = "UnattendedMode";
        public const string UpdateTDLinkOnStart = "UpdateTDLinkOnStart";
        /// <summary>
        /// The stored key text can differ from the constant name. TurnOnTDLink is read and written
        /// under "TurnOnTDLinkOn".
        /// </summary>
        public const string TurnOnTDLink = "TurnOnTDLinkOn";
        public const string EnableLargeUI = "EnableLargeUI";
        /// <summary>
        /// lastVisit and LastVisitUrl are two separate keys with different text.
        /// </summary>
        public const string lastVisit = "lastVisit";
        public const string LastVisitUrl = "LastVisitUrl";
        public const string BypassStatusCode = "BypassStatusCode";
        public const string ClientId = "ClientId";
        public const string EnableGdiScalingForPELROBEXClient = "EnableGdiScalingForPELROBEXClient";
        public const string ValidServerConfigurationState = "ValidServerConfigurationState";
        public const string DisableAutoUpdate = "DisableAutoUpdate";
        public const string RequestTimeout = "RequestTimeout";
        #endregion

        #region Debug config
        /// <summary>
        /// Key names for the debug and logging section. Each value is the exact key text, so
        /// renaming a value changes which setting is read.
        /// </summary>
        public const string DEBUG = "Debug";
        public const string Log = "Log";
        public const string DisableLog = "DisableLog";
        public const string LogFile = "LogFile";
        public const string LogLevel = "LogLevel";
        public const string LogInterval = "LogInterval";
        public const string LogMaxLength = "LogMaxLength";
        public const string LocalLogFile = "LocalLogFile";
        public const string AdditionalParams = "AdditionalParams";

        #endregion

        #region Registered URL
        /// <summary>
        /// RegisteredLinks names the collection of registered links, and the four keys below name
        /// each link's fields. The value of url equals URL_ARG.
        /// </summary>
        public const string RegisteredLinks = "RegisteredLinks";
        public const string url = "url";
        public const string name = "name";
        public const string version = "version";
        public const string clientPath = "clientPath";
        #endregion
    }
}
