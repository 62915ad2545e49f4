/*
 * Runs the shared ServerServiceTests cases against KingbaseDBService on PostgreSQL, reached
 * through the FreeSql builder above, which opens a new Npgsql connection for every call. The
 * configured DBName may carry a schema after a dot. The MAC connection string and the
 * public-schema test therefore take only the part before the dot as the database. Two extra tests
 * cover a database named without a schema and open parameters whose autoSql is null.
 */
using System.Data;
using System.Linq;
using CnasSynchronusIDAL;
using CnasSynchrousModel;
using Xunit;

namespace CnasSynchronusDAL.Tests
{
    /// <summary>
    /// KingbaseDBService through KingbaseHelper and the FreeSql stand-in, on PostgreSQL (database
    /// DB.SCHEMA, or DB alone for its public schema).
    /// </summary>
    public class KingbaseServiceTests : ServerServiceTests<KingbaseOpenParams>
    {
        private readonly KingbaseDBService service = new KingbaseDBService();
        private readonly DataBaseInfo db = TestSettings.Kingbase;

        public KingbaseServiceTests()
        {
            // PgTables.Tables is rebuilt for every test instance, so each test starts from the
            // same seeded rows.
            Exec(PgTables.Tables);
        }

        protected override ITargetDataBaseService Target => service;
        protected override ISourceDataBaseService<KingbaseOpenParams, ConditionParams> Source => service;
        protected override DataBaseInfo Db => db;
        protected override int ColumnCount => 8;

        protected override KingbaseOpenParams Params(string viewName = null, string viewSql = null) => new KingbaseOpenParams
        {
            StrHost = db.DBHost, StrPort = db.DBPort, StrServer = db.DBName, StrUser = db.DBUser, StrPwd = db.DBPwd,
            autoSql = new AutoSql { KingbaseViewName = viewName, KingbaseViewSql = viewSql }
        };

        protected override void Exec(params string[] sqls) => PgTables.Exec(PgTables.ConnectionString(db), sqls);

        protected override bool CheckMacByConnectionString(string strMac) =>
            service.CheckMacMessage($"Host={db.DBHost};Port={db.DBPort};Database={db.DBName.Split('.')[0]};Username={db.DBUser};Password={db.DBPwd}", strMac);

        [Fact]
        public void ADatabaseWithoutNamespace_IsReadInItsPublicSchema()
        {
            // Settings that carry only the bare database name make the listing, the column count
            // and the date query below run against the public schema.
            DataBaseInfo dbOnly = TestSettings.Pg(db.DBName.Split('.')[0]);
            DataTable names = service.GetAllCNASTablesName(dbOnly);
            Assert.Contains(names.Rows.Cast<DataRow>(), r => r["TABNAME"].ToString() == TargetRows.Table);
            Assert.Equal(ColumnCount, service.GetCNASTableTypeLenth(TargetRows.Table, dbOnly).Rows.Count);
            KingbaseOpenParams t = Params();
            t.StrServer = dbOnly.DBName;
            // The date value is chosen so that exactly one seeded row, S3, is later than it;
            // Assert.Single fails on zero or on several rows.
            ConditionParams cond = new ConditionParams { TableName = TargetRows.Table, DateColumn = "updated", DateValue = "2021-03-30 11:00:00" };
            Assert.Equal("S3", Assert.Single(service.GetInstrumentDataByDate(t, cond).Rows.Cast<DataRow>())["sample_no"]);
        }

        [Fact]
        public void GetInstrumentDataStruct_TakesParamsWithoutAutoSql()
        {
            KingbaseOpenParams t = Params();
            // With autoSql set to null, this checks that the structure query never needs the view
            // settings.
            t.autoSql = null;
            Assert.Equal(ColumnCount, service.GetInstrumentDataStruct(t, new ConditionParams { TableName = TargetRows.Table }).Columns.Count);
        }
    }
}
