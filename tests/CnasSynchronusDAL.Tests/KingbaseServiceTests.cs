using CnasSynchronusIDAL;
using CnasSynchrousModel;

namespace CnasSynchronusDAL.Tests
{
    /// <summary>
    /// KingbaseDBService through KingbaseHelper and the FreeSql stand-in, on PostgreSQL (database
    /// DB.SCHEMA). GetCNASTableTypeLenth, GetLoginNameByPwd and GetMaxTimeByTableName send SQL that
    /// PostgreSQL rejects (README).
    /// </summary>
    public class KingbaseServiceTests : ServerServiceTests<KingbaseOpenParams>
    {
        private readonly KingbaseDBService service = new KingbaseDBService();
        private readonly DataBaseInfo db = TestSettings.Kingbase;

        public KingbaseServiceTests()
        {
            Exec("DROP TABLE IF EXISTS cnas_result", PgTables.ResultTable, PgTables.ResultRows,
                "DROP TABLE IF EXISTS macaddress", "CREATE TABLE macaddress (MAC_ADDRESS VARCHAR(32))");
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
    }
}
