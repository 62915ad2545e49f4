/*
 * Tests the text-file source service across the file modes chosen by TxtFileMode. Mode 1 splits
 * each line into columns F1, F2 and so on by SplitType, starting at StartLineIndex. Mode 2 reads a
 * batch header followed by comma-separated lines. Mode 3 reads whitespace-separated lines and puts
 * a timestamp taken from the file name at the front of each row. Any other mode gives an empty
 * table. Each test writes its input through Write into its own temporary directory, which Dispose
 * deletes, and Row flattens a DataRow to strings so whole rows can be compared.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using CnasSynchrousModel;
using Xunit;

namespace CnasSynchronusDAL.Tests
{
    public class TxtServiceTests : IDisposable
    {
        private readonly TXTService service = new TXTService();
        private readonly string dir = Directory.CreateTempSubdirectory("cnas-txt").FullName;

        public void Dispose() => Directory.Delete(dir, true);

        private string Write(string name, params string[] lines)
        {
            string file = Path.Combine(dir, name);
            // Writing without a byte-order mark means nothing in the file marks its encoding.
            File.WriteAllLines(file, lines, new UTF8Encoding(false));
            return file;
        }

        private static string[] Row(DataRow row) => row.ItemArray.Select(v => v.ToString()).ToArray();

        /// <summary>
        /// Split types 0 to 3 each give the same three fields. Type 0 collapses the run of spaces,
        /// 1 splits on tabs, 2 splits on spaces and tabs together and drops the padding, and 3
        /// splits on commas.
        /// </summary>
        [Theory]
        [InlineData("0", "a b  c")]
        [InlineData("1", "a\tb\tc")]
        [InlineData("2", "a \tb\t c")]
        [InlineData("3", "a,b,c")]
        public void Mode1_SplitsLinesByTheSplitType(string splitType, string line)
        {
            string file = Write("split.txt", "header", line, line);
            TXTOpenParams t = new TXTOpenParams { TxtFileMode = "1", StrPath = file, SplitType = splitType, StartLineIndex = 2 };
            DataTable dt = service.GetInstrumentDataByDate(t, new ConditionParams());
            Assert.Equal(new[] { "F1", "F2", "F3" }, dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal(new[] { "a", "b", "c" }, Row(dt.Rows[0]));
        }

        [Fact]
        public void Mode1_StartsAtStartLineIndexAndTakesTheDateFromTheFileName()
        {
            // The file name carries a date. With Suffix .txt and FileNameFormat yyyyMMdd, the
            // service is expected to take 20210329 from it and add that as an extra last column.
            string file = Write("L20210329_01.txt", "编号 名称 结果", "1 灰分 12.5", "2 硫分 0.8");
            TXTOpenParams t = new TXTOpenParams
            {
                TxtFileMode = "1", StrPath = file, SplitType = "0", StartLineIndex = 2,
                IfCustomCreateDateColumn = true, Suffix = ".txt", FileNameFormat = "yyyyMMdd"
            };
            DataTable structure = service.GetInstrumentDataStruct(t, new ConditionParams());
            // The added date column comes after F1 to F3 under the name shown.
            Assert.Equal(new[] { "F1", "F2", "F3", "日期(系统添加)" }, structure.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(0, structure.Rows.Count);

            DataTable dt = service.GetInstrumentDataByDate(t, new ConditionParams());
            // Every data row gets the file's date as text in the FileNameFormat layout.
            Assert.Equal(new[] { "1", "灰分", "12.5", "20210329" }, Row(dt.Rows[0]));
            Assert.Equal(new[] { "2", "硫分", "0.8", "20210329" }, Row(dt.Rows[1]));
            Assert.Equal(2, dt.Rows.Count);

            Dictionary<string, DataTable> all = service.GetInstrumentData(t);
            // GetInstrumentData keys its single table as txt and includes the added column, giving
            // 4 columns.
            Assert.Equal(4, Assert.Single(all, kv => kv.Key == "txt").Value.Columns.Count);
        }

        [Fact]
        public void Mode1_TakesTheColumnsFromTheStartLineAndReadsPastBlankLines()
        {
            TXTOpenParams t = new TXTOpenParams { TxtFileMode = "1", SplitType = "0", StartLineIndex = 2 };
            t.StrPath = Write("last.txt", "header", "a b c");
            // With only one data line, that line still sets the column count and is also read as a
            // row.
            Assert.Equal(3, service.GetInstrumentDataStruct(t, new ConditionParams()).Columns.Count);
            Assert.Equal(new[] { "a", "b", "c" }, Row(Assert.Single(service.GetInstrumentDataByDate(t, new ConditionParams()).Rows.Cast<DataRow>())));

            // The columns come from the first data line, which has three fields. The shorter line
            // d e still gives a row, and the blank line does not end the read, so f g h is read as
            // well.
            t.StrPath = Write("ragged.txt", "header", "a b c", "d e", "", "f g h");
            DataTable dt = service.GetInstrumentDataByDate(t, new ConditionParams());
            Assert.Equal(new[] { "a", "d", "f" }, dt.Rows.Cast<DataRow>().Select(r => r["F1"].ToString()));
        }

        [Fact]
        public void AFileEndingInACutMultiByteCharacter_IsReadWithTheDefaultEncoding()
        {
            string file = Path.Combine(dir, "cut.txt");
            // The two appended bytes leave the file ending in an incomplete multi-byte UTF-8
            // sequence.
            File.WriteAllBytes(file, Encoding.UTF8.GetBytes("header\n1 2 3\n4 5 6").Concat(new byte[] { 0xE7, 0x81 }).ToArray());
            // TXTDAL.GetType is expected to fall back to Encoding.Default for such a file, and
            // both complete data lines are still read as rows.
            Assert.Equal(Encoding.Default, TXTDAL.GetType(file));
            TXTOpenParams t = new TXTOpenParams { TxtFileMode = "1", StrPath = file, SplitType = "0", StartLineIndex = 2 };
            Assert.Equal(2, service.GetInstrumentDataByDate(t, new ConditionParams()).Rows.Count);
        }

        [Fact]
        public void Mode2_ReadsBatchHeaderAndCarLines()
        {
            string[] lines = new[] { "B2021001", "x", "2021-03-29 09:00", "x", "张三", "x", "x", "2", "x", "x", "x",
                "1,C70,1234567,80.5,20.1,60,60.4,5.2,0.1,a,b,c,d,e",
                "2,C80,7654321,81.5,21.1,60,60.4,5.3,0.2,a,b,c,d,e",
                "summary,line" };
            string file = Write("batch.txt", lines);
            TXTOpenParams t = new TXTOpenParams { TxtFileMode = "2", StrPath = file };
            // 13 is the four header columns plus the nine kept fields.
            Assert.Equal(13, service.GetInstrumentDataStruct(t, new ConditionParams()).Columns.Count);
            DataTable dt = service.GetInstrumentDataByDate(t, new ConditionParams());
            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal(new[] { "B2021001", "2021-03-29 09:00", "张三", "2", "1", "C70", "1234567", "80.5", "20.1", "60", "60.4", "5.2", "0.1" }, Row(dt.Rows[0]));
            Assert.Equal("C80", dt.Rows[1]["车厢型号"]);
        }

        [Fact]
        public void Mode3_TakesTheTimeFromTheFileNameAndSplitsChineseTextInNineFieldLines()
        {
            // The file name gives the timestamp 2021-03-29 09:00:00, which is placed first in
            // every row. A ten-field line maps straight to ten columns. In a nine-field line, a
            // last field that joins a number and Chinese text is split into the two, and text
            // alone leaves the number empty. The title line and the blank line give no row.
            string file = Write("T20210329090000.txt", "title line",
                "1 2 3 4 5 6 7 8 9 10",
                "1 2 3 4 5 6 7 8 12.5合格",
                "",
                "1 2 3 4 5 6 7 8 合格");
            TXTOpenParams t = new TXTOpenParams { TxtFileMode = "3", StrPath = file };
            // 11 is the timestamp column plus ten fields.
            Assert.Equal(11, service.GetInstrumentDataStruct(t, new ConditionParams()).Columns.Count);
            DataTable dt = service.GetInstrumentDataByDate(t, new ConditionParams());
            Assert.Equal(3, dt.Rows.Count);
            Assert.Equal(new[] { "2021-03-29 09:00:00", "1", "2", "3", "4", "5", "6", "7", "8", "9", "10" }, Row(dt.Rows[0]));
            Assert.Equal(new[] { "2021-03-29 09:00:00", "1", "2", "3", "4", "5", "6", "7", "8", "12.5", "合格" }, Row(dt.Rows[1]));
            Assert.Equal(new[] { "2021-03-29 09:00:00", "1", "2", "3", "4", "5", "6", "7", "8", "", "合格" }, Row(dt.Rows[2]));
        }

        [Fact]
        public void AnUnknownMode_GivesAnEmptyTable()
        {
            // Mode 4 matches none of the known modes, so both the read and the listing under the
            // key txt give a table with no columns.
            TXTOpenParams t = new TXTOpenParams { TxtFileMode = "4", StrPath = Write("any.txt", "a b c") };
            Assert.Empty(service.GetInstrumentDataByDate(t, new ConditionParams()).Columns);
            Assert.Empty(service.GetInstrumentData(t)["txt"].Columns);
        }
    }
}
