// Stand-in for PRINONIA.exe, the desktop client (not part of these sources). It writes its command
// line to stdout and appends it to PRINONIA.log beside itself. With /register it writes its folder as
// HKLM\SOFTWARE\Cyvato\PRINONIA "Path", as the installer does; with /silent it serves
// PRINONIAService.PRINONIAInterface at ipc://PRINONIA_<user>/Remoting, logs each StartCall, and
// writes its process id to PRINONIA.pid beside itself so that it can be stopped.
using System;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;

namespace PRINONIA
{
    class Client : MarshalByRefObject, PRINONIAService.PRINONIAInterface
    {
        public void StartCall(string endpointid, string destinationname, string destinationnumber)
        {
            Program.Log("StartCall endpoint=" + endpointid + " name=" + destinationname + " number=" + destinationnumber);
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    class Program
    {
        static readonly string folder = AppDomain.CurrentDomain.BaseDirectory;
        static readonly object logLock = new object();

        internal static void Log(string line)
        {
            Console.WriteLine(line);
            lock (logLock)
                File.AppendAllText(Path.Combine(folder, "PRINONIA.log"), line + Environment.NewLine);
        }

        static void Main(string[] args)
        {
            Log(string.Join(" ", args.Select(a => a.StartsWith("/") ? a : "\"" + a + "\"")));
            if (args.Contains("/register"))
            {
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey("SOFTWARE\\Cyvato\\PRINONIA"))
                    key.SetValue("Path", folder.TrimEnd(Path.DirectorySeparatorChar));
            }
            if (args.Contains("/silent"))
            {
                ChannelServices.RegisterChannel(new IpcChannel("PRINONIA_" + SyneVio.Common.NormalizedUsername), false);
                RemotingServices.Marshal(new Client(), "Remoting");
                File.WriteAllText(Path.Combine(folder, "PRINONIA.pid"), System.Diagnostics.Process.GetCurrentProcess().Id.ToString());
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
