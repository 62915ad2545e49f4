/*
 * Serves the DB2 target database by handing every working call to a new SQLDB2DAL. Each such
 * method first builds the helper, then calls CreateConnectString with the host, database name,
 * user and password, then makes exactly one query or insert call, so no connection state is kept
 * on the service between calls. GetTableNames and GetTableTypeAndLenth get the configured DBUser
 * as an argument, next to the table name where one is given. GetTableData and InsertTableData
 * throw NotSupportedException, so callers cannot send raw SQL through this target.
 */
using CnasSynchronusIDAL;
using System;
using System.Collections.Generic;
using System.Data;
using CnasSynchrousModel;
using System.Data.Common;

namespace CnasSynchronusDAL
{
    /// <summary>
    /// DB2
    /// </summary>
    public class Db2DBService : IDB2DBService, ITargetDataBaseService
    {
        /// <summary>
        /// 获取DB2的表名
        /// </summary>
        /// <param name="dataBase"></param>
        /// <returns></returns>
        public DataTable GetAllCNASTablesName(DataBaseInfo dataBase)
        {
            SQLDB2DAL db2DAL = new SQLDB2DAL();
            db2DAL.CreateConnectString(dataBase.DBHost, dataBase.DBName, dataBase.DBUser, dataBase.DBPwd);
            return db2DAL.GetTableNames(dataBase.DBUser);
        }
        /// <summary>
        /// 获取对应表的结构
        /// </summary>
        /// <param name="strTableName"></param>
        /// <returns></returns>
        public DataTable GetCNASTablesStruct(string strTableName, DataBaseInfo dataBase)
        {
            SQLDB2DAL db2DAL = new SQLDB2DAL();
            db2DAL.CreateConnectString(dataBase.DBHost, dataBase.DBName, dataBase.DBUser, dataBase.DBPwd);
            return db2DAL.GetTableStruct(strTableName);
        }
        /// <summary>
        /// 获取cnas表结构 - 表名 _ 列名 _ 类型 -长度
        /// </summary>
        /// <param name="strTableName"></param>
        /// <returns></returns>
        public DataTable GetCNASTableTypeLenth(string strTableName, DataBaseInfo dataBase)
        {
            SQLDB2DAL db2DAL = new SQLDB2DAL();
            db2DAL.CreateConnectString(dataBase.DBHost, dataBase.DBName, dataBase.DBUser, dataBase.DBPwd);
            return db2DAL.GetTableTypeAndLenth(dataBase.DBUser, strTableName);
        }
        /// <summary>
        /// 校验：用户是否存在及密码是否正确
        /// </summary>
        /// <param name="strUserName"></param>
        /// <param name="strPwd"></param>
        /// <returns></returns>
        public DataTable GetLoginNameByPwd(DataBaseInfo dataBase, string strUserName, string strPwd)
        {
            SQLDB2DAL db2DAL = new SQLDB2DAL();
            db2DAL.CreateConnectString(dataBase.DBHost, dataBase.DBName, dataBase.DBUser, dataBase.DBPwd);
            // The password is replaced by its MD5 hash before the lookup, so the stored value it
            // is compared with must come from the same GetMD5Hash routine; a caller passing an
            // already hashed value would have it hashed a second time.
            strPwd = CnasSynchronousCommon.EncryptionOperation.GetMD5Hash(strPwd);
            return db2DAL.GetLoginNameByPwd(strUserName, strPwd);
        }
        /// <summary>
        /// 获取指定表中最新日期
        /// </summary>
        /// <param name="strTableName"></param>
        /// <param name="strDateColumn"></param>
        /// <returns></returns>
        public string GetMaxTimeByTableName(DataBaseInfo dataBase, string strTableName, string strDateColumn, string strInstrumentColumn, string strInstrumentValue)
        {
            SQLDB2DAL db2DAL = new SQLDB2DAL();
            db2DAL.CreateConnectString(dataBase.DBHost, dataBase.DBName, dataBase.DBUser, dataBase.DBPwd);
            // The date column, instrument column and instrument value are passed through
            // unchanged, and the latest value comes back as a string rather than a DateTime, so
            // callers must parse it themselves.
            return db2DAL.GetMaxTimeByTableName(strTableName, strDateColumn, strInstrumentColumn, strInstrumentValue);
        }

        public DataTable GetTableData(DataBaseInfo dataBase, string strSql)
        {
            // Always throws, so any code that sends free-form SQL to a target must avoid calling
            // this on a DB2 target or be ready to catch NotSupportedException.
            throw new NotSupportedException();
        }
        /// <summary>
        /// 插入数据到指定表
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public int InsertDataToCNASTable(DataTable dt, DataBaseInfo dataBase, List<SyncParamasInfo> syncParamasInfos, string strInstrumentColumn, List<CnasConditionMapValue> lstFixedValue = null)
        {
            SQLDB2DAL db2DAL = new SQLDB2DAL();
            db2DAL.CreateConnectString(dataBase.DBHost, dataBase.DBName, dataBase.DBUser, dataBase.DBPwd);
            // The mapping list, instrument column and optional fixed values (null when the caller
            // omits them) are forwarded as given, and the int returned is the helper's own result.
            return db2DAL.InsertCnasData(dt, syncParamasInfos, strInstrumentColumn,lstFixedValue);
        }
        /// <summary>
        /// 插入数据到指定表
        /// </summary>
        /// <param name="strSql"></param>
        /// <returns></returns>
        public bool InsertTableData(DataBaseInfo dataBase, string strSql)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Builds a one-off helper from raw arguments instead of a DataBaseInfo, so connection
        /// settings can be checked without a stored configuration.
        /// </summary>
        public bool TestConnect(string strHost, string strName, string strUser, string strPwd, string strPort)
        {
            SQLDB2DAL db2DAL = new SQLDB2DAL();
            db2DAL.CreateConnectString(strHost, strName, strUser, strPwd);
            return db2DAL.LinkCnasTest();
        }
        public bool CheckMacMessage(DataBaseInfo dataBase, string strMac)
        {
            SQLDB2DAL db2DAL = new SQLDB2DAL();
            db2DAL.CreateConnectString(dataBase.DBHost, dataBase.DBName, dataBase.DBUser
                , dataBase.DBPwd);
            // Calls the single-argument GetLoginNameByPwd overload with the MAC string; unlike the
            // login check above, the value is not hashed first.
            return db2DAL.GetLoginNameByPwd(strMac);
        }
    }
}
