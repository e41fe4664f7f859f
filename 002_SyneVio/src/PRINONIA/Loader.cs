/*
 * Fills a settings element from three tables that share one pattern: each public loader builds a
 * child element, passes a query and a row callback to Load, and adds the child to the
 * SettingsManager only after all its rows are read. Load binds the :address parameter, runs the
 * query and calls the callback once per row. The callers may use any subset of the loaders, in any
 * order. Locking the connection makes threads that share it take turns.
 */
using agsXMPP.protocol.client;
using agsXMPP.Xml.Dom;
using Mono.Data.SqliteClient;
using SyneVio.Objects;

namespace PRINONIA
{
    /// <summary>
    /// Fills a SettingsManager with what the service stores for the IQ's sender ("prinonia" when
    /// the IQ has no sender): its variables, notes and endpoints.
    /// </summary>
    public static class Loader
    {
        public static void LoadVariables(IQ iq, SqliteConnection dbconnection, SettingsManager sm)
        {
            // Each row sets the value of the variable that Get returns for the row's name.
            VariableManager variables = new VariableManager(sm, "variables", "variable");
            Load(iq, dbconnection, "select name, value from settings where address=:address", delegate (SqliteDataReader reader)
            {
                variables.Get(reader.GetString(0)).Value = reader.GetString(1);
            });
            sm.AddChild(variables);
        }

        public static void LoadNotes(IQ iq, SqliteConnection dbconnection, SettingsManager sm)
        {
            Manager notes = new Manager(sm, "notes", "note");
            Load(iq, dbconnection, "select name, value from notes where address=:address", delegate (SqliteDataReader reader)
            {
                Element note = new Element();
                note.TagName = "note";
                note.Attributes["name"] = reader.GetString(0);
                note.Value = reader.GetString(1);
                notes.Add(note);
            });
            sm.AddChild(notes);
        }

        public static void LoadEndPoints(IQ iq, SqliteConnection dbconnection, SettingsManager sm)
        {
            Manager endpoints = new Manager(sm, "endpoints", "endpoint");
            // Because of "order by priority asc", the endpoints are added lowest priority first.
            // The priority is stored as the text GetString returns.
            Load(iq, dbconnection, "select endpointid, channel, name, priority from endpoints where address=:address order by priority asc", delegate (SqliteDataReader reader)
            {
                EndPoint endpoint = new EndPoint();
                endpoint.Attributes["id"] = reader.GetString(0);
                endpoint.Attributes["channel"] = reader.GetString(1);
                endpoint.Attributes["name"] = reader.GetString(2);
                endpoint.Attributes["priority"] = reader.GetString(3);
                endpoints.Add(endpoint);
            });
            sm.AddChild(endpoints);
        }

        /// <summary>
        /// Called with the reader already positioned on the current row.
        /// </summary>
        private delegate void RowHandler(SqliteDataReader reader);

        private static void Load(IQ iq, SqliteConnection dbconnection, string sql, RowHandler row)
        {
            // Commands on the shared connection run one at a time, so two loaders never interleave
            // on it.
            lock (dbconnection)
            {
                using (SqliteCommand command = new SqliteCommand(sql, dbconnection))
                {
                    // Bare drops the resource, so "user@host/desk" and "user@host/phone" both read
                    // the rows stored under "user@host".
                    command.Parameters.Add(":address", iq.From == null ? "prinonia" : iq.From.Bare);
                    SqliteDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                        row(reader);
                    reader.Close();
                }
            }
        }
    }
}
