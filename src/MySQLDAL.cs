/*
 * Serves as the MySQL side of synchronisation, built on the static MySQLHelper. It lists tables
 * and column metadata, reads rows newer than a date, finds the latest date in a table, and inserts
 * or updates incoming rows by key. The connection the other methods use is the one set through
 * MySQLHelper by CreateConnectString. That setting is static, so every instance shares it.
 * InsertCnasData handles each row through ExistSingleCnasData, GetKeyWhereSql, GetUpdateSql and
 * CompareObjectOperation.DataRowCompare to choose insert, update or skip. Most methods log errors
 * and return empty results. GetDataByDateColumn rethrows, and InsertCnasData reports failure as
 * -1.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CnasSynchronousCommon;
using CnasSynchrousModel;

namespace CnasSynchronusDAL
{
    public class MySQLDAL
    {
        /// <summary>
        /// Builds the shared connection string from its parts. The other overload takes a complete
        /// connection string instead.
        /// </summary>
        public void CreateConnectString(string strIP, string strPort, string strName, string strUser, string strPwd)
        {
            MySQLHelper.InitConnectionString(strIP, strPort, strName, strUser, strPwd);
        }
        public void CreateConnectString(string strConnectString)
        {
            MySQLHelper.InitConnectionString(strConnectString);
        }

        public DataTable GetTableNames(string strName)
        {
            DataTable dt = new DataTable();
            // information_schema.TABLES also lists views. The alias is cosmetic, because
            // GetAllTableNameAndStructure reads the name by position 0.
            string strSql = "SELECT table_name as TABNAME FROM information_schema.TABLES WHERE table_schema=@tableSchema";
            try
            {
                // If the helper returns null, the empty table is kept, so callers can always
                // iterate Rows.
                dt = MySQLHelper.ExecuteDataTable(strSql, new MySqlParameter[] { new MySqlParameter("@tableSchema", strName) }) ?? dt;
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            return dt;
        }

        public DataTable GetTableStruct(string strTableName, string strViewName, string strViewSql)
        {
            DataTable dt = new DataTable();
            // An empty name returns an empty table. This check sits outside the try, so a null
            // name throws to the caller.
            if (strTableName.Length <= 0) return dt;
            string strSql = "";
            // View mode applies when a non-blank view name equals the table name. The appended
            // false condition returns columns but no rows, in either mode.
            if (strViewName == strTableName && !string.IsNullOrWhiteSpace(strViewName))
                strSql = strViewSql + " where 0=1";
            else
                strSql = string.Format("SELECT * FROM {0} Where 0=1", strTableName);
            try
            {
                // Diagnostic traces of the table and SQL, written at error level.
                AppLog.Error("===-222-===" + strTableName + strSql);
                // When the query produces no result table, Tables[0] throws, and the catch leaves
                // dt empty.
                dt = MySQLHelper.ExecuteDataSet(strSql).Tables[0];
                AppLog.Error("===-333-===" + strTableName + "MySQLHelper.ExecuteDataSet(strSql)" + dt);
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }

            return dt;
        }
        public DataTable GetTableTypeAndLenth(string strTableName)
        {
            DataTable dt = new DataTable();
            // Column metadata comes from the current DATABASE() only. The character length columns
            // are null for non-character types, and the numeric ones are null for non-numeric
            // types.
            string strSql = "select COLUMN_NAME AS 'ColumnName',IS_NULLABLE AS 'IsNullable',DATA_TYPE AS 'DataType',CHARACTER_MAXIMUM_LENGTH AS 'CharMaxLenth',CHARACTER_OCTET_LENGTH AS 'CharOcterLenth',NUMERIC_PRECISION AS 'NumericPrecision',NUMERIC_SCALE AS 'NumericScale',COLUMN_COMMENT as 'remark' FROM information_schema.COLUMNS WHERE TABLE_NAME = @tableName AND TABLE_SCHEMA = DATABASE()";
            try
            {
                dt = MySQLHelper.ExecuteDataTable(strSql, new MySqlParameter[] { new MySqlParameter("@tableName", strTableName) }) ?? dt;
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            return dt;
        }
        /// <summary>
        /// Writes each row of dt to the first mapping's TargetTable. Rows whose key matches no
        /// stored row are inserted. A row matching exactly one stored row is updated when some
        /// column differs. Returns the summed affected-row count, 0 for an empty dt or nothing
        /// written, and -1 on an exception. It returns -2 when identical rows were met while the
        /// count was still 0. For example, rows identical, new, identical give -2, then 1, then 1.
        /// syncParamasInfos must be non-empty, and dt must carry a column for every mapped name.
        /// </summary>
        public int InsertCnasData(DataTable dt, List<SyncParamasInfo> syncParamasInfos, List<CnasConditionMapValue> lstFixedValue, string strInstrumentColumn)
        {
            int InsertRes = 0;
            if (dt.Rows.Count <= 0)
                return 0;
            try
            {
                // Key columns are the TargetField values of the mappings flagged IfPrimaryKey.
                // With none, every row is inserted.
                var keys = syncParamasInfos.Where(p => p.IfPrimaryKey).Select(p => new { p.TargetField });

                List<string> lstKeyColumn = new List<string>();
                foreach (var key in keys)
                {
                    lstKeyColumn.Add(key.TargetField);
                }
                string strColumn = "";
                string strValueColumn = "";
                List<string> lstColumnName = new List<string>();
                foreach (SyncParamasInfo syncModel in syncParamasInfos)
                {
                    // Column names are de-duplicated case-insensitively and the first spelling
                    // wins. Parameter names use the lower-cased form.
                    if (!lstColumnName.Contains(syncModel.TargetField.ToLower()))
                    {
                        strColumn = strColumn + syncModel.TargetField + ",";
                        strValueColumn += string.Format("@{0},", syncModel.TargetField.ToLower());
                        lstColumnName.Add(syncModel.TargetField.ToLower());
                    }
                }

                if (lstFixedValue != null)
                {
                    foreach (CnasConditionMapValue FixedModel in lstFixedValue)
                    {
                        // Fixed values count only when they belong to the same target table as the
                        // first mapping.
                        if (FixedModel.TableName != syncParamasInfos[0].TargetTable)
                            continue;
                        if (!lstColumnName.Contains(FixedModel.ColumnName.ToLower()))
                        {
                            strColumn = strColumn + FixedModel.ColumnName + ",";
                            strValueColumn += string.Format("@{0},", FixedModel.ColumnName.ToLower());
                            lstColumnName.Add(FixedModel.ColumnName.ToLower());
                        }

                    }
                }
                //插入仪器识别
                if (!string.IsNullOrWhiteSpace(strInstrumentColumn) && !lstColumnName.Contains(strInstrumentColumn.ToLower()))
                {
                    strColumn = strColumn + strInstrumentColumn + ",";
                    strValueColumn += "@" + strInstrumentColumn + ",";
                    lstColumnName.Add(strInstrumentColumn.ToLower());
                }
                // The trailing commas are trimmed. For example, fields A and B give "insert into
                // T(A,B) values(@a,@b)". With no columns at all, Substring(0, -1) throws and the
                // method returns -1.
                string strInsertSql = string.Format("insert into {0}({1}) values({2})", syncParamasInfos[0].TargetTable, strColumn.Substring(0, strColumn.Length - 1), strValueColumn.Substring(0, strValueColumn.Length - 1));
                string strSql = "";
                DataTable dtSelect = new DataTable();
                foreach (DataRow dr in dt.Rows)
                {
                    //解析具体行数据
                    MySqlParameter[] parameters = new MySqlParameter[lstColumnName.Count];
                    int i = 0;
                    foreach (string strMapColumn in lstColumnName)
                    {
                        // There is one parameter per entry in lstColumnName, in that order, and
                        // each value is read from the incoming row by column name.
                        parameters[i++] = new MySqlParameter(strMapColumn, dr[strMapColumn]);
                    }
                    // Returns 1 for an existing match, with dtSelect set to the matches, and 0 for
                    // no match or no usable key. It returns -1 when the lookup query returned
                    // null, and such rows are neither inserted nor updated.
                    int IfExistSame = ExistSingleCnasData(lstKeyColumn, syncParamasInfos[0].TargetTable, dr, ref dtSelect);

                    if (IfExistSame == 1)
                    {//存在数据则修改
                        // Several stored rows with the same key are only logged. The row is
                        // skipped and the count is unchanged.
                        if (dtSelect.Rows.Count == 1)
                        {
                            if (!CompareObjectOperation.DataRowCompare(dtSelect.Rows[0], dr, lstColumnName))
                            {
                                strSql = GetUpdateSql(lstColumnName, lstKeyColumn, syncParamasInfos[0].TargetTable, dr);
                                // The update takes the column parameters plus the @keyvalueN
                                // parameters. The names line up with the SQL text because
                                // GetUpdateSql and this call run GetKeyWhereSql over the same keys
                                // and row.
                                List<MySqlParameter> lstUpdateParameter = new List<MySqlParameter>(parameters);
                                GetKeyWhereSql(lstKeyColumn, dr, lstUpdateParameter);
                                // Math.Max turns an earlier -2 back into 0 before adding, so any
                                // real write makes the result a count.
                                InsertRes = Math.Max(InsertRes, 0) + MySQLHelper.ExecuteNonQuery(strSql, lstUpdateParameter.ToArray());
                            }
                            else
                            {
                                if (InsertRes == 0)
                                    InsertRes = -2;
                                AppLog.Info("更新时发现在数据库中相同关键字段数据一致。");
                            }
                        }
                        else
                        {
                            AppLog.Error("更新时发现在数据库中多条相同关键字段数据,请重新配置关键字段。");
                        }
                    }
                    else if (IfExistSame == 0)//不存在数据则新插入
                    {
                        // The row count from each insert is added to the running total in the same
                        // way.
                        InsertRes = Math.Max(InsertRes, 0) + MySQLHelper.ExecuteNonQuery(strInsertSql, parameters);

                    }//-1表示异常
                }
            }
            catch (Exception ex)
            {
                //写入中断（连接不通或数据库报错）都返回-1
                InsertRes = -1;
                AppLog.Error(ex.Message);
            }
            return InsertRes;
        }
        private static string GetKeyWhereSql(List<string> lstPrimaryColumn, DataRow dr, List<MySqlParameter> lstParameter)
        {
            string strWhereSql = "";
            int n = 0;
            foreach (string primaryKey in lstPrimaryColumn)
            {
                if (!dr.Table.Columns.Contains(primaryKey.ToString()))
                    continue;
                string strValue = dr[primaryKey.ToString()].ToString();
                string strParamName = "@keyvalue" + n++;
                if (lstParameter != null)
                    lstParameter.Add(new MySqlParameter(strParamName, strValue));
                if (strValue != "")
                    strWhereSql = strWhereSql + primaryKey.ToString() + "=" + strParamName + " and ";
                else
                    strWhereSql = strWhereSql + "(" + primaryKey.ToString() + "=" + strParamName + " or " + primaryKey.ToString() + " is null) and ";
            }
            return strWhereSql;
        }
        private string GetUpdateSql(List<string> lstColumnName, List<string> lstPrimaryColumn, string strTableName, DataRow dr)
        {
            string strWhereSql = GetKeyWhereSql(lstPrimaryColumn, dr, null);
            string strSql = "";
            string strSetSql = "";
            foreach (string strColumn in lstColumnName)
            {
                strSetSql = strSetSql + strColumn + "=@" + strColumn + ",";
            }
            if (strWhereSql.Length > 3 && strSetSql.Length > 0)
                strSql = "update " + strTableName + " set " + strSetSql.Substring(0, strSetSql.Length - 1) + " where " + strWhereSql.Substring(0, strWhereSql.Length - 4);
            return strSql;
        }
        /// <summary>
        /// Returns true when any macaddress row matches strMac, and false for no match, a null
        /// result or an error.
        /// </summary>
        internal bool CheckMacMessage(string strMac)
        {
            bool bRes = false;
            string strSql = "select *  FROM macaddress WHERE MAC_ADDRESS=@macAddress";
            try
            {
                DataTable dtPerson = MySQLHelper.ExecuteDataTable(strSql, new MySqlParameter[] { new MySqlParameter("@macAddress", strMac) });
                if (dtPerson != null && dtPerson.Rows.Count > 0)
                {
                    bRes = true;
                }
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            return bRes;
        }
        /// <summary>
        /// Looks up stored rows with the same key values as dr. With no usable key it returns 0, so
        /// the caller inserts.
        /// </summary>
        private int ExistSingleCnasData(List<string> lstPrimaryColumn, string strTableName, DataRow dr, ref DataTable dtSelect)
        {
            int i = 0;
            string strSql = "";
            List<MySqlParameter> lstParameter = new List<MySqlParameter>();
            string strWhereSql = GetKeyWhereSql(lstPrimaryColumn, dr, lstParameter);
            if (strWhereSql.Length > 3)
                strSql = "select * from " + strTableName + " where " + strWhereSql.Substring(0, strWhereSql.Length - 4);
            // For tcoalweight, in either all-lower or all-upper spelling, a stored row whose
            // idbatch is set never counts as a match. The incoming row is then treated as new.
            if (strWhereSql.Length > 3 && (strTableName.Equals("tcoalweight") || strTableName.Equals("TCOALWEIGHT")))
                strSql = "select * from " + strTableName + " where (idbatch is null or idbatch = '') and " + strWhereSql.Substring(0, strWhereSql.Length - 4);
            if (strSql != "")
            {
                DataTable dt = MySQLHelper.ExecuteDataTable(strSql, lstParameter.ToArray());
                if (dt != null && dt.Rows.Count > 0)
                {
                    i = 1;
                    dtSelect = dt;
                    AppLog.Info("插入前查询时存在重复数据：" + strSql);
                }
                else if (dt == null)
                {
                    i = -1;
                    AppLog.Info("插入前查询时发生了异常：" + strSql);
                }
            }
            return i;
        }

		/// <summary>
		/// Returns the user rows whose userid and password both equal the given values. The result
		/// is empty on no match or an error.
		/// </summary>
		internal DataTable GetLoginNameByPwd(string strUserName, string strPwd)
        {
            DataTable dt = new DataTable();
            string strSql = "select *  FROM user WHERE userid=@userId and password=@password";
            try
            {
                dt = MySQLHelper.ExecuteDataTable(strSql, new MySqlParameter[] { new MySqlParameter("@userId", strUserName), new MySqlParameter("@password", strPwd) }) ?? dt;
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            return dt;
        }
        public bool LinkCnasTest()
        {
            return MySQLHelper.TestConnectMySql();
        }

        //查询某个表的最大时间
        public string GetMaxTimeByTableName(string strTableName, string strDateColumn, string strInstrumentColumn, string strInstrumentValue)
        {
            string strRes = "";
            try
            {
                string strSql = string.Format("SELECT Convert(max(Convert({0},datetime)) using utf8) FROM {1}", strDateColumn, strTableName);

                if (!string.IsNullOrWhiteSpace(strInstrumentColumn) && !string.IsNullOrWhiteSpace(strInstrumentValue))
                    strSql += $" where {strInstrumentColumn} like '{strInstrumentValue}%'";
                // The overload returns the early sentinel only when the connectivity test fails.
                // That sentinel parses, so it passes through here.
                string strNowDate = GetMaxTimeByTableName(strSql);
                if (DateTime.TryParse(strNowDate, out _))
                {
                    strRes = strNowDate;
                }
            }
            catch (Exception ex)
            {
                //异常则返回最早日期，则全部是新数据
                strRes = "1899-1-1";
                AppLog.Error(ex.Message);
            }
            return strRes;
        }

        /// <summary>
        /// Reads the rows whose date column is later than strDate, comparing after MySQL converts
        /// strDate to datetime. Table mode qualifies the table with the schema name, and view mode
        /// appends the condition to the view SQL. Columns of type date or time are then rewritten
        /// as text. Unlike most methods here, errors are rethrown to the caller after logging.
        /// </summary>
        internal DataTable GetDataByDateColumn(string strDBName, string strViewName, string strViewSql, string strTableName, string strDateColumn, string strDate)
        {
            DataTable dt = new DataTable();
            try
            {
                string strSql = "";
                if (strViewName == strTableName && !string.IsNullOrWhiteSpace(strViewName))
                    strSql = strViewSql + " where " + strDateColumn + " >convert( '" + strDate + "',datetime)";
                else
                    strSql = "select * from " + strDBName + "." + strTableName + " where " + strDateColumn + " >convert( '" + strDate + "',datetime)";
                DataTable dt2 = MySQLHelper.ExecuteDataSet(strSql).Tables[0];
                // Column types are looked up for strTableName in strDBName. In view mode this is
                // the view's name, since it equals the table name.
                var dictSpecialField = GetSpecialOperaField(strDBName, strTableName);
                if (dictSpecialField.Count > 0)
                    dt = DateAndTimeTypeOpera(dt2, dictSpecialField);
                else
                    dt = dt2;
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
                throw ex;
            }
            return dt;
        }
        /// <summary>
        /// Maps each upper-cased table or view name in strDBName to an empty table with its
        /// columns. A failure stops the loop, and the names gathered so far are kept.
        /// </summary>
        internal Dictionary<string, DataTable> GetAllTableNameAndStructure(string strDBName)
        {
            //查询所有表
            Dictionary<string, DataTable> dictTable = new Dictionary<string, DataTable>();
            try
            {
                DataTable dtName = GetTableNames(strDBName);
                foreach (DataRow dr in dtName.Rows)
                {
                    string strTableName = dr[0].ToString();
                    AppLog.Error("===---===" + strTableName + "GetTableStruct(strTableName, )");
                    dictTable.Add(strTableName.ToUpper(), GetTableStruct(strTableName, "", ""));
                }
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            return dictTable;
        }

        /// <summary>
        /// Runs strSql and returns the first cell only when exactly one row comes back, and ""
        /// otherwise. On an exception it returns the early sentinel if the connection test also
        /// fails, meaning all data is treated as new. Otherwise it returns "".
        /// </summary>
        public string GetMaxTimeByTableName(string strSql)
        {
            string strRes = "";
            try
            {
                DataTable dt = MySQLHelper.ExecuteDataSet(strSql).Tables[0];
                AppLog.Info("执行语句获得最晚时间:" + strSql);
                if (dt != null && dt.Rows.Count == 1)
                {
                    strRes = dt.Rows[0][0].ToString();
                    AppLog.Info(string.Format("执行语句获得最晚时间:行数-({0}),列数-({1}),值-({2})", dt.Rows.Count, dt.Columns.Count, strRes));
                }


            }
            catch (Exception ex)
            {
                if (!LinkCnasTest())
                {
                    strRes = "1899-1-1";
                }
                AppLog.Error(ex.Message);
            }
            return strRes;
        }
        /// <summary>
        /// Maps column names of strTableName whose MySQL type is date or time to that type name.
        /// Datetime and timestamp columns are not listed and pass through unchanged. The dictionary
        /// uses ordinal keys, so later lookups must match the column-name case exactly.
        /// </summary>
        private static Dictionary<string, string> GetSpecialOperaField(string strDBName, string strTableName)
        {
            Dictionary<string, string> lstSpecial = new Dictionary<string, string>();
            DataTable dt = new DataTable();
            try
            {
                string strSql = "SELECT * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME=@tableName and table_schema=@tableSchema";
                dt = MySQLHelper.ExecuteDataTable(strSql, new MySqlParameter[] { new MySqlParameter("@tableName", strTableName), new MySqlParameter("@tableSchema", strDBName) }) ?? dt;
                foreach (DataRow dr in dt.Rows)
                {
                    if (dr["data_type"].ToString().ToLower() == "date" || dr["data_type"].ToString().ToLower() == "time")
                    {
                        lstSpecial.Add(dr["column_name"].ToString(), dr["data_type"].ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            return lstSpecial;
        }
        ///  <summary>
        /// 将类型为date的时间部分去除
        ///  </summary>
        ///  <param name="dt"></param>
        ///  <returns></returns>
        private static DataTable DateAndTimeTypeOpera(DataTable dt, Dictionary<string, string> DictSpecialField)
        {
            DataTable newTable = new DataTable();

            foreach (DataColumn dc in dt.Columns)
            {
                if (DictSpecialField.ContainsKey(dc.ColumnName))
                {
                    string strType = DictSpecialField[dc.ColumnName];
                    switch (strType.ToUpper())
                    {
                        case "DATE":

                        case "TIME":
                            newTable.Columns.Add(dc.ColumnName, typeof(string));
                            break;
                        default:
                            newTable.Columns.Add(dc.ColumnName, dc.DataType);
                            break;
                    }
                }
                else
                {
                    newTable.Columns.Add(dc.ColumnName, dc.DataType);
                }
            }
            foreach (DataRow dr in dt.Rows)
            {
                DataRow row = newTable.NewRow();
                foreach (DataColumn dc in newTable.Columns)
                {
                    if (!DictSpecialField.ContainsKey(dc.ColumnName))
                        row[dc.ColumnName] = dr[dc.ColumnName];
                    else
                    {
                        switch (DictSpecialField[dc.ColumnName].ToUpper())
                        {
                            case "DATE":
                                if (dr[dc.ColumnName] != null && dr[dc.ColumnName].ToString() != "")
                                    row[dc.ColumnName] = Convert.ToDateTime(dr[dc.ColumnName]).ToString("yyyy-MM-dd");
                                break;
                            case "TIME":
                                if (dr[dc.ColumnName] != null && dr[dc.ColumnName].ToString() != "")
                                    row[dc.ColumnName] = Convert.ToDateTime(dr[dc.ColumnName].ToString()).ToString("HH:mm:ss");
                                break;
                            default:
                                row[dc.ColumnName] = dr[dc.ColumnName];
                                break;
                        }
                    }
                }
                newTable.Rows.Add(row);
            }
            return newTable;
        }

        /// <summary>
        /// Runs any query and returns its first result table, or an empty table on error.
        /// </summary>
        public DataTable GetTableData(string strSql)
        {
            DataTable dt = new DataTable();
            try
            {
                dt = MySQLHelper.ExecuteDataSet(strSql).Tables[0];
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            return dt;
        }

        /// <summary>
        /// Returns true when the statement affected at least one row, and false for zero rows or an
        /// error.
        /// </summary>
        public bool InsertTableData(string strSql)
        {
            bool result;
            try
            {
                result = MySQLHelper.ExecuteNonQuery(strSql) > 0;
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
                result = false;
            }
            return result;
        }
    }
}
