// Stand-in for Outlook (a host program that cannot run here) and its interop assembly. It is one
// running Outlook per process, as COM gives every caller the same instance: its Contacts folder is
// read from the CSV file named by the environment variable OUTLOOK_CONTACTS (the header names
// ContactItem properties, and a column this stand-in has no property for is skipped; a blank cell
// is a property that is not set). No variable or no file gives an empty folder. The host can select
// items in the explorer, Display() opens an inspector, and Save() adds or changes a folder item;
// each raises the event Outlook raises for it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlDefaultFolders
    {
        olFolderContacts = 10
    }

    public delegate void ItemsEvents_ItemAddEventHandler(object Item);
    public delegate void ItemsEvents_ItemChangeEventHandler(object Item);
    public delegate void ExplorerEvents_10_SelectionChangeEventHandler();
    public delegate void InspectorsEvents_NewInspectorEventHandler(Inspector Inspector);

    public interface _Application
    {
        Explorer ActiveExplorer();
        Inspector ActiveInspector();
        NameSpace GetNamespace(string Type);
    }

    public class Application : _Application
    {
        private static readonly Explorer explorer = new Explorer();
        private static Inspector inspector;
        private static MAPIFolder contacts;
        private static string contactsFile;

        /// <summary>Raised when an item is opened in a new inspector.</summary>
        public static event InspectorsEvents_NewInspectorEventHandler NewInspector;

        public Explorer ActiveExplorer()
        {
            return explorer;
        }

        public Inspector ActiveInspector()
        {
            return inspector;
        }

        public NameSpace GetNamespace(string Type)
        {
            return new NameSpace();
        }

        /// <summary>The Contacts folder, read again when OUTLOOK_CONTACTS names another file.</summary>
        internal static MAPIFolder Contacts
        {
            get
            {
                string file = Environment.GetEnvironmentVariable("OUTLOOK_CONTACTS");
                if (contacts == null || file != contactsFile)
                {
                    contactsFile = file;
                    contacts = new MAPIFolder("Contacts", ReadContacts(file));
                }
                return contacts;
            }
        }

        internal static void Open(object item)
        {
            inspector = new Inspector(item);
            if (NewInspector != null)
                NewInspector(inspector);
        }

        private static List<object> ReadContacts(string file)
        {
            List<object> items = new List<object>();
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
                return items;
            string[] lines = File.ReadAllLines(file);
            string[] header = lines.Length > 0 ? SplitCsv(lines[0]) : new string[0];
            for (int i = 1; i < lines.Length; i++)
            {
                if (lines[i].Trim() == "")
                    continue;
                string[] cells = SplitCsv(lines[i]);
                ContactItem contact = new ContactItem();
                for (int c = 0; c < header.Length && c < cells.Length; c++)
                    if (cells[c] != "" && typeof(ContactItem).GetProperty(header[c]) != null)
                        typeof(ContactItem).GetProperty(header[c]).SetValue(contact, cells[c], null);
                items.Add(contact);
            }
            return items;
        }

        /// <summary>One CSV line: commas separate cells, double quotes enclose them, "" is a quote.</summary>
        private static string[] SplitCsv(string line)
        {
            List<string> cells = new List<string>();
            StringBuilder cell = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                char ch = line[i];
                if (quoted && ch == '"' && i + 1 < line.Length && line[i + 1] == '"')
                    cell.Append(line[++i]);
                else if (ch == '"')
                    quoted = !quoted;
                else if (ch == ',' && !quoted)
                {
                    cells.Add(cell.ToString());
                    cell.Length = 0;
                }
                else
                    cell.Append(ch);
            }
            cells.Add(cell.ToString());
            return cells.ToArray();
        }
    }

    public class NameSpace
    {
        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            return Application.Contacts;
        }
    }

    public class MAPIFolder
    {
        internal MAPIFolder(string name, List<object> items)
        {
            Name = name;
            Items = new Items(items);
        }

        public string Name { get; private set; }
        public Items Items { get; private set; }
    }

    public class Items : IEnumerable
    {
        internal readonly List<object> List;

        internal Items(List<object> list)
        {
            List = list;
        }

        public event ItemsEvents_ItemAddEventHandler ItemAdd;
        public event ItemsEvents_ItemChangeEventHandler ItemChange;

        public int Count
        {
            get { return List.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return List.GetEnumerator();
        }

        internal void Save(object item)
        {
            if (List.Contains(item))
            {
                if (ItemChange != null)
                    ItemChange(item);
            }
            else
            {
                List.Add(item);
                if (ItemAdd != null)
                    ItemAdd(item);
            }
        }
    }

    public interface _Explorer
    {
        Selection Selection { get; }
    }

    public class Explorer : _Explorer
    {
        private Selection selection = new Selection(new object[0]);

        public event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;

        public Selection Selection
        {
            get { return selection; }
        }

        /// <summary>Selects the given items, as a click in the explorer does.</summary>
        public void Select(params object[] items)
        {
            selection = new Selection(items);
            if (SelectionChange != null)
                SelectionChange();
        }
    }

    public class Selection
    {
        private readonly object[] items;

        internal Selection(object[] items)
        {
            this.items = items;
        }

        public int Count
        {
            get { return items.Length; }
        }

        /// <summary>1-based, as in Outlook.</summary>
        public object this[object Index]
        {
            get { return items[Convert.ToInt32(Index) - 1]; }
        }
    }

    public class Inspector
    {
        internal Inspector(object item)
        {
            CurrentItem = item;
        }

        public object CurrentItem { get; private set; }
    }

    public interface _ContactItem
    {
        string EntryID { get; }
        string FileAs { get; }
    }

    public class ContactItem : _ContactItem
    {
        public string EntryID { get; set; }
        public string FileAs { get; set; }
        public string AssistantTelephoneNumber { get; set; }
        public string BusinessTelephoneNumber { get; set; }
        public string Business2TelephoneNumber { get; set; }
        public string BusinessFaxNumber { get; set; }
        public string CarTelephoneNumber { get; set; }
        public string CompanyMainTelephoneNumber { get; set; }
        public string HomeTelephoneNumber { get; set; }
        public string Home2TelephoneNumber { get; set; }
        public string HomeFaxNumber { get; set; }
        public string ISDNNumber { get; set; }
        public string MobileTelephoneNumber { get; set; }
        public string OtherTelephoneNumber { get; set; }
        public string OtherFaxNumber { get; set; }
        public string PagerNumber { get; set; }
        public string PrimaryTelephoneNumber { get; set; }
        public string RadioTelephoneNumber { get; set; }
        public string TelexNumber { get; set; }
        public string TTYTDDTelephoneNumber { get; set; }

        /// <summary>Opens the contact in an inspector.</summary>
        public void Display()
        {
            Application.Open(this);
        }

        /// <summary>Stores the contact in the Contacts folder: an add the first time, then a change.</summary>
        public void Save()
        {
            if (EntryID == null)
                EntryID = Guid.NewGuid().ToString("N").ToUpperInvariant();
            Application.Contacts.Items.Save(this);
        }
    }
}
