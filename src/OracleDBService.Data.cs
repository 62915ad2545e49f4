using System;
using System.Data;
using CnasSynchronousCommon;
using CnasSynchrousModel;

namespace CnasSynchronusDAL
{
    /// <summary>
    /// oracle数据库服务层：系统表的查询与操作
    /// </summary>
    public partial class OracleDBService
    {
        /// <summary>
        /// oracle获取表数据
        /// </summary>
        /// <param name="dataBase"></param>
        /// <param name="strSql"></param>
        /// <returns></returns>
        public DataTable GetTableData(DataBaseInfo dataBase, string strSql)
        {
            OracleDAL.CreateConnection(dataBase.DBHost, dataBase.DBName, dataBase.DBUser, dataBase.DBPwd, dataBase.DBPort);
            return OracleDAL.GetDataTable(strSql);
        }

        /// <summary>
        /// oracle系统表操作
        /// </summary>
        /// <param name="dataBase"></param>
        /// <param name="strSql"></param>
        /// <returns></returns>
        public bool InsertTableData(DataBaseInfo dataBase, string strSql)
        {
            OracleDAL.CreateConnection(dataBase.DBHost, dataBase.DBName, dataBase.DBUser, dataBase.DBPwd, dataBase.DBPort);
            try
            {
                return OracleDAL.ExecuteNonQuery(strSql) > 0;
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
                return false;
            }
        }
    }
}
