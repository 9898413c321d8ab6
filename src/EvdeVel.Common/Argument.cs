using System.Collections.Specialized;
using System.Web;
using System;
using System.Text;
using System.Collections.Generic;

namespace EvdeVel.Common
{
    /// <summary>
    /// Holds the parsed launch arguments by name, together with flags saying which kind of link or
    /// command line they came from.
    /// </summary>
    public class Argument
    {
        public bool IsLaunchLink { get; set; }
        public string TDLink { get; set; }

        public bool IsTDLink { get; set; }
        public bool IsPasswordResetLink { get; set; }
        public string GoToUrl { get; set; }

        public bool IsTestDirectorLink { get; set; }

        public bool IsInitialized { get; set; }
        public bool IsCommandline { get; set; }

        public bool IsCommandlineValid { get; set; }

        public bool IsDebug { get; set; }

        private IDictionary<string, string> m_args;

        private bool? m_isSiteAdmin = null;

        /// <summary>
        /// Constructor
        /// </summary>
        public Argument()
        {
            this.IsCommandline = false;
            this.TDLink = string.Empty;
            this.IsTDLink = this.IsTestDirectorLink = false;  
            m_args = new Dictionary<string, string>();
        }

        /// <summary>
        /// Starts from the default constructor, so a null or empty url leaves no arguments.
        /// </summary>
        public Argument(string url) : this()
        {
            this.Initialize(url);
        }

        /// <summary>
        /// Initialize the Argument
        /// </summary>
        /// <param name="args">the arguments</param>
        /// <returns>true if the reuslt is successful; otherwiseu fase</returns>
        public bool Initialize(IList<Arg> args, bool isLaunchLink)
        {
            bool initResult = true;
            // The argument set is replaced and not merged, so values from an earlier Initialize
            // are discarded.
            m_args = new Dictionary<string, string>();

            foreach (Arg arg in args)
            {
                //File arguments like regkeytobewritten, after its value is Base64 encoded, may contain "=" or "&", which will handled in HttpUtility so as not to break the logic here.
                if (!isLaunchLink)
                {
                    if (arg.Name.Equals("url", StringComparison.CurrentCultureIgnoreCase)) 
                    {
                        // A malformed command-line url rejects the whole argument set, and
                        // IsInitialized is left unchanged.
                        if (!Utility.IsValidPELROBEXServerURLFormat(arg.Value))
                        {
                            return false;
                        }

                        // A repeated url switch is only logged, like other duplicates.
                        if (m_args.ContainsKey("url"))
                        {
                            Logger.LogFormat("duplicate arg name found {0}", arg.Name);
                            continue;
                        }

                        string legacyUrl = Utility.ConvertLegacyUrl(arg.Value);

                        // The url's own query parameters are added as separate arguments as well.
                        m_args.Add("url", legacyUrl);
                        AddQueryStringArg(legacyUrl);
                        continue;
                    }
                }
                
                if (isLaunchLink && arg.Name.Equals("TDRootUrl", StringComparison.CurrentCultureIgnoreCase)) 
                {
                    // Launch links name the server "TDRootUrl", so it is renamed here so that URL
                    // finds it.
                    arg.Name = "url";
                }

                if (isLaunchLink && arg.Name.Equals("url", StringComparison.CurrentCultureIgnoreCase) &&
                    !Utility.IsValidPELROBEXServerURLFormat(arg.Value))
                {
                    return false;
                }

                // The first value given for a name wins, and later duplicates are only logged. The
                // key match here is exact and case-sensitive, but the lookups below ignore case.
                if (m_args.ContainsKey(arg.Name))
                {
                    Logger.LogFormat("duplicate arg name found {0}", arg.Name);
                }
                else
                {
                    m_args.Add(arg.Name, arg.Value);
                }
            }

            this.IsInitialized = initResult;
            return initResult;
        }

        public bool Initialize(string originUrl)
        {
            Logger.LogFormat("Argument initialize with {0}", originUrl);

            if (string.IsNullOrEmpty(originUrl))
            {
                return false;
            }

            //convert to legacy
            string url = Utility.ConvertLegacyUrl(originUrl);
            Logger.LogFormat("Argument initialized with {0}", url);

            m_args = new Dictionary<string, string>();
            m_args.Add("url", url);

            AddQueryStringArg(url);
            return true;
        }

        /// <summary>
        /// Add argname value to Argument.
        /// Because method Inlitialize is complicated, this method is not compliated to add simple args in Argument.
        /// There is one set of codes for this only, no need to copy so many lines in LaunchLinkMain.
        /// </summary>
        /// <param name="argName"></param>
        /// <param name="argValue"></param>
        public void AddArg(string argName, string argValue)
        {
            // Unlike Initialize, this adds to the existing arguments and replaces a value that is
            // already there.
            if (m_args == null)
            {
                m_args = new Dictionary<string, string>();
            }

            if (m_args.ContainsKey(argName))
            {
                m_args[argName] = argValue;
            }
            else
            {
                m_args.Add(argName, argValue);
            }
        }

        /// <summary>
        /// Get QueryString arguments from Url and add them to m_args
        /// </summary>
        /// <param name="url"></param>
        private void AddQueryStringArg(string url)
        {
            NameValueCollection queryString = HttpUtility.ParseQueryString(Utility.GetQueryStringFromUrl(url));
            foreach (string key in queryString.Keys)
            {
                // A token without '=' has no name and is skipped, and a name already present keeps
                // its value. ParseQueryString returns one comma-joined value for a repeated key.
                if (key != null && !m_args.ContainsKey(key))
                {
                    m_args.Add(key, queryString[key]);
                }
            }
        }

        /// <summary>
        /// Retrieves serverUrl argument from command line launcher parameter
        /// </summary>
        public string URL
        {
            get
            {
                return GetArg("url");
            }
        }

        public string ClientPath
        {
            get
            {
                String clientPath = GetArg("clientpath");
                if (string.IsNullOrEmpty(clientPath))
                {
                    // "cp" is a short form that is used only when "clientpath" is missing or
                    // empty.
                    clientPath = GetArg("cp");
                }
                return clientPath;
            }
        }

        /// <summary>
        /// NormalizedURL field
        /// </summary>		
        public string NormalizedURL
        {
            get
            {
                return Utility.GetNormalizedServerUrl(this.URL);
            }
        }

        /// <summary>
        /// return true if lab management, false otherwise
        /// </summary>
        public bool IsLabManagement
        {
            get
            {
                if (HasArg("ProjectType", "LabManagement"))
                {
                    return true;
                }
                return false;
            }
        }

        public bool EnableLargeUI
        {
            get
            {
                if (HasArg("largeui"))
                {
                    return true;
                }
                return false;
            }
        }

        public bool IsSiteAdmin
        {
            get
            {
                // An explicitly set value takes precedence over detection from the url.
                if (m_isSiteAdmin.HasValue)
                {
                    return m_isSiteAdmin.Value;
                }
                // This throws when there is no url argument, because GetArg then returns an empty
                // string and not null.
                if (URL.ToLower().IndexOf("qcbin/siteadmin.jsp") != -1)
                {
                    return true;
                }
                return false;
            }
            set
            {
                m_isSiteAdmin = value;
            }
        }

        public bool IsCommand
        {
            get
            {
                foreach (string argName in m_args.Keys)
                {
                    if (Constants.CommandOnlyArgs.Contains(argName))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public string Token
        {
            get
            {
                return GetArg("launcher_uuid");
            }
        }

        public IDictionary<string, string> ArgList
        {
            get
            {
                return m_args;
            }
        }

        /// <summary>
        /// These lookups scan the whole dictionary so that names match regardless of case, which
        /// the dictionary's exact-key lookup would not do.
        /// </summary>
        public bool HasArg(string argName)
        {
            if (!string.IsNullOrEmpty(argName))
            {
                foreach (KeyValuePair<string, string> pair in m_args)
                {
                    if (pair.Key.Equals(argName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public bool HasArg(string argName, string argValue)
        {
            if (!string.IsNullOrEmpty(argName))
            {
                foreach (KeyValuePair<string, string> pair in m_args)
                {
                    if (pair.Key.Equals(argName, StringComparison.CurrentCultureIgnoreCase) &&
                        pair.Value.Equals(argValue, StringComparison.CurrentCultureIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public string GetArg(string argName)
        {
            if (!string.IsNullOrEmpty(argName))
            {
                foreach (KeyValuePair<string, string> pair in m_args)
                {
                    if (pair.Key.Equals(argName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        return pair.Value;
                    }
                }
            }
            // A missing argument gives an empty string, never null.
            return string.Empty;
        }


        public string ConvertToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("Argument start.\r\n");

            if (m_args != null)
            {
                foreach (KeyValuePair<string, string> pair in m_args)
                {
                    string pairStr = pair.Key + "=" + pair.Value + " ";
                    builder.Append(pairStr);
                }
            }
            builder.Append("\r\n");
            builder.Append("Argument end. \r\n");

            return builder.ToString();
        }
    }
}
