using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Windows.Forms;
using Microsoft.Win32;

namespace ObroVik.SmartTag
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public delegate void OBDELIXInstall_EventHandler(object sender, InstallContext context);

    /// <summary>
    /// Base of a smart tag module: the component whose container holds the OBDELIXSmartTag
    /// components that the recognizer and action classes answer for.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class OBDELIXSmartTagModule : Component
    {
        private OBDELIXLocalizedList libraryName = new OBDELIXLocalizedList();
        private OBDELIXLocalizedList description = new OBDELIXLocalizedList();

        public OBDELIXSmartTagModule()
        {
        }

        public event OBDELIXError_EventHandler OnError;
        public event OBDELIXSmartTagInitialize_EventHandler OnRecognizerInitialize;
        public event EventHandler OnRecognizerFinalize;
        public event OBDELIXInstall_EventHandler OnAfterInstall;
        public event OBDELIXInstall_EventHandler OnBeforeUninstall;
        public event OBDELIXInstall_EventHandler OnBeforeRollback;

        /// <summary>
        /// The container of the module's smart tags; subclasses return their designer container.
        /// </summary>
        public virtual IContainer GetContainer()
        {
            return Container;
        }

        /// <summary>
        /// The first part of each smart tag's name, "NamespaceURI#OBDELIXTag".
        /// </summary>
        public string NamespaceURI { get; set; }

        [TypeConverter(typeof(OBDELIXLocalizedStringsConverter))]
        public OBDELIXLocalizedList LibraryName
        {
            get { return libraryName; }
            set { libraryName = value ?? new OBDELIXLocalizedList(); }
        }

        [TypeConverter(typeof(OBDELIXLocalizedStringsConverter))]
        public OBDELIXLocalizedList Description
        {
            get { return description; }
            set { description = value ?? new OBDELIXLocalizedList(); }
        }

        /// <summary>
        /// When set, a shim loads the module and no smart tag keys are written on registration.
        /// </summary>
        public bool UseShim { get; set; }

        /// <summary>
        /// Hands the error to OnError, or writes it out when nobody listens.
        /// </summary>
        public void DoError(object sender, Exception e)
        {
            if (OnError != null)
                OnError(new OBDELIXErrorEventArgs(sender, e));
            else
                Console.Error.WriteLine(sender.GetType().FullName + ": " + e);
        }

        public void DoRecognizerInitialize(object sender, string applicationName)
        {
            if (OnRecognizerInitialize != null)
                OnRecognizerInitialize(sender, applicationName);
        }

        public void DoRecognizerFinalize(object sender)
        {
            if (OnRecognizerFinalize != null)
                OnRecognizerFinalize(sender, EventArgs.Empty);
        }

        public void DoAfterInstall(InstallContext context)
        {
            if (OnAfterInstall != null)
                OnAfterInstall(this, context);
        }

        public void DoBeforeUninstall(InstallContext context)
        {
            if (OnBeforeUninstall != null)
                OnBeforeUninstall(this, context);
        }

        public void DoBeforeRollback(InstallContext context)
        {
            if (OnBeforeRollback != null)
                OnBeforeRollback(this, context);
        }

        private const string SmartTagKey = "Software\\Microsoft\\Office\\Common\\Smart Tag\\";

        private static string KeyName(string kind, Type t)
        {
            return SmartTagKey + kind + "\\" + Globals.ToUpperOBDELIXString(t.GUID.ToString("B"));
        }

        /// <summary>
        /// Registers the recognizer and action classes with Office for the current user, unless the
        /// module is loaded through a shim.
        /// </summary>
        public static void OBDELIXSmartTagRegister(Type module, Type recognizer, Type action)
        {
            using (OBDELIXSmartTagModule instance = (OBDELIXSmartTagModule)Activator.CreateInstance(module))
            {
                if (instance.UseShim)
                    return;
            }
            Registry.CurrentUser.CreateSubKey(KeyName("Recognizers", recognizer)).Close();
            Registry.CurrentUser.CreateSubKey(KeyName("Actions", action)).Close();
        }

        public static void OBDELIXSmartTagUnregister(Type module, Type recognizer, Type action)
        {
            Registry.CurrentUser.DeleteSubKey(KeyName("Recognizers", recognizer), false);
            Registry.CurrentUser.DeleteSubKey(KeyName("Actions", action), false);
        }
    }

    /// <summary>
    /// The module shared by every recognizer and action instance of the process.
    /// </summary>
    internal static class OBDELIXSmartTagGlobal
    {
        public static OBDELIXSmartTagModule SmartTagModule;
    }

    /// <summary>
    /// A Recognize call for a custom smart tag: the text, and CommitProc to report each match at a
    /// 1-based position.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class OBDELIXSmartTagRecognizeEventArgs : EventArgs
    {
        private readonly OBDELIXSmartTagCommitProc_EventHandler commitProc;

        public OBDELIXSmartTagRecognizeEventArgs(string text, IF_TYPE dataType, int localeID, string appName,
            ISmartTagTokenList tokenList, OBDELIXSmartTagCommitProc_EventHandler commitProc)
        {
            Text = text;
            this.commitProc = commitProc;
        }

        public string Text { get; private set; }

        public void CommitProc(int index, int length)
        {
            commitProc(index, length);
        }
    }

    [System.Runtime.InteropServices.ComVisible(false)]
    public class OBDELIXErrorEventArgs : EventArgs
    {
        public OBDELIXErrorEventArgs(object sender, Exception exception)
        {
            Sender = sender;
            Exception = exception;
        }

        public object Sender { get; private set; }
        public Exception Exception { get; private set; }
    }

    [System.Runtime.InteropServices.ComVisible(false)]
    public class OBDELIXClickOnceUIEventArgs : EventArgs
    {
    }

    /// <summary>
    /// An exception thrown by the module's own code, wrapped so that its source is known.
    /// </summary>
    public class OBDELIXExternalException : Exception
    {
        private OBDELIXExternalException(Exception inner) : base(inner.Message, inner)
        {
        }

        public static Exception Wrap(Exception e)
        {
            return new OBDELIXExternalException(e);
        }
    }

    /// <summary>
    /// A registry key that may be missing: CurrentKey is null then.
    /// </summary>
    internal class OBDELIXRegistry : IDisposable
    {
        private OBDELIXRegistry(RegistryKey key)
        {
            CurrentKey = key;
        }

        public static OBDELIXRegistry ClassesRoot { get { return new OBDELIXRegistry(Registry.ClassesRoot); } }
        public static OBDELIXRegistry CurrentUser { get { return new OBDELIXRegistry(Registry.CurrentUser); } }
        public static OBDELIXRegistry LocalMachine { get { return new OBDELIXRegistry(Registry.LocalMachine); } }

        public RegistryKey CurrentKey { get; private set; }

        public OBDELIXRegistry OpenKey(string name, bool writable)
        {
            return OpenSubKey(this, name, writable);
        }

        public OBDELIXRegistry CreateKey(string name)
        {
            return new OBDELIXRegistry(CurrentKey == null ? null : CurrentKey.CreateSubKey(name));
        }

        public static OBDELIXRegistry OpenSubKey(OBDELIXRegistry parent, string name, bool writable)
        {
            return new OBDELIXRegistry(parent.CurrentKey == null ? null : parent.CurrentKey.OpenSubKey(name, writable));
        }

        public void Dispose()
        {
            if (CurrentKey != null)
                CurrentKey.Close();
        }
    }

    internal static class OBDELIXExceptionManager
    {
        public enum UserErrorDefaultButton
        {
            Default
        }

        public static DialogResult ShowDialog(string title, string prompt, Exception e, MessageBoxButtons buttons,
            MessageBoxIcon icon, UserErrorDefaultButton defaultButton)
        {
            return MessageBox.Show(prompt + "\r\n\r\nDetails:\r\n" + e, title, buttons, icon);
        }
    }

    /// <summary>
    /// Shows a localized list in the property grid as one row per culture.
    /// </summary>
    internal class OBDELIXLocalizedStringsConverter : ExpandableObjectConverter
    {
    }

    [System.Runtime.InteropServices.ComVisible(false)]
    public class OBDELIXSmartTagActionCollection : CollectionBase, IDisposable
    {
        public OBDELIXSmartTagActionCollection(OBDELIXSmartTag owner)
        {
        }

        public OBDELIXSmartTagAction this[int index]
        {
            get { return (OBDELIXSmartTagAction)List[index]; }
        }

        public int Add(OBDELIXSmartTagAction action)
        {
            action.SetCollection(this);
            return List.Add(action);
        }

        public void Remove(OBDELIXSmartTagAction action)
        {
            List.Remove(action);
        }

        /// <summary>
        /// Disposes every action; each one leaves the collection as it goes.
        /// </summary>
        public void Dispose()
        {
            foreach (OBDELIXSmartTagAction action in new ArrayList(List))
                action.Dispose();
        }
    }

    [System.Runtime.InteropServices.ComVisible(false)]
    public class OBDELIXRecognizedWordCollection : CollectionBase
    {
        public OBDELIXRecognizedWordCollection(OBDELIXSmartTag owner)
        {
        }

        public string this[int index]
        {
            get { return (string)List[index]; }
        }

        public int Add(string word)
        {
            return List.Add(word);
        }
    }

    internal enum vsConfigurationType
    {
    }

    internal class OBDELIXListviewChangedEventArgs : EventArgs
    {
    }

    internal class OBDELIXListView
    {
    }

    internal class OBDELIXListViewItem
    {
    }

    internal class OBDELIXListViewSubItem
    {
    }
}
