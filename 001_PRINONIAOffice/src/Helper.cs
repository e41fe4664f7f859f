using System;
using System.IO;

namespace PRINONIAOffice
{
    public static class Helper
    {

        public static Microsoft.Win32.RegistryKey reg = null;
        public static string appPath = "";


        /// <summary>
        /// Reads the install path on every call. If the key is missing, the exception is swallowed
        /// and appPath keeps its previous value.
        /// </summary>
        public static void PreInit()
        {
            // wrapped in try catch because this runs unintetionally in other applications also that may or may not have dll's
            try
            {
                // default value will be null, if they don't' have PRINONIA installed.
                reg = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Cyvato\\PRINONIA");
                // Falls back to the default install folder when the key exists but has no Path
                // value.
                appPath = Path.Combine(reg.GetValue("Path", "C:\\Program Files\\Cyvato\\PRINONIA").ToString(), "PRINONIA.exe");
                reg.Close();
            }
            catch { } // just be quiet because we don't want error handling running when we don't have PRINONIA installed
        }

        public static void Dial(string destinationnumber, string destinationname, bool prompt)
        {
            Helper.PreInit();
            try
            {
                // Builds e.g. /dial "555 1234" /destname "Smith, Ann" /prompt.
                string destination = string.Format("/dial \"{0}\"", StripArgumentQuoting(destinationnumber));
                destination += destinationname == "" ? "" : " /destname \"" + StripArgumentQuoting(destinationname) + "\"";
                destination += prompt ? " /prompt" : "";
                System.Diagnostics.Process.Start(appPath, destination);
            }
            catch { } // just be quiet. Program to start not installed.
        }

        // keeps a value inside its quoted command line argument
        private static string StripArgumentQuoting(string value)
        {
            // Removing quotes and backslashes stops a value from ending its quoted argument early,
            // e.g. Ann "A" becomes Ann A.
            return value == null ? null : value.Replace("\"", "").Replace("\\", "");
        }

    }
}
