/*
 * Mirrors Outlook contacts into the PRINONIA contact data whenever a contact is added or changed.
 * Add and change events both keep only contact items and pass them to ContactUpdate. ContactUpdate
 * deletes the stored entries for the contact's EntryID, then writes one entry per non-empty
 * telephone number, keyed by that EntryID and named by FileAs.
 */
using System.Linq;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace PRINONIAOffice
{
    class ItemEvents : ObroVik.MSO.OBDELIXOutlookItemsEvents
    {
        public ItemEvents(ObroVik.MSO.OBDELIXAddinModule OBDELIXModule)
            : base(OBDELIXModule)
        {
        }

        public override void ProcessItemAdd(object item)
        {
            // Items of any other type are ignored.
            if (item is Outlook.ContactItem)
            {
                Outlook.ContactItem contact = (Outlook.ContactItem)item;
                ContactUpdate(contact);
            }
        }

        /// <summary>
        /// Changes take the same full rebuild path as adds, so saving an unchanged contact again
        /// rewrites identical entries.
        /// </summary>
        public override void ProcessItemChange(object item)
        {
            if (item is Outlook.ContactItem)
            {
                Outlook.ContactItem contact = (Outlook.ContactItem)item;
                ContactUpdate(contact);
            }
        }

        public override void ProcessItemRemove()
        {
        }

        private void SetContactData(string contactid, string name, string propertyname, string value)
        {
            // Skips the write when the display name or the number is null or empty. A contact with
            // an empty FileAs is therefore left with no entries after ContactUpdate's removal, and
            // a contact with only a mobile number yields exactly one stored entry.
            if (name != null && value != null && name != "" && value != "")
            {
                PRINONIAService.ServiceStatics.Data.SetContactData(contactid, "prinonia", "Outlook", name, value);
            }
        }

        /// <summary>
        /// Rebuilds rather than compares. Removing by EntryID first means a number cleared in
        /// Outlook does not linger in PRINONIA, and the removal must come before the writes or it
        /// would wipe them.
        /// </summary>
        private void ContactUpdate(Outlook.ContactItem contact)
        {
            // Remove contact from PRINONIA
            PRINONIAService.ServiceStatics.Data.ContactRemoveById(contact.EntryID);

            // Add contact again
            SetContactData(contact.EntryID, contact.FileAs, "Assistant", contact.AssistantTelephoneNumber);
            SetContactData(contact.EntryID, contact.FileAs, "Business", contact.BusinessTelephoneNumber);
            SetContactData(contact.EntryID, contact.FileAs, "Business 2", contact.Business2TelephoneNumber);
            SetContactData(contact.EntryID, contact.FileAs, "Business Fax", contact.BusinessFaxNumber);
            SetContactData(contact.EntryID, contact.FileAs, "Car", contact.CarTelephoneNumber);
            SetContactData(contact.EntryID, contact.FileAs, "Company", contact.CompanyMainTelephoneNumber);
            SetContactData(contact.EntryID, contact.FileAs, "Home", contact.HomeTelephoneNumber);
            SetContactData(contact.EntryID, contact.FileAs, "Home 2", contact.Home2TelephoneNumber);
            SetContactData(contact.EntryID, contact.FileAs, "Home Fax", contact.HomeFaxNumber);
            SetContactData(contact.EntryID, contact.FileAs, "ISDN", contact.ISDNNumber);
            SetContactData(contact.EntryID, contact.FileAs, "Mobile", contact.MobileTelephoneNumber);
            SetContactData(contact.EntryID, contact.FileAs, "Other", contact.OtherTelephoneNumber);
            SetContactData(contact.EntryID, contact.FileAs, "Other Fax", contact.OtherFaxNumber);
            SetContactData(contact.EntryID, contact.FileAs, "Pager", contact.PagerNumber);
            SetContactData(contact.EntryID, contact.FileAs, "Primary", contact.PrimaryTelephoneNumber);
            SetContactData(contact.EntryID, contact.FileAs, "Radio", contact.RadioTelephoneNumber);
            SetContactData(contact.EntryID, contact.FileAs, "Telex", contact.TelexNumber);
            SetContactData(contact.EntryID, contact.FileAs, "TTY/TDD", contact.TTYTDDTelephoneNumber);

            contact = null;
        }
    }
}
