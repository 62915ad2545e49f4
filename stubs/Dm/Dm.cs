// Stand-in for Dameng's ADO.NET provider (namespace Dm), which no package registry serves.
// Own code, written from DamengHelper's and DmDAL's calls only; it hands every call on to
// Npgsql, so PostgreSQL stands in for the Dameng server. The Dameng connection string
// "Server=..;Port=..;Database=DB.SCHEMA;User Id=..;Password=.." opens database DB with the
// search path SCHEMA, pg_catalog. Dameng's dictionary views (user_tables, user_tab_columns) and
// its TO_DATE, which keeps the time of day, come from dm_catalog.sql beside this file; with that
// search path they are found before PostgreSQL's own. DmDataAdapter hands a TIME column on as
// DateTime (the time of day on 0001-01-01), as DmDAL reads it, not as Npgsql's TimeSpan.
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using Npgsql;

namespace Dm
{
    public class DmConnection : DbConnection
    {
        internal readonly NpgsqlConnection Inner;
        private string connectionString;

        public DmConnection(string strConnectionString)
        {
            connectionString = strConnectionString;
            Inner = new NpgsqlConnection(ToNpgsql(strConnectionString));
        }

        /// <summary>
        /// Maps Dameng's keywords to Npgsql's; Database=DB.SCHEMA becomes Database=DB, Search Path=SCHEMA, pg_catalog.
        /// </summary>
        internal static string ToNpgsql(string strConnectionString)
        {
            DbConnectionStringBuilder dm = new DbConnectionStringBuilder { ConnectionString = strConnectionString };
            NpgsqlConnectionStringBuilder pg = new NpgsqlConnectionStringBuilder();
            if (dm.TryGetValue("Server", out object host)) pg.Host = host.ToString();
            if (dm.TryGetValue("Port", out object port) && int.TryParse(port.ToString(), out int iPort)) pg.Port = iPort;
            if (dm.TryGetValue("User Id", out object user)) pg.Username = user.ToString();
            if (dm.TryGetValue("Password", out object pwd)) pg.Password = pwd.ToString();
            if (dm.TryGetValue("Database", out object db))
            {
                string[] parts = db.ToString().Split('.');
                pg.Database = parts[0];
                if (parts.Length > 1) pg.SearchPath = parts[1] + ", pg_catalog";
            }
            return pg.ConnectionString;
        }

        public override string ConnectionString
        {
            get => connectionString;
            set { connectionString = value; Inner.ConnectionString = ToNpgsql(value); }
        }
        public override string Database => Inner.Database;
        public override string DataSource => Inner.DataSource;
        public override string ServerVersion => Inner.ServerVersion;
        public override ConnectionState State => Inner.State;
        public override void ChangeDatabase(string databaseName) => Inner.ChangeDatabase(databaseName);
        public override void Close() => Inner.Close();

        public override void Open()
        {
            try { Inner.Open(); }
            catch (NpgsqlException ex) { throw new DmException(ex.Message, ex); }
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) =>
            new DmTransaction(this, Inner.BeginTransaction(isolationLevel));

        protected override DbCommand CreateDbCommand() => new DmCommand { Connection = this };

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public class DmTransaction : DbTransaction
    {
        private readonly DmConnection connection;
        internal readonly NpgsqlTransaction Inner;

        internal DmTransaction(DmConnection conn, NpgsqlTransaction inner)
        {
            connection = conn;
            Inner = inner;
        }

        protected override DbConnection DbConnection => connection;
        public override IsolationLevel IsolationLevel => Inner.IsolationLevel;
        public override void Commit() => Inner.Commit();
        public override void Rollback() => Inner.Rollback();
    }

    public class DmCommand : DbCommand
    {
        private readonly NpgsqlCommand inner = new NpgsqlCommand();
        private DmConnection connection;
        private DmTransaction transaction;

        public DmCommand() { }

        public DmCommand(string strSql, DmConnection conn)
        {
            CommandText = strSql;
            Connection = conn;
        }

        public override string CommandText { get => inner.CommandText; set => inner.CommandText = value; }
        public override int CommandTimeout { get => inner.CommandTimeout; set => inner.CommandTimeout = value; }
        public override CommandType CommandType { get => inner.CommandType; set => inner.CommandType = value; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get => inner.UpdatedRowSource; set => inner.UpdatedRowSource = value; }

        protected override DbConnection DbConnection
        {
            get => connection;
            set { connection = (DmConnection)value; inner.Connection = connection?.Inner; }
        }

        protected override DbTransaction DbTransaction
        {
            get => transaction;
            set { transaction = (DmTransaction)value; inner.Transaction = transaction?.Inner; }
        }

        protected override DbParameterCollection DbParameterCollection => inner.Parameters;

        public override void Cancel() => inner.Cancel();
        public override void Prepare() => inner.Prepare();
        protected override DbParameter CreateDbParameter() => new DmParameter();

        public override int ExecuteNonQuery()
        {
            try { return inner.ExecuteNonQuery(); }
            catch (NpgsqlException ex) { throw new DmException(ex.Message, ex); }
        }

        public override object ExecuteScalar()
        {
            try { return inner.ExecuteScalar(); }
            catch (NpgsqlException ex) { throw new DmException(ex.Message, ex); }
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            try { return inner.ExecuteReader(behavior); }
            catch (NpgsqlException ex) { throw new DmException(ex.Message, ex); }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public class DmParameter : NpgsqlParameter
    {
        public DmParameter() { }

        public DmParameter(string parameterName, object value) : base(parameterName, value ?? DBNull.Value) { }
    }

    public class DmDataAdapter : DbDataAdapter
    {
        public DmDataAdapter() { }

        public DmDataAdapter(string strSql, string strConnectionString)
        {
            SelectCommand = new DmCommand(strSql, new DmConnection(strConnectionString));
        }

        protected override int Fill(DataSet dataSet, int startRecord, int maxRecords, string srcTable, IDbCommand command, CommandBehavior behavior)
        {
            int rows = base.Fill(dataSet, startRecord, maxRecords, srcTable, command, behavior);
            foreach (DataTable dt in dataSet.Tables) TimeAsDateTime(dt);
            return rows;
        }

        protected override int Fill(DataTable[] dataTables, int startRecord, int maxRecords, IDbCommand command, CommandBehavior behavior)
        {
            int rows = base.Fill(dataTables, startRecord, maxRecords, command, behavior);
            foreach (DataTable dt in dataTables) TimeAsDateTime(dt);
            return rows;
        }

        /// <summary>
        /// Replaces each TimeSpan column by a DateTime column of the same name and place.
        /// </summary>
        private static void TimeAsDateTime(DataTable dt)
        {
            foreach (DataColumn column in dt.Columns.Cast<DataColumn>().Where(c => c.DataType == typeof(TimeSpan)).ToList())
            {
                DataColumn asDateTime = dt.Columns.Add(column.ColumnName + "$time", typeof(DateTime));
                foreach (DataRow dr in dt.Rows)
                    if (dr[column] is TimeSpan time) dr[asDateTime] = DateTime.MinValue.Add(time);
                int ordinal = column.Ordinal;
                dt.Columns.Remove(column);
                asDateTime.ColumnName = column.ColumnName;
                asDateTime.SetOrdinal(ordinal);
                dt.AcceptChanges();
            }
        }
    }

    public class DmException : DbException
    {
        public DmException(string message, Exception innerException) : base(message, innerException) { }
    }
}
