/*
 * Reads Outlook's contacts through COM interop. GenerateContacts rebuilds the service's directory
 * entries for each contact, and ShowContact opens the first contact that matches. Both walk Items,
 * which gets a new Application object each time it is read, and both skip items that are not
 * contacts. Numbers supplies the 18 phone fields that each of them checks.
 */
using System;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace SyneVio.Contacts
{
    /// <summary>
    /// The contacts of Outlook's default Contacts folder.
    /// </summary>
    public class OutlookContacts : ContactBase
    {
        /// <summary>
        /// "Outlook" is stored as the source of every entry this class writes.
        /// </summary>
        public OutlookContacts(ContactManager contacts)
        {
            Contacts = contacts;
            SourceName = "Outlook";
        }

        /// <summary>
        /// Each read creates a new Application object and goes through MAPI to the default Contacts
        /// folder, so every walk works on freshly fetched items.
        /// </summary>
        private static Outlook.Items Items
        {
            get
            {
                Outlook._Application app = new Outlook.Application();
                return app.GetNamespace("MAPI").GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts).Items;
            }
        }

        /// <summary>
        /// Includes empty and null fields; the callers filter those out or compare them after
        /// cleaning.
        /// </summary>
        private static string[] Numbers(Outlook.ContactItem c)
        {
            return new string[] { c.AssistantTelephoneNumber, c.BusinessTelephoneNumber, c.Business2TelephoneNumber,
                c.BusinessFaxNumber, c.CarTelephoneNumber, c.CompanyMainTelephoneNumber, c.HomeTelephoneNumber,
                c.Home2TelephoneNumber, c.HomeFaxNumber, c.ISDNNumber, c.MobileTelephoneNumber, c.OtherTelephoneNumber,
                c.OtherFaxNumber, c.PagerNumber, c.PrimaryTelephoneNumber, c.RadioTelephoneNumber, c.TelexNumber,
                c.TTYTDDTelephoneNumber };
        }

        /// <summary>
        /// Replaces each contact's directory entries with its non-empty numbers, as the add-in does
        /// when a contact changes.
        /// </summary>
        public override void GenerateContacts()
        {
            foreach (object item in Items)
            {
                // The folder can hold items that are not ContactItem; the "as" cast turns those
                // into null, and they are skipped.
                Outlook.ContactItem contact = item as Outlook.ContactItem;
                if (contact == null)
                    continue;
                // Removing the old entries first means that a number deleted in Outlook also
                // leaves the directory. A contact with no FileAs ends up with no entries at all.
                PRINONIAService.ServiceStatics.Data.ContactRemoveById(contact.EntryID);
                foreach (string number in Numbers(contact))
                {
                    // "prinonia" is also the address Loader uses when an IQ has no sender.
                    if (!string.IsNullOrEmpty(contact.FileAs) && !string.IsNullOrEmpty(number))
                        PRINONIAService.ServiceStatics.Data.SetContactData(contact.EntryID, "prinonia", SourceName, contact.FileAs, number);
                }
            }
        }

        /// <summary>
        /// Opens the first contact whose entry id or name holds the search text, whose name is the
        /// caller's name, or that has the caller's number.
        /// </summary>
        public void ShowContact(string searchid, string callername, string callernumber)
        {
            // The caller's number is cleaned once and each stored number is cleaned before
            // comparing, so "(555) 010-0100" and "555-010-0100" both become "5550100100" and
            // match.
            string number = Common.CleanNumber(callernumber);
            foreach (object item in Items)
            {
                Outlook.ContactItem contact = item as Outlook.ContactItem;
                if (contact == null)
                    continue;
                string name = contact.FileAs ?? "";
                // Each test is off when its input is empty. The search text must equal the entry
                // id exactly but may match anywhere in the name, ignoring case; the caller's name
                // must equal FileAs exactly.
                bool found = (searchid != "" && (contact.EntryID == searchid || name.IndexOf(searchid, StringComparison.OrdinalIgnoreCase) >= 0))
                    || (callername != "" && name == callername)
                    || (number != "" && Array.Exists(Numbers(contact), n => Common.CleanNumber(n) == number));
                // The walk stops at the first match, so later matching contacts are never opened.
                if (found)
                {
                    contact.Display();
                    return;
                }
            }
        }
    }
}
