// Stand-in for the add-in framework's Office part (outside code, not available here): the add-in
// module, command bars and their controls kept in memory, and the Outlook event classes wired to the
// Outlook stand-in when the host connects. The host calls OnConnection, OnStartupComplete and
// OnBeginShutdown, and can click a control. An exception from an add-in's event handler is caught and
// written out, as the framework does. Only the members PRINONIAOffice uses, and those the host needs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace ObroVik.MSO
{
    /// <summary>
    /// Keeps an Office add-in's command bars and controls in memory. When OnConnection receives an
    /// Outlook application, it hooks each OBDELIXOutlookAppEvents in the module's container to the
    /// active explorer's selection changes and to new inspectors, and it queues the matching
    /// unhooks. OnBeginShutdown runs those unhooks after the shutdown handlers and then empties the
    /// queue. Folder item events, button clicks and application events reach the add-in's code
    /// through Framework.Call. Registration writes one AddIns key for each SupportedApps bit that
    /// is set, under the current user, and also under the local machine when RegisterForAllUsers is
    /// true.
    /// </summary>
    public delegate void OBDELIXEvents_EventHandler(object sender, EventArgs e);
    public delegate void OBDELIXClick_EventHandler(object sender);
    public delegate void OBDELIXChange_EventHandler(object sender);
    public delegate void OBDELIXOlExplorer_EventHandler(object sender, object explorer);
    public delegate void OBDELIXOlInspector_EventHandler(object sender, object inspector, string folderName);

    public enum OBDELIXOlDefaultFolders { olFolderContacts = 10 }
    public enum OBDELIXOlExplorerItemTypes { oeContacts = 2 }
    public enum OBDELIXOlInspectorItemTypes { olContact = 2 }
    public enum OBDELIXMsoBarPosition { msoBarTop = 1 }
    public enum OBDELIXMsoComboStyle { msoComboLabel = 1 }
    public enum OBDELIXMsoButtonStyle { msoButtonIcon = 1, msoButtonCaption = 2 }

    [Flags]
    public enum OBDELIXOfficeHostApp
    {
        ohaExcel = 0x1,
        ohaWord = 0x2,
        ohaOutlook = 0x4,
        ohaPowerPoint = 0x8,
        ohaAccess = 0x10,
        ohaProject = 0x20,
        ohaFrontPage = 0x40,
        ohaMapPoint = 0x80,
        ohaVisio = 0x100,
        ohaPublisher = 0x200
    }

    internal static class Framework
    {
        /// <summary>Runs an add-in's handler; its exception is written out, not passed to Office.</summary>
        public static void Call(Action handler)
        {
            try
            {
                handler();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Add-in event handler failed: " + e.GetType().FullName + ": " + e.Message);
            }
        }
    }

    public class OBDELIXAddinModule : Component
    {
        private readonly List<Action> disconnect = new List<Action>();

        public OBDELIXAddinModule()
        {
            LoadBehavior = 3;
            Description = "";
        }

        public event OBDELIXEvents_EventHandler AddinStartupComplete;
        public event OBDELIXEvents_EventHandler AddinBeginShutdown;

        public object HostApplication { get; private set; }
        public string HostVersion { get; private set; }
        public string AddinName { get; set; }
        public string Description { get; set; }
        public int LoadBehavior { get; set; }
        public bool RegisterForAllUsers { get; set; }
        public OBDELIXOfficeHostApp SupportedApps { get; set; }

        public virtual IContainer GetContainer()
        {
            return Container;
        }

        public virtual void UninstallControls()
        {
        }

        /// <summary>The [ProgId] of the module's class, else its full name.</summary>
        public string GetProgID()
        {
            object[] ids = GetType().GetCustomAttributes(typeof(ProgIdAttribute), false);
            return ids.Length > 0 ? ((ProgIdAttribute)ids[0]).Value : GetType().FullName;
        }

        /// <summary>Office hands the add-in its host; the module's Outlook events are wired to it.</summary>
        public void OnConnection(object application, string hostVersion)
        {
            HostApplication = application;
            HostVersion = hostVersion;
            Outlook._Application outlook = application as Outlook._Application;
            IContainer container = GetContainer();
            if (outlook == null || container == null)
                return;
            foreach (IComponent component in container.Components)
            {
                OBDELIXOutlookAppEvents events = component as OBDELIXOutlookAppEvents;
                if (events == null)
                    continue;
                Outlook.Explorer explorer = outlook.ActiveExplorer();
                Outlook.ExplorerEvents_10_SelectionChangeEventHandler selection = () => events.OnExplorerSelectionChange(explorer);
                Outlook.InspectorsEvents_NewInspectorEventHandler inspector = i => events.OnNewInspector(i);
                explorer.SelectionChange += selection;
                Outlook.Application.NewInspector += inspector;
                disconnect.Add(() => { explorer.SelectionChange -= selection; Outlook.Application.NewInspector -= inspector; });
            }
        }

        public void OnStartupComplete()
        {
            if (AddinStartupComplete != null)
                Framework.Call(() => AddinStartupComplete(this, EventArgs.Empty));
        }

        public void OnBeginShutdown()
        {
            if (AddinBeginShutdown != null)
                Framework.Call(() => AddinBeginShutdown(this, EventArgs.Empty));
            foreach (Action action in disconnect)
                action();
            disconnect.Clear();
        }

        private static readonly string[] AppKeys = { "Excel", "Word", "Outlook", "PowerPoint", "Access", "MS Project", "FrontPage", "MapPoint", "Visio", "Publisher" };

        private static IEnumerable<string> AddinKeys(OBDELIXAddinModule module)
        {
            for (int bit = 0; bit < AppKeys.Length; bit++)
                if (((int)module.SupportedApps & (1 << bit)) != 0)
                    yield return "Software\\Microsoft\\Office\\" + AppKeys[bit] + "\\AddIns\\" + module.GetProgID();
        }

        private static IEnumerable<RegistryKey> Hives(OBDELIXAddinModule module)
        {
            yield return Registry.CurrentUser;
            if (module.RegisterForAllUsers)
                yield return Registry.LocalMachine;
        }

        /// <summary>Registers the add-in with each supported Office application.</summary>
        public static void OBDELIXRegister(Type t)
        {
            using (OBDELIXAddinModule module = (OBDELIXAddinModule)Activator.CreateInstance(t))
            {
                foreach (RegistryKey hive in Hives(module))
                    foreach (string name in AddinKeys(module))
                        using (RegistryKey key = hive.CreateSubKey(name))
                        {
                            key.SetValue("FriendlyName", string.IsNullOrEmpty(module.AddinName) ? t.Name : module.AddinName);
                            key.SetValue("Description", module.Description);
                            key.SetValue("LoadBehavior", module.LoadBehavior);
                        }
            }
        }

        public static void OBDELIXUnregister(Type t)
        {
            using (OBDELIXAddinModule module = (OBDELIXAddinModule)Activator.CreateInstance(t))
            {
                foreach (RegistryKey hive in Hives(module))
                    foreach (string name in AddinKeys(module))
                        hive.DeleteSubKeyTree(name, false);
                module.UninstallControls();
            }
        }
    }

    /// <summary>Application-level Outlook events, raised for the add-in.</summary>
    public class OBDELIXOutlookAppEvents : Component
    {
        public OBDELIXOutlookAppEvents(IContainer container)
        {
            if (container != null)
                container.Add(this);
        }

        public event OBDELIXOlExplorer_EventHandler ExplorerSelectionChange;
        public event OBDELIXOlInspector_EventHandler NewInspector;

        internal void OnExplorerSelectionChange(object explorer)
        {
            if (ExplorerSelectionChange != null)
                Framework.Call(() => ExplorerSelectionChange(this, explorer));
        }

        internal void OnNewInspector(Outlook.Inspector inspector)
        {
            if (NewInspector != null)
                Framework.Call(() => NewInspector(this, inspector, "Contacts"));
        }
    }

    /// <summary>Item events of one Outlook folder, handed to the Process methods.</summary>
    public class OBDELIXOutlookItemsEvents
    {
        private readonly OBDELIXAddinModule module;
        private Outlook.Items items;

        public OBDELIXOutlookItemsEvents(OBDELIXAddinModule module)
        {
            this.module = module;
        }

        public virtual void ProcessItemAdd(object item)
        {
        }

        public virtual void ProcessItemChange(object item)
        {
        }

        public virtual void ProcessItemRemove()
        {
        }

        public void ConnectTo(OBDELIXOlDefaultFolders folder, bool eventsEnabled)
        {
            RemoveConnection();
            Outlook._Application outlook = (Outlook._Application)module.HostApplication;
            items = outlook.GetNamespace("MAPI").GetDefaultFolder((Outlook.OlDefaultFolders)folder).Items;
            items.ItemAdd += ItemAdd;
            items.ItemChange += ItemChange;
        }

        public void RemoveConnection()
        {
            if (items == null)
                return;
            items.ItemAdd -= ItemAdd;
            items.ItemChange -= ItemChange;
            items = null;
        }

        private void ItemAdd(object item)
        {
            Framework.Call(() => ProcessItemAdd(item));
        }

        private void ItemChange(object item)
        {
            Framework.Call(() => ProcessItemChange(item));
        }
    }

    public class OBDELIXBaseControlCollection : IEnumerable
    {
        private readonly List<OBDELIXCommandBarControl> controls = new List<OBDELIXCommandBarControl>();

        public int Count
        {
            get { return controls.Count; }
        }

        public void Add(OBDELIXCommandBarControl control)
        {
            controls.Add(control);
        }

        /// <summary>Creates a control of the given type at 1-based position before (0: at the end).</summary>
        public OBDELIXCommandBarControl Add(Type controlType, string controlTag, int id, int before, bool temporary)
        {
            OBDELIXCommandBarControl control = (OBDELIXCommandBarControl)Activator.CreateInstance(controlType, (IContainer)null);
            control.ControlTag = controlTag;
            control.Temporary = temporary;
            controls.Insert(before > 0 && before <= controls.Count ? before - 1 : controls.Count, control);
            return control;
        }

        public OBDELIXCommandBarControl GetControlByControlTag(string controlTag, bool recursive)
        {
            foreach (OBDELIXCommandBarControl control in controls)
            {
                if (control.ControlTag == controlTag)
                    return control;
                OBDELIXCommandBarPopup popup = control as OBDELIXCommandBarPopup;
                if (recursive && popup != null)
                {
                    OBDELIXCommandBarControl found = popup.Controls.GetControlByControlTag(controlTag, true);
                    if (found != null)
                        return found;
                }
            }
            return null;
        }

        public IEnumerator GetEnumerator()
        {
            return controls.GetEnumerator();
        }
    }

    public class OBDELIXCommandBar : Component
    {
        private readonly OBDELIXBaseControlCollection controls = new OBDELIXBaseControlCollection();

        public OBDELIXCommandBar(IContainer container)
        {
            if (container != null)
                container.Add(this);
        }

        public OBDELIXBaseControlCollection Controls
        {
            get { return controls; }
        }

        public string CommandBarName { get; set; }
        public string CommandBarTag { get; set; }
        public OBDELIXMsoBarPosition Position { get; set; }
        public bool Temporary { get; set; }
        public int UpdateCounter { get; set; }
    }

    public class OBDELIXOlExplorerCommandBar : OBDELIXCommandBar
    {
        public OBDELIXOlExplorerCommandBar(IContainer container) : base(container) { }
        public OBDELIXOlExplorerItemTypes ItemTypes { get; set; }
    }

    public class OBDELIXOlInspectorCommandBar : OBDELIXCommandBar
    {
        public OBDELIXOlInspectorCommandBar(IContainer container) : base(container) { }
        public OBDELIXOlInspectorItemTypes ItemTypes { get; set; }
        public bool UseForRibbon { get; set; }
    }

    public class OBDELIXCommandBarControl : Component
    {
        public OBDELIXCommandBarControl(IContainer container)
        {
            Enabled = true;
            if (container != null)
                container.Add(this);
        }

        public string Caption { get; set; }
        public string ControlTag { get; set; }
        public bool Temporary { get; set; }
        public int UpdateCounter { get; set; }
        public bool Enabled { get; set; }
        public OBDELIXOlExplorerItemTypes OlExplorerItemTypes { get; set; }
        public OBDELIXOlInspectorItemTypes OlInspectorItemTypes { get; set; }
        public string TooltipText { get; set; }
        public bool BeginGroup { get; set; }

        public OBDELIXCommandBarButton AsButton { get { return this as OBDELIXCommandBarButton; } }
        public OBDELIXCommandBarComboBox AsComboBox { get { return this as OBDELIXCommandBarComboBox; } }
        public OBDELIXCommandBarDropDownList AsDropDownList { get { return this as OBDELIXCommandBarDropDownList; } }
        public OBDELIXCommandBarEdit AsEdit { get { return this as OBDELIXCommandBarEdit; } }
    }

    public class OBDELIXCommandBarButton : OBDELIXCommandBarControl
    {
        public OBDELIXCommandBarButton(IContainer container) : base(container) { }

        public event OBDELIXClick_EventHandler Click;

        public int Image { get; set; }
        public ImageList ImageList { get; set; }
        public Color ImageTransparentColor { get; set; }
        public OBDELIXMsoButtonStyle Style { get; set; }

        /// <summary>A click on the button in Office.</summary>
        public void PerformClick()
        {
            if (Click != null)
                Framework.Call(() => Click(this));
        }
    }

    public class OBDELIXCommandBarDropDownList : OBDELIXCommandBarControl
    {
        private readonly List<string> items = new List<string>();
        private int listIndex;

        public OBDELIXCommandBarDropDownList(IContainer container) : base(container) { }

        public event OBDELIXChange_EventHandler Change;

        public int DropDownWidth { get; set; }
        public int Width { get; set; }
        public OBDELIXMsoComboStyle Style { get; set; }

        public List<string> Items
        {
            get { return items; }
        }

        public int ListCount
        {
            get { return items.Count; }
        }

        /// <summary>The selected item, 1-based; 0 when none is selected.</summary>
        public int ListIndex
        {
            get { return listIndex; }
            set
            {
                if (value < 0 || value > items.Count)
                    throw new ArgumentOutOfRangeException("value");
                listIndex = value;
            }
        }

        /// <summary>The selected item's text.</summary>
        public string Text
        {
            get { return listIndex > 0 && listIndex <= items.Count ? items[listIndex - 1] : ""; }
        }
    }

    public class OBDELIXCommandBarComboBox : OBDELIXCommandBarControl
    {
        public OBDELIXCommandBarComboBox(IContainer container) : base(container) { }
        public event OBDELIXChange_EventHandler Change;
    }

    public class OBDELIXCommandBarEdit : OBDELIXCommandBarControl
    {
        public OBDELIXCommandBarEdit(IContainer container) : base(container) { }
        public event OBDELIXChange_EventHandler Change;
    }

    public class OBDELIXCommandBarPopup : OBDELIXCommandBarControl
    {
        private readonly OBDELIXBaseControlCollection controls = new OBDELIXBaseControlCollection();

        public OBDELIXCommandBarPopup(IContainer container) : base(container) { }

        public OBDELIXBaseControlCollection Controls
        {
            get { return controls; }
        }
    }
}
