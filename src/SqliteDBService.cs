/*
 * Serves SQLite source data through static SQLiteDAL methods. Each method first calls
 * SetConnectionString with the file path, the password and the fixed value 3, then one read method
 * that takes no path, so the setup call must come first.
 */
using CnasSynchronusIDAL;
using CnasSynchrousModel;
using System.Collections.Generic;
using System.Data;

namespace CnasSynchronusDAL
{
    /// <summary>
    /// 数据服务类，对外使用的服务，需要实现UI定义的接口里面的方法。
    /// </summary>
    public class SqliteDBService : ISqliteService, ISourceDataBaseService<SqliteOpenParams, ConditionParams>
    {
        /// <summary>
        /// 获取SQLite数据库里的仪器数据
        /// </summary>
        /// <param name="t">数据库连接字符串参数</param>
        /// <returns></returns>
        public Dictionary<string, DataTable> GetInstrumentData(SqliteOpenParams t)
        {
            SQLiteDAL.SetConnectionString(t.StrPath, t.StrPwd, 3);
            return SQLiteDAL.ReadSQLiteTables();
        }

        public DataTable GetInstrumentDataByDate(SqliteOpenParams t, ConditionParams u)
        {
            SQLiteDAL.SetConnectionString(t.StrPath, t.StrPwd, 3);
           return SQLiteDAL.ReadSQLiteTablesByDate(t.autoSql.SqliteViewName, t.autoSql.SqliteViewSql, u.TableName, u.DateColumn, u.DateValue);
        }

        public DataTable GetInstrumentDataStruct(SqliteOpenParams t, ConditionParams u)
        {
            SQLiteDAL.SetConnectionString(t.StrPath, t.StrPwd, 3);
            // Uses the same view arguments as the date read, but takes only the table name from
            // the condition.
            return SQLiteDAL.ReadSQLiteTableStruct(t.autoSql.SqliteViewName, t.autoSql.SqliteViewSql, u.TableName);
        }
    }
}
