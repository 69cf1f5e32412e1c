// Stand-in for the emulator, a host program that is not rebuilt here. As HD-RunApp.exe it brings up
// the "Android" VM: a process serving that VM's frontend and guest ports from the registry. As
// HD-Quit.exe it asks that process to quit.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using BrilaLix.renviNo.Common;
using BrilaLix.renviNo.Common.HTTP;

namespace BrilaLix.renviNo.Emulator
{
    class Program
    {
        const string VmName = "Android";

        static int Main(string[] args)
        {
            var exePath = Assembly.GetEntryAssembly().Location;
            if (args.Length > 0 && args[0] == "serve")
            {
                Serve();
            }
            else if (Path.GetFileNameWithoutExtension(exePath) == "HD-Quit")
            {
                var url = String.Format("http://127.0.0.1:{0}/quit", RegistryManager.Instance.mVmKeys[VmName].FrontendServerPort);
                Client.Post(url, new Dictionary<string, string>(), null, false, VmName);
            }
            else if (VmCmdHandler.RunCommand("ping", VmName) == null)
            {
                Process.Start(new ProcessStartInfo(exePath, "serve") { UseShellExecute = false });
                // Waits up to about 30 s for the guest to answer.
                for (var i = 0; VmCmdHandler.RunCommand("ping", VmName) == null; i++)
                {
                    if (i == 60)
                    {
                        return 1;
                    }
                    Thread.Sleep(500);
                }
            }
            return 0;
        }

        static void Serve()
        {
            Mutex m = null;
            Utils.IsAlreadyRunning(Common.Strings.GetPlayerLockName(VmName), ref m);
            var vm = RegistryManager.Instance.mVmKeys[VmName];
            var listener = new HttpListener();
            listener.Prefixes.Add(String.Format("http://127.0.0.1:{0}/", vm.FrontendServerPort));
            listener.Prefixes.Add(String.Format("http://127.0.0.1:{0}/", vm.GuestServerPort));
            listener.Start();
            string path;
            do
            {
                var context = listener.GetContext();
                path = context.Request.Url.AbsolutePath.Trim('/');
                string arg = null;
                using (var reader = new StreamReader(context.Request.InputStream))
                {
                    foreach (var field in reader.ReadToEnd().Split('&'))
                    {
                        if (field.StartsWith("arg="))
                        {
                            arg = Uri.UnescapeDataString(field.Substring(4));
                        }
                    }
                }
                var reply = Answer(path, arg);
                Console.WriteLine("{0} {1}: {2}", path, arg, reply);
                var body = Encoding.UTF8.GetBytes(reply);
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            } while (path != "quit");
            listener.Stop();
            if (m != null)
            {
                m.Close();
            }
        }

        static string Answer(string path, string arg)
        {
            switch (path)
            {
                case "ping":
                case "removeaccountsinfo":
                case "stopzygote":
                case "startzygote":
                case "quit":
                    return "ok";
                case "clearappdata":
                    return String.IsNullOrEmpty(arg) ? "error: no package given" : "ok";
                default:
                    return "error: unknown command " + path;
            }
        }
    }
}
