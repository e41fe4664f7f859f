/*
 * Exercises the Office add-in end to end. WithAddin writes a contacts CSV, points OUTLOOK_CONTACTS
 * at it, connects an AddinModule to a new Outlook application object and shuts it down afterwards,
 * even when the body fails. Tests drive selection, inspectors and saves through the Outlook object
 * model. They then check the add-in's command-bar controls, the service's contact table, the
 * client's log and the registry. Bar and List locate controls by type in the module's component
 * container.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;
using ObroVik.MSO;
using ObroVik.SmartTag;
using PRINONIAOffice;
using PRINONIAService;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;
using static PRINONIA.Tests.TestSupport;

namespace PRINONIA.Tests
{
    public class OfficeTests
    {
        /// <summary>Connects the add-in to the Outlook stand-in as Office does, runs the body, shuts it down.</summary>
        private static void WithAddin(string csv, Action<AddinModule, Outlook._Application> body)
        {
            string file = Path.GetTempFileName();
            // Every CSV gets the same five-column header, so each test's rows must supply five
            // fields, empty ones included.
            File.WriteAllText(file, "EntryID,FileAs,BusinessTelephoneNumber,MobileTelephoneNumber,HomeTelephoneNumber\n" + csv);
            Environment.SetEnvironmentVariable("OUTLOOK_CONTACTS", file);
            Outlook._Application outlook = new Outlook.Application();
            AddinModule module = new AddinModule();
            module.OnConnection(outlook, "12.0");
            module.OnStartupComplete();
            try
            {
                body(module, outlook);
            }
            finally
            {
                // OnBeginShutdown runs in finally, so a failing body still disconnects this add-in
                // before the next test connects another.
                module.OnBeginShutdown();
            }
        }

        private static OBDELIXCommandBar Bar<T>(AddinModule module) where T : OBDELIXCommandBar
        {
            // Single throws when the container holds no bar of type T or more than one, failing
            // the test at lookup.
            return module.GetContainer().Components.OfType<T>().Single();
        }

        private static OBDELIXCommandBarDropDownList List<T>(AddinModule module) where T : OBDELIXCommandBar
        {
            return Bar<T>(module).Controls.OfType<OBDELIXCommandBarDropDownList>().Single();
        }

        private static Outlook.ContactItem Contact(Outlook._Application outlook, string id)
        {
            // Contacts are found by EntryID in the default contacts folder; Single requires
            // exactly one match.
            return outlook.GetNamespace("MAPI").GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts).Items
                .OfType<Outlook.ContactItem>().Single(c => c.EntryID == id);
        }

        /// <summary>
        /// Selecting one contact fills the explorer list with a 'Kind - number' item for each
        /// non-empty number, selects the first and captions the list with FileAs. Selecting two
        /// clears the list and disables both it and the popup.
        /// </summary>
        [Fact]
        public void ExplorerSelectionFillsTheList()
        {
            WithAddin("E1,\"Example, Ann\",555 0100,555 0101,\nE2,Bob Builder,,,555 0200\n", (module, outlook) =>
            {
                OBDELIXCommandBarDropDownList list = List<OBDELIXOlExplorerCommandBar>(module);
                OBDELIXCommandBarPopup popup = Bar<OBDELIXOlExplorerCommandBar>(module).Controls.OfType<OBDELIXCommandBarPopup>().Single();

                // Blanking the home number before selection confirms that empty numbers get no
                // list item.
                Contact(outlook, "E1").HomeTelephoneNumber = "";
                outlook.ActiveExplorer().Select(Contact(outlook, "E1"));

                Assert.Equal(new[] { "Business - 555 0100", "Mobile - 555 0101" }, list.Items);
                Assert.Equal("Business - 555 0100", list.Text);
                Assert.Equal("Example, Ann", list.Caption);
                Assert.True(list.Enabled);
                Assert.True(popup.Enabled);

                outlook.ActiveExplorer().Select(Contact(outlook, "E1"), Contact(outlook, "E2"));

                Assert.Empty(list.Items);
                Assert.Equal("", list.Caption);
                Assert.False(list.Enabled);
                Assert.False(popup.Enabled);
                // The private image list is read by reflection. After two selection changes it
                // must still hold a single image, so icons are not expected to be added again on
                // each update.
                ImageList images = (ImageList)typeof(AddinModule).GetField("ilPRINONIA", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(module);
                Assert.Single(images.Images);
            });
        }

        /// <summary>
        /// A contact with no numbers leaves the inspector list empty and disabled. Displaying one
        /// with a home number then fills and enables it, so the list follows the most recently
        /// displayed contact.
        /// </summary>
        [Fact]
        public void InspectorOnAContactWithoutNumbersStaysDisabled()
        {
            WithAddin("E3,Nobody Home,,,\nE4,Bob Builder,,,555 0200\n", (module, outlook) =>
            {
                OBDELIXCommandBarDropDownList list = List<OBDELIXOlInspectorCommandBar>(module);
                Contact(outlook, "E3").MobileTelephoneNumber = "";
                Contact(outlook, "E3").Display();
                Assert.Empty(list.Items);
                Assert.False(list.Enabled);
                Contact(outlook, "E4").Display();
                Assert.Equal("Home - 555 0200", list.Text);
                Assert.True(list.Enabled);
            });
        }

        /// <summary>
        /// RunClient registers the client first. The unique number makes the logged command line
        /// specific to this run. The expected line carries the number, the FileAs name as /destname
        /// and /prompt for the edit-before-dialing button.
        /// </summary>
        [Fact]
        public void EditBeforeDialingStartsTheClientWithPrompt()
        {
            UiTests.RunClient("/register");
            string number = Unique("555 ");
            WithAddin("E5,\"Example, Ann\"," + number + ",,\n", (module, outlook) =>
            {
                outlook.ActiveExplorer().Select(Contact(outlook, "E5"));
                OBDELIXCommandBarPopup popup = Bar<OBDELIXOlExplorerCommandBar>(module).Controls.OfType<OBDELIXCommandBarPopup>().Single();
                popup.Controls.OfType<OBDELIXCommandBarButton>().Single(b => b.Caption == "Edit before dialing").PerformClick();

                WaitFor(() => UiTests.Logged("/dial \"" + number + "\" /destname \"Example, Ann\" /prompt"));
            });
        }

        /// <summary>
        /// Saving a contact writes its numbers to the service's table under its EntryID. After the
        /// business number is cleared and a mobile one added, a second save must leave only the new
        /// number, still with source 'Outlook'.
        /// </summary>
        [Fact]
        public void ChangedContactReplacesItsDirectoryEntries()
        {
            string id = Unique("E");
            WithAddin(id + ",Carol Change,555 0600,,\n", (module, outlook) =>
            {
                Outlook.ContactItem carol = Contact(outlook, id);
                carol.Save();
                Assert.Single(ServiceStatics.Data.ContactsGet("555 0600").Rows.Cast<DataRow>(), r => (string)r["contactid"] == id);

                carol.BusinessTelephoneNumber = null;
                carol.MobileTelephoneNumber = "555 0611";
                carol.Save();

                // Rows are fetched by name because the old number should no longer match any row
                // of this contact.
                DataRow[] rows = ServiceStatics.Data.ContactsGet("Carol Change").Rows.Cast<DataRow>().Where(r => (string)r["contactid"] == id).ToArray();
                Assert.Equal(new[] { "555 0611" }, rows.Select(r => (string)r["value"]));
                Assert.Equal("Outlook", rows[0]["source"]);
            });
        }

        [Fact]
        public void SmartTagsFindPhoneNumbersAndDialThem()
        {
            // The shared module is reset so this recognizer builds the add-in's own module rather
            // than reusing one left by another test.
            SmartTagTests.ResetSharedModule();
            TestSite site = new TestSite();
            string text = "Call 555-123-4567 or (555) 987-6543 today.";
            ((ISmartTagRecognizer)new SmartTagRecognizerImpl()).Recognize(text, IF_TYPE.IF_TYPE_PARA, 0, site);
            // Commits are 1-based. In the text, the first number follows 5 characters, so it gets
            // start 6 and length 12; the second follows 21 characters, so it gets start 22 and
            // length 14.
            Assert.Equal(new[] { "schemas-prinonia-cyvato-com/prinonia#dial 6 12", "schemas-prinonia-cyvato-com/prinonia#dial 22 14" }, site.Commits);

            UiTests.RunClient("/register");
            ISmartTagAction action = new SmartTagActionImpl();
            string name = "schemas-prinonia-cyvato-com/prinonia#dial";
            // The dial tag has two verbs and verb 1 is the dialing one. The random middle digits
            // keep the logged line distinct from earlier runs.
            Assert.Equal(2, action.get_VerbCount(name));
            int dial = action.get_VerbID(name, 1);
            Assert.Equal("Dial using PRINONIA", action.get_VerbCaptionFromID(dial, "Word", 1033));
            string number = "(555) " + new Random().Next(100, 999) + "-6543";
            action.InvokeVerb(dial, "Word", null, null, number, "");
            WaitFor(() => UiTests.Logged("/dial \"" + number + "\""));
        }

        /// <summary>
        /// Registering writes the Outlook add-in key under both current user and local machine, an
        /// Excel add-in key and the smart tag action key. Unregistering removes the Outlook keys
        /// from both hives and the action key.
        /// </summary>
        [Fact]
        public void RegistrationWritesAndRemovesTheAddinAndSmartTagKeys()
        {
            string outlookKey = @"Software\Microsoft\Office\Outlook\AddIns\PRINONIAOffice.PRINONIAOffice";
            string actionKey = @"Software\Microsoft\Office\Common\Smart Tag\Actions\{FC52AE16-9F4D-4F99-8B3E-522A79AD8C4E}";
            AddinModule.AddinRegister(typeof(AddinModule));
            SmartTagModule.SmartTagRegister(typeof(SmartTagModule));

            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(outlookKey))
            {
                Assert.Equal("PRINONIAOffice", key.GetValue("FriendlyName"));
                Assert.Equal(3, key.GetValue("LoadBehavior"));
            }
            Assert.NotNull(Registry.LocalMachine.OpenSubKey(outlookKey));
            Assert.NotNull(Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\Excel\AddIns\PRINONIAOffice.PRINONIAOffice"));
            Assert.NotNull(Registry.CurrentUser.OpenSubKey(actionKey));

            AddinModule.AddinUnregister(typeof(AddinModule));
            SmartTagModule.SmartTagUnregister(typeof(SmartTagModule));
            Assert.Null(Registry.CurrentUser.OpenSubKey(outlookKey));
            Assert.Null(Registry.LocalMachine.OpenSubKey(outlookKey));
            Assert.Null(Registry.CurrentUser.OpenSubKey(actionKey));
        }
    }
}
