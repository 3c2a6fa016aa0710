// Stand-in for System.Data.SqlServerCe (SQL Server Compact, which does not run on Linux): the
// SqlCe* members that the project calls, handed on to SQLite (Mono.Data.Sqlite). The database is
// the file named by the connection string's Data Source (backslashes read as folder separators);
// as with SQL Server Compact, opening a file that does not exist fails. Other keywords (Password,
// File Mode, Max Buffer Size, ...) belong to SQL Server Compact and are ignored.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeConnection : IDisposable
    {
        internal SqliteConnection Inner { get; private set; }

        public SqlCeConnection() { }

        public SqlCeConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string ConnectionString
        {
            set
            {
                var ce = new DbConnectionStringBuilder { ConnectionString = value };
                string file = Convert.ToString(ce["Data Source"]).Trim().Replace('\\', '/');
                Inner?.Dispose();
                Inner = new SqliteConnection("Data Source=" + file + ";FailIfMissing=True");
            }
        }

        public ConnectionState State
        {
            get { return Inner == null ? ConnectionState.Closed : Inner.State; }
        }

        public void Open()
        {
            Inner.Open();
        }

        public void Close()
        {
            Inner?.Close();
        }

        public void Dispose()
        {
            Inner?.Dispose();
        }
    }

    // The type and size belong to SQL Server Compact: SQLite takes the value as it is.
    public class SqlCeParameter
    {
        public SqlCeParameter(string parameterName, SqlDbType dbType)
        {
            ParameterName = parameterName;
        }

        public SqlCeParameter(string parameterName, SqlDbType dbType, int size) : this(parameterName, dbType) { }

        public string ParameterName { get; set; }
        public object Value { get; set; }
    }

    public class SqlCeParameterCollection : List<SqlCeParameter>
    {
        public new SqlCeParameter Add(SqlCeParameter parameter)
        {
            base.Add(parameter);
            return parameter;
        }

        public SqlCeParameter AddWithValue(string parameterName, object value)
        {
            return Add(new SqlCeParameter(parameterName, SqlDbType.Variant) { Value = value });
        }
    }

    public class SqlCeCommand
    {
        public SqlCeCommand(string commandText, SqlCeConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public string CommandText { get; set; }
        public SqlCeConnection Connection { get; set; }
        public SqlCeParameterCollection Parameters { get; } = new SqlCeParameterCollection();

        internal SqliteCommand ToSqlite()
        {
            var cmd = new SqliteCommand(CommandText, Connection.Inner);
            foreach (SqlCeParameter p in Parameters)
                cmd.Parameters.AddWithValue(p.ParameterName, p.Value ?? DBNull.Value);
            return cmd;
        }
    }

    public class SqlCeDataAdapter : IDisposable
    {
        private SqliteDataAdapter inner;

        public SqlCeDataAdapter() { }

        public SqlCeDataAdapter(SqlCeCommand selectCommand)
        {
            SelectCommand = selectCommand;
        }

        public SqlCeDataAdapter(string selectCommandText, SqlCeConnection connection)
            : this(new SqlCeCommand(selectCommandText, connection)) { }

        public SqlCeCommand SelectCommand { get; set; }

        internal SqlCeCommandBuilder Builder { get; set; }

        private SqliteDataAdapter Inner
        {
            get
            {
                if (inner == null)
                {
                    inner = new SqliteDataAdapter(SelectCommand.ToSqlite());
                    if (Builder != null)
                        Builder.Inner = new SqliteCommandBuilder(inner);
                }
                return inner;
            }
        }

        public int Fill(DataTable dataTable)
        {
            bool wasClosed = SelectCommand.Connection.State == ConnectionState.Closed;
            if (wasClosed) SelectCommand.Connection.Open();
            try { return Inner.Fill(dataTable); }
            finally { if (wasClosed) SelectCommand.Connection.Close(); }
        }

        // Without a SqlCeCommandBuilder there are no insert, update or delete commands, and a
        // changed table fails to update, as with ADO.NET's own adapters.
        public int Update(DataTable dataTable)
        {
            bool wasClosed = SelectCommand.Connection.State == ConnectionState.Closed;
            if (wasClosed) SelectCommand.Connection.Open();
            try { return Inner.Update(dataTable); }
            finally { if (wasClosed) SelectCommand.Connection.Close(); }
        }

        public void Dispose()
        {
            inner?.Dispose();
        }
    }

    public class SqlCeCommandBuilder
    {
        private readonly SqlCeDataAdapter adapter;
        internal SqliteCommandBuilder Inner { get; set; }

        public SqlCeCommandBuilder(SqlCeDataAdapter adapter)
        {
            this.adapter = adapter;
            adapter.Builder = this;
        }

        private SqlCeCommand Wrap(DbCommand cmd)
        {
            return new SqlCeCommand(cmd.CommandText, adapter.SelectCommand.Connection);
        }

        public SqlCeCommand GetInsertCommand() { return Wrap(Inner.GetInsertCommand()); }
        public SqlCeCommand GetUpdateCommand() { return Wrap(Inner.GetUpdateCommand()); }
        public SqlCeCommand GetDeleteCommand() { return Wrap(Inner.GetDeleteCommand()); }
    }
}
