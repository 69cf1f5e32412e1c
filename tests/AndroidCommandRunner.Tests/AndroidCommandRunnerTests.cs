/*
 * xUnit tests that drive the Common helpers against the emulator process that EmulatorFixture
 * starts once for the class. They cover the player mutex, registry reading with case-insensitive
 * VM names, commands sent to a running and a non-running guest, direct frontend posts, localized
 * strings and the logger's file output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using BrilaLix.renviNo.Common;
using BrilaLix.renviNo.Common.HTTP;
using Microsoft.Win32;
using Xunit;

namespace BrilaLix.renviNo.AndroidCommandRunner.Tests
{
    public class AndroidCommandRunnerTests : IClassFixture<EmulatorFixture>
    {
        [Fact]
        public void PlayerLockIsTakenWhenFreeAndReportedWhileHeld()
        {
            Mutex m = null;
            Assert.False(Utils.IsAlreadyRunning(Common.Strings.GetPlayerLockName("Android"), ref m));
            Assert.NotNull(m);

            Mutex second = null;
            // The name already exists from the first call, which still holds m, so this call
            // reports it as held and hands back null.
            Assert.True(Utils.IsAlreadyRunning(Common.Strings.GetPlayerLockName("Android"), ref second));
            Assert.Null(second);
            m.Close();
        }

        [Fact]
        public void RegistryManagerReadsInstallDirAndPortsOfEveryVm()
        {
            using (var guest = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\BrilaLix\renviNo\Guests\Android"))
            {
                Assert.Equal(EmulatorFixture.InstallDir, RegistryManager.Instance.InstallDir);
                // ANDROID and android both find the Android entry because mVmKeys compares keys
                // ignoring case. GetValue gives a boxed int, which Assert.Equal compares by value.
                Assert.Equal(guest.GetValue("FrontendServerPort"), RegistryManager.Instance.mVmKeys["ANDROID"].FrontendServerPort);
                Assert.Equal(guest.GetValue("GuestServerPort"), RegistryManager.Instance.mVmKeys["android"].GuestServerPort);
            }
            // No subkey is named Unknown, so the dictionary indexer throws rather than returning a
            // default.
            Assert.Throws<KeyNotFoundException>(() => RegistryManager.Instance.mVmKeys["Unknown"]);
        }

        [Fact]
        public void GuestThatIsNotStartedAnswersNothing()
        {
            // Android_1 has ports in the registry, but the fixture starts a process only for
            // Android. The connection fails, and Client.Post turns that into null.
            Assert.Null(VmCmdHandler.RunCommand("ping", "Android_1"));
        }

        [Fact]
        public void EveryCommandRunsInTheStartedGuest()
        {
            Assert.NotNull(VmCmdHandler.RunCommand("ping", "Android"));
            // Each entry is sent as a whole command line. The compare ignores case, and a null
            // reply compares nonzero, so a silent guest fails the check.
            foreach (var command in VMCommand.COMMAND)
            {
                Assert.Equal(0, String.Compare(VmCmdHandler.RunCommand(command, "Android"), "ok", true));
            }
        }

        [Fact]
        public void ZygoteStopsAndStartsThroughTheFrontendServer()
        {
            // These go straight to the frontend port with Client.Post, whereas VmCmdHandler always
            // uses the guest port. The vmName field is not "arg", so the serving loop does not
            // read it.
            foreach (var path in new[] { "stopzygote", "startzygote" })
            {
                var url = String.Format("http://127.0.0.1:{0}/{1}", RegistryManager.Instance.mVmKeys["Android"].FrontendServerPort, path);
                var data = new Dictionary<string, string>();
                data.Add("vmName", "Android");
                Assert.Equal("ok", Client.Post(url, data, null, false, "Android"));
            }
        }

        [Fact]
        public void CommandTheGuestRejectsDoesNotAnswerOk()
        {
            // No argument is given, so no arg field is posted and the reply differs from ok.
            Assert.NotEqual(0, String.Compare(VmCmdHandler.RunCommand("clearappdata", "Android"), "ok", true));
        }

        [Fact]
        public void EveryKeyTheToolUsesHasTextAndAnUnknownKeyComesBackAsItself()
        {
            foreach (var key in new[] { "TOOL_SUCCESS_TEXT", "SUCCESS_TEXT", "LAUNCHING_BRILALIX_TEXT", "RUNNING_COMMANDS_TEXT", "COMMANDS_ERROR_TEXT", "ERROR_TEXT", "QuittingText" })
            {
                // Each key must resolve to text other than itself in the current UI culture. The
                // final check relies on the fallback to the key.
                Assert.NotEqual(key, Locale.Strings.GetLocalizedString(key));
            }
            Assert.Equal("NO_SUCH_KEY", Locale.Strings.GetLocalizedString("NO_SUCH_KEY"));
        }

        [Fact]
        public void LoggerAppendsInfoAndErrorLinesToItsFile()
        {
            // GetTempFileName creates an empty file, so exactly the two appended lines are
            // expected.
            var logFile = Path.GetTempFileName();
            Logger.InitLog(logFile, "tests", false);
            Logger.Info("first message");
            Logger.Error("second message");
            // Resetting to the defaults keeps later log writes out of this temp file.
            Logger.InitLog(null, null, false);

            var lines = File.ReadAllLines(logFile);
            Assert.Equal(2, lines.Length);
            Assert.Contains("tests INFO: first message", lines[0]);
            Assert.Contains("tests ERROR: second message", lines[1]);
        }
    }
}
