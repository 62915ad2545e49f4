/*
 * Adapts the PostgreSQL data access layer to the source and target database service interfaces, so
 * callers reach PostgreSQL through the same method set as the other databases. Every method builds
 * a new PostgreSqlDAL, gives it a connection string from the caller's settings, then makes one DAL
 * call and returns its result unchanged, so no connection or state carries over between calls. The
 * GetInstrumentData methods take their settings from PostgreSQLOpenParams, while the CNAS table,
 * login, MAC and raw SQL methods take them from DataBaseInfo.
 */
using CnasSynchronusIDAL;
using CnasSynchronousCommon;
using CnasSynchrousModel;
using System.Collections.Generic;
using System.Data;
using Npgsql;

namespace CnasSynchronusDAL
{
    /// <summary>
    /// PostgreSQL数据库操作类，并实现两个接口，该类用来透明化不同数据库的实现
    /// </summary>
    public class PostgreSqlDBService : IPostgreSqlDBService, ITargetDataBaseService, ISourceDataBaseService<PostgreSQLOpenParams, ConditionParams>
    {
        public bool TestConnect(string strHost, string strName, string strUser, string strPwd, string strPort)
        {
            PostgreSqlDAL dBSqlite = new PostgreSqlDAL();
            // The parameters arrive as host, name, user, password, port, but CreateConnectString
            // takes host, port, name, user, password, so the port is moved to second place here.
            dBSqlite.CreateConnectString(strHost, strPort, strName, strUser, strPwd);
            return dBSqlite.LinkCnasTest();
        }

        public Dictionary<string, DataTable> GetInstrumentData(PostgreSQLOpenParams t)
        {
            PostgreSqlDAL postgreSqlDAL = new PostgreSqlDAL();
            // StrServer fills the database-name slot of the connection string and is also passed
            // as the database whose tables and structures are collected.
            postgreSqlDAL.CreateConnectString(t.StrHost, t.StrPort, t.StrServer, t.StrUser, t.StrPwd);
            return postgreSqlDAL.GetAllTableNameAndStructure(t.StrServer);
        }

        public DataTable GetInstrumentDataByDate(PostgreSQLOpenParams t, ConditionParams u)
        {
            PostgreSqlDAL postgreSqlDAL = new PostgreSqlDAL();
            postgreSqlDAL.CreateConnectString(t.StrHost, t.StrPort, t.StrServer, t.StrUser, t.StrPwd);
            // The view name and view SQL come from t.autoSql, while the table, date column and
            // date value come from the condition, all forwarded in the order GetDataByDateColumn
            // expects.
            return postgreSqlDAL.GetDataByDateColumn(t.StrServer, t.autoSql.PostgreSqlViewName, t.autoSql.PostgreSqlViewSql, u.TableName, u.DateColumn, u.DateValue);
        }

        public DataTable GetInstrumentDataStruct(PostgreSQLOpenParams t, ConditionParams u)
        {
            PostgreSqlDAL postgreSqlDAL = new PostgreSqlDAL();
            postgreSqlDAL.CreateConnectString(t.StrHost, t.StrPort, t.StrServer, t.StrUser, t.StrPwd);
            return postgreSqlDAL.GetTableStruct(u.TableName, t.autoSql.PostgreSqlViewName, t.autoSql.PostgreSqlViewSql);
        }

        public DataTable GetAllCNASTablesName(DataBaseInfo dataBase)
        {
            PostgreSqlDAL postgreSqlDAL = new PostgreSqlDAL();
            postgreSqlDAL.CreateConnectString(dataBase.DBHost, dataBase.DBPort, dataBase.DBName, dataBase.DBUser, dataBase.DBPwd);
            return postgreSqlDAL.GetTableNames(dataBase.DBName);
        }

        public DataTable GetCNASTablesStruct(string strTableName, DataBaseInfo dataBase)
        {
            PostgreSqlDAL postgreSqlDAL = new PostgreSqlDAL();
            postgreSqlDAL.CreateConnectString(dataBase.DBHost, dataBase.DBPort, dataBase.DBName, dataBase.DBUser, dataBase.DBPwd);
            // Empty strings take the place of the view name and view SQL that
            // GetInstrumentDataStruct supplies, so no view is named for this CNAS table lookup.
            return postgreSqlDAL.GetTableStruct(strTableName, "", "");
        }

        public int InsertDataToCNASTable(DataTable dt, DataBaseInfo dataBase, List<SyncParamasInfo> syncParamasInfos, string strInstrumentColumn, List<CnasConditionMapValue> lstFixedValue = null)
        {
            PostgreSqlDAL postgreSqlDAL = new PostgreSqlDAL();
            postgreSqlDAL.CreateConnectString(dataBase.DBHost, dataBase.DBPort, dataBase.DBName, dataBase.DBUser, dataBase.DBPwd);
            // lstFixedValue defaults to null and is passed on as is, and the DAL takes it before
            // strInstrumentColumn, the reverse of this method's parameter order.
            return postgreSqlDAL.InsertCnasData(dt, syncParamasInfos, lstFixedValue, strInstrumentColumn);
        }

        public DataTable GetCNASTableTypeLenth(string strTableName, DataBaseInfo dataBase)
        {
            PostgreSqlDAL postgreSqlDAL = new PostgreSqlDAL();
            postgreSqlDAL.CreateConnectString(dataBase.DBHost, dataBase.DBPort, dataBase.DBName, dataBase.DBUser, dataBase.DBPwd);
            return postgreSqlDAL.GetTableTypeAndLenth(strTableName);
        }

        public DataTable GetLoginNameByPwd(DataBaseInfo dataBase, string strUserName, string strPwd)
        {
            PostgreSqlDAL postgreSqlDAL = new PostgreSqlDAL();
            postgreSqlDAL.CreateConnectString(dataBase.DBHost, dataBase.DBPort, dataBase.DBName, dataBase.DBUser, dataBase.DBPwd);
            // The plain password is replaced by its MD5 hash from EncryptionOperation before the
            // lookup, so the DAL receives only the hash.
            strPwd = EncryptionOperation.GetMD5Hash(strPwd);
            return postgreSqlDAL.GetLoginNameByPwd(strUserName, strPwd);
        }

        public bool CheckMacMessage(DataBaseInfo dataBase, string strMac)
        {
            PostgreSqlDAL postgreSqlDAL = new PostgreSqlDAL();
            postgreSqlDAL.CreateConnectString(dataBase.DBHost, dataBase.DBPort, dataBase.DBName, dataBase.DBUser, dataBase.DBPwd);
            return postgreSqlDAL.CheckMacMessage(strMac);
        }

        public bool CheckMacMessage(string strConnectionString, string strMac)
        {
            PostgreSqlDAL postgreSqlDAL = new PostgreSqlDAL();
            // This overload skips DataBaseInfo and uses a ready-made connection string through the
            // single-argument CreateConnectString.
            postgreSqlDAL.CreateConnectString(strConnectionString);
            return postgreSqlDAL.CheckMacMessage(strMac);
        }

        public string GetMaxTimeByTableName(DataBaseInfo dataBase, string strTableName, string strDateColumn, string strInstrumentColumn, string strInstrumentValue)
        {
            PostgreSqlDAL postgreSqlDAL = new PostgreSqlDAL();
            postgreSqlDAL.CreateConnectString(dataBase.DBHost, dataBase.DBPort, dataBase.DBName, dataBase.DBUser, dataBase.DBPwd);
            return postgreSqlDAL.GetMaxTimeByTableName(strTableName, strDateColumn, strInstrumentColumn, strInstrumentValue);
        }

        public DataTable GetTableData(DataBaseInfo dataBase, string strSql)
        {
            PostgreSqlDAL postgreSqlDAL = new PostgreSqlDAL();
            postgreSqlDAL.CreateConnectString(dataBase.DBHost, dataBase.DBPort, dataBase.DBName, dataBase.DBUser, dataBase.DBPwd);
            // The SQL text goes to the DAL exactly as given, with nothing added or changed here.
            return postgreSqlDAL.GetTableData(strSql);
        }

        public bool InsertTableData(DataBaseInfo dataBase, string strSql)
        {
            PostgreSqlDAL postgreSqlDAL = new PostgreSqlDAL();
            postgreSqlDAL.CreateConnectString(dataBase.DBHost, dataBase.DBPort, dataBase.DBName, dataBase.DBUser, dataBase.DBPwd);
            // As with GetTableData, the statement is passed on unchanged and the DAL's bool result
            // is returned.
            return postgreSqlDAL.InsertTableData(strSql);
        }
    }
}
