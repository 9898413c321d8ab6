/*
 * Handles the launcher's command-line switches. ProcessCommandline attaches to the parent console
 * and records the raw text in the LauncherOption singleton. It then parses the arguments with
 * ArgumentParser, runs any command switches and registers a launch-link token. ExecuteCommand
 * sends each recognized switch to a private handler, which calls RegistryUtility or Configuration
 * and prints a localized result. Exit is the shutdown counterpart: it frees the console only if
 * ProcessCommandline attached one, then saves options and closes the logger, and it does this work
 * only once.
 */
using EvdeVel.Common;
using System;
using System.IO;
using System.Windows;

namespace PELROBEXClientLauncher
{
    /// <summary>
    /// Program Commandline behaviors.
    /// </summary>
    internal class Commandline
    {
        /// <summary>
        /// ShowHelp looks this name up as a WPF pack resource under Resources/, not as a file on
        /// disk.
        /// </summary>
        private const string HELP_FILE = @"help.txt";

        /// <summary>
        /// -1 is the Win32 ATTACH_PARENT_PROCESS value, so AttachConsole binds to the console of
        /// the process that started the launcher, and command output appears in that shell.
        /// </summary>
        private const int ATTACH_PARENT_CONSOLE = -1;

        /// <summary>
        /// Set only in ProcessCommandline when arguments are present; Exit reads it to decide
        /// whether FreeConsole is needed.
        /// </summary>
        private static bool ConsoleAttached { get; set; }

        /// <summary>
        /// Makes Exit idempotent: once set, later calls skip freeing the console, saving options
        /// and closing the logger, and only write the debug messages.
        /// </summary>
        private static bool m_isExited;

        private static string Cookies { get; set; }

        /// <summary>
        /// Processes the commandline
        /// </summary>
        /// <param name="args"></param>
        public static Argument ProcessCommandline(string[] args)
        {
            // Stays null when args is null or empty, and callers get that null back; in that case
            // no console is attached and nothing is parsed.
            Argument argument = null;
            LauncherOption option = LauncherOption.Instance();
            if (args != null && args.Length > 0)
            {
                NativeMethods.AttachConsole(ATTACH_PARENT_CONSOLE);
                ConsoleAttached = true;

                NativeMethods.OutputDebugStringA("Application start with arguments");
                string commandlines = Utility.ConvertStringArray(args);
                NativeMethods.OutputDebugStringA("Arguments: " + commandlines);

                // Stored before parsing, so the joined text is kept even when parsing fails.
                option.RawCommandLine = commandlines;

                ArgumentParser argumentParser = new ArgumentParser();
                if (argumentParser.ParseArgument(args, out argument, false))
                {
                    NativeMethods.OutputDebugStringA("Parsed arguments:");
                    NativeMethods.OutputDebugStringA(argument.ConvertToString());

                    // execute command
                    if (argument.IsCommand)
                    {
                        NativeMethods.OutputDebugStringA("argument is command");
                        // Command switches run before the launch-link check, so a command and a
                        // launch link in one call execute the command first and then send the
                        // token.
                        ExecuteCommand(argument);
                    }

                    if (argument.IsLaunchLink)
                    {
                        // Sends the parsed token to the server at the parsed URL; this runs
                        // whether or not the argument was also a command.
                        HttpHelper.RegisterLauncherTokenToServer(argument.URL, argument.Token);  
                    }

                    argument.IsCommandlineValid = true;
                }
                else
                {
                    Utility.WriteConsole(App.GetString("InvalidArgument"));
                    argument.IsCommandlineValid = false;
                }
            }
            return argument;
        }

        /// <summary>
        /// Exits the launcher
        /// </summary>
        public static void Exit()
        {
            NativeMethods.OutputDebugStringA("Program exiting");
            if (!m_isExited)
            {
                if (ConsoleAttached)
                {
                    NativeMethods.FreeConsole();
                    NativeMethods.OutputDebugStringA("Free console");
                }

                // Runs on the first exit only, and persists values such as the TurnOnTDLink flag
                // changed by the TD link handlers.
                LauncherOption.Instance().SaveOptionsToConfig();

                NativeMethods.OutputDebugStringA("Logger closing");
                Logger.Close();

                m_isExited = true;
            }
            NativeMethods.OutputDebugStringA("Program exited");
        }

        /// <summary>
        /// Executes exact command for different commandline mode.
        /// </summary>
        /// <param name="argument"></param>
        public static void ExecuteCommand(Argument argument)
        {
            // Fixed to true, so Reg and Unreg always work per user, and only the per-user messages
            // can be printed.
            bool perUser = true;

            // reg
            if (argument.HasArg(Constants.REG_ARG) || argument.HasArg(Constants.SHORT_REG_ARG))
            {
                NativeMethods.OutputDebugStringA("Execute reg command.");
                Reg(argument.ClientPath, perUser);
            }

            // unreg
            if (argument.HasArg(Constants.UNREG_ARG) || argument.HasArg(Constants.SHORT_UNREG_ARG))
            {
                NativeMethods.OutputDebugStringA("Execute unreg command.");
                Unreg(argument.ClientPath, perUser);
            }

            // tdon, tdoff
            if (argument.HasArg(EvdeVel.Common.Constants.TDON_ARG))
            {
                TurnOnTDLink();
            }
            if (argument.HasArg(EvdeVel.Common.Constants.TDOFF_ARG))
            {
                TurnOffTDLink();
            }

            // addurl: the server list lives in Launcher.config, read before and written after
            if (argument.HasArg(EvdeVel.Common.Constants.ADD_URL_ARG) || argument.HasArg(EvdeVel.Common.Constants.SHORT_ADD_URL_ARG))
            {
                LauncherOption.Instance().LoadOptions(argument);
                AddUrl(argument.URL, argument.ClientPath);
                LauncherOption.Instance().SaveOptionsToConfig();
            }

            // help
            if (argument.HasArg(Constants.HELP_ARG) || argument.HasArg(Constants.SHORT_HELP_ARG))
            {
                NativeMethods.OutputDebugStringA("Execute help command.");
                ShowHelp();
            }
        }

        /// <summary>
        /// Reg ota
        /// </summary>
        /// <param name="clientPath"></param>
        /// <param name="perUser"></param>
        private static void Reg(string clientPath, bool perUser)
        {
            // A null or empty client path falls back to the current directory; Unreg does the
            // same, so both act on the same location by default.
            if (string.IsNullOrEmpty(clientPath))
            {
                clientPath = Utility.GetCurrentDirectory();
            }

            if (RegistryUtility.RegOta(clientPath, perUser))
            {
                if (perUser)
                {
                    Utility.WriteConsole(App.GetString("OtaRegisterPerUserSucceed"));
                }
                else
                {
                    Utility.WriteConsole(App.GetString("OtaRegisterSucceed"));
                }
            }
            else
            {
                if (perUser)
                {
                    Utility.WriteConsole(App.GetString("OtaRegisterPerUserFailed"));
                }
                else
                {
                    Utility.WriteConsole(App.GetString("OtaRegisterFailed"));
                }
            }
        }

        /// <summary>
        /// Unreg ota
        /// </summary>
        /// <param name="clientPath"></param>
        /// <param name="perUser"></param>
        private static void Unreg(string clientPath, bool perUser)
        {
            if (string.IsNullOrEmpty(clientPath))
            {
                clientPath = Utility.GetCurrentDirectory();
            }

            if (RegistryUtility.UnregisterOta(clientPath, perUser))
            {
                if (perUser)
                {
                    Utility.WriteConsole(App.GetString("OtaUnregisterPerUserSucceed"));
                }
                else
                {
                    Utility.WriteConsole(App.GetString("OtaUnregisterSucceed"));
                }
            }
            else
            {
                if (perUser)
                {
                    // A false result from UnregisterOta is reported as either a failure or an
                    // already-unregistered state, with both localized strings joined by OR.
                    Utility.WriteConsole(App.GetString("OtaUnregisterPerUserFailed") + " OR " + App.GetString("OtaAlreadyUnregisteredPerUser"));
                }
                else
                {
                    Utility.WriteConsole(App.GetString("OtaUnregisterFailed") + " OR " + App.GetString("OtaAlreadyUnregistered"));
                }
            }
        }

        /// <summary>
        /// Turns on td links
        /// </summary>
        private static void TurnOnTDLink()
        {
            if (RegistryUtility.TurnOnTDLink())
            {
                // The option flag changes only when the registry call succeeds, so the value saved
                // to config stays in line with the registry; TurnOffTDLink follows the same rule.
                LauncherOption.Instance().TurnOnTDLink = true;
                Utility.WriteConsole(App.GetString("TDONSuccess"));
            }
            else
            {
                Utility.WriteConsole(App.GetString("TDONFailed"));
            }
        }

        /// <summary>
        /// Turns off td links
        /// </summary>
        private static void TurnOffTDLink()
        {
            if (RegistryUtility.TurnOffTDLink())
            {
                LauncherOption.Instance().TurnOnTDLink = false;
                Utility.WriteConsole(App.GetString("TDOFFSuccess"));
            }
            else
            {
                Utility.WriteConsole(App.GetString("TDOFFFailed"));
            }
        }

        /// <summary>
        /// Adds registered URL
        /// </summary>
        /// <param name="url"></param>
        private static void AddUrl(string url, string clientPath)
        {
            // A null or empty URL prints an error and leaves Configuration untouched, although
            // ExecuteCommand still saves options afterwards.
            if (string.IsNullOrEmpty(url))
            {
                Utility.WriteConsole(App.GetString("NotValidCommand"));
            }
            else
            {
                Configuration.Instance().AddOrUpdateUrl(url, clientPath);
                Utility.WriteConsole(App.GetString("UrlAdded"));
            }
        }

        /// <summary>
        /// Shows help
        /// </summary>
        private static void ShowHelp()
        {
            try
            {
                // Reads the whole embedded help text through a stream that the using block
                // disposes, then writes it to the console.
                using (StreamReader reader = new StreamReader(Application.GetResourceStream(new Uri(@"pack://application:,,,/Resources/" + HELP_FILE)).Stream))
                {
                    Console.Write(reader.ReadToEnd());
                }
            }
            catch (IOException exception)
            {
                // Only IOException is caught, and its message goes to standard error; other
                // exceptions propagate to the caller.
                Console.Error.WriteLine(exception.Message);
            }
        }
    }
}
