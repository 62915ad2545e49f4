/*
 * Reads schema metadata and table data from a Kingbase database and writes synchronized rows back
 * to it, doing all database work through the static KingbaseHelper. The instance keeps no state of
 * its own, so CreateConnectString must run before any other call, and every KingbaseDAL object
 * then uses the settings last given to KingbaseHelper. Table structure is read by running a query
 * whose condition matches no rows, which yields the columns without data. Secondary sync pulls
 * rows newer than a timestamp and turns date and time columns into fixed-format strings.
 * InsertCnasData looks up each incoming row by its key fields and then inserts it, updates it or
 * leaves it alone. Most methods log exceptions with AppLog and return an empty table, false, empty
 * text or a status code; GetDataByDateColumn logs and rethrows.
 */
using CnasSynchronousCommon;
using Kdbndp;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CnasSynchrousModel;

namespace CnasSynchronusDAL
{
    /// <summary>
    /// Public methods hand back DataTables or plain values, so callers never see Kdbndp connection
    /// or command objects.
    /// </summary>
    public class KingbaseDAL
    {
        /// <summary>
        /// 创建金仓数据库连接库
        /// </summary>
        /// <param name="strIP"></param>
        /// <param name="strPort"></param>
        /// <param name="strName"></param>
        /// <param name="strUser"></param>
        /// <param name="strPwd"></param>
        public void CreateConnectString(string strIP, string strPort, string strName, string strUser, string strPwd)
        {
            // The settings are handed to KingbaseHelper.InitConnectionString; nothing is kept on
            // this instance.
            KingbaseHelper.InitConnectionString(strIP, strPort, strName, strUser, strPwd);
        }

        /// <summary>
        /// 创建金仓数据库连接库
        /// </summary>
        /// <param name="strConnectString"></param>
        public void CreateConnectString(string strConnectString)
        {
            // The full connection string is passed through unchanged to KingbaseHelper.
            KingbaseHelper.InitConnectionString(strConnectString);
        }

        /// <summary>
        /// 获得数据库表名
        /// </summary>
        /// <param name="strName"></param>
        /// <returns></returns>
        public DataTable GetTableNames(string strName)
        {
            DataTable dt = new DataTable();
            // Item1 of the returned pair is used as the catalog and Item2 as the schema in the
            // query below.
            var dbAndNamespace = KingbaseHelper.GetDatabaseAndNamespace(strName);
            string strSql = "SELECT table_name as TABNAME FROM information_schema.TABLES WHERE table_catalog=@catalog and table_schema=@schema  ";
            KdbndpParameter[] parameters = new KdbndpParameter[]
            {
                new KdbndpParameter("catalog", dbAndNamespace.Item1),
                new KdbndpParameter("schema", dbAndNamespace.Item2)
            };
            try
            {
                // On failure dt stays the empty table created above, so a caller sees the same
                // result for an error and for a schema with no tables.
                dt = KingbaseHelper.ExecuteDataSet(strSql, parameters).Tables[0];
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }

            return dt;
        }

        /// <summary>
        /// 获得数据库表的结构
        /// </summary>
        /// <param name="strTableName"></param>
        /// <param name="strViewName"></param>
        /// <param name="strViewSql"></param>
        /// <returns>表结构数据集</returns>
        public DataTable GetTableStruct(string strTableName, string strViewName, string strViewSql)
        {
            DataTable dt = new DataTable();
            // An empty name returns an empty table with no query; a null name throws here, before
            // the try block.
            if (strTableName.Length <= 0) return dt;
            string strSql = "";

            // When the view name equals the table name and is not blank, the view SQL is the
            // source, and the appended clause assumes that text can be followed by a WHERE.
            // Otherwise the query reads namespace.table, for example table t1 gives "SELECT * FROM
            // <namespace>.t1 Where 0=1". Since 0=1 is never true, the result has the columns and
            // types but no rows.
            if (strViewName == strTableName && !string.IsNullOrWhiteSpace(strViewName))
                strSql = strViewSql + " where 0=1";
            else
                strSql = string.Format("SELECT * FROM {1}.{0} Where 0=1", strTableName, KingbaseHelper.strNameSpace);

            try
            {
                AppLog.Error("===-222-==="+ strTableName+strSql);
                dt = KingbaseHelper.ExecuteDataSet(strSql, null).Tables[0];
                AppLog.Error("===-333-==="+ strTableName + "KingbaseHelper.ExecuteDataSet(strSql)" + dt);
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }

            return dt;
        }       
        

        /// <summary>
        /// 获得数据库表的结构
        /// </summary>
        /// <param name="strTableName"></param>
        /// <returns>表结构数据集</returns>
        public DataTable GetTableTypeAndLenth(string strTableName)
        {
            DataTable dt = new DataTable();

            // The aliases are quoted so the result columns keep their mixed-case names instead of
            // being folded to lower case.
            string strSql = "select COLUMN_NAME AS \"ColumnName\",IS_NULLABLE AS \"IsNullable\",DATA_TYPE AS \"DataType\",CHARACTER_MAXIMUM_LENGTH AS \"CharMaxLenth\",CHARACTER_OCTET_LENGTH AS \"CharOcterLenth\",NUMERIC_PRECISION AS \"NumericPrecision\",NUMERIC_SCALE AS \"NumericScale\" FROM information_schema.COLUMNS WHERE TABLE_NAME = @tablename and table_schema=@schema";
            // The schema comes from KingbaseHelper.strNameSpace, so only tables in the current
            // namespace are described, and the table name must match the stored name exactly.
            KdbndpParameter[] parameters = new KdbndpParameter[] { new KdbndpParameter("tablename", strTableName), new KdbndpParameter("schema", KingbaseHelper.strNameSpace) };
            try
            {               
                dt = KingbaseHelper.ExecuteDataSet(strSql, parameters).Tables[0];
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }             
            return dt;
        }

        /// <summary>
        /// 检查mac地址是否已存在
        /// </summary>
        /// <param name="strMac"></param>
        /// <returns>存在：True 不存在：False</returns>
        internal bool CheckMacMessage(string strMac)
        {
            bool bol = false;
            // Any matching row makes the result true. A failed query is logged and gives false,
            // the same answer as an address that is not there.
            string strSql = "select *  FROM macaddress WHERE MAC_ADDRESS=@mac";
            KdbndpParameter[] parameters = new KdbndpParameter[] { new KdbndpParameter("mac", strMac) };
            try
            {
                DataTable dt = KingbaseHelper.ExecuteDataSet(strSql, parameters).Tables[0];
                if (dt != null && dt.Rows.Count > 0)
                {
                    bol = true;
                }
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            return bol;
        }
       
        /// <summary>
        /// 金仓数据库插入器材化验数据
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="syncParamasInfos"></param>
        /// <param name="lstFixedValue"></param>
        /// <param name="strInstrumentColumn"></param>
        /// <returns>大于等于0：成功  小于0：失败</returns>
        public int InsertCnasData(DataTable dt, List<SyncParamasInfo> syncParamasInfos, List<CnasConditionMapValue> lstFixedValue, string strInstrumentColumn)
        {
            int iSendValue = 0;
            // An empty input table returns 0 before any query runs, which is the same code as
            // "nothing written".
            if (dt.Rows.Count <= 0) return 0;
            try
            {
                // Target fields flagged as keys become the match columns for ExistSingleCnasData
                // and the WHERE clause of GetUpdateSql.
                var query = from p in syncParamasInfos
                              where p.IfPrimaryKey == true
                              select new { p.TargetField };
                List<string> lstPrimaryColumn = new List<string>();
                foreach (var primary in query)
                {
                    lstPrimaryColumn.Add(primary.TargetField);
                }

                string strColumn = "";
                string strValue = "";                

                List<string> lstColumnName = new List<string>();

                // Builds the column list and the matching parameter list, skipping names already
                // seen regardless of case. Parameter names are lower-cased. For example, fields
                // Id, NAME and id give columns "Id,NAME," and values "@id,@name,", and
                // lstColumnName becomes [id, name].
                foreach (SyncParamasInfo sl in syncParamasInfos)
                {
                    if (!lstColumnName.Contains(sl.TargetField.ToLower()))
                    {
                        strColumn += sl.TargetField + ",";
                        strValue += string.Format("@{0},",sl.TargetField.ToLower());

                        lstColumnName.Add(sl.TargetField.ToLower());
                    }
                }
                if (lstFixedValue != null)
                {
                    foreach (CnasConditionMapValue sl in lstFixedValue)
                    {
                        // Fixed values apply only to the first mapping's target table, and that
                        // table is used for the whole insert.
                        if (sl.TableName != syncParamasInfos[0].TargetTable) continue;
                        if (!lstColumnName.Contains(sl.ColumnName.ToLower()))
                        {
                            strColumn += sl.ColumnName + ",";
                            strValue += string.Format("@{0},",sl.ColumnName.ToLower());

                            lstColumnName.Add(sl.ColumnName.ToLower());
                        }
                    }
                }

                if (!string.IsNullOrWhiteSpace(strInstrumentColumn))
                {
                    if (!lstColumnName.Contains(strInstrumentColumn.ToLower()))
                    {
                        strColumn += strInstrumentColumn + ",";
                        strValue += string.Format("@{0},",strInstrumentColumn);

                        lstColumnName.Add(strInstrumentColumn.ToLower());
                    }
                }                

                // Substring drops the trailing comma of each list. An empty syncParamasInfos makes
                // this line throw, which the catch turns into -1.
                string strInsertSql = string.Format("insert into {0}({1}) values({2})", syncParamasInfos[0].TargetTable, strColumn.Substring(0, strColumn.Length - 1), strValue.Substring(0, strValue.Length - 1));

                string strUpdateSql = "";

                // ExistSingleCnasData fills this through ref only when it finds matches. A value
                // left over from an earlier row is read only after a lookup that has just replaced
                // it.
                DataTable dtTemp = new DataTable();

                foreach (DataRow dr in dt.Rows)
                {
                    // One parameter per collected column, in the same order, taking values from
                    // the row by lower-cased name. The row's table must have every such column, or
                    // the indexer throws and the call returns -1 with earlier rows already
                    // written.
                    KdbndpParameter[] parametersToSave = new KdbndpParameter[lstColumnName.Count];
                    int i = 0;                    
                    foreach(string str in lstColumnName)
                    {
                        parametersToSave[i++] = new KdbndpParameter(str.ToLower(), dr[str.ToLower()]);
                    }
                    // The lookup returns 1 when matches exist, 0 when none exist or no key value
                    // was usable, and -1 when the lookup query failed; a -1 row is skipped without
                    // a write.
                    int iExist = ExistSingleCnasData(lstPrimaryColumn, syncParamasInfos[0].TargetTable, dr, ref dtTemp);
                    if (iExist == 1)
                    {
                        // Exactly one match is compared and possibly updated. Several matches are
                        // only logged, because an update by these keys would change them all.
                        if (dtTemp.Rows.Count == 1)
                        {
                            if (!CompareObjectOperation.DataRowCompare(dtTemp.Rows[0], dr, lstColumnName))
                            {
                                // The WHERE clause is built the same way as in
                                // ExistSingleCnasData, so when that found a match the update SQL
                                // here is not empty.
                                strUpdateSql = GetUpdateSql(lstColumnName, lstPrimaryColumn, syncParamasInfos[0].TargetTable, dr);

                                // Math.Max turns the -2 marker back into 0 before adding affected
                                // rows. For example, if row 1 matches unchanged (giving -2) and
                                // row 2 updates one record, the total becomes max(-2,0)+1 = 1.
                                iSendValue = Math.Max(iSendValue, 0) + KingbaseHelper.ExecuteNonQuery(strUpdateSql, parametersToSave);
                            }
                            else
                            {
                                // -2 means every row examined so far matched an identical record.
                                // It is set only while nothing has been written, so once a write
                                // succeeds the positive count is kept.
                                if (iSendValue == 0)
                                    iSendValue = -2;
                                AppLog.Info("更新时发现在数据库中相同关键字段数据一致。");
                            }
                        }
                        else
                        {
                            AppLog.Error("更新时发现在数据库中多条相同关键字段数据,请重新配置关键字段。");
                        }
                    }
                    else if (iExist == 0)
                    {
                        // Unmatched rows are inserted with the same parameter array as an update;
                        // the affected count adds to the total in the same way.
                        iSendValue = Math.Max(iSendValue, 0) + KingbaseHelper.ExecuteNonQuery(strInsertSql, parametersToSave);
                    }
                }
            }
            catch (Exception ex)
            {
                //写入中断（连接不通或数据库报错）都返回-1
                iSendValue = -1;
                // Whatever earlier rows already wrote is not undone here; only the return value
                // changes to -1.
                AppLog.Error(ex.Message);
            }
            return iSendValue;
        }

        /// <summary>
        /// 获取金仓器材更新的SQL
        /// </summary>
        /// <param name="lstColumnName">表字段名列表</param>
        /// <param name="lstPrimaryColumn">表主键或关键字段列表</param>
        /// <param name="strTableName">表名称</param>
        /// <param name="dr">要更新的数据行</param>
        /// <returns>更新SQL</returns>
        private string GetUpdateSql(List<string> lstColumnName, List<string> lstPrimaryColumn, string strTableName, DataRow dr)
        {
            // Builds "update table set c=@c,... where key=..." using the parameters InsertCnasData
            // already created for this row.
            string cmdText = "";
            //查询条件字段
            string strWhere = "";
            // Key values go into the SQL as quoted literals with single quotes doubled. An empty
            // value matches either '' or NULL, and key columns missing from the row's table are
            // skipped. For example, code = A'1 gives "code='A''1' and ".
            foreach (string str in lstPrimaryColumn)//参照Name列
            {
                if (dr.Table.Columns.Contains(str.ToString()))
                    if (dr[str.ToString()].ToString() != "")
                        strWhere = strWhere + str.ToString() + "='" + dr[str.ToString()].ToString().Replace("'", "''") + "' and ";
                    else
                        strWhere = strWhere + "(" + str.ToString() + "='" + dr[str.ToString()].ToString() + "' or " + str.ToString() + " is null) and ";

            }

            string strUpdateSql = "";
            //修改语句
            string strField = "";
            foreach (string str in lstColumnName)
            {
                // Every collected column, including the keys, is set from its @ parameter; the
                // names match the lower-cased parameters built by the caller.
                strField = strField + str + "=@" + str + ",";
            }

            // The length check requires at least one key condition; Substring cuts the trailing
            // "and " (four characters). With no usable key the empty string is returned.
            if ((strWhere.Length > 3) && (strField.Length > 0))
            {
                strUpdateSql = "update " + strTableName + " set " + strField.Substring(0, strField.Length - 1) + " where " + strWhere.Substring(0, strWhere.Length - 4);
            }
            return strUpdateSql;
        }

        /// <summary>
        /// 检查相同关键字段的数据是否存在
        /// </summary>
        /// <param name="lstPrimaryColumn"></param>
        /// <param name="strTableName"></param>
        /// <param name="dr"></param>
        /// <param name="dtSelect"></param>
        /// <returns></returns>
        private int ExistSingleCnasData(List<string> lstPrimaryColumn, string strTableName, DataRow dr, ref DataTable dtSelect)
        {
            // Returns 1 with the matching rows placed in dtSelect, 0 when there is no match or no
            // usable key, and -1 when the query gave no table.
            int isExist = 0;
            string strWhere = "", strSql = "";
            // The WHERE clause is built exactly as in GetUpdateSql, so both methods select the
            // same records.
            foreach (string str in lstPrimaryColumn)
            {
                if (dr.Table.Columns.Contains(str.ToString()))
                    if (dr[str.ToString()].ToString() != "")
                        strWhere = strWhere + str.ToString() + "='" + dr[str.ToString()].ToString().Replace("'", "''") + "' and ";
                    else
                        strWhere = strWhere + "(" + str.ToString() + "='" + dr[str.ToString()].ToString() + "' or " + str.ToString() + " is null) and ";
                else
                    continue;
            }
            if (strWhere.Length > 3)
                strSql = "select * from " + strTableName + " where " + strWhere.Substring(0, strWhere.Length - 4);
            // For tcoalweight (all lower or all upper case only), only records whose idbatch is
            // null or empty count as existing, so records with a batch set never block an insert.
            if (strWhere.Length > 3 && (strTableName.Equals("tcoalweight")||strTableName.Equals("TCOALWEIGHT")))
                strSql = "select * from " + strTableName + " where (idbatch is null or idbatch = '') and " + strWhere.Substring(0, strWhere.Length - 4);
            // With no key condition no query runs and 0 is returned, so the caller inserts the
            // row.
            if (strSql != "")
            {
                // A null result is treated as a failed query rather than as "no match".
                DataTable dtReturn = KingbaseHelper.ExecuteDataTable(strSql);
                if (dtReturn != null && dtReturn.Rows.Count > 0)
                {                
                    isExist = 1;
                    dtSelect = dtReturn;
                    AppLog.Info("插入前查询时存在重复数据：" + strSql);
                }
                else if (dtReturn == null)
                {
                    isExist = -1;
                    AppLog.Info("插入前查询时发生了异常：" + strSql);
                }
            }
            return isExist;
        }
        

        /// <summary>
        /// 登录名和密码进行数据校验
        /// </summary>
        /// <param name="strUserName"></param>
        /// <param name="strPwd"></param>
        /// <returns>系统登录的用户角色基本信息</returns>
        internal DataTable GetLoginNameByPwd(string strUserName, string strPwd)
        {
            DataTable dt = new DataTable();
            // user is quoted because it is a reserved word in this SQL dialect. The password is
            // compared to the stored column value exactly as given.
            string strSql = "select *  FROM \"user\" WHERE userid=@userid and password=@password";
            KdbndpParameter[] parameters = new KdbndpParameter[]
            {
                new KdbndpParameter("userid", strUserName),
                new KdbndpParameter("password", strPwd)
            };
            try
            {
                // No match and a failed query both return an empty table, so callers decide
                // success by the row count.
                dt = KingbaseHelper.ExecuteDataSet(strSql, parameters).Tables[0];
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            return dt;
        }      

        /// <summary>
        /// 判断数据库是否能够连接上
        /// </summary>
        /// <returns></returns>
        public bool LinkCnasTest()
        {
            // The connection settings last given to KingbaseHelper are used.
            return KingbaseHelper.TestConnectKingbase();
        }

        /// <summary>
        /// 根据表名获得修改时间字段的最大值（本地服务器）
        /// </summary>
        /// <param name="strTableName">表名</param>
        /// <param name="strDateColumn">修改时间字段名</param>
        /// <param name="strInstrumentColumn"></param>
        /// <param name="strInstrumentValue"></param>
        /// <returns>修改时间字段的最大值</returns>
        public string GetMaxTimeByTableName(string strTableName, string strDateColumn, string strInstrumentColumn, string strInstrumentValue)
        {
            string strMaxTime = "";
            try
            {
                // The column is cast to timestamp before max so text dates order by time, and the
                // result is cast back to text. For example, column upd, table t and instrument dev
                // = A give "SELECT CAST(max(CAST(upd AS timestamp)) AS varchar) FROM t where
                // dev='A'".
                string strSql = string.Format("SELECT CAST(max(CAST({0} AS timestamp)) AS varchar) FROM {1}", strDateColumn, strTableName);
                if (!string.IsNullOrWhiteSpace(strInstrumentColumn) && !string.IsNullOrWhiteSpace(strInstrumentValue))
                    strSql += string.Format(" where {0}='{1}'", strInstrumentColumn, strInstrumentValue.Replace("'", "''"));

                // The one-argument overload catches its own exceptions and gives "" or "1899-1-1",
                // so the catch below sees only failures that happen while the SQL is being built.
                string strDateTime = GetMaxTimeByTableName(strSql);
                // Text that does not parse as a date is discarded and "" is returned; an empty
                // table's max is NULL and ends up here as "".
                if (DateTime.TryParse(strDateTime, out _))
                {
                    strMaxTime = strDateTime;
                }
            }
            catch (Exception ex)
            {
                strMaxTime = "1899-1-1";
                AppLog.Error(ex.Message);
            }
            return strMaxTime;
        }

        /// <summary>
        /// 二次同步-根据时间获取数据
        /// </summary>
        /// <param name="strDBName">数据库名称</param>
        /// <param name="strViewName">视图名称</param>
        /// <param name="strViewSql">视图脚本</param>
        /// <param name="strTableName">表名称</param>
        /// <param name="strDateColumn">时间字段名称</param>
        /// <param name="strDate">时间</param>
        /// <returns>获取的表格数据</returns>
        internal DataTable GetDataByDateColumn(string strDBName, string strViewName, string strViewSql, string strTableName, string strDateColumn, string strDate)
        {
            DataTable dt = new DataTable();
            try
            {

                string strSql = "";
                // Single quotes in the date are doubled before the date is embedded as a literal;
                // a null date stays null and becomes an empty literal.
                string strSafeDate = strDate == null ? strDate : strDate.Replace("'", "''");
                // The view path puts the column name in as written. The table path quotes it, so
                // it must match the stored case. In both paths only rows strictly later than the
                // given time are returned.
                if (strViewName == strTableName && !string.IsNullOrWhiteSpace(strViewName))
                    strSql = strViewSql + " where " + strDateColumn + " >TO_TIMESTAMP('" + strSafeDate + "',  'YYYY-MM-DD HH24:MI:SS');";
                else
                    strSql = "select * from " + KingbaseHelper.strNameSpace + "." + strTableName + " where \"" + strDateColumn + "\">TO_TIMESTAMP('" + strSafeDate + "',  'YYYY-MM-DD HH24:MI:SS');";

                DataTable dtOpera = KingbaseHelper.ExecuteDataSet(strSql, null).Tables[0];

                // Date and time columns are looked up for strTableName in the current namespace,
                // even when the data came from the view SQL.
                Dictionary<string, string> dictSpeField = GetSpecialOperaField(KingbaseHelper.strNameSpace, strTableName);
                if (dictSpeField.Count > 0)
                    dt = DateAndTimeTypeOpera(dtOpera, dictSpeField);
                else
                    dt = dtOpera;
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
                // Unlike most methods here, the error is rethrown after logging, so the caller's
                // sync step sees the failure.
                throw ex;
            }

            return dt;
        }

        /// <summary>
        /// 二次同步-获取数据库下所有的表结构和表名
        /// </summary>
        /// <param name="strDBName">二次同步对应的数据库名</param>
        /// <returns>数据库下所有表名和对应的结构</returns>
        internal Dictionary<string, DataTable> GetAllTableNameAndStructure(string strDBName)
        {
            Dictionary<string, DataTable> dictTableNameStr = new Dictionary<string, DataTable>();
            try
            {
                DataTable dt = GetTableNames(strDBName);
                foreach (DataRow dr in dt.Rows)
                {
                    // The first column of each row is the table name from GetTableNames; an empty
                    // or failed name query produces an empty dictionary.
                    string strTableName = dr[0].ToString();
                    AppLog.Error("===---==="+ strTableName + "GetTableStruct(strTableName, )");
                    // Keys are upper-cased. Two names that differ only in case make Add throw; the
                    // catch then returns the tables collected so far. Empty view arguments force
                    // the plain table query in GetTableStruct.
                    dictTableNameStr.Add(strTableName.ToUpper(), GetTableStruct(strTableName, "", ""));
                }
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            return dictTableNameStr;
        }

        /// <summary>
        /// 根据sql获得时间字段的最大值（本地服务器）
        /// </summary>
        /// <param name="strSql"></param>
        /// <returns>修改时间字段的最大值</returns>
        public string GetMaxTimeByTableName(string strSql)
        {
            string strDateMax = "";
            try
            {
                DataTable dtTemp = KingbaseHelper.ExecuteDataSet(strSql, null).Tables[0];
                AppLog.Info("执行语句获得最晚时间:" + strSql);
                // A value is read only when exactly one row comes back; any other count leaves "".
                if (dtTemp != null && dtTemp.Rows.Count == 1)
                {
                    strDateMax = dtTemp.Rows[0][0].ToString();
                    AppLog.Info(string.Format("执行语句获得最晚时间:行数-({0}),列数-({1}),值-({2})", dtTemp.Rows.Count, dtTemp.Columns.Count, strDateMax));
                }
            }
            catch (Exception ex)
            {
                // "1899-1-1" is returned only when the connection itself is down. A query that
                // fails on a working connection returns "".
                if (!LinkCnasTest())
                {
                    strDateMax = "1899-1-1";
                }
                AppLog.Error(ex.Message);
            }
            return strDateMax;
        }

        /// <summary>
        /// 获取数据库中特殊类型的字段：date  time
        /// </summary>
        /// <param name="strDBName">数据库名称</param>
        /// <param name="strTableName">表名称</param>
        /// <returns></returns>
        private static Dictionary<string, string> GetSpecialOperaField(string strDBName, string strTableName)
        {
            Dictionary<string, string> dictColumnNameType = new Dictionary<string, string>();
            DataTable dtColumn = new DataTable();
            try
            {
                // Date and time columns are chosen by udt_name, the underlying type name, compared
                // case-insensitively.
                string strSql = "SELECT * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME=@tablename and table_schema=@schema";
                KdbndpParameter[] parameters = new KdbndpParameter[]
                {
                    new KdbndpParameter("tablename", strTableName),
                    new KdbndpParameter("schema", strDBName)
                };

                dtColumn = KingbaseHelper.ExecuteDataSet(strSql, parameters).Tables[0];

                foreach (DataRow dr in dtColumn.Rows)
                {
                    //特殊处理字段：日期类型和时间类型
                    if (dr["udt_name"].ToString().ToLower() == "date" || dr["udt_name"].ToString().ToLower() == "time")
                    {
                        // The key is the column name as stored, and it must match the DataTable
                        // column names exactly for DateAndTimeTypeOpera to find it. An error
                        // leaves the dictionary empty, and the caller then skips the conversion.
                        dictColumnNameType.Add(dr["column_name"].ToString(), dr["udt_name"].ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }

            return dictColumnNameType;
        }

        /// <summary>
        /// 数据表中确定的时间类型需要转换成  yyyy-MM-dd  HH:mm:ss
        /// </summary>
        /// <param name="dt">数据表</param>
        /// <param name="DictSpecialField">字段名称、类型集合</param>
        /// <returns></returns>
        private static DataTable DateAndTimeTypeOpera(DataTable dt, Dictionary<string, string> DictSpecialField)
        {
            // A new table is built because a column's type cannot be changed once it holds data;
            // only the listed date and time columns become string columns.
            DataTable dtResult = new DataTable();
            //添加列结构
            foreach (DataColumn dc in dt.Columns)
            {
                if (DictSpecialField.ContainsKey(dc.ColumnName))
                {
                    //特殊处理字段：日期类型和时间类型
                    string strType = DictSpecialField[dc.ColumnName];
                    switch (strType.ToUpper())
                    {
                        case "DATE":
                        case "TIME":
                            //存入的数据类型为：string
                            dtResult.Columns.Add(dc.ColumnName, typeof(string));
                            break;
                        default:
                            dtResult.Columns.Add(dc.ColumnName, dc.DataType);
                            break;
                    }
                }
                else
                {
                    dtResult.Columns.Add(dc.ColumnName, dc.DataType);
                }
            }
            //导入行数据
            foreach (DataRow drOpera in dt.Rows)
            {
                DataRow drTemp = dtResult.NewRow();
                foreach (DataColumn dc in dtResult.Columns)
                {
                    if (!DictSpecialField.ContainsKey(dc.ColumnName))
                        drTemp[dc.ColumnName] = drOpera[dc.ColumnName];
                    else
                    {
                        switch (DictSpecialField[dc.ColumnName].ToUpper())
                        {
                            case "DATE":
                                // A DBNull cell has empty text, so it is skipped and the new cell
                                // stays DBNull. A date is written as yyyy-MM-dd, and a time is
                                // parsed from its text and written as HH:mm:ss.
                                if (drOpera[dc.ColumnName] != null && drOpera[dc.ColumnName].ToString() != "")
                                    drTemp[dc.ColumnName] = Convert.ToDateTime(drOpera[dc.ColumnName]).ToString("yyyy-MM-dd");
                                break;
                            case "TIME":
                                if (drOpera[dc.ColumnName] != null && drOpera[dc.ColumnName].ToString() != "")
                                    drTemp[dc.ColumnName] = Convert.ToDateTime(drOpera[dc.ColumnName].ToString()).ToString("HH:mm:ss");
                                break;
                            default:
                                drTemp[dc.ColumnName] = drOpera[dc.ColumnName];
                                break;
                        }
                    }
                }
                // The row order and values of the source table are kept, apart from the converted
                // columns.
                dtResult.Rows.Add(drTemp);
            }
            return dtResult;
        }


        /// <summary>
        /// 获取表数据
        /// </summary>
        /// <param name="strSql"></param>
        /// <returns>表数据</returns>
        public DataTable GetTableData(string strSql)
        {
            DataTable dt = new DataTable();
            try
            {
                // The SQL runs as given with no parameters; an error is logged and an empty table
                // is returned.
                dt = KingbaseHelper.ExecuteDataSet(strSql, null).Tables[0];
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }

            return dt;
        }

        /// <summary>
        /// 设置表数据
        /// </summary>
        /// <param name="strSql"></param>
        /// <returns>是否有数据受到影响</returns>
        public bool InsertTableData(string strSql)
        {
            bool bol;
            try
            {
                // The result is true only when at least one row was affected. Zero rows and an
                // error both give false.
                bol = KingbaseHelper.ExecuteNonQuery(strSql, null) > 0;
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
                bol = false;
            }

            return bol;
        }
       
    }
}
