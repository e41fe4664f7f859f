/*
 * Adds toolbar controls to the host's contact list window and contact editor window. Each window
 * gets a drop-down of the chosen contact's phone numbers, an icon button and a popup holding two
 * dial actions. Selection-change and new-inspector events refill the drop-downs through
 * GenerateItems and AddButton. The click handlers read the chosen entry back, strip its label and
 * pass the number, the contact's FileAs and a prompt flag to Helper.Dial. An ItemEvents instance
 * is connected to the default contacts folder once startup completes and is disconnected at
 * shutdown.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Outlook = Microsoft.Office.Interop.Outlook;
using ObroVik.MSO;

namespace PRINONIAOffice
{
    /// <summary>
    ///   Add-in Express Outlook Add-in Module
    /// </summary>
    [GuidAttribute("32015E66-8CFE-4135-A6CB-592D1DEB1A52"), ProgId("PRINONIAOffice.PRINONIAOffice")]
    [RunInstaller(true)]
    public class AddinModule : OBDELIXAddinModule
    {
        /// <summary>
        /// The `as` cast yields null when the host is not Outlook. Callers that dereference it then
        /// throw into their own catch blocks.
        /// </summary>
        public new Outlook._Application OutlookApp
        {
            get
            {
                return this.HostApplication as Outlook._Application;
            }
        }

        public AddinModule()
            : base()
        {
            // itemEvents is created before InitializeComponent, but it is connected only in the
            // startup-complete handler, once the host is ready.
            itemEvents = new ItemEvents(this);            
            InitializeComponent();
            this.AddinStartupComplete += new ObroVik.MSO.OBDELIXEvents_EventHandler(this.AddinModule_AddinStartupComplete);
            this.AddinBeginShutdown += new ObroVik.MSO.OBDELIXEvents_EventHandler(this.AddinModule_AddinBeginShutdown);
        }

        private void AddinModule_AddinStartupComplete(object sender, System.EventArgs e)
        {
            // Ties itemEvents to the default contacts folder. Its connection lives until
            // AddinBeginShutdown removes it.
            this.itemEvents.ConnectTo(ObroVik.MSO.OBDELIXOlDefaultFolders.olFolderContacts, true);
        }

        private void AddinModule_AddinBeginShutdown(object sender, System.EventArgs e)
        {
            // The null check and the reset make a repeated shutdown call do nothing, because
            // RemoveConnection runs at most once per connection.
            if (this.itemEvents != null)
            {
                this.itemEvents.RemoveConnection();
                this.itemEvents = null;
            }
        }

        #region Add-in Express automatic code
        // Required by Add-in Express - do not modify
        // the following methods/properties:
        // GetContainer
        // AddinName

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddinModule));
            this.ilPRINONIA = new System.Windows.Forms.ImageList(this.components);
            this.ePRINONIABar = new ObroVik.MSO.OBDELIXOlExplorerCommandBar(this.components);
            this.ePhoneList = new ObroVik.MSO.OBDELIXCommandBarDropDownList(this.components);
            this.ePRINONIAButton = new ObroVik.MSO.OBDELIXCommandBarButton(this.components);
            this.ePRINONIAPopup = new ObroVik.MSO.OBDELIXCommandBarPopup(this.components);
            this.eDialNormally = new ObroVik.MSO.OBDELIXCommandBarButton(this.components);
            this.eDialDifferently = new ObroVik.MSO.OBDELIXCommandBarButton(this.components);
            this.iPRINONIABar = new ObroVik.MSO.OBDELIXOlInspectorCommandBar(this.components);
            this.iPhoneList = new ObroVik.MSO.OBDELIXCommandBarDropDownList(this.components);
            this.iPRINONIAButton = new ObroVik.MSO.OBDELIXCommandBarButton(this.components);
            this.iPRINONIAPopup = new ObroVik.MSO.OBDELIXCommandBarPopup(this.components);
            this.iDialNormally = new ObroVik.MSO.OBDELIXCommandBarButton(this.components);
            this.iDialDifferently = new ObroVik.MSO.OBDELIXCommandBarButton(this.components);
            this.obdelixOutlookEvents = new ObroVik.MSO.OBDELIXOutlookAppEvents(this.components);
            // 
            // ilPRINONIA
            // 
            this.ilPRINONIA.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilPRINONIA.ImageStream")));
            this.ilPRINONIA.TransparentColor = System.Drawing.Color.Transparent;
            this.ilPRINONIA.Images.SetKeyName(0, "PRINONIAIcon.png");
            // 
            // ePRINONIABar
            // 
            this.ePRINONIABar.CommandBarName = "PRINONIA for Outlook";
            this.ePRINONIABar.CommandBarTag = "c741d5de-9afc-482b-927d-c665f872f259";
            this.ePRINONIABar.Controls.Add(this.ePhoneList);
            this.ePRINONIABar.Controls.Add(this.ePRINONIAButton);
            this.ePRINONIABar.Controls.Add(this.ePRINONIAPopup);
            this.ePRINONIABar.ItemTypes = ObroVik.MSO.OBDELIXOlExplorerItemTypes.oeContacts;
            this.ePRINONIABar.Position = ObroVik.MSO.OBDELIXMsoBarPosition.msoBarTop;
            this.ePRINONIABar.Temporary = true;
            this.ePRINONIABar.UpdateCounter = 8;
            // 
            // ePhoneList
            // 
            this.ePhoneList.Caption = "PRINONIA";
            this.ePhoneList.ControlTag = "8d7341c9-f06a-4c00-9ca8-2d80be628ede";
            this.ePhoneList.DropDownWidth = 300;
            this.ePhoneList.OlExplorerItemTypes = ObroVik.MSO.OBDELIXOlExplorerItemTypes.oeContacts;
            this.ePhoneList.OlInspectorItemTypes = ObroVik.MSO.OBDELIXOlInspectorItemTypes.olContact;
            this.ePhoneList.Style = ObroVik.MSO.OBDELIXMsoComboStyle.msoComboLabel;
            this.ePhoneList.Temporary = true;
            this.ePhoneList.UpdateCounter = 17;
            this.ePhoneList.Width = 300;
            // 
            // ePRINONIAButton
            // 
            this.ePRINONIAButton.ControlTag = "5673aea5-3e2b-49b8-9082-eba1c9d14ae6";
            this.ePRINONIAButton.Image = 0;
            this.ePRINONIAButton.ImageList = this.ilPRINONIA;
            this.ePRINONIAButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ePRINONIAButton.OlExplorerItemTypes = ObroVik.MSO.OBDELIXOlExplorerItemTypes.oeContacts;
            this.ePRINONIAButton.OlInspectorItemTypes = ObroVik.MSO.OBDELIXOlInspectorItemTypes.olContact;
            this.ePRINONIAButton.Style = ObroVik.MSO.OBDELIXMsoButtonStyle.msoButtonIcon;
            this.ePRINONIAButton.Temporary = true;
            this.ePRINONIAButton.UpdateCounter = 8;
            this.ePRINONIAButton.Click += new ObroVik.MSO.OBDELIXClick_EventHandler(this.ePRINONIAButton_Click);
            // 
            // ePRINONIAPopup
            // 
            this.ePRINONIAPopup.Caption = "PRINONIA";
            this.ePRINONIAPopup.Controls.Add(this.eDialNormally);
            this.ePRINONIAPopup.Controls.Add(this.eDialDifferently);
            this.ePRINONIAPopup.ControlTag = "24734d63-6542-4f0a-bbcc-82725a9b308a";
            this.ePRINONIAPopup.OlExplorerItemTypes = ObroVik.MSO.OBDELIXOlExplorerItemTypes.oeContacts;
            this.ePRINONIAPopup.OlInspectorItemTypes = ObroVik.MSO.OBDELIXOlInspectorItemTypes.olContact;
            this.ePRINONIAPopup.Temporary = true;
            this.ePRINONIAPopup.UpdateCounter = 7;
            // 
            // eDialNormally
            // 
            this.eDialNormally.Caption = "Dial using PRINONIA";
            this.eDialNormally.ControlTag = "830d4a2b-b14d-44f1-9852-b898d6074633";
            this.eDialNormally.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.eDialNormally.Temporary = true;
            this.eDialNormally.UpdateCounter = 4;
            this.eDialNormally.Click += new ObroVik.MSO.OBDELIXClick_EventHandler(this.eDialNormally_Click);
            // 
            // eDialDifferently
            // 
            this.eDialDifferently.Caption = "Edit before dialing";
            this.eDialDifferently.ControlTag = "91bf8cd6-c943-4f2d-a573-3694e929e815";
            this.eDialDifferently.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.eDialDifferently.Temporary = true;
            this.eDialDifferently.UpdateCounter = 4;
            this.eDialDifferently.Click += new ObroVik.MSO.OBDELIXClick_EventHandler(this.eDialDifferently_Click);
            // 
            // iPRINONIABar
            // 
            this.iPRINONIABar.CommandBarName = "PRINONIA for Outlook";
            this.iPRINONIABar.CommandBarTag = "6ab2957e-edb4-46d8-96db-70bf68c20454";
            this.iPRINONIABar.Controls.Add(this.iPhoneList);
            this.iPRINONIABar.Controls.Add(this.iPRINONIAButton);
            this.iPRINONIABar.Controls.Add(this.iPRINONIAPopup);
            this.iPRINONIABar.ItemTypes = ObroVik.MSO.OBDELIXOlInspectorItemTypes.olContact;
            this.iPRINONIABar.Position = ObroVik.MSO.OBDELIXMsoBarPosition.msoBarTop;
            this.iPRINONIABar.Temporary = true;
            this.iPRINONIABar.UpdateCounter = 10;
            this.iPRINONIABar.UseForRibbon = true;
            // 
            // iPhoneList
            // 
            this.iPhoneList.ControlTag = "b71b71d7-5b64-4801-a357-5f7663e65343";
            this.iPhoneList.DropDownWidth = 300;
            this.iPhoneList.OlExplorerItemTypes = ObroVik.MSO.OBDELIXOlExplorerItemTypes.oeContacts;
            this.iPhoneList.OlInspectorItemTypes = ObroVik.MSO.OBDELIXOlInspectorItemTypes.olContact;
            this.iPhoneList.Style = ObroVik.MSO.OBDELIXMsoComboStyle.msoComboLabel;
            this.iPhoneList.Temporary = true;
            this.iPhoneList.UpdateCounter = 17;
            this.iPhoneList.Width = 300;
            // 
            // iPRINONIAButton
            // 
            this.iPRINONIAButton.ControlTag = "2b3afdc7-d5da-47e2-a4e6-b0d7d68aaf82";
            this.iPRINONIAButton.Image = 0;
            this.iPRINONIAButton.ImageList = this.ilPRINONIA;
            this.iPRINONIAButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.iPRINONIAButton.Style = ObroVik.MSO.OBDELIXMsoButtonStyle.msoButtonIcon;
            this.iPRINONIAButton.Temporary = true;
            this.iPRINONIAButton.UpdateCounter = 5;
            this.iPRINONIAButton.Click += new ObroVik.MSO.OBDELIXClick_EventHandler(this.iDialNormally_Click);
            // 
            // iPRINONIAPopup
            // 
            this.iPRINONIAPopup.Caption = "PRINONIA";
            this.iPRINONIAPopup.Controls.Add(this.iDialNormally);
            this.iPRINONIAPopup.Controls.Add(this.iDialDifferently);
            this.iPRINONIAPopup.ControlTag = "eb5e7a64-2eee-4539-82d1-28811fac33e8";
            this.iPRINONIAPopup.OlExplorerItemTypes = ObroVik.MSO.OBDELIXOlExplorerItemTypes.oeContacts;
            this.iPRINONIAPopup.OlInspectorItemTypes = ObroVik.MSO.OBDELIXOlInspectorItemTypes.olContact;
            this.iPRINONIAPopup.Temporary = true;
            this.iPRINONIAPopup.UpdateCounter = 6;
            // 
            // iDialNormally
            // 
            this.iDialNormally.Caption = "Dial using PRINONIA";
            this.iDialNormally.ControlTag = "09e3d58b-353d-406b-a983-95838b7f33a1";
            this.iDialNormally.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.iDialNormally.OlExplorerItemTypes = ObroVik.MSO.OBDELIXOlExplorerItemTypes.oeContacts;
            this.iDialNormally.OlInspectorItemTypes = ObroVik.MSO.OBDELIXOlInspectorItemTypes.olContact;
            this.iDialNormally.Temporary = true;
            this.iDialNormally.UpdateCounter = 5;
            this.iDialNormally.Click += new ObroVik.MSO.OBDELIXClick_EventHandler(this.iDialNormally_Click);
            // 
            // iDialDifferently
            // 
            this.iDialDifferently.Caption = "Edit before dialing";
            this.iDialDifferently.ControlTag = "b079ae34-8069-4d9b-8276-736dafc34cfa";
            this.iDialDifferently.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.iDialDifferently.OlExplorerItemTypes = ObroVik.MSO.OBDELIXOlExplorerItemTypes.oeContacts;
            this.iDialDifferently.OlInspectorItemTypes = ObroVik.MSO.OBDELIXOlInspectorItemTypes.olContact;
            this.iDialDifferently.Temporary = true;
            this.iDialDifferently.UpdateCounter = 5;
            this.iDialDifferently.Click += new ObroVik.MSO.OBDELIXClick_EventHandler(this.iDialDifferently_Click);
            // 
            // obdelixOutlookEvents
            // 
            this.obdelixOutlookEvents.ExplorerSelectionChange += new ObroVik.MSO.OBDELIXOlExplorer_EventHandler(this.obdelixOutlookEvents_ExplorerSelectionChange);
            this.obdelixOutlookEvents.NewInspector += new ObroVik.MSO.OBDELIXOlInspector_EventHandler(this.obdelixOutlookEvents_NewInspector);
            // 
            // Add-in Express Outlook Add-in
            // 
            this.AddinName = "PRINONIAOffice";
            this.RegisterForAllUsers = true;
            this.SupportedApps = ObroVik.MSO.OBDELIXOfficeHostApp.ohaExcel | ObroVik.MSO.OBDELIXOfficeHostApp.ohaWord | ObroVik.MSO.OBDELIXOfficeHostApp.ohaOutlook | ObroVik.MSO.OBDELIXOfficeHostApp.ohaPowerPoint;

        }

        /// <summary>
        /// Creates the container lazily, so a call made before InitializeComponent still returns a
        /// usable container.
        /// </summary>
        public override System.ComponentModel.IContainer GetContainer()
        {
            if (this.components == null)
                this.components = new System.ComponentModel.Container();
            return this.components;
        }
        #region COM registration

        [System.Runtime.InteropServices.ComRegisterFunction()]
        public static void AddinRegister(Type t)
        {
            // COM registration is handed to the base class's static helper for the type being
            // registered.
            OBDELIXAddinModule.OBDELIXRegister(t);
            return;
        }


        [System.Runtime.InteropServices.ComUnregisterFunction()]
        public static void AddinUnregister(Type t)
        {
            // Mirrors AddinRegister. Unregistration goes through the base class's static helper.
            OBDELIXAddinModule.OBDELIXUnregister(t);
            return;
        }

        #endregion

        public override void UninstallControls()
        {
            base.UninstallControls();

            return;
        }
        #endregion

        /// <summary>
        /// Runs on every contact-list selection change and rebuilds ePhoneList from scratch. Every
        /// exception is swallowed, so the handler never surfaces an error to the host, and the
        /// finally block always releases whatever COM references it obtained.
        /// </summary>
        private void obdelixOutlookEvents_ExplorerSelectionChange(object sender, object explorer)
        {
            object s = null;
            Outlook.Selection sel = null;
            Outlook._Explorer ex = null;
            try
            {
                // Keeps the drop-down at the 300 width given in InitializeComponent.
                if (this.ePhoneList.Width > 300)
                {
                    // oddly set when attached to the people explorer for some reason
                    this.ePhoneList.Width = 300;
                }

                ex = this.OutlookApp.ActiveExplorer();
                // Reading Selection can throw. sel then stays null, and the code falls through to
                // the disabled state below.
                try
                {
                    sel = ex.Selection;
                }
                catch
                {
                }

                // Clearing before the checks means a previous contact's numbers never survive into
                // a selection that yields nothing.
                ePhoneList.Items.Clear();

                if (sel != null)
                {
                    // Only a selection of exactly one contact fills the list. Selecting two
                    // contacts, or one mail item, leaves it empty.
                    if (sel.Count == 1)
                    {
                        s = sel[1];
                        if (s is Outlook.ContactItem)
                        {
                            Outlook.ContactItem contact = (Outlook.ContactItem)s;
                            this.ePhoneList.Enabled = true;
                            this.ePRINONIAButton.Enabled = true;
                            this.ePRINONIAPopup.Enabled = true;
                            this.GenerateItems(contact, this.ePhoneList, false);
                            this.ePhoneList.Caption = contact.FileAs;
                        }
                    }
                }

                // An empty list covers four cases: no selection, several selected items, a
                // non-contact, or a contact with no numbers. In each case the caption is blanked
                // and all three controls are disabled.
                if (ePhoneList.ListCount == 0)
                {
                    this.ePhoneList.Caption = "";
                    this.ePhoneList.Enabled = false;
                    this.ePRINONIAButton.Enabled = false;
                    this.ePRINONIAPopup.Enabled = false;
                }
            }
            catch { }
            finally
            {
                // Releases are done in reverse order of acquisition: item, then selection, then
                // explorer.
                if (s != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(s);
                }
                if (sel != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(sel);
                }
                if (ex != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(ex);
                }
            }
        }

        private void obdelixOutlookEvents_NewInspector(object sender, object inspector, string folderName)
        {
            object item = null;

            // Runs only when HostVersion does not begin with "9.". For example, "9.0.0" is
            // skipped, but "12.0" passes because IndexOf returns -1.
            if (this.HostVersion.IndexOf("9.") != 0)
            {
                Outlook.Inspector insp = (Outlook.Inspector)inspector;
                try
                {
                    item = insp.CurrentItem;
                    if (item is Outlook.ContactItem)
                    {
                        this.GenerateItems((Outlook.ContactItem)item, this.iPhoneList, false);
                        // The three inspector controls are enabled exactly when GenerateItems
                        // added at least one number.
                        this.iPhoneList.Enabled = this.iPhoneList.Items.Count > 0;
                        this.iPRINONIAButton.Enabled = this.iPhoneList.Items.Count > 0;
                        this.iPRINONIAPopup.Enabled = this.iPhoneList.Items.Count > 0;
                    }
                }
                finally
                {
                    // Only the current item is released here. The inspector object came in from
                    // the event and is left alone.
                    if (item != null)
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(item);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a temporary control at run time to a command bar or popup. Any other container
        /// returns null. Control kinds are chosen by comparing the type's Name string, so a type
        /// outside the four listed cases is added without a handler.
        /// </summary>
        internal OBDELIXCommandBarControl AddControl(object container, Type ctrlType, string caption,
   string controlTag, int before, bool beginGroup, object eventHandler)
        {
            OBDELIXCommandBarControl ctrl = null;
            ObroVik.MSO.OBDELIXBaseControlCollection Ctrls = null;

            if (container is OBDELIXCommandBar)
            {
                Ctrls = (container as OBDELIXCommandBar).Controls;
            }
            else if (container is OBDELIXCommandBarPopup)
            {
                Ctrls = (container as OBDELIXCommandBarPopup).Controls;
            }
            if (Ctrls == null)
                return null;

            // Before adding, a handler is detached from any control that already carries this tag.
            // The handler is then attached again to the control returned by Add.
            if (eventHandler != null)
            {
                ctrl = Ctrls.GetControlByControlTag(controlTag, false);
                if (ctrl != null)
                {
                    switch (ctrlType.Name)
                    {
                        case "OBDELIXCommandBarButton":
                            ctrl.AsButton.Click -= eventHandler as OBDELIXClick_EventHandler;
                            break;
                        case "OBDELIXCommandBarComboBox":
                            ctrl.AsComboBox.Change -= eventHandler as OBDELIXChange_EventHandler;
                            break;
                        case "OBDELIXCommandBarDropDownList":
                            ctrl.AsDropDownList.Change -= eventHandler as OBDELIXChange_EventHandler;
                            break;
                        case "OBDELIXCommandBarEdit":
                            ctrl.AsEdit.Change -= eventHandler as OBDELIXChange_EventHandler;
                            break;
                    }
                }
            }
            ctrl = Ctrls.Add(ctrlType, controlTag, 1, before, true);
            // Every control added here is marked Temporary. Buttons are also forced to
            // caption-only style below.
            ctrl.BeginGroup = beginGroup;
            ctrl.Caption = caption;
            ctrl.Temporary = true;
            switch (ctrlType.Name)
            {
                case "OBDELIXCommandBarButton":
                    (ctrl as OBDELIXCommandBarButton).Style = OBDELIXMsoButtonStyle.msoButtonCaption;
                    if (eventHandler != null)
                    {
                        ctrl.AsButton.Click += eventHandler as OBDELIXClick_EventHandler;
                    }
                    break;
                case "OBDELIXCommandBarComboBox":
                    if (eventHandler != null)
                    {
                        ctrl.AsComboBox.Change += eventHandler as OBDELIXChange_EventHandler;
                    }
                    break;
                case "OBDELIXCommandBarDropDownList":
                    if (eventHandler != null)
                    {
                        ctrl.AsDropDownList.Change += eventHandler as OBDELIXChange_EventHandler;
                    }
                    break;
                case "OBDELIXCommandBarEdit":
                    if (eventHandler != null)
                    {
                        ctrl.AsEdit.Change += eventHandler as OBDELIXChange_EventHandler;
                    }
                    break;
            }


            return ctrl;
        }

        #region Code Respond methods


        /// <summary>
        /// Fills a drop-down with up to eighteen numbers in the fixed order below, and skips those
        /// that are empty. The caption is set to the contact's FileAs. If any contact property read
        /// fails, the exception is swallowed and the list keeps the entries added so far.
        /// </summary>
        private void GenerateItems(Outlook.ContactItem contact, object calllist, bool contextmenu)
        {
            try
            {
                OBDELIXCommandBarDropDownList cl = (OBDELIXCommandBarDropDownList)calllist;
                cl.Items.Clear();
                cl.Caption = contact.FileAs;
                
                AddButton(calllist, contact.FileAs, "Assistant", contact.AssistantTelephoneNumber, contextmenu);
                AddButton(calllist, contact.FileAs, "Business", contact.BusinessTelephoneNumber, contextmenu);
                AddButton(calllist, contact.FileAs, "Business 2", contact.Business2TelephoneNumber, contextmenu);
                AddButton(calllist, contact.FileAs, "Business Fax", contact.BusinessFaxNumber, contextmenu);
                AddButton(calllist, contact.FileAs, "Car", contact.CarTelephoneNumber, contextmenu);
                AddButton(calllist, contact.FileAs, "Company", contact.CompanyMainTelephoneNumber, contextmenu);
                AddButton(calllist, contact.FileAs, "Home", contact.HomeTelephoneNumber, contextmenu);
                AddButton(calllist, contact.FileAs, "Home 2", contact.Home2TelephoneNumber, contextmenu);
                AddButton(calllist, contact.FileAs, "Home Fax", contact.HomeFaxNumber, contextmenu);
                AddButton(calllist, contact.FileAs, "ISDN", contact.ISDNNumber, contextmenu);
                AddButton(calllist, contact.FileAs, "Mobile", contact.MobileTelephoneNumber, contextmenu);
                AddButton(calllist, contact.FileAs, "Other", contact.OtherTelephoneNumber, contextmenu);
                AddButton(calllist, contact.FileAs, "Other Fax", contact.OtherFaxNumber, contextmenu);
                AddButton(calllist, contact.FileAs, "Pager", contact.PagerNumber, contextmenu);
                AddButton(calllist, contact.FileAs, "Primary", contact.PrimaryTelephoneNumber, contextmenu);
                AddButton(calllist, contact.FileAs, "Radio", contact.RadioTelephoneNumber, contextmenu);
                AddButton(calllist, contact.FileAs, "Telex", contact.TelexNumber, contextmenu);
                AddButton(calllist, contact.FileAs, "TTY/TDD", contact.TTYTDDTelephoneNumber, contextmenu);

                // The list index is 1-based, so this selects the first added entry. HandleClick
                // later reads that entry's text.
                cl.ListIndex = 1;
                cl = null;
            }
            catch { }
        }

        /// <summary>
        /// Each entry has the form "label - number", for example "Mobile - 555 0100". Hyphens in
        /// the label become dots, so the first "-" in an entry is the separator that HandleClick
        /// searches for.
        /// </summary>
        private void AddButton(object calllist, string displayname, string name, string number, bool contextmenu)
        {
            // Numbers that are not set, null or empty, are skipped.
            if (!string.IsNullOrEmpty(number))
            {
                OBDELIXCommandBarDropDownList cl = (OBDELIXCommandBarDropDownList)calllist;
                cl.Items.Add(name.Replace("-", ".")+" - "+number);
            }
        }

        private void MenuNormal_Click(object sender)
        {
            OBDELIXCommandBarButton b = (OBDELIXCommandBarButton)sender;
            MessageBox.Show(b.Caption);
        }

        /// <summary>
        /// Treats the first selected item as a contact. If it is not one, the cast throws and the
        /// catch ends the click silently. The explorer is released only when the call succeeds.
        /// </summary>
        private void ePRINONIAButton_Click(object sender)
        {
            try
            {
                Outlook.Explorer ex = this.OutlookApp.ActiveExplorer();
                Outlook.ContactItem item = (Outlook.ContactItem)ex.Selection[1];
                HandleClick(item.FileAs, this.ePhoneList, false);
                System.Runtime.InteropServices.Marshal.ReleaseComObject(ex);
            }
            catch { }
        }

        private void eDialNormally_Click(object sender)
        {
            try
            {
                Outlook.Explorer ex = this.OutlookApp.ActiveExplorer();
                Outlook.ContactItem item = (Outlook.ContactItem)ex.Selection[1];
                // Same path as the icon button: the number selected in ePhoneList is dialled
                // without prompting.
                HandleClick(item.FileAs, this.ePhoneList, false);
                System.Runtime.InteropServices.Marshal.ReleaseComObject(ex);
            }
            catch { }
        }

        private void eDialDifferently_Click(object sender)
        {
            try
            {
                Outlook.Explorer ex = this.OutlookApp.ActiveExplorer();
                Outlook.ContactItem item = (Outlook.ContactItem)ex.Selection[1];
                // The only difference from eDialNormally_Click is prompt = true.
                HandleClick(item.FileAs, this.ePhoneList, true);
                System.Runtime.InteropServices.Marshal.ReleaseComObject(ex);
            }
            catch { }
        }

        private void iDialNormally_Click(object sender)
        {
            try
            {
                // The inspector handlers use the active inspector's current item. The number
                // itself still comes from the shared iPhoneList.
                Outlook.Inspector insp = this.OutlookApp.ActiveInspector();
                Outlook.ContactItem item = (Outlook.ContactItem)insp.CurrentItem;
                HandleClick(item.FileAs, this.iPhoneList, false);
                System.Runtime.InteropServices.Marshal.ReleaseComObject(insp);
            }
            catch { }
        }

        private void iDialDifferently_Click(object sender)
        {
            try
            {
                Outlook.Inspector insp = this.OutlookApp.ActiveInspector();
                Outlook.ContactItem item = (Outlook.ContactItem)insp.CurrentItem;
                HandleClick(item.FileAs, this.iPhoneList, true);
                System.Runtime.InteropServices.Marshal.ReleaseComObject(insp);
            }
            catch { }
        }

        /// <summary>
        /// Takes everything after the first "-" plus its following space. For "Mobile - 555 0100",
        /// IndexOf gives 7 and the substring starts at 9, yielding "555 0100". A text with no "-"
        /// gives IndexOf -1, so only its first character is dropped.
        /// </summary>
        private void HandleClick(string callername, OBDELIXCommandBarDropDownList ddl, bool prompt)
        {
            string number = "";
            try
            {
                number = ddl.Text;
                // If Text is null, Substring throws inside the try, and number is left holding
                // that null.
                number = number.Substring(number.IndexOf("-") + 2).Trim();
            }
            catch { }

            // Dial is called even when the parsing above failed. In that case it receives whatever
            // value number was left with.
            Helper.Dial(number, callername, prompt);
        }
        /// <summary>
        /// Reads a number out of a control's tag by skipping past its first two "-" separators. For
        /// example, "Normal-Mobile-555 0100" becomes "Mobile-555 0100" and then "555 0100". The
        /// caller name comes from the tooltip. Dial prompts unless the tag starts with "Normal".
        /// </summary>
        private void DoClick(object sender)
        {
            string number = "";
            string caller = "";
            bool prompt = false;

            try
            {
                OBDELIXCommandBarControl item = (OBDELIXCommandBarControl)sender;
                number = item.ControlTag;
                number = number.Substring(number.IndexOf("-") + 1);
                number = number.Substring(number.IndexOf("-") + 1).Trim();
                caller = item.TooltipText;
                prompt = !item.ControlTag.StartsWith("Normal");
            }
            catch { }

            Helper.Dial(number, caller, prompt);
        }

        #endregion

        #region Designer variables
        private ObroVik.MSO.OBDELIXOutlookAppEvents obdelixOutlookEvents;
        /// <summary>
        /// Set in the constructor and cleared in AddinBeginShutdown, so it is null only after
        /// shutdown has begun.
        /// </summary>
        private ItemEvents itemEvents = null;
        private System.Windows.Forms.ImageList ilPRINONIA;
        private ObroVik.MSO.OBDELIXOlExplorerCommandBar ePRINONIABar;
        /// <summary>
        /// Shared between the selection-change handler, which fills it, and the explorer click
        /// handlers, which read its current text.
        /// </summary>
        private ObroVik.MSO.OBDELIXCommandBarDropDownList ePhoneList;
        private ObroVik.MSO.OBDELIXCommandBarButton ePRINONIAButton;
        private ObroVik.MSO.OBDELIXCommandBarPopup ePRINONIAPopup;
        private ObroVik.MSO.OBDELIXCommandBarButton eDialNormally;
        private ObroVik.MSO.OBDELIXCommandBarButton eDialDifferently;
        private ObroVik.MSO.OBDELIXOlInspectorCommandBar iPRINONIABar;
        /// <summary>
        /// One drop-down field serves every inspector. Each new contact inspector refills it and
        /// overwrites the numbers of any earlier one.
        /// </summary>
        private ObroVik.MSO.OBDELIXCommandBarDropDownList iPhoneList;
        private ObroVik.MSO.OBDELIXCommandBarButton iPRINONIAButton;
        private ObroVik.MSO.OBDELIXCommandBarPopup iPRINONIAPopup;
        private ObroVik.MSO.OBDELIXCommandBarButton iDialNormally;
        private ObroVik.MSO.OBDELIXCommandBarButton iDialDifferently;
        /// <summary>
        /// Owns the designer-created components. GetContainer hands it out and creates it when
        /// needed.
        /// </summary>
        private IContainer components;

        #endregion
    }

    #region SmartTag
    // Supported by Add-in Express smart tags
    [GuidAttribute("29057E00-A400-40A7-B491-641FBD3AB154")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class SmartTagRecognizerImpl : ObroVik.SmartTag.OBDELIXSmartTagRecognizerImpl
    {
        /// <summary>
        /// Passes the SmartTagModule type to the base recognizer.
        /// </summary>
        public SmartTagRecognizerImpl()
            : base(typeof(SmartTagModule))
        { }
    }

    #endregion
}
