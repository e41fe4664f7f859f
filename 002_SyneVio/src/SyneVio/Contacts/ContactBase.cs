/*
 * Base for contact sources: GenerateContacts does nothing by default and GetContactPicture returns
 * no picture unless a subclass overrides them.
 */
using PRINONIAService;
using System.Windows.Forms;
using System.Drawing;

namespace SyneVio.Contacts
{
    public class ContactBase
    {
        public ContactManager Contacts;
        public string SourceName = "Base";

        public virtual void GenerateContacts()
        {
        }

        public virtual Image GetContactPicture(string contactid)
        {
            return null;
        }

    }
}
