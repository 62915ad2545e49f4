/*
 * Exposes MySQLDAL through the source-side and target-side service interfaces used by the sync
 * program. Every method constructs a new MySQLDAL, sets its connection string from the supplied
 * settings, and returns the result of a single DAL call. The login lookup first hashes the
 * password. Source-side calls read measurement tables, their data by date, or their structure
 * using MySQLOpenParams and ConditionParams. Target-side calls use DataBaseInfo to list, describe,
 * query or write CNAS tables. No state survives between calls.
 */
using System.Collections.Generic;
using System.Data;
using CnasSynchrousModel;
using CnasSynchronousCommon;
using CnasSynchronusIDAL;

namespace CnasSynchronusDAL
{
    /// <summary>
    /// mysql数据库服务层
    /// </summary>
    public class MySqlDBService : IMySqlDBService, ITargetDataBaseService, ISourceDataBaseService<MySQLOpenParams, ConditionParams>
    {
        /// <summary>
        /// 测试链接数据库
        /// </summary>
        /// <param name="strHost"></param>
        /// <param name="strName"></param>
        /// <param name="strUser"></param>
        /// <param name="strPwd"></param>
        /// <returns></returns>
        public bool TestConnect(string strHost, string strName, string strUser, string strPwd,string strPort)
        {
            // Each call gets its own MySQLDAL, so no connection string is reused from another
            // call.
            MySQLDAL mySqlDAL=new MySQLDAL();
            // The DAL wants host, port, name, user, password, so the port moves from last to
            // second place here.
            mySqlDAL.CreateConnectString(strHost, strPort, strName, strUser, strPwd);
            // The result is LinkCnasTest's answer for these settings.
            return mySqlDAL.LinkCnasTest();
        }
        /// <summary>
        /// 获取所有测项表(全量数据)
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public Dictionary<string, DataTable> GetInstrumentData(MySQLOpenParams t)
        {
            MySQLDAL mySqlDAL = new MySQLDAL();
            // StrServer is used as the database name when connecting.
            mySqlDAL.CreateConnectString(t.StrHost,t.StrPort,t.StrServer,t.StrUser,t.StrPwd);
            // StrServer also names the database whose table names and structures fill the returned
            // dictionary.
            return  mySqlDAL.GetAllTableNameAndStructure(t.StrServer);
        }

        /// <summary>
        /// 获取测项表数据
        /// </summary>
        /// <param name="t"></param>
        /// <param name="u"></param>
        /// <returns></returns>
        public DataTable GetInstrumentDataByDate(MySQLOpenParams t, ConditionParams u)
        {
            MySQLDAL mySqlDAL = new MySQLDAL();
            mySqlDAL.CreateConnectString(t.StrHost, t.StrPort, t.StrServer, t.StrUser, t.StrPwd);
            // t.autoSql is dereferenced directly, so it must be non-null. The view name and SQL go
            // first, then the table, date column and date value from u.
            return mySqlDAL.GetDataByDateColumn(t.StrServer, t.autoSql.MySqlViewName, t.autoSql.MySqlViewSql, u.TableName, u.DateColumn, u.DateValue);
        }

        /// <summary>
        /// 获取表结构
        /// </summary>
        /// <param name="t"></param>
        /// <param name="u"></param>
        /// <returns></returns>
        public DataTable GetInstrumentDataStruct(MySQLOpenParams t, ConditionParams u)
        {
            MySQLDAL mySqlDAL = new MySQLDAL();
            mySqlDAL.CreateConnectString(t.StrHost, t.StrPort, t.StrServer, t.StrUser, t.StrPwd);
            // GetTableStruct takes the table name before the view name and SQL.
            return mySqlDAL.GetTableStruct(u.TableName, t.autoSql.MySqlViewName, t.autoSql.MySqlViewSql);
        }

        /// <summary>
        /// 获取所有国家认可表列表
        /// </summary>
        /// <param name="dataBase"></param>
        /// <returns></returns>
        public DataTable GetAllCNASTablesName(DataBaseInfo dataBase)
        {
            MySQLDAL mySqlDAL = new MySQLDAL();
            // DBName is both the connection's database and the one whose table names are returned.
            mySqlDAL.CreateConnectString(dataBase.DBHost, dataBase.DBPort, dataBase.DBName, dataBase.DBUser, dataBase.DBPwd);
            return mySqlDAL.GetTableNames(dataBase.DBName);
        }

        /// <summary>
        /// 获取国家认可对应表结构
        /// </summary>
        /// <param name="strTableName"></param>
        /// <param name="dataBase"></param>
        /// <returns></returns>
        public DataTable GetCNASTablesStruct(string strTableName, DataBaseInfo dataBase)
        {
            MySQLDAL mySqlDAL = new MySQLDAL();
            mySqlDAL.CreateConnectString(dataBase.DBHost, dataBase.DBPort, dataBase.DBName, dataBase.DBUser, dataBase.DBPwd);
            // No view is involved for CNAS tables; empty strings fill the view name and SQL.
            return mySqlDAL.GetTableStruct(strTableName, "", "");
        }

        /// <summary>
        /// 插入数据到国家认可表
        /// </summary>
        /// <param name="dataBase"></param>
        /// <param name="syncParamasInfos"></param>
        /// <returns></returns>
        public int InsertDataToCNASTable(DataTable dt, DataBaseInfo dataBase, List<SyncParamasInfo> syncParamasInfos, string strInstrumentColumn, List<CnasConditionMapValue> lstFixedValue = null)
        {
            MySQLDAL mySqlDAL = new MySQLDAL();
            mySqlDAL.CreateConnectString(dataBase.DBHost, dataBase.DBPort, dataBase.DBName, dataBase.DBUser, dataBase.DBPwd);
            // The DAL's parameter order puts lstFixedValue, null unless given, ahead of
            // strInstrumentColumn.
            return mySqlDAL.InsertCnasData(dt, syncParamasInfos, lstFixedValue, strInstrumentColumn);
        }

        /// <summary>
        /// 获取国家认可表列类型和长度
        /// </summary>
        /// <param name="strTableName"></param>
        /// <param name="dataBase"></param>
        /// <returns></returns>
        public DataTable GetCNASTableTypeLenth(string strTableName, DataBaseInfo dataBase)
        {
            MySQLDAL mySqlDAL = new MySQLDAL();
            mySqlDAL.CreateConnectString(dataBase.DBHost, dataBase.DBPort, dataBase.DBName, dataBase.DBUser, dataBase.DBPwd);
            // Column types and lengths for strTableName come back as the DAL's table.
            return mySqlDAL.GetTableTypeAndLenth(strTableName);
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
            MySQLDAL mySqlDAL = new MySQLDAL();
            mySqlDAL.CreateConnectString(dataBase.DBHost, dataBase.DBPort, dataBase.DBName, dataBase.DBUser, dataBase.DBPwd);
            // The plain password is replaced by its MD5 hash before the DAL sees it.
            strPwd=EncryptionOperation.GetMD5Hash(strPwd);
            // The DAL's DataTable is returned directly, with no reshaping.
            return mySqlDAL.GetLoginNameByPwd(strUserName, strPwd);
        }

        /// <summary>
        /// mac地址授权验证
        /// </summary>
        /// <param name="dataBase"></param>
        /// <param name="strMac"></param>
        /// <returns></returns>
        public bool CheckMacMessage(DataBaseInfo dataBase, string strMac)
        {
            MySQLDAL mySqlDAL = new MySQLDAL();
            mySqlDAL.CreateConnectString(dataBase.DBHost, dataBase.DBPort, dataBase.DBName, dataBase.DBUser, dataBase.DBPwd);
            // The DAL checks strMac against the database described by dataBase.
            return mySqlDAL.CheckMacMessage(strMac);
        }

        /// <summary>
        /// mac地址授权验证
        /// </summary>
        /// <param name="strConnectionString"></param>
        /// <param name="strMac"></param>
        /// <returns></returns>
        public bool CheckMacMessage(string strConnectionString, string strMac)
        {
            MySQLDAL mySqlDAL = new MySQLDAL();
            // The caller supplies the full connection string in this overload.
            mySqlDAL.CreateConnectString(strConnectionString);
            return mySqlDAL.CheckMacMessage(strMac);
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
            MySQLDAL mySqlDAL = new MySQLDAL();
            mySqlDAL.CreateConnectString(dataBase.DBHost, dataBase.DBPort, dataBase.DBName, dataBase.DBUser, dataBase.DBPwd);
            // The four lookup arguments are forwarded in their original order, and the DAL's
            // string is returned unchanged.
            return mySqlDAL.GetMaxTimeByTableName(strTableName, strDateColumn, strInstrumentColumn, strInstrumentValue);
        }

        /// <summary>
        /// 获取表数据
        /// </summary>
        /// <param name="dataBase"></param>
        /// <param name="strSql"></param>
        /// <returns></returns>
        public DataTable GetTableData(DataBaseInfo dataBase, string strSql)
        {
            MySQLDAL mySqlDAL = new MySQLDAL();
            mySqlDAL.CreateConnectString(dataBase.DBHost, dataBase.DBPort, dataBase.DBName, dataBase.DBUser, dataBase.DBPwd);
            // strSql goes to the DAL untouched, so it must be valid SQL for this database.
            return mySqlDAL.GetTableData(strSql);
        }

        /// <summary>
        /// 系统表操作
        /// </summary>
        /// <param name="dataBase"></param>
        /// <param name="strSql"></param>
        /// <returns></returns>
        public bool InsertTableData(DataBaseInfo dataBase, string strSql)
        {
            MySQLDAL mySqlDAL = new MySQLDAL();
            mySqlDAL.CreateConnectString(dataBase.DBHost, dataBase.DBPort, dataBase.DBName, dataBase.DBUser, dataBase.DBPwd);
            // Any statement text is forwarded, and the DAL's success flag is returned.
            return mySqlDAL.InsertTableData(strSql);
        }
    }
}
