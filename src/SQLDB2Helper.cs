using System;
using System.Data;
using System.Data.OleDb;
using CnasSynchronousCommon;

namespace CnasSynchronusDAL
{
    /// <summary>
    /// DB2数据库的访问辅助类（OLE DB，IBMDADB2驱动）
    /// </summary>
    public static class SQLDB2Helper
    {
        /// <summary>
        /// DB2默认端口
        /// </summary>
        private const string DB2Port = "50000";

        private static string mConnStr = null;

        /// <summary>
        /// 初始化DB2的连接字符串
        /// </summary>
        /// <param name="strHost">服务器地址</param>
        /// <param name="strName">数据库名</param>
        /// <param name="strUser">用户名</param>
        /// <param name="strPwd">密码</param>
        public static void createConnectString(string strHost, string strName, string strUser, string strPwd)
        {
            mConnStr = $"Provider=IBMDADB2;Hostname={strHost};Port={DB2Port};Protocol=TCPIP;Database={strName};Uid={strUser};Pwd={strPwd};";
        }

        /// <summary>
        /// 执行查询语句返回DataTable；出错时记录日志并抛出
        /// </summary>
        public static DataTable getDB2Table(string strSql)
        {
            try
            {
                using (OleDbDataAdapter da = new OleDbDataAdapter(strSql, mConnStr))
                {
                    DataTable dt = new DataTable();
                    da.Fill(dt);
                    return dt;
                }
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// 执行带参数的增、删、改语句，返回受影响的行数；出错时记录日志并抛出
        /// </summary>
        public static int ExequeryDB2Table(string strSql, OleDbParameter[] parameters)
        {
            try
            {
                using (OleDbConnection conn = new OleDbConnection(mConnStr))
                {
                    conn.Open();
                    using (OleDbCommand cmd = new OleDbCommand(strSql, conn))
                    {
                        if (parameters != null)
                            cmd.Parameters.AddRange(parameters);
                        return cmd.ExecuteNonQuery();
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
        /// 测试DB2连接是否通畅
        /// </summary>
        public static bool TestCnasLink()
        {
            try
            {
                using (OleDbConnection conn = new OleDbConnection(mConnStr))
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
