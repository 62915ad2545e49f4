/*
 * Wraps the Dm ADO.NET provider behind static calls that share one connection string, so
 * InitConnectionString must run before anything else, as mConnStr starts null. Each call opens a
 * connection of its own and disposes it before returning. ExecuteNonQuery and ExecuteDataSet run
 * their SQL inside a transaction begun on that connection, with PrepareCommand binding connection,
 * transaction, text and parameters; they commit on success, roll back on DmException, log through
 * AppLog and rethrow. ExecuteDataTable fills through an adapter with no explicit transaction, and
 * TestConnectDameng reports reachability as a bool.
 */
using System;
using System.Data;
using CnasSynchronousCommon;
using Dm;

namespace CnasSynchronusDAL
{
    public static class DamengHelper
    {
        // 初始化连接字符串
        private static string mConnStr = null;

        /// <summary>
        /// Holds the raw database argument of the five-argument InitConnectionString. DmDAL splits
        /// it on '.' and uses the second segment as its schema prefix, so it is expected to look
        /// like "db.schema". The one-string overload leaves it unchanged.
        /// </summary>
        public static string ServerHost = null;

        // 设置连接参数

        public static void InitConnectionString(string strServerIP, string strServerPort, string strServerHost, string strServerUser, string strServerPwd)
        {
            // Example: IP "dbhost", port "5236", database "APP.MAIN" and user "u" give
            // "Server=dbhost;Port=5236;Database=APP.MAIN;User Id=u;Password=...;".
            ServerHost = strServerHost;
            //连接字符串使用Server、Port、Database、User Id和Password参数格式
            mConnStr = "Server=" + strServerIP + ";Port=" + strServerPort + ";Database=" + strServerHost + ";User Id=" + strServerUser + ";Password=" + strServerPwd + ";";
        }

        public static void InitConnectionString(string strConnectiong)
        {
            // Takes a complete provider connection string as given; ServerHost keeps whatever
            // value it had before.
            mConnStr = strConnectiong;
        }

        // 执行增删改操作
        public static int ExecuteNonQuery(string sql)
        {
            // Created before the try so that the using below owns it; the connection is disposed
            // whether the method returns or throws.
            DmConnection conn = new DmConnection(mConnStr);

            try
            {
                using (conn)
                {
                    conn.Open();
                    // Each call gets its own transaction, so the single statement is committed or
                    // rolled back alone; callers that loop over rows commit row by row.
                    DmTransaction trans = (DmTransaction)conn.BeginTransaction();
                    using (DmCommand cmd = new DmCommand())
                    {
                        try
                        {
                            PrepareCommand(cmd, conn, trans, CommandType.Text, sql, null);
                            // val is the affected row count reported by the provider, and Commit
                            // runs only once the statement has succeeded.
                            int val = cmd.ExecuteNonQuery();
                            trans.Commit();
                            cmd.Parameters.Clear();
                            return val;
                        }
                        catch (DmException ex)
                        {
                            // If the rollback itself fails, the rethrow in that handler propagates
                            // the rollback exception rather than the original DmException.
                            try
                            {
                                //事务回滚
                                trans.Rollback();
                            }
                            catch (Exception ex2)
                            {
                                AppLog.Error(ex2.Message);
                                //输出传回调用放的提示信息
                                throw;
                            }
                            // The DmException is logged here and again by the outer catch, where
                            // the rethrow lands. Exceptions of other types skip this handler, so
                            // no explicit rollback runs for them.
                            AppLog.Error(ex.Message);
                            //输出传回调用放的提示信息
                            throw;
                        }
                    }
                }
            }
            catch (Exception oex)
            {
                AppLog.Error(oex.Message);
                throw;
            }

        }
        // 执行查询语句 返回DataSet
        public static DataSet ExecuteDataSet(string sql)
        {
            // Same connection and transaction pattern as ExecuteNonQuery; the adapter runs the
            // SELECT through cmd, so the read belongs to the transaction committed afterwards.
            // DmDAL callers read Tables[0].
            DmConnection conn = new DmConnection(mConnStr);

            try
            {
                using (conn)
                {
                    conn.Open();
                    DmTransaction trans = (DmTransaction)conn.BeginTransaction();
                    using (DmCommand cmd = new DmCommand())
                    {
                        try
                        {
                            PrepareCommand(cmd, conn, trans, CommandType.Text, sql, null);
                            DmDataAdapter da = new DmDataAdapter();
                            da.SelectCommand = cmd;
                            DataSet ds = new DataSet();
                            da.Fill(ds);
                            trans.Commit();
                            cmd.Parameters.Clear();
                            return ds;
                        }
                        catch (DmException ex)
                        {
                            try
                            {
                                //事务回滚
                                trans.Rollback();
                            }
                            catch (Exception ex2)
                            {
                                AppLog.Error(ex2.Message);
                                //输出传回调用放的提示信息
                                throw;
                            }
                            AppLog.Error(ex.Message);
                            //输出传回调用放的提示信息
                            throw;
                        }
                    }
                }
            }
            catch (Exception oex)
            {
                AppLog.Error(oex.Message);
                throw;
            }

        }

        // 执行查询语句 返回dataTable
        public static DataTable ExecuteDataTable(string sqlText, params DmParameter[] parameters)
        {
            // The adapter is built from SQL text and the connection string, so Fill opens and
            // closes its own connection and no transaction is used. A params call with no
            // arguments passes an empty array; only an explicit null skips the loop. Failures are
            // rethrown, so the method returns a filled table or throws.
            DataTable dataTable = null;

            try
            {
                using (DmDataAdapter oda = new DmDataAdapter(sqlText, mConnStr))
                {
                    if (parameters != null)
                    {
                        foreach (DmParameter parm in parameters)
                            oda.SelectCommand.Parameters.Add(parm);
                    }

                    dataTable = new DataTable();
                    oda.Fill(dataTable);
                }
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
                throw;
            }

            return dataTable;
        }

        /// <summary>
        /// Callers here already open the connection, so this Open runs only for a closed one;
        /// cmdParms is null for the SQL-only overloads.
        /// </summary>
        private static void PrepareCommand(DmCommand cmd, DmConnection conn, DmTransaction trans,
           CommandType cmdType, string cmdText, DmParameter[] cmdParms)
        {
            if (conn.State != ConnectionState.Open)
                conn.Open();

            cmd.Connection = conn;
            cmd.CommandText = cmdText;

            if (trans != null)
                cmd.Transaction = trans;

            cmd.CommandType = cmdType;

            if (cmdParms != null)
            {
                foreach (DmParameter parm in cmdParms)
                    cmd.Parameters.Add(parm);
            }
        }

        /// <summary>
        /// 测试达梦数据库连接是否通畅
        /// </summary>
        /// <returns></returns>
        public static bool TestConnectDameng()
        {
            bool bIsConnected = false;
            try
            {
                // Opens and disposes a fresh connection; any exception is logged and turned into
                // false, so this method does not throw.
                using (DmConnection Conn = new DmConnection(mConnStr))
                {
                    Conn.Open();
                    if (Conn.State == ConnectionState.Open)
                        bIsConnected = true;
                }
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
                bIsConnected = false;
            }

            return bIsConnected;
        }


        // 执行增删改操作
        public static int ExecuteNonQuery(string sql, DmParameter[] parameters)
        {
            DmConnection conn = new DmConnection(mConnStr);

            try
            {
                using (conn)
                {
                    conn.Open();
                    DmTransaction trans = (DmTransaction)conn.BeginTransaction();
                    using (DmCommand cmd = new DmCommand())
                    {
                        try
                        {
                            // Same as the SQL-only overload but binds parameters, whose names must
                            // match the ":name" placeholders in sql, as DmDAL builds them.
                            PrepareCommand(cmd, conn, trans, CommandType.Text, sql, parameters);
                            int val = cmd.ExecuteNonQuery();
                            trans.Commit();
                            cmd.Parameters.Clear();
                            return val;
                        }
                        catch (DmException ex)
                        {
                            try
                            {
                                //事务回滚
                                trans.Rollback();
                            }
                            catch (Exception ex2)
                            {
                                AppLog.Error(ex2.Message);
                                //输出传回调用放的提示信息
                                throw;
                            }
                            AppLog.Error(ex.Message);
                            //输出传回调用放的提示信息
                            throw;
                        }
                    }
                }
            }
            catch (Exception oex)
            {
                AppLog.Error(oex.Message);
                throw;
            }

        }

    }
}
