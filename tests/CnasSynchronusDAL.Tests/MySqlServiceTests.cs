/*
 * Runs the shared ServerServiceTests cases against MySqlDBService on a MySQL database, seeding its
 * tables directly through MySql.Data. The constructor recreates cnas_result with eight columns to
 * match ColumnCount and three rows, then creates a one-column cnas1result table. It also seeds a
 * user table holding one admin row with an MD5-hashed password, and leaves the macaddress table
 * empty. Exec and the MAC check both use the same connection string, which is built from the test
 * settings.
 */
using CnasSynchronousCommon;
using CnasSynchronusIDAL;
using CnasSynchrousModel;
using MySql.Data.MySqlClient;
using Xunit;

namespace CnasSynchronusDAL.Tests
{
    public class MySqlServiceTests : ServerServiceTests<MySQLOpenParams>
    {
        private readonly MySqlDBService service = new MySqlDBService();
        private readonly DataBaseInfo db = TestSettings.MySql;

        public MySqlServiceTests()
        {
            // Each statement drops before it creates, so leftovers from an earlier run are
            // replaced. The three cnas_result rows carry distinct dates and times for the shared
            // date-filter cases.
            Exec("DROP TABLE IF EXISTS cnas_result",
                "CREATE TABLE cnas_result (sample_no VARCHAR(32) NOT NULL PRIMARY KEY, item VARCHAR(32), val DECIMAL(10,2), test_date DATE, test_time TIME, updated DATETIME, lab VARCHAR(32), instrument VARCHAR(32))",
                "INSERT INTO cnas_result VALUES ('S1','ash',1.50,'2021-03-28','08:00:00','2021-03-28 08:00:00','L','A1'),('S2','ash',2.50,'2021-03-30','10:30:00','2021-03-30 10:30:00','L','A1'),('S3','ash',3.50,'2021-03-31','11:45:00','2021-03-31 11:45:00','L','B1')",
                "DROP TABLE IF EXISTS cnas1result", "CREATE TABLE cnas1result (other INT)",
                "DROP TABLE IF EXISTS user",
                "CREATE TABLE user (userid VARCHAR(32), password VARCHAR(64), loginname VARCHAR(32))",
                $"INSERT INTO user VALUES ('admin','{EncryptionOperation.GetMD5Hash("secret")}','Administrator')",
                "DROP TABLE IF EXISTS macaddress",
                "CREATE TABLE macaddress (MAC_ADDRESS VARCHAR(32))");
        }

        /// <summary>
        /// Built from the configured host, port, database and credentials; Exec and
        /// CheckMacByConnectionString both use it, so seeding and the MAC lookup hit the same
        /// database.
        /// </summary>
        private string ConnectionString => $"Server={db.DBHost};Port={db.DBPort};Database={db.DBName};User Id={db.DBUser};Password={db.DBPwd};";

        protected override ITargetDataBaseService Target => service;
        protected override ISourceDataBaseService<MySQLOpenParams, ConditionParams> Source => service;
        protected override DataBaseInfo Db => db;
        protected override int ColumnCount => 8;

        protected override MySQLOpenParams Params(string viewName = null, string viewSql = null) => new MySQLOpenParams
        {
            StrHost = db.DBHost, StrPort = db.DBPort, StrServer = db.DBName, StrUser = db.DBUser, StrPwd = db.DBPwd,
            autoSql = new AutoSql { MySqlViewName = viewName, MySqlViewSql = viewSql }
        };

        protected override void Exec(params string[] sqls)
        {
            // One connection serves the whole batch, so the statements run in order on it. An
            // exception from any statement stops the remaining ones and still disposes the
            // connection.
            using (MySqlConnection conn = new MySqlConnection(ConnectionString))
            {
                conn.Open();
                foreach (string sql in sqls)
                    new MySqlCommand(sql, conn).ExecuteNonQuery();
            }
        }

        protected override bool CheckMacByConnectionString(string strMac) => service.CheckMacMessage(ConnectionString, strMac);
    }
}
