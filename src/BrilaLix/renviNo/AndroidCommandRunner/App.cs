/*
 * Runs a fixed list of guest commands against the "Android" VM behind a WPF progress window, then
 * restarts zygote and exits the process. Main builds the window and hooks Loaded and Closed.
 * Loaded starts a BackgroundWorker whose DoWork launches the player if its lock is free, pings the
 * guest, runs each VMCommand.COMMAND entry, and restarts zygote through local HTTP posts. Progress
 * reports update the window's text and bar on the UI thread. A failed command, an unreachable
 * guest, a thrown error or closing the window ends the process with -1; a finished run shows a
 * success box and exits with 0.
 */
using AnroidCommandRunner;
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Diagnostics;
using System.IO;
using BrilaLix.renviNo.Common;
using BrilaLix.renviNo.Common.HTTP;
using BrilaLix.renviNo;
using BrilaLix.renviNo.Locale;
using System.Collections.Generic;
using Strings = BrilaLix.renviNo.Locale.Strings;

namespace BrilaLix.renviNo.AndroidCommandRunner
{
    public class App : Application
    {
        /// <summary>
        /// Joined to the install directory in LaunchBrilaLix.
        /// </summary>
        static string s_RunAppFileName = "HD-RunApp.exe";  
        static MainWindow window;
        /// <summary>
        /// Assigned only in Window_Loaded; Window_Closed uses it too.
        /// </summary>
        static BackgroundWorker worker;

        [STAThread]
        public static void  Main(string[] args)
        {
            window = new MainWindow();
            window.Loaded += new RoutedEventHandler(Window_Loaded);
            window.Closed += new EventHandler(Window_Closed);
            // Run blocks until the window closes.
            var app = new Application();
            app.Run(window);
            Environment.Exit(0);
        }

        private static void Window_Closed(object sender, EventArgs e)
        {
            // This only requests cancellation; the process exit two lines down is what ends the
            // worker.
            worker.CancelAsync();
            ExitBrilaLix();
            System.Environment.Exit(-1);
        }

        private static void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Logging is set up here, before the worker starts, so that DoWork and the helpers can
            // log.
            Logger.InitLog(null, null, false);
            worker = new BackgroundWorker {WorkerReportsProgress = true, WorkerSupportsCancellation = true};
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Worker_RunWorkerCompleted);
            // RunWorkerAsync is called on the UI thread, so ProgressChanged and RunWorkerCompleted
            // are raised back on that thread, where the window's controls may be touched.
            window.Dispatcher.Invoke(new Action(() => worker.RunWorkerAsync()), new object[] { });
        }

        private static void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Reached when DoWork returns or throws; a failed command or a guest that does not
            // answer exits the process before this.
            if (e.Error != null)
            {
                // After a thrown error the message is logged and shown, and the exit code is -1;
                // only a clean return reaches the success box below.
                Logger.Error("error while running commands.." + e.Error.ToString());
                System.Windows.Forms.MessageBox.Show(e.Error.Message, Strings.GetLocalizedString("ERROR_TEXT"));
                System.Environment.Exit(-1);
            }
            System.Windows.Forms.MessageBox.Show(Strings.GetLocalizedString("TOOL_SUCCESS_TEXT"), Strings.GetLocalizedString("SUCCESS_TEXT"));
            System.Environment.Exit(0);
        }

        static void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // UserState carries the localized status string passed to ReportProgress.
            window.mProgressBarText.Text = (string)e.UserState;
            window.mProgressBar.Value = e.ProgressPercentage;
        }

        static void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            var vmName = "Android";
            var backgroundWorker = (BackgroundWorker)sender;

            // check for multi instances, since HD-Player is launching it self
            Mutex m = null;
            bool isLaunchBrilaLixDone = false;
            // The mutex handle is closed right away so this tool does not hold the player's lock
            // while the player starts.
            bool isAlreadyRunning = Utils.IsAlreadyRunning(Common.Strings.GetPlayerLockName(vmName), ref m);
            if (m != null)
            {
                m.Close();
                m = null;
            }

            backgroundWorker.ReportProgress(10, Strings.GetLocalizedString("LAUNCHING_BRILALIX_TEXT"));
            if (!isAlreadyRunning)
            {
                // Becomes true once HD-RunApp has started and exited, whatever its exit code. The
                // flag makes sure the player is shut down at the end only when this tool launched
                // it.
                if (LaunchBrilaLix())
                {
                    isLaunchBrilaLixDone = true;
                    Logger.Info("Successfully Launched AppPlayer");
                }
            }
            if (m != null)
            {
                m.Close();
            }

            // A guest that gives no reply to ping ends the process silently with -1.
            if (!CheckIfGuestStarted(vmName))
            {
                Environment.Exit(-1);
            }

            backgroundWorker.ReportProgress(20, Strings.GetLocalizedString("RUNNING_COMMANDS_TEXT"));
            for (var i = 0; i < VMCommand.COMMAND.Length; i++)
            {
                // With three commands the bar shows 0, 20 and 40, so the first pass drops it back
                // from the 20 set just above.
                backgroundWorker.ReportProgress(20 * i, Strings.GetLocalizedString("RUNNING_COMMANDS_TEXT"));

                if (!string.IsNullOrEmpty(VMCommand.COMMAND[i]))
                {
                    var result = VmCmdHandler.RunCommand(VMCommand.COMMAND[i], vmName);
                    Logger.Info("result for run command" + result);
                    // Any reply other than "ok", compared without regard to case and including
                    // null, counts as a failure. The index is appended to the message, so a failed
                    // gsf command shows "...1". The player is then quit whether or not this tool
                    // launched it, and zygote is restarted before exiting.
                    if (String.Compare(result, "ok", true) != 0)
                    {
                        // When the OEM setting is on, the box is given a new Form as its owner;
                        // otherwise it is shown without an owner.
                        if (BrilaLix.renviNo.Common.Oem.Instance.IsHideMessageBoxIconInTaskBar)
                        {
                            System.Windows.Forms.MessageBox.Show(new System.Windows.Forms.Form(), Strings.GetLocalizedString("COMMANDS_ERROR_TEXT") + i, Strings.GetLocalizedString("ERROR_TEXT"));
                        }
                        else
                        {
                            System.Windows.Forms.MessageBox.Show(Strings.GetLocalizedString("COMMANDS_ERROR_TEXT") + i, Strings.GetLocalizedString("ERROR_TEXT"));
                        }
                        Logger.Error("error while executing command.." + VMCommand.COMMAND[i]);
                        ExitBrilaLix();
                        StopZygote(vmName);
                        StartZygote(vmName);
                        Environment.Exit(-1);
                    }
                }
            }

            System.Threading.Thread.Sleep(2000);

            backgroundWorker.ReportProgress(80, Strings.GetLocalizedString("QuittingText"));

            //Restart Zygote
            StopZygote(vmName);
            StartZygote(vmName);
            if (isLaunchBrilaLixDone)
            {
                ExitBrilaLix();
            }
            backgroundWorker.ReportProgress(100, Strings.GetLocalizedString("QuittingText"));
            backgroundWorker.CancelAsync();
        }

        private static void ExitBrilaLix()
        {
            try
            {
                // HD-Quit.exe is run with -h and waited on. Errors are logged and swallowed so
                // that the exit paths that call this still go on.
                string sFilePath = System.IO.Path.Combine(RegistryManager.Instance.InstallDir, "HD-Quit.exe");
                Logger.Info(string.Format("path to start launcher = {0}", sFilePath));

                using (Process process = new Process())
                {
                    process.StartInfo.FileName = sFilePath;
                    process.StartInfo.Arguments = "-h";
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.CreateNoWindow = true;
                    process.Start();
                    process.WaitForExit();
                }
            }
            catch (Exception e)
            {
                BrilaLix.renviNo.Common.Logger.Error(string.Format("Error Occured, Err: {0}", e.ToString()));
            }
        }
        static void StopZygote(string vmName)
        {
            // Looks up the VM's frontend server port and posts vmName as form data to the local
            // stopzygote endpoint.
            var url = String.Format("http://127.0.0.1:{0}/stopzygote", RegistryManager.Instance.mVmKeys[vmName].FrontendServerPort);
            var data = new Dictionary<string, string>();
            data.Add("vmName", vmName);
            Client.Post(url, data,null, false, vmName);
            Thread.Sleep(100);
        }
        static void StartZygote(string vmName)
        {
            var url = String.Format("http://127.0.0.1:{0}/startzygote", RegistryManager.Instance.mVmKeys[vmName].FrontendServerPort);
            var data = new Dictionary<string, string>();
            data.Add("vmName", vmName);
            Client.Post(url, data, null, false, vmName);
        }

        /// <summary>
        /// Only a null reply or an exception counts as not started; any other reply, even an error
        /// text, counts as started.
        /// </summary>
        private static bool CheckIfGuestStarted(string vmName)
        {
            try
            {
                var returnValue = VmCmdHandler.RunCommand("ping", vmName);
                if (returnValue == null)
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                BrilaLix.renviNo.Common.Logger.Error(string.Format("Error Occured, Err: {0}", e.ToString()));
                return false;
            }
            return true;
        }


        /// <summary>
        /// Returns true whenever HD-RunApp.exe starts and exits, without checking its exit code. It
        /// returns false if starting it throws, for example when the file is missing.
        /// </summary>
        private static bool LaunchBrilaLix()
        {
            try
            {
                string sFilePath = System.IO.Path.Combine(RegistryManager.Instance.InstallDir, s_RunAppFileName);
                Logger.Info(string.Format("path to start launcher = {0}", sFilePath));

                using (Process process = new Process())
                {
                    process.StartInfo.FileName = sFilePath;
                    process.StartInfo.Arguments = "-h";
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.CreateNoWindow = true;
                    process.Start();
                    process.WaitForExit();
                }
            }
            catch (Exception e)
            {
                BrilaLix.renviNo.Common.Logger.Error(string.Format("Error Occured, Err: {0}", e.ToString()));
                return false;
            }
            return true;
        }
    }
}
