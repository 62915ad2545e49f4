/*
 * Reads from and writes to a Dameng database for a sync process: it stores connection setup in
 * DamengHelper, lists tables, returns empty-row schemas and column metadata, finds the latest
 * timestamp for incremental pulls, and fetches rows newer than a given time with date and time
 * columns turned into formatted strings. InsertCnasData is the main write path: it builds one
 * parameterized insert, then for each row looks up stored rows by the configured key columns and
 * inserts, updates when values differ, or skips. Most methods log errors and return an empty or
 * default value. The only shared state is DamengHelper's static connection string and ServerHost,
 * so CreateConnectString must run first.
 */
using CnasSynchronousCommon;
using CnasSynchronusIDAL;
using CnasSynchrousModel;
using Dm;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace CnasSynchronusDAL
{
    /// <summary>
    /// 达梦数据库
    /// </summary>
    public class DmDAL
    {
        /// <summary>
        /// 达梦连接信息
        /// </summary>
        public void CreateConnectString(string strIP, string strPort, string strName, string strUser, string strPwd)
        {
            // The five-argument form also sets DamengHelper.ServerHost, which GetTableStruct and
            // GetDataByDateColumn split for their schema prefix.
            DamengHelper.InitConnectionString(strIP, strPort, strName, strUser, strPwd);
        }

        public void CreateConnectString(string strConnectString)
        {
            // Leaves ServerHost untouched, so the schema-prefixed queries still depend on an
            // earlier five-argument call.
            DamengHelper.InitConnectionString(strConnectString);
        }

        #region Cnas与worldlist系统交互

        /// <summary>
        /// 获取表名
        /// </summary>
        /// <param name="strName"></param>
        /// <returns></returns>
        public DataTable GetTableNames(string strName)
        {
            DataTable dtTables = new DataTable();
            // Lists the current user's tables in tablespace MAIN under the alias TABNAME;
            // GetAllTableNameAndStructure reads the first column of each row.
            string sql = @"SELECT table_name as TABNAME FROM user_tables WHERE  TABLESPACE_NAME='MAIN'";
            try
            {
                dtTables = DamengHelper.ExecuteDataSet(sql).Tables[0];
            }
            catch (Exception ex)
            {
                // On failure the empty, columnless DataTable created above is returned, so callers
                // see no tables rather than an error.
                AppLog.Error(ex.Message);
            }
            return dtTables;
        }

        public DataTable GetTableStruct(string strTableName, string strViewName, string strViewSql)
        {
            DataTable dtDataTema = new DataTable();
            if (strTableName.Length <= 0) return dtDataTema;

            string strSelectsql = "";

            // When the view name equals the table name and is not blank, the stored view SQL gets
            // " where 0=1" appended, so that SQL must end where a WHERE clause can follow.
            // Otherwise the schema is the second dot-separated part of ServerHost: "APP.MAIN" with
            // table T gives "SELECT * FROM MAIN.T Where 0=1". This runs before the try, so a
            // ServerHost without a dot throws to the caller.
            if (strViewName == strTableName && !string.IsNullOrWhiteSpace(strViewName))
                strSelectsql = strViewSql + " where 0=1";
            else
                strSelectsql = $"SELECT * FROM {DamengHelper.ServerHost.Split('.')[1]}.{strTableName} Where 0=1";

            try
            {
                // The always-false condition returns no rows but the full column schema, which is
                // the structure handed back.
                dtDataTema = DamengHelper.ExecuteDataSet(strSelectsql).Tables[0];
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            return dtDataTema;
        }

        /// <summary>
        /// 获取达梦表的字段和数据类型
        /// </summary>
        /// <param name="strTableName"></param>
        /// <returns></returns>
        public DataTable GetTableTypeAndLenth(string strTableName)
        {
            DataTable dtDataTema = new DataTable();
            // Reads column metadata for the current user's schema; the quoted aliases keep their
            // mixed case, and DATA_LENGTH fills both length columns. The table name is compared as
            // an exact string, so its case must match the catalog.
            string strSelectsql = $@"SELECT 
                COLUMN_NAME AS ""ColumnName"",
                NULLABLE AS ""IsNullable"",
                DATA_TYPE AS ""DataType"",
                DATA_LENGTH AS ""CharMaxLenth"",
                DATA_LENGTH AS ""CharOcterLenth"",
                DATA_PRECISION AS ""NumericPrecision"",
                DATA_SCALE AS ""NumericScale"" 
                FROM USER_TAB_COLUMNS 
                WHERE TABLE_NAME = '{strTableName}'";
            try
            {
                dtDataTema = DamengHelper.ExecuteDataSet(strSelectsql).Tables[0];
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            return dtDataTema;
        }

        #region 处理插入时关键字段
        /// <summary>
        /// 插入 cnas检验结果
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="syncParamasInfos"></param>
        /// <param name="lstFixedValue"></param>
        /// <param name="strInstrumentColumn"></param>
        /// <returns></returns>
        public int InsertCnasData(DataTable dt, List<SyncParamasInfo> syncParamasInfos, List<CnasConditionMapValue> lstFixedValue, string strInstrumentColumn)
        {
            int iCount = 0;
            // Returns 0 for no rows, -1 if anything throws, -2 when some row was unchanged and no
            // row was written, otherwise the rows written. Example: rows unchanged, new, new give
            // -2, then Math.Max(-2,0)+1 = 1, then 2.
            if (dt.Rows.Count <= 0) return 0;
            try
            {
                // Key columns are the mappings flagged IfPrimaryKey, in mapping order; since they
                // are mapped columns too, their parameters exist for the update's WHERE clause.
                var dicPrimaryColumn = syncParamasInfos.Where(p => p.IfPrimaryKey).Select(p => new { p.TargetField });
                List<string> lstPrimaryColumn = new List<string>();
                foreach (var v in dicPrimaryColumn)
                {
                    lstPrimaryColumn.Add(v.TargetField);
                }

                string strColumn = "";
                string strValue = "";

                // Lowercased, de-duplicated names that serve both as parameter names and as
                // lookups into each DataRow; each must exist as a column of dt, or dr[strCol]
                // throws and the whole call returns -1.
                List<string> lstColumnName = new List<string>();
                foreach (SyncParamasInfo item in syncParamasInfos)
                {
                    // Target fields differing only in case are added once, keeping the first
                    // spelling in the column list.
                    if (!lstColumnName.Contains(item.TargetField.ToLower()))
                    {
                        strColumn = strColumn + item.TargetField + ",";
                        strValue = strValue + $":{item.TargetField.ToLower()}" + ",";
                        lstColumnName.Add(item.TargetField.ToLower());
                    }
                }
                if (lstFixedValue != null)
                {
                    foreach (CnasConditionMapValue m in lstFixedValue)
                    {
                        // Fixed values apply only to the first mapping's target table;
                        // syncParamasInfos must hold at least one entry, or this index throws into
                        // the catch.
                        if (m.TableName != syncParamasInfos[0].TargetTable)
                            continue;

                        if (!lstColumnName.Contains(m.ColumnName.ToLower()))
                        {
                            strColumn = strColumn + m.ColumnName + ",";
                            strValue = strValue + $":{m.ColumnName.ToLower()}" + ",";
                            lstColumnName.Add(m.ColumnName.ToLower());
                        }
                    }
                }
                // The instrument column is appended unless a mapping or fixed value already named
                // it.
                if (!string.IsNullOrWhiteSpace(strInstrumentColumn) && !lstColumnName.Contains(strInstrumentColumn.ToLower()))
                {
                    strColumn = strColumn + strInstrumentColumn + ",";
                    strValue = strValue + $":{strInstrumentColumn}" + ",";
                    lstColumnName.Add(strInstrumentColumn.ToLower());
                }
                // Substring drops each trailing comma: mappings A and B on table T give "insert
                // into T(A,B) values(:a,:b)".
                string strSql = $"insert into {syncParamasInfos[0].TargetTable}({strColumn.Substring(0, strColumn.Length - 1)}) values({strValue.Substring(0, strValue.Length - 1)})";
                string strUpdateSql = "";
                // Reused across rows; ExistSingleCnasData replaces it only when it finds a match.
                DataTable dtSelect = new DataTable();
                foreach (DataRow dr in dt.Rows)
                {
                    // A new parameter array for each row, in lstColumnName order, shared by
                    // whichever of the insert or the update runs.
                    DmParameter[] parms = new DmParameter[lstColumnName.Count];
                    int pos = 0;
                    foreach (string strCol in lstColumnName)
                    {
                        parms[pos++] = new DmParameter(strCol,dr[strCol]);
                    }
                    // 1 means matches exist, 0 none or no usable key condition, -1 a null query
                    // result; rows with -1 are skipped without changing the count.
                    int iExist = ExistSingleCnasData(lstPrimaryColumn, syncParamasInfos[0].TargetTable, dr,ref dtSelect);
                    //存在
                    if (iExist == 1)
                    {
                        //更新
                        if (dtSelect.Rows.Count == 1)
                        {
                            // Compared only over the listed columns; an identical stored row
                            // causes no write.
                            if (!CompareObjectOperation.DataRowCompare(dtSelect.Rows[0], dr, lstColumnName))
                            {
                                strUpdateSql = GetUpdateSql(lstColumnName, lstPrimaryColumn, syncParamasInfos[0].TargetTable, dr);
                                // Math.Max lifts a -2 back to 0 before adding the affected rows.
                                iCount = Math.Max(iCount, 0) + DamengHelper.ExecuteNonQuery(strUpdateSql, parms);
                            }
                            else
                            {
                                // -2 is set only while nothing has been counted, so a later write
                                // still returns a positive count.
                                if (iCount == 0)
                                    iCount = -2;
                                AppLog.Info("更新时发现在数据库中相同关键字段数据一致。");
                            }
                        }
                        else
                        {
                            // With more than one match the row is skipped and the count left as it
                            // is.
                            AppLog.Error($"更新时发现在数据库中多条相同关键字段数据,请重新配置关键字段。");
                        }
                    }
                    else if (iExist == 0)
                    {
                        iCount = Math.Max(iCount, 0) + DamengHelper.ExecuteNonQuery(strSql, parms);
                    }
                }
            }
            catch (Exception ex)
            {
                //写入中断（连接不通或数据库报错）都返回-1
                iCount = -1;
                // The loop stops at the first exception, but rows already written stay, because
                // each ExecuteNonQuery committed its own transaction.
                AppLog.Error(ex.Message);
            }
            return iCount;
        }

        /// <summary>
        /// Example: columns a and b with key K holding a value give "update T set a=:a,b=:b where
        /// K=:k"; a blank key value becomes "(K='' or K is null)" with no parameter. Keys missing
        /// from the row's table are left out.
        /// </summary>
        private string GetUpdateSql(List<string> lstColumnName, List<string> lstPrimaryColumn, string strTableName, DataRow dr)
        {
            string strPrimaryWhere = "";        //根据关键字查询条件
            foreach (string strP in lstPrimaryColumn)
            {
                if (dr.Table.Columns.Contains(strP.ToString()))
                    if (dr[strP.ToString()].ToString() != "")
                        strPrimaryWhere = strPrimaryWhere + strP.ToString() + "=:" + strP.ToString().ToLower() + " and ";
                    else
                        strPrimaryWhere = strPrimaryWhere + "(" + strP.ToString() + "='' or " + strP.ToString() + " is null) and ";
            }

            string strUpdate = "";
            string strValue = "";
            foreach (string item in lstColumnName)
            {
                strValue = strValue + item.ToString() + $"=:{item}" + ",";
            }

            // Length > 3 means at least one key condition exists; otherwise an empty string is
            // returned. The Substring drops the final "and ".
            if (strPrimaryWhere.Length > 3 && strValue.Length > 0)
                strUpdate = "update " + strTableName + " set " + strValue.Substring(0, strValue.Length - 1) + " where " + strPrimaryWhere.Substring(0, strPrimaryWhere.Length - 4);

            return strUpdate;
        }
        private int ExistSingleCnasData(List<string> lstPrimaryColumn, string strTableName, DataRow dr,ref DataTable dtSelect)
        {
            // Builds the same key conditions as GetUpdateSql but binds parameters only for
            // non-blank values. Returns 1 and replaces dtSelect when rows match, 0 when none match
            // or no key condition could be built, -1 when the result is null; a query exception
            // propagates to InsertCnasData.
            int iRet = 0;                       //0代表不存在
            string strWhere = "";
            string strSql = "";
            List<DmParameter> lstParams = new List<DmParameter>();

            foreach (string strP in lstPrimaryColumn)
            {
                if (dr.Table.Columns.Contains(strP.ToString()))
                    if (dr[strP.ToString()].ToString() != "")
                    {
                        strWhere = strWhere + strP.ToString() + "=:" + strP.ToString().ToLower() + " and ";
                        lstParams.Add(new DmParameter(strP.ToString().ToLower(), dr[strP.ToString()]));
                    }
                    else
                        strWhere = strWhere + "(" + strP.ToString() + "='' or " + strP.ToString() + " is null) and ";
            }

            if (strWhere.Length > 3)
                strSql = "select * from " + strTableName + " where " + strWhere.Substring(0, strWhere.Length - 4);

            if (strSql != "")
            {
                DataTable dtQuery = DamengHelper.ExecuteDataTable(strSql, lstParams.ToArray());
                if (dtQuery != null && dtQuery.Rows.Count > 0)
                {
                    iRet = 1;       //1代表存在
                    dtSelect = dtQuery;
                    AppLog.Info("插入前查询时存在重复数据：" + strSql);
                }
                else if (dtQuery == null)
                {
                    iRet = -1;      //查询出现异常
                    AppLog.Info("插入前查询时发生了异常：" + strSql);
                }
            }

            return iRet;
        }

        /// <summary>
        /// 测试达梦连接是否通畅
        /// </summary>
        /// <returns></returns>
        public bool LinkCnasTest()
        {
            return DamengHelper.TestConnectDameng();
        }
        #endregion
        /// <summary>
        /// 根据表名获取 时间字段的最大时间
        /// </summary>
        /// <param name="strTableName"></param>
        /// <param name="strDateColumn"></param>
        /// <returns></returns>
        public string GetMaxTimeByTableName(string strTableName,string strDateColumn, string strInstrumentColumn, string strInstrumentValue)
        {
            string strTime = "";
            try
            {
                // Example: table T, date column D, instrument column INS and value X give "SELECT
                // TO_CHAR(MAX(D), 'YYYY-MM-DD HH24:MI:SS') FROM T WHERE INS='X'"; the filter is
                // added only when both instrument arguments are non-blank.
                string strSql = $"SELECT TO_CHAR(MAX({strDateColumn}), 'YYYY-MM-DD HH24:MI:SS') FROM {strTableName}";
                if(!string.IsNullOrWhiteSpace(strInstrumentColumn) && !string.IsNullOrWhiteSpace(strInstrumentValue))
                    strSql = strSql + $" WHERE {strInstrumentColumn}='{strInstrumentValue}'";
                string strTimeTmp = GetMaxTimeByTableName(strSql);
                // An empty table yields NULL, read back as an empty string, which fails to parse
                // and leaves strTime empty; the "1899-1-1" fallback from the helper is kept if it
                // parses.
                if(DateTime.TryParse(strTimeTmp, out _))
                {
                    strTime = strTimeTmp;
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown here also returns the "1899-1-1" fallback.
                strTime = "1899-1-1";
                AppLog.Error(ex.Message);
            }
            return strTime;
        }
        /// <summary>
        /// 根据时间字段获取数据
        /// </summary>
        /// <param name="strDBName"></param>
        /// <param name="strViewName"></param>
        /// <param name="strViewSql"></param>
        /// <param name="strTableName"></param>
        /// <param name="strDateColumn"></param>
        /// <param name="strDate"></param>
        /// <returns></returns>
        internal DataTable GetDataByDateColumn(string strDBName, string strViewName, string strViewSql, string strTableName, string strDateColumn, string strDate)
        {
            DataTable dtRet = new DataTable();
            try
            {
                string strSql ="";
                // Only rows strictly later than strDate are read, so rows at exactly the previous
                // maximum are not fetched again; strDate must fit the 'YYYY-MM-DD HH24:MI:SS'
                // pattern. The choice between view SQL and schema-prefixed table mirrors
                // GetTableStruct.
                if (strViewName == strTableName && !string.IsNullOrWhiteSpace(strViewName))
                    strSql = strViewSql + $" where {strDateColumn} > TO_DATE('{strDate}', 'YYYY-MM-DD HH24:MI:SS')";
                else
                    strSql = $"select * from {DamengHelper.ServerHost.Split('.')[1]}.{strTableName} where {strDateColumn} > TO_DATE('{strDate}', 'YYYY-MM-DD HH24:MI:SS')";
                DataTable dt = DamengHelper.ExecuteDataSet(strSql).Tables[0];
                // Date and time columns are looked up by strTableName; the copy and reformat runs
                // only when at least one is found.
                Dictionary<string, string> DictSpecialField = GetSpecialOperaField(strDBName, strTableName);
                if (DictSpecialField.Count > 0)
                    dtRet = DateAndTimeTypeOpera(dt, DictSpecialField);
                else
                    dtRet = dt;
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
                // Unlike the other readers in this class, errors are rethrown after logging.
                throw ex;
            }
            return dtRet;
        }

        /// <summary>
        /// 获取达梦全部表名和结构
        /// </summary>
        /// <param name="strDBName"></param>
        /// <returns></returns>
        internal Dictionary<string,DataTable> GetAllTableNameAndStructure(string strDBName)
        {
            Dictionary<string, DataTable> dictTableAndStructur=new Dictionary<string, DataTable>();
            try
            {
                DataTable dtTable = GetTableNames(strDBName);
                foreach(DataRow dr in dtTable.Rows)
                {
                    // Keys are uppercased; a duplicate key makes Add throw, and the catch then
                    // returns the entries gathered so far.
                    string strTableName = dr[0].ToString();
                    // Empty view arguments send GetTableStruct down the ServerHost schema path.
                    dictTableAndStructur.Add(strTableName.ToUpper(), GetTableStruct(strTableName,"", ""));
                }
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            return dictTableAndStructur;
        }
        #endregion

        #region 私有方法
        private string GetMaxTimeByTableName(string strSql)
        {
            string strMaxTime = "";
            try
            {
                DataTable dt = DamengHelper.ExecuteDataSet(strSql).Tables[0];
                // MAX returns a single row, so exactly one row is expected; its value is kept as
                // text.
                if (dt != null && dt.Rows.Count == 1)
                {
                    strMaxTime = dt.Rows[0][0].ToString();
                }
            }
            catch (Exception ex)
            {
                //询问网络是否通畅
                if (!LinkCnasTest())
                {
                    // When the query fails and the database is also unreachable, "1899-1-1" is
                    // returned; if the database still answers, the query error leaves an empty
                    // string.
                    strMaxTime = "1899-1-1";
                }
                AppLog.Error(ex.Message);
            }
            return strMaxTime;
        }

        /// <summary>
        /// 获取数据类型为date和time的字段名
        /// </summary>
        /// <param name="strDBName"></param>
        /// <param name="strTableName"></param>
        /// <returns></returns>
        private Dictionary<string, string> GetSpecialOperaField(string strDBName, string strTableName)
        {
            Dictionary<string, string> dictSpecial = new Dictionary<string, string>();
            try
            {
                // Keys are catalog column names and values are lowercased type names; only
                // datetime, date, time and timestamp columns are kept, and errors give an empty
                // dictionary.
                string strSql = "SELECT COLUMN_NAME, DATA_TYPE FROM USER_TAB_COLUMNS WHERE TABLE_NAME='" + strTableName + "'";
                DataTable dt = DamengHelper.ExecuteDataSet(strSql).Tables[0];
                foreach (DataRow dr in dt.Rows)
                {
                    string strDataType = dr["DATA_TYPE"].ToString().ToLower();
                    if (strDataType == "datetime" || strDataType == "date" || strDataType == "time"|| strDataType == "timestamp")
                    {
                        dictSpecial.Add(dr["COLUMN_NAME"].ToString(), strDataType);
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            return dictSpecial;
        }

        /// <summary>
        /// 处理dataTable中的特殊字段,返回结果集
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="DictSpecialField"></param>
        private DataTable DateAndTimeTypeOpera(DataTable dt, Dictionary<string, string> DictSpecialField)
        {
            DataTable dtRet = new DataTable();
            //调整数据结构
            foreach (DataColumn dcColumn in dt.Columns)
            {
                // Names are matched with the dictionary's default case-sensitive comparison, so
                // result column names must equal catalog names exactly.
                if (DictSpecialField.ContainsKey(dcColumn.ColumnName))
                {
                    string strDateType = DictSpecialField[dcColumn.ColumnName];
                    // date, time and timestamp columns become string columns; a datetime column
                    // keeps its original type.
                    switch (strDateType.ToLower())
                    {
                        case "date":
                        case "time":
                        case "timestamp":
                            dtRet.Columns.Add(dcColumn.ColumnName, typeof(string));
                            break;

                        default:
                            dtRet.Columns.Add(dcColumn.ColumnName, dcColumn.DataType);
                            break;
                    }
                }
                else
                {
                    dtRet.Columns.Add(dcColumn.ColumnName, dcColumn.DataType);
                }
            }
            //赋值
            foreach (DataRow dr in dt.Rows)
            {
                DataRow drNew = dtRet.NewRow();
                foreach (DataColumn dcColumn in dtRet.Columns)
                {
                    if (!DictSpecialField.ContainsKey(dcColumn.ColumnName))
                        drNew[dcColumn.ColumnName] = dr[dcColumn.ColumnName];
                    else
                    {
                        // DBNull gives an empty ToString, so null values are skipped and stay
                        // DBNull in the new row.
                        if (dr[dcColumn.ColumnName] != null && dr[dcColumn.ColumnName].ToString() != "")
                        {
                            // date is formatted as "yyyy-MM-dd", time as "HH:mm:ss" and timestamp
                            // as "yyyy-MM-dd HH:mm:ss", each after Convert.ToDateTime.
                            switch (DictSpecialField[dcColumn.ColumnName].ToLower())
                            {
                                case "date":
                                    drNew[dcColumn.ColumnName] = Convert.ToDateTime(dr[dcColumn.ColumnName]).ToString("yyyy-MM-dd");
                                    break;
                                case "time":
                                    drNew[dcColumn.ColumnName] = Convert.ToDateTime(dr[dcColumn.ColumnName]).ToString("HH:mm:ss");
                                    break;
                                case "timestamp":
                                    drNew[dcColumn.ColumnName] = Convert.ToDateTime(dr[dcColumn.ColumnName]).ToString("yyyy-MM-dd HH:mm:ss");
                                    break;
                                default:
                                    // datetime values reach this branch and are copied unchanged.
                                    drNew[dcColumn.ColumnName] = dr[dcColumn.ColumnName];
                                    break;
                            }
                        }
                    }
                }
                dtRet.Rows.Add(drNew);
            }
            return dtRet;
        }
        #endregion

        public DataTable GetTableData(string strSql)
        {
            DataTable dtDataTema = new DataTable();
            try
            {
                // Runs the given SQL as is; failures give an empty table.
                dtDataTema = DamengHelper.ExecuteDataSet(strSql).Tables[0];
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            return dtDataTema;
        }

        public bool InsertTableData(string strSql)
        {
            try
            {
                // True only when at least one row is affected; failures are logged and give false.
                return DamengHelper.ExecuteNonQuery(strSql) > 0;
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            return false;
        }

        public string GetLoginNameByPwd(string strUser, string strPwd)
        {
            string strLoginName = "";
            try
            {
                // Both values are bound as parameters; the first row's first column is returned,
                // or an empty string if no row matches or the query fails.
                string strSql = @"SELECT loginname FROM sys_user WHERE username=:username and password=:pwd";
                DataTable dtDataTema = DamengHelper.ExecuteDataTable(strSql, new DmParameter("username", strUser), new DmParameter("pwd", strPwd));
                if (dtDataTema != null && dtDataTema.Rows.Count > 0)
                {
                    strLoginName = dtDataTema.Rows[0][0].ToString();
                }
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            return strLoginName;
        }


        public bool CheckMacMessage(string strMac)
        {
            bool bRet = false;
            try
            {
                string strSql = @"SELECT * FROM sys_mac WHERE mac=:mac";
                // True when any sys_mac row has this mac; errors give false.
                DataTable dtDataTema = DamengHelper.ExecuteDataTable(strSql, new DmParameter("mac", strMac));
                if (dtDataTema != null && dtDataTema.Rows.Count > 0)
                {
                    bRet = true;
                }
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            return bRet;
        }

        public bool CheckMacMessage(string strMac, string strUser)
        {
            bool bRet = false;
            try
            {
                string strSql = @"SELECT * FROM sys_mac WHERE mac=:mac and username=:username";
                // Both mac and username must match in the same row.
                DataTable dtDataTema = DamengHelper.ExecuteDataTable(strSql, new DmParameter("mac", strMac), new DmParameter("username", strUser));
                if (dtDataTema != null && dtDataTema.Rows.Count > 0)
                {
                    bRet = true;
                }
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            return bRet;
        }
    }
}
