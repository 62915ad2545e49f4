/*
 * Runs the shared ServerServiceTests cases against DmDBService, with one service object acting as
 * both target and source. Because xUnit builds a new instance for each test, the constructor
 * rebuilds the result, user and MAC tables on the configured database every time. It seeds one
 * admin user whose password column holds an MD5 hash and leaves the MAC table empty. The overrides
 * supply the open parameters, a hand-built connection string for the MAC check and a stricter
 * time-as-text assertion.
 */
using System.Data;
using System.Linq;
using CnasSynchronousCommon;
using CnasSynchronusIDAL;
using CnasSynchrousModel;
using Xunit;

namespace CnasSynchronusDAL.Tests
{
    /// <summary>
    /// DmDBService through DamengHelper and the Dm stand-in, on PostgreSQL (database DB.SCHEMA).
    /// </summary>
    public class DmServiceTests : ServerServiceTests<DmOpenParams>
    {
        private readonly DmDBService service = new DmDBService();
        private readonly DataBaseInfo db = TestSettings.Dm;

        public DmServiceTests()
        {
            // Each table is dropped before it is created, so a table left by an earlier run is
            // replaced instead of making the CREATE fail.
            Exec("DROP TABLE IF EXISTS cnas_result", PgTables.ResultTable, PgTables.ResultRows,
                "DROP TABLE IF EXISTS sys_user",
                "CREATE TABLE sys_user (username VARCHAR(32), password VARCHAR(64), loginname VARCHAR(32))",
                $"INSERT INTO sys_user VALUES ('admin','{EncryptionOperation.GetMD5Hash("secret")}','Administrator')",
                "DROP TABLE IF EXISTS sys_mac",
                "CREATE TABLE sys_mac (mac VARCHAR(32), username VARCHAR(32))");
        }

        protected override ITargetDataBaseService Target => service;
        protected override ISourceDataBaseService<DmOpenParams, ConditionParams> Source => service;
        protected override DataBaseInfo Db => db;
        protected override int ColumnCount => 8;

        protected override DmOpenParams Params(string viewName = null, string viewSql = null) => new DmOpenParams
        {
            StrHost = db.DBHost, StrPort = db.DBPort, StrServer = db.DBName, StrUser = db.DBUser, StrPwd = db.DBPwd,
            autoSql = new AutoSql { DmViewName = viewName, DmViewSql = viewSql }
        };

        protected override void Exec(params string[] sqls) => PgTables.Exec(PgTables.ConnectionString(db), sqls);

        /// <summary>
        /// The connection string is built by hand from the same settings rather than through
        /// Params, so the MAC check also covers a plain Server/Port/Database string.
        /// </summary>
        protected override bool CheckMacByConnectionString(string strMac) =>
            service.CheckMacMessage($"Server={db.DBHost};Port={db.DBPort};Database={db.DBName};User Id={db.DBUser};Password={db.DBPwd};", strMac);

        /// <summary>
        /// DmDAL writes TIMESTAMP columns as text too.
        /// </summary>
        protected override void AssertTimeAsText(DataRow s2)
        {
            base.AssertTimeAsText(s2);
            // On top of the shared checks, the updated column must come back as this exact string,
            // so any change in how DmDAL formats timestamps fails here.
            Assert.Equal("2021-03-30 10:30:00", s2["updated"]);
        }

        [Fact]
        public void GetAllCNASTablesName_ListsOnlyTheSchemasTables()
        {
            DataTable names = service.GetAllCNASTablesName(db);
            // Sorting the names first makes the check independent of listing order, and comparing
            // the whole sequence means any extra table in the schema also fails it.
            Assert.Equal(new[] { "cnas_result", "sys_mac", "sys_user" }, names.Rows.Cast<DataRow>().Select(r => r["TABNAME"].ToString()).OrderBy(n => n));
        }
    }
}
