using System;
using Microsoft.Win32;
using System.IO;
using System.Diagnostics;

namespace SyneVio
{
    public static class Helper
    {
        /// <summary>
        /// Gets the PRINONIA application folder from windows registry
        /// </summary>
        public static string AppFolder
        {
          get
          {
              // Reads the install path from HKLM and falls back to the default folder, also when
              // the key is missing.
              RegistryKey prinoniaKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Cyvato\\PRINONIA");
              if (prinoniaKey == null)
                  return "C:\\Program Files\\Cyvato\\PRINONIA";
              string path = prinoniaKey.GetValue("Path", "C:\\Program Files\\Cyvato\\PRINONIA").ToString();
              prinoniaKey.Close();
              return path;
          }
        }

        /// <summary>
        /// Gets the PRINONIA app full filepath from windows registry
        /// </summary>
        public static string AppPath
        {
            get
            {
                RegistryKey prinoniaKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Cyvato\\PRINONIA");
                if (prinoniaKey == null)
                    return System.IO.Path.Combine("C:\\Program Files\\Cyvato\\PRINONIA", "PRINONIA.exe");
                string path = System.IO.Path.Combine(prinoniaKey.GetValue("Path", "C:\\Program Files\\Cyvato\\PRINONIA").ToString(), "PRINONIA.exe");
                prinoniaKey.Close();
                return path;
            }
        }

        /// <summary>
        /// Starts the PRINONIA app
        /// </summary>
        public static void StartPRINONIA()
        {
            try
            {
                // If the executable cannot be started, the troubleshooting page is opened instead.
                Process.Start(AppPath, "/silent");
            }
            catch
            {
                Process.Start("http://prinonia.cyvato.example/TroubleShooting.php");
            }
        }

        /// <summary>
        /// Sends command line to start dial
        /// </summary>
        /// <param name="destinationnumber">Destination number completely formatted</param>
        /// <param name="destinationname">Display name of the destination</param>
        /// <param name="prompt">prompt number editing in PRINONIA panel</param>
        public static void Dial(string destinationnumber, string destinationname, bool prompt)
        {
            try
            {
                // Double quotes are removed so that a number or name cannot break out of its
                // quoted argument.
                string command = string.Format("/dial \"{0}\"", (destinationnumber ?? "").Replace("\"", ""));
                // A null name is not equal to "", so it still adds an empty /destname argument.
                command += destinationname == "" ? "" : " /destname \"" + (destinationname ?? "").Replace("\"", "") + "\"";
                command += prompt ? " /prompt" : "";
                Process.Start(AppPath, command);
            }
            catch
            {
            }
        }
    }
}
