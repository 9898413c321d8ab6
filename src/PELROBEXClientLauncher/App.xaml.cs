/*
 * Runs the launcher's startup: it stops at once without .NET Framework 4.7, parses the command
 * line, and loads options and processes the link only for an ordinary valid launch. It then turns
 * on the registry links, starts logging, and shuts down if any step said not to go on. GetString
 * reads localized text from the application resources. The remaining handlers let the custom title
 * bar minimize, close and drag the main window.
 */
using System.Diagnostics.CodeAnalysis;

namespace PELROBEXClientLauncher
{
    using System;
    using System.Windows;
    using EvdeVel.Common;
    using EvdeVel.Launcher;

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Stays true only while startup should reach the main window; it turns false for a
            // command or invalid command line, or when Launcher.ProcessLink returns false.
            bool processed = true;
            Argument arg = null;

            NativeMethods.OutputDebugStringA("Launcher started.");
            if (!Utility.IsNetFramework47())
            {
                NativeMethods.OutputDebugStringA(GetString("NETFRAMEWORK47NOTEXIST"));
                MessageForm.Show(GetString("NETFRAMEWORK47NOTEXIST"), GetString("Error"));
                // Shutdown does not end this handler, so the return keeps the rest of startup from
                // running.
                Current.Shutdown();
                return;
            }

            if (e.Args.Length > 0)
            {
                // process command line
                arg = Commandline.ProcessCommandline(e.Args);
                if (arg.IsCommand || !arg.IsCommandlineValid)
                {
                    NativeMethods.OutputDebugStringA("command executed or invalid commandline");
                    processed = false;
                }
            }
            else
            {
                arg = new Argument();
            }

            var option = LauncherOption.Instance();
            if (processed)
            {
                // load the launcher options from file
                option.LoadOptions(arg);
                processed = Launcher.ProcessLink(option);
            }

            // A failure here only goes to the debug output and does not stop startup.
            try
            {
                RegistryUtility.TurnOnLaunchLink();
                RegistryUtility.TurnOnTDLink();
            }
            catch (Exception ex)
            {
                NativeMethods.OutputDebugStringA(string.Format("fail to turn on Launch/TD links: {0}", ex.Message));

            }

            // Runs on both paths, so when LoadOptions was skipped the logger uses the instance's
            // values without loaded options.
            Logger.Initialize(!option.DisableLog, option.LogFile, option.LogLevelString, option.LogInterval, option.LogMaxLength, option.LocalLogFile);

            // Send POST log only in launcher
            Logger.SendDebug = true;
            Logger.Log(string.Format("options log enabled={0}, file={1}, level ={2},interval = {3}, maxlength = {4}", !option.DisableLog, option.LogFile, option.LogLevelString, option.LogInterval, option.LogMaxLength));

            // exit if necessary
            if (!processed)
            {
                Current.Shutdown();
            }
        }

        public static string GetString(string key)
        {
            // A missing key or a resource that is not a string is caught and logged, so callers
            // get an empty string rather than an exception.
            string value = string.Empty;
            try
            {
                value = (string)Current.FindResource(key);
            }
            catch (Exception)
            {
                Logger.LogFormat("Cannot find string {0}", key);
            }

            return value;
        }

        private void OnMinimizeButtonClicked(object sender, RoutedEventArgs e)
        {
            MainWindow.WindowState = WindowState.Minimized;
        }

        private void OnCloseButtonClicked(object sender, RoutedEventArgs e)
        {
            MainWindow.Close();
        }

        private void OnTitleMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
            {
                MainWindow.DragMove();
            }
        }
    }
}
