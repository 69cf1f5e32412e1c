/*
 * Reads the emulator's install folder and the port numbers of each VM from the local machine
 * registry on first access to Instance. It keeps them for the life of the process, so it never
 * sees values written to the registry after that first read.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace BrilaLix.renviNo.Common
{
    /// <summary>
    /// The emulator's install settings under HKLM\SOFTWARE\BrilaLix\renviNo, read once.
    /// </summary>
    public class RegistryManager
    {
        /// <summary>
        /// Lazy defaults to thread-safe initialization, so concurrent first callers build only one
        /// instance. An exception from the constructor is cached and rethrown on every later
        /// access.
        /// </summary>
        static readonly Lazy<RegistryManager> s_Instance = new Lazy<RegistryManager>(() => new RegistryManager());

        public static RegistryManager Instance
        {
            get { return s_Instance.Value; }
        }

        /// <summary>
        /// Null when the InstallDir value is absent. A non-string value makes the cast throw.
        /// </summary>
        public string InstallDir;

        // Keyed by VM name, one entry per subkey of Guests; key names ignore case as Windows does.
        public Dictionary<string, VmKeys> mVmKeys = new Dictionary<string, VmKeys>(StringComparer.OrdinalIgnoreCase);

        public class VmKeys
        {
            public int FrontendServerPort;
            public int GuestServerPort;
        }

        RegistryManager()
        {
            // A missing base key or Guests key makes OpenSubKey return null, and the next member
            // access throws.
            using (var baseKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\BrilaLix\renviNo"))
            using (var guests = baseKey.OpenSubKey("Guests"))
            {
                InstallDir = (string)baseKey.GetValue("InstallDir");
                foreach (var vmName in guests.GetSubKeyNames())
                {
                    using (var guest = guests.OpenSubKey(vmName))
                    {
                        // Both casts need DWORD values. A missing value gives null and the
                        // unboxing throws, as does a string value.
                        mVmKeys[vmName] = new VmKeys
                        {
                            FrontendServerPort = (int)guest.GetValue("FrontendServerPort"),
                            GuestServerPort = (int)guest.GetValue("GuestServerPort")
                        };
                    }
                }
            }
        }
    }
}
