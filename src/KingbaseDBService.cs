/*
 * Wraps KingbaseDAL so the sync program can use this database both as a source of measurement data
 * and as a target for CNAS tables. Each method creates its own KingbaseDAL, sets its connection
 * string, and forwards to one DAL method whose result it returns unchanged. Source-side calls take
 * KingbaseOpenParams and ConditionParams and use StrServer as the database name. Target-side calls
 * take a DataBaseInfo. Nothing is shared between calls, so the only requirement is complete
 * connection settings on each call.
 */
using System.Collections.Generic;
using System.Data;
using CnasSynchrousModel;
using CnasSynchronousCommon;
using CnasSynchronusIDAL;

namespace CnasSynchronusDAL
{
    /// <summary>
    /// KingbaseS1.2数据库服务层
    /// </summary>
    public class KingbaseDBService : IKingbaseDBService, ITargetDataBaseService, ISourceDataBaseService<KingbaseOpenParams, ConditionParams>
    {
        /// <summary>
        /// 测试链接数据库
        /// </summary>
        /// <param name="strHost"></param>
        /// <param name="strName"></param>
        /// <param name="strUser"></param>
        /// <param name="strPwd"></param>
        /// <returns></returns>
        public bool TestConnect(string strHost, string strName, string strUser, string strPwd, string strPort)
        {
            // A fresh KingbaseDAL per call keeps connection strings from leaking between calls.
            KingbaseDAL kingbaseDAL = new KingbaseDAL();
            // CreateConnectString expects the port second, but this method receives it last; the
            // arguments are reordered here.
            kingbaseDAL.CreateConnectString(strHost, strPort, strName, strUser, strPwd);
            // The boolean comes straight from LinkCnasTest for the settings just applied.
            return kingbaseDAL.LinkCnasTest();
        }
        /// <summary>
        /// 获取所有测项表(全量数据)
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public Dictionary<string, DataTable> GetInstrumentData(KingbaseOpenParams t)
        {
            KingbaseDAL kingbaseDAL = new KingbaseDAL();
            // StrServer serves as the database name for the connection.
            kingbaseDAL.CreateConnectString(t.StrHost, t.StrPort, t.StrServer, t.StrUser, t.StrPwd);
            // The same StrServer value names the database whose tables and structures are
            // collected into the returned dictionary.
            return kingbaseDAL.GetAllTableNameAndStructure(t.StrServer);
        }

        /// <summary>
        /// 获取测项表数据
        /// </summary>
        /// <param name="t"></param>
        /// <param name="u"></param>
        /// <returns></returns>
        public DataTable GetInstrumentDataByDate(KingbaseOpenParams t, ConditionParams u)
        {
            KingbaseDAL kingbaseDAL = new KingbaseDAL();
            kingbaseDAL.CreateConnectString(t.StrHost, t.StrPort, t.StrServer, t.StrUser, t.StrPwd);
            // The null-conditional access passes null for the view name and SQL when t.autoSql is
            // null, instead of throwing as the Dm and MySQL services would.
            return kingbaseDAL.GetDataByDateColumn(t.StrServer, t.autoSql?.KingbaseViewName,t.autoSql?.KingbaseViewSql, u.TableName, u.DateColumn, u.DateValue);
        }

        /// <summary>
        /// 获取表结构
        /// </summary>
        /// <param name="t"></param>
        /// <param name="u"></param>
        /// <returns></returns>
        public DataTable GetInstrumentDataStruct(KingbaseOpenParams t, ConditionParams u)
        {
            KingbaseDAL kingbaseDAL = new KingbaseDAL();
            kingbaseDAL.CreateConnectString(t.StrHost, t.StrPort, t.StrServer, t.StrUser, t.StrPwd);
            // autoSql is handled with ?. here as well. The table name precedes the view name and
            // SQL, unlike GetDataByDateColumn.
            return kingbaseDAL.GetTableStruct(u.TableName, t.autoSql?.KingbaseViewName, t.autoSql?.KingbaseViewSql);
        }

        /// <summary>
        /// 获取所有国家认可表列表
        /// </summary>
        /// <param name="dataBase"></param>
        /// <returns></returns>
        public DataTable GetAllCNASTablesName(DataBaseInfo dataBase)
        {
            KingbaseDAL kingbaseDAL = new KingbaseDAL();
            // Target-side connection settings all come from DataBaseInfo; DBName is also the
            // database whose table names are listed.
            kingbaseDAL.CreateConnectString(dataBase.DBHost, dataBase.DBPort, dataBase.DBName, dataBase.DBUser, dataBase.DBPwd);
            return kingbaseDAL.GetTableNames(dataBase.DBName);
        }

        /// <summary>
        /// 获取国家认可对应表结构
        /// </summary>
        /// <param name="strTableName"></param>
        /// <param name="dataBase"></param>
        /// <returns></returns>
        public DataTable GetCNASTablesStruct(string strTableName, DataBaseInfo dataBase)
        {
            KingbaseDAL kingbaseDAL = new KingbaseDAL();
            kingbaseDAL.CreateConnectString(dataBase.DBHost, dataBase.DBPort, dataBase.DBName, dataBase.DBUser, dataBase.DBPwd);
            // Empty strings replace the view name and SQL, so no configured view is forwarded for
            // CNAS tables.
            return kingbaseDAL.GetTableStruct(strTableName, "", "");
        }

        /// <summary>
        /// 插入数据到国家认可表
        /// </summary>
        /// <param name="dataBase"></param>
        /// <param name="syncParamasInfos"></param>
        /// <returns></returns>
        public int InsertDataToCNASTable(DataTable dt,DataBaseInfo dataBase, List<SyncParamasInfo> syncParamasInfos, string strInstrumentColumn, List<CnasConditionMapValue> lstFixedValue = null)
        {
            KingbaseDAL kingbaseDAL = new KingbaseDAL();
            kingbaseDAL.CreateConnectString(dataBase.DBHost, dataBase.DBPort, dataBase.DBName, dataBase.DBUser, dataBase.DBPwd);
            // lstFixedValue, possibly null by default, is passed before strInstrumentColumn
            // because the DAL orders them that way.
            return kingbaseDAL.InsertCnasData(dt, syncParamasInfos, lstFixedValue, strInstrumentColumn);
        }

        /// <summary>
        /// 获取国家认可表列类型和长度
        /// </summary>
        /// <param name="strTableName"></param>
        /// <param name="dataBase"></param>
        /// <returns></returns>
        public DataTable GetCNASTableTypeLenth(string strTableName, DataBaseInfo dataBase)
        {
            KingbaseDAL kingbaseDAL = new KingbaseDAL();
            kingbaseDAL.CreateConnectString(dataBase.DBHost, dataBase.DBPort, dataBase.DBName, dataBase.DBUser, dataBase.DBPwd);
            // The DAL's table of column types and lengths for strTableName is returned as is.
            return kingbaseDAL.GetTableTypeAndLenth(strTableName);
        }

        /// <summary>
        /// 使用用户名 密码 登录
        /// </summary>
        /// <param name="dataBase"></param>
        /// <param name="strUserName"></param>
        /// <param name="strPwd"></param>
        /// <returns></returns>
        public DataTable GetLoginNameByPwd(DataBaseInfo dataBase, string strUserName, string strPwd)
        {
            KingbaseDAL kingbaseDAL = new KingbaseDAL();
            kingbaseDAL.CreateConnectString(dataBase.DBHost, dataBase.DBPort, dataBase.DBName, dataBase.DBUser, dataBase.DBPwd);
            // Only the MD5 hash of the password reaches the DAL.
            strPwd = EncryptionOperation.GetMD5Hash(strPwd);
            // Unlike the Dm service, the DAL already returns a DataTable, which is passed straight
            // back.
            return kingbaseDAL.GetLoginNameByPwd(strUserName, strPwd);
        }

        /// <summary>
        /// mac地址授权验证
        /// </summary>
        /// <param name="dataBase"></param>
        /// <param name="strMac"></param>
        /// <returns></returns>
        public bool CheckMacMessage(DataBaseInfo dataBase, string strMac)
        {
            KingbaseDAL kingbaseDAL = new KingbaseDAL();
            kingbaseDAL.CreateConnectString(dataBase.DBHost, dataBase.DBPort, dataBase.DBName, dataBase.DBUser, dataBase.DBPwd);
            // The DAL decides whether strMac is accepted by the database in dataBase.
            return kingbaseDAL.CheckMacMessage(strMac);
        }

        /// <summary>
        /// mac地址授权验证
        /// </summary>
        /// <param name="strConnectionString"></param>
        /// <param name="strMac"></param>
        /// <returns></returns>
        public bool CheckMacMessage(string strConnectionString, string strMac)
        {
            KingbaseDAL kingbaseDAL = new KingbaseDAL();
            // This overload builds the DAL from a complete connection string rather than separate
            // settings.
            kingbaseDAL.CreateConnectString(strConnectionString);
            return kingbaseDAL.CheckMacMessage(strMac);
        }

        /// <summary>
        /// 获取表的最大时间
        /// </summary>
        /// <param name="strTableName"></param>
        /// <param name="strDateColumn"></param>
        /// <param name="strInstrumentColumn"></param>
        /// <param name="strInstrumentValue"></param>
        /// <returns></returns>
        public string GetMaxTimeByTableName(DataBaseInfo dataBase, string strTableName, string strDateColumn, string strInstrumentColumn, string strInstrumentValue)
        {
            KingbaseDAL kingbaseDAL = new KingbaseDAL();
            kingbaseDAL.CreateConnectString(dataBase.DBHost, dataBase.DBPort, dataBase.DBName, dataBase.DBUser, dataBase.DBPwd);
            // Table, date column, instrument column and instrument value go to the DAL in the same
            // order they arrive.
            return kingbaseDAL.GetMaxTimeByTableName(strTableName, strDateColumn, strInstrumentColumn, strInstrumentValue);
        }

        /// <summary>
        /// 获取表数据
        /// </summary>
        /// <param name="dataBase"></param>
        /// <param name="strSql"></param>
        /// <returns></returns>
        public DataTable GetTableData(DataBaseInfo dataBase, string strSql)
        {
            KingbaseDAL kingbaseDAL = new KingbaseDAL();
            kingbaseDAL.CreateConnectString(dataBase.DBHost, dataBase.DBPort, dataBase.DBName, dataBase.DBUser, dataBase.DBPwd);
            // strSql must be complete SQL for this database; it is not altered here.
            return kingbaseDAL.GetTableData(strSql);
        }

        /// <summary>
        /// 系统表操作
        /// </summary>
        /// <param name="dataBase"></param>
        /// <param name="strSql"></param>
        /// <returns></returns>
        public bool InsertTableData(DataBaseInfo dataBase, string strSql)
        {
            KingbaseDAL kingbaseDAL = new KingbaseDAL();
            kingbaseDAL.CreateConnectString(dataBase.DBHost, dataBase.DBPort, dataBase.DBName, dataBase.DBUser, dataBase.DBPwd);
            // Whatever statement strSql holds is executed through the DAL, and its bool result
            // returned.
            return kingbaseDAL.InsertTableData(strSql);
        }
    }
}
