/*
 * Prepares a client installation from one or more INI descriptions packed in cab files, then
 * downloads, extracts, hash-checks, signature-checks, registers and sets up the components they
 * list. Initialize must run first, because every later step reads Parameters and the merged INI
 * name that Initialize computes. DoStart drives the flow. It picks either the single site-admin
 * INI or a merged client INI built from several downloaded cabs, and turns its sections into
 * Component objects through LoadIniFile. When Parameters.DownloadClient is set, DoStart passes the
 * components to ProcessComponents and then merges manifests. ProcessComponents runs its stages in
 * a fixed order, most of them gated by the shared ContinueProcess flag, and reports progress to
 * the object given to SetProgressReporter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Pkcs;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Security.Permissions;

using EvdeVel.Common;

/*
 * During spidering process, the following information will be gathered:
 * .1 The client components needed to be downloaded, including file locations.
 * .2 The client settings needed by Client Launcher.
 * 
 * Spider is also responsible for checking the downloaded files against the spider information.
 */

namespace EvdeVel.Spider
{
    public class Spider : SpiderBase
    {
        /// <summary>
        /// Filled by ParseAdditionalParams when a certificate whose serial number matches the one
        /// in the additional parameters is found in the local machine's personal store; otherwise
        /// it stays null.
        /// </summary>
        X509Certificate m_clientCertificate = null;
        /// <summary>
        /// Prefixed to the setup file's base name in Initialize to name the merged INI file inside
        /// ClientPath.
        /// </summary>
        const string MERGED_INI_FILE_NAME_PREFIX = "merged-";
        /// <summary>
        /// INI keys of the main component that carry this text become launch parameters.
        /// LoadIniFile strips this many leading characters to form the parameter name.
        /// </summary>
        const string PARAMETER_HEADER = "param_";
        const string MMERGE_TOOL = "mmerge.exe";
        /// <summary>
        /// Bare file name, not a path. It is combined with ClientPath wherever it is used.
        /// </summary>
        string m_mergedIniFile;
        string m_netframeworkInstallPath;
        /// <summary>
        /// Overrides ClientPath as the target directory once a registry section in the INI supplies
        /// one.
        /// </summary>
        string m_targetDir;
        IProgress m_progressImp;
        /// <summary>
        /// Lower case with a trailing " =" because ParseAdditionalParams searches a lower-cased
        /// copy of the parameter string for this exact text.
        /// </summary>
        const string CERTIFICATE_SN_TOKEN = "clientcertificatesn =";

        //constants
        private const string EXE = "exe";
        private const string DLL = "dll";
        private const string CAB = "cab";
        #region Properties

        public string DownloadContentFlavor { get; set; }
        public bool DebugMode { get; set; }
        public bool SharedMode { get; set; }
        public string ServerUrl { get { return Parameters.TDRootURL; } }
        public bool ShouldRegister { get; set; }
        public bool ShouldSetup { get; set; }
        public bool MsiDeployment { get; set; }
        public string EntryPoint { get; set; }
        /// <summary>
        /// Value of the Destination key in the INI's Common Data section, or empty.
        /// ExpandAppVariables rewrites this path to ClientPath.
        /// </summary>
        public string CommonDestaination { get; set; }
        /// <summary>
        /// Shared gate for the stages in ProcessComponents. It is set true in Initialize, and once
        /// a verification stage sets it false, every remaining stage is skipped, including those of
        /// any later ProcessComponents call on the same instance.
        /// </summary>
        private bool ContinueProcess { get; set; }
        #endregion

        public Spider()
        {
        }

        /// <summary>
        /// Must be called before any other member, since nearly everything reads Parameters. It
        /// also resets DebugMode to false, so a value set before this call is lost. Example: a
        /// SetupFile ending in "Setup.cab" gives GetFileNameWithoutExtension "Setup" and a merged
        /// INI name of "merged-Setup.ini".
        /// </summary>
        public override void Initialize(SpiderParameters parameters)
        {
            Parameters = parameters;

            if (!string.IsNullOrEmpty(Parameters.AdditionalParams))
            {
                // Runs before the merged INI name is built; its only effect is on
                // m_clientCertificate.
                ParseAdditionalParams(Parameters.AdditionalParams);
            }

            string fileNameWithoutExt = Path.GetFileNameWithoutExtension(Parameters.SetupFile);
            m_mergedIniFile = MERGED_INI_FILE_NAME_PREFIX + fileNameWithoutExt + ".ini";
            ContinueProcess = true;
            DebugMode = false;
        }

        private bool IsSiteAdmin { get { return Utility.IsSiteAdminUrl(Parameters.URL); } }

        /// <summary>
        /// An explicit client path in the parameters wins; otherwise the path comes from the
        /// launcher options, keyed by the server URL.
        /// </summary>
        public string ClientPath
        {
            get
            {
                if (!string.IsNullOrEmpty(Parameters.ClientPath))
                    return Parameters.ClientPath;
                // create the installer's place to work
                return LauncherOption.Instance().GetClientPath(Parameters.URL);
            }
        }

        /// <summary>
        /// Reads fall back to ClientPath until LoadIniFile meets a registry section and stores that
        /// section's target directory.
        /// </summary>
        private string TargetDir
        {
            get
            {
                if (!String.IsNullOrEmpty(m_targetDir))
                    return m_targetDir;
                return ClientPath;
            }

            set
            {
                m_targetDir = value;
            }
        }

        public Component SiteAdminComponent { get; set; }

        /// <summary>
        /// Shows the spider dialog modally and reports success only when the dialog closes with
        /// DialogResult.OK.
        /// </summary>
        public bool Start()
        {
            SpiderForm form = new SpiderForm(this);
            form.Width = 900;
            form.Height = 230;
            if (DialogResult.OK != form.ShowDialog())
            {
                return false;
            }
            return true;
        }

        public string Cookies { get; set; }

        public SpiderParameters Parameters { get; set; }

        public IDictionary<string, string> AdditionalData { get; set; }

        /// <summary>
        /// Any exception raised while fetching, loading or processing is caught here and turns into
        /// a false result, so failures in the called methods reach the caller only as false.
        /// </summary>
        public async Task<bool> DoStart()
        {
            Logger.Log("Spider starting");
            try
            {
                string iniFileName;
                // Site-admin URLs use one INI from the setup cab. Other URLs get a merged INI
                // built from the setup cab, the extension cab and any plug-in cabs.
                if (!this.IsSiteAdmin)
                {
                    iniFileName = GetClientIniFiles();
                }
                else
                {
                    iniFileName = GetSAIniFile();
                }

                // Assigned after the INI cabs are fetched, so the cookies are set on HttpHelper
                // before any component download.
                HttpHelper.Cookies = Cookies;
                IList<string> manifestFileNames = new List<string>();
                IList<Component> components = LoadIniFile(iniFileName, out manifestFileNames);
                // The first component flagged Main becomes the site-admin component. If no
                // component is Main, the property keeps its previous value.
                if (IsSiteAdmin)
                {
                    foreach (Component component in components)
                    {
                        if (component.Main)
                        {
                            SiteAdminComponent = component;
                            break;
                        }
                    }
                }

                // Manifests are merged only after the components are processed, because the merge
                // tool and the manifests are among the files being downloaded into ClientPath.
                if (Parameters.DownloadClient)
                {
                    await ProcessComponents(components);

                    MergeManifest(manifestFileNames);
                }
                Logger.Log("Spider started");
                return true;
            }
            catch
            {
                return false;
            }

        }

        /// <summary>
        /// Wires component events to the progress reporter, checks prerequisites, then downloads,
        /// verifies MD5 hashes, verifies signatures, and optionally registers and runs setup.
        /// Download does not touch ContinueProcess because it swallows its errors; a file that
        /// failed to download is caught in the MD5 stage, because VerifyMD5 returns false for a
        /// missing file.
        /// </summary>
        public async Task ProcessComponents(IList<Component> components)
        {
            foreach (Component comp in components)
            {
                comp.StatusChanged += OnComponentStatusChanged;
                comp.ProgressChanged += OnComponentProgressChanged;
            }

            // Called with prompt true so that a failed prerequisite is reported through
            // ReportError. A failure returns before any download is attempted.
            if (!CheckPrerequisite(components, true))
            {
                return;
            }

            //Download
            if (ContinueProcess)
            {
                await Download(components);
            }
            if (ContinueProcess)
            {
                // Each verification result replaces ContinueProcess, so a single bad file stops
                // the signature, register and setup stages.
                ContinueProcess = VerifyMD5(components);
            }
            if (ContinueProcess)
            {
                ContinueProcess = VerifySignature(components);
            }
            if (ContinueProcess && ShouldRegister)
            {
                Register(components);
            }
            if (ContinueProcess && ShouldSetup)
            {
                Setup(components);
            }
            foreach (Component comp in components)
            {
                comp.StatusChanged -= OnComponentStatusChanged;
                comp.ProgressChanged -= OnComponentProgressChanged;
            }
        }

        /// <summary>
        /// Finds the text after "clientcertificatesn =" up to the next '&amp;', reverses its UTF-8
        /// bytes, and looks that value up by serial number in the local machine's personal
        /// certificate store. Example: "a=1&amp;clientCertificateSN =0A1B&amp;b=2" matches at index
        /// 4; the next '&amp;' is at 29, so the substring starts at 4 + 21 = 25 with length 29 - 4
        /// - 21 = 4, giving "0A1B", which is reversed to "B1A0" before the search. If no '&amp;'
        /// follows the token, nothing is read.
        /// </summary>
        private void ParseAdditionalParams(string additionalParams)
        {
            // The search runs on a lower-cased copy so the token matches in any case, but the
            // serial number is cut from the original string and keeps its case.
            int index = additionalParams.ToLower().IndexOf(CERTIFICATE_SN_TOKEN);
            if (index >= 0)
            {
                int firstIndexAmpersand = additionalParams.IndexOf('&', index + CERTIFICATE_SN_TOKEN.Length);
                if (firstIndexAmpersand > 0 && firstIndexAmpersand > index)
                {
                    string serialNumber = additionalParams.Substring(index + CERTIFICATE_SN_TOKEN.Length, firstIndexAmpersand - index - CERTIFICATE_SN_TOKEN.Length);
                    byte[] serialBytes = System.Text.Encoding.UTF8.GetBytes(serialNumber);
                    Array.Reverse(serialBytes);
                    string reversedStr = Encoding.UTF8.GetString(serialBytes);
                    using (X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine))
                    {
                        // The last argument false means expired or otherwise invalid certificates
                        // also match. Only the first match is kept.
                        X509Certificate2Collection certificates = store.Certificates.Find(X509FindType.FindBySerialNumber, reversedStr, false);
                        if (certificates.Count > 0)
                        {
                            m_clientCertificate = certificates[0];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Always rebuilds the merged INI from freshly downloaded cabs and returns its full path
        /// inside ClientPath, whether or not a merged file already exists there.
        /// </summary>
        public string GetClientIniFiles()
        {
            string mergedIniFileName = Path.Combine(ClientPath, m_mergedIniFile);
            if (File.Exists(mergedIniFileName))
            {
                IniFile iniFile = new IniFile(mergedIniFileName);
            }
            DownloadAndMergeIniFiles(mergedIniFileName);
            return mergedIniFileName;
        }

        /// <summary>
        /// Downloads the setup cab and returns the full path of the INI extracted from it. If the
        /// download or extraction fails, the name is empty and the result is ClientPath itself.
        /// </summary>
        public string GetSAIniFile()
        {
            string fileName = Parameters.SetupFile;
            string iniFileName = DownloadAndExtractIniFile(fileName, ServerUrl, ClientPath);
            return Path.Combine(ClientPath, iniFileName);
        }

        /// <summary>
        /// Turns each INI section into a Component after placeholder expansion. Registry, Common
        /// Data and manifest sections are consumed here and never returned as components; manifest
        /// sections only add their short names to manifestFileNameList. Static settings are set at
        /// both ends: Component.ClientPath before any section is parsed, and the ComponentExtension
        /// fields after the loop.
        /// </summary>
        public IList<Component> LoadIniFile(string iniFileName, out IList<string> manifestFileNameList)
        {
            IList<Component> components = new List<Component>();
            manifestFileNameList = new List<string>();
            // Static, so it must be set before the Component constructors below run and it applies
            // to every Component in the process.
            Component.ClientPath = ClientPath;
            IniFile iniFile = new IniFile(iniFileName);

            // Each key and value pair is passed through EvaluateIniVariables before any section is
            // turned into a Component.
            iniFile.ExpandPathVariables(EvaluateIniVariables);
            CommonDestaination = GetCommonData(iniFile);

            foreach (var section in iniFile.Sections)
            {
                Component component = new Component(section);

                if (component.IsRegistry)
                {
                    // The registry section only carries the target directory. It must come through
                    // here before the loop ends, because the ComponentExtension.TargetDir
                    // assignment reads this value afterwards.
                    TargetDir = component.TargetDir;
                    continue;
                }

                if (component.IsCommonData)
                    continue;

                if (!string.IsNullOrEmpty(component.Url))
                    component.Url = component.Url.Replace("%URL%", ServerUrl);

                if (component.IsManifest)
                {
                    manifestFileNameList.Add(component.ShortName);
                    continue;
                }
                // Only main components receive launch parameters. If several sections are Main,
                // EntryPoint ends up naming the last one.
                if (component.Main)
                {
                    if (!string.IsNullOrEmpty(Parameters.DomainName))
                    {
                        // Domain credentials are added only for these two ProgIDs, and only when a
                        // domain name was supplied.
                        if (component.ProgID.Equals("DomAdmin.DomAdminX") || component.ProgID.Equals("QCClientUI.TdFrameX"))
                        {
                            component.AdditionalParams.Add("DomainName", Parameters.DomainName);
                            component.AdditionalParams.Add("DomainPassword", Parameters.DomainPassword);
                        }
                    }
                    EntryPoint = component.Name;

                    foreach (KeyValuePair<string, string> additionalData in component.AdditionalData)
                    {
                        // Example: a key "param_Mode" with value "%URL%/x" adds the parameter
                        // "Mode", with %URL% replaced by ServerUrl. The substring assumes the
                        // marker sits at the start of the key.
                        if (additionalData.Key.Contains(PARAMETER_HEADER))
                        {
                            string key = additionalData.Key.Substring(PARAMETER_HEADER.Length);
                            string value = ExpandAppVariables(additionalData.Value);

                            component.AdditionalParams.Add(key, value);
                        }
                    }
                    // Always added last, pointing at the client path.
                    component.AdditionalParams.Add("TDtesttypes", ClientPath);
                }

                components.Add(component);
            }

            //
            // Set the static data in ComponentExtension class
            ComponentExtension.CommonMode = true;
            ComponentExtension.SharedMode = false;
            ComponentExtension.TargetDir = TargetDir;
            ComponentExtension.ServerUrl = ServerUrl;
            ComponentExtension.DebugMode = DebugMode;
            return components;
        }

        /// <summary>
        /// Relays component progress directly. Unlike UpdateProgress it does not test m_progressImp
        /// for null, so SetProgressReporter must be called before components raise events.
        /// </summary>
        void OnComponentProgressChanged(object sender, ProgressEventArgs e)
        {
            m_progressImp.SetProgress(e.Progress);
        }

        void OnComponentStatusChanged(object sender, StatusEventArgs e)
        {
            m_progressImp.SetDescription(e.Status);
        }

        /// <summary>
        /// Callback given to IniFile.ExpandPathVariables. Each token is tested on the original
        /// value but replaced in the running result, so text inserted by one substitution is not
        /// expanded again by a later check. Example: "%ProgramDir%\App" becomes the Program Files
        /// folder followed by "\App".
        /// </summary>
        private string EvaluateIniVariables(string key, string value)
        {
            string result = value;
            // %URL% is expanded only under the URLName key. Under MSI deployment it points at the
            // local client path instead of the server.
            if (key.Equals("URLName") && value.Contains("%URL%"))
            {
                //for MSI only
                if (!MsiDeployment)
                {
                    result = result.Replace("%URL%", ServerUrl);
                }
                else
                {
                    result = result.Replace("%URL%", ClientPath);
                }
            }

            if (value.Contains("%QC%"))
            {
                result = result.Replace("%QC%", Environment.GetEnvironmentVariable("QC"));
            }

            //
            // Evaluate other path variables
            //
            if (value.Contains("%WindowsDir%"))
            {
                result = result.Replace("%WindowsDir%", Environment.GetFolderPath(Environment.SpecialFolder.Windows));
            }

            if (value.Contains("%SystemDir%"))
            {
                result = result.Replace("%SystemDir%", Environment.GetFolderPath(Environment.SpecialFolder.System));
            }

            if (value.Contains("%ProgramDir%"))
            {
                result = result.Replace("%ProgramDir%", Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles));
            }

            if (value.Contains("%CommonDir%"))
            {
                result = result.Replace("%CommonDir%", Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles));
            }

            if (value.Contains("%TempDir%"))
            {
                // The temp path is trimmed of its trailing separator, so INI values can add their
                // own "\" after the token.
                result = result.Replace("%TempDir%", Utility.TrimPathEnding(Path.GetTempPath()));
            }

            if (value.Contains("%AdditionalParams%"))
            {
                result = result.Replace("%AdditionalParams%", Parameters.AdditionalParams);
            }

            return result;
        }

        /// <summary>
        /// Returns the Destination value of the first section named Common Data in any case. It
        /// returns empty if there is no such section or key.
        /// </summary>
        private string GetCommonData(IniFile iniFile)
        {
            foreach (Section section in iniFile.Sections)
            {
                if (section.Name.Equals("Common Data", StringComparison.InvariantCultureIgnoreCase))
                {
                    foreach (KeyValuePair<string, string> data in section.Data)
                    {
                        if (data.Key.Equals("Destination", StringComparison.InvariantCultureIgnoreCase))
                        {
                            return data.Value;
                        }
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Expands the placeholders allowed in main-component launch parameters. %URL% and %TdRoot%
        /// both resolve to Parameters.TDRootURL, because ServerUrl returns that same value.
        /// </summary>
        private string ExpandAppVariables(string input)
        {
            string result = input;

            if (input.Contains("%URL%"))
            {
                result = result.Replace("%URL%", this.ServerUrl);
            }

            if (input.Contains("%FULLURL%"))
            {
                result = result.Replace("%FULLURL%", Parameters.SetupFile);
            }

            if (input.Contains("%TdRoot%"))
            {
                result = result.Replace("%TdRoot%", Parameters.TDRootURL);
            }

            if (input.Contains("%AdditionalParams%"))
            {
                result = result.Replace("%AdditionalParams%", Parameters.AdditionalParams);
            }

            if (!string.IsNullOrEmpty(CommonDestaination))
            {
                // Runs last, so any occurrence of the INI's common destination path, including one
                // produced by the expansions above, is redirected to ClientPath.
                result = result.Replace(CommonDestaination, ClientPath);
            }

            return result;
        }

        /// <summary>
        /// Runs the merge tool from ClientPath with the client path as the first argument, followed
        /// by each manifest name, every argument in double quotes. Example: two manifests give
        /// "\"&lt;ClientPath&gt;\" \"a.manifest\" \"b.manifest\"". If the tool was not downloaded,
        /// nothing happens.
        /// </summary>
        private void MergeManifest(IList<string> manifestFileNames)
        {
            StringBuilder parameters = new StringBuilder();
            parameters.Append("\"" + ClientPath + "\"");
            foreach (string manifestFileName in manifestFileNames)
            {
                parameters.Append(" \"" + manifestFileName + "\"");
            }
            string mergeToolFullPath = Path.Combine(ClientPath, MMERGE_TOOL);
            if (File.Exists(mergeToolFullPath))
            {
                Utility.RunExeAndWait(mergeToolFullPath, ClientPath, parameters.ToString());
            }
        }

        private void Launch()
        {
        }

        /// <summary>
        /// Fails on the first component whose required framework level or Windows Installer version
        /// is not met. Setting Parameters.SkipPreReqCheck to true skips every check.
        /// </summary>
        private bool CheckPrerequisite(IList<Component> components, bool prompt)
        {
            //User can force to skip this step
            if (Parameters.SkipPreReqCheck.GetValueOrDefault())
            {
                return true;
            }

            foreach (Component component in components)
            {
                if (!string.IsNullOrEmpty(component.ForceDownload))
                {
                    // The framework requirement is checked only for components with a
                    // ForceDownload value, comparing the component's NETSP value as an integer
                    // with the level reported by Utility.GetNetFrameworkVersion.
                    int netSpValue = Convert.ToInt32(component.NETSP);

                    //check .net version
                    int netVersion = Utility.GetNetFrameworkVersion();
                    if (netSpValue > netVersion)
                    {
                        if (prompt)
                        {
                            ReportError(String.Format("NETFRAMEWORKNOTEXIST: {0}", component.Description));
                        }
                        return false;
                    }
                }
                if (!String.IsNullOrEmpty(component.MSI))
                {
                    // An MSI component needs msi.dll in the system directory with a file version
                    // at least equal to the component's Version; a missing msi.dll counts as
                    // failure.
                    string msiFileName = Path.Combine(Environment.SystemDirectory, "msi.dll");
                    bool msiValid = false;
                    if (File.Exists(msiFileName))
                    {
                        msiValid = Utility.IsHigherOrEqualVersion(
                            FileVersionInfo.GetVersionInfo(msiFileName).FileVersion, component.Version);
                    }
                    if (!msiValid)
                    {
                        if (prompt)
                        {
                            ReportError(String.Format("msi not exist: {0}", component.Description));
                        }
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Downloads the components that ask for it, one after another, and unpacks each
        /// extractable download into the folder where it was saved.
        /// </summary>
        private async Task Download(IList<Component> components)
        {
            try
            {
                foreach (var component in components)
                {
                    if (component.ShouldDownload())
                    {
                        UpdateProgress(String.Format("Downloading {0}", component.ShortName));
                        Logger.Log(string.Format("Downloading {0}", component.ShortName));
                        var localFileFullPath = await component.Download();
                        // An empty path from Component.Download means nothing was saved, so there
                        // is nothing to extract.
                        if (component.Extract && !string.IsNullOrEmpty(localFileFullPath))
                        {
                            string outputDir = Path.GetDirectoryName(localFileFullPath);
                            UpdateProgress(string.Format("Extracting {0}", localFileFullPath));
                            ExtractCabFile2(localFileFullPath, outputDir);
                        }
                    }

                }

                UpdateProgress(100, "Download completed.");
                Logger.Log("Download completed.");
            }

            // This nasty pokemon exception handling has been put in place to FORCE the client to ignore
            // ***ANY*** exceptions that occured during download and extraction.  
            // This is mainly due to the client experiencing so many odd sporadic 'Unknown Exception'  
            // errors that prevent the user from installing the client. The reason for these  
            // exceptions isn't yet known.
            catch (Exception ex)
            {
                Logger.Log(string.Format("Download error {0}", ex.Message));
            }
        }

        /// <summary>
        /// Appends the MSI element of each installable component to the only Fragment that holds a
        /// ComponentGroup in the WiX source, and saves the document back over the same file. Any
        /// exception is swallowed, and when it is raised before doc.Save the file on disk is not
        /// touched.
        /// </summary>
        private void AddToMSI(IList<Component> components, string wxsSource)
        {
            if (!string.IsNullOrEmpty(wxsSource))
            {
                try
                {
                    XDocument doc = XDocument.Load(wxsSource);
                    XNamespace ns = "http://schemas.microsoft.com/wix/2006/wi";
                    var componentGroup = doc.Elements(ns + "Wix")
                              .Elements(ns + "Fragment")
                             .Where(x => x.Element(ns + "ComponentGroup") != null).SingleOrDefault()
                             .Elements(ns + "ComponentGroup").First();
                    if (componentGroup != null)
                    {
                        foreach (Component component in components)
                        {
                            if (component.IsInstallable)
                            {
                                var componentElement = component.GetMSIElement(ns);
                                if (componentElement != null)
                                {
                                    componentGroup.Add(componentElement);
                                }
                            }
                            string filename = Path.Combine(ClientPath, m_mergedIniFile);
                            string iniFileKey = m_mergedIniFile.Replace('-', '_');
                            var componentElm = new XElement(ns + "Component",
                                    new XAttribute("Id", iniFileKey),
                                    new XAttribute("Guid", Guid.NewGuid()),
                                    new XElement(ns + "File",
                                        new XAttribute("Id", iniFileKey),
                                        new XAttribute("Source", filename),
                                        new XAttribute("KeyPath", "yes")
                                    )
                            );
                        }
                        doc.Save(wxsSource);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Checks only components flagged CheckMD5 and stops at the first mismatch. A component
        /// without a stored hash passes, see the single-file overload.
        /// </summary>
        bool VerifyMD5(IList<Component> components)
        {
            foreach (Component component in components)
            {
                if (component.CheckMD5)
                {
                    if (!VerifyMD5(component.FullPathFileName, component.MD5HashString))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Only executables, DLLs and cabs are checked; other components pass. The default
        /// cancelCRLCheck of true is passed as validateCertificate, which asks for full certificate
        /// validation in both verifiers. An exception from either check is logged and counts as
        /// failure.
        /// </summary>
        bool VerifySignature(IList<Component> components, bool cancelCRLCheck = true)
        {
            bool success = false;
            foreach (Component component in components)
            {
                try
                {
                    if (component.IsExecutable || component.IsDll)
                    {
                        success = VerifySigature(component.FullPathFileName, cancelCRLCheck);
                        Logger.Log(String.Format("Verify digital signature {0} {1}", component.FullPathFileName, success));
                        if (!success)
                        {
                            return false;
                        }
                    }

                    if (component.IsCab)
                    {
                        success = VerifySigatureForCab(component.FullPathFileName, cancelCRLCheck);
                        Logger.Log(String.Format("Verify digital signature {0} {1}", component.FullPathFileName, success));
                        if (!success)
                        {
                            return false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(String.Format("cannot verify signature for {0}, reason: {1}", component.Name, ex.Message));
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Loads the signer certificate of the signed file and builds its chain with time validity
        /// ignored. When validateCertificate is true, it also runs X509Certificate2.Verify, which
        /// uses the default chain policy and so does check time. The file passes only if these
        /// checks succeed and the certificate's simple name is in the accepted publisher list.
        /// </summary>
        bool VerifySigatureForCab(string fileName, bool validateCertificate = true)
        {
            bool success = false;
            bool isMFProduct = false;
            X509Certificate2 cer = null;

            if (!File.Exists(fileName))
            {
                return false;
            }
            cer = new X509Certificate2(fileName);
            X509Chain chain = new X509Chain
            {
                ChainPolicy = { VerificationFlags = X509VerificationFlags.IgnoreNotTimeValid }
            };
            if (chain.Build(cer))
            {
                success = true;

                if (validateCertificate == true)
                {
                    success = cer.Verify();
                }
            }

            //validate if the certificate is issued by a trusted publisher.
            if (success == true)
            {
                isMFProduct = IsMFProduct(cer);
            }
            
            return isMFProduct;
        }

        /// <summary>
        /// Reads the PKCS #7 signature embedded in a PE file and checks it. CheckSignature receives
        /// true, meaning signature only, when validateCertificate is false; otherwise the
        /// certificates are validated as well. Any failure, including a null SignedCms from
        /// GetSignedCmsFromFile, ends in the catch and returns false.
        /// </summary>
        bool VerifySigature(string fileName, bool validateCertificate = true)
        {
            if (!File.Exists(fileName))
            {
                return false;
            }

            try
            {
                SignedCms signedCms = GetSignedCmsFromFile(fileName, validateCertificate);
                signedCms.CheckSignature(validateCertificate == false);
                X509Certificate2Collection collection = new X509Certificate2Collection();
                collection = signedCms.Certificates; 
                if (IsMFProduct(collection))
                {
                    Logger.Log("Completed.Certificate is valid.Certificate issued to Northwind");
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Locates the certificate table through the PE optional header. For this directory the
        /// "RelativeVirtualAddress" field holds a file offset, not a memory address. Skipping 8
        /// bytes passes the WIN_CERTIFICATE header (length, revision and type) to reach the PKCS #7
        /// blob. Example: offset 0x1000 and size 0x500 decode bytes from 0x1008 onward, 0x4F6 of
        /// them.
        /// </summary>
        SignedCms GetSignedCmsFromFile(string fileName, bool validateCertificate)
        {
            SignedCms signedCms = new SignedCms();

            UInt32 rOffset = 0;
            UInt32 certDirSize = 0;

            try
            {
                using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    System.Reflection.PortableExecutable.PEHeader header = new System.Reflection.PortableExecutable.PEHeaders(stream).PEHeader;

                    rOffset = (UInt32)header.CertificateTableDirectory.RelativeVirtualAddress;
                    certDirSize = (UInt32)header.CertificateTableDirectory.Size;

                    // strip out file trailers (used by cert process)
                    byte[] arr = File.ReadAllBytes(fileName).Skip((int)rOffset + 8).Take((int)certDirSize - 10).ToArray();
                    signedCms.Decode(arr);
                    return signedCms;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// True if any certificate in the collection, signer or intermediate, passes the
        /// single-certificate publisher check. A null collection gives false.
        /// </summary>
        bool IsMFProduct(X509Certificate2Collection certs)
        {
            bool isMFProduct = false;
            if (certs != null)
            {
                System.Security.Cryptography.X509Certificates.X509Certificate2Enumerator certificateEnumerator = certs.GetEnumerator();
                while (certificateEnumerator.MoveNext())
                {
                    System.Security.Cryptography.X509Certificates.X509Certificate2 cert = certificateEnumerator.Current;
                    isMFProduct = IsMFProduct(cert);
                    if (isMFProduct)
                    {
                        break;
                    }
                }
            }
            return isMFProduct;
        }

        /// <summary>
        /// Accepts a certificate only when its subject simple name exactly matches,
        /// case-sensitively, one entry of a fixed publisher list. A null certificate gives false.
        /// </summary>
        bool IsMFProduct(X509Certificate2 cert)
        {
            bool isSigned = false;
            if (cert != null)
            {
                switch (cert.GetNameInfo(X509NameType.SimpleName, false))
                {
                    case "Mercury Interactive Corporation":
                        isSigned = true;
                        break;
                    case "Hewlett Packard":
                        isSigned = true;
                        break;
                    case "Hewlett Packard Enterprise Development LP":
                        isSigned = true;
                        break;
                    case "Hewlett Packard Enterprise Company":
                        isSigned = true;
                        break;
                    case "Hewlett Packard Company":
                        isSigned = true;
                        break;
                    case "Hewlett-Packard Company":
                        isSigned = true;
                        break;
                    case "Micro Focus Group Limited":
                        isSigned = true;
                        break;
                    case "OpenText":
                        isSigned = true;
                        break;
                    case "Microsoft Corporation":
                        isSigned = true;
                        break;
                    default:
                        break;
                }
            }
            return isSigned;
        }

        /// <summary>
        /// Registers only the components that ask for it. Progress is set to 100 afterwards, even
        /// when there was nothing to register.
        /// </summary>
        void Register(IList<Component> components)
        {
            foreach (Component component in components)
            {
                if (component.ShouldRegister())
                {
                    UpdateProgress(String.Format("Registering {0}", component.ShortName));
                    component.Register();
                }
            }
            UpdateProgress(100, "Registration complete.");
        }

        /// <summary>
        /// On .NET Framework this demand is checked against Thread.CurrentPrincipal. If that
        /// principal is not in the local Administrators role, a SecurityException is thrown before
        /// the loop runs, and DoStart catches it and returns false.
        /// </summary>
        [PrincipalPermission(SecurityAction.Demand, Role = @"BUILTIN\Administrators")]
        void Setup(IList<Component> components)
        {
            foreach (Component component in components)
            {
                component.Setup();
            }
        }

        /// <summary>
        /// Writes the merged INI, replacing any earlier one, as the concatenation of every
        /// downloaded INI in download order, each section renamed by ReadIniFile with its file's
        /// order number. If the target folder cannot be created, no file is written.
        /// </summary>
        void DownloadAndMergeIniFiles(string mergedIniFileName)
        {
            string mergedIniPath = Path.GetDirectoryName(mergedIniFileName);

            if (!Directory.Exists(mergedIniPath))
            {
                if (!Directory.CreateDirectory(mergedIniPath).Exists)
                {
                    return;
                }
            }

            IList<string> iniFiles = this.DownloadIniFiles();

            StringBuilder content = new StringBuilder();
            // Counts only files that gave content, so numbering stays gap-free. Example: if the
            // second file is missing, the third one's sections get "0002".
            int order = 1;
            foreach (string iniFileName in iniFiles)
            {
                string fileFullName = Path.Combine(ClientPath, iniFileName);
                string iniFileContent = this.ReadIniFile(fileFullName, order);

                if (!string.IsNullOrEmpty(iniFileContent))
                {
                    content.Append(iniFileContent);
                    content.AppendLine();
                    order++;
                }
            }
            File.WriteAllText(mergedIniFileName, content.ToString());
        }

        /// <summary>
        /// Collects INI names in a fixed order: setup cab first, then the extension cab, then each
        /// plug-in cab listed in the text at Parameters.PluginExtFiles. Any cab that yields no INI
        /// is left out.
        /// </summary>
        IList<string> DownloadIniFiles()
        {
            IList<string> iniFileNames = new List<string>();
            string iniFileName = this.DownloadAndExtractIniFile(this.Parameters.SetupFile, this.ServerUrl, this.ClientPath);
            if (!string.IsNullOrEmpty(iniFileName))
            {
                iniFileNames.Add(iniFileName);
            }

            string iniFileExtName = this.DownloadAndExtractIniFile(this.Parameters.SetupExtFile, this.ServerUrl, this.ClientPath);
            if (!string.IsNullOrEmpty(iniFileExtName))
            {
                iniFileNames.Add(iniFileExtName);
            }

            string pluginFiles = HttpHelper.DownloadString(this.Parameters.PluginExtFiles);
            if (!string.IsNullOrEmpty(pluginFiles))
            {
                // The plug-in list is newline-separated. Lines ending in "/" and empty lines are
                // skipped, and a trailing '\r' from CRLF line endings is trimmed before download.
                string[] pluginFileArr = pluginFiles.Split('\n');
                foreach (string pluginFile in pluginFileArr)
                {
                    if (!string.IsNullOrEmpty(pluginFile) && !pluginFile.EndsWith("/"))
                    {
                        // Plug-in cab names are resolved against the plug-in base URL, not against
                        // the server URL.
                        string pluginCabUrl = this.Parameters.PluginExtUrl;
                        string pluginIniFilename = DownloadAndExtractIniFile(pluginFile.TrimEnd('\r', '\n'), pluginCabUrl, this.ClientPath);
                        if (!string.IsNullOrEmpty(pluginIniFilename))
                        {
                            iniFileNames.Add(pluginIniFilename);
                        }
                    }
                }
            }

            return iniFileNames;
        }
               

        /// <summary>
        /// Returns the name of the INI extracted from the cab, or empty if any step fails. A
        /// relative cab name is joined to serverUrl, and the last URL segment names the local copy.
        /// Example: "bin/Setup.cab" is saved as ClientPath\Setup.cab.
        /// </summary>
        string DownloadAndExtractIniFile(string cabUrlName, string serverUrl, string clientPath)
        {
            Logger.LogFormat("Download {0}", cabUrlName);

            string iniFileName = string.Empty;
            try
            {
                string fileUrl;
                if (!Utility.IsAbsoluteUrl(cabUrlName))
                {
                    fileUrl = Utility.CombineUrl(serverUrl, cabUrlName);
                }
                else
                {
                    fileUrl = cabUrlName;
                }

                Uri uri;
                Uri.TryCreate(fileUrl, UriKind.Absolute, out uri);
                if (uri != null)
                {
                    string[] names = uri.Segments;
                    string filename = names[names.Length - 1];
                    string downloadedCabFile = Path.Combine(clientPath, filename);

                    try
                    {
                        // A failed download is logged but not rethrown, so a copy of the cab left
                        // in clientPath by an earlier run is still extracted below.
                        HttpHelper.DownloadFile(fileUrl, downloadedCabFile);
                    }
                    catch (Exception)
                    {
                        Logger.Log(string.Format("Cannot download {0}", fileUrl));
                    }

                    if (File.Exists(downloadedCabFile))
                    {
                        iniFileName = ExtractCabFile(downloadedCabFile, clientPath);
                        Logger.LogFormat("extraceted file: {0}", iniFileName);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogFormat("download url:{0}, clientPath:{1} failed", serverUrl, clientPath);
                Logger.LogException(ex);
            }
            return iniFileName;
        }

        string ExtractCabFile(string cabFile, string outputPath)
        {            
            return CabUtility.Extract(cabFile, outputPath);
        }

        //Unpacks all files of the cab into the output directory.
        void ExtractCabFile2(string cabFile, string outputPath)
        {
            // Unlike ExtractCabFile, which returns one extracted name through CabUtility, this
            // unpacks every file in the cab and returns nothing.
            Microsoft.Deployment.Compression.Cab.CabInfo cab = new Microsoft.Deployment.Compression.Cab.CabInfo(cabFile);
            cab.Unpack(outputPath);
        }

        public void ExtractFileAsync(string localFileFullPath)
        {
            return;
        }

        /// <summary>
        /// True when the name has at least one backslash. Example: "bin\a.dll" splits into two
        /// parts and gives true, while "a.dll" gives false.
        /// </summary>
        bool NameContainsDirectory(string name)
        {
            string[] path = name.Split('\\');
            if (path.Length <= 1)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the file's non-empty sections as INI text, each name prefixed with the order
        /// number padded to four digits. Example: order 2 turns section "Client" into "0002Client",
        /// which keeps same-named sections from different files apart in the merged file. A null,
        /// empty or missing file name gives empty text.
        /// </summary>
        string ReadIniFile(string fileName, int fileOrder)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return string.Empty;
            }


            Logger.LogFormat("append ini file {0}", fileName);

            if (!File.Exists(fileName))
            {
                Logger.LogFormat("file: {0} does not exist", fileName);
                return string.Empty;
            }

            IniFile iniFile = new IniFile(fileName);
            IList<Section> sections = iniFile.Sections;

            StringBuilder contents = new StringBuilder();
            foreach (Section section in sections)
            {
                if (section.Data.Count > 0)
                {
                    section.Name = fileOrder.ToString("D4") + section.Name;
                    contents.Append(section.ToString());
                    contents.AppendLine();
                }
            }
            iniFile.Close();
            return contents.ToString();
        }

        /// <summary>
        /// A missing file fails, while an empty expected hash passes with only a log entry. The
        /// hash text is converted to bytes with Utility.StringToByteArray and compared with the
        /// computed MD5 digest.
        /// </summary>
        bool VerifyMD5(string fullPathFileName, string hashString)
        {
            if (!File.Exists(fullPathFileName))
            {
                return false;
            }

            try
            {
                if (string.IsNullOrEmpty(hashString))
                {
                    Logger.Log(String.Format("Cannot find checksum file for {0}", fullPathFileName));
                    return true;
                }

                byte[] calculatedChecksum;
                byte[] downloadedChecksum = Utility.StringToByteArray(hashString);

                using (var md5 = MD5.Create())
                {
                    // File.Open with only FileMode.Open asks for read-write access with no
                    // sharing, so a read-only or locked file ends in the catch below and fails
                    // verification.
                    using (var stream = File.Open(fullPathFileName, FileMode.Open))
                    {
                        calculatedChecksum = md5.ComputeHash(stream);
                    }
                }

                return Utility.IsEqual(downloadedChecksum, calculatedChecksum);
            }
            catch (Exception ex)
            {
                Logger.Log("Verify file failed");
                Logger.LogException(ex);

                return false;
            }
        }

        /// <summary>
        /// Sets a progress value with an optional description. It does nothing until
        /// SetProgressReporter has supplied a reporter.
        /// </summary>
        void UpdateProgress(int value, string description = null)
        {
            if (m_progressImp != null)
            {
                m_progressImp.SetProgress(value, description);
            }
        }

        void UpdateProgress(string description)
        {
            if (m_progressImp != null)
            {
                m_progressImp.SetDescription(description);
            }
        }

        void ReportError(string msg)
        {
        }

        /// <summary>
        /// Supplies the reporter used by UpdateProgress and by the component event handlers. It
        /// should be set before DoStart runs, because the event handlers assume it is present.
        /// </summary>
        public void SetProgressReporter(IProgress progressImp)
        {
            m_progressImp = progressImp;
        }
    }
}
