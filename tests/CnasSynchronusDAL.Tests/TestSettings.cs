using System;
using CnasSynchrousModel;
using Xunit;

// The DAL helpers keep their connection string in static fields, as the calling program does
// one job at a time: the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CnasSynchronusDAL.Tests
{
    /// <summary>
    /// Servers that tests/run starts; each value comes from an environment setting.
    /// </summary>
    internal static class TestSettings
    {
        public static string Get(string name, string fallback) => Environment.GetEnvironmentVariable(name) ?? fallback;

        public static DataBaseInfo MySql => new DataBaseInfo
        {
            DBHost = Get("CNAS_MYSQL_HOST", "127.0.0.1"),
            DBPort = Get("CNAS_MYSQL_PORT", "3306"),
            DBName = Get("CNAS_MYSQL_DB", "cnas_test"),
            DBUser = Get("CNAS_MYSQL_USER", "cnas"),
            DBPwd = Get("CNAS_MYSQL_PWD", "cnas_pwd")
        };

        public static DataBaseInfo Pg(string dbName) => new DataBaseInfo
        {
            DBHost = Get("CNAS_PG_HOST", "127.0.0.1"),
            DBPort = Get("CNAS_PG_PORT", "5432"),
            DBName = dbName,
            DBUser = Get("CNAS_PG_USER", "cnas"),
            DBPwd = Get("CNAS_PG_PWD", "cnas_pwd")
        };

        public static DataBaseInfo PostgreSql => Pg(Get("CNAS_PG_DB", "cnas_test"));

        /// <summary>
        /// Kingbase takes its database as DB.SCHEMA.
        /// </summary>
        public static DataBaseInfo Kingbase => Pg(Get("CNAS_KB_DB", "cnas_kb") + ".public");

        /// <summary>
        /// Dameng takes its database as DB.SCHEMA.
        /// </summary>
        public static DataBaseInfo Dm => Pg(Get("CNAS_DM_DB", "cnas_dm") + "." + Get("CNAS_DM_SCHEMA", "dmtest"));

        public static string ClosedHost => Get("CNAS_CLOSED_HOST", "127.0.0.1");

        public static string ClosedPort => Get("CNAS_CLOSED_PORT", "1");

        /// <summary>
        /// The same server with a port where nothing listens.
        /// </summary>
        public static DataBaseInfo Closed(DataBaseInfo db) => new DataBaseInfo
        {
            DBHost = ClosedHost,
            DBPort = ClosedPort,
            DBName = db.DBName,
            DBUser = db.DBUser,
            DBPwd = db.DBPwd
        };
    }
}
