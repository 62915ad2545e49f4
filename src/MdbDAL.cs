/*
 * Reads Microsoft Access databases through OLE DB. It can list table layouts as empty DataTables,
 * read a whole table, or read the rows whose date column is later than a given value, with date
 * values turned into text. Each public method builds its own connection string. It uses the Jet
 * 4.0 provider, or ACE 12.0 when the version argument is non-blank and not "0".
 * ReadAccessTablesByDate gets a column layout from ReadAccessTableStruct, fills it row by row from
 * a data reader, and then reformats it with DateAndTimeTypeOpera. Errors are logged through AppLog
 * and swallowed, so callers get empty or partial results rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using CnasSynchronousCommon;
using CnasSynchrousModel;

namespace CnasSynchronusDAL
{
    /// <summary>
    /// c操作access数据库
    /// </summary>
    public static class MdbDAL
    {
        /// <summary>
        /// 读取access所有表结构
        /// </summary>
        /// <param name="strPath">数据源路径</param>
        /// <param name="strPwd">密码</param>
        /// <param name="strAccessVersion">Access版本号 0 或 空=2003  1=2007及以上</param>
        public static Dictionary<string, DataTable> ReadAccessTables(string strPath, string strPwd, string strAccessVersion)
        {
            // The dictionary is created outside the try, so when a later table fails, the tables
            // already added are still returned.
            Dictionary<string, DataTable> dictTable = new Dictionary<string, DataTable>();
            try
            {
                string strConn = $"Provider=Microsoft.Jet.OLEDB.4.0;Data Source={strPath};Persist Security Info=False;Jet OLEDB:Database Password={strPwd}";
                // Provider choice: a version of "1" selects ACE 12.0, while null, blank or "0"
                // keep Jet 4.0.
                if (!string.IsNullOrWhiteSpace(strAccessVersion) && strAccessVersion != "0")
                    strConn = $"Provider=Microsoft.ACE.OLEDB.12.0;Data Source={strPath};Persist Security Info=False;Jet OLEDB:Database Password={strPwd}";

                using (OleDbConnection oleConn = new OleDbConnection(strConn))
                {
                    oleConn.Open();
                    // The fourth restriction is TABLE_TYPE, so the schema rows list only user
                    // tables, not views or system tables.
                    DataTable dtTable = oleConn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "Table" });
                    OleDbDataAdapter da = null;
                    string strSql = string.Empty;
                    foreach (DataRow r in dtTable.Rows)
                    {
                        // Column 2 of the OLE DB tables schema row is TABLE_NAME.
                        string strTableName = r[2].ToString();
                        // The always-false condition returns no rows, but Fill still creates the
                        // typed columns, so only the structure is loaded.
                        strSql = $"SELECT * FROM [{strTableName}] where 1=0";
                        da = new OleDbDataAdapter(strSql, strConn);
                        DataSet ds = new DataSet();
                        da.Fill(ds);
                        // Keys are upper-cased, so callers must look tables up by their
                        // upper-cased name.
                        dictTable.Add(strTableName.ToUpper(), ds.Tables[0]);
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged and nothing is rethrown, so a bad path or password
                // yields an empty dictionary.
                AppLog.Error(ex.Message);
            }
            return dictTable;
        }


        /// <summary>
        /// 读取access表或视图结构
        /// </summary>
        /// <param name="strPath">数据源路径</param>
        /// <param name="strPwd">密码</param>
        /// <param name="strAccessVersion">Access版本号 0 或 空=2003  1=2007及以上</param>
        /// <param name="strViewName">视图名称</param>
        /// <param name="strViewSQL">视图信息</param>
        internal static DataTable ReadAccessTableStruct(string strPath, string strPwd, string strAccessVersion, string strViewName, string strViewSQL, string strTableName)
        {
            DataTable dt = new DataTable();
            try
            {
                string strConn = $"Provider=Microsoft.Jet.OLEDB.4.0;Data Source={strPath};Persist Security Info=False;Jet OLEDB:Database Password={strPwd}";
                if (!string.IsNullOrWhiteSpace(strAccessVersion) && strAccessVersion != "0")
                    strConn = $"Provider=Microsoft.ACE.OLEDB.12.0;Data Source={strPath};Persist Security Info=False;Jet OLEDB:Database Password={strPwd}";

                using (OleDbConnection oleConn = new OleDbConnection(strConn))
                {
                    oleConn.Open();
                    string strSql = string.Empty;
                    OleDbDataAdapter da = null;
                    // View mode applies only when a non-blank view name equals the table name. The
                    // view SQL is then made to return no rows. For example, "SELECT a FROM t WHERE
                    // b>1" becomes "SELECT a FROM t WHERE b>1 and 1=0", and SQL without WHERE gets
                    // " where 1=0". The WHERE test is case-insensitive through ToUpper.
                    if (strViewName == strTableName && !string.IsNullOrWhiteSpace(strViewName))
                    {
                        if (strViewSQL.ToUpper().Contains("WHERE"))
                            strSql = strViewSQL + " and 1=0";
                        else
                            strSql = strViewSQL + " where 1=0";
                    }
                    else
                        strSql = $"select * from [{strTableName}] where 1=0";
                    da = new OleDbDataAdapter(strSql, strConn);
                    DataSet ds = new DataSet();
                    da.Fill(ds);
                    // On any failure dt stays the empty table created above, so the caller gets a
                    // table with no columns.
                    dt = ds.Tables[0];
                }
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            return dt;
        }

        /// <summary>
        /// Returns the rows whose date column is later than strDate, reformatted by
        /// DateAndTimeTypeOpera. Table mode reads only rows with a non-null date column, while view
        /// mode runs the view SQL unchanged. In both cases the date comparison itself is done here
        /// in C#, not in SQL.
        /// </summary>
        public static DataTable ReadAccessTablesByDate(string strPath, string strPwd, string strTableName, string strDateColumn, string strDate, string strAccessVersion, string strSpecialDateFormat, string strViewName, string strViewSQL)
        {
            DataTable dt = new DataTable();
            try
            {
                AppLog.Info("开始执行");
                string strConn = $"Provider=Microsoft.Jet.OLEDB.4.0;Data Source={strPath};Persist Security Info=False;Jet OLEDB:Database Password={strPwd}";
                if (!string.IsNullOrWhiteSpace(strAccessVersion) && strAccessVersion != "0")
                    strConn = $"Provider=Microsoft.ACE.OLEDB.12.0;Data Source={strPath};Persist Security Info=False;Jet OLEDB:Database Password={strPwd}";
                string strSql = string.Empty;
                if (strViewName == strTableName && !string.IsNullOrWhiteSpace(strViewName))
                    strSql = strViewSQL;
                else
                    strSql = $"select * from [{strTableName}] where {strDateColumn} is not null";
                using (OleDbConnection oleConn = new OleDbConnection(strConn))
                {
                    oleConn.Open();
                    // The empty layout table doubles as the result buffer. Its column order must
                    // match the reader's, because values are copied by ordinal i. Both come from
                    // the same table or the same view SQL.
                    DataTable dtAccess = ReadAccessTableStruct(strPath, strPwd, strAccessVersion, strViewName, strViewSQL, strTableName);
                    OleDbCommand cmd = new OleDbCommand(strSql, oleConn);
                    OleDbDataReader dataReader = cmd.ExecuteReader();
                    DateTime dtTime = DateTime.Now;
                    bool bIfNeeded = true;
                    while (dataReader.Read())
                    {
                        // Reset for each record; any column below can clear it to drop the row.
                        bIfNeeded = true;
                        DataRow nRow = dtAccess.NewRow();
                        for (int i = 0; i < dtAccess.Columns.Count; i++)
                        {
                            string strColumn = dtAccess.Columns[i].ColumnName;
                            object strValue = null;
                            try
                            {
                                // A value that cannot be read drops the whole row rather than
                                // aborting the read.
                                strValue = dataReader.GetValue(i);
                            }
                            catch (Exception ex)
                            {
                                AppLog.Error("读取数据行时发生错误，无法正常读取，错误提示：" + ex.Message);
                                bIfNeeded = false;
                                break;
                            }
                            // The date column is matched case-insensitively by name.
                            if (strColumn.ToLower() == strDateColumn.ToLower())
                            {
                                // General parsing with the current culture is tried first and the
                                // special format second. The comparison is strictly greater, so a
                                // row exactly at strDate is excluded. An unparsable strDate makes
                                // Convert.ToDateTime throw, which sends control to the outer catch
                                // and returns an empty table.
                                if (DateTime.TryParse(strValue.ToString(), out dtTime))
                                {
                                    if (dtTime > Convert.ToDateTime(strDate))
                                    {
                                        nRow[i] = strValue;
                                    }
                                    else
                                    {
                                        bIfNeeded = false;
                                    }
                                }
                                else if (IfSepcialDateFormat(strValue.ToString(), strSpecialDateFormat, ref dtTime))
                                {
                                    if (dtTime > Convert.ToDateTime(strDate))
                                    {
                                        nRow[i] = strValue;
                                    }
                                    else
                                    {
                                        bIfNeeded = false;
                                    }
                                }
                                else
                                    bIfNeeded = false;
                            }
                            else
                            {
                                // Non-date columns are copied as read, by position.
                                nRow[i] = strValue;
                            }
                            if (!bIfNeeded)
                            {
                                break;
                            }
                        }
                        if (bIfNeeded)
                        {
                            // Kept rows accumulate in the layout table itself, which becomes the
                            // data passed to DateAndTimeTypeOpera.
                            dtAccess.Rows.Add(nRow);
                        }
                        nRow = null;
                    }
                    //关闭dataReader
                    dataReader.Close();
                    AppLog.Info("ReadAccessTablesByDate执行的参数：" + strDate + "," + strSql);
                    AppLog.Info("ReadAccessTablesByDate读取到的数据行数：" + dtAccess.Rows.Count);
                    // The reformat also re-parses the date column. This succeeds for every kept
                    // row, because each one passed a parse above.
                    dt = DateAndTimeTypeOpera(dtAccess, strDateColumn, strSpecialDateFormat);
                    AppLog.Info("结束执行");
                }
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            return dt;
        }
        /// <summary>
        /// Sets dtTime and returns true when strValue matches strSpecialDateFormat exactly under
        /// the zh-CN culture. On failure, including a null format, dtTime keeps its previous value,
        /// the error is logged, and it returns false.
        /// </summary>
        private static bool IfSepcialDateFormat(string strValue, string strSpecialDateFormat, ref DateTime dtTime)
        {
            bool bIsDate = true;
            try
            {
                dtTime = DateTime.ParseExact(strValue, strSpecialDateFormat, new System.Globalization.CultureInfo("zh-CN", true));
            }
            catch (Exception ex)
            {
                bIsDate = false;
                AppLog.Error(ex.Message);
            }
            return bIsDate;
        }

        /// <summary>
        /// 读取access具体数据表
        /// </summary>
        /// <param name="strPath">数据源路径</param>
        /// <param name="strPwd">密码</param>
        /// <param name="strTableName"></param>
        public static DataTable ReadAccessTablesByTableName(string strPath, string strUser, string strPwd, string strTableName, string strAccessVersion)
        {
            DataSet ds = new DataSet();
            try
            {
                string strConn = $"Provider=Microsoft.Jet.OLEDB.4.0;Data Source={strPath};Persist Security Info=False;Jet OLEDB:Database Password={strPwd}";
                if (!string.IsNullOrWhiteSpace(strAccessVersion) && strAccessVersion != "0")
                    strConn = $"Provider=Microsoft.ACE.OLEDB.12.0;Data Source={strPath};Persist Security Info=False;Jet OLEDB:Database Password={strPwd}";

                using (OleDbConnection oleConn = new OleDbConnection(strConn))
                {
                    oleConn.Open();
                    DataTable dtTable = oleConn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "Table" });
                    OleDbDataAdapter da = null;
                    string strSql = string.Empty;
                    strSql = $"SELECT * FROM [{strTableName}]";
                    da = new OleDbDataAdapter(strSql, strConn);
                    da.Fill(ds);
                }
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            // Without a successful Fill the DataSet has no tables, hence the fallback.
            return ds.Tables.Count > 0 ? ds.Tables[0] : new DataTable();
        }
        ///  <summary>
        /// 将类型为date的时间部分去除
        ///  </summary>
        ///  <param name="dt"></param>
        ///  <returns></returns>
        private static DataTable DateAndTimeTypeOpera(DataTable dt, string strDateColumn, string strSpecialDateFormat)
        {
            DataTable newTable = new DataTable();

            List<string> timeColumn = new List<string>();
            foreach (DataColumn dr in dt.Columns)
            {
                // Type.ToString gives the full name, "System.DateTime", which the upper-cased
                // switch matches.
                string strType = dr.DataType.ToString();
                switch (strType.ToUpper())
                {
                    case "SYSTEM.DATETIME":
                        newTable.Columns.Add(dr.ColumnName, typeof(string));
                        timeColumn.Add(dr.ColumnName);
                        break;
                    default:
                        newTable.Columns.Add(dr.ColumnName, dr.DataType);
                        break;
                }
            }
            foreach (DataRow dr in dt.Rows)
            {
                DataRow row = newTable.NewRow();
                foreach (DataColumn dc in newTable.Columns)
                {
                    if (timeColumn.Contains(dc.ColumnName))
                    {
                        // A DBNull cell prints as empty text, so it is skipped and stays DBNull in
                        // the new row.
                        if (dr[dc.ColumnName] != null && dr[dc.ColumnName].ToString() != "")
                        {
                            DateTime timeValue = Convert.ToDateTime(dr[dc.ColumnName]);
                            string strTime = timeValue.ToString("HH:mm:ss");
                            // Values on or before the cutoff are treated as a time of day only,
                            // because Access keeps time-only values on its base date, which falls
                            // before this cutoff. Only "HH:mm:ss" is written.
                            if (timeValue <= Convert.ToDateTime("1900-01-02"))
                            {
                                row[dc.ColumnName] = strTime;
                                continue;
                            }
                            // A value at midnight is written as "yyyy-MM-dd" alone. Otherwise the
                            // time is kept, for example "yyyy-MM-dd 14:05:00".
                            if (strTime == "00:00:00")
                                row[dc.ColumnName] = Convert.ToDateTime(dr[dc.ColumnName]).ToString("yyyy-MM-dd");
                            else
                                row[dc.ColumnName] = Convert.ToDateTime(dr[dc.ColumnName]).ToString("yyyy-MM-dd HH:mm:ss");
                        }
                    }
                    else
                    {
                        // This branch handles a date column stored as a non-DateTime type, such as
                        // text. If general parsing accepts the text, it is copied unchanged.
                        // Otherwise the text is parsed with the special format and rewritten in
                        // the same midnight or full pattern as above.
                        if (dc.ColumnName.ToLower() == strDateColumn.ToLower())
                        {
                            if (DateTime.TryParse(dr[dc.ColumnName].ToString(), out _))
                            {
                                row[dc.ColumnName] = dr[dc.ColumnName].ToString();

                            }
                            else
                            {
                                // ParseExact throws when the text does not match. Rows that reach
                                // here already passed the same parse in ReadAccessTablesByDate.
                                DateTime time = DateTime.ParseExact(dr[dc.ColumnName].ToString(), strSpecialDateFormat, new System.Globalization.CultureInfo("zh-CN", true));
                                if (time.ToString("HH:mm:ss") == "00:00:00")
                                    row[dc.ColumnName] = time.ToString("yyyy-MM-dd");
                                else
                                    row[dc.ColumnName] = time.ToString("yyyy-MM-dd HH:mm:ss");
                            }
                        }
                        else
                        {
                            // Every other column is copied unchanged.
                            row[dc.ColumnName] = dr[dc.ColumnName];
                        }
                    }
                }
                newTable.Rows.Add(row);
            }
            return newTable;
        }
    }
}
