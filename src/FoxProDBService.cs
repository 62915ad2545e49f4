using System.Collections.Generic;
using System.Data;
using CnasSynchrousModel;
using CnasSynchronusIDAL;

namespace CnasSynchronusDAL
{
    /// <summary>
    /// foxpro数据库服务层
    /// </summary>
    public class FoxProDBService : IFoxProService, CnasSynchronusIDAL.ISourceDataBaseService<FoxProOpenParams, ConditionParams>
    {
        /// <summary>
        /// 获取测项数据(全量数据)
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public Dictionary<string, DataTable> GetInstrumentData(FoxProOpenParams t)
        {
            // FoxProDAL is used through static members, so no instance or connection string is
            // prepared here and t carries everything needed.
            return FoxProDAL.ReadFoxProTables(t);
        }

        /// <summary>
        /// 获取测项数据
        /// </summary>
        /// <param name="t"></param>
        /// <param name="u"></param>
        /// <returns></returns>
        public DataTable GetInstrumentDataByDate(FoxProOpenParams t, ConditionParams u)
        {
            return FoxProDAL.ReadFoxProTablesByDate(t, u);
        }

        /// <summary>
        /// 根据表名获取对应数据
        /// </summary>
        /// <param name="t"></param>
        /// <param name="u"></param>
        /// <returns></returns>
        public DataTable GetInstrumentDataByTableName(FoxProOpenParams t, ConditionParams u)
        {
            // This path reads the file location and view settings from t.autosql and t.StrPath
            // rather than a host, and uses only u.TableName from the conditions.
            return FoxProDAL.ReadFoxProTablesByTableName(t.StrPath, t.StrUser, t.StrPwd,t.autosql.FoxProViewName, t.autosql.FoxProViewSql, u.TableName);
        }

        /// <summary>
        /// foxpro获取数据库表结构
        /// </summary>
        /// <param name="t"></param>
        /// <param name="u"></param>
        /// <returns></returns>
        public DataTable GetInstrumentDataStruct(FoxProOpenParams t, ConditionParams u)
        {
            return FoxProDAL.ReadFoxProTableStruct(t, u);
        }
    }
}
