using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Collections.Specialized;

namespace EvdeVel.Common
{
    public class ArgumentParser
    {
        private const string TESTDIRECTOR_S_SUFFIX = @"[S]";

        private const string PASSWORD_RESET_HEADER = @"_ANY_._ANY_.";

        private const string BROWSER_LAUNCH_HEADER_1 = "_AnyProject_._AnyDomain_.";
        private const string BROWSER_LAUNCH_HEADER_2 = "[AnyProject].[AnyDomain].";

        // A colon separator
        private const Char COLON = ':';

        // A dot separator
        private const Char DOT = '.';

        /// <summary>
        /// Parse the arguments and return the parsed Argument.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public bool ParseArgument(string[] args, out Argument parsedArgument, bool checkLinkOnly = false)
        {
            // The out value is assigned before anything is inspected, so a failed parse still
            // hands back a non-null, empty Argument.
            parsedArgument = new Argument();
            bool result = false;   

            // Prefix tests ignore case and run in this order. Only args[0] is examined for links,
            // while the switch path parses every element.
            if (args[0].StartsWith("qc://", StringComparison.OrdinalIgnoreCase) || 
                args[0].StartsWith("qcs://", StringComparison.OrdinalIgnoreCase))
            {
                string launchLink = args[0];
                if (ParseArgumentForLaunchLink(launchLink, ref parsedArgument))
                {
                    result = true;
                }
            }
            else if (args[0].StartsWith("td://", StringComparison.OrdinalIgnoreCase) ||
                    args[0].StartsWith("tds://", StringComparison.OrdinalIgnoreCase))
            {
                string tdLink = args[0];
                if (ParseArgumentForTDLink(tdLink, ref parsedArgument))
                {
                    result = true;
                }
            }
            else if (args[0].StartsWith("testdirector", StringComparison.OrdinalIgnoreCase))
            {
                string testDirectorLink = args[0];
                if (ParseArgumentForTestDirectorLink(testDirectorLink, ref parsedArgument))
                {
                    result = true;
                }
            }
            else if (checkLinkOnly)
            {
                // With checkLinkOnly, input that is not a link fails without trying to read it as
                // switches.
                result = false;
            }
            else if (ParseArgumentCommand(args, ref parsedArgument))
            {
                result = true;
            }
            else
            {
                result = false;
            }

            if (result)
            {
                // IsCommandline is set only when parsing succeeds, and for links as well as for
                // switches.
                parsedArgument.IsCommandline = true;
            }

            return result;
        }

        private bool ParseArgumentForLaunchLink(string launchLink, ref Argument argument)
        {
            string url = string.Empty;

            string linkContent = string.Empty;
            string urlContent = string.Empty;

            string protocolHttp;
            // qcs selects https and qc selects http for the server url rebuilt below.
            if (launchLink.StartsWith("qcs://", StringComparison.OrdinalIgnoreCase))
            {
                linkContent = launchLink.Substring("qcs://".Length);
                protocolHttp = "https://";
            }
            else
            {
                linkContent = launchLink.Substring("qc://".Length);
                protocolHttp = "http://";
            }

            bool isSiteAdmin = false;
            // A "qcbin/siteadmin" match at any position after 0 marks the Argument as site admin.
            // This uses IsSiteAdmin's setter, which takes precedence over Argument's own url
            // check.
            if (linkContent.IndexOf("qcbin/siteadmin", StringComparison.InvariantCultureIgnoreCase) > 0)
            {
                argument.IsSiteAdmin = true;
            }

            // A query string takes precedence: its parameters become the arguments, and the link
            // path is not rebuilt into a url.
            if (ParseUrlArgument(linkContent, ref argument))
            {
                // Initialize(list, true) returns before setting IsInitialized when a url value
                // fails validation. Because the Argument is fresh, IsInitialized is still false in
                // that case, and the link is rejected.
                if (!argument.IsInitialized)
                {
                    return false;
                }

                argument.IsLaunchLink = true;

                return true;
            }

            // Without a query string, the link body is turned into a server path and prefixed with
            // the chosen protocol. The result must pass the same validation before
            // Initialize(string) stores it along with its own query parameters.
            urlContent = Utility.GetInvariantServerUrl(linkContent);
            url = protocolHttp + urlContent;

            bool checkResult = Utility.IsValidPELROBEXServerURLFormat(url);
            if (!checkResult)
            {
                return false;
            }

            argument.IsLaunchLink = true;
            if (isSiteAdmin)
            {
                url = Utility.GetSiteAdminUrl(url);
            }
            
            argument.Initialize(url);

            return true;
        }

        private bool ParseUrlArgument(string linkContent, ref Argument argument)
        {
            if (!string.IsNullOrEmpty(linkContent))
            {
                string queryStringContent = string.Empty;
                // A '?' at position 0 is not treated as a query start, so a body that is only a
                // query string is not parsed here.
                int queryStringStartIndex = linkContent.IndexOf("?");
                if (queryStringStartIndex > 0)
                {
                    queryStringContent = linkContent.Substring(queryStringStartIndex + 1);
                }

                if (!string.IsNullOrEmpty(queryStringContent))
                {
                    NameValueCollection queryStringCollection = HttpUtility.ParseQueryString(queryStringContent);

                    IList<Arg> argsFromQueryString = new List<Arg>();

                    foreach (string name in queryStringCollection.Keys)
                    {
                        // Every query value is Base64-decoded before use, and the SetupFile check
                        // tests the decoded text.
                        string decodeValue = Utility.Base64Decode(queryStringCollection[name]);
                        if (name.Equals("SetupFile", StringComparison.CurrentCultureIgnoreCase) && decodeValue.StartsWith("SiteAdmin"))
                        {
                            //For the siteadmin link, there is a QueryString param SetupFile=<something>SiteAdmin<something> to indicate it.
                            argument.IsSiteAdmin = true;
                        }
                        
                        // These link args bypass Arg's name lists; Initialize renames TDRootUrl to
                        // url and validates url values.
                        Arg arg = new Arg(name, decodeValue);

                        argsFromQueryString.Add(arg);
                    }

                    argument.Initialize(argsFromQueryString, true);

                    return true;
                }
            }

            // Returning false sends the caller on to the path-based parsing.
            return false;
        }

        private bool ParseArgumentForTDLink(string tdLink, ref Argument argument)
        {
            NativeMethods.OutputDebugStringA("Parse TD link");
            NativeMethods.OutputDebugStringA(tdLink);

            string url = string.Empty;
            string linkContent = string.Empty;
            string urlContent = string.Empty;
            string tdRealLinkContent = string.Empty; 
            bool isTdsLink = false;

            string protocolHttp;
            string tdLinkHeader = string.Empty;

            if (tdLink.StartsWith("tds://", StringComparison.OrdinalIgnoreCase))
            {
                isTdsLink = true;
                linkContent = tdLink.Substring("tds://".Length);

                protocolHttp = "https://";
                tdLinkHeader = "tds://";
            }
            else
            {
                isTdsLink = false;
                linkContent = tdLink.Substring("td://".Length);

                protocolHttp = "http://";
                tdLinkHeader = "td://";
            }

            string goToContent = string.Empty;
            // For a password-reset link the text after the reset header is the server part;
            // otherwise the content comes back unchanged.
            bool isPasswordResetLink = ParsePasswordResetLink(linkContent, isTdsLink, out tdRealLinkContent, out goToContent);

            if (isPasswordResetLink)
            {
                urlContent = tdRealLinkContent;
            }
            else
            {
                // A normal td body drops its first two dot-separated fields and rejoins the rest
                // with dots, so "a.b.host.example.com/qcbin" yields "host.example.com/qcbin". A
                // body with fewer than three fields yields an empty string.
                string[] words = tdRealLinkContent.Split(DOT);
                StringBuilder sb = new StringBuilder();
                for (int i = 2; i < words.Length; ++i)
                {
                    if (i > 2)
                    {
                        sb.Append(DOT);
                    }
                    sb.Append(words[i]);
                }

                urlContent = sb.ToString();
            }

            string serverPathContent = Utility.GetInvariantServerUrl(urlContent);
            url = protocolHttp + serverPathContent;

            bool checkResult = Utility.IsValidPELROBEXServerURLFormat(url);
            if (checkResult == false)
            {
                return false;
            }

            argument.IsTDLink = true;
            
            argument.TDLink = ComposeTDLink(tdLinkHeader, linkContent);
            
            argument.IsPasswordResetLink = isPasswordResetLink;
            argument.GoToUrl = goToContent;
            argument.Initialize(url);

            return true;
        }

        private bool ParseArgumentForTestDirectorLink(string testDirectorLink, ref Argument argument)
        {
            NativeMethods.OutputDebugStringA("Parse TestDirector link");
            NativeMethods.OutputDebugStringA(testDirectorLink);

            string tdRealLinkContent = string.Empty;
            string url = string.Empty;
            string testDirectorLinkHeaderNormal = "testdirector:";
            string testDirectorLinkHeaderS = "testdirector:[S]";

            bool isTestDirectorS = false;

            string protocolHttp = string.Empty;
            string linkContentHeader = string.Empty;

            if (testDirectorLink.StartsWith(testDirectorLinkHeaderS, StringComparison.OrdinalIgnoreCase))
            {
                isTestDirectorS = true;
                tdRealLinkContent = testDirectorLink.Substring(testDirectorLinkHeaderS.Length);

                protocolHttp = "https://";
                linkContentHeader = testDirectorLinkHeaderS;
            }
            else if (testDirectorLink.StartsWith(testDirectorLinkHeaderNormal, StringComparison.OrdinalIgnoreCase))            
            {
                tdRealLinkContent = testDirectorLink.Substring(testDirectorLinkHeaderNormal.Length);

                protocolHttp = "http://";
                linkContentHeader = testDirectorLinkHeaderNormal;
            }
            

            string testServerLink = string.Empty;
            string goToLink = string.Empty;
            // Unlike td links, no fields are dropped here; the body, or the remainder after the
            // reset header, is used directly as the server path.
            bool isPasswordResetLink = ParsePasswordResetLink(tdRealLinkContent, isTestDirectorS, out testServerLink, out goToLink);

            string serverPath = Utility.GetInvariantServerUrl(testServerLink);
            url = protocolHttp + serverPath;

            bool checkResult = Utility.IsValidPELROBEXServerURLFormat(url);
            if (checkResult == false)
            {
                return false;
            }

            argument.IsTestDirectorLink = true;

            argument.Initialize(url);

            argument.TDLink = ComposeTDLink(linkContentHeader, tdRealLinkContent);

            argument.IsPasswordResetLink = isPasswordResetLink;
            argument.GoToUrl = goToLink;
            return true;
        }



        private bool ParsePasswordResetLink(string linkContent, bool isTestDirectorS, out string urlContent, out string passwordResetLink)
        {
            NativeMethods.OutputDebugStringA("Parse passwordreset link");
            NativeMethods.OutputDebugStringA(linkContent);

            bool isPasswordResetLink = false;

            if (linkContent.StartsWith(PASSWORD_RESET_HEADER, StringComparison.OrdinalIgnoreCase))
            {
                isPasswordResetLink = true;

                if(isTestDirectorS == false)
                {
                    passwordResetLink = "td://" + linkContent;
                }
                else
                {
                    passwordResetLink = "tds://" + linkContent;
                }

                urlContent = linkContent.Substring(PASSWORD_RESET_HEADER.Length);
            }
            else
            {
                isPasswordResetLink = false;

                passwordResetLink = string.Empty;
                urlContent = linkContent;
            }

            return isPasswordResetLink;
        }

        #region Helper

        private string ComposeTDLink(string header, string linkContent)
        {
            string url = linkContent;
            // Decoding runs only when a '%' is present, so "a%20b" becomes "a b", while text with
            // no '%' is kept exactly as is, '+' included.
            if (linkContent.Contains('%'))
            {
                url = HttpUtility.UrlDecode(linkContent);
            }

            return header + url;
        }

        private bool ParseArgumentCommand(string[] args, ref Argument argument)
        {
            IList<Arg> validArgs = new List<Arg>();
            foreach (string arg in args)
            {
                Arg aArg = new Arg(arg);
                // Each token is parsed on its own; rejected tokens are logged as warnings and
                // dropped instead of failing the whole parse.
                if (!aArg.Valid)
                {
                    Logger.Log(string.Format("{0} is not a valid command line argument", arg), LogLevel.Warning);
                    continue;
                }
                validArgs.Add(aArg);
            }

            bool parseResult = false;
            // With no accepted token the parse fails. Otherwise Initialize decides the result, and
            // it returns false when a url switch has an invalid format.
            if (validArgs.Count > 0)
            {
                parseResult = argument.Initialize(validArgs, false);
            }
            return parseResult;
        }
        #endregion
    }
}
