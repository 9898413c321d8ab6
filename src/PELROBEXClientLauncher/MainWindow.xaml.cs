/*
 * Takes a server URL (typed, picked from the configured list, or supplied by a launch link or the
 * command line), validates it and passes it to Launcher. On success it starts a separate
 * SpiderHost process inside a panel of this window and talks to it over a pair of named pipes.
 * Messages for the host are queued until the outgoing pipe reports ready, then written in one
 * batch. Incoming messages are moved onto the UI thread, split into header and body, and used to
 * update the panel and to finish or abort the launch. Closing the window kills the host, closes
 * the pipes, saves the configuration and then closes the logger.
 */
namespace PELROBEXClientLauncher
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows;
	using System.Windows.Input;
	using System.IO;
	using System.Diagnostics;
	using System.Security;
	using System.ComponentModel;

	using EvdeVel.Common;
	using EvdeVel.Launcher;
	using EvdeVel.Spider;

	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : System.Windows.Window
	{
		#region Fields
		/// <summary>
		/// Performs the actual launch; its ExitRequested event closes this window.
		/// </summary>
		private Launcher m_launcher;
		private IList<UrlElement> m_serverUrls;
		private ISpider m_spider;
		/// <summary>
		/// Static, but recreated by every window constructor; bound to the Return key so pressing
		/// Enter runs the same handler as the Go button.
		/// </summary>
		public static RoutedCommand GoCommand;
		private Process m_spiderHostProcess;
		private PipeServer m_pipeServer;
		/// <summary>
		/// Set by InitializeUI for link or command-line starts and read in ContentRendered, so the
		/// automatic launch runs only once the window has been drawn.
		/// </summary>
		private bool m_autoLaunch;
		private bool m_outPipeReady;
		/// <summary>
		/// Outgoing messages posted before the pipe is ready; emptied by ClosePipe and written in
		/// one batch by OnOutPipeReady.
		/// </summary>
		private IList<string> m_outPipeMessages = new List<string>();

		/// <summary>
		/// Signature used to marshal the pipe's incoming-message event onto the dispatcher.
		/// </summary>
		private delegate void SafeCallDelegate(object o, MessageEventArgs e);
		#endregion

		public MainWindow()
		{
			m_launcher = new Launcher();
			m_launcher.ExitRequested += OnLauncherExitRequested;

			InitializeComponent();

			Application.Current.MainWindow.FontFamily = new System.Windows.Media.FontFamily("Arial");

			m_autoLaunch = false;
			GoCommand = new RoutedCommand();
			GoCommand.InputGestures.Add(new KeyGesture(Key.Return));
			CommandBindings.Add(new CommandBinding(GoCommand, OnGoButtonClicked));

			InitializeUI();
		}

		#region Event handlers
		private void OnLauncherExitRequested(object sender, EventArgs e)
		{
			Close();
		}

		private void InitializeUI()
		{
			LauncherOption options = LauncherOption.Instance();

			IList<UrlElement> serverUrls = options.ServerUrls;
			if (serverUrls.Count > 0)
			{
				// Groups keep the order in which each LastVisit value first appears, so taking the
				// first group's first element picks the first configured URL. For example, A(t1),
				// B(t2), C(t1) gives groups [A,C] and [B], which yields A.
				var urlElements = from urlElement in serverUrls
								  group urlElement by urlElement.LastVisit into g
								  select g.First();

				this.SelectedValue = urlElements.First().Url;
			}
			// The setter fills the combo box; the text set above is kept as the current value.
			this.ServerUrls = serverUrls;

			// Any launch link, or a command line that carries a non-empty LaunchUrl, replaces the
			// text with that URL and defers the launch; the panel is left in its initial state
			// rather than Idle.
			if (options.IsTDLink || options.IsLaunchLink || (options.IsCommandline && !string.IsNullOrEmpty(options.LaunchUrl)))
			{
				this.SelectedValue = options.LaunchUrl;
				m_autoLaunch = true;
			}
			else
			{
				UpdateSpiderPanel(MainWindowState.Idle);
			}
		}

		/// <summary>
		/// MainWindow loaded
		/// </summary>
		private void MainWindow_Loaded(object sender, RoutedEventArgs e)
		{
			Logger.Log("MainWindow loaded");

			// Update config
			LauncherOption options = LauncherOption.Instance();
			options.TransferOptionFromConfigToRegistry();
		}

		/// <summary>
		/// Called after launcher get correct parameters, initiate the real launch action here
		/// </summary>
		private void MainWindow_ContentRendered(object sender, EventArgs e)
		{
			Logger.Log("MainWindow rendered");

			if (m_autoLaunch)
			{
				LauncherOption options = LauncherOption.Instance();
				Logger.Log(string.Format("auto launch for {0}", options.LaunchUrl));
				StartLaunch(options.LaunchUrl, false);
			}
		}

		/// <summary>
		/// Update state of action button after user input anything
		/// </summary>
		private void OnUrlComboBox_TextChanged(object sender, RoutedEventArgs e)
		{
			string url;
			bool isTDLink;
			Argument argument;
			// Only the validity result is used here, to enable or disable the Go button.
			bool bValidInput = ValidateInput(out url, out isTDLink, out argument);
			m_goButton.IsEnabled = bValidInput;
		}

		private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			Logger.Log("MainWindow closing");
			// The host and pipes are torn down before the configuration is saved and the logger
			// closed, so teardown can still write to the log.
			CloseSpiderHost();

			// Save options in config
			Logger.Log("Save configuration");
			LauncherOption options = LauncherOption.Instance();
			options.SaveOptionsToConfig();

			Logger.Log("Logger closing");
			Logger.Close();
		}
		#endregion

		#region Private properties
		/// <summary>
		/// Assigning the list also appends its URLs to the combo box through UpdateContent.
		/// </summary>
		private IList<UrlElement> ServerUrls
		{
			get { return m_serverUrls; }
			set
			{
				m_serverUrls = value;
				UpdateContent();
			}
		}
        #endregion

		#region Public properties
		/// <summary>
		/// Typed text takes priority over the selected item; an empty string is returned when
		/// neither is set. The setter writes only the text.
		/// </summary>
		public string SelectedValue
        {
			get 
            {
				if (!string.IsNullOrEmpty(m_urlComboBox.Text))
					return m_urlComboBox.Text;
				else if (m_urlComboBox.SelectedValue != null)
					return m_urlComboBox.SelectedValue.ToString();
				else
					return string.Empty;
			}
			set
			{ 
				m_urlComboBox.Text = value;
			}
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Update servers after user change the configuration
		/// </summary>
		public void UpdateContent()
		{
			// Items already in the combo box are kept; each URL in the list is appended.
			if (ServerUrls != null)
			{
				foreach (var urlElement in ServerUrls)
				{
					m_urlComboBox.Items.Add(urlElement.Url);
				}
			}
		}
        #endregion

		#region Private methods
		/// <summary>
		/// All outputs are reset first, so a false result leaves an empty url, false and null. The
		/// trimmed text is first looked up as a configured server name; if no name matches, the
		/// text itself is used. If it parses as a TD link, the link's URL is used and the result is
		/// true; otherwise the result depends on the server URL format check.
		/// </summary>
		private bool ValidateInput(out string url, out bool isTDLink, out Argument argument)
		{
			url = string.Empty;
			isTDLink = false;
			argument = null;

			string text = this.SelectedValue;
			if (string.IsNullOrEmpty(text))
			{
				return false;
			}
			text = text.Trim();

			if (!LauncherOption.Instance().GetUrlByName(text, out url))
				url = text;

			if (ParseTDLink(url, out argument))
			{
				url = argument.URL;
				isTDLink = true;
				return true;
			}
			else
			{
				return Utility.IsValidPELROBEXServerURLFormat(url);
			}
		}

		private bool ParseTDLink(string tdLink, out Argument argument)
		{
			argument = null;
			if (!string.IsNullOrEmpty(tdLink))
			{
				var argParser = new ArgumentParser();
				// The link is passed as a one-element argument array.
				if (argParser.ParseArgument(new [] { tdLink }, out argument, true))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Click on "Go" button
		/// </summary>
		private void OnGoButtonClicked(object sender, RoutedEventArgs e)
		{
			string url;
			bool isTDLink;
			Argument argument;
			if (!ValidateInput(out url, out isTDLink, out argument))
			{
				MessageForm.Show(App.GetString("InvalidServerUrl"), App.GetString("Warning"), this);
				return;
			}

			LauncherOption options = LauncherOption.Instance();

			// For a TD link, options are reloaded from the parsed argument and the launch URL
			// comes from options.LaunchUrl, not from the parsed url; it is launched as non-manual.
			// A plain URL is launched as manual.
			if (isTDLink)
			{
				options.LoadOptions(argument);

				url = options.LaunchUrl;
				Launcher.ProcessLink(options);
				StartLaunch(url, false);
			}
			else
			{
				StartLaunch(url, true);
			}
		}

		/// <summary>
		/// Click on "Config" button
		/// </summary>
		private void OnConfigButtonClicked(object sender, RoutedEventArgs e)
		{
			const string Configure_file = "PELROBEXClientConfiguration.exe";

			// Get full path of the configuration program
			string path = Path.Combine(
				Utility.GetCurrentDirectory(),
				Configure_file);

			// If not exist, prompt error message
			if (!File.Exists(path))
			{
				MessageForm.Show(App.GetString("FileNotFound") + " " + path, App.GetString("Warning"), this);
				return;
			}

			ProcessStartInfo info = new ProcessStartInfo(path);

			// Requires administrator privilege
			info.UseShellExecute = true;

			Process.Start(info);
		}

		/// <summary>
		/// Launch PELROBEX Client
		/// </summary>
		private void StartLaunch(string url, bool manualLaunch)
		{
			// An empty URL is ignored without any message.
			if (!string.IsNullOrEmpty(url))
			{
				UpdateSpiderPanel(MainWindowState.Loading);

				bool serverReachable, validUrlFormat;
				string formattedUrl;
				if (m_launcher.InitiateLaunch(url, manualLaunch, out serverReachable, out validUrlFormat, out formattedUrl))
				{
					UpdateSpiderPanel(MainWindowState.SLMSucceed);
					StartSpider();
				}
				else
				{
					// Both warnings can appear. Only an invalid format returns the panel to Idle;
					// an unreachable server with a valid format stays in SLMFailure, which still
					// enables the URL grid.
					UpdateSpiderPanel(MainWindowState.SLMFailure);
					if (!serverReachable)
					{
						MessageForm.Show(App.GetString("CannotFindSLM"), App.GetString("Error"), this);
					}
					if (!validUrlFormat)
					{
						MessageForm.Show(App.GetString("InValidPELROBEXServerUrl"), App.GetString("Warning"), this);
						UpdateSpiderPanel(MainWindowState.Idle);
					}
				}
			}
		}

		/// <summary>
		/// Create a Spider host to get authentication cookie
		/// </summary>
		private void StartSpider()
		{
			// Cleared by OnSpiderFailure, so a later SpiderReady message is ignored once a failure
			// has been reported.
			this.CanLaunch = true;

			// One random suffix names both pipes, pairing them to this launch.
			var random = new System.Random();
			var randomSuffix = random.Next().ToString();
			var spiderInPipe = @"launcher_spider_in_pipe_" + randomSuffix;
			var spiderOutPipe = @"launcher_spider_out_pipe_" + randomSuffix;

			// This must run before any message is posted, because ClosePipe empties the outgoing
			// queue.
			PrepareHostingSpider(spiderInPipe, spiderOutPipe);

			UpdateSpiderPanel(MainWindowState.Loading);

			var options = LauncherOption.Instance();
			SpiderParameters parameters = options.SpiderParameters;
			m_spider = new LegacySpider(m_launcher.LaunchId);
			m_spider.Initialize(parameters);

			// Each raw parameter is queued as "SpiderParameter:key=value", for example key a with
			// value 1 becomes "SpiderParameter:a=1"; the start command is queued last.
			foreach (var item in parameters.RawParameters)
			{
				var param = item.Key + "=" + item.Value;
				PostPipeMessage("SpiderParameter:" + param);
			}

			PostPipeMessage("SpiderCommand:StartSpider");

			// The host is started only after its message queue has been filled.
			CreateSpiderProcess(spiderInPipe, spiderOutPipe);
		}

        private void OnSpiderReady(ISpider spider)
        {
            m_launcher.OnSpiderReady(spider);
        }

		/// <summary>
		/// Label text is set only for Loading, SLMSucceed and RegistrationDone. The URL grid is
		/// enabled for Idle, RegistrationDone and the failure and error states; SpiderReady falls
		/// through with empty text and a disabled grid.
		/// </summary>
		private void UpdateSpiderPanel(MainWindowState state)
		{
			bool enableUrlGrid = false;
			string displayText = string.Empty;
			switch (state)
			{
				case MainWindowState.Idle:
					enableUrlGrid = true;
					break;
				case MainWindowState.Loading:
					displayText = App.GetString("Loading");
					break;
				case MainWindowState.SLMSucceed:
					displayText = App.GetString("Loading");
					break;
				case MainWindowState.RegistrationDone:
					displayText = App.GetString("RegistrationDone");
					enableUrlGrid = true;
					break;
				case MainWindowState.SLMFailure:
					enableUrlGrid = true;
					break;
				case MainWindowState.SpiderError:
				case MainWindowState.SpiderFailure:
					enableUrlGrid = true;
					break;
			}
			m_loadingMessageLabel.Text = displayText;
			m_urlGrid.IsEnabled = enableUrlGrid;
		}

		private void PrepareHostingSpider(string inPipeName, string outPipeName)
		{
			// Ensure previous spider host closed
			DestroySpiderHost();

			// Create pipe
			ClosePipe();
			SetupPipe(inPipeName, outPipeName);
		}

		private void CreateSpiderProcess(string inPipeName, string outPipeName)
		{
			NativeMethods.OutputDebugStringA("Create SpiderProcess");

			const string fileName = @"SpiderHost.exe";

			try
			{
				m_spiderHostProcess = new Process();
				m_spiderHostProcess.StartInfo.FileName = fileName;
				m_spiderHostProcess.StartInfo.WorkingDirectory = Utility.GetCurrentDirectory();
				m_spiderHostProcess.StartInfo.UseShellExecute = false;

				var processId = System.Diagnostics.Process.GetCurrentProcess().Id.ToString();

				// The host window is parented to the panel's handle. The pipe names are crossed:
				// the host reads from this window's out pipe and writes to its in pipe.
				var arguments = @"-parentwindow=" + m_spiderHostPanel.Handle.ToString()
					+ " -parentprocess=" + processId
					+ " -inpipename=" + outPipeName
					+ " -outpipename=" + inPipeName;

				m_spiderHostProcess.StartInfo.Arguments = arguments;
				m_spiderHostProcess.Start();
			}
			catch (Exception exception)
			{
				Logger.LogFormat("Error occurred when starting Spidr host: {0}", exception.Message);
				// A start failure is handled like a host failure report, which clears CanLaunch
				// and re-enables Go.
				OnSpiderFailure(exception.Message);
			}
		}

		private void DestroySpiderHost()
		{
			// Stop host process
			bool validHostProcess = false;
			try
			{
				// Reading Id throws InvalidOperationException when the object has no associated
				// process, and that case skips Kill.
				if (m_spiderHostProcess != null)
				{
					var id = m_spiderHostProcess.Id;
					validHostProcess = true;
				}
			}
			catch (InvalidOperationException)
			{
				validHostProcess = false;
			}

			if (validHostProcess)
			{
				try
				{
					m_spiderHostProcess.Kill();
				}
				catch (Exception exception)
				{
					Logger.LogFormat("Stop SipderHost error: {0}", exception.Message);
				}
				finally
				{
					// The reference is cleared even when Kill throws.
					m_spiderHostProcess = null;
				}
			}

			// The spider object is dropped whether or not a host process existed.
			m_spider = null;
		}

		/// <summary>
		/// Destroy SpiderHost
		/// </summary>
		private void CloseSpiderHost()
		{
			Logger.Log("Close SpiderHost");
			DestroySpiderHost();

			ClosePipe();
		}

		private void OnSpiderError(string message)
		{
			// An error re-enables Go but leaves CanLaunch unchanged, unlike OnSpiderFailure.
			m_goButton.IsEnabled = true;
			Logger.LogFormat("Receive Spider error message: {0}", message);
			UpdateSpiderPanel(MainWindowState.SpiderError);
		}

		private void OnSpiderFailure(string message)
		{
			m_goButton.IsEnabled = true;
			this.CanLaunch = false;
			Logger.LogFormat("Receive Spider failure message: {0}", message);
			UpdateSpiderPanel(MainWindowState.SpiderFailure);
		}
		#endregion

		#region Pipe methods
		private void SetupPipe(string inPipeName, string outPipeName)
		{
			// Handlers are attached before Start so that neither event is missed.
			m_pipeServer = new PipeServer(inPipeName, outPipeName);
			m_pipeServer.IncomingMessageReady += OnPipeIncomingMessageReady;
			m_pipeServer.OnOutPipeReady += OnOutPipeReady;
			m_pipeServer.Start();
		}

		private void OnOutPipeReady(object sender, EventArgs e)
		{
			m_outPipeReady = true;
			m_pipeServer.Write(m_outPipeMessages);
		}

		/// <summary>
		/// Close Pipe
		/// </summary>
		private void ClosePipe()
		{
			if (m_pipeServer != null)
			{
				m_pipeServer.Close();
				m_pipeServer = null;
			}
			// The queue is emptied even when no pipe server exists.
			m_outPipeMessages.Clear();
		}

		/// <summary>
		/// Post message to Pipe
		/// </summary>
		private void PostPipeMessage(string message)
		{
			// Cache message until pipe is ready
			m_outPipeMessages.Add(message);
		}

		public void OnPipeIncomingMessageReady(object sender, MessageEventArgs e)
		{
			var safeHandler = new SafeCallDelegate(OnPipeIncomingMessageReadyImp);
			// Dispatcher.Invoke runs the handler on the window's thread and blocks the caller
			// until it finishes, so controls are touched only from that thread.
			this.Dispatcher.Invoke(safeHandler, sender, e);
		}

		private void OnPipeIncomingMessageReadyImp(object sender, MessageEventArgs e)
		{
			string header, body;
			if (ParseSpiderHostMessage(e.Message, out header, out body))
			{
				Logger.LogFormat("Get SpiderHost message {0}:{1}", header, body);

				switch (header)
				{
					case "SpiderReady":
						UpdateSpiderPanel(MainWindowState.SpiderReady);

						if (!this.CanLaunch)
						{
							Logger.Log("Spider is ready, but received failure message, skip launch action.");
							break;
						}

						// For SpiderReady, the body carries the deployment location.
						m_spider.DeploymentLocation = body;

						Logger.Log("Spider is ready, continue launch PELROBEX Clinet");
						OnSpiderReady(m_spider);

						// Outside common and shared mode the window closes, and Closing tears down
						// the host. Otherwise the window stays open, shows registration done and
						// closes only the host.
						if (!m_spider.CommonMode && !m_spider.SharedMode)
						{
							Close();
						}
						else
						{
							UpdateSpiderPanel(MainWindowState.RegistrationDone);
							CloseSpiderHost();
						}
						break;

					case "SpiderCreated":
						// Grab focus window after spider window getting focus
						this.Focus();
						break;

					case "SpiderErrorMessage":
						OnSpiderError(body);
						break;

					case "SpiderFailureMessage":
						OnSpiderFailure(body);
						break;

					case "DownloadStart":
						UpdateSpiderPanel(MainWindowState.Loading);
						break;

					default:
						// Includes a message beginning with ':', whose whole text becomes the
						// header.
						Logger.LogFormat("Unrecognized spider message: {0}", header);
						break;
				}
			}
		}

		/// <summary>
		/// Validate whether spider can start launch PELROBEX Client
		/// </summary>
		private bool CanLaunch { get; set; }

		/// <summary>
		/// Parse message into header:body
		/// </summary>
		private bool ParseSpiderHostMessage(string message, out string header, out string body)
		{
			header = string.Empty;
			body = string.Empty;

			if (string.IsNullOrEmpty(message))
			{
				return false;
			}

			// some messages have no body
			int index = message.IndexOf(':');
			// The split is at the first colon, so the body may itself contain colons. "A:b:c"
			// gives header A and body "b:c"; "Foo:" gives header Foo and an empty body; ":x" keeps
			// ":x" as the header.
			if (index > 0)
			{
				header = message.Substring(0, index);
				if ((index + 1) < message.Length)
				{
					body = message.Substring(index + 1);
				}
			}
			else
			{
				header = message;
			}
			return true;
		}
		#endregion
	}

	/// <summary>
	/// Idle is 0 and the remaining values follow in order; UpdateSpiderPanel maps each one to label
	/// text and whether the URL grid is enabled.
	/// </summary>
	public enum MainWindowState
	{
		Idle = 0,
		SLMFailure,
		SLMSucceed,
		Loading,
		SpiderReady,
		RegistrationDone,
		SpiderError,
		SpiderFailure,
	}
}
