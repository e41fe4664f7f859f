namespace SyneVio.Contacts
{
    public class OutlookContacts : ContactBase
    {
        public OutlookContacts(ContactManager contacts)
        {
            Contacts = contacts;
            SourceName = "Outlook";
        }

        public void ShowContact(string searchid, string callername, string callernumber)
        {
        }
    }
}
