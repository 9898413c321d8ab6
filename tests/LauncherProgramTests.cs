/*
 * Runs the built launcher executable from the test output folder as a separate process for each
 * command line. The tests check what it prints and what it leaves behind: protocol handler keys
 * under HKCU Software\Classes, .registered files beside the client libraries, the TD handler it
 * swaps in and restores, and URLs added to the config file. The last test starts almserver.py as a
 * local server and sends its address inside a Base64 launch link, to see that the launch token
 * arrives there.
 */
using EvdeVel.Common;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

namespace EvdeVel.Tests
{
    /// <summary>
    /// PELROBEXClientLauncher.exe run as its users run it, one process a command.
    /// </summary>
    public class LauncherProgramTests
    {
        /// <summary>
        /// The launcher, the two client libraries copied by the tests and almserver.py are all
        /// looked for in this folder.
        /// </summary>
        private static readonly string Folder = Utility.GetCurrentDirectory();

        /// <summary>
        /// xUnit makes a new instance for each test, so this runs before every test.
        /// </summary>
        public LauncherProgramTests()
        {
            // Mono's registry starts empty; on Windows this key always exists.
            Registry.CurrentUser.CreateSubKey(@"Software\Classes").Close();
        }

        private static string Run(params string[] args)
        {
            StringBuilder arguments = new StringBuilder();
            foreach (string arg in args)
            {
                // Each argument is preceded by a space and wrapped in double quotes, so
                // Run("-reg", "-cp=c:\x") gives the command line  "-reg" "-cp=c:\x" and a value
                // with spaces stays one argument.
                arguments.Append(" \"").Append(arg).Append('"');
            }
            using (Process launcher = Process.Start(new ProcessStartInfo(Path.Combine(Folder, Common.Constants.LauncherExecutableName), arguments.ToString())
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            }))
            {
                // Standard error is read in the background so the child cannot stall on a full
                // error pipe while standard output is read to its end.
                launcher.StandardError.ReadToEndAsync();
                string output = launcher.StandardOutput.ReadToEnd();
                // WaitForExit returns false after a minute, so a hung launcher fails the test
                // instead of blocking it.
                Assert.True(launcher.WaitForExit(60000));
                return output;
            }
        }

        private static string LinkCommand(string protocol)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Classes\" + protocol + @"\shell\open\command"))
            {
                // This is the default value of the protocol's open command, or null when the key
                // or value is missing.
                return key == null ? null : key.GetValue(string.Empty) as string;
            }
        }

        [Fact]
        public void HelpListsTheCommands()
        {
            string help = Run("-help");
            foreach (string command in new[] { "-reg", "-unreg", "-tdon", "-tdoff", "-addurl", "-url=" })
            {
                Assert.Contains(command, help);
            }
        }

        [Fact]
        public void EveryStartRegistersTheLinks()
        {
            // Even the help switch registers the protocol handlers, so any run will do.
            Run("-?");
            // The launcher's full path, followed by the link as a quoted %1.
            string expected = Folder + @"\PELROBEXClientLauncher.exe ""%1""";
            Assert.Equal(expected, LinkCommand("QC"));
            Assert.Equal(expected, LinkCommand("QCS"));
            Assert.Equal(expected, LinkCommand("TestDirector"));
        }

        [Fact]
        public void RegAndUnregTheClientComponents()
        {
            string client = TestFolder.Create();
            // A fresh folder gets copies of the two client libraries from the output folder.
            File.Copy(Path.Combine(Folder, Common.Constants.OTA_CLIENT), Path.Combine(client, Common.Constants.OTA_CLIENT));
            File.Copy(Path.Combine(Folder, Common.Constants.WEB_CLIENT), Path.Combine(client, Common.Constants.WEB_CLIENT));

            Assert.Contains("are registered for the current user", Run("-reg", "-clientpath=" + client));
            // Registration is seen through a .registered file beside each library, which
            // unregistering removes.
            Assert.True(File.Exists(Path.Combine(client, Common.Constants.OTA_CLIENT + ".registered")));
            // -u and -cp are short forms of -unreg and -clientpath, as -r is of -reg below.
            Assert.Contains("are unregistered for the current user", Run("-u", "-cp=" + client));
            Assert.False(File.Exists(Path.Combine(client, Common.Constants.WEB_CLIENT + ".registered")));
            // Unregistering a second time reports that nothing was registered.
            Assert.Contains("were not registered", Run("-unreg", "-clientpath=" + client));

            // An empty folder, with neither library in it, makes registration fail.
            Assert.Contains("Registering the client components for the current user failed", Run("-r", "-clientpath=" + TestFolder.Create()));

            // Files that are there but do not load are not registered either.
            string broken = TestFolder.Create();
            File.WriteAllText(Path.Combine(broken, Common.Constants.OTA_CLIENT), "not a library");
            File.WriteAllText(Path.Combine(broken, Common.Constants.WEB_CLIENT), "not a library");
            Assert.Contains("Registering the client components for the current user failed", Run("-r", "-clientpath=" + broken));
        }

        [Fact]
        public void TdLinksTurnOnAndOff()
        {
            // Each command runs in its own process; only the printed confirmations are checked
            // here.
            Assert.Contains("The TD links are turned on.", Run("-tdon"));
            Assert.Contains("The TD links are turned off.", Run("-tdoff"));

            // In one process: turn-off keeps the launcher where no handler was kept, and gives
            // back the handler that turn-on replaced. The key stays open: under Mono, closing one
            // handle of a key ends the others, such as those the launcher holds, so only the TD
            // key is checked.
            RegistryUtility.TurnOnTDLink();
            // Opened writable so the test can set and delete the command value and its backup
            // directly.
            RegistryKey td = Registry.CurrentUser.OpenSubKey(@"Software\Classes\TD\shell\open\command", true);
            string launcher = Folder + @"\PELROBEXClientLauncher.exe ""%1""";
            string handler = @"C:\client\TdComandProtocol.exe ""%1""";
            // With the backup value removed, turn-off finds no saved handler and leaves the
            // launcher in place.
            td.DeleteValue("PELROBEXClientLauncherBackup", false);
            RegistryUtility.TurnOffTDLink();
            Assert.Equal(launcher, td.GetValue(string.Empty));
            // A foreign handler is put in place, so that turn-on has to save it and turn-off has
            // to put it back.
            td.SetValue(string.Empty, handler);
            RegistryUtility.TurnOnTDLink();
            Assert.Equal(launcher, td.GetValue(string.Empty));
            RegistryUtility.TurnOffTDLink();
            Assert.Equal(handler, td.GetValue(string.Empty));
            // The test ends with the launcher set as TD handler again.
            RegistryUtility.TurnOnTDLink();
        }

        [Fact]
        public void AddUrlKeepsTheUrlInTheConfig()
        {
            string folder = TestFolder.Create();
            Assert.Contains("The URL is added.", Run("-addurl", "-url=http://added.example.com:8080/qcbin", "-configpath=" + folder));
            // The URL is stored as a url attribute in the config file in the given folder.
            Assert.Contains("url=\"http://added.example.com:8080/qcbin\"", File.ReadAllText(Path.Combine(folder, Common.Constants.XML_CONFIG_FILENAME)));
            // -add is not taken as a short form of -addurl.
            Assert.Contains("Not a valid command", Run("-add", "-configpath=" + folder));
        }

        [Fact]
        public void InvalidArgumentIsReported()
        {
            // An unknown switch on its own fails parsing, and the launcher prints this message.
            Assert.Contains("Invalid argument.", Run("-nosuchswitch"));
        }

        [Fact]
        public void LaunchLinkTokenReachesTheServer()
        {
            // With --port 0 the script picks its own port, and its first output line is read as
            // "listening " followed by the server URL.
            using (Process server = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(Folder, "almserver.py") + "\" --port 0")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            }))
            {
                try
                {
                    string serverUrl = server.StandardOutput.ReadLine().Substring("listening ".Length);
                    // The launch link's query values are Base64, as in the query-form case of
                    // ArgumentParserTests.
                    Func<string, string> base64 = text => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
                    // The launcher takes the server from TDRootUrl, so the local script is reached
                    // although the link names a different host.
                    Run("qcs://alm.example.com/qcbin/start_a.jsp?TDRootUrl=" + base64(serverUrl) + "&launcher_uuid=" + base64("token-42"));
                    // The script prints the token it received as one line.
                    Assert.Equal("token token-42", server.StandardOutput.ReadLine());
                }
                finally
                {
                    // The server is killed in finally so that it does not outlive a failed
                    // assertion.
                    server.Kill();
                }
            }
        }
    }
}
