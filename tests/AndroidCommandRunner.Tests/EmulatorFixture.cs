using System;
using System.Net;
using System.Net.Sockets;
using Microsoft.Win32;

namespace BrilaLix.renviNo.AndroidCommandRunner.Tests
{
    /// <summary>
    /// Writes the emulator's registry values before RegistryManager first reads them.
    /// </summary>
    public class EmulatorFixture
    {
        public static readonly string InstallDir = AppDomain.CurrentDomain.BaseDirectory;

        public EmulatorFixture()
        {
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\BrilaLix\renviNo"))
            {
                key.SetValue("InstallDir", InstallDir);
                foreach (var vmName in new[] { "Android", "Android_1" })
                {
                    using (var guest = key.CreateSubKey(@"Guests\" + vmName))
                    {
                        guest.SetValue("FrontendServerPort", FreePort());
                        guest.SetValue("GuestServerPort", FreePort());
                    }
                }
            }
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
