/*
 * Acts as an installer helper driven by command-line switches parsed through InstallLib.Arguments:
 * when a switch is "true" it precompiles and COM-registers the product assemblies under instdir,
 * undoes that on uninstall, offers to close a running Outlook, or asks the shell to load an object
 * by class ID. Each tool step launches a hidden .NET 2.0 ngen.exe or regasm.exe process and does
 * not wait for it. Main returns 1 only when the user declines to close Outlook, and 0 otherwise,
 * including after any exception.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace installactions
{
    class Program
    {
        #region Call into Shell32.Dll

        /// <summary>
        /// PreserveSig = false turns a failing HRESULT into an exception, which Main's catch turns
        /// into exit code 0.
        /// </summary>
        [DllImport("shell32.dll", PreserveSig = false)]
        private static extern void SHLoadInProc(
            [MarshalAs(UnmanagedType.LPStruct)][In] Guid rclsid);

        #endregion

        #region Member Variables

        /// <summary>
        /// Class ID handed to SHLoadInProc when the start switch is given.
        /// </summary>
        static Guid CLSID_MyBandLoader = new Guid("97269FFE-DB23-4212-83B3-483BD9F64E01");

        #endregion


        #region The mutual static voids

        [STAThread]
        static int Main(string[] args)
        {
            try
            {
                InstallLib.Arguments arguments = new InstallLib.Arguments(args);

                // A bare switch such as /install is stored as "true", so /install=true also
                // matches; a missing switch reads as null and fails the comparison.
                if (arguments["install"] == "true")
                {
                    Console.WriteLine("Using ngen to optimize the installation...");

                    // Without an instdir value, Path.Combine receives null and throws, so nothing
                    // is installed and Main still returns 0.
                    NGEN(System.IO.Path.Combine(arguments["instdir"], "PRINONIA.exe"));
                    NGEN(System.IO.Path.Combine(arguments["instdir"], "PRINONIADeskband.dll"));
                    NGEN(System.IO.Path.Combine(arguments["instdir"], "PRINONIAExplorer.dll"));
                    NGEN(System.IO.Path.Combine(arguments["instdir"], "SyneVio.dll"));       

                    // Only the deskband and explorer assemblies are registered for COM. PRINONIA.exe
                    // and SyneVio.dll are only precompiled.
                    REGASM(System.IO.Path.Combine(arguments["instdir"], "PRINONIADeskband.dll"));
                    REGASM(System.IO.Path.Combine(arguments["instdir"], "PRINONIAExplorer.dll"));
                }

                // Install and uninstall are separate checks, so passing both runs both in that
                // order.
                if (arguments["uninstall"] == "true")
                {
                    NGENUninstall(System.IO.Path.Combine(arguments["instdir"], "PRINONIA.exe"));
                    NGENUninstall(System.IO.Path.Combine(arguments["instdir"], "PRINONIADeskband.dll"));
                    NGENUninstall(System.IO.Path.Combine(arguments["instdir"], "PRINONIAExplorer.dll"));
                    NGENUninstall(System.IO.Path.Combine(arguments["instdir"], "SyneVio.dll"));
                    REGASMUninstall(System.IO.Path.Combine(arguments["instdir"], "PRINONIADeskband.dll"));
                    REGASMUninstall(System.IO.Path.Combine(arguments["instdir"], "PRINONIAExplorer.dll"));
                }

                if (arguments["closeoutlook"] == "true")
                {
                    // GetActiveObject throws when no Outlook instance is registered as running,
                    // and the catch then returns 0.
                    object obj = System.Runtime.InteropServices.Marshal.GetActiveObject("Outlook.Application");

                    if (obj != null)
                    {
                        if (System.Windows.Forms.MessageBox.Show("Would you like to close Outlook? This is required for the installer to continue.", "Outlook is Running!", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Exclamation) == System.Windows.Forms.DialogResult.Yes)
                        {
                            object objProperty;

                            // Session and Quit are late-bound through reflection, so no Outlook
                            // type library is referenced; Logoff runs on the session before Quit.
                            objProperty = obj.GetType().InvokeMember("Session", System.Reflection.BindingFlags.GetProperty, null, obj, null);

                            objProperty.GetType().InvokeMember("Logoff", System.Reflection.BindingFlags.InvokeMethod, null, objProperty, null);
                            obj.GetType().InvokeMember("Quit", System.Reflection.BindingFlags.InvokeMethod, null, obj, null);

                            // Releases both runtime-callable wrappers, the session first, before
                            // reporting success.
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(objProperty);
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(obj);
                            return 0;
                        }
                        else
                        {
                            return 1;
                        }
                    }
                    else
                    {
                        return 0;
                    }
                }
                // Reached only when closeoutlook is not "true", because that branch always
                // returns.
                if (arguments["start"] == "true")
                    SHLoadInProc(CLSID_MyBandLoader);

                return 0;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Drops the last segment of the system directory to get the Windows folder; for example,
        /// C:\Windows\System32 gives C:\Windows\Microsoft.NET\Framework\v2.0.50727\.
        /// </summary>
        private static string GetWindowsPath()
        {
            string winDir = Environment.SystemDirectory;
            winDir = winDir.Substring(0, winDir.LastIndexOf("\\"));
            return Path.Combine(winDir, @"Microsoft.NET\Framework\v2.0.50727\");
        }

        /// <summary>
        /// Strips double quotes so a quoted argument is not quoted twice when wrapped below; for
        /// example, "C:\App" becomes C:\App, and null passes through.
        /// </summary>
        private static string SanitizePath(string path)
        {
            return path == null ? path : path.Replace("\"", "");
        }

        /// <summary>
        /// /queue:1 queues the native image at priority 1 for the ngen service rather than
        /// compiling it at once.
        /// </summary>
        private static void NGEN(string path)
        {
            string NGEN = Path.Combine(GetWindowsPath(), "ngen.exe");

            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo(NGEN,
                "install \"" + SanitizePath(path) + "\" /queue:1 /silent");
            startInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
            System.Diagnostics.Process.Start(startInfo);
        }

        private static void NGENUninstall(string path)
        {
            string NGEN = Path.Combine(GetWindowsPath(), "ngen.exe");

            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo(NGEN,
                "uninstall \"" + SanitizePath(path) + "\"");
            startInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
            System.Diagnostics.Process.Start(startInfo);
        }

        /// <summary>
        /// /codebase records the file's location in the registry, so COM can load the assembly from
        /// instdir.
        /// </summary>
        private static void REGASM(string path)
        {
            string REGASM = Path.Combine(GetWindowsPath(), "regasm.exe");

            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo(REGASM,
                "\"" + SanitizePath(path) + "\" /silent /codebase");
            startInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
            System.Diagnostics.Process.Start(startInfo);
        }

        /// <summary>
        /// /unregister removes the registry entries that REGASM added for the same path.
        /// </summary>
        private static void REGASMUninstall(string path)
        {
            string REGASM = Path.Combine(GetWindowsPath(), "regasm.exe");

            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo(REGASM,
                "\"" + SanitizePath(path) + "\" /unregister");
            startInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
            System.Diagnostics.Process.Start(startInfo);
        }
        #endregion
    }
}
