/*
 * Clears stored "Outlook" contact records, then builds contact data and indexes Outlook contacts
 * from it, logging progress and any exception. A resolve hook only logs names of assemblies that
 * fail to load.
 */
using System;
using System.Reflection;
using SyneVio;
using SyneVio.Contacts;

namespace Spider
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                // Registered before any other step so that load failures in the later calls get
                // logged.
                AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

                int removed = PRINONIAService.ServiceStatics.Data.ContactsClear("Outlook");
                Statics.DebugOut("Cleared " + removed + " old contact records from Outlook.");

                ContactManager cm = new ContactManager();
                cm.GenerateData();
                // Receives the manager only after GenerateData has filled it.
                OutlookContacts oc = new OutlookContacts(cm);
                Common.DebugOut("Indexing Outlook contacts...");
                oc.GenerateContacts();
                Common.DebugOut("Outlook contacts indexed.");
            }
            catch(Exception ex)
            {
                Common.DebugOut(ex.ToString());
            }
        }

        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            Common.DebugOut("Assembly missing: " + args.Name);
            // Returning null leaves the load failing, so the handler adds only logging.
            return null;
        }
    }
}
