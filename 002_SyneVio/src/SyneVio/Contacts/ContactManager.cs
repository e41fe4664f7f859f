/*
 * Loads contact data from two sources and serves contact lookups. GenerateData runs the Outlook
 * source only when the OutlookIndexed user setting is "Yes". It then clears and regenerates the
 * Thunderbird entries in the shared service data set, sets ContactsLoaded and raises
 * OnContactsLoaded. The ShowContact overloads queue work on the thread pool, and the worker passes
 * either a search string or a name and number to Outlook.ShowContact.
 */
using System;
using System.Data;
using System.Threading;

using SyneVio;
using SyneVio.Objects;
using SyneVio.Connections;
using System.Drawing;

namespace SyneVio.Contacts
{
    public class ContactManager
    {
        OutlookContacts Outlook;
        ThunderbirdContacts Thunderbird;

        public bool ContactsLoaded = false;
        public event ContactsLoaded OnContactsLoaded;

        public ContactManager()
        {
            Outlook = new OutlookContacts(this);
            Thunderbird = new ThunderbirdContacts(this);
            // The delegate is built once here and reused by every ShowContact call, so each call
            // only queues work and returns before the lookup runs.
            _ShowContactAsync = new WaitCallback(ShowContactAsync);
        }

        #region ShowContact and Async
        System.Threading.WaitCallback _GenerateDataTable;
        System.Threading.WaitCallback _ShowContactAsync;

        public void ShowContact(string searchid)
        {
            ThreadPool.QueueUserWorkItem(_ShowContactAsync, searchid);
        }

        public void ShowContact(string callername, string callernumber)
        {
            object[] passed = { callername, callernumber };
            ThreadPool.QueueUserWorkItem(_ShowContactAsync, passed);
        }

        private void ShowContactAsync(object passed)
        {
            // The type must be exactly object[]. Any other value, including the search string from
            // the one-argument overload, is turned into text with ToString and used as the search
            // string.
            if (passed.GetType() == typeof(object[]))
            {
                object[] objects = (object[])passed;
                string callername = (string)objects[0];
                // With two elements, Outlook.ShowContact gets an empty first argument and the name
                // and number as its second and third; for example, {"name", "555"} becomes ("",
                // "name", "555").
                if (objects.Length == 2)
                {
                    // we go callername, phonenumber
                    Outlook.ShowContact("", objects[0].ToString(), objects[1].ToString());
                }
                else
                {
                    // callername only
                    Outlook.ShowContact(callername, "", "");
                }
            }
            else
            {
                Outlook.ShowContact(passed.ToString(), "", "");   // we go with search string
            }
        }
        #endregion

        public void GenerateData()
        {
            VariablePro indexed = PRINONIA.Settings.UserSettings.GetVariable("OutlookIndexed");

            if (indexed.Value == "Yes")
            {
                Outlook.GenerateContacts();
            }
            else
            {
                Statics.DebugOut("Outlook contacts already indexed.");
            }

            PRINONIAService.ServiceStatics.Data.ContactsClear("Thunderbird");
            Thunderbird.GenerateContacts();
            // The flag is set before the event is raised, so handlers already see ContactsLoaded
            // as true; the null check skips raising when there are no subscribers.
            ContactsLoaded = true;
            if (OnContactsLoaded != null)
                OnContactsLoaded(this, EventArgs.Empty);
        }

        public void AddContact(string phonetype, string phonetypedisplay, DataRow row)
        {
            try
            {
                // Reads the column named by phonetype and stores its value under phonetypedisplay
                // only when the value is not blank. A missing column makes the DataRow indexer
                // throw, which is caught and logged.
                string value = row[phonetype].ToString();
                if (value != null && value.Trim() != "")
                {
                    PRINONIAService.ServiceStatics.Data.SetContactData("t", "prinonia", "Thunderbird", phonetypedisplay, value);
                }
            }
            catch (Exception ex)
            { Statics.DebugOut(ex); }
        }

        public ContactInfo EnhanceCallerID(string number, string defaultname)
        {
            ContactInfo contact = new ContactInfo("asdf");

            // clean number
            string clean_number = Common.CleanNumber(number).Replace("%", "");

            return contact;

        }

        /// <summary>
        /// Gets CallerID picture from contact
        /// </summary>
        /// <returns></returns>
        public Image GetContactPicture(SyneVio.Objects.ContactInfo contact)
        {
            return null;
        }
    }
}
