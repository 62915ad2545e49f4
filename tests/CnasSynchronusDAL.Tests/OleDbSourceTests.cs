/*
 * Tests the Access, Excel and FoxPro services against SQLite files that each test instance builds
 * in its own temporary directory. The OleDbConnection defined here opens such a file as its Data
 * Source. The files are an Access-style database with results and an empty devices table, and a
 * workbook whose Sheet1$ has a header row plus three data rows in F1..F3. The third is a FoxPro
 * data source with weigh and cars. Helper methods build each service's open parameters, optionally
 * naming an autoSql view. Dispose clears SQLite's pools before deleting the directory.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using CnasSynchrousModel;
using Xunit;

namespace CnasSynchronusDAL.Tests
{
    /// <summary>
    /// Access, Excel and FoxPro sources through MdbDAL, ExcelDAL and FoxProDAL on the OLE DB
    /// stand-in, which opens the Data Source as an SQLite file.
    /// </summary>
    public class OleDbSourceTests : IDisposable
    {
        /// <summary>
        /// CreateTempSubdirectory gives every test instance a directory of its own, so tests
        /// running side by side never share or overwrite each other's files.
        /// </summary>
        private readonly string dir = Directory.CreateTempSubdirectory("cnas-oledb").FullName;

        private readonly string accessPath;
        private readonly string excelPath;
        private readonly string foxPath;

        public OleDbSourceTests()
        {
            // test_time values pair a fixed placeholder date with a time of day. code_date holds
            // the same moment as compact digit text, which matches the yyyyMMddHHmmss special
            // format that Access() sets.
            accessPath = CreateFile("lab.mdb", @"CREATE TABLE results (id INTEGER, sample TEXT, sampled DATETIME, test_time DATETIME, code_date TEXT);
                INSERT INTO results VALUES (1, 'S1', '2021-03-28 08:00:00', '1899-12-30 08:00:00', '20210328080000');
                INSERT INTO results VALUES (2, 'S2', '2021-03-30 00:00:00', '1899-12-30 10:30:00', '20210330103000');
                INSERT INTO results VALUES (3, 'S3', '2021-03-31 11:45:00', '1899-12-30 11:45:00', '20210331114500');
                CREATE TABLE devices (code TEXT);");
            // Sheet tables are named with a trailing $ and generic F1..Fn columns. The first
            // inserted row holds the header text, so Sheet1$ holds four rows, of which three are
            // data.
            excelPath = CreateFile("book.xls", @"CREATE TABLE [Sheet1$] (F1 TEXT, F2 TEXT, F3 TEXT);
                INSERT INTO [Sheet1$] VALUES ('编号', '日期', '结果'), ('1', '2021-03-28', '12.5'), ('2', '2021-03-30', '13.1'), ('3', '2021-03-31', '9.8');
                CREATE TABLE [Sheet2$] (F1 TEXT, F2 TEXT);");
            // wdate stores real date-times, while stamp stores the same moments as text in the
            // yyyy/MM/dd HH-mm form that FoxPro() passes as timeFormat.
            foxPath = CreateFile("foxdata", @"CREATE TABLE weigh (car TEXT, part TEXT, wdate DATETIME, stamp TEXT);
                INSERT INTO weigh VALUES ('C1', 'a', '2021-03-28 08:00:00', '2021/03/28 08-00');
                INSERT INTO weigh VALUES ('C2', 'b', '2021-03-30 00:00:00', '2021/03/30 10-30');
                INSERT INTO weigh VALUES ('C3', 'c', '2021-03-31 11:45:00', '2021/03/31 11-45');
                CREATE TABLE cars (code TEXT);");
        }

        public void Dispose()
        {
            // Pooled SQLite connections can keep the files open; clearing the pools first stops
            // Directory.Delete from failing where an open file can't be removed.
            SQLiteConnection.ClearAllPools();
            Directory.Delete(dir, true);
        }

        private string CreateFile(string name, string sql)
        {
            string path = Path.Combine(dir, name);
            // This connection string has no FailIfMissing, so SQLite creates the file on Open,
            // which is how each source file comes into being.
            using (SQLiteConnection conn = new SQLiteConnection($"Data Source={path}"))
            {
                conn.Open();
                // The whole script goes in one command, and System.Data.SQLite runs its
                // semicolon-separated statements in turn.
                new SQLiteCommand(sql, conn).ExecuteNonQuery();
            }
            return path;
        }

        /// <summary>
        /// Reads the named column of every row as a string, in row order, so it can be compared
        /// with an expected array.
        /// </summary>
        private static string[] Column(DataTable dt, string name) => dt.Rows.Cast<DataRow>().Select(r => r[name].ToString()).ToArray();

        #region Access

        /// <summary>
        /// The version defaults to "0", and the theory below runs both "0" and "1". The special
        /// date format matches the digit text in code_date.
        /// </summary>
        private AccessOpenParams Access(string version = "0", string viewName = null, string viewSql = null) => new AccessOpenParams
        {
            StrPath = accessPath,
            StrPwd = "",
            AccessVersionInfo = version,
            AccessSpecialDateFormat = "yyyyMMddHHmmss",
            autoSql = new AutoSql { AccessViewName = viewName, AccessViewSql = viewSql }
        };

        [Theory]
        [InlineData("0")]
        [InlineData("1")]
        public void Access_GetInstrumentData_ListsEveryTableWithColumnsOnly(string version)
        {
            // Keys come back upper-cased, and each table carries its columns but no rows.
            Dictionary<string, DataTable> tables = new AccessDBService().GetInstrumentData(Access(version));
            Assert.Equal(new[] { "DEVICES", "RESULTS" }, tables.Keys.OrderBy(k => k));
            Assert.Equal(5, tables["RESULTS"].Columns.Count);
            Assert.Empty(tables["RESULTS"].Rows);
        }

        [Fact]
        public void Access_GetInstrumentDataByDate_KeepsLaterRowsAndWritesDatesAsText()
        {
            // For a date-only value, rows later than it are kept, so S1 drops out. Dates come back
            // as text: S2's midnight value shows the date alone, and test_time keeps only the time
            // of day.
            DataTable dt = new AccessDBService().GetInstrumentDataByDate(Access(), new ConditionParams { TableName = "results", DateColumn = "sampled", DateValue = "2021-03-29" });
            Assert.Equal(new[] { "S2", "S3" }, Column(dt, "sample"));
            Assert.Equal(new[] { "2021-03-30", "2021-03-31 11:45:00" }, Column(dt, "sampled"));
            Assert.Equal(new[] { "10:30:00", "11:45:00" }, Column(dt, "test_time"));

            // code_date text is read through the yyyyMMddHHmmss format and compared as a
            // date-time, so only S3's later moment passes the filter.
            DataTable special = new AccessDBService().GetInstrumentDataByDate(Access(), new ConditionParams { TableName = "results", DateColumn = "code_date", DateValue = "2021-03-30 12:00:00" });
            Assert.Equal(new[] { "2021-03-31 11:45:00" }, Column(special, "code_date"));
        }

        [Fact]
        public void Access_ThroughTheAutoSqlView()
        {
            // Version "1" with a view vq defined by SQL. The date query runs over the view's two
            // columns, not the table's five.
            AccessOpenParams t = Access("1", "vq", "select sample, sampled from results");
            DataTable dt = new AccessDBService().GetInstrumentDataByDate(t, new ConditionParams { TableName = "vq", DateColumn = "sampled", DateValue = "2021-03-30 12:00:00" });
            Assert.Equal(new[] { "S3" }, Column(dt, "sample"));
            Assert.Equal(2, dt.Columns.Count);

            DataTable structure = new AccessDBService().GetInstrumentDataStruct(t, new ConditionParams { TableName = "vq" });
            Assert.Equal(new[] { "sample", "sampled" }, structure.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            // Asking for the real table with the same parameters still gives its five columns, so
            // the view applies only when TableName names it.
            Assert.Equal(5, new AccessDBService().GetInstrumentDataStruct(t, new ConditionParams { TableName = "results" }).Columns.Count);
        }

        #endregion

        #region Excel

        private ExcelOpenParams Excel(string viewName = null, string viewSql = null) => new ExcelOpenParams
        {
            StrPath = excelPath,
            ExcelFileVersion = "1",
            autoSql = new AutoSql { ExcelViewName = viewName, ExcelViewSql = viewSql }
        };

        [Fact]
        public void Excel_GetInstrumentData_ReadsEverySheet()
        {
            Dictionary<string, DataTable> sheets = new ExcelDBService().GetInstrumentData(Excel());
            // Sheet keys are upper-cased with the $ kept. GetInstrumentData counts the header row
            // among the four rows, because it does not turn that row into column names.
            Assert.Equal(new[] { "SHEET1$", "SHEET2$" }, sheets.Keys.OrderBy(k => k));
            Assert.Equal(4, sheets["SHEET1$"].Rows.Count);
        }

        [Fact]
        public void Excel_GetDataByTableName_TakesColumnNamesFromTheFirstRow()
        {
            // A TableName without the $ is accepted. The first row becomes the column names and
            // leaves the data, so three rows remain.
            DataTable dt = new ExcelDBService().GetDataByTableName(Excel(), new ConditionParams { TableName = "Sheet1" });
            Assert.Equal(new[] { "编号", "日期", "结果" }, dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(new[] { "1", "2", "3" }, Column(dt, "编号"));

            // The view's SQL picks F1 and F3, and their header texts still replace the F names.
            DataTable view = new ExcelDBService().GetDataByTableName(Excel("vq", "SELECT F1, F3 FROM [Sheet1$]"), new ConditionParams { TableName = "vq" });
            Assert.Equal(new[] { "编号", "结果" }, view.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        }

        [Fact]
        public void Excel_GetInstrumentDataByDateAndStruct()
        {
            // The filter works on the raw F2 column, and the header row does not appear in the
            // result. Only the rows dated after the value remain: 2 and 3.
            DataTable dt = new ExcelDBService().GetInstrumentDataByDate(Excel(), new ConditionParams { TableName = "Sheet1$", DateColumn = "F2", DateValue = "2021-03-29" });
            Assert.Equal(new[] { "2", "3" }, Column(dt, "F1"));

            // The structure keeps the raw F1..F3 names rather than the header text and has no
            // rows.
            DataTable structure = new ExcelDBService().GetInstrumentDataStruct(Excel(), new ConditionParams { TableName = "Sheet1" });
            Assert.Equal(new[] { "F1", "F2", "F3" }, structure.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Empty(structure.Rows);
        }

        #endregion

        #region FoxPro

        /// <summary>
        /// With Method "comcat", Value names car and part as the columns to join into a new column,
        /// carpart. The empty default Method leaves each table as stored.
        /// </summary>
        private FoxProOpenParams FoxPro(string method = "", string viewName = null, string viewSql = null) => new FoxProOpenParams
        {
            StrPath = foxPath,
            StrUser = "admin",
            StrPwd = "",
            timeFormat = "yyyy/MM/dd HH-mm",
            specialMethod = new SpecialMethod { Method = method, Value = "{car,part}{carpart}" },
            autosql = new AutoSql { FoxProViewName = viewName, FoxProViewSql = viewSql }
        };

        [Fact]
        public void FoxPro_GetInstrumentDataAndStruct_WithAndWithoutComcat()
        {
            FoxProDBService service = new FoxProDBService();
            Dictionary<string, DataTable> tables = service.GetInstrumentData(FoxPro());
            Assert.Equal(new[] { "CARS", "WEIGH" }, tables.Keys.OrderBy(k => k));
            Assert.Equal(4, tables["WEIGH"].Columns.Count);

            // With comcat, the joined column is appended as a fifth column after the four stored
            // ones.
            Assert.Equal(5, service.GetInstrumentData(FoxPro("comcat"))["WEIGH"].Columns.Count);
            DataTable structure = service.GetInstrumentDataStruct(FoxPro("comcat"), new ConditionParams { TableName = "weigh" });
            Assert.Equal("carpart", structure.Columns[4].ColumnName);
            Assert.Empty(structure.Rows);
        }

        [Fact]
        public void FoxPro_GetInstrumentDataByDate_ParsesPlainDatesAndTheTimeFormat()
        {
            FoxProDBService service = new FoxProDBService();
            // C1 falls before the date value. wdate returns as text, with a midnight time reduced
            // to the date, and carpart joins car and part row by row, so C2 and b give C2b.
            DataTable dt = service.GetInstrumentDataByDate(FoxPro("comcat"), new ConditionParams { TableName = "weigh", DateColumn = "wdate", DateValue = "2021-03-29" });
            Assert.Equal(new[] { "C2", "C3" }, Column(dt, "car"));
            Assert.Equal(new[] { "2021-03-30", "2021-03-31 11:45:00" }, Column(dt, "wdate"));
            Assert.Equal(new[] { "C2b", "C3c" }, Column(dt, "carpart"));

            // stamp text is parsed with timeFormat and compared as a date-time, so only C3's later
            // stamp remains.
            DataTable special = service.GetInstrumentDataByDate(FoxPro(), new ConditionParams { TableName = "weigh", DateColumn = "stamp", DateValue = "2021-03-30 12:00:00" });
            Assert.Equal(new[] { "C3" }, Column(special, "car"));

            // An unknown date column gives an empty table instead of an exception.
            Assert.Empty(service.GetInstrumentDataByDate(FoxPro(), new ConditionParams { TableName = "weigh", DateColumn = "nosuch", DateValue = "2021-03-29" }).Rows);
        }

        [Fact]
        public void FoxPro_GetInstrumentDataByTableName_ReadsTheTableOrTheView()
        {
            FoxProDBService service = new FoxProDBService();
            Assert.Equal(3, service.GetInstrumentDataByTableName(FoxPro(), new ConditionParams { TableName = "weigh" }).Rows.Count);
            // A view whose SQL leaves out C1 is read by its name vq, and its rows come back in
            // table order.
            DataTable view = service.GetInstrumentDataByTableName(FoxPro("", "vq", "select car from weigh where car <> 'C1'"), new ConditionParams { TableName = "vq" });
            Assert.Equal(new[] { "C2", "C3" }, Column(view, "car"));
        }

        #endregion

        [Fact]
        public void ADataSourceThatDoesNotExist_GivesEmptyResults()
        {
            // The file never exists. Every call must give an empty result, and the file must still
            // be absent afterwards, which the FailIfMissing flag on the SQLite connection string
            // ensures.
            string missing = Path.Combine(dir, "missing.file");
            Assert.Empty(new AccessDBService().GetInstrumentData(new AccessOpenParams { StrPath = missing, StrPwd = "" }));
            Assert.Empty(new ExcelDBService().GetInstrumentData(new ExcelOpenParams { StrPath = missing }));
            Assert.Empty(new FoxProDBService().GetInstrumentData(new FoxProOpenParams { StrPath = missing, specialMethod = new SpecialMethod() }));
            Assert.Empty(new FoxProDBService().GetInstrumentDataByTableName(new FoxProOpenParams { StrPath = missing, autosql = new AutoSql() }, new ConditionParams { TableName = "weigh" }).Rows);
            Assert.False(File.Exists(missing));
        }
    }
}
