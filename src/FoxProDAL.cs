/*
 * Reads Visual FoxPro .DBF tables through the VFPOLEDB OLE DB provider and returns them as
 * DataTables, either empty to describe structure or filled with rows. Each reader builds the same
 * connection string from the path and password, runs SELECT statements through OleDbDataAdapter
 * and, in three of them, optionally passes the result through the "comcat" special method. The
 * date reader also keeps only rows later than a cutoff, parsing each date with a general parse
 * first and an exact custom format second, and then rewrites DateTime columns as text. Errors are
 * logged and swallowed, so callers get an empty or partial result instead of an exception.
 */
using CnasSynchrousModel;
using CnasSynchronousCommon;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;

namespace CnasSynchronusDAL
{
    /// <summary>
    /// Sql/访问 操作
    /// </summary>
    public static class FoxProDAL
    {
        #region 公共操作
        /// <summary>
        /// 读取.DBF数据
        /// </summary>
        /// <param name="t">FoxPro打开参数</param>
        /// <returns>DataTable</returns>
        public static Dictionary<string,DataTable> ReadFoxProTables(FoxProOpenParams t)
        {
            Dictionary<string, DataTable> resTableDic = new Dictionary<string, DataTable>();
            try
            {
                // The user id is fixed to admin; only the path and the password come from the open
                // parameters.
                string strCon = string.Format("provider=VFPOLEDB.1;Source Type=DBF;data source={0};user id=admin;password={1}", t.StrPath, t.StrPwd);
                using (OleDbConnection conn_CC = new OleDbConnection(strCon))
                {
                    conn_CC.Open();
                    // The restriction array keeps schema rows whose type is "Table", which leaves
                    // views and system entries out; column 2 of each schema row holds the table
                    // name.
                    DataTable tables = conn_CC.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "Table" });
                    string sql = "";
                    OleDbDataAdapter da = null;
                    foreach (DataRow row in tables.Rows)
                    {
                        string strTableName = row[2].ToString();
                        // where 1=0 matches no rows, so Fill gives an empty table that still
                        // carries every column name and type.
                        sql = string.Format("SELECT * FROM [{0}] where 1=0", strTableName);
                        // The adapter gets the connection string rather than conn_CC, so it opens
                        // and closes its own connection for each table while conn_CC stays open
                        // for the schema.
                        da = new OleDbDataAdapter(sql, strCon);
                        DataSet ds = new DataSet();
                        da.Fill(ds);
                        DataTable dt = ds.Tables[0];

                        if (!string.IsNullOrWhiteSpace(t.specialMethod.Method))
                        {
                            // The method name is lowercased, so "COMCAT" or "Comcat" also match,
                            // and any other non-blank name leaves the table unchanged; a null
                            // specialMethod throws here and the catch ends the whole read.
                            switch (t.specialMethod.Method.ToLower())
                            {
                                case "comcat":
                                    dt = FoxProSpecialDtMethod.FoxProSpecialDtMethodForComcat(dt, t.specialMethod.Value);
                                    break;
                                default:
                                    break;
                            }
                        }
                        // Keys are upper-cased, so two tables whose names differ only in case make
                        // Add throw, and the catch then returns the tables gathered up to that
                        // point.
                        resTableDic.Add(strTableName.ToUpper(), dt);
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            return resTableDic;
        }

        /// <summary>
        /// The same structure read for the single table u.TableName; on failure the result is the
        /// empty table created first, unless the comcat step already replaced it.
        /// </summary>
        internal static DataTable ReadFoxProTableStruct(FoxProOpenParams t, ConditionParams u)
        {
            DataTable resTableDic = new DataTable();
            try
            {
                string strCon = string.Format("provider=VFPOLEDB.1;Source Type=DBF;data source={0};user id=admin;password={1}", t.StrPath, t.StrPwd);
                using (OleDbConnection conn_CC = new OleDbConnection(strCon))
                {
                    conn_CC.Open();
                    string sql = "";
                    OleDbDataAdapter da = null;
                    sql = string.Format("SELECT * FROM [{0}] where 1=0", u.TableName);
                    da = new OleDbDataAdapter(sql, strCon);
                    DataSet ds = new DataSet();
                    da.Fill(ds);
                    resTableDic = ds.Tables[0];

                    if (!string.IsNullOrWhiteSpace(t.specialMethod.Method))
                    {
                        switch (t.specialMethod.Method.ToLower())
                        {
                            case "comcat":
                                resTableDic = FoxProSpecialDtMethod.FoxProSpecialDtMethodForComcat(resTableDic, t.specialMethod.Value);
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            return resTableDic;
        }
        /// <summary>
        /// 读取.DBF数据 By Date
        /// </summary>
        /// <param name="t">FoxPro打开参数</param>
        /// <param name="u">查询条件</param>
        /// <returns>DataTable</returns>
        public static DataTable ReadFoxProTablesByDate(FoxProOpenParams t, ConditionParams u)
        {
            DataTable dt = new DataTable();
            try
            {
                string strCon = string.Format("provider=VFPOLEDB.1;Source Type=DBF;data source={0};user id=admin;password={1}", t.StrPath, t.StrPwd);
                using (OleDbConnection conn_CC = new OleDbConnection(strCon))
                {
                    conn_CC.Open();
                    DataTable tables = conn_CC.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "Table" });
                    string sql = "";
                    OleDbDataAdapter da = null;
                    // The view SQL replaces the table query whenever both the view name and the
                    // SQL are non-blank, whatever u.TableName holds, whereas
                    // ReadFoxProTablesByTableName also requires the two names to match.
                    if (!string.IsNullOrWhiteSpace(t.autosql.FoxProViewName)&& !string.IsNullOrWhiteSpace(t.autosql.FoxProViewSql))
                        sql = t.autosql.FoxProViewSql;
                    else
                        sql = string.Format("select * from [{0}]", u.TableName);
                    da = new OleDbDataAdapter(sql, strCon);
                    DataSet ds = new DataSet();
                    da.Fill(ds);
                    dt = ds.Tables[0];
                    //有特殊处理COMCAT 的传参
                    if (!string.IsNullOrWhiteSpace(t.specialMethod.Method))
                    {
                        switch (t.specialMethod.Method.ToLower())
                        {
                            case "comcat":
                                dt = FoxProSpecialDtMethod.FoxProSpecialDtMethodForComcat(ds.Tables[0], t.specialMethod.Value);
                                break;
                            default:
                                break;
                        }
                    }
                    //按日期筛选
                    DataTable resTable = dt.Clone();
                    DateTime dtValue = DateTime.Now;
                    // Filtering runs in memory after the whole table is read. A row is kept only
                    // if its date column parses and is strictly later than u.DateValue, so rows
                    // equal to the cutoff and rows that fail both parses are dropped.
                    foreach (DataRow dataRow in dt.Rows)
                    {
                        // TryParse uses the current culture; only when it fails is the exact
                        // t.timeFormat tried, and that path logs an error for every value it
                        // cannot parse.
                        if (DateTime.TryParse(dataRow[u.DateColumn].ToString(),out dtValue))
                        {
                            // u.DateValue is converted again for each parsed row; if it is not a
                            // valid date this throws and the catch returns an empty table.
                            if (dtValue > Convert.ToDateTime(u.DateValue))
                            {
                                DataRow newRow = resTable.NewRow();
                                newRow.ItemArray = dataRow.ItemArray;
                                resTable.Rows.Add(newRow);
                            }
                        }
                        else if (IfSepcialDateFormat(dataRow[u.DateColumn].ToString(),t.timeFormat,ref dtValue))
                        {
                            if (dtValue > Convert.ToDateTime(u.DateValue))
                            {
                                DataRow newRow = resTable.NewRow();
                                newRow.ItemArray = dataRow.ItemArray;
                                resTable.Rows.Add(newRow);
                            }
                        }
                    }

                    // Date columns are turned into text only after filtering, so the returned
                    // table has string date columns although the filter compared real DateTime
                    // values.
                    dt = DateAndTimeTypeOpera(resTable);
                }
            }
            catch (Exception ex)
            {
                dt = new DataTable();
                AppLog.Error(ex.Message);
            }
            return dt;
        }

        /// <summary>
        /// 判断特殊时间格式
        /// </summary>
        /// <param name="strValue"></param>
        /// <param name="strTimeFormat"></param>
        /// <returns></returns>
        public static bool IfSepcialDateFormat(string strValue,string strTimeFormat, ref DateTime dtTime)
        {
            // Starts true and is cleared only by an exception, so true means ParseExact succeeded;
            // on failure dtTime keeps the value it came in with. A null or empty format also
            // throws and gives false.
            bool blRes = true;
            try
            {
                // The value is trimmed first and read with zh-CN rules; for example the format
                // yyyyMMddHHmmss accepts a 14-digit value that has surrounding spaces.
                dtTime = DateTime.ParseExact((strValue.Trim()), strTimeFormat, new System.Globalization.CultureInfo("zh-CN", true));
            }
            catch (Exception ex)
            {
                blRes=false;
                AppLog.Error(ex.Message);
            }
            return blRes;
        }

        /// <summary>
        /// 读取.DBF的指定表名的数据
        /// </summary>
        /// <param name="strPath"></param>
        /// <param name="strUser"></param>
        /// <param name="strPwd"></param>
        /// <param name="strViewName"></param>
        /// <param name="strViewSql"></param>
        /// <param name="strTableName"></param>
        /// <returns></returns>
        public static DataTable ReadFoxProTablesByTableName(string strPath,string strUser,string strPwd,string strViewName, string strViewSql, string strTableName)
        {
            DataSet ds = new DataSet();
            try
            {
                string strCon = string.Format("provider=VFPOLEDB.1;Source Type=DBF;data source={0};user id=admin;password={1}", strPath, strPwd);
                using (OleDbConnection conn_CC = new OleDbConnection(strCon))
                {
                    conn_CC.Open();
                    DataTable tables = conn_CC.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "Table" });
                    string sql = "";
                    OleDbDataAdapter da = null;
                    // The view SQL runs only when the requested name equals a non-blank view name;
                    // otherwise all columns of the named table are read.
                    if (strViewName == strTableName && !string.IsNullOrWhiteSpace(strViewName))
                        sql = strViewSql;
                    else
                        sql = string.Format("SELECT * FROM [{0}]", strTableName);
                    da = new OleDbDataAdapter(sql, strCon);
                    da.Fill(ds);
                }
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            // If the connection or the query failed, ds holds no table and an empty DataTable is
            // returned instead.
            return ds.Tables.Count > 0 ? ds.Tables[0] : new DataTable();
        }

        /// <summary>
        /// Copies only column names into a new table, redeclaring every System.DateTime column as
        /// string and keeping the type of all others. Example: a value at exactly 00:00:00 becomes
        /// yyyy-MM-dd text, while one at 13:45:10 becomes yyyy-MM-dd HH:mm:ss.
        /// </summary>
        private static DataTable DateAndTimeTypeOpera(DataTable dt)
        {
            DataTable dtRes = new DataTable();
            List<string> specialColumns = new List<string>();
            foreach (DataColumn col in dt.Columns)  //操作结构
            {
                string strType = col.DataType.ToString();
                switch (strType.ToUpper())
                {
                    case "SYSTEM.DATETIME":
                        dtRes.Columns.Add(col.ColumnName, typeof(string));
                        specialColumns.Add(col.ColumnName);
                        break;
                    default:
                        dtRes.Columns.Add(col.ColumnName, col.DataType);
                        break;
                }
            }
            foreach (DataRow dataRow in dt.Rows)   //操作值
            {
                DataRow newRow = dtRes.NewRow();
                foreach (DataColumn col in dtRes.Columns)
                {
                    if (specialColumns.Contains(col.ColumnName))
                    {
                        // DBNull turns into an empty string, so null dates are skipped and the new
                        // cell stays DBNull.
                        if (dataRow[col.ColumnName] != null && dataRow[col.ColumnName].ToString() != "")
                        {
                            string strTime = Convert.ToDateTime(dataRow[col.ColumnName]).ToString("HH:mm:ss");
                            if (strTime == "00:00:00")
                                newRow[col.ColumnName] = Convert.ToDateTime(dataRow[col.ColumnName]).ToString("yyyy-MM-dd");
                            else
                                newRow[col.ColumnName] = Convert.ToDateTime(dataRow[col.ColumnName]).ToString("yyyy-MM-dd HH:mm:ss");

                        }
                    }
                    else
                    {
                        newRow[col.ColumnName] = dataRow[col.ColumnName];
                    }

                }
                dtRes.Rows.Add(newRow);
            }
            return dtRes;
        }
        #endregion
    }
}
