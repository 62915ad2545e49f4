/*
 * Runs the shared server-service tests against a PostgreSQL database and also checks the static
 * PostgreSQLHelper directly. xUnit builds a new instance for each test, so the constructor drops
 * and recreates every fixture table through PgTables.Exec before each test. Each test therefore
 * starts from the three cnas_result rows S1 to S3, an empty cnas1result, the user row and an empty
 * macaddress table. PgTables.ConnectionString turns a DataBaseInfo into an Npgsql connection
 * string, so the service under test and the fixture writer reach the same database and schema. One
 * PostgreSqlDBService instance serves as both Target and Source for the base class.
 */
using CnasSynchronousCommon;
using CnasSynchronusIDAL;
using CnasSynchrousModel;
using Npgsql;
using Xunit;

namespace CnasSynchronusDAL.Tests
{
    public class PostgreSqlServiceTests : ServerServiceTests<PostgreSQLOpenParams>
    {
        private readonly PostgreSqlDBService service = new PostgreSqlDBService();
        private readonly DataBaseInfo db = TestSettings.PostgreSql;

        public PostgreSqlServiceTests()
        {
            // Exec runs the statements in array order, so each DROP comes before its CREATE and
            // cnas_result exists before ResultRows inserts into it.
            Exec(PgTables.Tables);
        }

        private string ConnectionString => PgTables.ConnectionString(db);

        protected override ITargetDataBaseService Target => service;
        protected override ISourceDataBaseService<PostgreSQLOpenParams, ConditionParams> Source => service;
        protected override DataBaseInfo Db => db;
        /// <summary>
        /// Eight is the number of columns in ResultTable: sample_no, item, val, test_date,
        /// test_time, updated, lab and instrument.
        /// </summary>
        protected override int ColumnCount => 8;

        /// <summary>
        /// viewName and viewSql go into AutoSql so the source reads can treat a named query like a
        /// table; when they are null, only plain tables are read. StrServer carries the whole
        /// database name, including any .SCHEMA suffix.
        /// </summary>
        protected override PostgreSQLOpenParams Params(string viewName = null, string viewSql = null) => new PostgreSQLOpenParams
        {
            StrHost = db.DBHost, StrPort = db.DBPort, StrServer = db.DBName, StrUser = db.DBUser, StrPwd = db.DBPwd,
            autoSql = new AutoSql { PostgreSqlViewName = viewName, PostgreSqlViewSql = viewSql }
        };

        protected override void Exec(params string[] sqls) => PgTables.Exec(ConnectionString, sqls);

        /// <summary>
        /// Passes the same connection string the fixtures use, including any search path, so the
        /// MAC lookup reaches the empty macaddress table.
        /// </summary>
        protected override bool CheckMacByConnectionString(string strMac) => service.CheckMacMessage(ConnectionString, strMac);

        [Fact]
        public void PostgreSQLHelper_ReaderStaysOpenAndScalarOfNoValueIsZero()
        {
            // The helper holds its connection string in static state, so it must be set before any
            // of the calls below.
            PostgreSQLHelper.InitConnectionString(ConnectionString);
            // Ordering by sample_no makes S1 the first row. The test expects the returned reader
            // to still be readable after ExecuteReader has returned.
            using (NpgsqlDataReader reader = PostgreSQLHelper.ExecuteReader("select sample_no from cnas_result order by sample_no"))
            {
                Assert.True(reader.Read());
                Assert.Equal("S1", reader.GetString(0));
            }
            // count(*) over the three fixture rows gives 3.
            Assert.Equal(3, PostgreSQLHelper.ExecuteScalar("select count(*) from cnas_result"));
            // No row matches, so the query yields no value; the helper is expected to return 0
            // rather than null.
            Assert.Equal(0, PostgreSQLHelper.ExecuteScalar("select 1 from cnas_result where sample_no='none'"));
            // max over zero rows yields SQL NULL, which is also expected to come back as 0. The
            // parameter is bound by name to @s.
            Assert.Equal(0, PostgreSQLHelper.ExecuteScalar("select max(val) from cnas_result where sample_no=@s", new[] { new NpgsqlParameter("s", "none") }));
        }
    }

    /// <summary>
    /// PostgreSQL stands in for the PostgreSQL, Kingbase and Dameng servers. Tables: what the
    /// PostgreSQL and Kingbase targets hold (see ServerServiceTests).
    /// </summary>
    internal static class PgTables
    {
        /// <summary>
        /// ResultRows inserts positionally with VALUES, so its eight values must follow this column
        /// order.
        /// </summary>
        public const string ResultTable = "CREATE TABLE cnas_result (sample_no VARCHAR(32) NOT NULL PRIMARY KEY, item VARCHAR(32), val NUMERIC(10,2), test_date DATE, test_time TIME, updated TIMESTAMP, lab VARCHAR(32), instrument VARCHAR(32))";
        /// <summary>
        /// "user" is quoted because user is a reserved word in PostgreSQL. The stored password is
        /// the MD5 hash from EncryptionOperation, and the login test passes the plain text and
        /// expects a match.
        /// </summary>
        public static readonly string[] Tables =
        {
            "DROP TABLE IF EXISTS cnas_result", ResultTable, ResultRows,
            "DROP TABLE IF EXISTS cnas1result", "CREATE TABLE cnas1result (other INT)",
            "DROP TABLE IF EXISTS \"user\"", "CREATE TABLE \"user\" (userid VARCHAR(32), password VARCHAR(64), loginname VARCHAR(32))",
            $"INSERT INTO \"user\" VALUES ('admin','{EncryptionOperation.GetMD5Hash("secret")}','Administrator')",
            "DROP TABLE IF EXISTS macaddress", "CREATE TABLE macaddress (MAC_ADDRESS VARCHAR(32))"
        };
        /// <summary>
        /// S3 has the latest updated value and is the only B1 row, so the latest updated value for
        /// instrument A1 is S2's.
        /// </summary>
        public const string ResultRows = "INSERT INTO cnas_result VALUES ('S1','ash',1.50,'2021-03-28','08:00:00','2021-03-28 08:00:00','L','A1'),('S2','ash',2.50,'2021-03-30','10:30:00','2021-03-30 10:30:00','L','A1'),('S3','ash',3.50,'2021-03-31','11:45:00','2021-03-31 11:45:00','L','B1')";

        /// <summary>
        /// An Npgsql connection string; a database named DB.SCHEMA opens DB with search path SCHEMA.
        /// </summary>
        public static string ConnectionString(DataBaseInfo db)
        {
            // For example, cnas_kb.public splits into cnas_kb and public. A name with no dot gives
            // one element, so no Search Path is added.
            string[] dbAndSchema = db.DBName.Split('.');
            string conn = $"Host={db.DBHost};Port={db.DBPort};Database={dbAndSchema[0]};Username={db.DBUser};Password={db.DBPwd}";
            return dbAndSchema.Length > 1 ? conn + $";Search Path={dbAndSchema[1]}" : conn;
        }

        public static void Exec(string connectionString, params string[] sqls)
        {
            using (NpgsqlConnection conn = new NpgsqlConnection(connectionString))
            {
                conn.Open();
                // The statements run one after another on the single open connection. A failing
                // statement throws and stops the rest.
                foreach (string sql in sqls)
                    new NpgsqlCommand(sql, conn).ExecuteNonQuery();
            }
        }
    }
}
