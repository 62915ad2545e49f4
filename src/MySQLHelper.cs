using System;
using System.Data;
using MySql.Data.MySqlClient;
using CnasSynchronousCommon;

namespace CnasSynchronusDAL
{
    /// <summary>
    /// MySQL数据库的访问辅助类
    /// </summary>
    public static class MySQLHelper
    {
        /// <summary>
        /// MySQL数据库连接字符串
        /// </summary>
        private static string mConnStr = null;

        /// <summary>
        /// 初始化MySQL数据库的连接字符串
        /// </summary>
        /// <param name="strServerIP">服务器IP</param>
        /// <param name="strServerPort">服务器端口</param>
        /// <param name="strServerHost">服务器数据库名</param>
        /// <param name="strServerUser">服务器登录名</param>
        /// <param name="strServerPwd">服务器登录密码</param>
        public static void InitConnectionString(string strServerIP, string strServerPort, string strServerHost, string strServerUser, string strServerPwd)
        {
            mConnStr = "Server=" + strServerIP + ";Port=" + strServerPort + ";Database=" + strServerHost + ";User Id=" + strServerUser + ";Password=" + strServerPwd + ";";
        }

        /// <summary>
        /// 初始化MySQL数据库的连接字符串
        /// </summary>
        /// <param name="strConnectiong">完整的连接字符串</param>
        public static void InitConnectionString(string strConnectiong)
        {
            mConnStr = strConnectiong;
        }

        /// <summary>
        /// 执行增、删、改语句，返回受影响的行数
        /// </summary>
        public static int ExecuteNonQuery(string sql)
        {
            return ExecuteNonQuery(sql, null);
        }

        /// <summary>
        /// 执行带参数的增、删、改语句（事务内），返回受影响的行数
        /// </summary>
        public static int ExecuteNonQuery(string sql, MySqlParameter[] cmdParams)
        {
            try
            {
                using (MySqlConnection conn = new MySqlConnection(mConnStr))
                {
                    conn.Open();
                    using (MySqlTransaction tx = conn.BeginTransaction())
                    using (MySqlCommand cmd = new MySqlCommand(sql, conn, tx))
                    {
                        if (cmdParams != null)
                            cmd.Parameters.AddRange(cmdParams);
                        int val = cmd.ExecuteNonQuery();
                        tx.Commit();
                        cmd.Parameters.Clear();
                        return val;
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// 执行查询语句，返回DataSet；出错时记录日志并抛出
        /// </summary>
        public static DataSet ExecuteDataSet(string sql)
        {
            try
            {
                using (MySqlDataAdapter da = new MySqlDataAdapter(sql, mConnStr))
                {
                    DataSet ds = new DataSet();
                    da.Fill(ds);
                    return ds;
                }
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// 执行带参数的查询语句，返回DataTable；出错时记录日志并返回null
        /// </summary>
        public static DataTable ExecuteDataTable(string sqlText, params MySqlParameter[] parameters)
        {
            try
            {
                using (MySqlDataAdapter adapter = new MySqlDataAdapter(sqlText, mConnStr))
                {
                    DataTable dt = new DataTable();
                    adapter.SelectCommand.Parameters.AddRange(parameters);
                    adapter.Fill(dt);
                    adapter.SelectCommand.Parameters.Clear();
                    return dt;
                }
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// 测试数据库连接是否正常
        /// </summary>
        /// <returns>连接成功返回true，连接失败返回false</returns>
        public static bool TestConnectMySql()
        {
            try
            {
                using (MySqlConnection conn = new MySqlConnection(mConnStr))
                {
                    conn.Open();
                    return conn.State == ConnectionState.Open;
                }
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
                return false;
            }
        }
    }
}
