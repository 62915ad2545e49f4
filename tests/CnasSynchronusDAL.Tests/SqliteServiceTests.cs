/*
 * Tests the SQLite source service and the static SQLiteDAL helper against a real database file
 * built for each test. The constructor creates a fresh temporary directory holding a results table
 * with three rows and a v_results view. Dispose clears the connection pools before deleting the
 * directory. Source builds SqliteOpenParams for the fixture file or for another path, optionally
 * with a named view SQL in AutoSql. S3's updated value is midnight, which shows how the service
 * formats a datetime that has no time part.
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
    public class SqliteServiceTests : IDisposable
    {
        private readonly SqliteDBService service = new SqliteDBService();
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own directory and
        /// file.
        /// </summary>
        private readonly string dir = Directory.CreateTempSubdirectory("cnas-sqlite").FullName;
        private readonly string path;

        public SqliteServiceTests()
        {
            // Set in the constructor because it depends on the dir field.
            path = Path.Combine(dir, "instrument.db");
            using (SQLiteConnection conn = new SQLiteConnection($"Data Source={path}"))
            {
                conn.Open();
                // One command runs all the statements; SQLite executes each semicolon-separated
                // statement in turn.
                new SQLiteCommand(@"CREATE TABLE results (id INTEGER, sample TEXT, test_date DATE, test_time TIME, updated DATETIME);
                    INSERT INTO results VALUES (1, 'S1', '2021-03-28', '08:00:00', '2021-03-28 08:00:00');
                    INSERT INTO results VALUES (2, 'S2', '2021-03-30', '10:30:00', '2021-03-30 10:30:00');
                    INSERT INTO results VALUES (3, 'S3', '2021-03-31', '11:45:00', '2021-03-31 00:00:00');
                    CREATE VIEW v_results AS SELECT id, updated FROM results;", conn).ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            // A pooled connection can keep the file open, so the pools are cleared first to let
            // Directory.Delete succeed.
            SQLiteConnection.ClearAllPools();
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// file defaults to the fixture database; passing another path tests a missing file.
        /// </summary>
        private SqliteOpenParams Source(string file = null, string viewName = null, string viewSql = null) => new SqliteOpenParams
        {
            StrPath = file ?? path,
            StrPwd = "",
            autoSql = new AutoSql { SqliteViewName = viewName, SqliteViewSql = viewSql }
        };

        [Fact]
        public void GetInstrumentData_ListsTablesAndViewsWithTheirColumns()
        {
            Dictionary<string, DataTable> tables = service.GetInstrumentData(Source());
            // Both the table and the view appear, keyed by upper-cased name. Ordering the keys
            // makes the check independent of dictionary order.
            Assert.Equal(new[] { "RESULTS", "V_RESULTS" }, tables.Keys.OrderBy(k => k));
            Assert.Equal(5, tables["RESULTS"].Columns.Count);
            Assert.Equal(2, tables["V_RESULTS"].Columns.Count);
            // The listing returns structure only, with no rows.
            Assert.Equal(0, tables["RESULTS"].Rows.Count);
        }

        [Fact]
        public void GetInstrumentDataByDate_ReturnsLaterRowsWithDatesAndTimesAsText()
        {
            // The cut-off is a date only. S1 on the 28th falls before it, leaving S2 and S3 in
            // that order.
            DataTable dt = service.GetInstrumentDataByDate(Source(), new ConditionParams { TableName = "results", DateColumn = "updated", DateValue = "2021-03-29" });
            Assert.Equal(new[] { "S2", "S3" }, dt.Rows.Cast<DataRow>().Select(r => r["sample"].ToString()));
            // Dates, times and datetimes all come back as text. A full datetime keeps its time,
            // while S3's midnight value is expected as the date alone.
            Assert.Equal("2021-03-30", dt.Rows[0]["test_date"]);
            Assert.Equal("10:30:00", dt.Rows[0]["test_time"]);
            Assert.Equal("2021-03-30 10:30:00", dt.Rows[0]["updated"]);
            Assert.Equal("2021-03-31", dt.Rows[1]["updated"]);
        }

        [Fact]
        public void GetInstrumentDataByDate_ThroughTheAutoSqlView()
        {
            SqliteOpenParams source = Source(viewName: "vq", viewSql: "SELECT id, sample FROM results");
            // Only S3 is later than the cut-off of noon on the 30th. The result keeps the view's
            // two columns even though the filter column, updated, is not one of them.
            DataTable dt = service.GetInstrumentDataByDate(source, new ConditionParams { TableName = "vq", DateColumn = "updated", DateValue = "2021-03-30 12:00:00" });
            DataRow row = Assert.Single(dt.Rows.Cast<DataRow>());
            Assert.Equal("S3", row["sample"]);
            Assert.Equal(2, dt.Columns.Count);
        }

        [Fact]
        public void GetInstrumentDataStruct_ReturnsColumnsAndNoRows()
        {
            DataTable table = service.GetInstrumentDataStruct(Source(), new ConditionParams { TableName = "results" });
            Assert.Equal(new[] { "id", "sample", "test_date", "test_time", "updated" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(0, table.Rows.Count);
            // With a view, the structure comes from the view SQL, giving the single column id.
            DataTable view = service.GetInstrumentDataStruct(Source(viewName: "vq", viewSql: "SELECT id FROM results"), new ConditionParams { TableName = "vq" });
            Assert.Equal("id", Assert.Single(view.Columns.Cast<DataColumn>()).ColumnName);
        }

        [Fact]
        public void ExecuteNonQueryBatch_BindsEachStatementsOwnParameters()
        {
            // SQLiteDAL holds its connection string in static state, so it is pointed at the
            // fixture file first.
            SQLiteDAL.SetConnectionString(path, "");
            // Each statement carries its own single positional ? parameter. Reading B back for id
            // 2 shows the second statement bound its own value, not A.
            SQLiteDAL.ExecuteNonQueryBatch(new List<KeyValuePair<string, SQLiteParameter[]>>
            {
                new KeyValuePair<string, SQLiteParameter[]>("update results set sample=? where id=1", new[] { new SQLiteParameter { Value = "A" } }),
                new KeyValuePair<string, SQLiteParameter[]>("update results set sample=? where id=2", new[] { new SQLiteParameter { Value = "B" } })
            });
            Assert.Equal("B", SQLiteDAL.ExecuteScalar("select sample from results where id=2"));
        }

        [Fact]
        public void AFileThatDoesNotExist_GivesEmptyResultsAndByDateThrows()
        {
            // The file sits under a directory that does not exist, so no database can be opened
            // there.
            string missing = Path.Combine(dir, "no-such-dir", "missing.db");
            // The listing and the structure are expected to come back empty, while the by-date
            // read is expected to throw.
            Assert.Empty(service.GetInstrumentData(Source(missing)));
            Assert.Empty(service.GetInstrumentDataStruct(Source(missing), new ConditionParams { TableName = "results" }).Columns);
            Assert.ThrowsAny<Exception>(() => service.GetInstrumentDataByDate(Source(missing), new ConditionParams { TableName = "results", DateColumn = "updated", DateValue = "2021-03-29" }));
        }
    }
}
