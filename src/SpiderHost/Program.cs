using EvdeVel.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows.Forms;

namespace EvdeVel.Spider
{
    /// <summary>
    /// SpiderHost.exe: the launcher starts it with its window, its process and the two pipe names;
    /// the host takes the spider parameters and the start command from the launcher, runs the
    /// spider in its window and reports the deployment folder back.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Argument argument;
            if (args.Length == 0 || !new ArgumentParser().ParseArgument(args, out argument))
            {
                Logger.Log("SpiderHost: invalid arguments");
                return;
            }

            WatchParentProcess(argument.GetArg(Constants.PARENT_PROCESS_ARG));

            using (var inPipe = new NamedPipeClientStream(".", argument.GetArg(Constants.IN_PIPE_NAME_ARG), PipeDirection.InOut))
            using (var outPipe = new NamedPipeClientStream(".", argument.GetArg(Constants.OUT_PIPE_NAME_ARG), PipeDirection.InOut))
            {
                inPipe.Connect();
                outPipe.Connect();
                StreamReader reader = new StreamReader(inPipe);
                StreamWriter writer = new StreamWriter(outPipe) { AutoFlush = true };

                List<Arg> spiderArguments = new List<Arg>();
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.StartsWith(Constants.PIPE_SPIDER_PARAMETER_PREFIX + Constants.PIPE_MESSAGE_SEPARATOR))
                    {
                        string parameter = line.Substring(Constants.PIPE_SPIDER_PARAMETER_PREFIX.Length + 1);
                        int separator = parameter.IndexOf(Constants.PIPE_SPIDER_PARAMETER_NAME_SEPARATOR);
                        if (separator > 0)
                        {
                            spiderArguments.Add(new Arg(parameter.Substring(0, separator), parameter.Substring(separator + 1)));
                        }
                    }
                    else if (line == Constants.PIPE_SPIDER_COMMAND_PREFIX + Constants.PIPE_MESSAGE_SEPARATOR + "StartSpider")
                    {
                        writer.WriteLine(RunSpider(spiderArguments, argument.GetArg(Constants.PARENT_WINDOW_ARG)));
                    }
                }
            }
        }

        /// <summary>
        /// Shows the spider's form, inside the launcher's window when one is given, and answers
        /// with the message for the launcher.
        /// </summary>
        private static string RunSpider(IList<Arg> spiderArguments, string parentWindow)
        {
            // As in a launch link, TDRootUrl names the server.
            Argument argument = new Argument();
            argument.Initialize(spiderArguments, true);
            LegacySpider spider = new LegacySpider(0);
            spider.Initialize(new SpiderParameters(argument, false));
            using (LegacySpiderForm form = new LegacySpiderForm(spider))
            {
                long parent;
                if (long.TryParse(parentWindow, out parent) && parent != 0)
                {
                    form.Load += (sender, e) => NativeMethods.SetParent(form.Handle, new IntPtr(parent));
                }

                if (form.ShowDialog() == DialogResult.OK)
                {
                    return Constants.SPIDER_MESSAGE_READY + Constants.PIPE_MESSAGE_SEPARATOR + form.DeploymentPath;
                }
                return Constants.SPIDER_MESSAGE_FAILURE + Constants.PIPE_MESSAGE_SEPARATOR + "The client was not deployed.";
            }
        }

        /// <summary>
        /// The host ends with the launcher's process.
        /// </summary>
        private static void WatchParentProcess(string parentProcess)
        {
            int processId;
            if (!int.TryParse(parentProcess, out processId))
            {
                return;
            }

            new Thread(() =>
            {
                try
                {
                    // Polled: Mono does not wait for a process that is not its own child.
                    Process parent = Process.GetProcessById(processId);
                    while (!parent.HasExited)
                    {
                        Thread.Sleep(1000);
                    }
                }
                catch (ArgumentException)
                {
                    // already gone
                }
                Environment.Exit(0);
            }) { IsBackground = true }.Start();
        }
    }
}
