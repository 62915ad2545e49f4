using System.Collections.Generic;
using System.Data;
using System.Linq;
using CnasSynchronousCommon;
using CnasSynchrousModel;
using Npgsql;
using Xunit;

namespace CnasSynchronusDAL.Tests
{
    /// <summary>
    /// DmDBService through DamengHelper and the Dm stand-in, on PostgreSQL (database DB.SCHEMA).
    /// </summary>
    public class DmServiceTests
    {
        private readonly DmDBService service = new DmDBService();
        private readonly DataBaseInfo db = TestSettings.Dm;

        public DmServiceTests()
        {
            Exec("DROP TABLE IF EXISTS cnas_result",
                "CREATE TABLE cnas_result (sample_no VARCHAR(32) NOT NULL PRIMARY KEY, item VARCHAR(32), val NUMERIC(10,2), test_date DATE, updated TIMESTAMP, lab VARCHAR(32), instrument VARCHAR(32))",
                "INSERT INTO cnas_result VALUES ('S1','ash',1.50,'2021-03-28','2021-03-28 08:00:00','L','A1'),('S2','ash',2.50,'2021-03-30','2021-03-30 10:30:00','L','A1'),('S3','ash',3.50,'2021-03-31','2021-03-31 11:45:00','L','B1')",
                "DROP TABLE IF EXISTS sys_user",
                "CREATE TABLE sys_user (username VARCHAR(32), password VARCHAR(64), loginname VARCHAR(32))",
                $"INSERT INTO sys_user VALUES ('admin','{EncryptionOperation.GetMD5Hash("secret")}','Administrator')",
                "DROP TABLE IF EXISTS sys_mac",
                "CREATE TABLE sys_mac (mac VARCHAR(32), username VARCHAR(32))");
        }

        private string DmConnectionString => $"Server={db.DBHost};Port={db.DBPort};Database={db.DBName};User Id={db.DBUser};Password={db.DBPwd};";

        private void Exec(params string[] sqls)
        {
            string[] dbAndSchema = db.DBName.Split('.');
            using (NpgsqlConnection conn = new NpgsqlConnection($"Host={db.DBHost};Port={db.DBPort};Database={dbAndSchema[0]};Username={db.DBUser};Password={db.DBPwd};Search Path={dbAndSchema[1]}"))
            {
                conn.Open();
                foreach (string sql in sqls)
                    new NpgsqlCommand(sql, conn).ExecuteNonQuery();
            }
        }

        private DmOpenParams Source(string viewName = null, string viewSql = null) => new DmOpenParams
        {
            StrHost = db.DBHost, StrPort = db.DBPort, StrServer = db.DBName, StrUser = db.DBUser, StrPwd = db.DBPwd,
            autoSql = new AutoSql { DmViewName = viewName, DmViewSql = viewSql }
        };

        [Fact]
        public void TestConnect_IsTrueForTheServerAndFalseForAClosedPort()
        {
            Assert.True(service.TestConnect(db.DBHost, db.DBName, db.DBUser, db.DBPwd, db.DBPort));
            Assert.False(service.TestConnect(TestSettings.ClosedHost, db.DBName, db.DBUser, db.DBPwd, TestSettings.ClosedPort));
        }

        [Fact]
        public void TableNamesAndStructure()
        {
            DataTable names = service.GetAllCNASTablesName(db);
            Assert.Equal(new[] { "cnas_result", "sys_mac", "sys_user" }, names.Rows.Cast<DataRow>().Select(r => r["TABNAME"].ToString()).OrderBy(n => n));
            DataTable structure = service.GetCNASTablesStruct("cnas_result", db);
            Assert.Equal(0, structure.Rows.Count);
            Assert.Equal(7, structure.Columns.Count);
        }

        [Fact]
        public void GetLoginNameByPwd_ReturnsTheLoginNameForTheRightPasswordOnly()
        {
            DataTable ok = service.GetLoginNameByPwd(db, "admin", "secret");
            Assert.Equal("Administrator", Assert.Single(ok.Rows.Cast<DataRow>())[0]);
            Assert.Empty(service.GetLoginNameByPwd(db, "admin", "wrong").Rows);
        }

        [Fact]
        public void GetMaxTimeByTableName_WithAndWithoutInstrument()
        {
            Assert.Equal("2021-03-31 11:45:00", service.GetMaxTimeByTableName(db, "cnas_result", "updated", "", ""));
            Assert.Equal("2021-03-30 10:30:00", service.GetMaxTimeByTableName(db, "cnas_result", "updated", "instrument", "A1"));
        }

        [Fact]
        public void InsertDataToCNASTable_InsertsUpdatesAndSkipsUnchangedRows()
        {
            Exec("DELETE FROM cnas_result");
            DataTable rows = TargetRows.Rows(new object[] { "N1", "ash", "1.5", "2021-04-01", "LabA", "X9" }, new object[] { "N2", "sulfur", "0.75", "2021-04-02", "LabA", "X9" });
            Assert.Equal(2, service.InsertDataToCNASTable(rows, db, TargetRows.Mapping(), "instrument", TargetRows.Fixed()));

            DataTable stored = service.GetTableData(db, "select * from cnas_result order by sample_no");
            Assert.Equal(2, stored.Rows.Count);
            Assert.Equal("LabA", stored.Rows[0]["lab"]);
            Assert.Equal("X9", stored.Rows[1]["instrument"]);

            DataTable changed = TargetRows.Rows(new object[] { "N1", "ash", "1.8", "2021-04-01", "LabA", "X9" });
            Assert.Equal(1, service.InsertDataToCNASTable(changed, db, TargetRows.Mapping(), "instrument", TargetRows.Fixed()));
            Assert.Equal(1.8m, service.GetTableData(db, "select val from cnas_result where sample_no='N1'").Rows[0][0]);

            DataTable same = TargetRows.Rows(new object[] { "N2", "sulfur", "0.75", "2021-04-02", "LabA", "X9" });
            Assert.Equal(-2, service.InsertDataToCNASTable(same, db, TargetRows.Mapping(), "instrument", TargetRows.Fixed()));
        }

        [Fact]
        public void GetTableDataAndInsertTableData_RunTheGivenSql()
        {
            Assert.True(service.InsertTableData(db, "update cnas_result set lab='M' where sample_no='S1'"));
            Assert.False(service.InsertTableData(db, "update cnas_result set lab='M' where sample_no='none'"));
            Assert.Equal("M", service.GetTableData(db, "select lab from cnas_result where sample_no='S1'").Rows[0][0]);
        }

        [Fact]
        public void CheckMacMessage_RefusesAnUnknownMacAddress()
        {
            Assert.False(service.CheckMacMessage(db, "00-11-22-33-44-55"));
            Assert.False(service.CheckMacMessage(DmConnectionString, "00-11-22-33-44-55"));
        }

        [Fact]
        public void GetInstrumentData_ListsEveryTableOfTheSchema()
        {
            Dictionary<string, DataTable> tables = service.GetInstrumentData(Source());
            Assert.Equal(new[] { "CNAS_RESULT", "SYS_MAC", "SYS_USER" }, tables.Keys.OrderBy(k => k));
            Assert.Equal(7, tables["CNAS_RESULT"].Columns.Count);
        }

        [Fact]
        public void GetInstrumentDataByDate_ReturnsLaterRowsWithDatesAsText()
        {
            ConditionParams cond = new ConditionParams { TableName = "cnas_result", DateColumn = "updated", DateValue = "2021-03-29 00:00:00" };
            DataTable dt = service.GetInstrumentDataByDate(Source(), cond);
            Assert.Equal(2, dt.Rows.Count);
            DataRow s2 = dt.Select("sample_no = 'S2'")[0];
            Assert.Equal("2021-03-30", s2["test_date"]);
            Assert.Equal("2021-03-30 10:30:00", s2["updated"]);

            ConditionParams viewCond = new ConditionParams { TableName = "v_result", DateColumn = "updated", DateValue = "2021-03-31 00:00:00" };
            DataTable view = service.GetInstrumentDataByDate(Source("v_result", "select sample_no, updated from cnas_result"), viewCond);
            Assert.Equal("S3", Assert.Single(view.Rows.Cast<DataRow>())["sample_no"]);
        }

        [Fact]
        public void GetInstrumentDataStruct_ReturnsTableOrViewColumns()
        {
            Assert.Equal(7, service.GetInstrumentDataStruct(Source(), new ConditionParams { TableName = "cnas_result" }).Columns.Count);
            DataTable view = service.GetInstrumentDataStruct(Source("v_result", "select sample_no, updated from cnas_result"), new ConditionParams { TableName = "v_result" });
            Assert.Equal(new[] { "sample_no", "updated" }, view.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        }
    }
}
