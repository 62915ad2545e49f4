/*
 * Checks the Oracle, SQL Server and DB2 services when no connection can be made, expecting each
 * call to return a fixed fallback instead of throwing. Closed builds connection details that point
 * at TestSettings.ClosedHost and ClosedPort with a given database name. The expected fallbacks are
 * false for connecting, raw inserts and MAC checks, and an empty dictionary or a column-less
 * DataTable for reads. The latest time falls back to an empty string. An insert gives -1 for a row
 * that cannot be written and 0 for a batch with no rows.
 */
using System.Data;
using CnasSynchrousModel;
using Xunit;

namespace CnasSynchronusDAL.Tests
{
    /// <summary>
    /// Oracle, SQL Server and DB2 have no server here: each service is pointed by a setting at a
    /// port of this machine where nothing listens, and the tests cover the paths behind that.
    /// </summary>
    public class ServerlessTargetTests
    {
        private static DataBaseInfo Closed(string dbName) => new DataBaseInfo
        {
            DBHost = TestSettings.ClosedHost, DBPort = TestSettings.ClosedPort, DBName = dbName, DBUser = "cnas", DBPwd = "cnas_pwd"
        };

        /// <summary>
        /// A single well-formed row in the TargetRows layout; calling TargetRows.Rows() with no
        /// arguments gives the zero-row case used next to it.
        /// </summary>
        private static DataTable OneRow() => TargetRows.Rows(new object[] { "N1", "ash", "1.5", "2021-04-01", "LabA", "X9" });

        [Fact]
        public void Oracle_WithTheLinkDown()
        {
            OracleDBService service = new OracleDBService();
            DataBaseInfo db = Closed("ORCL");
            Assert.False(service.TestConnect(db.DBHost, db.DBName, db.DBUser, db.DBPwd, db.DBPort));
            // The listing is expected to return an empty dictionary rather than throw.
            Assert.Empty(service.GetInstrumentData(new OracleOpenParams { StrHost = db.DBHost, StrPort = db.DBPort, StrServer = "ORCL", StrUser = "cnas", StrPwd = "x" }));
            Assert.Empty(service.GetCNASTablesStruct("cnas_result", db).Columns);
            Assert.Empty(service.GetLoginNameByPwd(db, "admin", "secret").Columns);
            Assert.Empty(service.GetTableData(db, "select * from cnas_result").Columns);
            Assert.False(service.InsertTableData(db, "delete from cnas_result"));
            // When the latest time cannot be read, the expected answer is an empty string, not
            // null.
            Assert.Equal("", service.GetMaxTimeByTableName(db, "cnas_result", "updated", "instrument", "A1"));
            // A row that cannot be written gives -1, while an empty table gives 0, so the caller
            // can tell an empty batch from a failed one.
            Assert.Equal(-1, service.InsertDataToCNASTable(OneRow(), db, TargetRows.Mapping(), "instrument", TargetRows.Fixed()));
            Assert.Equal(0, service.InsertDataToCNASTable(TargetRows.Rows(), db, TargetRows.Mapping(), "instrument", TargetRows.Fixed()));
            Assert.False(service.CheckMacMessage(db, "00-11-22-33-44-55"));
        }

        [Fact]
        public void SqlServer_WithTheLinkDown()
        {
            SqlServerDBService service = new SqlServerDBService();
            // SQL Server is tested only through the open-params overload of TestConnect and the
            // source-side reads. An empty AutoSql means no view is defined.
            SqlServerOpenParams t = new SqlServerOpenParams
            {
                StrHost = TestSettings.ClosedHost, StrPort = TestSettings.ClosedPort, StrServer = "lab", StrUser = "sa", StrPwd = "x",
                autoSql = new AutoSql()
            };
            Assert.False(service.TestConnect(t));
            Assert.Empty(service.GetInstrumentData(t));
            Assert.Empty(service.GetInstrumentDataStruct(t, new ConditionParams { TableName = "results" }).Columns);
            // Even the by-date read returns a column-less table here, whereas the SQLite service
            // throws for a missing file.
            Assert.Empty(service.GetInstrumentDataByDate(t, new ConditionParams { TableName = "results", DateColumn = "updated", DateValue = "2021-03-29" }).Columns);
        }

        [Fact]
        public void Db2_WithNoServer()
        {
            Db2DBService service = new Db2DBService();
            DataBaseInfo db = Closed("SAMPLE");
            Assert.False(service.TestConnect(db.DBHost, db.DBName, db.DBUser, db.DBPwd, db.DBPort));
            // DB2 is tested only on its target side, and each read is expected to give a table
            // with no columns.
            Assert.Empty(service.GetAllCNASTablesName(db).Columns);
            Assert.Empty(service.GetCNASTablesStruct("cnas_result", db).Columns);
            Assert.Empty(service.GetCNASTableTypeLenth("cnas_result", db).Columns);
            Assert.Empty(service.GetLoginNameByPwd(db, "admin", "secret").Columns);
            Assert.Equal("", service.GetMaxTimeByTableName(db, "cnas_result", "updated", "instrument", "A1"));
            Assert.Equal(-1, service.InsertDataToCNASTable(OneRow(), db, TargetRows.Mapping(), "instrument", TargetRows.Fixed()));
            Assert.Equal(0, service.InsertDataToCNASTable(TargetRows.Rows(), db, TargetRows.Mapping(), "instrument", TargetRows.Fixed()));
            Assert.False(service.CheckMacMessage(db, "00-11-22-33-44-55"));
        }
    }
}
