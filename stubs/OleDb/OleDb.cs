// Stand-in for System.Data.OleDb on Linux, where Windows' OLE DB providers (Jet/ACE for Access
// and Excel, VFPOLEDB for FoxPro, IBMDADB2 for DB2) don't exist and the real package throws
// on every call. On Windows the project takes the real package instead (Stubs.csproj).
// Own code, only the members MdbDAL, ExcelDAL, FoxProDAL and SQLDB2Helper call. The
// connection string's Data Source is opened as an SQLite file through System.Data.SQLite:
// a missing file fails as a missing .mdb would. An Excel workbook is such a file whose tables
// are the sheets (Sheet1$, columns F1..Fn, header text in the first row); a FoxPro data source
// is one such file holding the free tables. A DB2 connection string has no Data Source, so
// Open fails as when no DB2 server answers.
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;

namespace System.Data.OleDb
{
    public static class OleDbSchemaGuid
    {
        public static readonly Guid Tables = new Guid("c8b52229-5cf3-11ce-ade5-00aa0044773d");
    }

    public sealed class OleDbConnection : DbConnection
    {
        internal readonly SQLiteConnection Inner;
        private string connectionString;
        private readonly string dataSource;

        public OleDbConnection(string strConnectionString)
        {
            connectionString = strConnectionString;
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = strConnectionString };
            if (builder.TryGetValue("Data Source", out object source))
                dataSource = source.ToString();
            Inner = new SQLiteConnection(dataSource == null ? "" : new SQLiteConnectionStringBuilder { DataSource = dataSource, FailIfMissing = true }.ConnectionString);
        }

        public override string ConnectionString { get => connectionString; set => throw new NotSupportedException(); }
        public override string Database => "";
        public override string DataSource => dataSource;
        public override string ServerVersion => Inner.ServerVersion;
        public override ConnectionState State => Inner.State;
        public override void ChangeDatabase(string databaseName) => throw new NotSupportedException();
        public override void Close() => Inner.Close();

        public override void Open()
        {
            if (dataSource == null)
                throw new InvalidOperationException("No data source answers for: " + connectionString);
            Inner.Open();
        }

        /// <summary>
        /// Only OleDbSchemaGuid.Tables: TABLE_CATALOG, TABLE_SCHEMA, TABLE_NAME (index 2), TABLE_TYPE,
        /// restricted by the fourth restriction ("Table" or "View").
        /// </summary>
        public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
        {
            if (schema != OleDbSchemaGuid.Tables)
                throw new NotSupportedException(schema.ToString());
            DataTable dt = new DataTable("Tables");
            dt.Columns.Add("TABLE_CATALOG");
            dt.Columns.Add("TABLE_SCHEMA");
            dt.Columns.Add("TABLE_NAME");
            dt.Columns.Add("TABLE_TYPE");
            string strType = restrictions != null && restrictions.Length > 3 ? restrictions[3] as string : null;
            using (SQLiteCommand cmd = new SQLiteCommand("select name, type from sqlite_master where type in ('table','view') and name not like 'sqlite_%' order by name", Inner))
            using (SQLiteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    string strTableType = reader.GetString(1) == "view" ? "VIEW" : "TABLE";
                    if (strType == null || string.Equals(strType, strTableType, StringComparison.OrdinalIgnoreCase))
                        dt.Rows.Add(null, null, reader.GetString(0), strTableType);
                }
            }
            return dt;
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => Inner.BeginTransaction(isolationLevel);
        protected override DbCommand CreateDbCommand() => new OleDbCommand("", this);

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public sealed class OleDbCommand : DbCommand
    {
        private readonly SQLiteCommand inner = new SQLiteCommand();
        private OleDbConnection connection;

        public OleDbCommand(string strSql, OleDbConnection conn)
        {
            CommandText = strSql;
            Connection = conn;
        }

        /// <summary>
        /// Parameters are copied to the SQLite command when it runs.
        /// </summary>
        public new List<OleDbParameter> Parameters { get; } = new List<OleDbParameter>();

        public override string CommandText { get => inner.CommandText; set => inner.CommandText = value; }
        public override int CommandTimeout { get => inner.CommandTimeout; set => inner.CommandTimeout = value; }
        public override CommandType CommandType { get => inner.CommandType; set => inner.CommandType = value; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get => inner.UpdatedRowSource; set => inner.UpdatedRowSource = value; }

        protected override DbConnection DbConnection
        {
            get => connection;
            set { connection = (OleDbConnection)value; inner.Connection = connection?.Inner; }
        }

        protected override DbTransaction DbTransaction { get => inner.Transaction; set => inner.Transaction = (SQLiteTransaction)value; }
        protected override DbParameterCollection DbParameterCollection => inner.Parameters;
        public override void Cancel() => inner.Cancel();
        public override void Prepare() => inner.Prepare();
        protected override DbParameter CreateDbParameter() => inner.CreateParameter();

        private void CopyParameters()
        {
            inner.Parameters.Clear();
            foreach (OleDbParameter p in Parameters)
                inner.Parameters.Add(new SQLiteParameter(p.ParameterName, p.Value ?? DBNull.Value));
        }

        public override int ExecuteNonQuery()
        {
            CopyParameters();
            return inner.ExecuteNonQuery();
        }

        public override object ExecuteScalar()
        {
            CopyParameters();
            return inner.ExecuteScalar();
        }

        public new OleDbDataReader ExecuteReader() => new OleDbDataReader(ExecuteDbDataReader(CommandBehavior.Default));

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            CopyParameters();
            return inner.ExecuteReader(behavior);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public sealed class OleDbDataReader
    {
        private readonly DbDataReader inner;

        internal OleDbDataReader(DbDataReader reader) { inner = reader; }

        public bool Read() => inner.Read();
        public object GetValue(int ordinal) => inner.GetValue(ordinal);
        public void Close() => inner.Close();
    }

    public sealed class OleDbParameter
    {
        public OleDbParameter(string name, object value)
        {
            ParameterName = name;
            Value = value;
        }

        public string ParameterName { get; set; }
        public object Value { get; set; }
    }

    public sealed class OleDbDataAdapter : DbDataAdapter
    {
        public OleDbDataAdapter(string strSql, string strConnectionString)
        {
            SelectCommand = new OleDbCommand(strSql, new OleDbConnection(strConnectionString));
        }
    }
}
