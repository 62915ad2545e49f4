/*
 * Wraps Npgsql access to a PostgreSQL database behind static methods that share one connection
 * string, set by either InitConnectionString overload, which must run first. Each call opens its
 * own connection, goes through PrepareCommand to attach the connection, transaction, text and
 * parameters, and runs inside its own transaction. The transaction is committed after the command
 * succeeds and rolled back on an NpgsqlException. Failures are logged and rethrown, except in
 * ExecuteDataTable, which returns null, and TestConnectPostgreSQL, which returns false.
 * ExecuteReader is the one method that leaves its connection open for the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Npgsql;
using CnasSynchronousCommon;


namespace CnasSynchronusDAL
{
    /// <summary>
    /// PostgreSQL数据库的访问辅助类
    /// </summary>
    public static class PostgreSQLHelper
    {
        /// <summary>
        /// PostgreSQL数据库连接字符串
        /// </summary>
        private static string mConnStr = null;

        /// <summary>
        /// 初始化PostgreSQL数据库的连接字符串
        /// </summary>
        /// <param name="strServerIP">服务器IP</param>
        /// <param name="strServerPort">服务器端口</param>
        /// <param name="strServerHost">服务器数据库名</param>
        /// <param name="strServerUser">服务器登录名</param>
        /// <param name="strServerPwd">服务器登录密码</param>
        public static void InitConnectionString(string strServerIP, string strServerPort, string strServerHost, string strServerUser, string strServerPwd)
        {
            // Builds the key=value form with each value placed in unchanged. For example, server
            // db, port 5432 and database lab give "Server=db;Port=5432;Database=lab;" followed by
            // User Id and Password in the same way.
            mConnStr = "Server=" + strServerIP + ";Port=" + strServerPort + ";Database=" + strServerHost + ";User Id=" + strServerUser + ";Password=" + strServerPwd + ";";
        }

        /// <summary>
        /// 初始化PostgreSQL数据库的连接字符串
        /// </summary>
        /// <param name="strConnectiong">完整的连接字符串</param>
        public static void InitConnectionString(string strConnectiong)
        {
            // The given string is stored exactly as passed and replaces any earlier one.
            mConnStr = strConnectiong;
        }

        #region 不带参数的执行一条SQL语句

        #region SQL增、删、改语句的执行函数
        /// <summary>
        /// 用于实现SQL语句的增、删、改功能的函数，该函数主要执行SQL语句
        /// </summary>
        /// <param name="sql">需要执行的SQL语句</param>
        /// <returns>包含执行增、删、改操作所成功更新的记录数</returns>
        public static int ExecuteNonQuery(string sql)
        {
            // Disposing the connection also ends a transaction left open when a non-Npgsql
            // exception skips both commit and rollback.
            using (NpgsqlConnection conn = new NpgsqlConnection(mConnStr))
            {
                try
                {
                    conn.Open();
                    NpgsqlTransaction tx = conn.BeginTransaction();

                    using (NpgsqlCommand cmd = new NpgsqlCommand())
                    {
                        try
                        {
                            PrepareCommand(cmd, conn, tx, CommandType.Text, sql, null);
                            // The affected-row count is returned only after Commit succeeds; a
                            // failed commit throws instead.
                            int val = cmd.ExecuteNonQuery();
                            tx.Commit();

                            // Clears the parameter collection so the supplied parameter objects
                            // are no longer attached to this command.
                            cmd.Parameters.Clear();
                            return val;
                        }
                        catch (NpgsqlException ex)
                        {
                            // If Rollback itself fails, the rollback exception is what propagates;
                            // otherwise the original exception is rethrown. Either way the outer
                            // catch logs it a second time.
                            try
                            {
                                tx.Rollback();
                            }
                            catch (Exception exRoll)
                            {
                                AppLog.Error(exRoll.Message);
                                throw;
                            }
                            AppLog.Error(ex.Message);
                            throw;
                        }

                    }

                }
                catch (Exception ex)
                {
                    AppLog.Error(ex.Message);
                    throw;
                }

            }
        }

        /// <summary>
        /// 用于带参数的SQL语句增、删、改功能的函数，该函数主要执行SQL语句
        /// </summary>
        /// <param name="sql">需要执行的SQL语句</param>
        /// <param name="cmdParams">SQL语句用参数数组</param>
        /// <returns>包含执行增、删、改操作所成功更新的记录数</returns>
        public static int ExecuteNonQuery(string sql, NpgsqlParameter[] cmdParams)
        {
            // The same flow as the unparameterized overload, with cmdParams attached to the
            // command by PrepareCommand.
            try
            {
                using (NpgsqlConnection conn = new NpgsqlConnection(mConnStr))
                {
                    conn.Open();
                    NpgsqlTransaction tx = conn.BeginTransaction();

                    using (NpgsqlCommand cmd = new NpgsqlCommand())
                    {
                        try
                        {
                            PrepareCommand(cmd, conn, tx, CommandType.Text, sql, cmdParams);
                            int val =cmd.ExecuteNonQuery();
                            tx.Commit();

                            cmd.Parameters.Clear();
                            return val;
                        }
                        catch (NpgsqlException ex)
                        {
                            try
                            {
                                tx.Rollback();
                            }
                            catch (Exception exRoll)
                            {
                                AppLog.Error(exRoll.Message);
                                throw;
                            }
                            AppLog.Error(ex.Message);
                            throw;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
                throw;
            }
        }
        #endregion

        #region SQL中执行查询第一行的字符串格式的函数--ExecuteScalar()
        /// <summary>
        /// 该函数主要用于执行结果返回第一行记录第一列的值
        /// </summary>
        /// <param name="sql">需要执行的SQL语句</param>
        /// <returns>返回执行的结果</returns>
        public static int ExecuteScalar(string sql)
        {
            // Returns the first column of the first row as an int. No row or a NULL value gives 0.
            try
            {
                using (NpgsqlConnection conn = new NpgsqlConnection(mConnStr))
                {
                    conn.Open();
                    NpgsqlTransaction tx = conn.BeginTransaction();

                    using (NpgsqlCommand cmd = new NpgsqlCommand())
                    {
                        try
                        {
                            int val = 0;
                            PrepareCommand(cmd, conn, tx, CommandType.Text, sql, null);
                            string value = cmd.ExecuteScalar()?.ToString();
                            tx.Commit();

                            // Commit has already happened by this point. Text that is not an
                            // integer makes Convert.ToInt32 throw after the commit, and that error
                            // is not an NpgsqlException, so it skips the rollback branch and
                            // reaches the outer catch.
                            val = string.IsNullOrEmpty(value) ? 0 : Convert.ToInt32(value);
                            cmd.Parameters.Clear();
                            return val;
                        }
                        catch (NpgsqlException ex)
                        {
                            try
                            {
                                tx.Rollback();
                            }
                            catch (Exception exRoll)
                            {
                                AppLog.Error(exRoll.Message);
                                throw;
                            }
                            AppLog.Error(ex.Message);
                            throw;
                        }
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
        /// 用于带参数的SQL语句查询第一行的功能函数
        /// </summary>
        /// <param name="sql">需要执行的SQL语句</param>
        /// <param name="cmdParams">SQL语句用的参数数组</param>
        /// <returns>返回执行结果的整形值</returns>
        public static int ExecuteScalar(string sql, NpgsqlParameter[] cmdParams)
        {
            // The same as ExecuteScalar(string) with parameters bound by PrepareCommand; the
            // integer conversion follows the same rules.
            try
            {
                using (NpgsqlConnection conn = new NpgsqlConnection(mConnStr))
                {
                    conn.Open();
                    NpgsqlTransaction tx = conn.BeginTransaction();

                    using (NpgsqlCommand cmd = new NpgsqlCommand())
                    {
                        try
                        {
                            int val = 0;
                            PrepareCommand(cmd, conn, tx, CommandType.Text, sql, cmdParams);
                            string value = cmd.ExecuteScalar()?.ToString();
                            tx.Commit();

                            val = string.IsNullOrEmpty(value) ? 0 : Convert.ToInt32(value);
                            cmd.Parameters.Clear();
                            return val;
                        }
                        catch (NpgsqlException ex)
                        {
                            try
                            {
                                tx.Rollback();
                            }
                            catch (Exception exRoll)
                            {
                                AppLog.Error(exRoll.Message);
                                throw;
                            }
                            AppLog.Error(ex.Message);
                            throw;
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
                throw;
            }
        }
        #endregion

        #region SQL中执行返回行记录流的函数 --ExecuteReader()
        /// <summary>
        /// 该函数主要用于简单的执行SQL语句，并直接返回一行行的记录
        /// </summary>
        /// <param name="sql">需要执行的SQL语句</param>
        /// <returns>返回流式记录的行</returns>
        public static NpgsqlDataReader ExecuteReader(string sql)
        {
            //连接由读取器关闭（CommandBehavior.CloseConnection），返回前不能释放，事务随连接关闭结束
            NpgsqlConnection conn = new NpgsqlConnection(mConnStr);
            try
            {
                {
                    conn.Open();
                    // The transaction is never committed; it only wraps the read.
                    NpgsqlTransaction tx = conn.BeginTransaction();

                    using (NpgsqlCommand cmd = new NpgsqlCommand())
                    {
                        try
                        {
                            PrepareCommand(cmd, conn, tx, CommandType.Text, sql, null);
                            // The caller owns the returned reader and must dispose it, since that
                            // is what closes the connection.
                            NpgsqlDataReader sdReader = cmd.ExecuteReader(CommandBehavior.CloseConnection);

                            cmd.Parameters.Clear();
                            return sdReader;
                        }
                        catch (NpgsqlException ex)
                        {
                            try
                            {
                                tx.Rollback();
                            }
                            catch (Exception exRoll)
                            {
                                AppLog.Error(exRoll.Message);
                                throw;
                            }
                            AppLog.Error(ex.Message);
                            throw;
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // On failure nothing else will close the connection, so it is closed here before
                // the error is rethrown.
                conn.Close();
                AppLog.Error(ex.Message);
                throw;
            }
        }
        #endregion

        #region SQL中执行返回数据列表的函数 --ExecuteDataSet()
        /// <summary>
        /// 该函数主要用于返回一个数据集DataSet类型的数据内容
        /// </summary>
        /// <param name="sql">需要执行的SQL语句</param>
        /// <returns>返回一个data数据类型的数据</returns>
        public static DataSet ExecuteDataSet(string sql)
        {
            using (NpgsqlConnection conn = new NpgsqlConnection(mConnStr))
            {
                try
                {
                    conn.Open();
                    NpgsqlTransaction tx = conn.BeginTransaction();

                    using (NpgsqlCommand cmd = new NpgsqlCommand())
                    {
                        try
                        {
                            AppLog.Error("===-3113-==="+sql);
                            PrepareCommand(cmd, conn, tx, CommandType.Text, sql, null);

                            AppLog.Error("===-3223-==="+ sql);
                            NpgsqlDataAdapter da = new NpgsqlDataAdapter();
                            da.SelectCommand = cmd;

                            DataSet ds = new DataSet();
                            AppLog.Error("===-3223-==="+ sql + ds);
                            // Fill loads every result set of the SQL into ds, one table per result
                            // set, so callers reading Tables[0] get the first.
                            da.Fill(ds);
                            AppLog.Error("===-3333-==="+ sql + ds);
                            tx.Commit();
                            AppLog.Error("===-3443-==="+ sql + ds);
                            cmd.Parameters.Clear();
                            return ds;
                        }
                        catch (NpgsqlException ex)
                        {
                            try
                            {
                                tx.Rollback();
                            }
                            catch (Exception exRoll)
                            {
                                AppLog.Error(exRoll.Message);
                                throw;
                            }
                            AppLog.Error(ex.Message);
                            throw;
                        }

                    }
                }
                catch (Exception ex)
                {
                    AppLog.Error(ex.Message);
                    throw;
                }
                finally
                {
                    if (conn != null)
                    {
                        conn.Close();
                    }
                }
            }
        }

        /// <summary>
        /// 该函数可以执行SQL的查询语句，返回DataTable对象
        /// </summary>
        /// <param name="sqlText">执行的SQL语句</param>
        /// <param name="parameters">SQL语句的参数数组</param>
        /// <returns></returns>
        public static DataTable ExecuteDataTable(string sqlText, params NpgsqlParameter[] parameters)
        {
            // The adapter opens and closes its own connection with no transaction, and
            // PrepareCommand is not used.
            DataTable dt = null;
            try
            {
                using (NpgsqlDataAdapter adapter = new NpgsqlDataAdapter(sqlText, mConnStr))
                {
                    dt = new DataTable();
                    // The params array holds any parameters given; calling with only the SQL
                    // passes an empty array.
                    adapter.SelectCommand.Parameters.AddRange(parameters);
                    adapter.Fill(dt);
                    return dt;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and null is returned instead of rethrown, so callers must test
                // for null.
                AppLog.Error(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// 用于带参数的SQL语句查询数据集的功能函数
        /// </summary>
        /// <param name="sql">需要执行的SQL语句</param>
        /// <param name="cmdParams">SQL语句用的参数数组</param>
        /// <returns>返回查询结果的数据集</returns>
        public static DataSet ExecuteDataSet(string sql, NpgsqlParameter[] cmdParams)
        {
            // The same flow as ExecuteDataSet(string) with cmdParams attached; the finally block
            // closes the connection after success or failure.
            using (NpgsqlConnection conn = new NpgsqlConnection(mConnStr))
            {
                try
                {
                    conn.Open();
                    NpgsqlTransaction tx = conn.BeginTransaction();

                    using (NpgsqlCommand cmd = new NpgsqlCommand())
                    {
                        try
                        {
                            PrepareCommand(cmd, conn, tx, CommandType.Text, sql, cmdParams);

                            NpgsqlDataAdapter da = new NpgsqlDataAdapter();
                            da.SelectCommand = cmd;

                            DataSet ds = new DataSet();
                            da.Fill(ds);
                            tx.Commit();
                            cmd.Parameters.Clear();
                            return ds;
                        }
                        catch (NpgsqlException ex)
                        {
                            try
                            {
                                tx.Rollback();
                            }
                            catch (Exception exRoll)
                            {
                                AppLog.Error(exRoll.Message);
                                throw;
                            }
                            AppLog.Error(ex.Message);
                            throw;
                        }

                    }
                }
                catch (Exception ex)
                {
                    AppLog.Error(ex.Message);
                    throw;
                }
                finally
                {
                    if (conn != null)
                    {
                        conn.Close();
                    }
                }
            }
        }
        #endregion

        #endregion

        #region 通用内部私有函数

        /// <summary>
        /// 数据库执行的预处理函数，该函数主要包含了数据库命令的类型，链接，事务处理等功能
        /// </summary>
        /// <param name="cmd">数据库命令实体</param>
        /// <param name="conn">数据库连接</param>
        /// <param name="trans">数据库事务</param>
        /// <param name="cmdType">命令类型</param>
        /// <param name="cmdText">命令的文本</param>
        /// <param name="cmdParms">数据库命令参数数组</param>
        private static void PrepareCommand(NpgsqlCommand cmd, NpgsqlConnection conn, NpgsqlTransaction trans, CommandType cmdType, string cmdText, NpgsqlParameter[] cmdParms)
        {
            // Callers open the connection before this runs, so the Open here only matters when a
            // closed connection is passed.
            if (conn.State != ConnectionState.Open)
                conn.Open();
            cmd.Connection = conn;
            cmd.CommandText = cmdText;

            // The command is enlisted only when a transaction is given; every caller in this class
            // passes one.
            if (trans != null)
                cmd.Transaction = trans;
            cmd.CommandType = cmdType;

            // A null array means no parameters; each parameter object is attached to this command
            // until the caller clears the collection.
            if (cmdParms != null)
            {
                foreach (NpgsqlParameter parm in cmdParms)
                    cmd.Parameters.Add(parm);
            }
        }
        #endregion

        /// <summary>
        /// 测试数据库连接是否正常
        /// </summary>
        /// <returns>连接成功返回true，连接失败返回false</returns>
        public static bool TestConnectPostgreSQL()
        {
            bool b_Link = false;
            try
            {
                using (NpgsqlConnection conn = new NpgsqlConnection(mConnStr))
                {
                    // Any failure to open, including a bad or missing connection string, is caught
                    // below and gives false; the connection is closed again when the using block
                    // ends.
                    conn.Open();                
                    if (conn.State == ConnectionState.Open)
                        b_Link = true;
                }
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
                b_Link = false;
            }
            return b_Link;
        }

    }
}
