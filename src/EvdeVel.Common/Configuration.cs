/*
 * Holds one shared set of launcher settings and a list of server URL entries, each with a name,
 * client path, default flag and last-visit stamp. LoadConfig reads them from an XML file with an
 * Options section and a Urls section. If that file is missing it imports an older
 * appSettings-style file instead; otherwise registry values for logging and display are applied on
 * top. SaveOptionsToConfig writes the state back as XML, and a file watcher reloads the file
 * whenever it changes outside a save. Client-path lookups prefer an exact URL match, then a
 * same-server match, then the default client path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace EvdeVel.Common
{
	public class Configuration
	{
		/// <summary>
		/// Replaced by a new list at the start of every LoadConfig(string) call and null before the
		/// first one, so any member that walks the list needs a load to have run first.
		/// </summary>
		private IList<UrlElement> m_serverUrls;
		/// <summary>
		/// These names do double duty: LOG_FILE, LOG_LEVEL and ENABLE_LARGE_UI are both XML element
		/// names and registry value names, while ENABLE_LOGGING and ENABLE_ALMCLIENT_GDISCALING are
		/// only used as registry value names.
		/// </summary>
		public const string ENABLE_LOGGING = "EnableLogging";
		public const string LOG_FILE = "LogFile";
		public const string LOG_LEVEL = "LogLevel";
		public const string ENABLE_ALMCLIENT_GDISCALING = "EnableGdiScaling";
		public const string ENABLE_LARGE_UI = "EnableLargeUI";

		private string m_defaultClientPath;
		public string DefaultClientPath
		{
			get
			{
				// An unset or empty value falls back to the current directory; saving writes the
				// backing field, so that fallback is never persisted.
				if (!string.IsNullOrEmpty(m_defaultClientPath))
				{
					return m_defaultClientPath;
				}

				return Utility.GetCurrentDirectory();
			}
			set
			{
				m_defaultClientPath = value;
			}
		}

		public IList<UrlElement> ServerUrls
		{
			get
			{
				return m_serverUrls;
			}
		}

		public bool EnableLargeUI { get; set; }

		public bool UseLegacySpider { get; set; }

		public bool UseLauncherDownload { get; set; }

		public bool TurnOnTDLink { get; set; }

		public bool EnablePELROBEXClientGdiScaling { get; set; }

		public bool DisableAutoUpdate { get; set; }

		/// <summary>
		/// Null means the option was never set; only a set value is written back to the XML file.
		/// </summary>
		public bool? UnattendedMode { get; set; }

		public string LastVisitUrl { get; set; }

		public string ClientId { get; set; }

		/// <summary>
		/// Kept as text; it is left out of the saved file when null or empty.
		/// </summary>
		public string RequestTimeout { get; set; }

		public bool IsDebug { get; set; }

		#region Log settings
		public bool EnableLogging { get; set; }

		public string LogFile { get; set; }

		public string LogLevelString { get; set; }

		public int LogInterval { get; set; }

		public int LogMaxLength { get; set; }

		public string LocalLogFile { get; set; }
		#endregion Log settings

		/// <summary>
		/// Private so that Instance() is the only way to obtain the object.
		/// </summary>
		private Configuration()
		{
		}

		public bool IsLoaded { get; set; }

		private static Configuration m_instance;
		/// <summary>
		/// Singleton of Configuration
		/// </summary>
		/// <returns></returns>
		public static Configuration Instance()
		{
			// Created on first call; later calls return the same object, so state carries over
			// between loads.
			if (m_instance == null)
			{
				m_instance = new Configuration();
			}

			return m_instance;
		}


		public void LoadConfig()
		{
			// IsLoaded is set once the overload returns, even if the file was missing or failed to
			// parse.
			LoadConfig(LauncherOption.Instance().ConfigFile);
			this.IsLoaded = true;
		}

		public void LoadConfig(string configFile)
		{
			Logger.LogFormat("try read {0}", configFile);
			// A fresh list means a reload, including one started by the file watcher, rebuilds the
			// URL entries instead of appending duplicates.
			m_serverUrls = new List<UrlElement>();

			// When the file is missing, the legacy import runs and the method returns early, so no
			// watcher is set up and no registry values are applied.
			if (!File.Exists(configFile))
			{
				Logger.LogFormat("{0} does not exist", configFile);
				ProcessLegacyConfigFile();
				return;
			}

			// The watcher is set up before parsing, so a later edit that corrects a broken file
			// still triggers a reload.
			WatchFile(configFile);
			try
			{
				XDocument xDoc = XDocument.Load(configFile);
				Logger.LogFormat("{0} loading", configFile);
				// Option properties are only assigned when their element is present; absent
				// elements leave whatever value an earlier load or caller set.
				if (xDoc.Descendants("Options").Any())
				{
					XElement optionElement = xDoc.Descendants("Options").First();
					if (optionElement.Elements().Any())
					{
						bool exist = false;

						// exist separates a missing element from an empty one, e.g. <ClientId/>
						// yields "" with exist true and overwrites the old value.
						string value = GetElementValue(optionElement.Element("DefaultServerUrl"), out exist);
						if (exist)
						{
							this.DefaultServerUrl = value;
						}

						value = GetElementValue(optionElement.Element("DefaultClientPath"), out exist);
						if (exist)
						{
							this.DefaultClientPath = value;
						}

						// old tdLink configuration
						bool registerTDLink = false;
						bool updateTDlinkOnStart = false;
						bool turnOnTDLink = false;

						var boolValue = GetBooleanElementValue(optionElement.Element("RegisterTDLink"), out exist);
						if (exist)
						{
							registerTDLink = boolValue;
						}

						boolValue = GetBooleanElementValue(optionElement.Element("UpdateTDLinkOnStart"), out exist);
						if (exist)
						{
							updateTDlinkOnStart = boolValue;
						}

						// end of old tdlink

						boolValue = GetBooleanElementValue(optionElement.Element("TurnOnTDLink"), out exist);
						if (exist)
						{
							turnOnTDLink = boolValue;
						}

						// combine old one
						this.TurnOnTDLink = registerTDLink || updateTDlinkOnStart || turnOnTDLink;


						boolValue = GetBooleanElementValue(optionElement.Element("EnableGdiScalingForPELROBEXClient"), out exist);
						if (exist)
						{
							this.EnablePELROBEXClientGdiScaling = boolValue;
						}

						boolValue = GetBooleanElementValue(optionElement.Element("DisableAutoUpdate"), out exist);
						if (exist)
						{
							this.DisableAutoUpdate = boolValue;
						}

						boolValue = GetBooleanElementValue(optionElement.Element("UnattendedMode"), out exist);
						if (exist)
						{
							this.UnattendedMode = boolValue;
						}


						value = GetElementValue(optionElement.Element("ClientId"), out exist);
						if (exist)
						{
							this.ClientId = value;
						}

						value = GetElementValue(optionElement.Element("RequestTimeout"), out exist);
						if (exist)
						{
							this.RequestTimeout = value;
						}

						value = GetElementValue(optionElement.Element("LastVisitUrl"), out exist);
						if (exist)
						{
							this.LastVisitUrl = value;
						}

						boolValue = GetBooleanElementValue(optionElement.Element("UseLegacySpider"), out exist);
						if (exist)
						{
							this.UseLegacySpider = boolValue;
						}

						boolValue = GetBooleanElementValue(optionElement.Element(ENABLE_LARGE_UI), out exist);
						if (exist)
						{
							this.EnableLargeUI = boolValue;
						}

						boolValue = GetBooleanElementValue(optionElement.Element("Debug"), out exist);
						if (exist)
						{
							this.IsDebug = boolValue;
						}

						boolValue = GetBooleanElementValue(optionElement.Element("UseLauncherDownload"), out exist);
						if (exist)
						{
							this.UseLauncherDownload = boolValue;
						}

						// Whenever Options has child elements, a Log element is required: First()
						// throws without one, control jumps to the catch, and the Urls section is
						// never read.
						XElement logOptionElement = optionElement.Descendants("Log").First();
						boolValue = GetBooleanElementValue(logOptionElement.Element("DisableLog"), out exist);
						if (exist)
						{
							// The file stores the inverse flag, so DisableLog=true becomes
							// EnableLogging=false.
							this.EnableLogging = !boolValue;
						}

						value = GetElementValue(logOptionElement.Element(LOG_FILE), out exist);
						if (exist)
						{
							this.LogFile = value;
						}

						value = GetElementValue(logOptionElement.Element("LocalLogFile"), out exist);
						if (exist)
						{
							this.LocalLogFile = value;
						}
						else
						{
							// Unlike the options above, these four log settings are reset to
							// defaults when their element is absent instead of keeping an earlier
							// value.
							this.LocalLogFile = string.Empty;
						}

						value = GetElementValue(logOptionElement.Element(LOG_LEVEL), out exist);
						if (exist)
						{
							this.LogLevelString = value;
						}
						else
						{
							this.LogLevelString = Logger.DefaultLogLevelString;
						}

						var intValue = GetInt32ElementValue(logOptionElement.Element("LogInterval"), out exist);
						if (exist)
						{
							this.LogInterval = intValue;
						}
						else
						{
							this.LogInterval = Logger.DefaultLogInterval;
						}

						intValue = GetInt32ElementValue(logOptionElement.Element("LogMaxLength"), out exist);
						if (exist)
						{
							this.LogMaxLength = intValue;
						}
						else
						{
							this.LogMaxLength = Logger.DefaultMaxLength;
						}
					}
				}

				// A Urls element is required: First() throws without one, the catch logs it, and
				// IsLoaded stays unset by this overload.
				var urlElements = xDoc.Descendants("Urls").First().Elements();
				foreach (var elem in urlElements)
				{
					UrlElement urlElement = new UrlElement();
					urlElement.Url = GetAttributeValue(elem.Attribute("url"));
					urlElement.Name = GetAttributeValue(elem.Attribute("name"));
					urlElement.ClientPath = GetAttributeValue(elem.Attribute("clientPath"));
					// Saving writes "y" or "n" here, and this flag is parsed with
					// ConvertToBoolean2 instead of the ConvertToBoolean used for element values.
					urlElement.IsDefault = Utility.ConvertToBoolean2(GetAttributeValue(elem.Attribute("isDefault")));
					urlElement.LastVisit = GetAttributeValue(elem.Attribute("lastVisit"));
					m_serverUrls.Add(urlElement);
				}

				// Reached only when the whole document was parsed without an exception.
				IsLoaded = true;
			}
			catch (Exception ex)
			{
				// Parse errors are logged and swallowed so the registry values below are still
				// applied.
				Logger.Log(string.Format("load config {0} failed", configFile));
				Logger.LogException(ex);
			}

			// load the configuration from registry
			LoadConfigFromRegistry();
		}

		/// <summary>
		/// Try to retrieve configuration from registry
		/// </summary>
		private void LoadConfigFromRegistry()
		{
			// The value loaded from XML is passed as the default, so it is what the helper can
			// fall back to and a registry value can override it.
			this.EnableLogging = LoadConfigBooleanFromRegistry("Software\\Mercury Interactive\\TestDirector\\PELROBEXClientLauncher", ENABLE_LOGGING, this.EnableLogging);

			this.LogFile = LoadConfigStringFromRegistry("Software\\Mercury Interactive\\TestDirector\\PELROBEXClientLauncher", LOG_FILE, this.LogFile);

			this.LogLevelString = LoadConfigStringFromRegistry("Software\\Mercury Interactive\\TestDirector\\PELROBEXClientLauncher", LOG_LEVEL, this.LogLevelString);


			LoadEnablePELROBEXClientGdiScalingFromRegistry();

			LoadEnableLargeUIFromRegistry();
		}

		/// <summary>
		/// Save the configuration to registry
		/// </summary>
		/// <param name="overwrite"></param>
		private void SaveConfigToRegistry(bool overwrite)
		{
			// Log settings
			SaveConfigBooleanToRegistry("Software\\Mercury Interactive\\TestDirector\\PELROBEXClientLauncher", ENABLE_LOGGING, this.EnableLogging, overwrite);

			// overwrite is handed straight to ConfigurationHelper;
			// TransferOptionFromConfigToRegistry passes false.
			SaveConfigStringToRegistry("Software\\Mercury Interactive\\TestDirector\\PELROBEXClientLauncher", LOG_FILE, this.LogFile, overwrite);

			SaveConfigStringToRegistry("Software\\Mercury Interactive\\TestDirector\\PELROBEXClientLauncher", LOG_LEVEL, this.LogLevelString, overwrite);

			// scaling setting
			SaveConfigBooleanToRegistry("Software\\Mercury Interactive\\TestDirector\\PELROBEXClientLauncher", ENABLE_ALMCLIENT_GDISCALING, this.EnablePELROBEXClientGdiScaling, overwrite);

			SaveConfigBooleanToRegistry("Software\\Mercury Interactive\\TestDirector\\PELROBEXClientLauncher", ENABLE_LARGE_UI, this.EnableLargeUI, overwrite);
		}

		public void LoadEnablePELROBEXClientGdiScalingFromRegistry()
		{
			// Public so a caller can refresh this one setting from the registry without reloading
			// the XML file.
			this.EnablePELROBEXClientGdiScaling = LoadConfigBooleanFromRegistry("Software\\Mercury Interactive\\TestDirector\\PELROBEXClientLauncher", ENABLE_ALMCLIENT_GDISCALING, this.EnablePELROBEXClientGdiScaling);
		}

		public void LoadEnableLargeUIFromRegistry()
		{
			this.EnableLargeUI = LoadConfigBooleanFromRegistry("Software\\Mercury Interactive\\TestDirector\\PELROBEXClientLauncher", ENABLE_LARGE_UI, this.EnableLargeUI);
		}

		private string LoadConfigStringFromRegistry(string path, string name, string defaultValue)
		{
			return ConfigurationHelper.GetRegStrValue(path, name, defaultValue);
		}

		private bool LoadConfigBooleanFromRegistry(string path, string name, bool defaultValue)
		{
			return ConfigurationHelper.GetRegBoolValue(path, name, defaultValue);
		}

		private void SaveConfigStringToRegistry(string path, string name, string newValue, bool overwrite)
		{
			ConfigurationHelper.SetStringValue(path, name, newValue, overwrite);
		}

		private void SaveConfigBooleanToRegistry(string path, string name, bool newValue, bool overwrite)
		{
			ConfigurationHelper.SetBooleanValue(path, name, newValue, overwrite);
		}

		public void TransferOptionFromConfigToRegistry()
		{
			// Passing false hands overwrite=false to every write below, so the helper decides
			// whether existing registry values are replaced.
			SaveConfigToRegistry(false);
		}

		public void SaveOptionsToConfig(string configFile)
		{
			Logger.LogFormat("try write {0}", configFile);
			// The old file is deleted first; if deletion fails the method returns without writing
			// anything.
			if (File.Exists(configFile))
			{
				Logger.LogFormat("{0} exist", configFile);
				// remove the saved file
				try
				{
					Logger.LogFormat("try delete existing {0}", configFile);
					File.Delete(configFile);
				}
				catch (Exception ex)
				{
					Logger.LogException(ex);
					return;
				}
			}

			try
			{
				string configPath = Path.GetDirectoryName(configFile);
				if (!Directory.Exists(configPath))
				{
					Logger.LogFormat("try create dir: {0}", configPath);
					Directory.CreateDirectory(configPath);
					Logger.LogFormat("create dir: {0} succeed", configPath);
				}

				// While this flag is set the watcher handler skips reloading, so the file's own
				// write does not reload half-written data; the finally block clears it on success
				// or failure.
				m_savingConfig = true;

				// A null child is ignored by LINQ to XML, which is how the conditional elements
				// here are left out. No default server URL element is written because the default
				// lives in each Url's isDefault attribute.
				var saveDoc = new XDocument(
					new XDeclaration("0.1", "utf-8", "yes"),
					new XElement("Configuration",
						new XElement("Options",
							new XElement("EnableGdiScalingForPELROBEXClient", this.EnablePELROBEXClientGdiScaling),
							string.IsNullOrEmpty(m_defaultClientPath) ? null : new XElement("DefaultClientPath", m_defaultClientPath),
							string.IsNullOrEmpty(this.RequestTimeout) ? null : new XElement("RequestTimeout", this.RequestTimeout),
							new XElement("UseLegacySpider", this.UseLegacySpider),
							new XElement("DisableAutoUpdate", this.DisableAutoUpdate),
							new XElement("TurnOnTDLink", this.TurnOnTDLink),
							new XElement("LastVisitUrl", this.LastVisitUrl),
							new XElement("ClientId", this.ClientId),
							new XElement("UseLauncherDownload", this.UseLauncherDownload),
							new XElement(ENABLE_LARGE_UI, this.EnableLargeUI),
							new XElement("Debug", this.IsDebug),
							new XElement("Log",
								new XElement("DisableLog", !this.EnableLogging),
								new XElement(LOG_FILE, this.LogFile),
								new XElement(LOG_LEVEL, this.LogLevelString),
								new XElement("LogInterval", this.LogInterval),
								new XElement("LogMaxLength", this.LogMaxLength),
								new XElement("LocalLogFile", this.LocalLogFile)),
							this.UnattendedMode.HasValue ?
							new XElement("UnattendedMode", this.UnattendedMode) : null)));

				// XAttribute rejects a null value, so every UrlElement field written here must be
				// non-null or the save falls into the catch and no file is written.
				var urlsSaveElement = new XElement("Urls",
					from urlElement in this.m_serverUrls
					select new XElement("Url",
						new XAttribute("url", urlElement.Url),
						new XAttribute("name", urlElement.Name),
						new XAttribute("clientPath", urlElement.ClientPath),
						new XAttribute("isDefault", urlElement.IsDefault ? "y" : "n"),
						new XAttribute("lastVisit", urlElement.LastVisit)));

				var optionsElement = saveDoc.Descendants("Options").First();
				// The Urls list becomes a sibling right after Options under the Configuration
				// root, which is where LoadConfig's Descendants lookup finds it.
				optionsElement.AddAfterSelf(urlsSaveElement);

				Logger.LogFormat("try save file: {0}", configFile);
				saveDoc.Save(configFile);
				Logger.LogFormat("file: {0} saved", configFile);
			}
			catch (Exception ex)
			{
				Logger.Log(string.Format("Save {0} failed", configFile));
				Logger.LogException(ex);
			}
			finally
			{
				m_savingConfig = false;
			}
		}

		/// <summary>
		/// Get the full path of DefaultClientPath
		/// </summary>
		/// <param name="url"></param>
		/// <returns></returns>
		public string GetDefaultClientPath(string url)
		{
			// Resolves in three steps: combine the default path with the URL, expand environment
			// variables, then make the path absolute. For example, with X set to C:\app, "%X%\bin"
			// becomes "C:\app\bin".
			return Utility.GetFullPath(Environment.ExpandEnvironmentVariables(Utility.GetAbsoluteClientPath(url, this.DefaultClientPath)));
		}

		/// <summary>
		/// Get the raw value of DefaultClientPath, e.g. %ALMCLIENT_HOME%/bin
		/// </summary>
		/// <param name="url"></param>
		/// <returns></returns>
		public string GetRawDefaultClientPath(string url)
		{
			return Utility.GetAbsoluteClientPath(url, this.DefaultClientPath);
		}

		/// <summary>
		/// Get the full path of clientPath(x) in Urls, where x = url
		/// </summary>
		/// <param name="url"></param>
		/// <param name="checkInvariantUrl"></param>
		/// <returns></returns>
		public string GetClientPath(string url, bool checkInvariantUrl = true)
		{
			// Scans every entry with no early exit, so if several entries match the same way, the
			// last one wins.
			string clientPath = string.Empty;
			string clientPathInvariantUrl = string.Empty;
			foreach (UrlElement urlElement in this.m_serverUrls)
			{
				if (urlElement.EqualUrl(url))
				{
					// useDefault is false here so an entry without its own path yields "" and the
					// fallbacks below still get their turn.
					clientPath = this.GetClientPath(urlElement, false);
					continue;
				}

				if (urlElement.SameServerUrl(url))
				{
					clientPathInvariantUrl = this.GetClientPath(urlElement, false);
					continue;
				}
			}

			// prefer clientPath directly
			if (!string.IsNullOrEmpty(clientPath))
			{
				return clientPath;
			}

			// With checkInvariantUrl false, a same-server entry is ignored and only an exact match
			// or the default is used.
			if (checkInvariantUrl && !string.IsNullOrEmpty(clientPathInvariantUrl))
			{
				return clientPathInvariantUrl;
			}

			return GetDefaultClientPath(url);
		}

		/// <summary>
		/// Get the raw value of clientPath(x) in Urls, where x = url, for example %ALMCLIENT_HOME%/bin
		/// </summary>
		/// <param name="url"></param>
		/// <param name="checkInvariantUrl"></param>
		/// <returns></returns>
		public string GetRawClientPath(string url, bool checkInvariantUrl = true)
		{
			// Same selection order as GetClientPath(string, bool), but environment variables are
			// left unexpanded.
			string clientPath = string.Empty;
			string clientPathInvariantUrl = string.Empty;
			foreach (UrlElement urlElement in this.m_serverUrls)
			{
				if (urlElement.EqualUrl(url))
				{
					clientPath = this.GetRawClientPath(urlElement, false);
					continue;
				}

				if (urlElement.SameServerUrl(url))
				{
					clientPathInvariantUrl = GetRawClientPath(urlElement, false);
					continue;
				}
			}

			// prefer clientPath directly
			if (!string.IsNullOrEmpty(clientPath))
			{
				return clientPath;
			}

			if (checkInvariantUrl && !string.IsNullOrEmpty(clientPathInvariantUrl))
			{
				return clientPathInvariantUrl;
			}

			return GetRawDefaultClientPath(url);
		}

		/// <summary>
		/// Get the full path of clientPath in UrlElement
		/// </summary>
		/// <param name="urlElement"></param>
		/// <param name="useDefault"></param>
		/// <returns></returns>
		public string GetClientPath(UrlElement urlElement, bool useDefault = true)
		{
			// The check uses RawClientPath, while the returned full path is built from ClientPath.
			if (!string.IsNullOrEmpty(urlElement.RawClientPath))
			{
				return Utility.GetFullPath(urlElement.ClientPath);
			}

			if (useDefault)
			{
				return this.GetDefaultClientPath(urlElement.Url);
			}

			// An empty result is what the URL overloads treat as meaning this entry has no client
			// path of its own.
			return string.Empty;
		}

		/// <summary>
		/// Get the raw value of clientPath in UrlElement, for example: %ALMCLIENT_HOME%/bin
		/// </summary>
		/// <param name="urlElement"></param>
		/// <param name="useDefault"></param>
		/// <returns></returns>
		public string GetRawClientPath(UrlElement urlElement, bool useDefault = true)
		{
			if (!string.IsNullOrEmpty(urlElement.RawClientPath))
			{
				return urlElement.RawClientPath;
			}

			if (useDefault)
			{
				return this.GetRawDefaultClientPath(urlElement.Url);
			}

			return string.Empty;
		}

		/// <summary>
		/// Get the UrlElement Instance by name
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public UrlElement GetUrlElementByName(string name)
		{
			// A null or empty name returns null without scanning; the comparison is case-sensitive
			// and culture-aware, and the first match wins.
			if (!string.IsNullOrEmpty(name))
			{
				foreach (var urlElement in m_serverUrls)
				{
					if (urlElement.Name.Equals(name, StringComparison.CurrentCulture))
					{
						return urlElement;
					}
				}
			}

			return null;
		}

		public string LegacyConfigFile { get; set; }

		public string DefaultServerUrl
		{
			get
			{
				// Returns the first entry flagged as default, or "" when none is.
				foreach (var urlElement in this.m_serverUrls)
				{
					if (urlElement.IsDefault)
					{
						return urlElement.Url;
					}
				}

				return string.Empty;
			}
			set
			{
				// Every entry is rewritten: matches become default and all others lose the flag,
				// so a URL not in the list clears every default.
				foreach (var urlElement in this.m_serverUrls)
				{
					if (urlElement.EqualUrl(value))
					{
						urlElement.IsDefault = true;
					}
					else
					{
						urlElement.IsDefault = false;
					}
				}
			}
		}

		public bool IsNewUrl(string url)
		{
			// True when no entry matches under EqualUrl, which may count URLs as equal even when
			// their text differs.
			foreach (var urlElement in this.m_serverUrls)
			{
				if (urlElement.EqualUrl(url))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Get the UrlElement Instance by url
		/// </summary>
		/// <param name="url"></param>
		/// <returns></returns>
		public UrlElement GetUrlElement(string url)
		{
			// Returns null for a null or empty URL without scanning, and otherwise the first
			// EqualUrl match.
			if (!string.IsNullOrEmpty(url))
			{
				foreach (UrlElement urlElement in this.m_serverUrls)
				{
					if (urlElement.EqualUrl(url))
					{
						return urlElement;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// add a new url with clientPath
		/// </summary>
		/// <param name="url"></param>
		/// <param name="clientPath"></param>
		public UrlElement AddOrUpdateUrl(string url, string clientPath)
		{
			// Changes are kept in memory only; SaveOptionsToConfig must be called to persist them.
			Logger.Log(string.Format("Add new url={0}, clientPath={1}", url, clientPath));
			UrlElement urlElement = GetUrlElement(url);
			if (urlElement != null)
			{
				urlElement.ClientPath = clientPath;
			}
			else
			{
				urlElement = new UrlElement();
				urlElement.Url = url;
				urlElement.ClientPath = clientPath;
				m_serverUrls.Add(urlElement);
			}

			// Both new and existing entries get the current local time, formatted with the current
			// culture.
			urlElement.LastVisit = DateTime.Now.ToString();

			return urlElement;
		}

		/// <summary>
		/// add a new url with clientPath
		/// </summary>
		/// <param name="url"></param>
		/// <param name="clientPath"></param>
		public UrlElement AddOrUpdateUrl(string url, string clientPath, string name)
		{
			Logger.Log(string.Format("Add new url={0}, clientPath={1}", url, clientPath));
			UrlElement urlElement = GetUrlElement(url);
			if (urlElement != null)
			{
				urlElement.ClientPath = clientPath;
				// The name is overwritten even when null or empty, unlike UpdateUrl, which keeps
				// the old name in that case.
				urlElement.Name = name;
			}
			else
			{
				urlElement = new UrlElement();
				urlElement.Url = url;
				urlElement.ClientPath = clientPath;
				urlElement.Name = name;
				m_serverUrls.Add(urlElement);
			}

			urlElement.LastVisit = DateTime.Now.ToString();

			return urlElement;
		}

		/// <summary>
		/// Remove the UrlElement instance for #url#
		/// </summary>
		/// <param name="url"></param>
		public void RemoveUrl(string url)
		{
			UrlElement removeUrl = null;
			// Only the last matching entry is removed per call; other entries that also match stay
			// in the list.
			foreach (UrlElement urlElement in this.m_serverUrls)
			{
				if (urlElement.EqualUrl(url))
				{
					removeUrl = urlElement;
				}
			}

			if (removeUrl != null)
			{
				m_serverUrls.Remove(removeUrl);
			}
		}

		/// <summary>
		/// Update the client path for #url#
		/// </summary>
		/// <param name="url"></param>
		/// <param name="clientPath"></param>
		public void UpdateUrlClientPath(string url, string clientPath)
		{
			UrlElement urlElement = GetUrlElement(url);
			// Does nothing when no entry matches; no new entry is added.
			if (urlElement != null)
			{
				urlElement.ClientPath = clientPath;
			}
		}

		/// <summary>
		/// Update the name of #url#
		/// </summary>
		/// <param name="url"></param>
		/// <param name="name"></param>
		public void UpdateUrlName(string url, string name)
		{
			UrlElement urlElement = GetUrlElement(url);
			if (urlElement != null)
			{
				urlElement.Name = name;
			}
		}

		/// <summary>
		/// Update the name and client path of #url#
		/// </summary>
		/// <param name="url"></param>
		/// <param name="clientPath"></param>
		public void UpdateUrl(string url, string clientPath, string name)
		{
			UrlElement urlElement = GetUrlElement(url);
			if (urlElement != null)
			{
				urlElement.ClientPath = clientPath;
				// An empty name leaves the existing name unchanged, while the client path is
				// always replaced.
				if (!String.IsNullOrEmpty(name))
				{
					urlElement.Name = name;
				}
			}
		}

		public void ReplaceUrl(string url, string newUrl)
		{
			// Only the first matching entry is changed.
			UrlElement urlElement = GetUrlElement(url);
			if (urlElement != null)
			{
				urlElement.Url = newUrl;
			}
		}

		private bool ProcessLegacyConfigFile()
		{
			// Returns true both when no legacy file is named and when the import succeeds, and
			// false when the file is missing or fails to load.
			if (string.IsNullOrEmpty(this.LegacyConfigFile))
			{
				Logger.Log("no legacy config file is specified");
				return true;
			}

			string legacyConfigFile = LegacyConfigFile;


			Logger.Log(string.Format("Try process {0}", legacyConfigFile));
			try
			{
				if (File.Exists(legacyConfigFile))
				{
					Logger.Log("Found legacy config file.");
					XDocument xDoc = XDocument.Load(legacyConfigFile);

					// Each <add key value> pair is applied according to its key; keys not handled
					// by the switch are ignored.
					var settings = from addSetting in xDoc.Descendants("appSettings").Elements("add")
								   select addSetting;

					bool openTDLink = false;
					bool updateTDLinkAtStart = false;

					foreach (var setting in settings)
					{
						string key = GetAttributeValue(setting.Attribute("key"));
						string value = GetAttributeValue(setting.Attribute("value"));

						switch (key)
						{
							case "OpenTDLink":
								openTDLink = Utility.ConvertToBoolean(value);
								break;
							case "UpdateTDLinkAtStart":
								updateTDLinkAtStart = Utility.ConvertToBoolean(value);
								break;
							case "LastVisitUrl":
								LastVisitUrl = value;
								break;
							case "ClientPath":
								DefaultClientPath = value;
								break;
							case "ClientId":
								ClientId = value;
								break;
							case "DisableLog":
								var turnOnLog = !Utility.ConvertToBoolean(value);
								EnableLogging = turnOnLog;		// combines the old one
								break;
							case LOG_FILE:
								// These log keys set Logger's own settings directly instead of
								// this object's LogFile and log level properties.
								Logger.LogFile = value;
								break;
							case LOG_LEVEL:
								Logger.LevelString = value;
								break;
							case "LogInterval":
								Logger.LogInterval = Utility.ConvertToInt32(value);
								break;
							case "LogMaxLength":
								Logger.MaxLength = Utility.ConvertToInt32(value);
								break;
						}
					}

					// combines the tdlink
					TurnOnTDLink = openTDLink || updateTDLinkAtStart;

					// Unlike the current format, the legacy urls section is optional and its
					// entries are the <add> children.
					if (xDoc.Descendants("urls").Any())
					{
						var urlElements = xDoc.Descendants("urls").First().Elements("add");
						foreach (var elem in urlElements)
						{
							UrlElement urlElement = new UrlElement();
							urlElement.Url = GetAttributeValue(elem.Attribute("url"));
							urlElement.Name = GetAttributeValue(elem.Attribute("name"));
							urlElement.ClientPath = GetAttributeValue(elem.Attribute("clientPath"));
							urlElement.IsDefault = Utility.ConvertToBoolean2(GetAttributeValue(elem.Attribute("isDefault")));
							urlElement.LastVisit = GetAttributeValue(elem.Attribute("lastVisit"));
							m_serverUrls.Add(urlElement);
						}
					}

					Logger.Log("Launcher.exe.config file imported.");
					return true;
				}
				Logger.Log("Launcher.exe.config file does not exist.");
			}
			catch (Exception ex)
			{
				Logger.Log(string.Format("load legacy config {0} failed", legacyConfigFile));
				Logger.LogException(ex);
			}

			return false;
		}

		private string TranlateLegacyVersionString(string legacyVersionString)
		{
			if (!string.IsNullOrEmpty(legacyVersionString))
			{
				var versions = legacyVersionString.Split('.');
				StringBuilder versionString = new StringBuilder();
				if (versions.Length == 4)
				{
					versionString.Append(versions[0]);
					versionString.Append(".");
					versionString.Append(versions[1]);
					versionString.Append(".");
					versionString.Append(versions[3]);
					versionString.Append(".");
					versionString.Append(versions[2]);
					return versionString.ToString();
				}
			}
			return string.Empty;
		}

		#region Helper functions
		private string GetAttributeValue(XAttribute attribute)
		{
			if (attribute != null)
			{
				// A missing attribute reads as "", so URL entries loaded from a file never hold
				// null fields, which saving relies on.
				return attribute.Value ?? string.Empty;
			}

			return string.Empty;
		}

		private string GetElementValue(XElement elem, out bool exist)
		{
			// The explicit string conversion of a null XElement gives null, which is how a missing
			// element is told apart from an empty one.
			string value = (string)elem;
			if (value == null)
			{
				exist = false;
				return string.Empty;
			}

			exist = true;
			return value;
		}

		private Int32 GetInt32ElementValue(XElement elem, out bool exist)
		{
			string value = (string)elem;
			if (value == null)
			{
				exist = false;
				return 0;
			}

			exist = true;
			// An element that is present is parsed by Utility.ConvertToInt32 with exist set to
			// true.
			return Utility.ConvertToInt32(value);
		}

		private bool GetBooleanElementValue(XElement elem, out bool exist)
		{
			string value = (string)elem;
			if (value == null)
			{
				exist = false;
				return false;
			}
			exist = true;
			// An element that is present is parsed by Utility.ConvertToBoolean with exist set to
			// true.
			return Utility.ConvertToBoolean(value);
		}
		#endregion

		#region Watch config file
		private string m_watchFile;
		private bool m_savingConfig;

		private void WatchFile(string configFile)
		{
			if (string.IsNullOrEmpty(configFile))
			{
				return;
			}

			// A reload from the handler calls this again with the same path; this check keeps each
			// reload from adding another watcher.
			if (configFile.Equals(m_watchFile))
			{
				return;
			}

			// Only one path is tracked, so loading a different file moves tracking to that file.
			m_watchFile = configFile;

			FileSystemWatcher watcher = new FileSystemWatcher();
			watcher.Path = Path.GetDirectoryName(configFile);
			// The filter matches just this file name inside its folder.
			watcher.Filter = Path.GetFileName(configFile);
			watcher.EnableRaisingEvents = true;
			watcher.Changed += FileSystemWatcher_Changed;
		}

		private void FileSystemWatcher_Changed(object sender, FileSystemEventArgs e)
		{
			// Each change event outside a save runs a full LoadConfig, rebuilding the URL list and
			// reapplying registry values.
			if (!m_savingConfig)
			{
				this.LoadConfig(e.FullPath);
			}
		}
		#endregion Watch config file
	}
}
