// Stand-in for the old Mono.Data.SqliteClient provider (not shipped any more), rebuilt over Debian's
// Mono.Data.Sqlite. Only the members SyneVio calls are present. A placeholder written :name, @name
// or ?name, in the SQL or in Parameters.Add, is one parameter whatever its prefix; readers convert
// whatever a column holds. Connection strings have the form "URI=file:<path>,version=3".
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using Sqlite = Mono.Data.Sqlite;

namespace Mono.Data.SqliteClient
{
    /// <summary>
    /// Runs the old SqliteClient calls on Mono.Data.Sqlite. Each ExecuteNonQuery, ExecuteScalar,
    /// ExecuteReader or adapter Fill builds a new Mono.Data.Sqlite command from the current
    /// CommandText and the parameters added so far. If a name is added twice, compared without
    /// case, only its first value is bound.
    /// </summary>
    public class SqliteConnection
    {
        internal readonly Sqlite.SqliteConnection Connection = new Sqlite.SqliteConnection();

        public SqliteConnection()
        {
        }

        /// <summary>Milliseconds to wait on a locked database.</summary>
        public int BusyTimeout { get; set; }

        /// <summary>"URI=file:&lt;path&gt;,version=3".</summary>
        public string ConnectionString
        {
            // The real class lets ConnectionString be read back as well as set; this one has only
            // a setter. BusyTimeout is read only at the moment of setting and is passed in whole
            // seconds, never less than one: 2500 gives 2, and 0 gives 1.
            set
            {
                string path = value.Substring(value.IndexOf("file:") + 5);
                int comma = path.LastIndexOf(",version=");
                if (comma >= 0)
                    path = path.Substring(0, comma);
                Connection.ConnectionString = "Data Source=" + path + ";Version=3;Default Timeout=" + Math.Max(1, BusyTimeout / 1000);
            }
        }

        public void Open()
        {
            Connection.Open();
        }

        public void Close()
        {
            Connection.Close();
        }

        public SqliteCommand CreateCommand()
        {
            return new SqliteCommand("", this);
        }
    }

    public class SqliteParameter
    {
        public SqliteParameter(string name, object value)
        {
            Name = name;
            Value = value;
        }

        internal string Name { get; private set; }
        internal object Value { get; private set; }
    }

    public class SqliteParameterCollection
    {
        internal readonly List<SqliteParameter> Items = new List<SqliteParameter>();

        public void Add(SqliteParameter parameter)
        {
            Items.Add(parameter);
        }

        public void Add(string name, object value)
        {
            Items.Add(new SqliteParameter(name, value));
        }
    }

    public class SqliteCommand : IDisposable
    {
        private readonly SqliteConnection connection;
        private readonly SqliteParameterCollection parameters = new SqliteParameterCollection();

        public SqliteCommand(string sql, SqliteConnection connection)
        {
            CommandText = sql;
            this.connection = connection;
        }

        public string CommandText { get; set; }

        public SqliteParameterCollection Parameters
        {
            get { return parameters; }
        }

        public int ExecuteNonQuery()
        {
            using (Sqlite.SqliteCommand command = Build())
                return command.ExecuteNonQuery();
        }

        /// <summary>The first column of the first row; null when there is no row.</summary>
        public object ExecuteScalar()
        {
            using (Sqlite.SqliteCommand command = Build())
            using (IDataReader reader = command.ExecuteReader())
                return reader.Read() ? reader.GetValue(0) : null;
        }

        public SqliteDataReader ExecuteReader()
        {
            Sqlite.SqliteCommand command = Build();
            return new SqliteDataReader(command.ExecuteReader(CommandBehavior.Default));
        }

        public void Dispose()
        {
        }

        internal Sqlite.SqliteCommand Build()
        {
            Sqlite.SqliteCommand command = new Sqlite.SqliteCommand(Normalize(CommandText), connection.Connection);
            HashSet<string> bound = new HashSet<string>();
            foreach (SqliteParameter p in parameters.Items)
            {
                string name = "@" + p.Name.TrimStart(':', '@', '?');
                if (bound.Add(name.ToLowerInvariant()))
                    command.Parameters.Add(new Sqlite.SqliteParameter(name, p.Value));
            }
            return command;
        }

        /// <summary>Rewrites every :name, @name and ?name outside quotes as @name.</summary>
        private static string Normalize(string sql)
        {
            StringBuilder sb = new StringBuilder(sql.Length);
            char quote = '\0';
            for (int i = 0; i < sql.Length; i++)
            {
                char c = sql[i];
                if (quote != '\0')
                {
                    if (c == quote)
                        quote = '\0';
                }
                else if (c == '\'' || c == '"')
                    quote = c;
                else if ((c == ':' || c == '@' || c == '?') && i + 1 < sql.Length && (char.IsLetter(sql[i + 1]) || sql[i + 1] == '_'))
                    c = '@';
                sb.Append(c);
            }
            return sb.ToString();
        }
    }

    public class SqliteDataReader
    {
        private readonly IDataReader reader;

        internal SqliteDataReader(IDataReader reader)
        {
            this.reader = reader;
        }

        public bool Read()
        {
            return reader.Read();
        }

        public string GetString(int i)
        {
            return Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture);
        }

        public int GetInt32(int i)
        {
            return Convert.ToInt32(reader.GetValue(i), CultureInfo.InvariantCulture);
        }

        public void Close()
        {
            reader.Close();
        }
    }

    public class SqliteDataAdapter
    {
        private readonly SqliteCommand command;

        public SqliteDataAdapter(SqliteCommand command)
        {
            this.command = command;
        }

        public int Fill(DataTable table)
        {
            using (Sqlite.SqliteCommand built = command.Build())
                return new Sqlite.SqliteDataAdapter(built).Fill(table);
        }
    }
}
