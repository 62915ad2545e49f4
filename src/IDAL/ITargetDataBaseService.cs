using System.Collections.Generic;
using System.Data;
using CnasSynchrousModel;

namespace CnasSynchronusIDAL
{
    /// <summary>
    /// 目标数据库服务：写入国家认可（CNAS）库
    /// </summary>
    public interface ITargetDataBaseService
    {
        bool TestConnect(string strHost, string strName, string strUser, string strPwd, string strPort);

        DataTable GetAllCNASTablesName(DataBaseInfo dataBase);

        DataTable GetCNASTablesStruct(string strTableName, DataBaseInfo dataBase);

        DataTable GetCNASTableTypeLenth(string strTableName, DataBaseInfo dataBase);

        DataTable GetLoginNameByPwd(DataBaseInfo dataBase, string strUserName, string strPwd);

        string GetMaxTimeByTableName(DataBaseInfo dataBase, string strTableName, string strDateColumn, string strInstrumentColumn, string strInstrumentValue);

        int InsertDataToCNASTable(DataTable dt, DataBaseInfo dataBase, List<SyncParamasInfo> syncParamasInfos, string strInstrumentColumn, List<CnasConditionMapValue> lstFixedValue = null);

        bool CheckMacMessage(DataBaseInfo dataBase, string strMac);

        DataTable GetTableData(DataBaseInfo dataBase, string strSql);

        bool InsertTableData(DataBaseInfo dataBase, string strSql);
    }
}
