namespace SyneVio.Contacts
{
    public class ThunderbirdContacts : ContactBase
    {
        public ThunderbirdContacts(ContactManager contacts)
        {
            Contacts = contacts;
            SourceName = "Thunderbird";
        }
    }
}
