/*
 * Serves SQL Server source data by calling static SqlServerDAL methods. Each method first calls
 * CreateConnection with the open parameters and then one query method that takes no connection
 * arguments, so the query relies on that earlier call and the order must be kept.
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
    public class SqlServerDBService : ISqlServerService, ISourceDataBaseService<SqlServerOpenParams, ConditionParams>
    {
        public Dictionary<string, DataTable> GetInstrumentData(SqlServerOpenParams t)
        {
            SqlServerDAL.CreateConnection(t);
            return SqlServerDAL.GetAllTableNameAndStructure();
        }

        public DataTable GetInstrumentDataByDate(SqlServerOpenParams t, ConditionParams u)
        {
            SqlServerDAL.CreateConnection(t);
            // The view name and view SQL come from t.autoSql, while the table, date column and
            // date value come from the condition.
            return SqlServerDAL.GetDataByDateColumn(t.autoSql.SqlServerViewName, t.autoSql.SqlServerViewSql, u.TableName, u.DateColumn, u.DateValue);
        }

        public DataTable GetInstrumentDataStruct(SqlServerOpenParams t, ConditionParams u)
        {
            SqlServerDAL.CreateConnection(t);
            return SqlServerDAL.GetDataStruct(t.autoSql.SqlServerViewName, t.autoSql.SqlServerViewSql, u.TableName);
        }

        public bool TestConnect(SqlServerOpenParams t)
        {
            SqlServerDAL.CreateConnection(t);
            return SqlServerDAL.TestSQLServerLink();
        }
    }
}
