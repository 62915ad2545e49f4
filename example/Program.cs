using System;
using System.Collections.Generic;
using System.Data;
using CnasSynchronusDAL;
using CnasSynchronusIDAL;
using CnasSynchrousModel;

namespace CnasSynchronusDAL.Example
{
    /// <summary>
    /// One synchronisation step: the rows of one SQLite table newer than a date are written into
    /// the table of the same name in a PostgreSQL or MySQL target database.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 5)
            {
                Console.Error.WriteLine("usage: Example <sqlite-file> <table> <date-column> <since yyyy-MM-dd HH:mm:ss> <key-column> [postgresql|mysql]");
                Console.Error.WriteLine("target from CNAS_TARGET_HOST, CNAS_TARGET_PORT, CNAS_TARGET_DB, CNAS_TARGET_USER, CNAS_TARGET_PWD");
                return 2;
            }
            string strTable = args[1];
            bool bMySql = args.Length > 5 && args[5].ToLower() == "mysql";

            SqliteOpenParams source = new SqliteOpenParams { StrPath = args[0], StrPwd = "", autoSql = new AutoSql() };
            ConditionParams condition = new ConditionParams { TableName = strTable, DateColumn = args[2], DateValue = args[3] };
            DataTable dt = new SqliteDBService().GetInstrumentDataByDate(source, condition);
            Console.WriteLine($"read {dt.Rows.Count} rows from {strTable} after {args[3]}");

            List<SyncParamasInfo> mapping = new List<SyncParamasInfo>();
            foreach (DataColumn column in dt.Columns)
                mapping.Add(new SyncParamasInfo { TargetTable = strTable, TargetField = column.ColumnName, IfPrimaryKey = column.ColumnName == args[4] });

            DataBaseInfo target = new DataBaseInfo
            {
                DBHost = Setting("CNAS_TARGET_HOST", "127.0.0.1"),
                DBPort = Setting("CNAS_TARGET_PORT", bMySql ? "3306" : "5432"),
                DBName = Setting("CNAS_TARGET_DB", "cnas_test"),
                DBUser = Setting("CNAS_TARGET_USER", "cnas"),
                DBPwd = Setting("CNAS_TARGET_PWD", "cnas_pwd")
            };
            ITargetDataBaseService service = bMySql ? new MySqlDBService() : new PostgreSqlDBService();
            int iResult = service.InsertDataToCNASTable(dt, target, mapping, "");
            Console.WriteLine($"InsertDataToCNASTable returned {iResult}");
            return 0;
        }

        private static string Setting(string name, string fallback) => Environment.GetEnvironmentVariable(name) ?? fallback;
    }
}
