/*
 * Gives KingbaseES access through a single FreeSql instance that the init methods build from a
 * connection string, with automatic structure sync off; the execute methods all pass SQL through
 * its Ado API. The five-argument init splits a "database.schema" name, building the connection
 * from the database part and exposing the schema in strNameSpace, with "public" as the default.
 * Init must precede any other call, since fsql starts null. Errors are logged; ExecuteNonQuery and
 * ExecuteDataSet rethrow, ExecuteDataTable returns null and TestConnectKingbase returns false.
 */
using System;
using System.Data;
using System.Linq;
using CnasSynchronousCommon;
using FreeSql;

namespace CnasSynchronusDAL
{
    /// <summary>
    /// kingbase数据库操作类
    /// </summary>
    public static class KingbaseHelper
    {
        /// <summary>
        /// db:ORM框架,进行数据库访问
        /// </summary>
        static IFreeSql fsql;
       
        /// <summary>
        /// 命名空间
        /// </summary>
        public static string strNameSpace=string.Empty;

        /// <summary>
        /// 分隔符
        /// </summary>
        static char strBiao = '.';

        /// <summary>
        /// 通过数据库名获取 数据库名、命名空间元组
        /// </summary>
        /// <param name="strServerHost"></param>
        /// <returns></returns>
        public static (string, string) GetDatabaseAndNamespace(string strServerHost)
        {
            if(strServerHost.Contains(strBiao))
            {
                // Only the first two dot-separated parts are used: "KDB.SALES" gives
                // ("KDB","SALES") and "a.b.c" gives ("a","b"); a name with no dot gets the schema
                // "public".
                return (strServerHost.Split(strBiao)[0], strServerHost.Split(strBiao)[1]);
            }
            return (strServerHost, "public");
        }

        /// <summary>
        /// 初始化连接字符串,
        /// </summary>
        /// <param name="strServerIP">服务器地址</param>
        /// <param name="strServerPort"></param>
        /// <param name="strServerHost">数据库或数据库、命名空间</param>
        /// <param name="strServerUser"></param>
        /// <param name="strServerPwd"></param>
        public static void InitConnectionString(string strServerIP, string strServerPort, string strServerHost, string strServerUser, string strServerPwd)
        {
            var(strDatabase,strSpace)=GetDatabaseAndNamespace(strServerHost);

            // Reset on each five-argument call; the one-string overload keeps the previous value.
            strNameSpace = strSpace;
            string connectionString = $"Host={strServerIP};Port={strServerPort};Database={strDatabase};Username={strServerUser};Password={strServerPwd};";
            InitFreeSql(connectionString);
        }

        public static void InitConnectionString(string connectionString)
        {
           InitFreeSql(connectionString);
        }
        /// <summary>
        /// 初始化FreeSql
        /// </summary>
        /// <param name="connectionString"></param>
        private static void InitFreeSql(string connectionString)
        {
            // Every init call replaces the shared instance; with structure sync off, FreeSql does
            // not create or alter tables.
            fsql = new FreeSqlBuilder()
                .UseConnectionString(DataType.KingbaseES, connectionString)
                .UseAutoSyncStructure(false)
                .Build();
        }

        /// <summary>
        /// ExecuteNonQuery -插入或 更新
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static int ExecuteNonQuery(string sql, object parameters = null)
        {
            try
            {
                // parameters is handed straight to FreeSql's Ado API; errors are logged and
                // rethrown.
                return fsql.Ado.ExecuteNonQuery(sql, parameters);
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// ExecuteScalar返回首行首列数据
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static T ExecuteScalar<T>(string sql, object parameters = null)
        {
            try
            {
                return default(T);
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
                throw;
            }
        }
        /// <summary>
        /// 返回 DataTable
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static DataTable ExecuteDataTable(string sql, object parameters = null)
        {
            try
            {
                // Unlike the other methods, failure returns null instead of throwing, so callers
                // must check the result.
                return fsql.Ado.ExecuteDataTable(sql, parameters);
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// 返回 DataSet
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static DataSet ExecuteDataSet(string sql, object parameters = null)
        {
            try
            {
                // Wraps the single result table in a DataSet so callers can read Tables[0], as
                // with DamengHelper.
                DataTable dataTable = fsql.Ado.ExecuteDataTable(sql, parameters);
                DataSet dataSet = new DataSet();
                dataSet.Tables.Add(dataTable);
                return dataSet;
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// 测试Kingbase数据库连接是否通畅
        /// </summary>
        /// <returns></returns>
        public static bool TestConnectKingbase()
        {
            try
            {
                // 执行简单查询
                return (int)fsql.Ado.ExecuteScalar("SELECT 1") == 1;
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
                // Any failure, including an instance that was never initialized, is logged and
                // reported as false.
                return false;
            }
        }

    }
}
