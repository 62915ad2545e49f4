/*
 * Serves Access database reads by forwarding each interface call to static MdbDAL methods. It
 * takes the file path, password and Access version from AccessOpenParams, and the table, date
 * column and date value from ConditionParams. The class keeps no state of its own, so its methods
 * can be called in any order.
 */
using CnasSynchrousModel;
using CnasSynchronusIDAL;
using System.Collections.Generic;
using System.Data;

namespace CnasSynchronusDAL
{
    public class AccessDBService : IAccessService, ISourceDataBaseService<AccessOpenParams, ConditionParams>
    {
        /// <summary>
        /// 获取仪器设备数据
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public Dictionary<string, DataTable> GetInstrumentData(AccessOpenParams t)
        {
            return MdbDAL.ReadAccessTables(t.StrPath, t.StrPwd, t.AccessVersionInfo);
        }

        /// <summary>
        /// 根据指定的日期列和日期数来获取数据
        /// </summary>
        /// <param name="t"></param>
        /// <param name="conParams"></param>
        /// <returns></returns>
        public DataTable GetInstrumentDataByDate(AccessOpenParams t, ConditionParams conParams)
        {
            // Also passes the special date format and the configured view name and SQL, so
            // t.autoSql must be set or this call throws.
            return MdbDAL.ReadAccessTablesByDate(t.StrPath, t.StrPwd, conParams.TableName, conParams.DateColumn, conParams.DateValue, t.AccessVersionInfo, t.AccessSpecialDateFormat, t.autoSql.AccessViewName, t.autoSql.AccessViewSql);

        }

        public DataTable GetInstrumentDataStruct(AccessOpenParams t, ConditionParams conParams)
        {
            return MdbDAL.ReadAccessTableStruct(t.StrPath, t.StrPwd, t.AccessVersionInfo, t.autoSql.AccessViewName, t.autoSql.AccessViewSql, conParams.TableName);
        }
    }
}
