/*
 * Reads and writes an Oracle database for a data synchronization program. CreateConnection stores
 * one static connection string, and each query then opens its own short-lived connection through
 * GetDataTable, ExecuteNonQuery, ExecuteScalar or TestLink. Metadata helpers read
 * user_tab_comments and user_tab_columns to list tables and column types, and zero-row queries
 * ("where 0=1") return a table's columns without data. On the reading side, GetMaxTimeByTableName
 * finds the latest timestamp and GetDataByDateColumn fetches newer rows, turning DATE columns into
 * strings. On the writing side, InsertCnasData checks each row's key columns through
 * ExistSingleCnasData, then inserts, updates or skips the row.
 */
using CnasSynchronousCommon;
using CnasSynchrousModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Oracle.ManagedDataAccess.Client;

namespace CnasSynchronusDAL
{
    public class OracleDAL
    {
        /// <summary>
        /// Shared by every method and empty until CreateConnection runs, so calls made before it
        /// have no database to reach.
        /// </summary>
        private static string connectionStr = "";

        public static void CreateConnection(string strHost, string strName, string strUserId, string strPwd, string strPort)
        {
            // Connects by SID over TCP, with the values placed into the descriptor exactly as
            // given; a later call replaces the string for all later queries.
            connectionStr = $"Data Source=(DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST={strHost})(PORT={strPort}))(CONNECT_DATA=(SID={strName})));User Id={strUserId};Password={strPwd};";
        }

        internal static DataTable GetTableNames(string dBName)
        {
            DataTable table = new DataTable();
            // Lists one name per table or view owned by the connected user; on failure the result
            // is an empty table.
            string sql = @"select table_name from user_tab_comments";
            try
            {
                table = GetDataTable(sql);
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            return table;
        }

        internal static DataTable GetTableTypeAndLenth(string strTableName)
        {
            DataTable table = new DataTable();
            // The aliases give callers fixed column names; DATA_LENGTH is returned twice, under
            // both length aliases.
            string sql = "select COLUMN_NAME AS ColumnName,NULLABLE AS IsNullable,DATA_TYPE AS DataType,DATA_LENGTH AS CharMaxLenth,DATA_LENGTH AS CharOcterLenth,DATA_PRECISION AS NumericPrecision,DATA_SCALE AS NumericScale from user_tab_columns where table_name=:tableName";
            // Oracle stores unquoted names in upper case, so the name is upper-cased to match
            // user_tab_columns.
            OracleParameter tableParameter = new OracleParameter("tableName", strTableName.ToUpper());
            try
            {
                table = GetDataTable(sql, tableParameter);
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            return table;
        }

        public static DataTable GetTableStruct(string strTableName, string strViewName, string strViewSql)
        {
            DataTable tbStructure = new DataTable();
            // An empty name returns a table with no columns and runs no query.
            if (strTableName.Length <= 0)
                return tbStructure;
            string sql = "";
            // When the configured view name equals the table name, the view's own SQL is used, so
            // that SQL must be able to take a trailing WHERE clause.
            if (strViewName == strTableName && !string.IsNullOrWhiteSpace(strViewName))
                sql = $"{strViewSql} where 0=1";
            else
                sql = $"SELECT * FROM {strTableName} Where 0=1";
            try
            {
                tbStructure = GetDataTable(sql);
            }
            catch (Exception e)
            {
                AppLog.Error(e.Message);
            }
            return tbStructure;
        }

        internal static DataTable GetLoginNameByPwd(string strUserName, string strPwd)
        {
            DataTable dtUser = new DataTable();
            // USER is a reserved word in Oracle and must be quoted; a null name or password is
            // bound as DBNull, and comparing with NULL matches no row.
            string sql = "select *  FROM \"USER\" WHERE userid=:userid and password=:password";
            try
            {
                dtUser = GetDataTable(sql, new OracleParameter("userid", (object)strUserName ?? DBNull.Value), new OracleParameter("password", (object)strPwd ?? DBNull.Value));
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            return dtUser;
        }



        internal static string GetMaxTimeByTableName(string strTableName, string strDateColumn,string strInstrumentColumn,string strInstrumentValue)
        {
            string strMaxTime = "";
            try
            {
                // MAX over a column cast to DATE, formatted as 'YYYY-MM-DD HH24:MI:SS', the string
                // form GetDataByDateColumn compares against.
                string sql = $"SELECT TO_CHAR(MAX(CAST({strDateColumn} AS DATE)), 'YYYY-MM-DD HH24:MI:SS') FROM {strTableName}";
                List<OracleParameter> lstParameter = new List<OracleParameter>();
                if (!string.IsNullOrWhiteSpace(strInstrumentColumn) && !string.IsNullOrWhiteSpace(strInstrumentValue))
                {
                    sql += $" where {strInstrumentColumn}=:instrumentValue";
                    lstParameter.Add(new OracleParameter("instrumentValue", strInstrumentValue));
                }
                // Resolves to the private overload taking (string, OracleParameter[]), which
                // returns the single cell as text.
                string strTimeTmp = GetMaxTimeByTableName(sql, lstParameter.ToArray());
                // An empty table gives MAX = NULL, read back as "", which fails to parse, so the
                // result stays ""; the "1899-1-1" fallback from the overload does parse and passes
                // through.
                if (DateTime.TryParse(strTimeTmp, out _))
                {
                    strMaxTime = strTimeTmp;
                }
            }
            catch(Exception ex)
            {
                // Rarely reached, since GetDataTable and the overload both catch their own errors.
                strMaxTime = "1899-1-1";
                AppLog.Error(ex.Message);
            }
            return strMaxTime;
        }
        /// <summary>
        /// CNAS进口数据接收
        /// </summary>
        /// <param name="dt"></param>
        /// <returns>1导入成功 0导入失败 -1连接异常或写入出错 -2已存在数据</returns>
        internal static int InsertCnasData(DataTable dt,List<SyncParamasInfo> syncParamasInfos,List<CnasConditionMapValue> lstFixedValue, string strInstrumentColumn)
        {
            // A positive result is the total of rows affected. Example: three rows, the first
            // identical to stored data, the other two new: -2, then Math.Max(-2,0)+1 = 1, then 2,
            // so 2 is returned.
            int retMessage = 0;
            if (dt.Rows.Count <= 0)
                return 0;
            try
            {
                // Key columns are the mapping entries flagged IfPrimaryKey; they decide whether a
                // row already exists.
                var primaryFields = from p in syncParamasInfos
                                    where p.IfPrimaryKey == true
                                    select new { p.TargetField };
                List<string> lstPrimaryColumn = new List<string>();
                foreach(var primaryField in primaryFields)
                {
                    lstPrimaryColumn.Add(primaryField.TargetField);
                }
                string insertcolumns = "";
                string insertvalues = "";
                List<string> insertFields = new List<string>();
                // Columns are de-duplicated by lower-cased name. The lower-cased names are later
                // used to read values from each DataRow, so dt needs a column for each one, or the
                // lookup throws and the method returns -1.
                foreach(SyncParamasInfo info in syncParamasInfos)
                {
                    if (!insertFields.Contains(info.TargetField.ToLower()))
                    {
                        insertcolumns += $"{info.TargetField},";
                        insertvalues += $":{info.TargetField.ToLower()},";
                        insertFields.Add(info.TargetField.ToLower());
                    }
                }
                //给固定值字段赋值
                if (lstFixedValue != null)
                {
                    foreach (CnasConditionMapValue fixedValue in lstFixedValue)
                    {
                        // Every step treats the first mapping's TargetTable as the only target, so
                        // fixed values for other tables are ignored.
                        if (fixedValue.TableName != syncParamasInfos[0].TargetTable) continue;
                        if (!insertFields.Contains(fixedValue.ColumnName.ToLower()))
                        {
                            insertcolumns += $"{fixedValue.ColumnName},";
                            insertvalues += $":{fixedValue.ColumnName.ToLower()},";
                            insertFields.Add(fixedValue.ColumnName.ToLower());
                        }
                    }
                }
                // The instrument column is added last unless a mapping or fixed value already
                // supplied it.
                if (!string.IsNullOrWhiteSpace(strInstrumentColumn) && !insertFields.Contains(strInstrumentColumn.ToLower()))
                {
                    insertcolumns += $"{strInstrumentColumn},";
                    insertvalues += $":{strInstrumentColumn},";
                    insertFields.Add(strInstrumentColumn.ToLower());
                }
                // With no columns at all, Substring(0, -1) throws and the catch returns -1.
                string insertSql = string.Format("insert into {0}({1}) values({2})",syncParamasInfos[0].TargetTable,insertcolumns.Substring(0,insertcolumns.Length-1),insertvalues.Substring(0,insertvalues.Length-1));
                string updateSql = "";
                DataTable dtSelect = new DataTable();
                // dtSelect is shared across rows and only replaced when ExistSingleCnasData finds
                // a match.
                foreach (DataRow dr in dt.Rows)                
                {
                    // Values are created in insertFields order, the same order as the insert
                    // columns. ODP.NET binds by position unless BindByName is set, and it is never
                    // set here.
                    OracleParameter[] parameterList = new OracleParameter[insertFields.Count];
                    int fieldIndex = 0;
                    foreach (string columnName in insertFields)
                    {
                        parameterList[fieldIndex++] = new OracleParameter(columnName, dr[columnName]);
                    }
                    int iExist = ExistSingleCnasData(lstPrimaryColumn, syncParamasInfos[0].TargetTable, dr, ref dtSelect);
                    if (iExist == 1)
                    {
                        // Only a single stored match is compared; several matches are logged and
                        // the row is skipped with retMessage unchanged.
                        if(dtSelect.Rows.Count == 1)
                        {
                            // A false result leads to an update of every inserted column, keyed by
                            // the primary columns.
                            if (!CompareObjectOperation.DataRowCompare(dtSelect.Rows[0], dr, insertFields))
                            {
                                List<OracleParameter> lstWhereParameter = new List<OracleParameter>();
                                updateSql = GetUpdateSql(insertFields,lstPrimaryColumn,syncParamasInfos[0].TargetTable,dr,lstWhereParameter);
                                // The SET values come first and the w-parameters from the WHERE
                                // clause follow, matching placeholder order in the update SQL.
                                retMessage = Math.Max(retMessage, 0) + ExecuteNonQuery(updateSql,parameterList.Concat(lstWhereParameter).ToArray());
                            }
                            else
                            {
                                // -2 only while nothing has been written; a later write starts the count from 0.
                                if (retMessage == 0)
                                    retMessage = -2;
                                AppLog.Info($"更新时发现在数据库中相同关键字段数据一致。");
                            }
                        }
                        else
                        {
                            AppLog.Error($"更新时发现在数据库中多条相同关键字段数据,请重新配置关键字段。");
                        }
                    }
                    else if (iExist == 0)
                    {
                        // iExist == -1 skips the row without inserting.
                        retMessage = Math.Max(retMessage, 0) + ExecuteNonQuery(insertSql, parameterList);
                    }
                }
            }
            catch (Exception e)
            {
                // A write that stops, with the database unreachable or refusing a row, gives -1.
                retMessage = -1;

                AppLog.Error(e.Message);
            }

            return retMessage;
        }
        /// <summary>
        /// ExistSingleCnasData
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="dtSelect">The dt select.</param>
        /// <returns>-1程序异常 0不存在 1存在</returns>
        private static int ExistSingleCnasData(List<string> lstPrimaryColumn,string strTableName, DataRow dr, ref DataTable dtSelect)
        {
            // Returns 1 when at least one stored row has the same key values, 0 when none match or
            // the row holds no key column, and -1 when the query result is null.
            int iResult = 0;
            string strWhere = "";
            string strSql = "";
            List<OracleParameter> lstParameter = new List<OracleParameter>();
            // Key columns absent from the row are skipped. Example: A="5", B=DBNull gives "A=:w0
            // and (B=:w1 or B is null) and ".
            foreach(string columnName in lstPrimaryColumn)
            {
                if (dr.Table.Columns.Contains(columnName.ToString()))
                {
                    string parameterName = "w" + lstParameter.Count;
                    string columnValue = dr[columnName.ToString()].ToString();
                    // DBNull.ToString() is "", and Oracle treats '' as NULL, so the "is null"
                    // branch is what matches empty keys.
                    if (columnValue != "")
                        strWhere += columnName.ToString() + "=:" + parameterName + " and ";
                    else
                        strWhere += "(" + columnName.ToString() + "=:" + parameterName + " or " + columnName.ToString() + " is null) and ";
                    lstParameter.Add(new OracleParameter(parameterName, columnValue));
                }
            }
            // Cutting 4 characters drops the trailing "and " and leaves a space: "A=:w0 and "
            // becomes "A=:w0 ".
            if (strWhere.Length > 3)
                strSql = "select * from " + strTableName + " where " + strWhere.Substring(0, strWhere.Length - 4);
            // For this one table, only stored rows whose idbatch is empty or null count as
            // existing.
            if (strWhere.Length > 3 && (strTableName.Equals("tcoalweight") || strTableName.Equals("TCOALWEIGHT")))
                strSql = "select * from " + strTableName + " where (idbatch is null or idbatch = '') and " + strWhere.Substring(0, strWhere.Length - 4);
            // With no key column in the row, no query runs and 0 is returned, so the caller
            // inserts the row.
            if (strSql != "")
            {
                DataTable dtTest = GetDataTable(strSql, lstParameter.ToArray());
                if (dtTest != null && dtTest.Rows.Count > 0)
                {
                    iResult = 1;
                    dtSelect = dtTest;
                    AppLog.Info($"插入前查询时存在重复数据：" + strSql);
                }
                else if (dtTest == null) //程序意外时，会返回null
                {
                    iResult = -1;
                    AppLog.Info($"插入前查询时发生了异常：" + strSql);
                }
            }
            return iResult;
        }

        /// <summary>
        /// Builds the WHERE clause the same way ExistSingleCnasData does, adding w0, w1… to the
        /// caller's list. SET covers every inserted column, keys included. Returns "" when no key
        /// column or no column is present.
        /// </summary>
        private static string GetUpdateSql(List<string> lstColumnName,List<string> lstPrimaryColumn,string strTableName,DataRow dr,List<OracleParameter> lstWhereParameter)
        {
            string strWhere = "";
            string strUpdate = "";
            string strSql = "";
            foreach (string columnName in lstPrimaryColumn)
            {
                if (dr.Table.Columns.Contains(columnName.ToString()))
                {
                    string parameterName = "w" + lstWhereParameter.Count;
                    string columnValue = dr[columnName.ToString()].ToString();
                    if (columnValue != "")
                        strWhere += columnName.ToString() + "=:" + parameterName + " and ";
                    else
                        strWhere += "(" + columnName.ToString() + "=:" + parameterName + " or " + columnName.ToString() + " is null) and ";
                    lstWhereParameter.Add(new OracleParameter(parameterName, columnValue));
                }
            }
            foreach (string columnName in lstColumnName)
            {
                strUpdate += columnName + $"=:{columnName},";
            }
            if (strWhere.Length > 3 && strUpdate.Length > 0)
                strSql = "update " + strTableName + " set " + strUpdate.Substring(0,strUpdate.Length-1) + " where " + strWhere.Substring(0, strWhere.Length - 4);
            return strSql;
        }

        /// <summary>
        /// Returns the first cell of a one-row result as text, "" for any other row count.
        /// </summary>
        private static string GetMaxTimeByTableName(string strSql, params OracleParameter[] sp)
        {
            string strMaxTime = "";

            try
            {
                DataTable dtbl = GetDataTable(strSql, sp);
                AppLog.Info("执行语句获得最晚时间:" + strSql);
                //当数据表中最大时间不存在时候会返回一个只有一行一列值为DBNull,空表。
                if (dtbl != null && dtbl.Rows.Count == 1)
                {
                    strMaxTime = dtbl.Rows[0][0].ToString();
                    AppLog.Info($"执行语句获得最晚时间:行数-({dtbl.Rows.Count}),列数-({dtbl.Columns.Count}),值-({strMaxTime})");
                }
            }
            catch (Exception ex)
            {
                // "1899-1-1" is returned only when the connection itself cannot open; other
                // failures keep "".
                if (!TestLink())
                {
                    strMaxTime = "1899-1-1";
                }
                AppLog.Error(ex.Message);
            }
            return strMaxTime;
        }

        internal static bool CheckMacMessage(string strMac)
        {
            bool ret = false;
            // True when at least one macaddress row matches; a null value is bound as DBNull and
            // matches nothing.
            string sql = "select *  FROM macaddress WHERE MAC_ADDRESS=:macAddress";
            try
            {
                DataTable dt = GetDataTable(sql, new OracleParameter("macAddress", (object)strMac ?? DBNull.Value));
                if (dt != null && dt.Rows.Count > 0)
                {
                    ret = true;
                }
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            return ret;
        }
        /// <summary>
        /// Opens and disposes a connection per call. Errors are logged and swallowed, and the table
        /// is returned anyway, never null, so callers see a failed query as no rows or no columns.
        /// </summary>
        public static DataTable GetDataTable(string sql, params OracleParameter[] sp)
        {
            DataTable dt = new DataTable();
            try
            {
                using (OracleConnection conn = new OracleConnection(connectionStr))
                {
                    conn.Open();
                    using (OracleDataAdapter sda = new OracleDataAdapter(sql, conn))
                    {
                        // Parameters are bound in array order, so the array must follow
                        // placeholder order in the SQL.
                        sda.SelectCommand.Parameters.AddRange(sp);
                        sda.Fill(dt);
                    }
                }

            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            return dt;
        }

        /// <summary>
        /// Same zero-row structure query as GetTableStruct, without the empty-name check or its own
        /// catch.
        /// </summary>
        internal static DataTable GetTableDataStruct(string strViewName,string strViewSQL,string strTableName)
        {
            string sql = "";
            if (strViewName == strTableName && !string.IsNullOrWhiteSpace(strViewName))
                sql = $"{strViewSQL} where 1=0";
            else
                sql = "select * from " + strTableName + " where 1=0";
            return GetDataTable(sql);
        }

        /// <summary>
        /// Returns the affected row count; exceptions are not caught and reach the caller, where
        /// InsertCnasData turns them into -1.
        /// </summary>
        public static int ExecuteNonQuery(string sql, params OracleParameter[] sp)
        {
            using (OracleConnection conn = new OracleConnection(connectionStr))
            {
                conn.Open();
                using (OracleCommand cmd = new OracleCommand(sql, conn))
                {
                    cmd.Parameters.AddRange(sp);
                    return cmd.ExecuteNonQuery();
                }
            }

        }

        /// <summary>
        /// Returns the first column of the first row, or null when there is no row; exceptions
        /// reach the caller.
        /// </summary>
        public static object ExecuteScalar(string sql, params OracleParameter[] sp)
        {
            using (OracleConnection conn = new OracleConnection(connectionStr))
            {
                conn.Open();
                using (OracleCommand cmd = new OracleCommand(sql, conn))
                {
                    cmd.Parameters.AddRange(sp);
                    return cmd.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// 进口端获得表中数据
        /// </summary>
        /// <param name="strTableName">The table name.</param>
        /// <returns>全表数据</returns>
        public static DataTable GetDataByTableName(string strTableName)
        {
            // Returns every row of the table in one fill.
            return GetDataTable("select * from " + strTableName);
        }

        /// <summary>
        /// 进口端有日期字段获得表中数据
        /// </summary>
        /// <param name="strTableName">The table name.</param>
        /// <param name="strColumnName">Name of the column.</param>
        /// <param name="strColumnValue">The column value.</param>
        /// <returns>插入日期之后的数据</returns>
        public static DataTable GetDataByDateColumn(string strViewName,string strViewSQL,string strTableName, string strColumnName, string strColumnValue)
        {
            DataTable dt = new DataTable();
            try
            {
                string sql = "";
                // The view path compares the column directly with the string. The table path
                // formats the column with the same fixed-width, most-significant-first pattern as
                // GetMaxTimeByTableName, so string order matches time order. Strict > leaves out
                // rows at exactly the stored maximum.
                if (strViewName == strTableName && !string.IsNullOrWhiteSpace(strViewName))
                    sql = $"{strViewSQL} where {strColumnName}> :columnValue";
                else
                    sql = "select * from " + strTableName + " where to_char(" + strColumnName + ", 'yyyy-mm-dd hh24:mi:ss') > :columnValue";
                AppLog.Info(sql);
                DataTable dtTmp = GetDataTable(sql, new OracleParameter("columnValue", (object)strColumnValue ?? DBNull.Value));
                //进行特殊数据日期类型字段处理
                Dictionary<string, string> DictSpecialField = GetSpecialOperaField(strTableName);
                if (DictSpecialField.Count > 0)
                    dt = DateAndTimeTypeOpera(dtTmp, DictSpecialField);
                else
                    dt = dtTmp;
            }
            catch(Exception ex)
            {
                AppLog.Error(ex.Message);
                // Only failures outside GetDataTable reach here, since it swallows its own.
                throw ex;
            }
            return dt;
        }

        /// <summary>
        /// 获得当前账户可查询表格名称
        /// </summary>
        /// <param name="strUserName"></param>
        /// <returns></returns>
        public static Dictionary<string, DataTable> GetAllTableNameAndStructure(string strUserName)
        {
            Dictionary<string, DataTable> dictTableNames = new Dictionary<string, DataTable>();
            try
            {
                string strsql = "";
                // Each listed name gets a zero-row query; names whose query fails give a table
                // with no columns and are left out of the result.
                DataTable dtTable = GetDataTable("select table_name from user_tab_comments");
                DataTable DtStructure = new DataTable();
                foreach (DataRow dr in dtTable.Rows)
                {
                    string strTableName= dr[0].ToString();
                    strsql = $"SELECT * FROM {strTableName} where 1=0";
                    DtStructure = GetDataTable(strsql);
                    if (DtStructure != null&&DtStructure.Columns.Count>0)
                        dictTableNames.Add(strTableName.ToUpper(), DtStructure);
                }
            }
            catch(Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            return dictTableNames;
        }

        /// <summary>
        /// 测试连接
        /// </summary>
        /// <returns></returns>
        public static bool TestLink()
        {
            // True only when Open succeeds; the connection is closed again at once by the using
            // block.
            bool result = false;
            using (OracleConnection conn = new OracleConnection(connectionStr))
            {
                try
                {
                    conn.Open();
                    result = true;
                }
                catch (Exception ex)
                {
                    result = false;
                    AppLog.Error(ex.Message);
                }
            }
            return result;
            
        }

        private static Dictionary<string, string> GetSpecialOperaField(string strTableName)
        {
            Dictionary<string, string> dictSpecialOperaField = new Dictionary<string, string>();
            DataTable dt = new DataTable();
            try
            {
                // Maps column name to data type for columns typed DATE or TIME. Keys keep Oracle's
                // stored case and are matched against DataTable column names by the dictionary's
                // ordinal comparer.
                string strSQl = "SELECT * FROM user_tab_columns WHERE TABLE_NAME=:tableName";
                dt = GetDataTable(strSQl, new OracleParameter("tableName", strTableName.ToUpper()));
                foreach (DataRow dr in dt.Rows)
                {
                    if (dr["data_type"].ToString().ToLower() == "date"|| dr["data_type"].ToString().ToLower() == "time")
                    {
                        dictSpecialOperaField.Add(dr["column_name"].ToString(), dr["data_type"].ToString());
                    }
                }
            }
            catch(Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            return dictSpecialOperaField;
        }

        /// <summary>
        /// Copies the table column by column in the same order, giving DATE and TIME columns a
        /// string type and keeping other columns' types.
        /// </summary>
        internal static DataTable DateAndTimeTypeOpera(DataTable dt,Dictionary<string,string> DictSpecialField)
        {
            DataTable dtNew = new DataTable();
            foreach (DataColumn dc in dt.Columns)
            {
                if (DictSpecialField.ContainsKey(dc.ColumnName))
                {
                    string strDataTypeName = DictSpecialField[dc.ColumnName];
                    switch (strDataTypeName.ToUpper())
                    {
                        case "DATE":
                            dtNew.Columns.Add(dc.ColumnName,typeof(string));
                            break;
                        case "TIME":
                            dtNew.Columns.Add(dc.ColumnName, typeof(string));
                            break;
                        default:
                            dtNew.Columns.Add(dc.ColumnName, dc.DataType);
                            break;
                    }
                }
                else
                {
                    dtNew.Columns.Add(dc.ColumnName, dc.DataType);
                }
            }
            foreach (DataRow dr in dt.Rows)
            {
                DataRow drNew = dtNew.NewRow();
                foreach (DataColumn dc in dtNew.Columns)
                {
                    if (!DictSpecialField.ContainsKey(dc.ColumnName))
                        drNew[dc.ColumnName] = dr[dc.ColumnName];
                    else
                    {
                        switch (DictSpecialField[dc.ColumnName].ToUpper())
                        {
                            case "DATE":
                                // A DATE value becomes "yyyy-MM-dd", so its time of day is
                                // dropped; DBNull values give "" and are left unset, so the new
                                // cell stays DBNull.
                                if (dr[dc.ColumnName] != null && dr[dc.ColumnName].ToString() != "")
                                    drNew[dc.ColumnName] = Convert.ToDateTime(dr[dc.ColumnName]).ToString("yyyy-MM-dd");
                                break;
                            case "TIME":
                                if (dr[dc.ColumnName] != null && dr[dc.ColumnName].ToString() != "")
                                    drNew[dc.ColumnName] = Convert.ToDateTime(dr[dc.ColumnName].ToString()).ToString("HH:mm:ss");
                                break;
                            default:
                                drNew[dc.ColumnName] = dr[dc.ColumnName];
                                break;
                        }
                    }
                }
                dtNew.Rows.Add(drNew);
            }
            return dtNew;
        }
    }
}
