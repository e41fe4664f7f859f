/*
 * Finds abook.sqlite in each Thunderbird profile folder and reads its properties table, which has
 * one row per card, name and value. ReadCards pivots those rows into one row per card. Each card
 * then goes to ContactManager.AddContact once per phone field, with its DisplayName.
 */
using System;
using System.Data;
using System.IO;
using Mono.Data.SqliteClient;

namespace SyneVio.Contacts
{
    /// <summary>
    /// The cards of every Thunderbird address book, ApplicationData/Thunderbird/Profiles/*/abook.sqlite.
    /// </summary>
    public class ThunderbirdContacts : ContactBase
    {
        /// <summary>
        /// These columns are created before any card is read, so every card row has them, holding
        /// DBNull when the card lacks that property.
        /// </summary>
        private static readonly string[] PhoneFields = { "WorkPhone", "HomePhone", "CellularNumber", "FaxNumber", "PagerNumber" };

        public ThunderbirdContacts(ContactManager contacts)
        {
            Contacts = contacts;
            SourceName = "Thunderbird";
        }

        public override void GenerateContacts()
        {
            // The nesting is there because this Path.Combine overload takes two parts.
            string profiles = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Thunderbird"), "Profiles");
            if (!Directory.Exists(profiles))
                return;
            foreach (string profile in Directory.GetDirectories(profiles))
            {
                string book = Path.Combine(profile, "abook.sqlite");
                if (!File.Exists(book))
                    continue;
                foreach (DataRow card in ReadCards(book).Rows)
                {
                    // The DisplayName column exists only if some card in the book had that
                    // property; otherwise the name is empty.
                    string name = card.Table.Columns.Contains("DisplayName") ? card["DisplayName"].ToString() : "";
                    foreach (string field in PhoneFields)
                        Contacts.AddContact(field, name, card);
                }
            }
        }

        /// <summary>
        /// One row per card, one column per property name.
        /// </summary>
        private static DataTable ReadCards(string book)
        {
            DataTable properties = new DataTable();
            SqliteConnection connection = new SqliteConnection();
            // Connection string in the Mono SqliteClient format; version=3 opens the file as
            // SQLite 3.
            connection.ConnectionString = "URI=file:" + book + ",version=3";
            connection.Open();
            try
            {
                new SqliteDataAdapter(new SqliteCommand("select card, name, value from properties order by card", connection)).Fill(properties);
            }
            finally
            {
                connection.Close();
            }

            DataTable cards = new DataTable();
            cards.Columns.Add("card");
            foreach (string field in PhoneFields)
                cards.Columns.Add(field);
            DataRow row = null;
            foreach (DataRow property in properties.Rows)
            {
                string name = property["name"].ToString();
                // Grouping depends on "order by card": a new row starts whenever the card id
                // changes. For example, (1, DisplayName, A), (1, WorkPhone, 555), (2, WorkPhone,
                // 777) give two rows. Without the ordering, one card's properties would be split
                // over several rows.
                if (row == null || !row["card"].Equals(property["card"].ToString()))
                    row = cards.Rows.Add(property["card"].ToString());
                // Any property name becomes a column the first time it appears; rows added earlier
                // hold DBNull in that column.
                if (!cards.Columns.Contains(name))
                    cards.Columns.Add(name);
                // If a card has the same name twice, the later value overwrites the earlier one.
                row[name] = property["value"];
            }
            return cards;
        }
    }
}
