/*
 * Runs the launcher window. A WPF URL picker sits in an ElementHost above a panel where a separate
 * SpiderHost process draws itself. On load, the picker is filled from LauncherOption and a URL is
 * preselected. Link and command-line runs start the launch at once; otherwise a Go press validates
 * the URL first. StartLaunch makes this form the Launcher's SpiderHost before calling
 * PrepareLaunch. StartSpider opens a pair of named pipes, queues parameter and start messages that
 * are sent when the out pipe reports ready, and then starts the host process. Pipe messages are
 * moved onto the UI thread and drive the panel state, CanLaunch and the closing of the form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Windows.Forms;
using EvdeVel.Launcher;
using EvdeVel.Spider;
using EvdeVel.Common;
using EvdeVel.Forms;
using EvdeVel.Resources;

namespace EvdeVel
{
    public class MainForm : BaseForm, ISpiderHost
    {
        public MainForm(Launcher.Launcher launcher)
        {
            m_launcher = launcher;
            // The restart as administrator closes this window.
            m_launcher.ExitRequested += (sender, e) => Close();
            InitializeComponent();
            // Hidden from the start; its text is later set from spider failure messages.
            m_spiderErrorLabel.Visible = false;

            var icon = Properties.Resources.logo;
            Icon = System.Drawing.Icon.FromHandle(icon.GetHicon());
            ShowMinimizeButton = true;
        }

        private void OnFormLoad(object sender, EventArgs e)
        {
            InitializeUI();
        }

        private void InitializeUI()
        {
            var option = LauncherOption.Instance();

            // The WPF control must exist before the lines below, which use mainControl1.
            CreateMainControl();

            var urls = option.ServerUrls;
            // First() would throw on an empty list, hence the count check.
            if (urls.Count > 0)
            {
                // Groups keep the order in which each key first appears, so the pick is the URL of
                // the first entry. For example, A(t1), B(t2), C(t1) gives the groups {A,C} and
                // {B}, and A is picked.
                var urlElements = from urlElement in urls
                                  group urlElement by urlElement.LastVisit into g
                                  select g.First();
                mainControl1.SelectedValue = urlElements.First().Url;
            }

            mainControl1.ServerUrls = urls;

            mainControl1.GoSelected += OnGOClicked;

            // && binds tighter than ||, so the non-empty LaunchUrl test applies only to
            // IsCommandline. For the two link flags, the only empty check is the one inside
            // StartLaunch.
            if (option.IsTDLink || option.IsLaunchLink || option.IsCommandline && !string.IsNullOrEmpty(option.LaunchUrl))
            {
                mainControl1.SelectedValue = option.LaunchUrl;
                StartLaunch(option.LaunchUrl, false);
            }
            else
                UpdateSpiderPanel(FormState.Normal);
        }

        private void CreateMainControl()
        {
            // The host and the WPF child are built here, not in InitializeComponent, so
            // mainControl1 stays null until the form loads. BeginInit/EndInit and
            // Suspend/ResumeLayout batch the setup into one layout pass.
            elementHost2 = new System.Windows.Forms.Integration.ElementHost();
            mainControl1 = new MainControl();
            mainControl1.BeginInit();
            elementHost2.SuspendLayout();
            SuspendLayout();
            elementHost2.Dock = DockStyle.Fill;
            elementHost2.Location = new System.Drawing.Point(3, 3);
            elementHost2.Name = "elementHost2";
            elementHost2.Size = new System.Drawing.Size(792, 172);
            elementHost2.TabIndex = 1;
            elementHost2.Text = "elementHost2";
            elementHost2.Child = mainControl1;
            m_wpfPanel.Controls.Add(elementHost2);

            mainControl1.EndInit();
            elementHost2.ResumeLayout(false);
            ResumeLayout(false);
        }

        /// <summary>
        /// Lays out the body as three rows: the WPF panel and the spider table each get 50%, and
        /// the bottom status panel gets a fixed 63 px. The spider table has 72 px side columns
        /// around the panel the host process draws into. It also adjusts the title and button
        /// controls it inherits, so those must already exist, and it wires Load and FormClosed.
        /// </summary>
        protected void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            m_bodyTable = new TableLayoutPanel();
            m_wpfPanel = new Panel();
            m_spiderTable = new TableLayoutPanel();
            m_spiderLeftPanel = new Panel();
            m_spiderPanel = new Panel();
            m_loadingMessagePanel = new Panel();
            m_loadingMessageLabel = new Label();
            m_spiderRightPanel = new Panel();
            m_bottomPanel = new Panel();
            m_spiderErrorLabel = new Label();
            m_statusLabel = new Label();
            m_titlePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(m_closeButtonPictureBox)).BeginInit();
            m_bodyPanel.SuspendLayout();
            m_formPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(m_minimizeButtonPictureBox)).BeginInit();
            m_bodyTable.SuspendLayout();
            m_spiderTable.SuspendLayout();
            m_spiderPanel.SuspendLayout();
            m_loadingMessagePanel.SuspendLayout();
            m_bottomPanel.SuspendLayout();
            SuspendLayout();
            // 
            // m_titleLabel
            // 
            m_titleLabel.BackColor = System.Drawing.Color.White;
            m_titleLabel.Size = new System.Drawing.Size(745, 53);
            // 
            // m_iconImagePanel
            // 
            m_iconImagePanel.BackgroundImage = Properties.Resources.DialogPELROBEXLogo;
            m_iconImagePanel.Size = new System.Drawing.Size(53, 53);
            // 
            // m_titlePanel
            // 
            m_titlePanel.Size = new System.Drawing.Size(798, 53);
            // 
            // m_closeButtonPictureBox
            // 
            m_closeButtonPictureBox.BackColor = System.Drawing.Color.White;
            m_closeButtonPictureBox.BackgroundImage = (System.Drawing.Image)(resources.GetObject("m_closeButtonPictureBox.BackgroundImage"));
            m_closeButtonPictureBox.Location = new System.Drawing.Point(745, 0);
            m_closeButtonPictureBox.Size = new System.Drawing.Size(53, 53);
            // 
            // m_bodyPanel
            // 
            m_bodyPanel.Controls.Add(m_bodyTable);
            m_bodyPanel.Location = new System.Drawing.Point(0, 53);
            m_bodyPanel.Size = new System.Drawing.Size(798, 425);
            // 
            // formPanel
            // 
            m_formPanel.Size = new System.Drawing.Size(800, 480);
            // 
            // m_minimizeButtonPictureBox
            // 
            m_minimizeButtonPictureBox.BackColor = System.Drawing.Color.White;
            m_minimizeButtonPictureBox.BackgroundImage = (System.Drawing.Image)(resources.GetObject("m_minimizeButtonPictureBox.BackgroundImage"));
            m_minimizeButtonPictureBox.Location = new System.Drawing.Point(692, 0);
            m_minimizeButtonPictureBox.Size = new System.Drawing.Size(53, 53);
            // 
            // m_bodyTable
            // 
            m_bodyTable.ColumnCount = 1;
            m_bodyTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            m_bodyTable.Controls.Add(m_wpfPanel, 0, 0);
            m_bodyTable.Controls.Add(m_spiderTable, 0, 1);
            m_bodyTable.Controls.Add(m_bottomPanel, 0, 2);
            m_bodyTable.Dock = DockStyle.Fill;
            m_bodyTable.Location = new System.Drawing.Point(0, 0);
            m_bodyTable.Margin = new Padding(3, 3, 3, 0);
            m_bodyTable.Name = "m_bodyTable";
            m_bodyTable.RowCount = 3;
            m_bodyTable.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            m_bodyTable.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            m_bodyTable.RowStyles.Add(new RowStyle(SizeType.Absolute, 63F));
            m_bodyTable.Size = new System.Drawing.Size(798, 425);
            m_bodyTable.TabIndex = 3;
            // 
            // m_wpfPanel
            // 
            m_wpfPanel.Dock = DockStyle.Fill;
            m_wpfPanel.Location = new System.Drawing.Point(3, 3);
            m_wpfPanel.Name = "m_wpfPanel";
            m_wpfPanel.Size = new System.Drawing.Size(792, 175);
            m_wpfPanel.TabIndex = 5;
            // 
            // m_spiderTable
            // 
            m_spiderTable.ColumnCount = 3;
            m_spiderTable.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 72F));
            m_spiderTable.ColumnStyles.Add(new ColumnStyle());
            m_spiderTable.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 72F));
            m_spiderTable.Controls.Add(m_spiderLeftPanel, 0, 0);
            m_spiderTable.Controls.Add(m_spiderPanel, 1, 0);
            m_spiderTable.Controls.Add(m_spiderRightPanel, 2, 0);
            m_spiderTable.Dock = DockStyle.Fill;
            m_spiderTable.Location = new System.Drawing.Point(3, 184);
            m_spiderTable.Name = "m_spiderTable";
            m_spiderTable.RowCount = 1;
            m_spiderTable.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            m_spiderTable.Size = new System.Drawing.Size(792, 175);
            m_spiderTable.TabIndex = 3;
            // 
            // m_spiderLeftPanel
            // 
            m_spiderLeftPanel.Dock = DockStyle.Fill;
            m_spiderLeftPanel.ForeColor = System.Drawing.Color.Transparent;
            m_spiderLeftPanel.Location = new System.Drawing.Point(3, 3);
            m_spiderLeftPanel.Name = "m_spiderLeftPanel";
            m_spiderLeftPanel.Size = new System.Drawing.Size(66, 169);
            m_spiderLeftPanel.TabIndex = 0;
            // 
            // m_spiderPanel
            // 
            m_spiderPanel.Controls.Add(m_loadingMessagePanel);
            m_spiderPanel.Dock = DockStyle.Fill;
            m_spiderPanel.Location = new System.Drawing.Point(75, 3);
            m_spiderPanel.Name = "m_spiderPanel";
            m_spiderPanel.Size = new System.Drawing.Size(650, 169);
            m_spiderPanel.TabIndex = 0;
            // 
            // m_loadingMessagePanel
            // 
            m_loadingMessagePanel.Controls.Add(m_loadingMessageLabel);
            m_loadingMessagePanel.Dock = DockStyle.Top;
            m_loadingMessagePanel.Location = new System.Drawing.Point(0, 0);
            m_loadingMessagePanel.Name = "m_loadingMessagePanel";
            m_loadingMessagePanel.Size = new System.Drawing.Size(650, 57);
            m_loadingMessagePanel.TabIndex = 0;
            // 
            // m_loadingMessageLabel
            // 
            m_loadingMessageLabel.Dock = DockStyle.Fill;
            m_loadingMessageLabel.Font = new System.Drawing.Font("Arial", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            m_loadingMessageLabel.Location = new System.Drawing.Point(0, 0);
            m_loadingMessageLabel.Name = "m_loadingMessageLabel";
            m_loadingMessageLabel.Size = new System.Drawing.Size(650, 57);
            m_loadingMessageLabel.TabIndex = 0;
            m_loadingMessageLabel.Text = "Loading ...";
            m_loadingMessageLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // m_spiderRightPanel
            // 
            m_spiderRightPanel.Dock = DockStyle.Fill;
            m_spiderRightPanel.ForeColor = System.Drawing.Color.Transparent;
            m_spiderRightPanel.Location = new System.Drawing.Point(731, 3);
            m_spiderRightPanel.Name = "m_spiderRightPanel";
            m_spiderRightPanel.Size = new System.Drawing.Size(66, 169);
            m_spiderRightPanel.TabIndex = 1;
            // 
            // m_bottomPanel
            // 
            m_bottomPanel.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("m_bottomPanel.BackgroundImage")));
            m_bottomPanel.BackgroundImageLayout = ImageLayout.Stretch;
            m_bottomPanel.Controls.Add(m_spiderErrorLabel);
            m_bottomPanel.Controls.Add(m_statusLabel);
            m_bottomPanel.Dock = DockStyle.Fill;
            m_bottomPanel.ForeColor = System.Drawing.Color.Transparent;
            m_bottomPanel.Location = new System.Drawing.Point(0, 362);
            m_bottomPanel.Margin = new Padding(0);
            m_bottomPanel.Name = "m_bottomPanel";
            m_bottomPanel.Size = new System.Drawing.Size(798, 63);
            m_bottomPanel.TabIndex = 0;
            // 
            // m_spiderErrorLabel
            // 
            m_spiderErrorLabel.AutoSize = true;
            m_spiderErrorLabel.Location = new System.Drawing.Point(63, 26);
            m_spiderErrorLabel.Name = "m_spiderErrorLabel";
            m_spiderErrorLabel.Size = new System.Drawing.Size(46, 17);
            m_spiderErrorLabel.TabIndex = 1;
            m_spiderErrorLabel.Text = "label1";
            // 
            // m_statusLabel
            // 
            m_statusLabel.AutoSize = true;
            m_statusLabel.Dock = DockStyle.Fill;
            m_statusLabel.ForeColor = System.Drawing.SystemColors.ControlText;
            m_statusLabel.Location = new System.Drawing.Point(0, 0);
            m_statusLabel.Name = "m_statusLabel";
            m_statusLabel.Size = new System.Drawing.Size(0, 17);
            m_statusLabel.TabIndex = 0;
            // 
            // MainForm
            // 
            AutoScaleMode = AutoScaleMode.None;
            AutoValidate = AutoValidate.Disable;
            BackColor = System.Drawing.SystemColors.Window;
            BackgroundImageLayout = ImageLayout.Center;
            ClientSize = new System.Drawing.Size(800, 480);
            DoubleBuffered = true;
            MaximizeBox = false;
            Name = "MainForm";
            ShowTitleIcon = true;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "PELROBEX Client Launcher";
            FormClosed += OnFormClosed;
            Load += OnFormLoad;
            m_titlePanel.ResumeLayout(false);
            m_titlePanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(m_closeButtonPictureBox)).EndInit();
            m_bodyPanel.ResumeLayout(false);
            m_formPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(m_minimizeButtonPictureBox)).EndInit();
            m_bodyTable.ResumeLayout(false);
            m_spiderTable.ResumeLayout(false);
            m_spiderPanel.ResumeLayout(false);
            m_loadingMessagePanel.ResumeLayout(false);
            m_bottomPanel.ResumeLayout(false);
            m_bottomPanel.PerformLayout();
            ResumeLayout(false);
        }

        //When spider is ready, this SpiderReady event will be triggered
        public event EventHandler<MessageEventArgs> SpiderReady;

        #region UI Logic

        /// <summary>
        /// Only Loading disables the URL picker. Loading and SLMSucceed show the loading text,
        /// RegistrationDone shows its own text, and every other state, SpiderReady included, clears
        /// the label and re-enables the picker.
        /// </summary>
        private void UpdateSpiderPanel(FormState state)
        {
            bool isMainControlEnabled = true;
            string statusText = string.Empty;

            switch (state)
            {
                case FormState.Loading:
                    isMainControlEnabled = false;
                    statusText = Strings.Loading;
                    break;
                case FormState.SLMSucceed:

                    statusText = Strings.Loading;
                    break;
                case FormState.RegistrationDone:
                    statusText = Strings.RegistrationDone;
                    break;
                case FormState.Normal:
                    break;
                case FormState.SLMFailure:
                    break;
                case FormState.SpiderError:
                    break;
                case FormState.SpiderFailure:
                    break;

                default:
                    break;
            }

            m_loadingMessageLabel.Text = statusText;
            mainControl1.IsEnabled = isMainControlEnabled;
            // Invalidate plus Update repaints the label at once. This matters because StartLaunch
            // switches states around the synchronous PrepareLaunch call without returning to the
            // message loop in between.
            m_loadingMessageLabel.Invalidate();
            m_loadingMessageLabel.Update();
        }

        #endregion

        #region Event Handler

        private void OnGOClicked(object sender, EventArgs e)
        {
            var url = mainControl1.SelectedValue;
            // Only the format is checked here; an invalid URL shows a message and nothing starts.
            if (!Utility.IsValidPELROBEXServerURLFormat(url))
            {
                MessageForm.Show(Strings.InvalidServerUrl);
                return;
            }

            StartLaunch(url, true);
        }

        /// <summary>
        /// An empty URL does nothing, not even a panel update. manualLaunch is true from a Go press
        /// and false from a launch started at load.
        /// </summary>
        private void StartLaunch(string url, bool manualLaunch)
        {
            if (!string.IsNullOrEmpty(url))
            {
                UpdateSpiderPanel(FormState.Loading);
                // Set before PrepareLaunch so the Launcher can reach this form as its spider host
                // during that call.
                m_launcher.SpiderHost = this;

                bool errorIsPELROBEXAddress;
                string errorMessage;
                bool succeed = m_launcher.PrepareLaunch(url, manualLaunch, out errorIsPELROBEXAddress, out errorMessage);

                if (succeed)
                {
                    UpdateSpiderPanel(FormState.SLMSucceed);
                }
                else
                {
                    UpdateSpiderPanel(FormState.SLMFailure);

                    // On failure, the form drops back to Normal only when the error is not about
                    // the PELROBEX address. Otherwise it stays in SLMFailure without a message here.
                    if (!errorIsPELROBEXAddress)
                    {
                        MessageForm.Show(Strings.InValidPELROBEXServerUrl);
                        UpdateSpiderPanel(FormState.Normal);
                    }
                }
            }
        }

        public void StartSpider()
        {
            // Reset to true for each run; a start failure or a spider failure message sets it back
            // to false, and a later SpiderReady is then ignored.
            CanLaunch = true;
            Random rnd = new Random();
            // Random.Next gives a non-negative int used to tag both pipe names. A suffix of 42
            // gives launcher_spider_in_pipe_42 and launcher_spider_out_pipe_42.
            string suffix = rnd.Next().ToString();
            var spiderInPipeName = "launcher_spider_in_pipe_" + suffix;
            var spiderOutPipeName = "launcher_spider_out_pipe_" + suffix;

            // Must come before the posts below, because it closes the old pipe, and closing clears
            // the message queue.
            PrepareHostingSpider(spiderInPipeName, spiderOutPipeName);
            UpdateSpiderPanel(FormState.Loading);

            var option = LauncherOption.Instance();
            var spiderParameters = option.SpiderParameters;
            m_spider = new LegacySpider(m_launcher.LaunchId);
            m_spider.Initialize(spiderParameters);

            var rawSpiderParameters = spiderParameters.RawParameters;
            foreach (var spiderParameterItem in rawSpiderParameters)
            {
                // Each raw pair becomes one message; key a with value 1 is sent as
                // SpiderParameter:a=1.
                var value = spiderParameterItem.Key + "=" + spiderParameterItem.Value;
                PostPipeMessage("SpiderParameter:" + value);
            }

            PostPipeMessage("SpiderCommand:" + "StartSpider");
            // The host starts last, after every message is queued, so the whole queue can go out
            // in a single write when the out pipe is ready.
            CreateSpiderProcess(spiderInPipeName, spiderOutPipeName);
        }

        public ISpider Spider => m_spider;

        #endregion

        #region Spider host processes

        /// <summary>
        /// Kills any earlier host and drops the earlier pipe and queue, so a repeated launch starts
        /// from a fresh pair of pipes.
        /// </summary>
        private void PrepareHostingSpider(string inPipeName, string outPipeName)
        {
            DestroySpiderHost();
            ClosePipe();
            SetupPipe(inPipeName, outPipeName);
        }

        private void CreateSpiderProcess(string inPipeName, string outPipeName)
        {
            try
            {
                m_spiderHostProcess = new Process();
                m_spiderHostProcess.StartInfo.FileName = "SpiderHost.exe";
                m_spiderHostProcess.StartInfo.WorkingDirectory = Utility.GetCurrentDirectory();
                m_spiderHostProcess.StartInfo.UseShellExecute = false;
                var currentProcessId = Process.GetCurrentProcess().Id.ToString();
                // The names are swapped because the host reads from this form's out pipe and
                // writes to its in pipe. With suffix 42, the host gets
                // -inpipename=launcher_spider_out_pipe_42. Reading Handle creates the panel's
                // window handle if it has none yet.
                var arguments = "-parentwindow=" + m_spiderPanel.Handle + " -parentprocess=" + currentProcessId
                                + " -inpipename=" + outPipeName + " -outpipename=" + inPipeName;
                m_spiderHostProcess.StartInfo.Arguments = arguments;
                m_spiderHostProcess.Start();
            }
            catch (Exception e)
            {
                // A start failure is shown and ends the run as a spider failure does, so the URL
                // can be picked again.
                Logger.LogFormat("Error occurred when starting Spidr host: {0}", e.Message);
                // A start failure ends the run in the same way a spider failure message does.
                CanLaunch = false;
                MessageForm.Show(e.Message);
                UpdateSpiderPanel(FormState.SpiderFailure);
            }
        }

        private void DestroySpiderHost()
        {
            bool bNeedClose = false;
            try
            {
                // Reading Id throws InvalidOperationException when the object has no process
                // behind it; that case skips the kill.
                if (m_spiderHostProcess != null)
                {
                    int processId = m_spiderHostProcess.Id;
                    bNeedClose = true;
                }
            }
            catch (InvalidOperationException)
            {
                bNeedClose = false;
            }

            if (bNeedClose)
            {
                try
                {
                    // Kill errors are only logged, and the field is cleared in finally either way,
                    // so a later call does not retry the same process.
                    m_spiderHostProcess.Kill();
                }
                catch (Exception e)
                {
                    Logger.LogFormat("Stop SipderHost error: {0}", e.Message);
                }
                finally
                {
                    m_spiderHostProcess = null;
                }
            }

            // The spider object is dropped even when no process was running.
            m_spider = null;
        }

        private void CloseSpiderHost()
        {
            // Used on close and after registration; the host goes before its pipes.
            DestroySpiderHost();
            ClosePipe();
        }

        #endregion

        #region Pipe operations

        private void SetupPipe(string inPipeName, string outPipeName)
        {
            // Handlers are attached before Start so that no early event is missed.
            m_pipeServer = new PipeServer(inPipeName, outPipeName);
            m_pipeServer.IncomingMessageReady += OnPipeIncomingMessageReady;
            m_pipeServer.OnOutPipeReady += OnOutPipeReady;
            m_pipeServer.Start();
        }

        private void OnOutPipeReady(object sender, EventArgs e)
        {
            m_outPipeReady = true;
            // Sends the whole queue at once. PostPipeMessage only adds to the list and never
            // writes.
            m_pipeServer.Write(m_outPipeMessages);
        }

        private void ClosePipe()
        {
            if (m_pipeServer != null)
            {
                m_pipeServer.Close();
                m_pipeServer = null;
            }
            // The queue is cleared even when no pipe server exists.
            m_outPipeMessages.Clear();
        }

        private void PostPipeMessage(string message)
        {
            m_outPipeMessages.Add(message);
        }

        /// <summary>
        /// Matches the handler signature so that Invoke can call OnPipeIncomingMessageReadyImp on
        /// the UI thread.
        /// </summary>
        private delegate void SafeCallDelegate(object o, MessageEventArgs e);

        public void OnPipeIncomingMessageReady(object sender, MessageEventArgs e)
        {
            // Pipe events can arrive on another thread; Invoke runs the handler on the UI thread
            // and blocks the caller until it returns.
            if (InvokeRequired)
            {
                var d = new SafeCallDelegate(OnPipeIncomingMessageReadyImp);
                if (!IsDisposed)
                {
                    try
                    {
                        Invoke(d, new[] { sender, e });
                    }
                    catch (InvalidOperationException) when (IsDisposed || !IsHandleCreated)
                    {
                        // The form was disposed between the check and the call.
                    }
                }
            }
            else
            {
                OnPipeIncomingMessageReadyImp(sender, e);
            }
        }

        private void OnPipeIncomingMessageReadyImp(object sender, MessageEventArgs e)
        {
            string messageHeader, messageBody;
            // Messages that cannot be parsed, null or empty, are dropped silently.
            if(ParseSpiderHostMessage(e.Message, out messageHeader, out messageBody))
            {
                Logger.LogFormat("Get SpiderHost message {0}:{1}", messageHeader, messageBody);
                switch (messageHeader)
                {
                    case "SpiderReady":
                        UpdateSpiderPanel(FormState.SpiderReady);

                        // A failure message received earlier in this run leaves CanLaunch false,
                        // so a late ready message does not launch.
                        if (!CanLaunch)
                        {
                            Logger.Log("Spider is ready, but received failure message, skip launch action.");
                        }
                        else
                        {
                            // The message body carries the deployment location, which is passed on
                            // to SpiderReady subscribers.
                            m_spider.DeploymentLocation = messageBody;
                            Logger.Log("Spider is ready, continue launch PELROBEX Clinet");
                            SpiderReady?.Invoke(m_spider, new MessageEventArgs(Spider.DeploymentLocation));

                            // When the spider is in neither mode, the form closes with OK.
                            // Otherwise the form stays open, shows the registration text and shuts
                            // down the host and its pipes.
                            if (!Spider.CommonMode && !Spider.SharedMode)
                            {
                                DialogResult = DialogResult.OK;
                                Close();
                            }
                            else
                            {
                                UpdateSpiderPanel(FormState.RegistrationDone);
                                CloseSpiderHost();
                            }
                        }

                        break;
                    case "SpiderErrorMessage":
                        Logger.LogFormat("Receive Spider error message: {0}", messageBody);
                        // The error is only logged; the label is cleared and the picker stays
                        // enabled.
                        UpdateSpiderPanel(FormState.SpiderError);
                        break;
                    case "SpiderFailureMessage":
                        CanLaunch = false;
                        // The text goes to m_spiderErrorLabel, which the constructor hid.
                        m_spiderErrorLabel.Text = messageBody;
                        Logger.LogFormat("Receive Spider failure message: {0}", messageBody);
                        UpdateSpiderPanel(FormState.SpiderFailure);
                        break;
                    case "DownloadStart":
                        UpdateSpiderPanel(FormState.Loading);
                        break;
                    default:
                        Logger.LogFormat("Unrecognized spider message: {0}", messageHeader);
                        break;
                }
            }
        }

        private bool CanLaunch { get; set; }

        /// <summary>
        /// Splits at the first colon only: A:b:c gives header A and body b:c, A: gives an empty
        /// body, and :x has its colon at index 0, so the whole string becomes the header. Only null
        /// or empty input returns false.
        /// </summary>
        private bool ParseSpiderHostMessage(string message, out string header, out string body)
        {
            header = string.Empty;
            body = string.Empty;
            if (string.IsNullOrEmpty(message))
            {
                return false;
            }

            var colonIndex = message.IndexOf(":");
            if (colonIndex > 0)
            {
                header = message.Substring(0, colonIndex);
                if (colonIndex + 1 < message.Length)
                {
                    body = message.Substring(colonIndex + 1);
                }
            }
            else
            {
                header = message;
            }
            
            return true;
        }

        #endregion

        #region Event overrides

        protected override void OnXButtonClicked(object sender, EventArgs e)
        {
            // The title-bar X ends with Cancel, while a completed launch ends with OK.
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void OnFormClosed(object sender, FormClosedEventArgs e)
        {
            Logger.Log("MainForm closed");
            // Closing the form always kills any host process and closes the pipes.
            CloseSpiderHost();
        }        

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Member variables

        private Spider.ISpider m_spider = null;        
        private Process m_spiderHostProcess;
        private PipeServer m_pipeServer;
        private Launcher.Launcher m_launcher = null;                
        /// <summary>
        /// Outgoing messages waiting for the out pipe; cleared whenever the pipe is closed.
        /// </summary>
        private IList<string> m_outPipeMessages = new List<string>();
        private bool m_outPipeReady = false;
        
        #endregion

        #region Form layout

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Integration.ElementHost elementHost2;
        /// <summary>
        /// Created in CreateMainControl during Load, not in InitializeComponent.
        /// </summary>
        private MainControl mainControl1;
        private System.Windows.Forms.TableLayoutPanel m_bodyTable;
        private System.Windows.Forms.Panel m_spiderLeftPanel;
        private System.Windows.Forms.TableLayoutPanel m_spiderTable;
        private System.Windows.Forms.Panel m_spiderRightPanel;
        private Panel m_spiderPanel;
        private Panel m_bottomPanel;
        private Label m_statusLabel;
        private Panel m_loadingMessagePanel;
        private Label m_loadingMessageLabel;
        private Panel m_wpfPanel;
        private Label m_spiderErrorLabel;

        #endregion
    }
}
