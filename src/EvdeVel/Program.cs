/*
 * Starts the launcher. It sets up WinForms, routes unhandled exceptions to debug output and the
 * log, and requires .NET Framework 4.7 before doing anything else. Command-line arguments are
 * parsed next: a command runs at once and ends the process, invalid input ends it too, and a
 * launch link registers its token with a server. Every run that passes the framework check then
 * tries to register the launch and TD links. After that, options are loaded, the logger is set up
 * from them, and the main form runs, with Exit doing its cleanup only once.
 */
using EvdeVel.Common;
using EvdeVel.Resources;
using Microsoft.Win32;
using System;
using System.Linq;
using System.Windows.Forms;

namespace EvdeVel
{
    class Program
    {
        /// <summary>
        /// Guards Exit, which is public, so freeing the console, saving options and closing the
        /// logger happen at most once.
        /// </summary>
        static bool m_isExited = false;
        /// <summary>
        /// Cleared for a command or for unparsable arguments; Main then returns after the link
        /// registration, before options or the UI.
        /// </summary>
        public static bool ContinueRun { get; set; }
        private const int ATTACH_PARENT_CONSOLE = -1;
        /// <summary>
        /// Set only on the argument path, so Exit frees a console only when one was attached.
        /// </summary>
        private static bool ConsoleAttached { get; set; }
        private static string Cookies { get; set; }

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            ContinueRun = true;

            AppDomain domain = AppDomain.CurrentDomain;
            // The handler only records the message and does not keep the process from ending.
            domain.UnhandledException += new UnhandledExceptionEventHandler(MyHandler);

            NativeMethods.OutputDebugStringA("Launcher started.");

            // Checked first, so on an older framework no options, logger or registry changes are
            // touched.
            if (!Utility.IsNetFramework47())
            {
                MessageBox.Show(Resources.Strings.NETFRAMEWORK47NOTEXIST);
                return;
            }

            LauncherOption option = LauncherOption.Instance();

            //if there are arguments
            Argument argument = null;

            string[] args = Environment.GetCommandLineArgs();

            // args[0] is the executable path, so real arguments exist only when the array holds
            // more than one element.
            if (args.Length > 1)
            {
                // -1 attaches to the console of the parent process, so Utility.WriteConsole output
                // reaches the terminal that started the launcher.
                NativeMethods.AttachConsole(ATTACH_PARENT_CONSOLE);
                ConsoleAttached = true;
                NativeMethods.OutputDebugStringA("Application start with arguments");

                //NOTICE: 第一个是application本身
                var arguments = args.Skip(1).ToArray();

                var argsString = Utility.ConvertStringArray(arguments);
                NativeMethods.OutputDebugStringA("Arguments: " + argsString);
                // Stored before parsing, so the raw text is kept even if parsing fails.
                option.RawCommandLine = argsString;

                ArgumentParser parser = new ArgumentParser();

                if (parser.ParseArgument(arguments, out argument))
                {
                    Logger.Log("Parsed arguments:");
                    Logger.Log(argument.ConvertToString());
                    // The command and launch-link checks are independent, so a parsed argument
                    // with both flags does both.
                    if (argument.IsCommand)
                    {
                        //PELROBEXClient -g,-i,-u
                        CommandLine.ExecuteCommand(argument);
                        ContinueRun = false;
                    }

                    if (argument.IsLaunchLink)
                    {
                        //PELROBEXClient “PELROBEX:<site>?server=<server url> 
                        HttpHelper.RegisterLauncherTokenToServer(argument.URL, argument.Token);
                    }
                }
                else
                {
                    Utility.WriteConsole(Strings.InvalidArgument);
                    ContinueRun = false;
                }
            }

            // Runs on the command and invalid-argument paths too, because the ContinueRun check
            // comes after it; failures go only to debug output.
            try
            {
                RegistryUtility.TurnOnLaunchLink();
                RegistryUtility.TurnOnTDLink();
            }
            catch (Exception ex)
            {
                NativeMethods.OutputDebugStringA(
                    string.Format("fail to turn on Launch/TD links: {0}", ex.Message));
            }

            if (!ContinueRun)
                return;

            // argument is still null here when no arguments were given.
            option.LoadOptions(argument);

            Logger.Initialize(!option.DisableLog, option.LogFile, option.LogLevelString, option.LogInterval,
                              option.LogMaxLength, option.LocalLogFile);
            Logger.SendDebug = true;

            Logger.Log(
                string.Format(
                    "options log enabled={0}, file={1}, level ={2},interval = {3}, maxlength = {4}",
                    !option.DisableLog, option.LogFile, option.LogLevelString, option.LogInterval, option.LogMaxLength));

            Launch(option);
        }

        private static void MyHandler(object sender, UnhandledExceptionEventArgs args)
        {
            Exception e = (Exception) args.ExceptionObject;
            NativeMethods.OutputDebugStringA(string.Format("Unhandled exception {0}", e.Message));
            Logger.LogFormat("Unhandled exception {0}", e.Message);
        }

        private static void Launch(LauncherOption option)
        {
            EvdeVel.Launcher.Launcher launcher = new EvdeVel.Launcher.Launcher();
            // ProcessLink is static; the instance created above is used only for the form. A false
            // result returns before the form is shown.
            bool success = EvdeVel.Launcher.Launcher.ProcessLink(option);

            if (!success)
            {
                return;
            }

            try
            {
                // Blocks until the main form closes. Exit then frees the console, saves the
                // options and closes the logger, also when the form fails.
                Application.Run(new MainForm(launcher));
            }
            catch (Exception e)
            {
                NativeMethods.OutputDebugStringA(string.Format("Exception occurred: {0}", e.Message));
                Logger.LogFormat("Exception occurred: {0}", e.Message);
            }
            finally
            {
                Exit();
            }
        }

        /// <summary>
        /// Free console and close logger.
        /// </summary>
        public static void Exit()
        {
            Logger.Log("Program exiting");
            // Later calls skip the cleanup but still write the log line above and the debug line
            // below.
            if (!m_isExited)
            {
                if (ConsoleAttached)
                {
                    NativeMethods.FreeConsole();
                    Logger.Log("Free console");
                }
                // Options are saved while the logger is still open, before Logger.Close.
                LauncherOption.Instance().SaveOptionsToConfig();
                Logger.Log("Logger closing");
                Logger.Close();
                m_isExited = true;
            }
            NativeMethods.OutputDebugStringA("Program exited");
        }
    }
}
