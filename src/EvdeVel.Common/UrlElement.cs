/*
 * Holds one saved server entry: its URL, display name, client install path and last-visit text. It
 * also provides URL comparisons for matching entries. The client path is stored trimmed and
 * unexpanded, and environment variables are expanded only when ClientPath is read. Full-URL and
 * server-only comparisons both lowercase their inputs and parse them as Uri, returning false
 * whenever parsing fails.
 */
using System;

namespace EvdeVel.Common
{
    public class UrlElement
    {
        /// <summary>
        /// Shared backing field for RawClientPath and ClientPath. It holds the trimmed text with
        /// environment variables still unexpanded.
        /// </summary>
        private string m_clientPath;

        public UrlElement()
        {
            Url = string.Empty;
            Name = string.Empty;
            m_clientPath = string.Empty;
            LastVisit = string.Empty;
        }

        public string Url
        {
            get;
            set;
        }
        public string Name
        {
            get;
            set;
        }
        public bool IsDefault
        {
            get;
            set;
        }
        public string RawClientPath
        {
            get
            {
                return m_clientPath;
            }
            set
            {
                // Null or empty input is ignored, so assigning an empty stored value keeps the
                // current path. The ClientPath setter below has no such guard.
                if (!string.IsNullOrEmpty(value))
                    m_clientPath = Utility.TrimPathEnding(value);
            }
        }
        public string ClientPath
        {
            get
            {
                // Expanded on every read, e.g. "%TEMP%\client" becomes the current user's temp
                // folder plus "\client".
                return System.Environment.ExpandEnvironmentVariables(m_clientPath);
            }
            set
            {
                m_clientPath = Utility.TrimPathEnding(value);
            }
        }
        public string LastVisit
        {
            get;
            set;
        }

        // i.e., http://server:port/qcbin => http://server:port
        private string InvariantServerUrl
        {
            get
            {
                return Utility.GetInvariantServerUrl(Url);
            }
        }

        public bool EqualUrl(UrlElement element)
        {
            return EqualUrl(this.Url, element.Url);
        }

        public bool EqualUrl(string url)
        {
            return EqualUrl(this.Url, url);
        }

        public bool SameServerUrl(string url)
        {
            return SameServerUrl(this.Url, url);
        }

        public bool EqualUrl(string url1, string url2)
        {
            // Both sides are trimmed and lowercased before comparison, so the path part is also
            // compared case-insensitively.
            string lowerUrl1 = Utility.TrimUrlEnding(url1).ToLower();
            string lowerUrl2 = Utility.TrimUrlEnding(url2).ToLower();
            try
            {
                Uri uri1 = new Uri(lowerUrl1);
                Uri uri2 = new Uri(lowerUrl2);
                return uri1.Equals(uri2);
            }
            catch
            {
                // Any exception, including a relative or malformed URL that Uri rejects, counts as
                // "not equal".
                return false;
            }
        }

        public bool SameServerUrl(string url1, string url2)
        {
            // Only the server part of each URL is compared, so two different paths on the same
            // host and port match.
            string lowerUrl1 = Utility.GetInvariantServerUrl(url1).ToLower();
            string lowerUrl2 = Utility.GetInvariantServerUrl(url2).ToLower();
            try
            {
                Uri uri1 = new Uri(lowerUrl1);
                Uri uri2 = new Uri(lowerUrl2);
                return uri1.Equals(uri2);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// A relative URL is resolved against this entry's server root; an absolute one is returned
        /// unchanged.
        /// </summary>
        private string GetAbosolutUrl(string url)
        {
            if (Utility.IsRelativeUrl(url))
            {
                return Utility.CombineUrl(InvariantServerUrl, url);
            }

            return url;
        }
    } // class UrlElement
} // namespace EvdeVel.Common
