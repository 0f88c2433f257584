// Stand-in for the Jet OLE DB provider (System.Data.OleDb), which Mono does not implement and
// which exists only on Windows. It holds only the members StockQuote calls and hands the work to
// Mono.Data.Sqlite: the file named by "Data Source" in the connection string is a SQLite file
// (see src/StockQuote/Prodotti.sql), its "\" read as "/". Compiled in off Windows only.
namespace System.Data.OleDb
{
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using Mono.Data.Sqlite;

    enum OleDbType
    {
        Date = 7
    }

    class OleDbConnection : IDisposable
    {
        internal readonly SqliteConnection sqlite;

        public OleDbConnection(string connectionString)
        {
            string file = Regex.Match(connectionString, "Data Source=([^;]*)").Groups[1].Value.Replace('\\', '/');
            // As with Jet, a missing database file fails on Open instead of being created.
            sqlite = new SqliteConnection("Data Source=" + file + ";FailIfMissing=True");
        }

        public void Open() { sqlite.Open(); }

        public void Close() { sqlite.Close(); }

        public void Dispose() { sqlite.Dispose(); }

        public OleDbCommand CreateCommand() { return new OleDbCommand(null, this); }
    }

    class OleDbParameter
    {
        public object Value { get; set; }
    }

    class OleDbParameterCollection
    {
        internal readonly List<OleDbParameter> items = new List<OleDbParameter>();

        // OLE DB parameters are positional: the name is not used, each "?" takes the next one.
        public OleDbParameter Add(string name, OleDbType type)
        {
            OleDbParameter parameter = new OleDbParameter();
            items.Add(parameter);
            return parameter;
        }

        public OleDbParameter AddWithValue(string name, object value)
        {
            OleDbParameter parameter = new OleDbParameter { Value = value };
            items.Add(parameter);
            return parameter;
        }
    }

    class OleDbCommand : IDisposable
    {
        private readonly OleDbConnection connection;

        public OleDbCommand(string cmdText, OleDbConnection connection)
        {
            CommandText = cmdText;
            this.connection = connection;
        }

        public string CommandText { get; set; }

        public OleDbParameterCollection Parameters { get; } = new OleDbParameterCollection();

        private SqliteCommand toSqlite()
        {
            SqliteCommand command = connection.sqlite.CreateCommand();
            command.CommandText = CommandText;
            foreach (OleDbParameter parameter in Parameters.items)
            {
                command.Parameters.Add(new SqliteParameter { Value = parameter.Value });
            }
            return command;
        }

        public OleDbDataReader ExecuteReader() { return new OleDbDataReader(toSqlite().ExecuteReader()); }

        public int ExecuteNonQuery()
        {
            using (SqliteCommand command = toSqlite())
            {
                return command.ExecuteNonQuery();
            }
        }

        public void Dispose() { }
    }

    class OleDbDataReader
    {
        private readonly SqliteDataReader reader;

        internal OleDbDataReader(SqliteDataReader reader) { this.reader = reader; }

        public bool Read() { return reader.Read(); }

        public object this[string name] { get { return reader[name]; } }
    }
}
