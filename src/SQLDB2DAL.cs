/*
 * Reads and writes a DB2 database through the static SQLDB2Helper. CreateConnectString passes
 * connection details to the helper, and every query runs through the helper's static methods.
 * Catalog lookups read SYSCAT.TABLES and SYSIBM.SYSCOLUMNS. In the main path, InsertCnasData
 * builds one positional-parameter insert, uses ExistSingleCnasData to look up each row by its key
 * columns, and then inserts it, updates it through GetUpdateSql, or skips it. Values placed inside
 * SQL literals pass through EscapeSqlValue, while table and column names are inserted as given.
 * Errors are logged and swallowed, giving an empty table, an empty string, false or -1.
 */
using CnasSynchronousCommon;
using CnasSynchrousModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;

namespace CnasSynchronusDAL
{
    public class SQLDB2DAL
    {
        public void CreateConnectString(string strHost, string strName, string strUser, string strPwd)
        {
            SQLDB2Helper.createConnectString(strHost, strName, strUser, strPwd);
        }
        public DataTable GetTableNames(string strUser)
        {
            DataTable dt = new DataTable();            
            // DB2 stores schema names in upper case, so the user is trimmed and upper-cased. A
            // null strUser throws here, before the try, and reaches the caller.
            string strSql = string.Format("SELECT TABNAME FROM SYSCAT.TABLES Where TABSCHEMA = '{0}'", EscapeSqlValue(strUser.Trim().ToUpper()));
            try
            {
                dt = SQLDB2Helper.getDB2Table(strSql);
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            return dt;
        }
        public  DataTable GetTableStruct(string strTableName)
        {
            DataTable dt = new DataTable();
            // "where 1=0" returns no rows but still yields the table's column definitions.
            string strSql = string.Format("SELECT * FROM {0} Where 1=0", strTableName);
            try
            {
                dt = SQLDB2Helper.getDB2Table(strSql);
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            return dt;
        }
    
        /// <summary>
        /// Upserts each row of dt into the target table of the first mapping entry. The return is 0
        /// when dt is empty or nothing runs, the sum of affected-row counts after any write, -2
        /// when only unchanged rows were met, and -1 after an exception, which also stops the
        /// remaining rows. An empty mapping list always ends in a caught exception and returns -1.
        /// </summary>
        public int InsertCnasData(DataTable dt, List<SyncParamasInfo> syncParamasInfos, string strInstrumentColumn, List<CnasConditionMapValue> lstFixedValue)
        {
            int intRet = 0;
            if (dt.Rows.Count <= 0) return 0;
            try
            {
                // Key columns are the target fields of the mapping entries flagged IfPrimaryKey;
                // with none, every row is inserted because no lookup query is built.
                var lst = syncParamasInfos.Where(p => p.IfPrimaryKey == true).Select(p => new { p.TargetField });
                List<string> lstPrimaryColumn = new List<string>();
                foreach (var item in lst)
                {
                    lstPrimaryColumn.Add(item.TargetField);
                }
                string strColumnName = "";
                string strColumnValue = "";
                List<string> lstColumnName = new List<string>();
                // The column order (mapped fields, then fixed values, then the instrument column)
                // must match the parameter order, because OLE DB binds "?" markers by position,
                // not by name.
                foreach (SyncParamasInfo item in syncParamasInfos)
                {
                    strColumnName += item.TargetField + ",";
                    strColumnValue += "?,";
                    lstColumnName.Add(item.TargetField);
                    if (lstFixedValue != null)
                    {
                        // Removes fixed-value entries for columns that are already mapped, so no
                        // column is listed twice; this modifies the caller's list.
                        List<CnasConditionMapValue> lstDel = lstFixedValue.Where(x => x.ColumnName == item.TargetField && x.TableName == item.TargetTable).ToList();
                        if (lstDel.Count() > 0)
                        {
                            foreach (CnasConditionMapValue del in lstDel)
                                lstFixedValue.Remove(del);
                        }
                    }
                }
                if (lstFixedValue != null)
                {
                    foreach (CnasConditionMapValue item in lstFixedValue)
                    {
                        // Fixed values for other tables are skipped; only the first mapping's
                        // target table is written.
                        if (item.TableName != syncParamasInfos[0].TargetTable) continue;
                        strColumnName += item.ColumnName + ",";
                        strColumnValue += "?,";
                        lstColumnName.Add(item.ColumnName);
                    }
                }
                // The instrument column is added only when it is set and not already listed.
                if (!string.IsNullOrWhiteSpace(strInstrumentColumn) && !lstColumnName.Contains(strInstrumentColumn))
                {
                    strColumnName += strInstrumentColumn + ",";
                    strColumnValue += $"?,";
                    lstColumnName.Add(strInstrumentColumn);
                }
                // For example, mappings A and B plus instrument column C into table T give "insert
                // into T(A,B,C) values(?,?,?)"; Substring drops the trailing commas.
                string strSql = string.Format("insert into {0}({1}) values({2})", syncParamasInfos[0].TargetTable, strColumnName.Substring(0, strColumnName.Length - 1), strColumnValue.Substring(0, strColumnValue.Length - 1));
                string strUpdateSql = "";
                DataTable dtSelect = new DataTable();
                foreach (DataRow dr in dt.Rows)
                {
                    OleDbParameter[] oleDbParameters = new OleDbParameter[lstColumnName.Count];
                    int intIndex = 0;
                    foreach (string item in lstColumnName)
                    {
                        // Values are read from dr by column name, so dt must contain every listed
                        // column, fixed and instrument columns included, or this throws and the
                        // method returns -1.
                        oleDbParameters[intIndex++] = new OleDbParameter(item, dr[item]);
                    }
                    // 1 means matches were found and dtSelect now holds them, 0 means no match or
                    // no key query, and -1 means the lookup returned null; on -1 the row is
                    // neither inserted nor updated.
                    int intExist = ExistSingleCnasData(lstPrimaryColumn, syncParamasInfos[0].TargetTable, dr, ref dtSelect);
                    if (intExist == 1)
                    {
                        if (dtSelect.Rows.Count == 1)
                        {
                            // Updates only when the stored row differs from the incoming row on
                            // the written columns. The update's SET clause lists the same columns
                            // in the same order, so the same parameter array fits it.
                            if (!CompareObjectOperation.DataRowCompare(dtSelect.Rows[0], dr, lstColumnName))
                            {
                                strUpdateSql = GetUpdateSql(lstColumnName, lstPrimaryColumn, syncParamasInfos[0].TargetTable, dr);
                                // Math.Max resets a -2 to 0 before adding. For example, an
                                // unchanged row sets -2, and a later update of 1 row gives 0 + 1 =
                                // 1.
                                intRet = Math.Max(intRet, 0) + SQLDB2Helper.ExequeryDB2Table(strUpdateSql, oleDbParameters);
                            }
                            else
                            {
                                // -2 is set only while nothing has been written, so it never
                                // overwrites a positive count.
                                if (intRet == 0)
                                    intRet = -2;
                                AppLog.Info("更新时发现在数据库中相同关键字段数据一致。");
                            }
                        }
                        else
                        {
                            // More than one stored match leaves the row unwritten and the return
                            // value unchanged.
                            AppLog.Error("更新时发现在数据库中多条相同关键字段数据,请重新配置关键字段。");
                        }
                    }
                    else if (intExist == 0)
                    {
                        intRet = Math.Max(intRet, 0) + SQLDB2Helper.ExequeryDB2Table(strSql, oleDbParameters);
                    }

                }
            }
            catch (Exception ex)
            {
                intRet = -1;
                AppLog.Error(ex.Message);
            }
            return intRet;
        }
        public bool LinkCnasTest()
        {
            // Returns the helper's link test result unchanged.
            return SQLDB2Helper.TestCnasLink();

        }

        /// <summary>
        /// Lists the table's columns from SYSIBM.SYSCOLUMNS under generic aliases; LENGTH feeds
        /// both CharMaxLenth and NumericPrecision. A null user id throws before the try.
        /// </summary>
        internal DataTable GetTableTypeAndLenth(string strUserId, string strTableName)
        {
            DataTable dt = new DataTable();
            string strSql = $"SELECT NAME AS ColumnName,NULLS AS IsNullable,COLTYPE AS DataType,LENGTH AS CharMaxLenth,LONGLENGTH AS CharOcterLenth,LENGTH AS NumericPrecision,SCALE AS NumericScale FROM SYSIBM.SYSCOLUMNS WHERE TBCREATOR = '{EscapeSqlValue(strUserId.Trim().ToUpper())}' AND TBNAME = '{EscapeSqlValue(strTableName.ToUpper())}'";
            try
            {
                dt = SQLDB2Helper.getDB2Table(strSql);
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            return dt;
        }

        /// <summary>
        /// Returns the latest time in a text date column for one instrument. The column is parsed
        /// in two formats, dash-separated and slash-separated, because either layout may be stored;
        /// a query that fails or finds nothing yields "". Each result that DateTime.TryParse
        /// accepts is kept, and the later one is returned in the current culture's format, or ""
        /// when neither parses.
        /// </summary>
        public string GetMaxTimeByTableName(string strTableName, string strDateColumn, string strInstrumentColumn, string strInstrumentValue)
        {
            string strMaxTime = "";
            try
            {
                string strSql = string.Format("SELECT max(to_date({0},'yyyy-mm-dd hh24:mi:ss')) FROM {1} where {2}='{3}'", strDateColumn, strTableName, strInstrumentColumn, EscapeSqlValue(strInstrumentValue));
                string strSql2 = string.Format("SELECT max(to_date({0},'yyyy/mm/dd hh24:mi:ss')) FROM {1} where {2}='{3}'", strDateColumn, strTableName, strInstrumentColumn, EscapeSqlValue(strInstrumentValue));
                string strMaxTime1 = GetMaxTimeByTableName(strSql);
                string strMaxTime2 = GetMaxTimeByTableName(strSql2);
                List<DateTime> lstDt = new List<DateTime>();
                DateTime dt1 = DateTime.Now;
                DateTime dt2 = DateTime.Now;
                if (DateTime.TryParse(strMaxTime1, out dt1))
                {
                    lstDt.Add(dt1);
                }
                if (DateTime.TryParse(strMaxTime2, out dt2))
                {
                    if (!lstDt.Contains(dt2))
                        lstDt.Add(dt2);
                }
                if (lstDt.Count > 0)
                {
                    strMaxTime = lstDt.Max().ToString();
                }
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            return strMaxTime;
        }

        /// <summary>
        /// Returns the first cell of a one-row result as text; MAX over no rows gives a DBNull
        /// cell, whose ToString is "".
        /// </summary>
        public string GetMaxTimeByTableName(string strSql)
        {
            string strMaxTime = "";
            try
            {
                DataTable dt = SQLDB2Helper.getDB2Table(strSql);
                if (dt != null && dt.Rows.Count == 1)
                {
                    strMaxTime = dt.Rows[0][0].ToString();
                }
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            return strMaxTime;
        }

        /// <summary>
        /// Returns the user rows whose username and password equal the given values, or an empty
        /// table when none match or the query fails.
        /// </summary>
        internal DataTable GetLoginNameByPwd(string strUserName, string strPwd)
        {
            DataTable dt = new DataTable();
            string strSql = $"select *  FROM user WHERE username='{EscapeSqlValue(strUserName)}' and password='{EscapeSqlValue(strPwd)}'";
            try
            {
                dt = SQLDB2Helper.getDB2Table(strSql);
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            return dt;
        }

        /// <summary>
        /// Returns true when at least one macaddress row matches; lookup errors also return false.
        /// </summary>
        internal bool GetLoginNameByPwd(string strMac)
        {
            bool bo = false;
            string strSql = $"select *  FROM macaddress WHERE MAC_ADDRESS='{EscapeSqlValue(strMac)}'";
            try
            {
                DataTable dt = SQLDB2Helper.getDB2Table(strSql);
                if (dt != null && dt.Rows.Count > 0)
                {
                    bo = true;
                }
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            return bo;
        }
        /// <summary>
        /// Builds a WHERE clause from the key columns present in dr, skipping those dt lacks; an
        /// empty value matches either '' or NULL. For example, keys ID="7" and CODE="" give "ID='7'
        /// and (CODE='' or CODE is null) ". Dropping four characters removes the trailing "and "
        /// but keeps a harmless space. With no usable key, no query runs and 0 is returned.
        /// </summary>
        private int ExistSingleCnasData(List<string> lstPrimaryColumn, string strTableName, DataRow dr, ref DataTable dtSelect)
        {
            int intExist = 0;
            string strSQl = "";
            string strWhere = "";
            foreach (string item in lstPrimaryColumn)
            {
                if (dr.Table.Columns.Contains(item.ToString()))
                    if (dr[item.ToString()].ToString() != "")
                        strWhere += item.ToString() + "='" + EscapeSqlValue(dr[item.ToString()].ToString()) + "' and ";
                    else
                        strWhere += "(" + item.ToString() + "='" + EscapeSqlValue(dr[item.ToString()].ToString()) + "' or " + item.ToString() + " is null) and ";
            }
            if (strWhere.Length > 3) strSQl = "select * from " + strTableName + " where " + strWhere.Substring(0, strWhere.Length - 4);
            if (strSQl != "")
            {
                DataTable dt = SQLDB2Helper.getDB2Table(strSQl);
                if (dt != null && dt.Rows.Count > 0)
                {
                    intExist = 1;
                    dtSelect = dt;
                    AppLog.Info("插入前查询时存在重复数据：" + strSQl);
                }
                else if (dt == null)
                {
                    intExist = -1;
                    AppLog.Info("插入前查询时发生了异常：" + strSQl);
                }
            }
            return intExist;
        }

        /// <summary>
        /// Builds "update T set A=?,B=? where ..." with the SET columns in lstColumnName order, so
        /// parameters built in that order bind correctly. Key columns appear in both clauses, and
        /// the WHERE clause uses the same literal matching as ExistSingleCnasData. Returns "" when
        /// dr has no key column or there are no columns.
        /// </summary>
        public string GetUpdateSql(List<string> lstColumnName, List<string> lstPrimaryColumn, string strTableName, DataRow dr)
        {
            string strWhere = "";
            foreach (string item in lstPrimaryColumn)
            {
                if (dr.Table.Columns.Contains(item.ToString()))
                    if (dr[item.ToString()].ToString() != "")
                        strWhere += item.ToString() + "='" + EscapeSqlValue(dr[item.ToString()].ToString()) + "' and ";
                    else
                        strWhere += "(" + item.ToString() + "='" + EscapeSqlValue(dr[item.ToString()].ToString()) + "' or " + item.ToString() + " is null) and ";
            }
            string strSQl = "";
            string strContent = "";
            foreach (string item in lstColumnName)
            {
                strContent += item + "=?,";
            }
            if (strWhere.Length > 3 && strContent.Length > 0) strSQl = "update " + strTableName + " set " + strContent.Substring(0, strContent.Length - 1) + " where " + strWhere.Substring(0, strWhere.Length - 4);
            return strSQl;
        }

        private static string EscapeSqlValue(string strValue)
        {
            // Doubling single quotes keeps a value inside its SQL string literal; null is passed
            // through unchanged.
            return strValue == null ? null : strValue.Replace("'", "''");
        }
    }
}
