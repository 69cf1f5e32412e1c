using System;
using System.Collections.Generic;
using BrilaLix.renviNo.Common.HTTP;

namespace BrilaLix.renviNo.Common
{
    public static class VmCmdHandler
    {
        /// <summary>
        /// Sends cmd to the VM's guest server: the first word is the path, the rest goes as "arg".
        /// Returns the guest's reply, null when none.
        /// </summary>
        public static string RunCommand(string cmd, string vmName)
        {
            var words = cmd.Split(new[] { ' ' }, 2);
            var data = new Dictionary<string, string>();
            if (words.Length > 1)
            {
                data.Add("arg", words[1]);
            }
            var url = String.Format("http://127.0.0.1:{0}/{1}", RegistryManager.Instance.mVmKeys[vmName].GuestServerPort, words[0]);
            return Client.Post(url, data, null, false, vmName);
        }
    }
}
