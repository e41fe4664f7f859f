/*
 * Checks that contacts from external address books land in the service's contact table as one row
 * per phone number, and that ContactManager can find and show them. Contacts for source "Outlook"
 * come from a CSV file named by the OUTLOOK_CONTACTS environment variable. Contacts for source
 * "Thunderbird" come from a SQLite book found under XDG_CONFIG_HOME. Entries reads back one
 * source's rows in a sorted, comparable form.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using Mono.Data.SqliteClient;
using PRINONIAService;
using SyneVio.Contacts;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;
using static PRINONIA.Tests.TestSupport;

namespace PRINONIA.Tests
{
    public class ContactsTests
    {
        /// <summary>
        /// Rows are filtered on the source column here, not by ContactsGet. Each is formatted as
        /// contactid|name|value and the list is sorted, so assertions do not depend on row order.
        /// </summary>
        private static string[] Entries(string source)
        {
            return ServiceStatics.Data.ContactsGet("").Rows.Cast<DataRow>()
                .Where(r => (string)r["source"] == source)
                .Select(r => r["contactid"] + "|" + r["name"] + "|" + r["value"]).OrderBy(s => s).ToArray();
        }

        private static string WriteCsv(string text)
        {
            // A temporary file is used because the reader takes its input from a path held in an
            // environment variable.
            string file = Path.GetTempFileName();
            File.WriteAllText(file, text);
            return file;
        }

        /// <summary>
        /// Spider's Main is non-public, so it is found by reflection and run with no arguments. The
        /// expected rows give one row per non-empty phone column, ignore blank columns and the
        /// email column, and keep a quoted name that contains a comma whole.
        /// </summary>
        [Fact]
        public void SpiderReplacesTheOutlookEntriesWithTheContactsNumbers()
        {
            string a = Unique("A"), b = Unique("B");
            // A row with a fixed id in the same source, absent from the expected result, proves
            // the run replaces that source's entries rather than adding to them.
            ServiceStatics.Data.SetContactData("stale", "prinonia", "Outlook", "Stale Entry", "555 9999");
            Environment.SetEnvironmentVariable("OUTLOOK_CONTACTS", WriteCsv(
                "EntryID,FileAs,BusinessTelephoneNumber,MobileTelephoneNumber,HomeTelephoneNumber,Email1Address\n" +
                a + ",\"Example, Ann\",555 0100,555 0101,,ann@example.org\n" + b + ",Bob Builder,,,555 0200,\n"));

            Assembly.Load("Spider").GetType("Spider.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { new string[0] });

            Assert.Equal(new[] { a + "|Example, Ann|555 0100", a + "|Example, Ann|555 0101", b + "|Bob Builder|555 0200" }, Entries("Outlook"));
        }

        /// <summary>
        /// Builds a minimal address book under a temporary config home. Card 1 has two numbers,
        /// card 2 one and card 3 none, so exactly three rows are expected.
        /// </summary>
        [Fact]
        public void GenerateDataIndexesThunderbirdBooksOnce()
        {
            string home = Path.Combine(Path.GetTempPath(), Unique("config"));
            string profile = Path.Combine(home, "Thunderbird", "Profiles", "abc.default");
            Directory.CreateDirectory(profile);
            SqliteConnection book = new SqliteConnection();
            book.ConnectionString = "URI=file:" + Path.Combine(profile, "abook.sqlite") + ",version=3";
            book.Open();
            foreach (string sql in new[] { "create table properties (card, name, value)",
                "insert into properties values (1, 'DisplayName', 'Tina Bird')", "insert into properties values (1, 'WorkPhone', '555 0300')",
                "insert into properties values (1, 'CellularNumber', '555 0301')", "insert into properties values (2, 'DisplayName', 'Tom Bird')",
                "insert into properties values (2, 'HomePhone', '555 0400')", "insert into properties values (3, 'DisplayName', 'No Number')" })
                new SqliteCommand(sql, book).ExecuteNonQuery();
            book.Close();
            // The earlier value is kept and restored in finally because environment variables are
            // process-wide.
            string oldHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
            try
            {
                ContactManager manager = new ContactManager();
                int loaded = 0;
                manager.OnContactsLoaded += delegate { loaded++; };
                var output = new StringWriter();
                var oldOut = Console.Out;
                // Console output is captured so the test can fail on any exception text
                // GenerateData prints instead of throwing.
                Console.SetOut(output);
                // Running twice must raise OnContactsLoaded twice yet leave each number stored
                // only once.
                try { manager.GenerateData(); manager.GenerateData(); }
                finally { Console.SetOut(oldOut); }

                Assert.DoesNotContain("Exception", output.ToString());
                Assert.Equal(2, loaded);
                Assert.True(manager.ContactsLoaded);
                Assert.Equal(new[] { "t|Tina Bird|555 0300", "t|Tina Bird|555 0301", "t|Tom Bird|555 0400" }, Entries("Thunderbird"));
                // A number now in the table lets EnhanceCallerID return a result.
                Assert.NotNull(manager.EnhanceCallerID("555 0300", "Tina"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldHome);
            }
        }

        /// <summary>
        /// The second contact's number is stored with different punctuation from the one passed to
        /// ShowContact, so matching is expected to ignore formatting. The name-only call 'ann' is
        /// expected to open the contact whose name holds it in another case.
        /// </summary>
        [Fact]
        public void ShowContactDisplaysTheMatchingOutlookContact()
        {
            Environment.SetEnvironmentVariable("OUTLOOK_CONTACTS", WriteCsv(
                "EntryID,FileAs,BusinessTelephoneNumber\nX1,Ann Example,555 0100\nX2,Bob Builder,+1 (555) 020-0000\n"));
            Outlook._Application outlook = new Outlook.Application();
            ContactManager manager = new ContactManager();

            manager.ShowContact("Unknown Caller", "+1 555 020 0000");
            // The check waits until an inspector exists before reading its item, since the
            // inspector may appear after ShowContact returns.
            WaitFor(() => outlook.ActiveInspector() != null && ((Outlook.ContactItem)outlook.ActiveInspector().CurrentItem).EntryID == "X2");
            manager.ShowContact("ann");
            WaitFor(() => ((Outlook.ContactItem)outlook.ActiveInspector().CurrentItem).EntryID == "X1");
        }
    }
}
