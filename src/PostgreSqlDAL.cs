/*
 * Reads schema and data from a PostgreSQL database and writes synchronized rows into it, all
 * through the static PostgreSQLHelper. The connection string set by CreateConnectString is
 * therefore state shared by every instance and must be set before any other call. GetTableNames
 * and GetTableStruct feed GetAllTableNameAndStructure, and GetDataByDateColumn fetches rows newer
 * than a timestamp, turning date and time columns into text. InsertCnasData is the write path: for
 * each row ExistSingleCnasData looks up stored rows by key, then the row is inserted, updated
 * through GetUpdateSql and GetWhereParameters, or skipped. Most methods log errors and return an
 * empty or default result instead of throwing.
 */
using CnasSynchronousCommon;
using CnasSynchrousModel;
using CnasSynchronusIDAL;
using Npgsql;
using NpgsqlTypes;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace CnasSynchronusDAL
{
    public class PostgreSqlDAL
    {


        #region 类实现函数

        /// <summary>
        /// Both overloads only set the connection string held by the static PostgreSQLHelper, so
        /// the setting applies to every PostgreSqlDAL instance.
        /// </summary>
        public void CreateConnectString(string strIP, string strPort, string strName, string strUser, string strPwd)
        {
            PostgreSQLHelper.InitConnectionString(strIP, strPort, strName, strUser, strPwd);
        }

        public void CreateConnectString(string strConnectString)
        {
            PostgreSQLHelper.InitConnectionString(strConnectString);
        }

        /// <summary>
        /// 获取postgreSql 数据库中的所有表名
        /// </summary>
        /// <param name="strName"></param>
        /// <returns></returns>
        public DataTable GetTableNames(string strName)
        {
            DataTable dt = new DataTable();
            // Lists the tables of the public schema in the catalog strName, one per row under
            // TABNAME; on failure the returned DataTable has no columns and no rows.
            string strSql = string.Format(@"SELECT table_name as TABNAME FROM information_schema.TABLES WHERE table_catalog='{0}'  and table_schema='public'", strName);
            try
            {
                dt = PostgreSQLHelper.ExecuteDataSet(strSql).Tables[0];
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            return dt;
        }

        /// <summary>
        /// 获取指定表的表结构
        /// </summary>
        /// <param name="strTableName"></param>
        /// <returns></returns>
        public DataTable GetTableStruct(string strTableName, string strViewName, string strViewSql)
        {
            DataTable dt = new DataTable();
            // An empty name returns an empty table at once; a null name throws here, since this
            // check is outside the try block.
            if (strTableName.Length <= 0)
            {
                return dt;
            }
            string strSql = "";
            //如果是视图，则需要特殊处理
            if (strViewName == strTableName && !string.IsNullOrWhiteSpace(strViewName))
                strSql = strViewSql + " where 0=1";
            else
                strSql = string.Format("SELECT * FROM {0} Where 0=1", strTableName);
            try
            {
                AppLog.Error("===-222-===" + strTableName + strSql);
                dt = PostgreSQLHelper.ExecuteDataSet(strSql).Tables[0];
                AppLog.Error("===-333-===" + strTableName + "PostgreSQLHelper.ExecuteDataSet(strSql)" + dt);
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            return dt;
        }

        /// <summary>
        /// 获取指定表的表结构及字段类型
        /// </summary>
        /// <param name="strTableName"></param>
        /// <returns></returns>
        public DataTable GetTableTypeAndLenth(string strTableName)
        {
            DataTable dt = new DataTable();
            // Reads each column's name, nullability, type, character lengths and numeric precision
            // and scale from information_schema.COLUMNS for the public schema only. The aliases
            // are quoted so the result columns keep mixed-case names such as ColumnName.
            string strSql = string.Format(@"select COLUMN_NAME AS ""ColumnName"",IS_NULLABLE AS ""IsNullable"",DATA_TYPE AS ""DataType"",CHARACTER_MAXIMUM_LENGTH AS ""CharMaxLenth"",CHARACTER_OCTET_LENGTH AS ""CharOcterLenth"",NUMERIC_PRECISION AS ""NumericPrecision"",NUMERIC_SCALE AS ""NumericScale"" FROM information_schema.COLUMNS WHERE TABLE_NAME = '{0}' and table_schema='public'", strTableName);
            try
            {
                dt = PostgreSQLHelper.ExecuteDataSet(strSql).Tables[0];
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            return dt;
        }

        /// <summary>
        /// 插入当前的cnas数据
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="syncParamasInfos"></param>
        /// <param name="lstFixedValue"></param>
        /// <returns></returns>
        public int InsertCnasData(DataTable dt, List<SyncParamasInfo> syncParamasInfos, List<CnasConditionMapValue> lstFixedValue, string strInstrumentColumn)
        {
            // Returns 0 for an empty table, -1 if anything throws, and -2 when every row so far
            // matched an identical stored row and nothing was written; otherwise it returns the
            // sum of affected rows. Example: rows [unchanged, new, changed] give -2, then 0+1=1,
            // then 1+1=2.
            int totalCount = 0;
            if (dt.Rows.Count <= 0)
            {
                return 0;
            }
            try
            {
                // Key columns are the TargetField names of the entries flagged IfPrimaryKey. With
                // none flagged, no stored row is ever found and each row is inserted.
                var query = from p in syncParamasInfos
                            where p.IfPrimaryKey
                            select new { p.TargetField };
                List<string> lstPrimaryColumn = new List<string>();
                foreach (var item in query)
                {
                    lstPrimaryColumn.Add(item.TargetField);
                }
                string strColName = "";
                string strRepVar = "";
                List<string> lstColumnName = new List<string>();
                // Builds the column list and the @name list together, dropping repeats by
                // lowercased name. lstColumnName keeps the lowercased names, which later serve
                // both as parameter names and as the row columns read from dt.
                foreach (SyncParamasInfo realItem in syncParamasInfos)
                {
                    if (!lstColumnName.Contains(realItem.TargetField.ToLower()))
                    {
                        strColName = strColName + realItem.TargetField + ",";
                        strRepVar += string.Format("@{0},", realItem.TargetField.ToLower());
                        lstColumnName.Add(realItem.TargetField.ToLower());
                    }
                }

                if (lstFixedValue != null)
                {
                    // Fixed-value entries add columns only when they belong to the target table of
                    // the first mapping. Their values are read from the row like every other
                    // column, so dt must already contain these columns.
                    foreach (CnasConditionMapValue item in lstFixedValue)
                    {
                        if (item.TableName != syncParamasInfos[0].TargetTable)
                            continue;
                        if (!lstColumnName.Contains(item.ColumnName.ToLower()))
                        {
                            strColName = strColName + item.ColumnName + ",";
                            strRepVar += string.Format("@{0},", item.ColumnName.ToLower());
                            lstColumnName.Add(item.ColumnName.ToLower());
                        }
                    }
                }

                // The instrument column is appended last, unless it is already among the mapped
                // columns.
                if (!string.IsNullOrWhiteSpace(strInstrumentColumn) && !lstColumnName.Contains(strInstrumentColumn.ToLower()))
                {
                    strColName = strColName + strInstrumentColumn + ",";
                    strRepVar += string.Format("@{0},", strInstrumentColumn);
                    lstColumnName.Add(strInstrumentColumn.ToLower());
                }

                // All rows go to the table of the first mapping; an empty mapping list throws here
                // and the call returns -1. Example: fields A and B plus instrument column Inst
                // give insert into T(A,B,Inst) values(@a,@b,@Inst).
                string strSql = string.Format("insert into {0}({1}) values({2})", syncParamasInfos[0].TargetTable, strColName.Substring(0, strColName.Length - 1), strRepVar.Substring(0, strRepVar.Length - 1));

                string strUpdateSql = "";

                DataTable dtSelect = new DataTable();

                foreach (DataRow row in dt.Rows)
                {
                    // Parameters are rebuilt for each row from the lowercased names. A name
                    // missing from dt throws, which stops the loop and returns -1, with any
                    // earlier rows already written.
                    NpgsqlParameter[] commandParameters = new NpgsqlParameter[lstColumnName.Count];
                    int i = 0;
                    foreach (string item2 in lstColumnName)
                    {
                        commandParameters[i++] = new NpgsqlParameter(item2, row[item2]);
                    }

                    //先查询，如果没有数据则插入数据，如果有数据则比较数据是否一致，不一致就更新
                    var iExist = ExistSingleCnasData(lstPrimaryColumn, syncParamasInfos[0].TargetTable, row, ref dtSelect);
                    //找到一条数据，进行更新 
                    if (iExist == 1)
                    {
                        if (dtSelect.Rows.Count == 1)
                        {
                            // An update is sent only when DataRowCompare reports the stored and
                            // incoming rows as not matching over lstColumnName.
                            if (!CompareObjectOperation.DataRowCompare(dtSelect.Rows[0], row, lstColumnName))
                            {
                                strUpdateSql = GetUpdateSql(lstColumnName, lstPrimaryColumn, syncParamasInfos[0].TargetTable, row);
                                // The update needs the column parameters plus the pkwhere
                                // parameters for its WHERE clause. Math.Max turns an earlier -2
                                // back into 0 before the count is added.
                                totalCount = Math.Max(totalCount, 0) + PostgreSQLHelper.ExecuteNonQuery(strUpdateSql, commandParameters.Concat(GetWhereParameters(lstPrimaryColumn, row)).ToArray());
                            }
                            else
                            {
                                // -2 is set only while nothing has been written, so a later real
                                // write replaces it.
                                if (totalCount == 0)
                                    totalCount = -2;
                                AppLog.Info("更新时发现在数据库中相同关键字段数据一致。");
                            }
                        }
                        else
                        {
                            // More than one stored row with the same key values is logged, and
                            // this row is skipped.
                            AppLog.Error("更新时发现在数据库中多条相同关键字段数据,请重新配置关键字段。");
                        }
                    }
                    //在客户端db中找到0条数据，进行插入
                    else if (iExist == 0)
                    {
                        // Inserts only when no stored row matched. A lookup result of -1 falls
                        // through both branches, so that row is neither inserted nor updated.
                        totalCount = Math.Max(totalCount, 0) + PostgreSQLHelper.ExecuteNonQuery(strSql, commandParameters);
                    }
                }
            }
            catch (Exception ex)
            {
                //写入中断（连接不通或数据库报错）都返回-1
                totalCount = -1;
                AppLog.Error(ex.Message);
            }
            return totalCount;
        }

        private string GetUpdateSql(List<string> lstColumnName, List<string> lstPrimaryColumn, string strTableName, DataRow dr)
        {
            string sqlWhere = "";

            int k = 0;
            foreach (string item in lstPrimaryColumn)
            {
                string strParamName = "@pkwhere" + (k++);
                if (dr.Table.Columns.Contains(item.ToString()))
                    if (dr[item.ToString()].ToString() != "")
                        sqlWhere = sqlWhere + item.ToString() + "=" + strParamName + " and ";
                    else
                        sqlWhere = sqlWhere + "(" + item.ToString() + "=" + strParamName + " or " + item.ToString() + " is null) and ";
            }
            string strUpdateSql = "";
            string sql = "";
            foreach (string item in lstColumnName)
            {
                sql = sql + item + "=@" + item + ",";
            }
            // Without any key clause the method returns an empty string. The Substrings drop the
            // trailing "and " of the last clause and the comma after the last assignment.
            if (sqlWhere.Length > 3 && sql.Length > 0)
                strUpdateSql = "update " + strTableName + " set " + sql.Substring(0, sql.Length - 1) + " where " + sqlWhere.Substring(0, sqlWhere.Length - 4);

            return strUpdateSql;

        }

        /// <summary>
        /// Each value is sent as text with NpgsqlDbType.Unknown, so PostgreSQL resolves its type
        /// against the compared key column. A DBNull cell becomes an empty string, which the
        /// or-is-null clause covers.
        /// </summary>
        private static NpgsqlParameter[] GetWhereParameters(List<string> lstPrimaryColumn, DataRow dr)
        {
            List<NpgsqlParameter> parameters = new List<NpgsqlParameter>();
            for (int k = 0; k < lstPrimaryColumn.Count; k++)
            {
                if (dr.Table.Columns.Contains(lstPrimaryColumn[k]))
                    parameters.Add(new NpgsqlParameter("pkwhere" + k, NpgsqlDbType.Unknown) { Value = dr[lstPrimaryColumn[k]].ToString() });
            }
            return parameters.ToArray();
        }

        /// <summary>
        /// Returns true when at least one macaddress row has this MAC. A null MAC is sent as
        /// DBNull, which an equality test never matches, and any error yields false.
        /// </summary>
        internal bool CheckMacMessage(string strMac)
        {
            bool flag = false;
            //注册时需要检查数据库MAC是否重复
            string strSql = "select *  FROM macaddress WHERE MAC_ADDRESS=@mac";
            try
            {
                NpgsqlParameter[] parameters = new NpgsqlParameter[] { new NpgsqlParameter("mac", (object)strMac ?? DBNull.Value) };
                DataTable dt = PostgreSQLHelper.ExecuteDataTable(strSql, parameters);
                if (dt != null && dt.Rows.Count > 0)
                {
                    flag = true;
                }
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            return flag;
        }

        /// <summary>
        /// Returns 1 and puts the matches in dtSelect when stored rows share the row's key values.
        /// Returns -1 when the helper returns null, and 0 when nothing matches or the row has none
        /// of the key columns. Exceptions are not caught here and reach the caller's catch.
        /// </summary>
        private int ExistSingleCnasData(List<string> lstPrimaryColumn, string strTableName, DataRow dr, ref DataTable dtSelect)
        {
            int iRet = 0;

            string sqlWhere = "";

            string sql = "";
            int k = 0;
            foreach (string item in lstPrimaryColumn)
            {
                string strParamName = "@pkwhere" + (k++);
                if (dr.Table.Columns.Contains(item.ToString()))
                    if (dr[item.ToString()].ToString() != "")
                        sqlWhere = sqlWhere + item.ToString() + "=" + strParamName + " and ";
                    else
                        sqlWhere = sqlWhere + "(" + item.ToString() + "=" + strParamName + " or " + item.ToString() + " is null) and ";
            }
            if (sqlWhere.Length > 3)
                sql = "select * from " + strTableName + " where " + sqlWhere.Substring(0, sqlWhere.Length - 4);
            //这里不能将包含交接批次号的纳入
            if (sqlWhere.Length > 3 && (strTableName.Equals("tcoalweight") || strTableName.Equals("TCOALWEIGHT")))
                sql = "select * from " + strTableName + " where (idbatch is null or idbatch = '') and " + sqlWhere.Substring(0, sqlWhere.Length - 4);
            if (sql != "")
            {
                DataTable dt = PostgreSQLHelper.ExecuteDataTable(sql, GetWhereParameters(lstPrimaryColumn, dr));
                if (dt != null && dt.Rows.Count > 0)
                {
                    iRet = 1;
                    dtSelect = dt;
                    AppLog.Info("插入前查询时存在重复数据：" + sql);
                }
                else if(dt ==null)
                {
                    iRet = -1;
                    AppLog.Info("插入前查询时发生了异常：" + sql);
                }
            }

            return iRet;
        }



        /// <summary>
        /// 根据用户名和密码判断登录是否成功
        /// </summary>
        /// <param name="strUserName"></param>
        /// <param name="strPwd"></param>
        /// <returns></returns>
        internal DataTable GetLoginNameByPwd(string strUserName, string strPwd)
        {
            DataTable dt = new DataTable();
            string strSql = "select *  FROM \"user\" WHERE userid=@userid and password=@password";
            try
            {
                NpgsqlParameter[] parameters = new NpgsqlParameter[]
                {
                    new NpgsqlParameter("userid", (object)strUserName ?? DBNull.Value),
                    new NpgsqlParameter("password", (object)strPwd ?? DBNull.Value)
                };
                dt = PostgreSQLHelper.ExecuteDataTable(strSql, parameters) ?? new DataTable();
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            return dt;
        }

        /// <summary>
        /// 测试连接pgsql数据库
        /// </summary>
        /// <returns></returns>
        public bool LinkCnasTest()
        {
          return  PostgreSQLHelper.TestConnectPostgreSQL();
        }

        /// <summary>
        /// 获取指定表的指定时间最大字段
        /// </summary>
        /// <param name="strTableName"></param>
        /// <param name="strDateColumn"></param>
        /// <returns></returns>
        public string GetMaxTimeByTableName(string strTableName, string strDateColumn, string strInstrumentColumn, string strInstrumentValue)
        {
            string strDate = "";
            try
            {
                // Casts the date column to timestamp, takes the maximum and returns it as text,
                // optionally limited to one instrument's rows. A result that DateTime.TryParse
                // rejects, including an empty table where max is NULL, gives an empty string.
                string strSql = string.Format("SELECT CAST(max(CAST({0} AS timestamp)) AS varchar) FROM {1}", strDateColumn, strTableName);
                if (!string.IsNullOrWhiteSpace(strInstrumentColumn) && !string.IsNullOrWhiteSpace(strInstrumentValue))
                    strSql += string.Format(" where {0}='{1}'", strInstrumentColumn, strInstrumentValue);
                string dMaxDate = GetMaxTimeByTableName(strSql);
                if (DateTime.TryParse(dMaxDate, out _))
                {
                    strDate = dMaxDate;
                }
            }
            catch (Exception ex)
            {
                strDate = "1899-1-1";
                AppLog.Error(ex.Message);
            }
            return strDate;
        }

        public string GetMaxTimeByTableName(string strSql)
        {
            string strDate = "";
            try
            {
                var  dt = PostgreSQLHelper.ExecuteDataSet(strSql).Tables[0];
                AppLog.Info("执行语句获得最晚时间:" + strSql);
                if (dt != null && dt.Rows.Count == 1)
                {
                    strDate = dt.Rows[0][0].ToString();
                    AppLog.Info(string.Format("执行语句获得最晚时间:行数-({0}),列数-({1}),值-({2})", dt.Rows.Count, dt.Columns.Count, strDate));
                }
            }
            catch (Exception ex)
            {
                // Separates an unreachable database, reported as 1899-1-1, from a query error on a
                // live connection, which leaves the empty string. 1899-1-1 parses, so the caller
                // passes it on.
                if (!LinkCnasTest())
                {
                    strDate = "1899-1-1";
                }
                AppLog.Error(ex.Message);
            }
            return strDate;
        }

        internal DataTable GetDataByDateColumn(string strDBName, string strViewName, string strViewSql, string strTableName, string strDateColumn, string strDate)
        {
            DataTable dt = new DataTable();
            try
            {
                // Selects rows whose quoted, case-sensitive date column is later than strDate,
                // read as YYYY-MM-DD HH24:MI:SS, e.g. 2021-03-29 09:00:00. For a view the
                // condition is appended to its SQL, which must have no WHERE clause of its own; a
                // table is named as database.public.table.
                string strSql = "";
                //如果是视图，则需要特殊处理
                if ( strViewName == strTableName && !string.IsNullOrWhiteSpace(strViewName))
                    strSql = strViewSql + " where \""+ strDateColumn+"\" >TO_TIMESTAMP('" + strDate + "',  'YYYY-MM-DD HH24:MI:SS');";
                else
                    strSql = "select * from " + strDBName + ".public." + strTableName + " where \""+ strDateColumn + "\">TO_TIMESTAMP('" + strDate + "',  'YYYY-MM-DD HH24:MI:SS');";
                DataTable dt2 = PostgreSQLHelper.ExecuteDataSet(strSql).Tables[0];
                // Date and time columns are looked up in the public schema; if there are any, the
                // table is rebuilt with them as text.
                Dictionary<string, string> dictSpecialField = GetSpecialOperaField("public", strTableName); //返回日期和时间类型的字段及其类型（表在public模式下）
                if (dictSpecialField.Count > 0)
                    dt = DateAndTimeTypeOpera(dt2, dictSpecialField);
                else
                    dt = dt2;

            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
                // Unlike the other readers, this method rethrows the error after logging it.
                throw ex;
            }

            return dt;
        }

        internal Dictionary<string, DataTable> GetAllTableNameAndStructure(string strDBName)
        {
            Dictionary<string, DataTable> dictTable = new Dictionary<string, DataTable>();
            try
            {
                DataTable dtTableName = GetTableNames(strDBName);
                foreach (DataRow row in dtTableName.Rows)
                {
                    string strTableName = row[0].ToString();
                    AppLog.Error("===---===" + strTableName + "GetTableStruct(strTableName, )");
                    // Keys are upper-cased table names. Two tables that differ only in case make
                    // Add throw, and the catch then returns the tables collected so far.
                    dictTable.Add(strTableName.ToUpper(), GetTableStruct(strTableName, "", ""));
                }
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            return dictTable;
        }

        #endregion 类实现函数

        private static Dictionary<string, string> GetSpecialOperaField(string strDBName, string strTableName)
        {
            Dictionary<string, string> pairs = new Dictionary<string, string>();//列名，列类型
            DataTable dtColumn = new DataTable();
            try
            {
                // strDBName is matched against table_schema. Only the udt_name values date and
                // time are kept, so timestamp columns stay as they are.
                string strSql = string.Format("SELECT * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='{0}' and table_schema='{1}'", strTableName, strDBName);
                dtColumn = PostgreSQLHelper.ExecuteDataSet(strSql).Tables[0];
                foreach (DataRow dr in dtColumn.Rows)
                {
                    if (dr["udt_name"].ToString().ToLower() == "date" || dr["udt_name"].ToString().ToLower() == "time")
                    {
                        pairs.Add(dr["column_name"].ToString(), dr["udt_name"].ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            return pairs;
        }

        /// <summary>
        /// Copies dt into a new table where date and time columns are typed string and all other
        /// columns keep their type.
        /// </summary>
        private static DataTable DateAndTimeTypeOpera(DataTable dt, Dictionary<string, string> DictSpecialField)
        {
            DataTable dtReturn = new DataTable();
            foreach (DataColumn dc in dt.Columns)
            {
                if (DictSpecialField.ContainsKey(dc.ColumnName))
                {
                    string strType = DictSpecialField[dc.ColumnName];

                    switch (strType.ToUpper())
                    {
                        case "DATE":
                        case "TIME":
                            dtReturn.Columns.Add(dc.ColumnName, typeof(string));
                            break;
                        default:
                            dtReturn.Columns.Add(dc.ColumnName, dc.DataType);
                            break;
                    }
                }
                else
                {
                    dtReturn.Columns.Add(dc.ColumnName, dc.DataType);
                }
            }
            foreach (DataRow dr in dt.Rows)
            {
                DataRow newDr = dtReturn.NewRow();
                foreach (DataColumn dc in dtReturn.Columns)
                {
                    if (!DictSpecialField.ContainsKey(dc.ColumnName))
                        newDr[dc.ColumnName] = dr[dc.ColumnName];
                    else
                    {
                        switch (DictSpecialField[dc.ColumnName].ToUpper())
                        {
                            case "DATE":
                                // Empty or null cells stay DBNull, and dates are written as
                                // yyyy-MM-dd, e.g. 2021-03-29.
                                if (dr[dc.ColumnName] != null && dr[dc.ColumnName].ToString() != "")
                                    newDr[dc.ColumnName] = Convert.ToDateTime(dr[dc.ColumnName]).ToString("yyyy-MM-dd");//根据需求
                                break;
                            case "TIME":
                                // The value goes through ToString first, so a value that is not a
                                // DateTime, such as a TimeSpan of 09:30:00, can be parsed as a
                                // time of day. It is then formatted as HH:mm:ss.
                                if (dr[dc.ColumnName] != null && dr[dc.ColumnName].ToString() != "")
                                    newDr[dc.ColumnName] = Convert.ToDateTime(dr[dc.ColumnName].ToString()).ToString("HH:mm:ss");//根据需求
                                break;
                            default:
                                newDr[dc.ColumnName] = dr[dc.ColumnName];
                                break;


                        }
                    }
                }
                dtReturn.Rows.Add(newDr);
            }

            return dtReturn;
        }

        public DataTable GetTableData(string strSql)
        {
            DataTable dt = new DataTable();
            try
            {
                // Runs any query text and returns its first result table, or an empty table after
                // logging an error.
                dt = PostgreSQLHelper.ExecuteDataSet(strSql).Tables[0];
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            return dt;
        }

        public bool InsertTableData(string strSql)
        {
            bool flag = false;
            try
            {
                // True only when at least one row was affected; errors give false.
                flag = PostgreSQLHelper.ExecuteNonQuery(strSql) > 0;
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
                return false;
            }
            return flag;
        }
    }
}
