using CnasSynchronousCommon;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;

namespace CnasSynchronusDAL
{
    public static class SQLiteDAL
    {
        /// <summary>
        /// 连接字符串
        /// </summary>
        private static string connectionString = string.Empty;
        /// <summary>
        /// 配置数据库连接(有密码时才写入password)
        /// </summary>
        /// <param name="datasource"></param>
        /// <param name="password"></param>
        /// <param name="version"></param>
        public static void SetConnectionString(string datasource, string password, int version = 3)
        {
            // The password part is added only when the password is non-empty; for example the
            // datasource app.db with no password gives just Data Source=app.db.
            connectionString = string.IsNullOrEmpty(password) ? string.Format("Data Source={0}", datasource) : string.Format("Data Source={0};password={1}", datasource, password);
        }

        public static void SetConnectionString(string datasource)
        {
            // Takes a complete connection string as given and replaces whatever either overload
            // set before.
            connectionString = datasource;
        }
        #region 读取数据库表
        /// <summary>
        /// 读取表结构
        /// </summary>
        /// <param name="strViewName">视图名</param>
        /// <param name="strViewSql">视图Sql</param>
        /// <param name="strTableName">表名</param>
        /// <returns>表结构</returns>
        internal static DataTable ReadSQLiteTableStruct(string strViewName, string strViewSql, string strTableName)
        {
            DataTable dt = new DataTable();
            try
            {
                #region 处理返回结果
                string sql = "";
                // The view branch applies only when the requested name equals a non-blank view
                // name; because where 1=0 is appended as plain text, the view SQL must end where a
                // WHERE clause can follow.
                if (strViewName == strTableName && !string.IsNullOrWhiteSpace(strViewName))
                    sql = strViewSql + " where 1=0";
                else
                    sql = string.Format("SELECT * FROM [{0}] where 1=0", strTableName);
                // ExecuteQuery logs and rethrows, and this catch logs the message again before
                // returning the empty table.
                dt = ExecuteQuery(sql);
                #endregion
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            return dt;
        }
        #endregion
        #region 创建数据库
        /// <summary>
        /// 创建数据库
        /// </summary>
        /// <param name="dbName"></param>
        public static void CreateDB(string dbName)
        {
            // A null or empty name does nothing, and failures from CreateFile reach the caller
            // unchanged.
            if (!string.IsNullOrEmpty(dbName))
            {
                try
                {
                    SQLiteConnection.CreateFile(dbName);
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }
        #endregion

        #region 添加、修改、删除、批量操作
        /// <summary>
        /// 执行Sql返回影响函数 OK 通用方法
        /// </summary>
        /// <param name="sql">语句文本</param>
        /// <param name="parameters">语句参数</param>
        /// <returns></returns>
        public static int ExecuteNonQuery(string sql, params SQLiteParameter[] parameters)
        {
            int iRes = 0;
            using (SQLiteConnection conn = new SQLiteConnection(connectionString))
            {
                using (SQLiteCommand cmd = new SQLiteCommand(conn))
                {
                    try
                    {
                        conn.Open();
                        cmd.CommandText = sql;
                        // Through params, a call with no parameters passes an empty array, and
                        // only a non-empty array is attached to the command.
                        if (parameters.Length != 0)
                        {
                            cmd.Parameters.AddRange(parameters);
                        }

                        iRes = cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        AppLog.Error(ex.Message);
                        // The error is logged and then rethrown, so callers still see the failure
                        // and must handle it.
                        throw ex;
                    }
                }
            }
            return iRes;
        }
        /// <summary>
        /// 批量执行SQLiteCommand 批量SQLiteCommand、SQLiteParameter OK
        /// </summary>
        /// <param name="list"></param>
        public static void ExecuteNonQueryBatch(List<KeyValuePair<string, SQLiteParameter[]>> list)
        {
            using (SQLiteConnection conn = new SQLiteConnection(connectionString))
            {
                try
                {
                    conn.Open();
                }
                catch
                {
                    throw;
                }
                // All statements share one transaction: either all are committed together or, at
                // the first failure, the earlier ones are rolled back and the exception is
                // rethrown. An empty list commits an empty transaction.
                using (SQLiteTransaction tran = conn.BeginTransaction())
                {
                    using (SQLiteCommand cmd = new SQLiteCommand(conn))
                    {
                        try
                        {
                            foreach (var item in list)
                            {
                                cmd.CommandText = item.Key;
                                // The command object is reused, so the previous statement's
                                // parameters are cleared first; a null array means the statement
                                // runs without parameters.
                                cmd.Parameters.Clear();
                                if (item.Value != null)
                                {
                                    cmd.Parameters.AddRange(item.Value);
                                }
                                cmd.ExecuteNonQuery();
                            }

                            tran.Commit();
                        }
                        catch (Exception ex)
                        {
                            tran.Rollback();
                            AppLog.Error(ex.Message);
                            throw ex;
                        }
                    }
                }
            }
        }
        #endregion



        #region 执行查询
        /// <summary>
        /// 执行查询，返回第一行第一列的值。
        /// </summary>
        /// <param name="sql">sql语句</param>
        /// <param name="parameters">附属参数</param>
        /// <returns>第一行第一列的值</returns>
        public static object ExecuteScalar(string sql, params SQLiteParameter[] parameters)
        {
            using (SQLiteConnection conn = new SQLiteConnection(connectionString))
            {
                using (SQLiteCommand cmd = new SQLiteCommand(conn))
                {
                    try
                    {
                        conn.Open();
                        cmd.CommandText = sql;
                        if (parameters.Length != 0)
                        {
                            cmd.Parameters.AddRange(parameters);
                        }
                        // Returns the first column of the first row, which is null when the query
                        // yields no rows, so callers must check before converting.
                        return cmd.ExecuteScalar();
                    }
                    catch (Exception ex)
                    {
                        AppLog.Error(ex.Message);
                        throw ex;
                    }
                }
            }
        }

        /// <summary>
        /// 执行Sql查询返回Table 通用方法
        /// </summary>
        /// <param name="sql">查询Sql</param>
        /// <returns>查询结果</returns>
        public static DataTable ExecuteQuery(string sql, params SQLiteParameter[] parameters)
        {
            using (SQLiteConnection conn = new SQLiteConnection(connectionString))
            {
                // Fill opens and closes the connection itself, so no explicit Open is needed;
                // adding parameters happens outside the try, and errors there are not logged here.
                using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                {
                    if (parameters.Length != 0)
                    {
                        cmd.Parameters.AddRange(parameters);
                    }
                    SQLiteDataAdapter sda = new SQLiteDataAdapter(cmd);
                    DataTable dt = new DataTable();
                    try
                    {
                        sda.Fill(dt);
                    }
                    catch (Exception ex)
                    {
                        AppLog.Error(ex.Message);
                        throw ex;
                    }
                    return dt;
                }
            }
        }
        /// <summary>
        /// 执行查询，返回本次查询的记录集（SQLiteDataReader对象）。
        /// </summary>
        /// <param name="sql">sql语句</param>
        /// <param name="parameters">附属参数</param>
        /// <returns>记录集（SQLiteDataReader对象）</returns>
        public static SQLiteDataReader ExecuteReader(string sql, params SQLiteParameter[] parameters)
        {
            // The connection is not disposed here: CommandBehavior.CloseConnection closes it when
            // the reader closes, so the caller owns the reader and must dispose it to release the
            // connection.
            SQLiteConnection conn = new SQLiteConnection(connectionString);
            SQLiteCommand cmd = new SQLiteCommand(sql, conn);
            try
            {
                if (parameters.Length != 0)
                {
                    cmd.Parameters.AddRange(parameters);
                }
                conn.Open();
                return cmd.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (Exception ex)
            {
                // No reader exists on this path to close the connection, so it is closed here
                // before rethrowing.
                conn.Close();
                AppLog.Error(ex.Message);
                throw ex;
            }
        }
        #endregion

        #region 数据库关联处理
        /// <summary>
        /// 获取当前数据库的链接的表
        /// </summary>
        /// <returns></returns>
        public static DataTable GetSchema()
        {
            using (SQLiteConnection conn = new SQLiteConnection(connectionString))
            {
                try
                {
                    conn.Open();
                    // The TABLES schema collection gives one row per table of the connected
                    // database.
                    return conn.GetSchema("TABLES");
                }
                catch (Exception ex)
                {
                    AppLog.Error(ex.Message);
                    throw ex;
                }
            }
        }
        #endregion


        #region 读取sqlite的全部表
        /// <summary>
        /// 读取全部表和视图的结构
        /// </summary>
        /// <returns>表名与表结构</returns>
        public static Dictionary<string, DataTable> ReadSQLiteTables()
        {
            Dictionary<string, DataTable> dicSQLiteTable = new Dictionary<string, DataTable>();
            try
            {
                string sql = "";
                // Each sqlite_master row has the object type in column 0 and its name in column 1;
                // the type check below skips indexes and triggers.
                DataTable dt = ExecuteQuery("select * from sqlite_master;");
                foreach (DataRow dataRow in dt.Rows)
                {
                    string strType = dataRow[0].ToString();
                    if (strType.ToLower() == "table" || strType.ToLower() == "view")
                    {
                        string strTableName = dataRow[1].ToString();
                        // Each table or view gets its own query with where 1=0, so only the column
                        // names and types are loaded.
                        sql = string.Format("SELECT * FROM [{0}] where 1=0", strTableName);
                        // Names are stored upper-cased; a clash makes Add throw, and the catch
                        // returns the entries collected so far.
                        dicSQLiteTable.Add(strTableName.ToUpper(), ExecuteQuery(sql));
                    }
                }

            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            return dicSQLiteTable;

        }
        #endregion

        #region 按日期读取相应数据表数据
        /// <summary>
        /// 按日期读取数据 - - 自动SQL - 视图 - 系统常量 - 特殊日期格式
        /// </summary>
        /// <param name="strViewName"></param>
        /// <param name="strViewSql"></param>
        /// <param name="strTableName"></param>
        /// <param name="strDateColumn"></param>
        /// <param name="strDate"></param>
        /// <returns></returns>
        public static DataTable ReadSQLiteTablesByDate(string strViewName, string strViewSql, string strTableName, string strDateColumn, string strDate)
        {
            DataTable dtRes = new DataTable();
            try
            {
                #region 处理返回结果
                string sql = "";
                // The cutoff is written as yyyy-MM-dd HH:mm:ss text and compared with > inside
                // SQLite, so the stored values are expected in the same sortable text form, and
                // rows equal to the cutoff are left out. As with the structure read, the view SQL
                // must accept an appended WHERE clause.
                if (strViewName == strTableName && !string.IsNullOrWhiteSpace(strViewName))
                    sql = strViewSql + string.Format(" where {0}>'{1}'", strDateColumn, Convert.ToDateTime(strDate).ToString("yyyy-MM-dd HH:mm:ss"));
                else
                    sql = string.Format("SELECT * FROM [{0}] where {1}>'{2}'", strTableName, strDateColumn, Convert.ToDateTime(strDate).ToString("yyyy-MM-dd HH:mm:ss"));
                DataTable dtTable = ExecuteQuery(sql);
                Dictionary<string, string> DictSpecialField = new Dictionary<string, string>();
                DictSpecialField = GetSpecialOperaField(strTableName);
                // With no date-like columns the query result is returned as it is, keeping the
                // original column types.
                if (DictSpecialField.Count > 0)
                    dtRes = DateAndTimeTypeOpera(dtTable, DictSpecialField);
                else
                    dtRes = dtTable;
                #endregion
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
                // Unlike the other readers here, this one rethrows after logging, including when
                // Convert.ToDateTime rejects strDate.
                throw ex;
            }
            return dtRes;
        }
        /// <summary>
        /// 获取各表的特殊字段
        /// </summary>
        /// <param name="strTableName"></param>
        /// <returns></returns>
        private static Dictionary<string, string> GetSpecialOperaField(string strTableName)
        {
            Dictionary<string, string> dictSpecialFieldAndType = new Dictionary<string, string>();
            DataTable dtTableType = new DataTable();
            try
            {
                string strSql = string.Format("PRAGMA table_info({0});", strTableName);
                dtTableType = ExecuteQuery(strSql);
                foreach (DataRow dataRow in dtTableType.Rows)
                {
                    if (dataRow["Type"].ToString().ToLower() == "date" || dataRow["Type"].ToString().ToLower() == "time" || dataRow["Type"].ToString().ToLower() == "datetime")
                    {
                        dictSpecialFieldAndType.Add(dataRow["name"].ToString(), dataRow["Type"].ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure only shrinks the result: an empty dictionary means no column is
                // reformatted.
                AppLog.Error(ex.Message);
            }
            return dictSpecialFieldAndType;
        }
        /// <summary>
        /// 处理 date 和 time 格式
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="DictSpecialField"></param>
        /// <returns></returns>
        private static DataTable DateAndTimeTypeOpera(DataTable dt, Dictionary<string, string> DictSpecialField)
        {
            // Rebuilds the table with the same column names, turning each listed date-like column
            // into a string column and copying the other columns with their types.
            DataTable dtRes = new DataTable();

            foreach (DataColumn col in dt.Columns)  //操作结构
            {
                if (DictSpecialField.ContainsKey(col.ColumnName))
                {
                    string strType = DictSpecialField[col.ColumnName];
                    switch (strType.ToUpper())
                    {
                        case "DATE":
                        case "TIME":
                        case "DATETIME":
                            dtRes.Columns.Add(col.ColumnName, typeof(string));
                            break;
                        default:
                            dtRes.Columns.Add(col.ColumnName, col.DataType);
                            break;
                    }

                }
                else
                {
                    dtRes.Columns.Add(col.ColumnName, col.DataType);
                }

            }
            foreach (DataRow dataRow in dt.Rows)   //操作值
            {
                DataRow newRow = dtRes.NewRow();
                foreach (DataColumn col in dtRes.Columns)
                {
                    if (!DictSpecialField.ContainsKey(col.ColumnName))
                        newRow[col.ColumnName] = dataRow[col.ColumnName];
                    else
                    {
                        // Worked values: a DATE cell becomes yyyy-MM-dd, and a TIME cell becomes
                        // HH:mm:ss with its date part dropped. A DATETIME cell at 00:00:00 loses
                        // its time, while one at 08:30:00 keeps it as yyyy-MM-dd HH:mm:ss.
                        switch (DictSpecialField[col.ColumnName].ToUpper())
                        {
                            case "DATE":
                                // Null or empty cells are skipped, so the new row keeps DBNull; a
                                // non-empty value that Convert.ToDateTime cannot read throws to
                                // the caller.
                                if (dataRow[col.ColumnName] != null && dataRow[col.ColumnName].ToString() != "")
                                    newRow[col.ColumnName] = Convert.ToDateTime(dataRow[col.ColumnName]).ToString("yyyy-MM-dd");
                                break;
                            case "TIME":
                                if (dataRow[col.ColumnName] != null && dataRow[col.ColumnName].ToString() != "")
                                    newRow[col.ColumnName] = Convert.ToDateTime(dataRow[col.ColumnName]).ToString("HH:mm:ss");
                                break;
                            case "DATETIME":
                                if (dataRow[col.ColumnName] != null && dataRow[col.ColumnName].ToString() != "")
                                {
                                    string strTime = Convert.ToDateTime(dataRow[col.ColumnName]).ToString("HH:mm:ss");
                                    if (strTime == "00:00:00")
                                        newRow[col.ColumnName] = Convert.ToDateTime(dataRow[col.ColumnName]).ToString("yyyy-MM-dd");
                                    else
                                        newRow[col.ColumnName] = Convert.ToDateTime(dataRow[col.ColumnName]).ToString("yyyy-MM-dd HH:mm:ss");

                                }
                                break;
                            default:
                                newRow[col.ColumnName] = dataRow[col.ColumnName];
                                break;
                        }
                    }

                }
                dtRes.Rows.Add(newRow);
            }
            return dtRes;
        }
        #endregion
    }
}
