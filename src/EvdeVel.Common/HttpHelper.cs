using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;

namespace EvdeVel.Common
{
	public class HttpHelper
	{
		/// <summary>
		/// Raised for every progress event of the shared client, so a subscriber sees progress from
		/// any download started through this class, not only its own.
		/// </summary>
		public static event EventHandler<DownloadProgressChangedEventArgs> DownloadProgress;
		public static event EventHandler<DownloadDataCompletedEventArgs> DownloadDataCompleted;

		/// <summary>
		/// Nothing in this class reads it; the request methods all take a full URL.
		/// </summary>
		public static string BaseUrl { get; set; }

		private const char BYPASS_STATUSCODE_SEPARATOR = ';';
		private const string PERIOD = ".";

		/// <summary>
		/// version string is in the format MAJOR.MINOR.BUILD.REVISION
		/// e.g. 12.40.2070.00
		/// </summary>
		private const string FULL = "full";
		private const string PATCHLEVEL = "patchlevel";
		private const string BUILDNUMBER = "buildnumber";
		private const string VOID = "void";
		private const string PROPERTY = "property";
		private const string INT_NAME = "int";
		private const string RELEASEVERSION = "releaseVersion";
		private const string MINORVERSION = "minorVersion";
		private const string MINORMINORVERSION = "minorMinorVersion";
		private const string LEGACY_BUILDNUMBER = "buildNumber";
		private const string LEGACY_PATCHLEVEL = "patchLevel";

		/// <summary>
		/// One WebClient shared by the download methods. WebClient allows only one operation at a
		/// time, so overlapping downloads through these methods fail with a NotSupportedException;
		/// DownloadString uses a client of its own.
		/// </summary>
		private static ApiWebClient m_wc;

		private const string SERVER_SETTINGS_REQUEST = "rest/serversettings";
		private const string SERVER_VERSION_METHOD = "/qcservlet?method=ServerVersion";
		private const string SERVER_VERSION = "/versions2.xml";
		private const string LEGACY_SERVER_VERSION = "/versions.xml";
		public const string SERVER_VERSION_NOT_SUPPORTED = "FORCE_SEPARATE_CLIENT_DEPLOYMENT";

		private const char CUSTOM_TEST_TYPE_VERSION_SEPARATOR = '_';
		protected const string XML_CONTENT_TYPE = "application/xml";
		protected const string URL_ENCODED_CONTENT = "application/x-www-form-urlencoded";

		// custom attribute for opting out the mandatory validation for customizable field
		protected internal const string IGNORE_CUSTOMIZABLE_REQUIRED_FIELDS_HEADER = "X-QC-Ignore-Customizable-Required-Fields-Validation";

		private const string REGISTER_LAUNCHER_TOKEN = "rest/launcher/install-tokens";

		//// HTTP methods
		private const string HTTP_GET = "GET";
		private const string HTTP_PUT = "PUT";
		private const string HTTP_POST = "POST";
		private const string HTTP_HEAD = "HEAD";

		/// <summary>
		/// Stored in the auth-type cache like any other value; IsSSO maps it to true because only 0
		/// counts as non-SSO.
		/// </summary>
		private const int INVALID_AUTH_TYPE = -1;
		/// <summary>
		/// Both caches are keyed by the invariant server URL, never cleared, and not synchronized,
		/// so concurrent callers can race on Add.
		/// </summary>
		private static IDictionary<string, int> m_serverAuthType = new Dictionary<string, int>();
		private static IDictionary<string, string> m_serverVersion = new Dictionary<string, string>();

		/// <summary>
		/// Hooks the shared client once so the static events relay progress and completion for
		/// every download. Web gate settings are loaded here, before any request can run.
		/// </summary>
		static HttpHelper()
		{
			m_wc = new ApiWebClient();

			m_wc.DownloadProgressChanged += OnDownloadProgressChanged;
			m_wc.DownloadDataCompleted += OnDownloadDataCompleted;

			WebGateHelper.LoadWebGateSettings();
		}

		/// <summary>
		/// Write-only; the value is passed to the shared client and so applies to every later
		/// request made through it.
		/// </summary>
		public static string Cookies
		{
			set 
			{
				m_wc.Cookies = value;
			}
		}

		private static void OnDownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
		{
			if(DownloadDataCompleted!=null)
			{
				DownloadDataCompleted(sender, e);
			}
		}

		/// <summary>
		/// Download a file as Task, and save it to local path
		/// </summary>
		/// <param name="url">File URL to download</param>
		/// <param name="localPath">File path to save locally</param>
		/// <returns>An awaitable thread</returns>
		public static async Task DownloadFileTaskAsync(string url, string localPath)
		{
			await m_wc.DownloadFileTaskAsync(url, localPath);
		}

		public static void DownloadFileAsync(string url, string localPath)
		{
			m_wc.DownloadFileAsync(new Uri(url), localPath);
		}

		public static void DownloadFile(string url, string localPath)
		{
			m_wc.DownloadFile(new Uri(url), localPath);
		}

		public static Task<byte[]> DownloadDataTaskAsync(string url)
		{
			return m_wc.DownloadDataTaskAsync(url);
		}

		public static void DownloadDataAsync(string url)
		{
			m_wc.DownloadDataAsync(new Uri(url));
		}

		/// <summary>
		/// The handler is detached when this download completes, so it does not fire for later
		/// string downloads.
		/// </summary>
		public static void DownloadStringAsync(string url, DownloadStringCompletedEventHandler handler, object userToken)
		{
			DownloadStringCompletedEventHandler once = null;
			once = (sender, e) =>
			{
				m_wc.DownloadStringCompleted -= once;
				handler(sender, e);
			};
			m_wc.DownloadStringCompleted += once;
			m_wc.DownloadStringAsync(new Uri(url), userToken);
		}

		public static string DownloadString(string url)
		{
			using (ApiWebClient client = new ApiWebClient { Cookies = m_wc.Cookies })
			{
				return client.DownloadString(new Uri(url));
			}
		}

		private static void OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
		{
			if(DownloadProgress != null)
			{
				DownloadProgress(sender, e);
			}
		}

		/// <summary>
		/// Create a REST API for register launcher token on server
		/// </summary>
		/// <param name="url">Server's URL</param>
		/// <param name="token">The token</param>
		public static void RegisterLauncherTokenToServer(string url, string token)
		{
			// The body is the token encoded as ASCII and sent form-encoded. Characters outside
			// ASCII become '?'.
			HttpWebRequest request = WebRequest.Create(Utility.CombineUrl(Utility.GetInvariantServerUrl(url), REGISTER_LAUNCHER_TOKEN)) as HttpWebRequest;
			request.Method = HTTP_POST;
			request.Headers.Add("PtAL", "a");
			request.ContentType = URL_ENCODED_CONTENT;

			byte[] bodyData = Encoding.ASCII.GetBytes(token);

			request.ContentLength = bodyData.Length;

			// Applied after headers and content length are set and before the request stream is
			// opened, which is when the request starts going out.
			WebGateHelper.SetWebGateSettings(request);

			// Send data   
			try
			{
				using (Stream postStream = request.GetRequestStream())
				{
					postStream.Write(bodyData, 0, bodyData.Length);
					Logger.LogFormat("Sending token: {0} bytes", bodyData.Length);
				}
				// The response completes the request; an error status throws and is logged below.
				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
				{
					Logger.LogFormat("Token sent: {0}", response.StatusCode);
				}
			}
			catch (Exception e)
			{
				// Failures are only logged; the caller gets no signal.
				Logger.LogFormat("Sending token failed: {0}", e.Message);
			}
		}

		/// <summary>
		/// Returns 0 when the HEAD request fails or the header is missing (Convert.ToInt64 of null
		/// is 0), so 0 cannot be told apart from an empty file.
		/// </summary>
		public static long GetContentLength(string url)
		{
			long length = 0;
			try
			{
				WebRequest request = WebRequest.Create(url);
				request.Method = HTTP_HEAD;
				using (WebResponse webresponse = request.GetResponse())
				{
					if (webresponse != null)
					{
						length = Convert.ToInt64(webresponse.Headers["Content-Length"]);
					}
				}
			}
			catch
			{
				length = 0;
			}

			return length;
		}

		/// <summary>
		/// Check if the server is SAAS
		/// </summary>
		/// <param name="url">The url of server</param>
		/// <returns></returns>
		private static bool IsSaasServer(string url)
		{
			Uri uri = new Uri(url);
			if (uri.Host.ToLower().Contains("saas.quabevex.com"))
			{
				Logger.Log(string.Format("SAAS server detected, {0}", url));
				return true;
			}

			return false;
		}

		/// <summary>
		/// Check whether the resource on the specified URL answers a HEAD request
		/// Used for SSO login
		/// </summary>
		/// <param name="url"></param>
		/// <returns></returns>
		public static bool IsResourceExistOnServer(string url)
		{
			// Any HTTP reply, including 404 or 500, counts as existing, because a ProtocolError
			// means the server answered. Only transport failures such as DNS, timeout or refused
			// connection give false.
			bool status = false;
			HttpWebResponse response = null;

			HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
			WebGateHelper.SetWebGateSettings(request);
			request.Method = HTTP_HEAD;

			try
			{
				using (response = (HttpWebResponse)request.GetResponse())
				{
					//ignore response.StatusCode
					status = true;
				}
			}
			catch (WebException ex)
			{
				if (ex.Response != null)
				{
					ex.Response.Close();
				}
				if (ex.Status == WebExceptionStatus.ProtocolError)
				{
					status = true;
				}
				else
				{
					status = false;
				}
			}
			finally
			{
				if (response != null)
				{
					response.Close();
				}
			}
			return status;
		}

		/// <summary>
		/// parse the Auth Type from server settings xml data
		/// </summary>
		/// <param name="settingsXml"></param>
		/// <param name="serverVersion"></param>
		/// <returns></returns>
		internal static int ParseAuthType(string settingsXml, out string serverVersion)
		{
			//http://www.codeproject.com/Articles/170443/XML-manipulation-with-a-secure-XmlDocument
			var settings = new XmlReaderSettings();
			// A null resolver keeps the parser from fetching external entities or DTDs named in
			// server-supplied XML.
			settings.XmlResolver = null;

			XmlReader xmlReader
					= XmlReader.Create(new StringReader(settingsXml), settings);

			IEnumerable<XElement> parameters
			= XDocument.Load(xmlReader)
			.Descendants("parameter");

			var authValue = parameters.FirstOrDefault(n => n.Attribute("name").Value == "authType").Attribute("value").Value;
			serverVersion = string.Empty;

			int value;

			// A non-numeric value becomes -1 instead of throwing, so callers can treat it like an
			// unreachable server.
			if (!int.TryParse(authValue, out value))
			{
				value = INVALID_AUTH_TYPE;
			}
			return value;
		}

		/// <summary>
		/// Given an auth type, determine whether it's SSO or PELROBEX authenticate /LDAP
		/// </summary>
		/// <param name="authType"></param>
		/// <returns></returns>
		private static bool IsSSO(int authType)
		{
			// Only 0 means non-SSO. Every other value is treated as SSO, including -1 for unknown.
			switch (authType)
			{
				case 0:
					return false;
				default:
					return true;
			}
		}

		/// <summary>
		/// Determine whether the server on the specified URL is SSO
		/// </summary>
		/// <param name="url"></param>
		/// <returns></returns>
		public static bool IsSSO(string url)
		{
			int authType = INVALID_AUTH_TYPE;

			string serverUrl = Utility.GetInvariantServerUrl(url);
			if (m_serverAuthType.ContainsKey(serverUrl))
			{
				authType = m_serverAuthType[serverUrl];
				return IsSSO(authType);
			}

			string serverVersion = string.Empty;

			authType = GetAuthType(url, out serverVersion);
			// Add is safe only because the ContainsKey check above came first on the same key. A
			// concurrent caller, or GetServerVersion caching this URL between the check and the
			// Add, makes it throw. A failure (-1) is not cached, so a later call asks the server
			// again.
			if (authType != INVALID_AUTH_TYPE)
			{
				m_serverAuthType.Add(serverUrl, authType);
			}
			if (!string.IsNullOrEmpty(serverVersion))
			{
				if (!m_serverVersion.ContainsKey(serverUrl))
				{
					m_serverVersion.Add(serverUrl, serverVersion);
				}
				else
				{
					m_serverVersion[serverUrl] = serverVersion;
				}
			}
			return IsSSO(authType);
		}

		/// <summary>
		/// Reads the auth-type returned from server
		/// </summary>
		/// <param name="url">The server url</param>
		/// <returns>A Int32 number equaling Auth-Type</returns>
		private static int GetAuthType(string url, out string serverVersion)
		{
			string serverUrl = Utility.GetInvariantServerUrl(url);
			string settingsRequest = Utility.CombineUrl(serverUrl, SERVER_SETTINGS_REQUEST);

			try
			{
				Logger.Log(string.Format("Get server settings from {0}", settingsRequest));

				// This configured request is never sent; the call below goes through the shared
				// WebClient, so the PtAL header, content type and web gate settings here do not
				// reach the server.
				HttpWebRequest request = WebRequest.Create(settingsRequest) as HttpWebRequest;

				request.Headers.Add("PtAL", "a");
				request.ContentType = XML_CONTENT_TYPE;

				WebGateHelper.SetWebGateSettings(request);

				return ParseAuthType(DownloadString(settingsRequest), out serverVersion);
			}
			catch (Exception)
			{
				serverVersion = string.Empty;
				return INVALID_AUTH_TYPE;
			}
		}

		/// <summary>
		/// Get server version by server url
		/// </summary>
		/// <param name="url">Server url</param>
		/// <returns>Server version</returns>
		public static string GetServerVersion(string url)
		{
			string serverUrl = Utility.GetInvariantServerUrl(url);
			if (m_serverVersion.ContainsKey(serverUrl))
			{
				return m_serverVersion[serverUrl];
			}

			Logger.Log(string.Format("Get server version for: {0}", url));
			string serverVersion = string.Empty;
			string fullVersion = string.Empty;
			string patchLevel = string.Empty;
			string buildNumber = string.Empty;
			HttpWebRequest request;

			int authType = GetAuthType(serverUrl, out serverVersion);
			// Unlike IsSSO, the invalid type is not cached here, so a later IsSSO call can still
			// retry the server.
			if (authType != INVALID_AUTH_TYPE && !m_serverAuthType.ContainsKey(serverUrl))
			{
				m_serverAuthType.Add(serverUrl, authType);
			}
			if (!string.IsNullOrEmpty(serverVersion))
			{
				Logger.Log(string.Format("get server version {0}", serverVersion));
				return serverVersion;
			}

			string serverVersionRequest = Utility.CombineUrl(serverUrl, SERVER_VERSION_METHOD);
			try
			{
				Logger.Log(string.Format("Get server version from: {0}", serverVersionRequest));
				request = WebRequest.Create(serverVersionRequest) as HttpWebRequest;
				request.ContentType = XML_CONTENT_TYPE;
				WebGateHelper.SetWebGateSettings(request);
				// Trailing line breaks are trimmed so the version check sees only the version
				// text.
				serverVersion = DownloadString(serverVersionRequest).TrimEnd('\r', '\n');
				if (Utility.VerifyVersionString(serverVersion))
				{
					Logger.Log(string.Format("Server version is: {0}", serverVersion));
					return serverVersion;
				}
			}
			catch (Exception ex)
			{
				Logger.Log(string.Format("cannot get version: {0}", ex.Message));
			}

			serverVersionRequest = Utility.CombineUrl(serverUrl, SERVER_VERSION);
			request = WebRequest.Create(serverVersionRequest) as HttpWebRequest;
			request.ContentType = XML_CONTENT_TYPE;
			WebGateHelper.SetWebGateSettings(request);

			Logger.Log(string.Format("Get server version from: {0}", serverVersionRequest));

			try
			{
				using (Stream resultStream = ExecuteStreamRequest(HTTP_GET, string.Empty, request))
				{
					using (StreamReader sr = new StreamReader(resultStream, Encoding.UTF8))
					{
						string streamResult = sr.ReadToEnd();
						if (!CheckResponseResult(streamResult))
						{
							return string.Empty;
						}

						XmlDocument doc = new XmlDocument();
						doc.LoadXml(streamResult);

						XmlNodeList nodes = doc.GetElementsByTagName(FULL);
						if (nodes.Count == 1)
						{
							fullVersion = nodes[0].InnerText;
						}
						nodes = doc.GetElementsByTagName(PATCHLEVEL);
						if (nodes.Count == 1)
						{
							patchLevel = nodes[0].InnerText;
						}
						nodes = doc.GetElementsByTagName(BUILDNUMBER);
						if (nodes.Count == 1)
						{
							buildNumber = nodes[0].InnerText;
						}

						// Parts are joined only while each earlier part exists, e.g. full 12.40
						// with build 2070 and patch 00 gives 12.40.2070.00. A build without a full
						// version adds nothing, and a patch level without a build is dropped.
						StringBuilder sb = new StringBuilder();

						if (!string.IsNullOrEmpty(fullVersion))
						{
							sb.Append(fullVersion);
							if (!string.IsNullOrEmpty(buildNumber))
							{
								sb.Append(PERIOD);
								sb.Append(buildNumber);
								if (!string.IsNullOrEmpty(patchLevel))
								{
									sb.Append(PERIOD);
									sb.Append(patchLevel);
								}
							}
						}

						serverVersion = sb.ToString();

						if (!string.IsNullOrEmpty(serverVersion))
						{
							Logger.Log(string.Format("Server version is: {0}", serverVersion));
							return serverVersion;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Log(string.Format("cannot get version: {0}", ex.Message));
			}

			// Passes the original URL; GetLegacyServerVersion normalizes it itself.
			serverVersion = GetLegacyServerVersion(url);
			return serverVersion;
		}

		/// <summary>
		/// Gets the legacy server version.
		/// </summary>
		/// <param name="url">The URL.</param>
		/// <returns>A string that contains server version</returns>
		public static string GetLegacyServerVersion(string url)
		{
			string serverVersion = string.Empty;
			string releaseVersion = string.Empty;
			string minorVersion = string.Empty;
			string minorMinorVersion = string.Empty;
			string patchLevel = string.Empty;
			string buildNumber = string.Empty;
			Uri uri = new Uri(Utility.GetInvariantServerUrl(url) + LEGACY_SERVER_VERSION);

			HttpWebRequest request = WebRequest.Create(uri) as HttpWebRequest;

			request.ContentType = XML_CONTENT_TYPE;

			WebGateHelper.SetWebGateSettings(request);


			Logger.Log(string.Format("Get legacy server version from: {0}", uri.AbsoluteUri));

			try
			{
				using (Stream resultStream = ExecuteStreamRequest(HTTP_GET, string.Empty, request))
				{
					using (StreamReader sr = new StreamReader(resultStream, Encoding.UTF8))
					{
						string streamResult = sr.ReadToEnd();
						if (!CheckResponseResult(streamResult))
						{
							return string.Empty;
						}

						XmlDocument doc = new XmlDocument();
						doc.LoadXml(streamResult);

						// Throws NullReferenceException on a void node without a property
						// attribute. The catch below then turns it into an empty result.
						foreach (XmlNode node in doc.GetElementsByTagName(VOID))
						{
							string property = node.Attributes[PROPERTY].Value;
							string value = GetLegacyVersionNodeValue(node);
							switch (property)
							{
								case RELEASEVERSION:
									releaseVersion = value;
									break;
								case MINORVERSION:
									minorVersion = value;
									break;
								case MINORMINORVERSION:
									minorMinorVersion = value;
									break;
								case LEGACY_BUILDNUMBER:
									buildNumber = value;
									break;
								case LEGACY_PATCHLEVEL:
									patchLevel = value;
									break;
							}
						}
					}
				}

				StringBuilder sb = new StringBuilder();

				// Minor and minor-minor are joined with no separator, e.g. release 11, minor 5 and
				// minor-minor 2 give "11.52". A release without a minor leaves a trailing period.
				if (!string.IsNullOrEmpty(releaseVersion))
				{
					sb.Append(releaseVersion);
					sb.Append(PERIOD);
				}
				if (!string.IsNullOrEmpty(minorVersion))
				{
					sb.Append(minorVersion);
				}
				if (!string.IsNullOrEmpty(minorMinorVersion))
				{
					sb.Append(minorMinorVersion);
				}
				if (!string.IsNullOrEmpty(buildNumber))
				{
					sb.Append(PERIOD);
					sb.Append(buildNumber);
				}
				if (!string.IsNullOrEmpty(patchLevel))
				{
					sb.Append(PERIOD);
					sb.Append(patchLevel);
				}

				serverVersion = sb.ToString();

				if (!string.IsNullOrEmpty(serverVersion))
				{
					Logger.Log(string.Format("server version is {0}", serverVersion));
					return serverVersion;
				}
			}
			catch (Exception ex)
			{
				Logger.Log(string.Format("cannot get version: {0}", ex.Message));
			}

			return string.Empty;
		}

		/// <summary>
		/// Gets the int value held by a legacy version node.
		/// </summary>
		/// <param name="node">The version node.</param>
		/// <returns>The value, or an empty string</returns>
		private static string GetLegacyVersionNodeValue(XmlNode node)
		{
			// Throws on a node with no children; FirstChild is null then.
			XmlNode child = node.FirstChild;
			if (child.LocalName == INT_NAME)
			{
				return child.InnerText;
			}

			return string.Empty;
		}

		/// <summary>
		/// Gets the client package configuration.
		/// </summary>
		/// <param name="url">The URL.</param>
		/// <returns>A string that contains client package configuration</returns>
		public static XmlDocument GetClientPackageConfig(String url)
		{
			try
			{
				Uri uri = new Uri(url);

				HttpWebRequest request = WebRequest.Create(uri) as HttpWebRequest;

				request.ContentType = XML_CONTENT_TYPE;

				WebGateHelper.SetWebGateSettings(request);

				Logger.Log(string.Format("Get client package configuration from: {0}", uri.AbsoluteUri));

				using (Stream resultStream = ExecuteStreamRequest(HTTP_GET, string.Empty, request))
				{
					using (StreamReader sr = new StreamReader(resultStream, Encoding.UTF8))
					{
						string streamResult = sr.ReadToEnd();

						if (CheckResponseResult(streamResult))
						{
							XmlDocument doc = new XmlDocument();
							doc.LoadXml(streamResult);
							return doc;
						}
					}
				}
			}
			catch (Exception ex)
			{
				// A 404 means the server has no configuration file. It is logged without the
				// exception and still returns null, the same as any other failure.
				if (ex is WebException)
				{
					HttpWebResponse resp = ((WebException)ex).Response as HttpWebResponse;
					if (resp != null)
					{
						if (resp.StatusCode == HttpStatusCode.NotFound)
						{
							Logger.Log(String.Format("Client package configuration file does not exist"));
							return null;
						}
					}
				}
				Logger.Log(String.Format("Failed to get client package configuration file"));
				Logger.LogException(ex);
			}
			return null;
		}


		/// <summary>
		/// Checks the response of stream result.
		/// </summary>
		/// <param name="streamResult">The stream result.</param>
		private static bool CheckResponseResult(string streamResult)
		{
			if (!string.IsNullOrEmpty(streamResult))
			{
				Logger.Log(string.Format("response length={0}", streamResult.Length));
				return true;
			}

			Logger.Log("empty response");
			return false;
		}

		/// <summary>
		/// Executes the stream request.
		/// </summary>
		/// <param name="httpMethod">The HTTP method.</param>
		/// <param name="body">The body.</param>
		/// <param name="request">The HttpWebRequst object.</param>
		protected static Stream ExecuteStreamRequest(string httpMethod, string body, HttpWebRequest request)
		{
			var bodyData = Encoding.UTF8.GetBytes(body);
			return ExecuteStreamRequest(httpMethod, bodyData, request);
		}

		protected static Stream ExecuteStreamRequest(string httpMethod, byte[] bodyData, HttpWebRequest request)
		{
			return ExecuteStreamRequest(httpMethod, bodyData, request, out HttpStatusCode ignored);
		}

		/// <summary>
		/// The response is copied into memory so the caller's stream outlives the HTTP response,
		/// which is disposed here. The whole body is buffered. The request method is set here, so
		/// callers must not send a body; bodyData is never written.
		/// </summary>
		protected static Stream ExecuteStreamRequest(string httpMethod, byte[] bodyData, HttpWebRequest request, out HttpStatusCode responseCode)
		{
			try
			{
				// The format string has no placeholder, so the URI is never logged.
				Logger.LogFormat("ExecuteStreamRequest start.", request.RequestUri);

				// Set before sending so the out parameter is assigned on every path. If
				// GetResponse throws, the exception propagates and the value is never seen.
				responseCode = HttpStatusCode.NotImplemented;
				request.Method = httpMethod;

				using (var response = request.GetResponse() as HttpWebResponse)
				{
					responseCode = response.StatusCode;

					Logger.Log("ExecuteStreamRequest completed.");

					using (Stream stream = response.GetResponseStream())
					{
						return CopyStream(stream);
					}
				}
			}
			catch (WebException)
			{
				throw;
			}
		}

		private static MemoryStream CopyStream(Stream sourceStream)
		{
			MemoryStream memStream = new MemoryStream();
			sourceStream.CopyTo(memStream);
			// Make sure the pos is start from 0
			memStream.Position = 0;
			return memStream;
		}

		/// <summary>
		/// Handles the exception.
		/// </summary>
		/// <param name="exception">The exception.</param>
		/// <param name="statusDescription">The status description.</param>
		/// <param name="bypassStatusCode">The bypass status code.</param>
		/// <returns>true - exception was handled; otherwise, false</returns>
		private static bool HandleException(Exception exception, out string statusDescription, string bypassStatusCode)
		{
			NativeMethods.OutputDebugStringA(exception.Message);
			statusDescription = string.Empty;

			WebException webException = null;
			if (exception is WebException)
			{
				webException = exception as WebException;
			}
			else if (exception is System.AggregateException)
			{
				((AggregateException)exception).Flatten();
				// Flatten returns a new exception that is discarded, so only the first level of
				// inner exceptions is inspected. An HttpRequestException is unwrapped one more
				// level to reach its WebException.
				if (exception.InnerException is System.Net.Http.HttpRequestException)
				{
					if (exception.InnerException.InnerException != null)
					{
						webException = exception.InnerException.InnerException as WebException;
					}
				}
				else if (exception.InnerException is WebException)
				{
					webException = exception.InnerException as WebException;
				}
			}

			if (webException != null)
			{
				if (webException.Status == WebExceptionStatus.ProtocolError)
				{
					// Disposing the response here closes the WebException's response, so later
					// code cannot read it again from the exception.
					using (var response = webException.Response as HttpWebResponse)
					{
						if (response != null)
						{
							HttpStatusCode statusCode = response.StatusCode;
							statusDescription = statusCode.ToString(); // statusCode is not null

							// Only protocol errors with a response can return true; transport
							// failures just fill in the description and return false.
							return CheckStatusCode(statusCode, bypassStatusCode);
						}
					}
				}
				else
				{
					WebExceptionStatus status = webException.Status;
					statusDescription = status.ToString(); // status is not null
				}
			}

			return false;
		}

		/// <summary>
		/// Check whether the status code is in the passed bypass list.
		/// </summary>
		/// <param name="statusCode">The HTTP status code.</param>
		/// <param name="bypassStatusCode">The list of bypass status codes.</param>
		private static bool CheckStatusCode(HttpStatusCode statusCode, string bypassStatusCode)
		{
			Logger.Log(string.Format("CheckStatusCode: {0}", statusCode.ToString()));

			// 302 (Found) is typically returned in the LWSSO login page response while 401/403 is returned by the web servers
			if (statusCode == HttpStatusCode.Found ||
				statusCode == HttpStatusCode.Unauthorized ||
				statusCode == HttpStatusCode.Forbidden)
			{
				Logger.Log("status code check passed");
				return true;
			}

			// The list is separated by ';', e.g. "404;500". Entries that are not numbers are
			// skipped.
			if (!string.IsNullOrEmpty(bypassStatusCode))
			{
				foreach (string code in bypassStatusCode.Split(BYPASS_STATUSCODE_SEPARATOR))
				{
					int value;

					if (int.TryParse(code, out value) && value == (int)statusCode)
					{
						Logger.Log(string.Format("status code {0} check bypassed", value));
						return true;
					}
				}
			}

			Logger.Log("status code check failed");
			return false;
		}
	}
}
