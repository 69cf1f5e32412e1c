/*
 * Writes registry values for two VMs with freshly picked loopback ports, then runs HD-RunApp.exe
 * from the install folder and waits for it to exit. Disposing runs HD-Quit.exe the same way. xUnit
 * creates one instance for the test class through IClassFixture, so all its tests share one
 * emulator process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using BrilaLix.renviNo.Common;
using Microsoft.Win32;

namespace BrilaLix.renviNo.AndroidCommandRunner.Tests
{
    /// <summary>
    /// Writes the emulator's registry values before RegistryManager first reads them, then starts
    /// the stand-in emulator as App.LaunchBrilaLix does and quits it as App.ExitBrilaLix does.
    /// </summary>
    public class EmulatorFixture : IDisposable
    {
        /// <summary>
        /// Goes five levels up from the test output folder, then into stubs/Emulator/bin. The
        /// registry's InstallDir value is set to this path.
        /// </summary>
        public static readonly string InstallDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/Emulator/bin"));

        public EmulatorFixture()
        {
            // CreateSubKey also opens keys that already exist, so values from an earlier run are
            // overwritten. Writing under HKLM needs administrator rights.
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\BrilaLix\renviNo"))
            {
                key.SetValue("InstallDir", InstallDir);
                foreach (var vmName in new[] { "Android", "Android_1" })
                {
                    using (var guest = key.CreateSubKey(@"Guests\" + vmName))
                    {
                        // SetValue with an int stores a DWORD, which is what RegistryManager's int
                        // casts need.
                        guest.SetValue("FrontendServerPort", FreePort());
                        guest.SetValue("GuestServerPort", FreePort());
                    }
                }
            }
            Run("HD-RunApp.exe");
        }

        public void Dispose()
        {
            Run("HD-Quit.exe");
        }

        static void Run(string fileName)
        {
            // This is the first read of RegistryManager.Instance, so its cached values come from
            // the registry entries written just above.
            var startInfo = new ProcessStartInfo(Path.Combine(RegistryManager.Instance.InstallDir, fileName), "-h") { UseShellExecute = false, CreateNoWindow = true };
            // HD-RunApp returns once the guest answers ping, or after it gives up, while the
            // process it spawned keeps serving.
            Process.Start(startInfo).WaitForExit();
        }

        static int FreePort()
        {
            // Port 0 lets the operating system pick a free port, which is read back and then
            // released for the emulator to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
