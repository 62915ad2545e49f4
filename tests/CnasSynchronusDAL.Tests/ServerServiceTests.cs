/*
 * Defines the database-service tests shared by several server types. They are written against the
 * ITargetDataBaseService and ISourceDataBaseService interfaces, so one set of tests covers each
 * service. A derived class supplies the service, its connection details, the expected column
 * count, a way to build open params (optionally with a named view SQL) and a way to run raw setup
 * SQL. The target tests cover connecting, table listing and structure, the upsert in
 * InsertDataToCNASTable, column types, the login lookup, the latest time, raw SQL and MAC checks.
 * The source tests cover listing, reading rows after a cut-off time and reading structure. Several
 * tests change cnas_result and rely on the derived class rebuilding the fixtures before each test.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CnasSynchronusIDAL;
using CnasSynchrousModel;
using Xunit;

namespace CnasSynchronusDAL.Tests
{
    /// <summary>
    /// The jobs that the MySQL, PostgreSQL, Kingbase and Dameng services share, each run through the
    /// service as the calling program holds it: as a target and as a source. Each derived class
    /// creates cnas_result (S1 2021-03-28 08:00, S2 2021-03-30 10:30, S3 2021-03-31 11:45; instrument
    /// A1, A1, B1), where columns are looked up by name cnas1result (one column: cnas_result as a
    /// LIKE pattern matches it), a user table holding admin with the MD5 of "secret" and login name
    /// Administrator, and an empty MAC table on its server.
    /// </summary>
    public abstract class ServerServiceTests<TParams>
    {
        protected abstract ITargetDataBaseService Target { get; }
        protected abstract ISourceDataBaseService<TParams, ConditionParams> Source { get; }
        protected abstract DataBaseInfo Db { get; }
        /// <summary>
        /// The number of columns cnas_result has on that server; the structure, type and listing
        /// checks all compare against it.
        /// </summary>
        protected abstract int ColumnCount { get; }
        /// <summary>
        /// When viewName and viewSql are given, the params should expose that query under viewName
        /// for the source reads.
        /// </summary>
        protected abstract TParams Params(string viewName = null, string viewSql = null);
        /// <summary>
        /// Runs setup SQL straight on the test server, bypassing the service under test.
        /// </summary>
        protected abstract void Exec(params string[] sqls);

        /// <summary>
        /// The service's second CheckMacMessage, which takes a whole connection string.
        /// </summary>
        protected abstract bool CheckMacByConnectionString(string strMac);

        /// <summary>
        /// How the service hands on a time of day read after a date (S2's row).
        /// </summary>
        protected virtual void AssertTimeAsText(DataRow s2) => Assert.Equal("10:30:00", s2["test_time"]);

        [Fact]
        public void TestConnect_IsTrueForTheServerAndFalseForAClosedPort()
        {
            Assert.True(Target.TestConnect(Db.DBHost, Db.DBName, Db.DBUser, Db.DBPwd, Db.DBPort));
            // TestConnect is expected to return false, not throw, when the port refuses the
            // connection.
            Assert.False(Target.TestConnect(TestSettings.ClosedHost, Db.DBName, Db.DBUser, Db.DBPwd, TestSettings.ClosedPort));
        }

        [Fact]
        public void TableNamesAndStructure()
        {
            // Table names come back in a column named TABNAME. Assert.Contains only needs
            // cnas_result to be among them, so other tables may be present.
            DataTable names = Target.GetAllCNASTablesName(Db);
            Assert.Contains(names.Rows.Cast<DataRow>(), r => r["TABNAME"].ToString() == TargetRows.Table);
            DataTable structure = Target.GetCNASTablesStruct(TargetRows.Table, Db);
            // The structure is an empty table whose columns mirror the target table, giving the
            // schema without data.
            Assert.Empty(structure.Rows);
            Assert.Equal(ColumnCount, structure.Columns.Count);
        }

        [Fact]
        public void InsertDataToCNASTable_InsertsUpdatesAndSkipsUnchangedRows()
        {
            // Empties the table so the counts below start from zero and are not affected by S1 to
            // S3.
            Exec("DELETE FROM cnas_result");
            // lab and instrument are already filled, as the calling program supplies them. The val
            // and test_date strings are converted by their typed DataTable columns.
            DataTable rows = TargetRows.Rows(new object[] { "N1", "ash", "1.5", "2021-04-01", "LabA", "X9" }, new object[] { "N2", "sulfur", "0.75", "2021-04-02", "LabA", "X9" });
            // Two new keys, so the return is 2, the number of rows written.
            Assert.Equal(2, Target.InsertDataToCNASTable(rows, Db, TargetRows.Mapping(), "instrument", TargetRows.Fixed()));

            DataTable stored = Target.GetTableData(Db, "select * from cnas_result order by sample_no");
            Assert.Equal(2, stored.Rows.Count);
            // lab and instrument are not in Mapping, yet both are stored: lab arrives through
            // Fixed() and instrument through the instrument column-name argument.
            Assert.Equal("LabA", stored.Rows[0]["lab"]);
            Assert.Equal("X9", stored.Rows[1]["instrument"]);

            DataTable changed = TargetRows.Rows(new object[] { "N1", "ash", "1.8", "2021-04-01", "LabA", "X9" });
            // The same key N1 with a new val counts as one changed row and is updated in place, as
            // the next line reads 1.8 back.
            Assert.Equal(1, Target.InsertDataToCNASTable(changed, Db, TargetRows.Mapping(), "instrument", TargetRows.Fixed()));
            // NUMERIC(10,2) reads back as a decimal, hence 1.8m.
            Assert.Equal(1.8m, Target.GetTableData(Db, "select val from cnas_result where sample_no='N1'").Rows[0][0]);

            DataTable same = TargetRows.Rows(new object[] { "N2", "sulfur", "0.75", "2021-04-02", "LabA", "X9" });
            // A batch in which every row matches what is stored is expected to return -2, a value
            // distinct from a count of 0.
            Assert.Equal(-2, Target.InsertDataToCNASTable(same, Db, TargetRows.Mapping(), "instrument", TargetRows.Fixed()));

            DataTable sameThenNew = TargetRows.Rows(new object[] { "N2", "sulfur", "0.75", "2021-04-02", "LabA", "X9" }, new object[] { "N3", "ash", "2.5", "2021-04-03", "LabA", "X9" });
            // In a mixed batch the unchanged N2 is skipped and only the new N3 is counted, so the
            // result is 1, not -2.
            Assert.Equal(1, Target.InsertDataToCNASTable(sameThenNew, Db, TargetRows.Mapping(), "instrument", TargetRows.Fixed()));

            DataTable refusedRow = TargetRows.Rows(new object[] { "N4", "ash", "2.5", "2021-04-04", "LabA", "X9" }, new object[] { "N5", "ash", "123456789012", "2021-04-05", "LabA", "X9" });
            // 123456789012 has twelve digits before the point, but NUMERIC(10,2) allows eight, so
            // the server rejects N5. The whole call is then expected to return -1 even though N4
            // is valid.
            Assert.Equal(-1, Target.InsertDataToCNASTable(refusedRow, Db, TargetRows.Mapping(), "instrument", TargetRows.Fixed()));
        }

        [Fact]
        public void GetCNASTableTypeLenth_DescribesEachColumnOfThatTableOnly()
        {
            // Returns one row per column of cnas_result only; cnas1result must not add its column.
            DataTable types = Target.GetCNASTableTypeLenth(TargetRows.Table, Db);
            Assert.Equal(ColumnCount, types.Rows.Count);
            DataRow item = Assert.Single(types.Select("ColumnName = 'item'"));
            // item is VARCHAR(32), so its CharMaxLenth reads as 32.
            Assert.Equal("32", item["CharMaxLenth"].ToString());
        }

        [Fact]
        public void GetLoginNameByPwd_FindsTheUserByHashedPasswordOnly()
        {
            // The service receives the plain password and must match it against the stored hash. A
            // wrong password gives an empty table rather than an error.
            DataTable ok = Target.GetLoginNameByPwd(Db, "admin", "secret");
            Assert.Equal("Administrator", Assert.Single(ok.Rows.Cast<DataRow>())["loginname"]);
            Assert.Empty(Target.GetLoginNameByPwd(Db, "admin", "wrong").Rows);
        }

        [Fact]
        public void GetMaxTimeByTableName_WithAndWithoutInstrument()
        {
            // With no instrument filter, the maximum is S3's value on the 31st. Filtering on A1
            // leaves S1 and S2, so S2's 10:30 wins. The result is text in the form yyyy-MM-dd
            // HH:mm:ss.
            Assert.Equal("2021-03-31 11:45:00", Target.GetMaxTimeByTableName(Db, "cnas_result", "updated", "", ""));
            Assert.Equal("2021-03-30 10:30:00", Target.GetMaxTimeByTableName(Db, "cnas_result", "updated", "instrument", "A1"));
        }

        [Fact]
        public void GetTableDataAndInsertTableData_RunTheGivenSql()
        {
            // InsertTableData is expected to return true only when the statement changes a row:
            // the update of a missing sample returns false.
            Assert.True(Target.InsertTableData(Db, "update cnas_result set lab='M' where sample_no='S1'"));
            Assert.False(Target.InsertTableData(Db, "update cnas_result set lab='M' where sample_no='none'"));
            Assert.Equal("M", Target.GetTableData(Db, "select lab from cnas_result where sample_no='S1'").Rows[0][0]);
        }

        [Fact]
        public void CheckMacMessage_RefusesAnUnknownMacAddress()
        {
            // The MAC table is empty, so any address is refused through both overloads.
            Assert.False(Target.CheckMacMessage(Db, "00-11-22-33-44-55"));
            Assert.False(CheckMacByConnectionString("00-11-22-33-44-55"));
        }

        [Fact]
        public void GetInstrumentData_ListsTheTablesWithTheirColumns()
        {
            // Tables are keyed by their upper-cased names and come back with columns but no rows.
            Dictionary<string, DataTable> tables = Source.GetInstrumentData(Params());
            Assert.Equal(ColumnCount, tables["CNAS_RESULT"].Columns.Count);
            Assert.Empty(tables["CNAS_RESULT"].Rows);
        }

        [Fact]
        public void GetInstrumentDataByDate_ReturnsRowsAfterTheCutOffTimeWithDatesAsText()
        {
            // A cut-off of 09:00 on the 28th excludes S1 at 08:00 and keeps S2 and S3, giving 2
            // rows.
            ConditionParams cond = new ConditionParams { TableName = TargetRows.Table, DateColumn = "updated", DateValue = "2021-03-28 09:00:00" };
            DataTable dt = Source.GetInstrumentDataByDate(Params(), cond);
            Assert.Equal(2, dt.Rows.Count);
            DataRow s2 = dt.Select("sample_no = 'S2'")[0];
            // Dates come back as strings such as 2021-03-30, not as DateTime values. The time
            // check goes through AssertTimeAsText so a derived class can override it.
            Assert.Equal("2021-03-30", s2["test_date"]);
            AssertTimeAsText(s2);

            ConditionParams viewCond = new ConditionParams { TableName = "v_result", DateColumn = "updated", DateValue = "2021-03-30 11:00:00" };
            // The view selects only sample_no and updated. With a cut-off of 11:00 on the 30th,
            // only S3 (11:45 on the 31st) is later, so one row comes back.
            DataTable view = Source.GetInstrumentDataByDate(Params("v_result", "select sample_no, updated from cnas_result"), viewCond);
            Assert.Equal("S3", Assert.Single(view.Rows.Cast<DataRow>())["sample_no"]);
        }

        [Fact]
        public void GetInstrumentDataStruct_ReturnsTableOrViewColumns()
        {
            Assert.Equal(ColumnCount, Source.GetInstrumentDataStruct(Params(), new ConditionParams { TableName = TargetRows.Table }).Columns.Count);
            // For a view name, the structure has exactly the columns the view SQL selects, in its
            // order, and no rows.
            DataTable view = Source.GetInstrumentDataStruct(Params("v_result", "select sample_no, updated from cnas_result"), new ConditionParams { TableName = "v_result" });
            Assert.Equal(new[] { "sample_no", "updated" }, view.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Empty(view.Rows);
        }
    }
}
