/*
 * Registers or unregisters the types found in a built assembly, loading that assembly inside a
 * temporary AppDomain. Execute creates the domain and unwraps an OBDELIXPrimaryOutput proxy in it.
 * It calls SetHandle so that later message boxes have an owner window, then calls
 * RegisterPrimaryOutput, and finally unloads the domain. RegisterPrimaryOutput walks the public
 * classes of the assembly and picks a handler from each class's direct base type name. It creates
 * an instance and calls the matching Perform method, reports the outcome in a message box, and
 * disposes the instance through reflection. Add-ins are written under per-host Office keys, while
 * smart tag actions and recognizers are written under the Office Common Smart Tag keys, named by
 * type GUID.
 */
using System;
using System.Reflection;
using System.IO;
using Microsoft.Win32;
using System.Security.Permissions;
using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
namespace ObroVik.SmartTag
{
	// OBDELIX Smart Tag registration
    internal class RegistrationRunner
    {
        /// <summary>
        /// The handle becomes the owner window of every message box shown during the run. opMode is
        /// passed on as an int, and each message treats any value other than Register as
        /// unregistering. Failures in creating the domain or the proxy reach the caller only after
        /// the finally block has cleaned up.
        /// </summary>
        public static void Execute(string assemblyfile,
            OBDELIXMode opMode, string kind, string configurationName, string projectFolder, int handle)
        {
            AppDomain oldDomain = null;
            AppDomain newDomain = null;
            // A new GUID gives each call's domain a distinct friendly name, for example
            // "OBDELIXReg: " followed by the GUID text.
            string name = "OBDELIXReg: " + System.Guid.NewGuid().ToString();
            // The path is made absolute here, in the calling process, so a relative path is
            // resolved against this process's current directory before it is handed to the other
            // domain.
            string primaryOutput = Path.GetFullPath(assemblyfile);
            OBDELIXPrimaryOutput obdelixPrimaryOutput = null;
            System.Security.Policy.Evidence evidence = null;
            try
            {
                oldDomain = AppDomain.CurrentDomain;
                // Unwrapping the proxy below makes this domain resolve the assembly holding
                // OBDELIXPrimaryOutput. The handler must be attached before that call and stays
                // attached until the finally block.
                oldDomain.AssemblyResolve += new ResolveEventHandler(AssemblyResolveEventHandler);
                // Create a new application domain.
                newDomain = AppDomain.CreateDomain(name, evidence);
                if (newDomain == null)
                    throw new ApplicationException("Unable to create an instance of the AppDomain class.");

                // The `as` cast yields null instead of throwing when the unwrapped object is not
                // an OBDELIXPrimaryOutput; the check below handles that case.
                obdelixPrimaryOutput = newDomain.CreateInstanceFromAndUnwrap(
                    Assembly.GetAssembly(typeof(OBDELIXPrimaryOutput)).Location,
                    typeof(OBDELIXPrimaryOutput).FullName) as OBDELIXPrimaryOutput;

                // Only a live proxy is used. Every later call crosses into the new domain, so the
                // target assembly is loaded there and not in the caller's domain.
                if (obdelixPrimaryOutput != null)
                {
                    // SetHandle has to run before RegisterPrimaryOutput, because the message boxes
                    // shown during registration take mainWindow as their owner.
                    obdelixPrimaryOutput.SetHandle(handle);
                    obdelixPrimaryOutput.RegisterPrimaryOutput(primaryOutput, (int) opMode, kind, configurationName, projectFolder, newDomain);
                }
                else
                    throw new ApplicationException("Unable to create proxy for the OBDELIXPrimaryOutput class.");
            }
            finally
            {
                // Both cleanups run on success and on failure. Unloading the domain also drops the
                // assembly that RegisterPrimaryOutput loaded with LoadFrom, since a single
                // assembly can't be unloaded on its own.
                if (oldDomain != null)
                    oldDomain.AssemblyResolve -= new ResolveEventHandler(AssemblyResolveEventHandler);
                if (newDomain != null)
                    AppDomain.Unload(newDomain);
            }
        }
        /// <summary>
        /// Answers every resolve request in the calling domain with this assembly, whatever name
        /// was asked for. The proxy's type OBDELIXPrimaryOutput is defined in this same assembly.
        /// </summary>
        public static Assembly AssemblyResolveEventHandler(object sender, ResolveEventArgs args)
        {
            return typeof(RegistrationRunner).Assembly;
        }
    }

    /// <summary>
    /// Marks problems with an add-in's own settings, such as an empty SupportedApps or a missing
    /// ProgID. RegisterPrimaryOutput catches it ahead of the general Exception handler and shows
    /// its message as a warning instead of an error dialog, so it must stay a subclass of Exception
    /// and that catch must stay first.
    /// </summary>
    internal class SpecialWarningException : Exception { 
      public SpecialWarningException()
        {
        }

        public SpecialWarningException(string message)
            : base(message)
        {
        } 
    }

    /// <summary>
    /// Derives from MarshalByRefObject so that the caller holds only a proxy and every method runs
    /// inside the domain that created it. The mainWindow field is shared by all message boxes and
    /// is set by SetHandle.
    /// </summary>
    internal class OBDELIXPrimaryOutput : MarshalByRefObject
    {
        private MainWindow mainWindow;

        /// <summary>
        /// The parameterless constructor is the one CreateInstanceFromAndUnwrap uses when it is
        /// given only an assembly path and a type name.
        /// </summary>
        public OBDELIXPrimaryOutput()
        {
        }

        public void SetHandle(int handle)
        {
            // Wraps the raw handle so it can be passed as an IWin32Window owner to
            // MessageBox.Show.
            this.mainWindow = new MainWindow(handle);
        }

        /// <summary>
        /// Sizes the buffer from the stream length and fills it with one Read call. The stream is
        /// closed in finally even when opening succeeded but reading throws. FileMode.Open throws
        /// when the file does not exist.
        /// </summary>
        private byte[] LoadFile(string filename)
        {
            System.IO.FileStream fs = null;
            byte[] buffer = null;
            try {
                fs = new System.IO.FileStream(filename, System.IO.FileMode.Open);
                buffer = new byte[(int)fs.Length];
                fs.Read(buffer, 0, buffer.Length);
            }
            finally{
                if(fs != null)
                    fs.Close();
            }
            return buffer;
        }

        private string GetErrorNumber(int number)
        {
            // For example, 5 gives " Error code is 5.", with a leading space so it can be appended
            // to another sentence.
            return " Error code is " + number.ToString() + ".";
        }

        /// <summary>
        /// The {0} placeholder in the title is filled with the sender's full type name. Callers
        /// here pass this, so the title starts with "ObroVik.SmartTag.OBDELIXPrimaryOutput error:".
        /// </summary>
        public void ShowErrorDialog(object sender, Exception e)
        {
            string prompt = "Error occured in the code of Add-in Express .NET (MS Office) library. " +
                "See 'Details' section to get more detailed information about the error.";
            string title = "{0} error: the add-in has fired an exception. ";
            OBDELIXExceptionManager.ShowDialog(string.Format(title, sender.GetType().FullName), 
                prompt, e, 
                System.Windows.Forms.MessageBoxButtons.OK, 
                System.Windows.Forms.MessageBoxIcon.Error,
                OBDELIXExceptionManager.UserErrorDefaultButton.Default
                );
        }

        /// <summary>
        /// Failures fall into two groups. A failure to load the assembly or enumerate its types
        /// reaches the outer catch, shows one error dialog and ends the scan. A failure while
        /// handling one type is caught per type, so the remaining types are still processed.
        /// </summary>
        public void RegisterPrimaryOutput(string primaryOutput, 
            int opMode, 
            string kind, 
            string configurationName, 
            string projectFolder,
            System.AppDomain domain)
        {
            Assembly assembly = null;
            try
            {
                // The assembly is loaded into the domain this object lives in, which is the
                // temporary domain created by Execute.
                assembly = Assembly.LoadFrom(primaryOutput);
                if (assembly != null)
                {
                    object moduleObj = null;
                    Type[] types;
                    foreach (Module mod in assembly.GetModules())
                    {
                        // GetTypes throws if any type in the module can't be loaded. That
                        // exception is not handled per type, so it ends the whole scan through the
                        // outer catch.
                        types = mod.GetTypes();
                        {
                            foreach (Type t in types)
                            {
                                // Only public classes are considered. Matching compares the
                                // BaseType name only, so a class that derives from a subclass of
                                // one of these bases is skipped.
                                if (t.IsPublic && t.IsClass)
                                {
                                    try
                                    {
                                        if (Globals.CompareOBDELIXStrings(t.BaseType.FullName, "ObroVik.MSO.OBDELIXAddinModule"))
                                        {
                                            // CreateInstance needs a public parameterless
                                            // constructor. Without one it throws, and the general
                                            // catch below turns that into an error dialog for this
                                            // type only.
                                            moduleObj = Activator.CreateInstance(t);
                                            if (moduleObj != null)
                                            {
                                                // PerformAddinRegistration either returns true or
                                                // throws, so the "Can't" message is not shown by the
                                                // add-in path as written.
                                                if (PerformAddinRegistration(moduleObj, opMode))
                                                    MessageBox.Show(this.mainWindow, "Successfully " + ((opMode == (int)OBDELIXMode.Register) ? "registered" : "unregistered") + " OBDELIX "
                                                        + "Add-in, " + t.FullName, "Add-in Express .NET", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                                else
                                                    MessageBox.Show(this.mainWindow, "Can't " + ((opMode == (int)OBDELIXMode.Register) ? "register" : "unregister") + " OBDELIX "
                                                        + "Add-in, " + t.FullName, "Add-in Express .NET", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                            }
                                        }
                                        else if (Globals.CompareOBDELIXStrings(t.BaseType.FullName, "ObroVik.RTD.ADXRTDServerModule"))
                                        {
                                            MessageBox.Show(this.mainWindow, "Successfully " + ((opMode == (int)OBDELIXMode.Register) ? "registered" : "unregistered") + " OBDELIX "
                                                + "RTD Server, " + t.FullName, "Add-in Express .NET", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                        }
                                        else if (Globals.CompareOBDELIXStrings(t.BaseType.FullName, "ObroVik.SmartTag.OBDELIXSmartTagActionImpl"))
                                        {
                                            moduleObj = Activator.CreateInstance(t);
                                            if (moduleObj != null)
                                            {
                                                if (PerformSmartTagActionRegistration(moduleObj, t, opMode))
                                                    MessageBox.Show(this.mainWindow, "Successfully " + ((opMode == (int)OBDELIXMode.Register) ? "registered" : "unregistered") + " OBDELIX "
                                                        + "Smart Tag Action, " + t.FullName, "Add-in Express .NET", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                                else
                                                    MessageBox.Show(this.mainWindow, "Can't " + ((opMode == (int)OBDELIXMode.Register) ? "register" : "unregister") + " OBDELIX "
                                                        + "Smart Tag Action, " + t.FullName, "Add-in Express .NET", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                            }
                                        }
                                        else if (Globals.CompareOBDELIXStrings(t.BaseType.FullName, "ObroVik.SmartTag.OBDELIXSmartTagRecognizerImpl"))
                                        {
                                            moduleObj = Activator.CreateInstance(t);
                                            if (moduleObj != null)
                                            {
                                                if (PerformSmartTagRecognizerRegistration(moduleObj, t, opMode))
                                                    MessageBox.Show(this.mainWindow, "Successfully " + ((opMode == (int)OBDELIXMode.Register) ? "registered" : "unregistered") + " OBDELIX "
                                                        + "Smart Tag Recognizer, " + t.FullName, "Add-in Express .NET", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                                else
                                                    MessageBox.Show(this.mainWindow, "Can't " + ((opMode == (int)OBDELIXMode.Register) ? "register" : "unregister") + " OBDELIX "
                                                        + "Smart Tag Recognizer, " + t.FullName, "Add-in Express .NET", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                            }
                                        }
                                    }
                                    catch (SpecialWarningException s)
                                    {
                                        // The warning box has no owner window, unlike the result
                                        // messages. The instance is still disposed in the finally
                                        // block.
                                        MessageBox.Show(s.Message, "Add-in Express .NET", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                                    }
                                    catch (Exception e)
                                    {
                                        ShowErrorDialog(this, e);
                                    }
                                    finally
                                    {
                                        // moduleObj is declared outside the loop. Resetting it to
                                        // null after Dispose keeps a later type that creates no
                                        // instance, such as the RTD branch, from disposing the
                                        // previous object a second time.
                                        if (moduleObj != null)
                                        {
                                            // Dispose is invoked by name, late bound. If it
                                            // throws, the exception leaves this finally block,
                                            // passes through the type loop and ends the scan at
                                            // the outer catch.
                                            moduleObj.GetType().InvokeMember("Dispose", BindingFlags.InvokeMethod, null, moduleObj, null);
                                            moduleObj = null;
                                        }
					                }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ShowErrorDialog(this, e);
            }
            finally
            {
                // Only the local reference is cleared. The assembly stays loaded until Execute
                // unloads the domain.
                assembly = null;
            }
        }

        /// <summary>
        /// For each registrable type that has both a GUID and a ProgID, it checks that
        /// CLSID\{guid}\ProgID holds that same ProgID. It then sets the default value of
        /// InprocServer32 to the full path of mscoree.dll, taken from the system folder when
        /// mscoreePath is empty and from mscoreePath otherwise. Any exception for one type is
        /// swallowed and the next type is tried.
        /// </summary>
        private void SetFullPathForMscoree(Assembly assembly, System.Runtime.InteropServices.RegistrationServices regService, string mscoreePath)
        {
            Guid guid = System.Guid.Empty;
            string progID;
            Type[] types = regService.GetRegistrableTypesInAssembly(assembly);
            foreach (Type t in types)
            {
                try
                {
                    guid = t.GUID;
                    progID = regService.GetProgIdForType(t);
                    if (guid != System.Guid.Empty && progID != string.Empty)
                    {
                        // Guid.ToString() has no braces, so they are added here to form the CLSID
                        // subkey name.
                        using (OBDELIXRegistry reg = OBDELIXRegistry.ClassesRoot.OpenKey("CLSID\\{" + guid.ToString() + "}\\ProgID", false))
                        {
                            if (reg.CurrentKey != null)
                            {
                                // A missing default value reads as string.Empty, and that never
                                // matches the non-empty progID checked above.
                                string pid = (string)reg.CurrentKey.GetValue("", string.Empty);
                                if (Globals.CompareOBDELIXStrings(pid, progID))
                                {
                                    using (OBDELIXRegistry regInproc32 = OBDELIXRegistry.ClassesRoot.OpenKey("CLSID\\{" + guid.ToString() + "}\\InprocServer32", true))
                                    {
                                        if (regInproc32.CurrentKey != null)
                                        {
                                            if (mscoreePath == string.Empty)
                                                regInproc32.CurrentKey.SetValue("", System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "mscoree.dll"));
                                            else
                                                regInproc32.CurrentKey.SetValue("", System.IO.Path.Combine(mscoreePath, "mscoree.dll"));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Returns the position of the enum member among the enum's public static fields. GetRegKey
        /// relies on that order matching Consts.obdelixOfficeAppKeys. A value that is not a single
        /// named member gives -1.
        /// </summary>
        private int IndexOfApp(OBDELIXOfficeHostApp host)
        {
            // For example, the third field declared in the enum gives 2. A combined flags value
            // formats as "a, b", GetField returns null for it, and the search yields -1.
            return System.Array.IndexOf(host.GetType().GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.GetField),
                        host.GetType().GetField(host.ToString(), BindingFlags.Static | BindingFlags.Public | BindingFlags.GetField));
        }

        /// <summary>
        /// MapPoint and Visio use their own key template. Every other host uses the add-in
        /// template, with the host's key from Consts.obdelixOfficeAppKeys as {0} and pID as {1}.
        /// PerformAddinRegistration calls this with string.Empty to get the parent key from which
        /// the ProgID subkey is deleted. An index of -1 from IndexOfApp throws
        /// IndexOutOfRangeException when the array is read.
        /// </summary>
        private string GetRegKey(OBDELIXOfficeHostApp host, string pID)
        {
            int index = IndexOfApp(host);
            if (host == OBDELIXOfficeHostApp.ohaMapPoint || host == OBDELIXOfficeHostApp.ohaVisio)
                return string.Format(Consts.obdelixMapPointAndVisioRegKey, Consts.obdelixOfficeAppKeys[index], pID);
            else
                return string.Format(Consts.obdelixAddInRegKey, Consts.obdelixOfficeAppKeys[index], pID);
        }

        /// <summary>
        /// Members are read by name through reflection. Returns true unless an exception is thrown,
        /// and problems with the add-in's settings surface as SpecialWarningException.
        /// </summary>
        private bool PerformAddinRegistration(object addin, int opMode)
        {
            bool ssResult = false;
            // Convert.ToString turns a null result into string.Empty, so an add-in whose ProgID is
            // null takes the else branch and gets the missing-ProgID warning.
            string progId = Convert.ToString(addin.GetType().InvokeMember("GetProgID", BindingFlags.InvokeMethod, null, addin, null));
            string addinName = Convert.ToString(addin.GetType().InvokeMember("AddinName",  BindingFlags.GetProperty, null, addin, null));
            if (progId != string.Empty)
            {
                bool regAllUsers = Convert.ToBoolean(addin.GetType().InvokeMember("RegisterForAllUsers", BindingFlags.GetProperty, null, addin, null));
                // SupportedApps is treated as a set of host bit flags. The zero check throws
                // before any registry key has been touched.
                int supportedApps = Convert.ToInt32(addin.GetType().InvokeMember("SupportedApps", BindingFlags.GetProperty, null, addin, null));
                if (supportedApps == 0)
                {
                    throw new SpecialWarningException("The SupportedApps property can't be empty. The '" + addinName + "' add-in " +
                        "will not be registered/unregistered.");
                }

                // i takes the values 1, 2, 4, 8 and so on, up to the value of ohaPublisher. This
                // cleanup runs in both modes and covers every installed host, not only the
                // supported ones, so a host dropped from SupportedApps loses its old key as well.
                for (int i = 1; i <= (int)OBDELIXOfficeHostApp.ohaPublisher; i = i << 1)
                {
                    if (Globals.IsHostAppInstalled((OBDELIXOfficeHostApp)i))
                    {
                        // To avoid exception delete keys
                        try
                        {
                            // The ProgID key is opened only to test that it exists. It is closed
                            // before the parent key is opened and the whole ProgID subtree is
                            // deleted from it.
                            using (OBDELIXRegistry regKey = OBDELIXRegistry.CurrentUser.OpenKey(GetRegKey((OBDELIXOfficeHostApp)i, progId), false))
                            {
                                if (regKey.CurrentKey != null)
                                {
                                    regKey.CurrentKey.Close();
                                    using (OBDELIXRegistry regKey2 = OBDELIXRegistry.CurrentUser.OpenKey(GetRegKey((OBDELIXOfficeHostApp)i, string.Empty), true))
                                    {
                                        if (regKey2.CurrentKey != null)
                                            regKey2.CurrentKey.DeleteSubKeyTree(progId);
                                    }
                                }
                            }
                        }
                        catch { /*unpredictable behaviour*/ }

                        // The Local Machine copy is removed only when RegisterForAllUsers is set.
                        // Any exception here is swallowed just like the Current User case.
                        if (regAllUsers)
                        {
                            try
                            {
                                using (OBDELIXRegistry regKey = OBDELIXRegistry.LocalMachine.OpenKey(GetRegKey((OBDELIXOfficeHostApp)i, progId), false))
                                {
                                    if (regKey.CurrentKey != null)
                                    {
                                        regKey.CurrentKey.Close();
                                        using (OBDELIXRegistry regKey2 = OBDELIXRegistry.LocalMachine.OpenKey(GetRegKey((OBDELIXOfficeHostApp)i, string.Empty), true))
                                        {
                                            if (regKey2.CurrentKey != null)
                                                regKey2.CurrentKey.DeleteSubKeyTree(progId);
                                        }
                                    }
                                }
                            }
                            catch { /*unpredictable behaviour*/ }
                        }
                    }
                }
					
                // Cleanup has already run. Register then writes new keys, Unregister only asks the
                // add-in to remove its controls, and any other mode changes nothing more yet still
                // returns true.
                switch (opMode)
                {
                    case (int)OBDELIXMode.Register:
                        // Description and LoadBehavior are read only when registering, because
                        // only this branch writes them.
                        string description = Convert.ToString(addin.GetType().InvokeMember("Description", BindingFlags.GetProperty, null, addin, null));
                        int loadBehavior = Convert.ToInt32(addin.GetType().InvokeMember("LoadBehavior", BindingFlags.GetProperty, null, addin, null));
                            
                        for (int i = 1; i <= (int)OBDELIXOfficeHostApp.ohaPublisher; i = i << 1)
                        {
                            // A key is written only when the host is both selected in
                            // SupportedApps and installed. For example, SupportedApps = 5 covers
                            // the hosts with values 1 and 4.
                            if ((((supportedApps & i) == i) && Globals.IsHostAppInstalled((OBDELIXOfficeHostApp)i)))
                            {
                                // register the add-in in the Current User hive
                                try
                                {
                                    using (OBDELIXRegistry regKey = OBDELIXRegistry.CurrentUser.CreateKey(GetRegKey((OBDELIXOfficeHostApp)i, progId)))
                                    {
                                        if (regKey.CurrentKey != null)
                                        {
                                            // addinName is never null after Convert.ToString, so
                                            // an empty name falls back to the class's short name,
                                            // for example "MyAddin" instead of "Company.MyAddin".
                                            regKey.CurrentKey.SetValue("FriendlyName", (addinName != String.Empty ? addinName : addin.GetType().Name));
                                            regKey.CurrentKey.SetValue("Description", description);
                                            regKey.CurrentKey.SetValue("CommandLineSafe", 0);
                                            // Only the Current User key gets OBDELIXStartMode.
                                            regKey.CurrentKey.SetValue("OBDELIXStartMode", "FIRSTSTART");
                                            regKey.CurrentKey.SetValue("LoadBehavior", loadBehavior);
                                        }
                                    }
                                }
                                catch { /*unpredictable behaviour*/ }

                                // register the add-in in the Local Machine hive
                                if (regAllUsers)
                                {
                                    try
                                    {
                                        // A failed write here or in the Current User block is
                                        // swallowed, and the method still reports success.
                                        using (OBDELIXRegistry regKey = OBDELIXRegistry.LocalMachine.CreateKey(GetRegKey((OBDELIXOfficeHostApp)i, progId)))
                                        {
                                            if (regKey.CurrentKey != null)
                                            {
                                                regKey.CurrentKey.SetValue("FriendlyName", (addinName != String.Empty ? addinName : addin.GetType().Name));
                                                regKey.CurrentKey.SetValue("Description", description);
                                                regKey.CurrentKey.SetValue("CommandLineSafe", 0);
                                                regKey.CurrentKey.SetValue("LoadBehavior", loadBehavior);
                                            }
                                        }
                                    }
                                    catch { /*unpredictable behaviour*/ }
                                }
                            }
                        }

                        break;
                    case (int)OBDELIXMode.Unregister:
                        // UninstallControls is invoked by name. If the add-in has no such method,
                        // the exception goes to the caller's general catch and shows an error
                        // dialog.
                        addin.GetType().InvokeMember("UninstallControls", BindingFlags.InvokeMethod, null, addin, null);
                        break;
                }
                // This is reached only when no exception was thrown, which is why callers see
                // either true or an exception.
                ssResult = true;
            }
            else
            {
                throw new SpecialWarningException("The '" + addinName + "' add-in " +
                    "doesn't have the ProgID.");
            }
            return ssResult;
        }

        /// <summary>
        /// In both modes the existing key named by the type GUID in "B" format, with braces, is
        /// removed first. If that step throws, the method returns false before anything else
        /// happens. When registering, it creates an empty key named by the upper-cased braced GUID,
        /// unless the action's module has UseShim set. The delete uses the unmodified GUID text and
        /// the create uses the upper-case form. Registry key names are not case-sensitive, so both
        /// refer to the same key.
        /// </summary>
        private bool PerformSmartTagActionRegistration(object actionObj, Type actionType, int opMode)
        {
            bool rslt = true;
            // anyway remove the regKey
            try
            {
                using (OBDELIXRegistry regKey = OBDELIXRegistry.CurrentUser.OpenKey("Software\\Microsoft\\Office\\Common\\Smart Tag\\Actions", true))
                {
                    if (regKey.CurrentKey != null)
                        regKey.CurrentKey.DeleteSubKey(actionType.GUID.ToString("B"), false);
                }
            }
            catch
            {
                return false;
            }

            switch (opMode)
            {
                case (int)OBDELIXMode.Register:
                    bool useShim = false;
                    // When SmartTagModule is null, useShim stays false and the key is still
                    // created.
                    object module = actionObj.GetType().InvokeMember("SmartTagModule", BindingFlags.GetProperty, null, actionObj, null);
                    if (module != null)
                        useShim = Convert.ToBoolean(module.GetType().InvokeMember("UseShim", BindingFlags.GetProperty, null, module, null));
                    if (useShim == false)    
                    {
                        try
                        {
                            // The key's existence is the whole registration, so nothing is written
                            // inside it.
                            using (OBDELIXRegistry regKey = OBDELIXRegistry.CurrentUser.CreateKey("Software\\Microsoft\\Office\\Common\\Smart Tag\\Actions\\" + Globals.ToUpperOBDELIXString(actionType.GUID.ToString("B"))))
                            {
                                // no reg keys needed at all
                            }
                        }
                        catch 
                        {
                            return false;
                        }
                    }

                    break;
            }   
           
            // rslt is never changed, so the result is false only when one of the catch blocks
            // returned early.
            return rslt;
        }

        /// <summary>
        /// Works the same way as PerformSmartTagActionRegistration, but under the Smart Tag
        /// Recognizers key. It returns false only when deleting or creating that GUID key throws,
        /// and a set UseShim on the module skips the creation.
        /// </summary>
        private bool PerformSmartTagRecognizerRegistration(object recognizerObj, Type recognizerType, int opMode)
        {
            bool rslt = true;
            // anyway remove the regKey
            try
            {
                using (OBDELIXRegistry regKey = OBDELIXRegistry.CurrentUser.OpenKey("Software\\Microsoft\\Office\\Common\\Smart Tag\\Recognizers",true))
                {
                    if (regKey.CurrentKey != null)
                        regKey.CurrentKey.DeleteSubKey(recognizerType.GUID.ToString("B"), false);
                }
            }
            catch
            {
                return false;
            }

            switch (opMode)
            {
                case (int)OBDELIXMode.Register:
                    bool useShim = false;
                    object module = recognizerObj.GetType().InvokeMember("SmartTagModule", BindingFlags.GetProperty , null,  recognizerObj, null);
                    if (module != null)
                        useShim = Convert.ToBoolean(module.GetType().InvokeMember("UseShim", BindingFlags.GetProperty, null, module, null));
                    if (useShim == false)
                    {
                        try
                        {
                            using (OBDELIXRegistry regKey = OBDELIXRegistry.CurrentUser.CreateKey("Software\\Microsoft\\Office\\Common\\Smart Tag\\Recognizers\\" + Globals.ToUpperOBDELIXString(recognizerType.GUID.ToString("B"))))
                            {
                                // no reg keys needed at all
                            }
                        }
                        catch
                        {
                            return false;
                        }
                    }

                    break;
            }

            return rslt;
        }

        /// <summary>
        /// Lets the int handle passed to Execute act as the owner window for MessageBox.Show inside
        /// the temporary domain.
        /// </summary>
        private class MainWindow : System.Windows.Forms.IWin32Window
        {
            private int handle;
            public MainWindow(int handle)
            {
                this.handle = handle;
            }

            #region IWin32Window Members

            public IntPtr Handle
            {
                get
                {
                    // The int is widened into an IntPtr each time Handle is read, and no window
                    // object is kept.
                    return new IntPtr(handle);
                }
            }

            #endregion
        }
    }
}
