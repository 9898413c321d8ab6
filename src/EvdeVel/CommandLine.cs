/*
 * Runs the launcher's command-line mode. ExecuteCommand reads the parsed Argument and calls one
 * helper for each flag it finds. Each helper calls into RegistryUtility or Configuration and
 * writes a localized result message to the console. Registering and unregistering use the current
 * directory when no client path is given. Switching the TD links also updates the in-memory
 * LauncherOption flag. Adding a URL is wrapped in loading and saving the launcher options.
 */
using EvdeVel.Common;
using EvdeVel.Resources;
using System;
using System.IO;

namespace EvdeVel
{
    class CommandLine
    {
        private const string HELP_FILE = "help.txt";

        /// <summary>
        /// Each flag is checked independently, so one command line can register, unregister, turn
        /// the TD links on or off, add a URL and print help in a single run, always in that order.
        /// </summary>
        public static void ExecuteCommand(Argument argument)
        {
            // perUser is fixed to true here, so Reg and Unreg always take their per-user branches
            // and print the per-user messages.
            bool perUser = true;
            if (argument.HasArg(Constants.REG_ARG) || argument.HasArg(Constants.SHORT_REG_ARG))
            {
                Reg(argument.ClientPath, perUser);
            }
            if (argument.HasArg(Constants.UNREG_ARG) || argument.HasArg(Constants.SHORT_UNREG_ARG))
            {
                Unreg(argument.ClientPath, perUser);
            }
            // The TD link and add-URL flag names come from EvdeVel.Common.Constants. The other
            // flag names resolve to EvdeVel.Constants in this namespace.
            if (argument.HasArg(Common.Constants.TDON_ARG))
            {
                TurnOnTDLink();
            }
            // If both the on and off flags are given, on runs first and off second, so the
            // registry and the option both end up off.
            if (argument.HasArg(Common.Constants.TDOFF_ARG))
            {
                TurnOffTDLink();
            }
            if (argument.HasArg(Common.Constants.ADD_URL_ARG) || argument.HasArg(Common.Constants.SHORT_ADD_URL_ARG))
            {
                // The server list lives in Launcher.config: read it before and written after.
                LauncherOption.Instance().LoadOptions(argument);
                AddUrl(argument.URL, argument.ClientPath);
                LauncherOption.Instance().SaveOptionsToConfig();
            }
            if (argument.HasArg(Constants.HELP_ARG) || argument.HasArg(Constants.SHORT_HELP_ARG))
            {
                ShowHelp();
            }
        }


        private static void Reg(string clientPath, bool perUser)
        {
            // A null or empty path falls back to the current directory, so a bare "-r" registers
            // the client found where the launcher runs.
            if (string.IsNullOrEmpty(clientPath))
            {
                clientPath = Utility.GetCurrentDirectory();
            }

            bool ret = EvdeVel.Common.RegistryUtility.RegOta(clientPath, perUser);
            // The success or failure text is chosen separately for per-user and machine-wide
            // registration.
            if (ret)
            {
                if (perUser)
                {
                    Utility.WriteConsole(Strings.OtaRegisterdMsgPerUser);
                    return;
                }

                Utility.WriteConsole(Strings.OtaRegisterdMsg);
            }
            else
            {
                if (perUser)
                {
                    Utility.WriteConsole(Strings.OtaRegisterFailsPerUser);
                    return;
                }

                Utility.WriteConsole(Strings.OtaRegisterFails);
            }
        }

        private static void Unreg(string clientPath, bool perUser)
        {
            if (string.IsNullOrEmpty(clientPath))
            {
                clientPath = Utility.GetCurrentDirectory();
            }
            
            bool ret = EvdeVel.Common.RegistryUtility.UnregisterOta(clientPath, perUser);
            if (ret)
            {
                if (perUser)
                {
                    Utility.WriteConsole(Strings.OtaUnregisterdMsgPerUser);
                    return;
                }

                Utility.WriteConsole(Strings.OtaUnregisterdMsg);
            }
            else
            {
                if (perUser)
                {
                    // A false result does not tell a failed removal apart from there being nothing
                    // to remove, so both causes are printed, joined by "OR".
                    Utility.WriteConsole(string.Format("{0} OR {1}", Strings.OtaUnregisterFailsPerUser, Strings.OtaUnregisteredAlreadyPerUser));
                    return;
                }

                Utility.WriteConsole(string.Format("{0} OR {1}", Strings.OtaUnregisterFails, Strings.OtaUnregisteredAlready));
            }
        }

        private static void TurnOnTDLink()
        {
            bool ret = EvdeVel.Common.RegistryUtility.TurnOnTDLink();
            // The LauncherOption flag only changes when the registry call succeeds, so a failed
            // switch leaves the option as it was.
            if (ret)
            {
                LauncherOption.Instance().TurnOnTDLink = true;
                Utility.WriteConsole(Strings.TDONSuccess);
            }
            else
            {
                Utility.WriteConsole(Strings.TDONFailed);
            }
        }

        private static void TurnOffTDLink()
        {
            bool ret = EvdeVel.Common.RegistryUtility.TurnOffTDLink();
            if (ret)
            {
                LauncherOption.Instance().TurnOnTDLink = false;
                Utility.WriteConsole(Strings.TDOFFSuccess);
            }
            else
            {
                Utility.WriteConsole(Strings.TDOFFFailed);
            }
        }

        private static void AddUrl(string url, string clientPath)
        {
            // A null or empty URL prints NotValidCommand and changes no configuration, but
            // ExecuteCommand still saves the options afterwards.
            if (string.IsNullOrEmpty(url))
            {
                Utility.WriteConsole(Strings.NotValidCommand);
                return;
            }

            Configuration config = Configuration.Instance();
            // Unlike in Reg and Unreg, clientPath is not defaulted here, so a null path is passed
            // on as it is.
            config.AddOrUpdateUrl(url, clientPath);
            Utility.WriteConsole(Strings.UrlAdded);
        }
        
        private static void ShowHelp()
        {
            try
            {
                // Help text is read from the compiled resources. An IOException raised while
                // reading or writing it sends its message to standard error instead.
                var content = EvdeVel.Properties.Resources.help;
                Console.Write(content);
            }
            catch (IOException e)
            {
                TextWriter errorWriter = Console.Error;
                errorWriter.WriteLine(e.Message);
            }
        }
    }
}
