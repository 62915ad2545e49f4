/*
 * Connects the sync program's source-side and target-side service interfaces to OracleDAL, which
 * is used only through static members. Each method first calls OracleDAL.CreateConnection with
 * host, database name, user, password and port. It then makes one static OracleDAL call and
 * returns its result. The query call takes no connection argument, so it depends on the settings
 * CreateConnection stored, and the two calls must stay in this order. Source-side methods use
 * OracleOpenParams and ConditionParams; target-side ones use DataBaseInfo.
 */
using System.Collections.Generic;
using System.Data;
using CnasSynchronousCommon;
using CnasSynchronusIDAL;
using CnasSynchrousModel;

namespace CnasSynchronusDAL
{
    /// <summary>
    /// oracle数据库服务层
    /// </summary>
    public partial class OracleDBService : IOracleService, ITargetDataBaseService, ISourceDataBaseService<OracleOpenParams, ConditionParams>
    {
        /// <summary>
        /// oracle检测授权
        /// </summary>
        /// <param name="dataBase"></param>
        /// <param name="strMac"></param>
        /// <returns></returns>
        public bool CheckMacMessage(DataBaseInfo dataBase, string strMac)
        {
            // CreateConnection takes the port last, unlike CreateConnectString in the other
            // services, which takes it second.
            OracleDAL.CreateConnection(dataBase.DBHost, dataBase.DBName, dataBase.DBUser, dataBase.DBPwd, dataBase.DBPort);
            // This static call uses the connection set on the line before.
            return OracleDAL.CheckMacMessage(strMac);
        }

        /// <summary>
        /// oracle查询库的所有表名
        /// </summary>
        /// <param name="dataBase"></param>
        /// <returns></returns>
        public DataTable GetAllCNASTablesName(DataBaseInfo dataBase)
        {
            OracleDAL.CreateConnection(dataBase.DBHost, dataBase.DBName, dataBase.DBUser, dataBase.DBPwd,dataBase.DBPort);
            // DBName is both part of the connection and the name whose tables are listed.
            return OracleDAL.GetTableNames(dataBase.DBName);
        }

        /// <summary>
        /// oracle查询所有表结构
        /// </summary>
        /// <param name="strTableName"></param>
        /// <param name="dataBase"></param>
        /// <returns></returns>
        public DataTable GetCNASTablesStruct(string strTableName, DataBaseInfo dataBase)
        {
            OracleDAL.CreateConnection(dataBase.DBHost, dataBase.DBName, dataBase.DBUser, dataBase.DBPwd, dataBase.DBPort);
            // Empty strings are passed for the view name and SQL, so no configured view applies to
            // CNAS tables.
            return OracleDAL.GetTableStruct(strTableName, "", "");
        }

        /// <summary>
        /// oracle查询列类型和长度
        /// </summary>
        /// <param name="strTableName"></param>
        /// <param name="dataBase"></param>
        /// <returns></returns>
        public DataTable GetCNASTableTypeLenth(string strTableName, DataBaseInfo dataBase)
        {
            OracleDAL.CreateConnection(dataBase.DBHost, dataBase.DBName, dataBase.DBUser, dataBase.DBPwd, dataBase.DBPort);
            // Returns the DAL's column types and lengths for strTableName.
            return OracleDAL.GetTableTypeAndLenth(strTableName);
        }

        /// <summary>
        /// oracle获取测项数据
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public Dictionary<string, DataTable> GetInstrumentData(OracleOpenParams t)
        {
            // StrServer is the database name for the connection, as in the other source-side
            // services.
            OracleDAL.CreateConnection(t.StrHost, t.StrServer, t.StrUser, t.StrPwd,t.StrPort);
            // The user name is passed here, where the other services pass the database name.
            return OracleDAL.GetAllTableNameAndStructure(t.StrUser);
        }
        /// <summary>
        /// oracle按日期获取数据
        /// </summary>
        /// <param name="t"></param>
        /// <param name="u"></param>
        /// <returns></returns>
        public DataTable GetInstrumentDataByDate(OracleOpenParams t, ConditionParams u)
        {
            OracleDAL.CreateConnection(t.StrHost, t.StrServer, t.StrUser, t.StrPwd, t.StrPort);
            // No database name is passed to GetDataByDateColumn here. t.autoSql must be non-null,
            // since its fields are read directly.
            return OracleDAL.GetDataByDateColumn(t.autoSql.OracleViewName, t.autoSql.OracleViewSql, u.TableName, u.DateColumn, u.DateValue);
        }

        /// <summary>
        /// oracle获取数据库表结构
        /// </summary>
        /// <param name="t"></param>
        /// <param name="u"></param>
        /// <returns></returns>
        public DataTable GetInstrumentDataStruct(OracleOpenParams t, ConditionParams u)
        {
            OracleDAL.CreateConnection(t.StrHost, t.StrServer, t.StrUser, t.StrPwd, t.StrPort);
            // GetTableDataStruct takes the view name and SQL before the table name.
            return OracleDAL.GetTableDataStruct(t.autoSql.OracleViewName, t.autoSql.OracleViewSql, u.TableName);
        }

        /// <summary>
        /// oracle获取登录用户数据
        /// </summary>
        /// <param name="dataBase"></param>
        /// <param name="strUserName"></param>
        /// <param name="strPwd"></param>
        /// <returns></returns>
        public DataTable GetLoginNameByPwd(DataBaseInfo dataBase, string strUserName, string strPwd)
        {
            OracleDAL.CreateConnection(dataBase.DBHost, dataBase.DBName, dataBase.DBUser, dataBase.DBPwd, dataBase.DBPort);
            // Only the MD5 hash of the password is handed to the DAL.
            strPwd = EncryptionOperation.GetMD5Hash(strPwd);
            return OracleDAL.GetLoginNameByPwd(strUserName, strPwd);
        }

        /// <summary>
        /// oracle获取目标表最大时间
        /// </summary>
        /// <param name="strTableName"></param>
        /// <param name="strDateColumn"></param>
        /// <param name="strInstrumentColumn"></param>
        /// <param name="strInstrumentValue"></param>
        /// <returns></returns>
        public string GetMaxTimeByTableName(DataBaseInfo dataBase, string strTableName, string strDateColumn, string strInstrumentColumn, string strInstrumentValue)
        {
            OracleDAL.CreateConnection(dataBase.DBHost, dataBase.DBName, dataBase.DBUser, dataBase.DBPwd, dataBase.DBPort);
            // Arguments are forwarded in order, and the DAL's string result is returned as is.
            return OracleDAL.GetMaxTimeByTableName(strTableName, strDateColumn, strInstrumentColumn, strInstrumentValue);
        }

        /// <summary>
        /// oracle插入数据
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="dataBase"></param>
        /// <param name="syncParamasInfos"></param>
        /// <param name="strInstrumentColumn"></param>
        /// <param name="lstFixedValue"></param>
        /// <returns></returns>
        public int InsertDataToCNASTable(DataTable dt, DataBaseInfo dataBase, List<SyncParamasInfo> syncParamasInfos, string strInstrumentColumn, List<CnasConditionMapValue> lstFixedValue = null)
        {
            OracleDAL.CreateConnection(dataBase.DBHost, dataBase.DBName, dataBase.DBUser, dataBase.DBPwd, dataBase.DBPort);
            // lstFixedValue, null by default, is passed ahead of strInstrumentColumn to match the
            // DAL.
            return OracleDAL.InsertCnasData(dt, syncParamasInfos, lstFixedValue, strInstrumentColumn);
        }

        /// <summary>
        /// oracle数据库测试
        /// </summary>
        /// <param name="strHost"></param>
        /// <param name="strName"></param>
        /// <param name="strUser"></param>
        /// <param name="strPwd"></param>
        /// <param name="strPort"></param>
        /// <returns></returns>
        public bool TestConnect(string strHost, string strName, string strUser, string strPwd, string strPort)
        {
            // The parameters already arrive in CreateConnection's order, so they pass straight
            // through.
            OracleDAL.CreateConnection(strHost, strName, strUser, strPwd, strPort);
            // TestLink reports on the settings stored by the line before.
            return OracleDAL.TestLink();
        }
    }
}
