// Stand-in for the FreeSql ORM that KingbaseHelper uses, which this project can't take from a
// registry with a KingbaseES provider. Own code, only the members KingbaseHelper calls:
// FreeSqlBuilder, IFreeSql (global namespace), IAdo and DataType.KingbaseES. Each call opens
// an Npgsql connection (KingbaseES speaks PostgreSQL's protocol), so PostgreSQL stands in
// for the Kingbase server. Parameters come as a DbParameter array or null.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Npgsql;

namespace FreeSql
{
    public enum DataType
    {
        KingbaseES
    }

    public interface IAdo
    {
        int ExecuteNonQuery(string cmdText, object parms = null);
        DataTable ExecuteDataTable(string cmdText, object parms = null);
        object ExecuteScalar(string cmdText, object parms = null);
    }

    public class FreeSqlBuilder
    {
        private string connectionString;

        public FreeSqlBuilder UseConnectionString(DataType dataType, string strConnectionString)
        {
            connectionString = strConnectionString;
            return this;
        }

        /// <summary>
        /// Structure sync (creating tables from entities) is not done by the stand-in.
        /// </summary>
        public FreeSqlBuilder UseAutoSyncStructure(bool value) => this;

        public IFreeSql Build() => new KingbaseFreeSql(new KingbaseAdo(connectionString));
    }

    internal class KingbaseFreeSql : IFreeSql
    {
        public KingbaseFreeSql(IAdo ado) { Ado = ado; }
        public IAdo Ado { get; }
    }

    internal class KingbaseAdo : IAdo
    {
        private readonly string connectionString;

        public KingbaseAdo(string strConnectionString) { connectionString = strConnectionString; }

        public int ExecuteNonQuery(string cmdText, object parms = null) => Run(cmdText, parms, cmd => cmd.ExecuteNonQuery());

        public object ExecuteScalar(string cmdText, object parms = null) => Run(cmdText, parms, cmd => cmd.ExecuteScalar());

        public DataTable ExecuteDataTable(string cmdText, object parms = null) => Run(cmdText, parms, cmd =>
        {
            DataTable dt = new DataTable();
            using (NpgsqlDataAdapter da = new NpgsqlDataAdapter(cmd))
                da.Fill(dt);
            return dt;
        });

        private T Run<T>(string cmdText, object parms, Func<NpgsqlCommand, T> work)
        {
            using (NpgsqlConnection conn = new NpgsqlConnection(connectionString))
            using (NpgsqlCommand cmd = new NpgsqlCommand(cmdText, conn))
            {
                if (parms is IEnumerable<DbParameter> parameters)
                    foreach (DbParameter p in parameters)
                        cmd.Parameters.Add(p);
                try
                {
                    conn.Open();
                    return work(cmd);
                }
                finally
                {
                    cmd.Parameters.Clear();
                }
            }
        }
    }
}

public interface IFreeSql
{
    FreeSql.IAdo Ado { get; }
}
