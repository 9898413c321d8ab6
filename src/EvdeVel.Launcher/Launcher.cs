/*
 * Prepares and starts either a desktop client or a site-administration tool for a server URL, with
 * an optional single sign-on step first. InitiateLaunch reads the singleton LauncherOption and may
 * relaunch itself elevated. It then probes the server through SLMHelper; when sign-on applies, it
 * shows a modal login form whose static events report back to the Launcher, and the cookies from a
 * successful login are written to a temp file. PrepareLaunch has the spider host deploy files, and
 * when the host reports ready with the matching LaunchId, a command line is built into one of two
 * Process objects and DoLaunch starts it. Link handling, MSI installs and Start menu shortcuts are
 * separate entry points; protocol links go to a native library loaded from resource bytes, and a
 * nonzero result from it stops the launch.
 */
using EvdeVel.Common;
using EvdeVel.Spider;
using System;
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;
using System.Text;
using System.Windows.Forms;
using IWshRuntimeLibrary;
using System.Runtime.InteropServices;
using Microsoft.WinAny.Interop;
using DWORD = System.UInt32;
using HRESULT = System.UInt32;
using URLOSTRM_OPTIONFLAG = System.UInt32;

namespace EvdeVel.Launcher
{
    /// <summary>
    /// One instance carries a launch through its steps: the LaunchId, flags and cookies set during
    /// InitiateLaunch are read later by the ready callback and the command-line builders, so
    /// starting a second launch on the same instance overwrites them.
    /// </summary>
    public class Launcher
    {
        /// <summary>
        /// Fixed name, so every password-reset link appends to the same file in the temp subfolder.
        /// </summary>
        private const string GOTO_URL_FILE_NAME = "GoTo_Url.txt";
        private const int INTERNET_OPTION_END_BROWSER_SESSION = 42;

        /// <summary>
        /// IsSSOAuthNeeded must run before DoSSOAuthentication, because the probe inside it creates
        /// the authenticator that the login step uses.
        /// </summary>
        private SLMHelper m_slmHelper;
        
        /// <summary>
        /// constructor
        /// </summary>
        public Launcher()
        {
            // File names start out relative; the command-line initializers replace them with a
            // path under the deployment folder.
            m_pelrobexClientProcess = new Process();
            m_pelrobexClientProcess.StartInfo.FileName = "PELROBEX-Client.exe";
            
            m_siteAdminProcess = new Process();
            m_siteAdminProcess.StartInfo.FileName = "SiteAdmin.exe";

            m_slmHelper = new SLMHelper();
            // Assigned to the field rather than the property, so neither process gets a working
            // directory until ExecutingFolder is assigned, as OnSpiderReady does.
            m_executingFolder = Environment.ExpandEnvironmentVariables(LauncherOption.Instance().DefaultClientPath);            

            IsUIMode = false;
            IsSSOAuthenticated = false;
            IsSSOServer = false;
        }

        #region Event
        /// <summary>
        /// Raised by Restart after it tries to start the elevated copy, whether or not that start
        /// worked, to signal that this process should end.
        /// </summary>
        public event EventHandler<EventArgs> ExitRequested;

        #endregion
        #region Properties
        /// <summary>
        /// Random value chosen by InitiateLaunch; OnSpiderReady acts only on a spider reporting the
        /// same value.
        /// </summary>
        public int LaunchId { get; set; }

        /// <summary>
        /// 是否是UI方式启动
        /// </summary>
        public bool IsUIMode { get; set; }

        /// <summary>
        /// 是否是命令行方式启动
        /// </summary>
        private bool IsCommandLineLaunch { get; set; }

        /// <summary>
        /// SSO验证是否成功
        /// </summary>
        private bool IsSSOAuthenticated { get; set; }

        /// <summary>
        /// SSO验证成功之后得到的cookie
        /// </summary>
        private string SsoCookies { get; set; }

        /// <summary>
        /// 是否启用了SSO
        /// </summary>
        public bool IsSSOServer { get; set; }

        /// <summary>
        /// The process which launches PELROBEX Client
        /// </summary>
        private Process m_pelrobexClientProcess;

        /// <summary>
        /// The process which launches SiteAdmin.exe
        /// </summary>
        private Process m_siteAdminProcess;

        /// <summary>
        /// Must be set before PrepareLaunch, which subscribes to its SpiderReady event and starts
        /// it.
        /// </summary>
        public ISpiderHost SpiderHost { get; set; }

        private string m_executingFolder;

        /// <summary>
        /// executing folder of clients ( for example :C:\ProgramData\PELROBEX Client 12.01.7447.0)
        /// </summary>
        public string ExecutingFolder
        {
            get
            {
                return m_executingFolder;
            }

            // Keeps both processes' working directories in step with the folder; DoLaunch's
            // existence check combines the client's working directory with its file name.
            set
            {
                m_executingFolder = value;
                m_pelrobexClientProcess.StartInfo.WorkingDirectory = this.m_executingFolder;
                m_siteAdminProcess.StartInfo.WorkingDirectory = m_executingFolder;
            }
        }
       
        #endregion

        #region Public Methods

        /// <summary>
        /// Initializes the launch
        /// </summary>
        /// <param name="url">PELROBEX/MITEVEX URL</param>
        /// <returns>true if the launch can continue</returns>
        public bool InitiateLaunch(string url, bool manualLaunch,
            out bool slmExist,
            out bool serverExist,
            out string serverStatus)
        {
            // Random.Next yields a non-negative int below int.MaxValue, so LaunchId is never
            // negative.
            Random r = new Random();
            LaunchId = r.Next();
            slmExist = true;
            serverExist = true;
            serverStatus = string.Empty;

            Logger.LogFormat("Launch {0} id={1} manual={2}",
                url,LaunchId,manualLaunch);

            LauncherOption option = LauncherOption.Instance();
            // A manual launch loads options from the URL itself and records a raw command line, so
            // Restart can pass the same -url argument to an elevated copy.
            if (manualLaunch)
            {
                option.LoadOptions(url);
                option.RawCommandLine = "-url=" + url;
            }

            // initialize command line options
            IsCommandLineLaunch = option.IsCommandline;
            bool restartAsAdmin = false;

            // if need run as admind and launcher is not running admin, restart as admin
            if (option.IsAdministratorRequired && !Utility.IsAdministrator())
            {
                // In unattended mode no prompt is shown and the launch just stops; elevation
                // happens only after the user answers Yes.
                if (!option.UnattendedMode && (MessageBox.Show(Strings.AdminRightRequiredMessage,
                    Strings.AdminRightRequiredCaption,
                    MessageBoxButtons.YesNo) == DialogResult.Yes))
                {
                    // restared as administrator
                    restartAsAdmin = true;
                }
                else
                {
                    // exit by user selection
                    return false;
                }
            }

            // restart if necessary
            if (restartAsAdmin)
            {
                // The elevated copy redoes the whole launch, so this instance returns false and is
                // ended through the exit request Restart raises.
                Restart(restartAsAdmin);
                return false;
            }

            string launchUrl = option.LaunchUrl;
            Logger.Log(string.Format("Initlize Launcher url={0}.", launchUrl));

            // 判断是否是SSO
            if (IsSSOAuthNeeded(launchUrl, out slmExist, out serverExist, out serverStatus))
            {
                // IsSSOAuthNeeded also fills the three out values. It returns true only when the
                // probe answered capable, and on that path both existence flags stay true, so the
                // SLM and server checks below matter only on the classic path.
                IsSSOServer = true;
                // Resets IsSSOAuthenticated and shows a modal form; the handlers registered there
                // set the flag and SsoCookies.
                DoSSOAuthentication();

                // sso not success, unsupported path
                if (!IsSSOAuthenticated)
                {
                    return false;
                }
            }

            // False when loading the sign-on module failed; neither this nor a missing server can
            // go on as a classic launch.
            if (!slmExist)
            {
                return false;
            }

            if (!serverExist)
            {
                return false;
            }

            // sso authenticated
            string cookieFile = string.Empty;
            // SsoCookies is set only after a successful SSO login. Classic launches skip the
            // cookie file.
            if (!string.IsNullOrEmpty(SsoCookies))
            {
                // The helper returns the file path without its .sdr extension, or an empty string
                // when writing failed.
                cookieFile = SaveAuthenticationCookies(SsoCookies);
                // Both the raw cookie text and the file path are stored, under keys that differ
                // only in case.
                option.AddOption("cookies",
                    SsoCookies);
                Logger.Log(string.Format("Save cookie to {0}.",
                    cookieFile));
                option.AddOption("Cookies", cookieFile);
            }

            return true;
        }

        /// <summary>
        /// Initiates the launch and, when it can go on, has the spider host deploy the client; the
        /// client is started when the host reports its spider ready. On failure,
        /// errorIsPELROBEXAddress tells that the server answered as a PELROBEX server, and
        /// errorMessage holds the server's status.
        /// </summary>
        public bool PrepareLaunch(string url, bool manualLaunch, out bool errorIsPELROBEXAddress, out string errorMessage)
        {
            bool slmExist;
            // errorIsPELROBEXAddress receives InitiateLaunch's serverExist value, and slmExist is
            // discarded.
            bool succeed = InitiateLaunch(url, manualLaunch, out slmExist, out errorIsPELROBEXAddress, out errorMessage);
            if (succeed)
            {
                // Removing before adding keeps a single subscription when PrepareLaunch runs more
                // than once on this instance.
                SpiderHost.SpiderReady -= OnSpiderHostReady;
                SpiderHost.SpiderReady += OnSpiderHostReady;
                // The client is started from the SpiderReady handler, so a true return means only
                // that the spider was started, not that the client is running.
                SpiderHost.StartSpider();
            }
            return succeed;
        }

        /// <summary>
        /// Takes the spider from the host's Spider property rather than from the event arguments.
        /// </summary>
        private void OnSpiderHostReady(object sender, MessageEventArgs e)
        {
            OnSpiderReady(SpiderHost.Spider);
        }

        public void OnSpiderReady(ISpider spider)
        {
            Logger.LogFormat("Launcher OnSpiderReady launch id {0}, spider's id {1}",
                LaunchId, spider.LaunchId);
            
            // A report from an earlier launch carries a different LaunchId and is ignored, as is
            // one whose ContinueLaunch is false.
            if (spider.LaunchId == LaunchId && spider.ContinueLaunch)
            {
                // Setting the property before building the command line points both processes'
                // working directories at the deployed files.
                this.ExecutingFolder = spider.DeploymentLocation;

                //-----------------------
                // Initialize Command Line
                //-----------------------
                InitializeCommandLine(spider);
                
                // 进行Launch

                DoLaunch(spider.Parameters.URL);                
            }            
        }

        /// <summary>
        /// Initializes the command line used to start the client.
        /// </summary>
        private void InitializeCommandLine(ISpider spider)
        {
            // DoLaunch branches on the same IsSiteAdmin flag, so the process it starts is the one
            // prepared here.
            if (LauncherOption.Instance().IsSiteAdmin)
            {
                InitializeSACommandLine(spider);
            }
            else
            {
                InitializePELROBEXClientCommandLine(spider.DeploymentLocation);
            }
        }

        #region install msi and launch
        /// <summary>
        /// Starts whatever the two Process objects are already set up for. This path builds no
        /// command line, so the file name and arguments come from an earlier initialization or from
        /// the constructor.
        /// </summary>
        public bool LaunchMSI(string msi, string url, string clientPath)
        {
            if (!InstallMSI(msi, clientPath))
            {
                return false;
            }

            return DoLaunch(url);
        }

        public bool InstallMSI(string msi, string clientPath)
        {
            if (string.IsNullOrEmpty(msi))
            {
                return false;
            }

            if (string.IsNullOrEmpty(clientPath))
            {
                return false;
            }

            if (!Directory.Exists(clientPath))
            {
                // Created because it becomes msiexec's working directory.
                Directory.CreateDirectory(clientPath);
            }

            try
            {
                string exe = Path.Combine(Environment.SystemDirectory, "msiexec.exe");
                string command = string.Format("/i \"{0}\"", msi);
                Logger.Log(string.Format("{0}, commandline{1}", exe, command));
                // Waits up to int.MaxValue milliseconds, roughly 24.8 days, so the call blocks
                // until msiexec exits; only exit code 0 counts as success.
                int result = Utility.RunExeAndWait(exe, clientPath, command, int.MaxValue);
                Logger.Log(string.Format("msiexec result {0}", result));
                return result == 0;
            }
            catch (Exception e)
            {
                Logger.Log(string.Format("Install MSI failed: {0}", e.Message));
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Initializes the PELROBEXClient command line.
        /// </summary>
        private void InitializePELROBEXClientCommandLine(string deploymentLocation)
        {
            // Reassigned here so the working directories match deploymentLocation whichever caller
            // passes it.
            ExecutingFolder = deploymentLocation;
            LauncherOption option = LauncherOption.Instance();

            SpiderParameters parameters = option.SpiderParameters;

            string invariantServerUrl = Utility.GetInvariantServerUrl(option.LaunchUrl);
            string clientPath = ExecutingFolder;
            string additionalParams = parameters.AdditionalParams;
            string cookies = parameters.Cookies;

            StringBuilder sbAddParam = new StringBuilder();
            // Each value is escaped for its surrounding quotes. The client path serves both as the
            // first value and, with the exe name added, as the configuration file, and the
            // additional parameters always get '&embedclient=false' appended, so that value is
            // never empty.
            string commandLine = string.Format("TDtesttypes=\"{0}\" ConfigurationFile=\"{1}\"" +
                    "  PrivatePath=\"3rdParty\"  URL=\"{2}\" AdditionalParams=\"{3}\"",
                    EscapeArgumentValue(clientPath),
                    EscapeArgumentValue(clientPath + "\\PELROBEX-Client.exe"),
                    EscapeArgumentValue(invariantServerUrl),
                    EscapeArgumentValue(additionalParams + "&embedclient=false"));

            sbAddParam.Append(commandLine);
            // The spider's cookie value is passed as sdr unchanged apart from escaping, and only
            // when it is non-empty.
            if (!string.IsNullOrEmpty(cookies))
            {                
                sbAddParam.Append(" sdr=\"" + EscapeArgumentValue(cookies) + "\"");
            }

            // The builder already holds the formatted command line, so this block always runs.
            if (sbAddParam.Length != 0)
            {
                // 取出原始参数
                string originalArguments = m_pelrobexClientProcess.StartInfo.Arguments;
                Logger.Log(string.Format("Additional commnad line: {0}.", sbAddParam.ToString()));
                // Appends to any arguments already on the process, so calling this method twice
                // repeats the parameters.
                originalArguments += sbAddParam.ToString();

                //重新设置参数
                m_pelrobexClientProcess.StartInfo.UseShellExecute = false;
                // Path.Combine returns its second argument when that argument is rooted, so on a
                // repeated call the already absolute name stays as it is.
                m_pelrobexClientProcess.StartInfo.FileName = System.IO.Path.Combine(deploymentLocation, m_pelrobexClientProcess.StartInfo.FileName);
                m_pelrobexClientProcess.StartInfo.Arguments = originalArguments;
            }           
        }

        /// <summary>
        /// Builds the site admin arguments from the server URL, the deployment folder, the spider's
        /// site admin settings and an optional cookie file, then points the process at the copy of
        /// SiteAdmin.exe in the deployment folder.
        /// </summary>
        private void InitializeSACommandLine(ISpider spider)
        {
            LauncherOption option = LauncherOption.Instance();

            // Admin client info
            // registered links/additional params
            string registeredLinks = string.Empty;
            string additionalParams = string.Empty;
            StringBuilder sbAddParam = new StringBuilder();
            var siteAdminParameters = spider.SiteAdminParameters;
            if (siteAdminParameters != null)
            {
                foreach (var config in siteAdminParameters)
                {
                    // Keys are compared case-sensitively and other keys are ignored; the two
                    // options are appended in the order the collection enumerates them.
                    if (config.Key.Equals("AdditionalParams"))
                    {
                        additionalParams = config.Value;
                        sbAddParam.Append(" -AdditionalParams=\"" + EscapeArgumentValue(additionalParams) + "\"");                        
                    }

                    if (config.Key.Equals("RegisteredLinks"))
                    {
                        registeredLinks = config.Value;
                        sbAddParam.Append(" -RegisteredLinks=\"" + EscapeArgumentValue(registeredLinks) + "\"");                        
                    }
                }
            }

            // 取出原始参数
            string originalarg = m_siteAdminProcess.StartInfo.Arguments;
            // For invariant URL U, folder D and additional params A this appends ' -url="U"
            // -clientpath="D" -AdditionalParams="A"' to any arguments the process already holds.
            originalarg += " -url=\"" + EscapeArgumentValue(Utility.GetInvariantServerUrl(option.LaunchUrl)) + "\" -clientpath=\"" + EscapeArgumentValue(spider.DeploymentLocation) + "\"" + sbAddParam.ToString();

            // 添加cookie参数
            string cookieFilePath = option.SpiderParameters.Cookies;
            if (!string.IsNullOrEmpty(cookieFilePath))
            {
                // .sdr is the extension SaveAuthenticationCookies gives the file it writes; the
                // path it returns leaves that extension off.
                originalarg += " -cookiefile=\"" + EscapeArgumentValue(cookieFilePath + ".sdr") + "\"";                
            }

            m_siteAdminProcess.StartInfo.Arguments = originalarg;
            m_siteAdminProcess.StartInfo.UseShellExecute = false;
            // UseShellExecute is off, so Start runs this combined path directly with the arguments
            // built above.
            m_siteAdminProcess.StartInfo.FileName = System.IO.Path.Combine(spider.DeploymentLocation, m_siteAdminProcess.StartInfo.FileName);            
        }

        /// <summary>
        /// escapes a value that is placed between double quotes on a command line
        /// </summary>
        private static string EscapeArgumentValue(string value)
        {
            // Null or empty yields an empty string, which appears on the command line as "".
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            // Follows the backslash and quote rules that the Microsoft C runtime and
            // CommandLineToArgvW use when splitting a command line.
            StringBuilder sb = new StringBuilder(value.Length);
            // Counts a run of backslashes without writing it, because how many to emit depends on
            // the character that follows.
            int backslashes = 0;
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }

                if (c == '"')
                {
                    // Before a quote, a run of n backslashes becomes 2n+1: 2n stand for the n
                    // literal backslashes and the last one escapes the quote. For example, x\"
                    // becomes x\\\".
                    sb.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    // Backslashes before any other character are literal to the parser, so they
                    // are copied unchanged: C:\a stays C:\a.
                    sb.Append('\\', backslashes);
                }

                sb.Append(c);
                backslashes = 0;
            }

            // A trailing run is doubled so it cannot escape the closing quote placed after the
            // value: C:\dir\ becomes C:\dir\\.
            sb.Append('\\', backslashes * 2);
            return sb.ToString();
        }

        /// <summary>
        /// 检测是否需要进行SSO身份验证
        /// </summary>
        /// <returns>返回true，表示启用SSO；false表示启用classic</returns>
        public bool IsSSOAuthNeeded(string url,
            out bool slmExist,
            out bool serverExist,
            out string serverStatus)
        {
            // The defaults report both present and no status; only the probe or the catch below
            // changes them.
            slmExist = true;
            serverExist = true;
            serverStatus = string.Empty;

            Logger.LogFormat("IsSSOAuthentication start.");
            try
            {
                // serverExist and serverStatus come straight from the probe. A false answer may
                // mean a classic server or an invalid one, and the caller tells them apart by
                // serverExist.
                if (m_slmHelper.IsSLMApplicable(url, 
                    out serverExist,
                    out serverStatus))
                {
                    Logger.Log(string.Format("SLM capable = true for url {0}", url));
                    return true; // SLM
                }
                else
                {
                    Logger.Log(string.Format("SLM not capable for this server：{0}", url));
                    return false;// classic
                }
            }
            catch (FileNotFoundException e)
            {
                // A FileNotFoundException naming the sign-on module means its assembly could not
                // be loaded, and only that case sets slmExist false. Other missing files fall back
                // to classic, and other exception types are not caught here.
                if (e.Message.Contains("SharedLoginModule"))
                {
                    slmExist = false;
                }

                return false;
            }
        }

        /// <summary>
        /// 执行SSO验证
        /// </summary>
        public void DoSSOAuthentication()
        {
            Logger.LogFormat("Starting SLM authentication");
            // Cleared first so a result left over from an earlier attempt cannot count for this
            // one.
            IsSSOAuthenticated = false;

            // The SLMHelper events are static, so these handlers are held on the type rather than
            // on m_slmHelper. They must be attached before the form is shown, because they are the
            // only way the outcome reaches this class.
            RegisterEvents();

            // Relies on the authenticator that IsSLMApplicable created during IsSSOAuthNeeded.
            m_slmHelper.DoAuthenticatedWithSSO();

            Logger.LogFormat("Complete SLM authentication.");
        }

        /// <summary>
        /// raised when slm form authenticated correctly
        /// </summary>
        private void OnSLMAuthenticated(object sender,
            AuthenticatedEventArgs e)
        {
            // The cookies kept here are what InitiateLaunch writes to the cookie file and stores
            // as options.
            this.IsSSOAuthenticated = true;
            Logger.Log("SLM authenticated.");
            this.SsoCookies = e.Cookies;
        }

        /// <summary>
        /// raised when slm form closed
        /// not sure when authentication form closed by user,if we need do interrupt launching
        /// </summary>
        private void OnSLMHelperFormClosed(object sender, 
            SlmFormClosedEventArgs e)
        {
            // After a successful login nothing is undone here, so both handlers stay subscribed;
            // after a failed one the flag is cleared and both handlers are removed.
            if (e.IsAuthenticated)
            {
                Logger.Log("SLM form closed and authenticated = true.");
            }
            else
            {
                Logger.Log("SLM form closed without authenticated = false.");
                this.IsSSOAuthenticated = false;
                UnRegisterEvents();
            }
        }

        #endregion

        /// <summary>
        /// launch the client
        /// </summary>
        /// <returns>true, if successful; false, otherwise</returns>
        public bool DoLaunch(string url)
        {
            // BeforeLaunch runs first because it sets the user agent, copies the site admin files
            // and sets the compatibility variable that the started process inherits.
            BeforeLaunch(url);

            Logger.Log("Do launch.");
            try
            {
                if (!LauncherOption.Instance().IsSiteAdmin)
                {
                    // PELROBEX 
                    Logger.Log("Starting PELROBEX Client.");
                    Logger.Log(string.Format("Command line:{0}", m_pelrobexClientProcess.StartInfo.Arguments));
                    // After InitializePELROBEXClientCommandLine the file name is absolute, so
                    // Path.Combine returns it and the working directory plays no part; with the
                    // constructor's relative name the check looks in the working directory.
                    if (!File.Exists(Path.Combine(this.m_pelrobexClientProcess.StartInfo.WorkingDirectory,
                        this.m_pelrobexClientProcess.StartInfo.FileName)))
                    {
                        MessageBox.Show(string.Format(Strings.LaunchFileNotFound, this.m_pelrobexClientProcess.StartInfo.FileName),
                            "Error");
                        // The site admin branch has no such check; a missing file there surfaces
                        // as an exception from Start, which the catch below logs.
                        return false;
                    }
                    m_pelrobexClientProcess.Start();
                    Logger.Log("PELROBEX Client started.");                    
               }
               else
               {
                   // SiteAdmin
                    Logger.Log("Starting Site Admin.");
                    Logger.Log(string.Format("Command line:{0}", m_siteAdminProcess.StartInfo.Arguments));

                    m_siteAdminProcess.Start();

                    Logger.Log("Site Admin started.");
                }

                // Runs only after a successful start; an exception from it is also caught below
                // and turns the result to false even though the process was started.
                AfterLaunch(url);
            }
            catch (Exception e)
            {
                Logger.LogException(e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 启动客户端之前调用
        /// </summary>
        private void BeforeLaunch(string url)
        {
            Logger.Log("Before launch.");
            #region To handle 'ActiveX opens file security threat'
            string user_agent = "Mozilla / 5.0(Windows NT 10.0; WOW64; Trident / 7.0; rv: 11.0) like Gecko";
            // Passes the string and its length with no reserved value; the user agent option
            // applies to URL moniker requests made by this process.
            NativeMethods.UrlMkSetSessionOption(
                NativeMethods.URLMON_OPTION_USERAGENT, user_agent, user_agent.Length, 0); //Set IE user Agent

            Logger.Log(string.Format("replace SLM User Agent with {0}", user_agent));

            // 拷贝SiteAdmin和common到内部单独路径中
            if (LauncherOption.Instance().IsSiteAdmin)
            {
                // The site admin tool and the two libraries it needs are copied from the
                // launcher's folder into the deployment folder, replacing older copies.
                CopyFileToLaunchFolder("SiteAdmin.exe", true);
                CopyFileToLaunchFolder("EvdeVel.Common.dll", true);
                CopyFileToLaunchFolder("CredentialManager.dll", true);
            }

            // enable GDI scaling on Window 10 TH2
            UpdateEnvironmentForGdiScaling();

            #endregion
        }

        /// <summary>
        /// With overwrite false an existing target is kept; once that check has passed, the copy
        /// itself always overwrites.
        /// </summary>
        private void CopyFileToLaunchFolder(string fileName, bool overwrite = true)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }

            // SiteAdmin和dll都在launcher所在文件夹下
            string sourcePath = Path.Combine(Utility.GetCurrentDirectory(), fileName);

            // SiteAdmin和dll都要拷贝到Launch目录下
            string saPath = Path.Combine(this.ExecutingFolder, fileName);

            try
            {
                // 如果需要覆盖或目标文件不存在
                if (overwrite || !File.Exists(saPath))
                    File.Copy(sourcePath, saPath, true);
            }
            catch (Exception e)
            {
                // Copy failures are only logged, so the launch goes on with whatever files the
                // folder already holds.
                Logger.Log(string.Format("Copy SiteAdmin files failed: {0} {1}",
                    fileName, e.Message));
            }
        }

        private void AfterLaunch(string url)
        {
            Logger.Log("After launch.");

            // Records the folder the URL was launched from in the shared configuration.
            Configuration.Instance().AddOrUpdateUrl(url,
                this.ExecutingFolder);

            try
            {
                RegistryUtility.TurnOnTDLink();
            }
            catch (Exception e)
            {
                // A failure to turn on the links does not fail the launch; it goes only to the
                // debugger output.
                NativeMethods.OutputDebugStringA(
                    string.Format("fail to turn on Launch/TD links: {0}", e.Message));
            }
        }
        
        /// <summary>
        /// restart launcher
        /// </summary>
        /// <param name="admin">true, restart as adminited</param>
        private void Restart(bool admin)
        {
            Logger.Log("Restart begin");

            // Uses the current executable's path, so the relaunched copy is the same launcher.
            ProcessStartInfo proc = new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName);            
            // Shell execute is required for the runas verb, which asks Windows to start the
            // program elevated through the UAC prompt.
            proc.UseShellExecute = true;

            // runas imitated administartor mode
            if (admin)
            {
                Logger.Log("As Admin");
                proc.Verb = "runas";
            }

            // 原始的是com中的命令行参数，转换的是调度文件的命令行参数
            LauncherOption option = LauncherOption.Instance();
            // A manual launch stored '-url=' plus its URL here, so in that case both branches pass
            // an argument of the same form.
            string cmdLine = option.RawCommandLine;
            if (!string.IsNullOrEmpty(cmdLine))
            {
                proc.Arguments = cmdLine;
            }
            else
            {
                proc.Arguments = "-url=" + option.LaunchUrl;
            }

            try
            {
                Process.Start(proc);
                Logger.Log("Restart done.");
            }
            catch(Exception e)
            {
                Logger.LogFormat("Restart Launcher failed: {0}",e.Message);
            }

            Logger.Log("Current Launcher exiting.");
            // Raised even when Process.Start threw, so this instance ends either way.
            ExitRequested?.Invoke(this,new EventArgs());
        }

        /// <summary>
        /// process as td link, send command to running td by IPC channels
        /// </summary>
        /// <param name="option">command line option instance</param>
        /// <returns>true if need launch</returns>
        public static bool ProcessLink(LauncherOption option)
        {
            // A nonzero result from the native command means a running instance took the link, so
            // no new launch is needed.
            if (option.IsTDLink)
            {
                if (TDProtocolStart.Start(option.TDLink) != 0)
                {                    
                    // 处理TD协议，如果发现有合适的TD启动了则退出程序
                    Logger.Log("start TD protocol, found matched server.", LogLevel.Info);
                    return false;
                }
                // 如果没有匹配的TD则启动

                Logger.Log("TD protocol found no matched server, do launch.", LogLevel.Info);
            }

            if (option.IsPasswordResetLink)
            {
                // Password-reset links only leave their target URL in the temp file; the launch
                // still goes on.
                SaveGoToUrl(option.GoToUrl);
            }

            return true;
        }

        #region event 

        /// <summary>
        /// Called before each login form is shown; UnRegisterEvents undoes it only on a failed
        /// close.
        /// </summary>
        private void RegisterEvents()
        {
            SLMHelper.Authenticated += OnSLMAuthenticated;
            SLMHelper.FormClosed += OnSLMHelperFormClosed;
        }

        private void UnRegisterEvents()
        {
            SLMHelper.Authenticated -= OnSLMAuthenticated;
            SLMHelper.FormClosed -= OnSLMHelperFormClosed;

        }

        #endregion

        #region helpers

        /// <summary>
        /// make sure gdi snaling works on Window 10 Creator update
        /// </summary>
        private void UpdateEnvironmentForGdiScaling()
        {
            try
            {
                if (LauncherOption.Instance().EnablePELROBEXClientGdiScaling)
                {
                    Logger.Log("try enable gidscaling for PELROBEX Client");
                    // Only Windows builds 10.0.15063 and later get the variable; earlier ones are
                    // left unchanged.
                    if (Environment.OSVersion.Version >= new System.Version("10.0.15063"))
                    {
                        Logger.Log("window 10 creators update detected");
                        // Set on this process's environment, so processes started afterwards
                        // inherit these compatibility settings; nothing here clears the variable
                        // later.
                        Environment.SetEnvironmentVariable("__COMPAT_LAYER", "GdiDPIScaling DPIUnaware");
                        Logger.Log("Environment variable set");
                    }
                }
                else
                {
                    Logger.Log("gidscaling option is not set");
                }
            }
            catch (Exception ex)
            {
                Logger.Log("update PELROBEX-Client.exe.manifest for gdiscalling failed");
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// create cookie file for client to read
        /// </summary>
        private static string SaveAuthenticationCookies(string cookies)
        {
            // A fixed subfolder of the user's temp folder, shared with SaveGoToUrl.
            string cookiePath = System.IO.Path.GetTempPath() + "TD_80";
            try
            {
                if (!Directory.Exists(cookiePath))
                {
                    Directory.CreateDirectory(cookiePath);
                }

                // A new GUID name for each call keeps logins from sharing a file; the returned
                // path lacks the .sdr extension added on the next line.
                string sourceFile = cookiePath + Utility.DIR_SEPARATOR + Guid.NewGuid().ToString();
                using (System.IO.StreamWriter file = System.IO.File.AppendText(sourceFile + ".sdr"))
                {
                    file.WriteLine(cookies);
                }
                return sourceFile;
            }
            catch (Exception e)
            {
                Logger.Log("fail to save cookie file");
                Logger.Log(string.Format("cookie file:{0}", cookiePath));
                Logger.LogException(e);
            }

            // An empty result tells the caller that no file was written.
            return string.Empty;
        }

        /// <summary>
        /// create file for reset password
        /// </summary>
        /// <param name="gotoUrl"></param>
        private static void SaveGoToUrl(string gotoUrl)
        {
            // There is no try block here, so a failure to create the folder or write the file
            // reaches ProcessLink's caller.
            string cookiePath = System.IO.Path.GetTempPath() + "TD_80";
            if (!Directory.Exists(cookiePath))
            {
                Directory.CreateDirectory(cookiePath);
            }

            string sourceFile = cookiePath + Utility.DIR_SEPARATOR +
                GOTO_URL_FILE_NAME;
            // AppendText adds one line per call, so the file gains a line with every
            // password-reset link.
            using (System.IO.StreamWriter file = System.IO.File.AppendText(sourceFile))
            {
                file.WriteLine(gotoUrl);
            }            
        }

        /// <summary>
        /// compare logic is based on MAJOR.MINOR.BUILD
        /// for example 
        ///   12.1.375 != 12.1.100
        ///   12.1.375 == 12.1.375.10
        /// </summary>
        /// <param name="versionstringA">versonStringA</param>
        /// <param name="versionStringB">versionStringB</param>
        /// <returns>if match, return true, other wise, false</returns>
        private bool IsVersionStringMatch(string versionstringA, string versionStringB)
        {
            System.Version versionA;
            System.Version versionB;
            // If either string fails to parse, the result is false. Version.TryParse leaves Build
            // at -1 when only two parts are given, so '12.1' matches '12.1' but not '12.1.0'.
            return System.Version.TryParse(versionstringA, out versionA) &&
                System.Version.TryParse(versionStringB, out versionB) &&
                IsVersionMatch(versionA, versionB);
        }

        /// <summary>
        /// compare logic is based on MAJOR.MINOR.BUILD
        /// for example 
        ///   12.1.375 != 12.1.100
        ///   12.1.375 == 12.1.375.10
        /// </summary>
        /// <param name="versionA">version A</param>
        /// <param name="versionB">version B</param>
        /// <returns>if match, return true, other wise, false</returns>
        private bool IsVersionMatch(Version versionA, Version versionB)
        {
            // Revision is never read, so two versions that differ only in the fourth part always
            // match.
            if (versionA.Major != versionB.Major ||
                versionA.Minor != versionB.Minor ||
                versionA.Build != versionB.Build)
            {
                return false;
            }

            return true;
        }
#endregion

        /// <summary>
        /// create shortcut for the passed url
        /// </summary>
        /// <param name="url">launcher url</param>
        /// <param name="name">shortcut name</param>
        /// <returns>succeeded or failed</returns>
        public static bool CreateStartMenuShortcut(string url, 
            string name, 
            bool alluser = true)
        {
            try
            {
                // MAX_PATH capacity sizes the buffer the shell call writes the folder path into.
                StringBuilder appDataPath = new StringBuilder(NativeMethods.MAX_PATH);

                // start menu folder of all users or of the current user
                if (alluser)
                {
                    NativeMethods.SHGetSpecialFolderPath(IntPtr.Zero, appDataPath,
                        0x16, false); // CSIDL_COMMON_STARTMENU
                }
                else
                {
                    NativeMethods.SHGetSpecialFolderPath(IntPtr.Zero, appDataPath,
                        0x0B, false); // CSIDL_STARTMENU
                }

                string allUserProgram = Path.Combine(Path.Combine(appDataPath.ToString(),"Programs"), "PELROBEX Client Launcher");

                // The launcher's Start menu folder must already exist; this method never creates
                // it and returns false when it is missing.
                if (!Directory.Exists(allUserProgram))
                {
                    return false;
                }

                WshShell shell = new WshShell();

                string shortcutName = GetShortcutName(url, name)+ ".lnk";
                string shortcutPath = Path.Combine(allUserProgram, shortcutName);
                // CreateShortcut returns an object for the path; nothing is written to disk until
                // Save.
                IWshShortcut link = (IWshShortcut)shell.CreateShortcut(shortcutPath);

                //全部用户的话应该是存储在C:\Program Files\PELROBEX Client Launcher下
                //仅当前用户的话，应该是存储在C:\Users\<user>\AppData\Local\PELROBEX Client Launcher下
                string baseFolder = string.Empty;
                if (alluser)
                {
                    // The target and icon are fixed locations under Program Files (x86) or local
                    // app data, not the running executable's path.
                    baseFolder = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
                }
                else
                {
                    baseFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                }

                string appFolder = Path.Combine(baseFolder, Path.Combine("PELROBEX Client Launcher", "PelrobexClientLauncher.exe"));

                // target path
                string iconPath = Path.Combine(baseFolder, Path.Combine("PELROBEX Client Launcher","logo.ico"));

                link.TargetPath = appFolder;
                link.IconLocation = iconPath;
                
                // The shortcut passes the URL in the same -url= form that Restart and manual
                // launches use.
                link.Arguments = "-url=" + url;
                link.Description = string.Format(Strings.ShortcutDescription, url);
                link.Save();

                Logger.Log(string.Format("Create shortcut for launching {0}", url));
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                // Only access denial is handled; other exceptions propagate to the caller.
                Logger.Log(string.Format("Cannot create shortcut for launching {0}, access denied, need run as admin", url));
                return false;
            }
        }

        private static string GetShortcutName(string url, string name)
        {
            if (!string.IsNullOrEmpty(name))
            {
                return name;
            }

            // Without a name, the host and port taken from the URL become the shortcut name.
            return Utility.GetHostPort(url);         
        }

        public delegate void SSODelgate(string cookies);
    }
    #region AuthenticatedEventArgs

    /// <summary>
    /// Carries the cookie text of a successful login from SLMHelper to the Launcher.
    /// </summary>
    public class AuthenticatedEventArgs : EventArgs
    {
        public AuthenticatedEventArgs(string cookies)
        {
            Cookies = cookies;
        }

        public string Cookies { get; }
    }
    #endregion

    #region SlmFormClosedEventArgs

    /// <summary>
    /// Tells FormClosed handlers whether the login had succeeded by the time the form closed.
    /// </summary>
    public class SlmFormClosedEventArgs : EventArgs
    {
        public SlmFormClosedEventArgs(bool isAuthenticated)
        {
            IsAuthenticated = isAuthenticated;
        }

        public bool IsAuthenticated { get; }
    }
    #endregion

    #region SLMHelper
    /// <summary>
    /// Wraps the shared-login library: IsSLMApplicable builds a provider and an authenticator for
    /// the server URL, DoAuthenticatedWithSSO then shows that authenticator's form, and results
    /// leave through two static events.
    /// </summary>
    public class SLMHelper
    {
        /// <summary>
        /// Set by IsSLMApplicable; DoAuthenticatedWithSSO uses m_authenticator without a null
        /// check, so it must follow a probe.
        /// </summary>
        private DRARORO.MITEVEX.SharedLogin.Authentication.AuthenticationProvider m_authProvider;
        private DRARORO.MITEVEX.SharedLogin.Authentication.FormAuthenticator m_authenticator;
        private DRARORO.MITEVEX.SharedLogin.Authentication.AuthenticationForm m_authenticationForm;

        private const string SLMDLL = "SharedLoginModule.dll";
        /// <summary>
        /// Relative path set on the authenticator as its validation URL before the form is created.
        /// </summary>
        private static string AUTHENTICATION_VALIDATION_URL = "qcservlet?method=ServerVersion";

        /// <summary>
        /// raised when authenticated
        /// </summary>
        public static event EventHandler<AuthenticatedEventArgs> Authenticated;

        /// <summary>
        /// raised when slm form closed (if closed without login or was not closed)
        /// </summary>
        public static event EventHandler<SlmFormClosedEventArgs> FormClosed;

        public SLMHelper()
        {

        }

        #region Properties

        /// <summary>
        /// True if the user is authenticated with SSO.
        /// False if the user is not authenticated with SSO.
        /// </summary>
        public bool IsAuthenticated { get; set; }
        #endregion

        #region SLM

        /// <summary>
        /// 检查是否支持SLM
        /// </summary>
        public bool IsSLMApplicable(string serverUrl,
            out bool serverExist,
            out string serverStatus)
        {
            serverExist = true;
            serverStatus = string.Empty;
            Logger.Log(string.Format("Check is SLM capable for {0}.",
                serverUrl));
            try
            {
                // 创建Authenticate
                m_authProvider = new
                   DRARORO.MITEVEX.SharedLogin.Authentication.AuthenticationProvider();
                Logger.Log("Auth Provider created.");

                // 创建authenticator
                string url = ProcessIdpId(serverUrl);                
                // The URL passed on carries any idpId argument added by ProcessIdpId.
                m_authenticator = m_authProvider.CreateFormAuthenticator(url);
                Logger.Log("Authenticator created.");

                // The library decides whether the server supports shared login.
                return m_authenticator.IsSLMApplicable2();
            }
            catch(DRARORO.MITEVEX.SharedLogin.InvalidPELROBEXUrlException e)
            {
                // An invalid-URL error marks the server absent and keeps the library's message for
                // the caller; any other exception is only logged and leaves serverExist true.
                serverExist = false;
                serverStatus = e.Message;

                Logger.LogFormat("PELROBEX Server detect error: {0}", e.Message);
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }

            return false;
        }

        /// <summary>
        /// SSO authentication
        /// </summary>
        public void DoAuthenticatedWithSSO()
        {
            Logger.Log("SLM DoAuthenticatedWithSSO.");
            // 添加验证url
            m_authenticator.AuthenticationValidationUrl = AUTHENTICATION_VALIDATION_URL;

            //The Launcher must listen for the Authenticator's Authenticated event to detect authentication success.
            m_authenticator.Authenticated += this.OnAuthenticated;

            // Subscribe to the Authentication Form's FormClosed event to detect authentication failure.
            // 获取验证form
            m_authenticationForm = m_authenticator.GetAuthenticationForm();

            // Subscribed before ShowDialog so the close is always seen; each handler removes
            // itself when it runs.
            m_authenticationForm.FormClosed += this.OnFormClosed;

            // The form must be shown modally to avoid calling DoLaunch or subsequent behavior before authentication completes.
            // 展示验证form，弹窗建议使用此方式
            Logger.Log("Show Authentication Form.");
            // Returns once the form closes, whether the user dismissed it or OnAuthenticated
            // closed it.
            m_authenticationForm.ShowDialog();                        

            Logger.Log("Authentication Form ShowDialog return.");            
        }

        /// <summary>
        /// 验证成功
        /// </summary>
        private void OnAuthenticated(object sender, DRARORO.MITEVEX.SharedLogin.Authentication.AuthenticatedEventArgs args)
        {
            Logger.Log("SLM Authenticated.");
            string cookies = string.Empty;            

            // Unsubscribes first so a repeated Authenticated event cannot run this handler again.
            m_authenticator.Authenticated -= OnAuthenticated;

            // 获取cookies            
            cookies = args.Cookies;

            Logger.Log("Get authentication cookies.");
            // Set before Close, so OnFormClosed, which reads this flag, reports a successful
            // login.
            this.IsAuthenticated = true;

            if (m_authenticationForm!= null)
            {
                m_authenticationForm.Close();
            }

            // The static event is raised with a null sender.
            Authenticated?.Invoke(null, new AuthenticatedEventArgs(cookies));
        }

        /// <summary>
        /// 窗口关闭
        /// </summary>
        private void OnFormClosed(object sender, EventArgs e)
        {
            // Removes itself first; the form is not watched after it has closed.
            m_authenticationForm.FormClosed -= this.OnFormClosed;
            Logger.Log("SLM form close.");
            if (!IsAuthenticated)
            {
                // 如果是手动关闭，则移除监听掌
                // 需要调用前面的函数，给 authenticationForm设置完Cookies和返回值之后再释放事件监听
                m_authenticator.Authenticated -= OnAuthenticated;
            }

            // Raised on every close, and IsAuthenticated tells the Launcher whether to drop its
            // handlers.
            FormClosed?.Invoke(this, new SlmFormClosedEventArgs(IsAuthenticated));
        }

        /// <summary>
        /// 计算最终的url
        /// </summary>
        /// <returns></returns>
        private string ProcessIdpId(string url)
        {
            // Example: with an idpId argument of abc, invariant URL U becomes U?idpId=abc; without
            // one, U is returned unchanged.
            string invariantServerUrl = Utility.GetInvariantServerUrl(url);

            Argument argument = LauncherOption.Instance().Argument;
            string idpId = string.Empty;
            
            // Argument may be null, in which case no idpId is added.
            if (argument != null)
            {
                idpId = argument.GetArg("idpId");
            }

            if (!string.IsNullOrEmpty(idpId))
            {
                invariantServerUrl = invariantServerUrl + "?idpId=" + idpId;
            }

            return invariantServerUrl;
        }
        #endregion
    }
    #endregion

    /// <summary>
    /// Typed accessors for the assembly's Strings resources; each property looks up its key with
    /// the Culture override, and a null culture means the current UI culture.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Strings
    {
        private static System.Resources.ResourceManager resourceMan;

        private static System.Globalization.CultureInfo resourceCulture;

        internal Strings()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // Created on first use and then reused.
                if ((resourceMan == null))
                {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("EvdeVel.Launcher.Strings", typeof(Strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string AdminRightRequiredCaption
        {
            get
            {
                return ResourceManager.GetString("AdminRightRequiredCaption", resourceCulture);
            }
        }

        internal static string AdminRightRequiredMessage
        {
            get
            {
                return ResourceManager.GetString("AdminRightRequiredMessage", resourceCulture);
            }
        }

        internal static string LaunchFileNotFound
        {
            get
            {
                return ResourceManager.GetString("LaunchFileNotFound", resourceCulture);
            }
        }

        internal static string ShortcutDescription
        {
            get
            {
                return ResourceManager.GetString("ShortcutDescription", resourceCulture);
            }
        }

        /// <summary>
        /// Raw bytes of an embedded resource; TDProtocolStart hands them to DynamicNativeLibrary to
        /// load as a native module.
        /// </summary>
        internal static byte[] TDComandProtocolLib
        {
            get
            {
                return ((byte[])(ResourceManager.GetObject("TDComandProtocolLib", resourceCulture)));
            }
        }
    }
    #region TD

    /// <summary>
    /// Winapi selects the platform's default calling convention; with no CharSet given, the string
    /// is marshalled as an ANSI string.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    public delegate int PerformTDCommandLib(string URL);

    /// <summary>
    /// Loads the native module from a byte array rather than from a file; the function pointer is
    /// looked up again on each Attach.
    /// </summary>
    class TDProtocolLibraryWrapper
    {
        DynamicNativeLibrary _dnlTdNativeLibrary = null;
        public PerformTDCommandLib PerformTdCommand = null;

        public TDProtocolLibraryWrapper(byte[] buffer)
        {
            _dnlTdNativeLibrary = new DynamicNativeLibrary(buffer);
        }

        public int Attach(string URL)
        {
            // The export named PerformTDCommandLib is bound to the delegate type declared above,
            // so the native signature must match it.
            PerformTdCommand = (PerformTDCommandLib)_dnlTdNativeLibrary.GetDelegateForFunction("PerformTDCommandLib", typeof(PerformTDCommandLib));

            return PerformTdCommand(URL);
        }
    }

    class TDProtocolStart
    {
        /// <summary>
        /// Each call makes a new wrapper, and so a fresh load of the module from the resource
        /// bytes; the native function's int result is returned unchanged.
        /// </summary>
        public static int Start(string url)
        {
            TDProtocolLibraryWrapper wrapper = new TDProtocolLibraryWrapper(
               Strings.TDComandProtocolLib);

            return wrapper.Attach(url);
        }
    }
#endregion
}
