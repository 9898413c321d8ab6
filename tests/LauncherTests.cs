/*
 * Drives Launcher inside the test process. InitiateLaunch runs against a local server whose
 * settings reply has authType 0, and against a port with no server. PrepareLaunch runs with
 * FolderSpiderHost in place of the form, and OnSpiderReady is given a spider from another launch.
 * InstallMSI and ProcessLink are checked with TD and password-reset links. The client programs are
 * tiny shell scripts that write their command line to args.txt beside themselves, and
 * WaitForArguments polls for that file, so each test can check the exact arguments the launcher
 * built.
 */
using EvdeVel.Common;
using EvdeVel.Spider;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using Xunit;

namespace EvdeVel.Tests
{
    public class LauncherTests
    {
        /// <summary>
        /// Server settings with authType 0, which InitiateLaunch treats as a server that is not
        /// SSO.
        /// </summary>
        private const string CLASSIC_SETTINGS = "<ServerSettings><parameter name=\"authType\" value=\"0\"/></ServerSettings>";

        /// <summary>
        /// Stands where MainForm stands: starts "deploying" into a folder that holds the client
        /// program, then reports the spider ready.
        /// </summary>
        private class FolderSpiderHost : ISpiderHost
        {
            private readonly Launcher.Launcher m_launcher;
            private readonly string m_folder;

            public FolderSpiderHost(Launcher.Launcher launcher, string folder)
            {
                m_launcher = launcher;
                m_folder = folder;
            }

            /// <summary>
            /// Counts StartSpider calls so a test can check that the spider was started exactly
            /// once.
            /// </summary>
            public int Started { get; private set; }

            public ISpider Spider { get; private set; }

            public event EventHandler<MessageEventArgs> SpiderReady;

            public void StartSpider()
            {
                Started++;
                // The spider is built with the launcher's current LaunchId, which OnSpiderReady
                // checks before it starts a client.
                LegacySpider spider = new LegacySpider(m_launcher.LaunchId);
                spider.Initialize(LauncherOption.Instance().SpiderParameters);
                // The folder is set directly; nothing is deployed.
                spider.DeploymentLocation = m_folder;
                Spider = spider;
                // SpiderReady is raised before StartSpider returns, with the folder as the
                // message.
                SpiderReady?.Invoke(spider, new MessageEventArgs(m_folder));
            }
        }

        private static TestServer ClassicServer()
        {
            // Only the server settings path is served; any other path is up to TestServer.
            return new TestServer(new Dictionary<string, Action<HttpListenerContext>>
            {
                { "/qcbin/rest/serversettings", TestServer.Reply(200, CLASSIC_SETTINGS) }
            });
        }

        /// <summary>
        /// A client program that writes its command line beside itself.
        /// </summary>
        private static string DeployClient(string program)
        {
            string folder = TestFolder.Create();
            string file = Path.Combine(folder, program);
            // echo writes all arguments, separated by spaces, to args.txt in the script's own
            // folder.
            File.WriteAllText(file, "#!/bin/sh\necho \"$@\" > \"$(dirname \"$0\")/args.txt\"\n");
            // chmod +x lets the system start the script by its name, whatever extension it has.
            Process.Start("chmod", "+x \"" + file + "\"").WaitForExit();
            return folder;
        }

        private static string WaitForArguments(string folder)
        {
            string file = Path.Combine(folder, "args.txt");
            // Polls up to 100 times, 100 ms apart, so for about ten seconds; if the file never
            // appears, ReadAllText throws and the test fails.
            for (int i = 0; i < 100 && !File.Exists(file); i++)
            {
                Thread.Sleep(100);
            }
            // The extra pause gives the script time to finish writing before the file is read.
            Thread.Sleep(100);
            return File.ReadAllText(file);
        }

        [Fact]
        public void InitiateLaunchGoesOnForAClassicServerOnly()
        {
            using (TestServer server = ClassicServer())
            {
                Launcher.Launcher launcher = new Launcher.Launcher();
                Assert.True(launcher.InitiateLaunch(server.Url + "qcbin", true, out bool slmExist, out bool serverExist, out string status));
                Assert.False(launcher.IsSSOServer);
            }

            Launcher.Launcher unreached = new Launcher.Launcher();
            // A port from FreePort, on which no server is meant to answer, makes InitiateLaunch
            // return false with serverExist false and a status text.
            Assert.False(unreached.InitiateLaunch("http://127.0.0.1:" + TestServer.FreePort() + "/qcbin", true,
                out bool slm, out bool exists, out string serverStatus));
            Assert.True(slm);
            Assert.False(exists);
            Assert.False(string.IsNullOrEmpty(serverStatus));
        }

        [Fact]
        public void PrepareLaunchStartsTheDeployedClientOnce()
        {
            using (TestServer server = ClassicServer())
            {
                string folder = DeployClient(Common.Constants.PELROBEX_CLIENT_FILE);
                Launcher.Launcher launcher = new Launcher.Launcher();
                FolderSpiderHost host = new FolderSpiderHost(launcher, folder);
                launcher.SpiderHost = host;

                // PrepareLaunch goes through the host: StartSpider runs, and its SpiderReady makes
                // the launcher start the client found in the folder.
                Assert.True(launcher.PrepareLaunch(server.Url + "qcbin", true, out bool errorIsPELROBEXAddress, out string errorMessage));
                Assert.Equal(1, host.Started);
                string arguments = WaitForArguments(folder);
                // The client gets its own executable path, joined with a backslash, as
                // ConfigurationFile.
                Assert.Contains("ConfigurationFile=" + folder + "\\PELROBEX-Client.exe", arguments);
                Assert.Contains("URL=" + server.Url + "qcbin", arguments);
                // embedclient=false is appended with &, in the manner of a URL query.
                Assert.Contains("&embedclient=false", arguments);
                // The folder is stored as this server's client path in Configuration.
                Assert.Equal(folder, Configuration.Instance().GetUrlElement(server.Url + "qcbin").ClientPath);
            }
        }

        [Fact]
        public void SiteAdminUrlStartsSiteAdmin()
        {
            using (TestServer server = ClassicServer())
            {
                string folder = DeployClient(Common.Constants.SA_EXE_FILE);
                Launcher.Launcher launcher = new Launcher.Launcher();
                launcher.SpiderHost = new FolderSpiderHost(launcher, folder);

                // A siteadmin.jsp URL starts the site administration program instead, with the
                // page cut from -url and the folder passed as -clientpath.
                Assert.True(launcher.PrepareLaunch(server.Url + "qcbin/siteadmin.jsp", true, out bool errorIsPELROBEXAddress, out string errorMessage));
                string arguments = WaitForArguments(folder);
                Assert.Contains("-url=" + server.Url + "qcbin -clientpath=" + folder, arguments);
            }
        }

        [Fact]
        public void WrongLaunchDoesNotStartTheClient()
        {
            string folder = DeployClient(Common.Constants.PELROBEX_CLIENT_FILE);
            Launcher.Launcher launcher = new Launcher.Launcher { LaunchId = 1 };
            LegacySpider stale = new LegacySpider(2) { DeploymentLocation = folder };
            // The launcher waits for launch 1 but the spider belongs to launch 2, so OnSpiderReady
            // ignores it and no client is started.
            launcher.OnSpiderReady(stale);
            Assert.False(File.Exists(Path.Combine(folder, "args.txt")));
        }

        [Fact]
        public void InstallMsiHandsThePackageToTheInstaller()
        {
            // Mono's system directory is empty, so the installer is found on the PATH.
            string installer = DeployClient("msiexec.exe");
            string path = Environment.GetEnvironmentVariable("PATH");
            // The script folder goes first on PATH so that the launcher finds this msiexec.exe;
            // PATH is restored in finally.
            Environment.SetEnvironmentVariable("PATH", installer + Path.PathSeparator + path);
            try
            {
                string msi = Path.Combine(TestFolder.Create(), "client setup.msi");
                // No package file is created; the script that takes msiexec's place only records
                // the arguments it gets.
                Assert.True(new Launcher.Launcher().InstallMSI(msi, TestFolder.Create()));
                // The path, with its space, must follow /i.
                Assert.Equal("/i " + msi, WaitForArguments(installer).Trim());
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        private static LauncherOption LoadLink(string link)
        {
            LauncherOption option = LauncherOption.Instance();
            // The link is parsed into LauncherOption, where ProcessLink reads it.
            option.LoadOptions(ArgumentParserTests.Parse(link));
            return option;
        }

        [Fact]
        public void TdLinkWithoutRunningClientGoesOnToLaunch()
        {
            // No running client takes the TD link, so ProcessLink returns true and the launch goes
            // on.
            Assert.True(Launcher.Launcher.ProcessLink(LoadLink("td://Proj.Dom.alm.example.com:8080/qcbin/TestLabModule-000000003649890581")));
        }

        [Fact]
        public void PasswordResetLinkWritesTheGoToFile()
        {
            string goToFile = Path.Combine(Path.GetTempPath(), "TD_80", "GoTo_Url.txt");
            // The file is deleted first so that its content afterwards comes from this call alone.
            File.Delete(goToFile);
            Assert.True(Launcher.Launcher.ProcessLink(LoadLink("td://_ANY_._ANY_.alm.example.com/qcbin/reset?token=7")));
            Assert.Equal("td://_ANY_._ANY_.alm.example.com/qcbin/reset?token=7", File.ReadAllText(goToFile).Trim());
        }
    }
}
