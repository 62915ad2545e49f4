using System.Data;
using CnasSynchrousModel;

namespace CnasSynchronusIDAL
{
    public interface IAccessService { }

    public interface IExcelService
    {
        /// <summary>
        /// 读取工作表，首行作为列名
        /// </summary>
        DataTable GetDataByTableName(ExcelOpenParams t, ConditionParams u);
    }

    public interface IFoxProService
    {
        DataTable GetInstrumentDataByTableName(FoxProOpenParams t, ConditionParams u);
    }

    public interface ISqliteService { }

    public interface ITXTService { }

    public interface ISqlServerService
    {
        bool TestConnect(SqlServerOpenParams t);
    }

    public interface IOracleService { }

    public interface IDB2DBService { }

    public interface IMySqlDBService
    {
        /// <summary>
        /// 按完整连接字符串做mac地址授权验证
        /// </summary>
        bool CheckMacMessage(string strConnectionString, string strMac);
    }

    public interface IPostgreSqlDBService
    {
        bool CheckMacMessage(string strConnectionString, string strMac);
    }

    public interface IKingbaseDBService
    {
        bool CheckMacMessage(string strConnectionString, string strMac);
    }

    public interface IDmDBService
    {
        bool CheckMacMessage(string strConnectionString, string strMac);
    }
}
