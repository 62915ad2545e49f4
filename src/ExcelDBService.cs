using CnasSynchronusIDAL;
using CnasSynchrousModel;
using System.Collections.Generic;
using System.Data;

namespace CnasSynchronusDAL
{
    /// <summary>
    /// Excel
    /// </summary>
    public class ExcelDBService : IExcelService, ISourceDataBaseService<ExcelOpenParams, ConditionParams>
    {
        /// <summary>
        /// 读取数据
        /// </summary>
        /// <param name="t"></param>
        /// <param name="u"></param>
        /// <returns></returns>
        public DataTable GetDataByTableName(ExcelOpenParams t, ConditionParams u)
        {
            // t.autoSql is dereferenced on every call, so it must be set even when no view is
            // configured. The view name, view SQL and table name are passed through unchanged.
            return ExcelDAL.ReadExcelByNameToTable(t.StrPath, t.ExcelFileVersion, t.autoSql.ExcelViewName, t.autoSql.ExcelViewSql, u.TableName);
        }

        /// <summary>
        /// 读取数据
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public Dictionary<string, DataTable> GetInstrumentData(ExcelOpenParams t)
        {
            // Only the path and file version are used here; no condition parameters apply.
            return ExcelDAL.ReadExcelTableNameToTable(t.StrPath, t.ExcelFileVersion);
        }

        /// <summary>
        /// 读取数据 By Date
        /// </summary>
        /// <param name="t"></param>
        /// <param name="u"></param>
        /// <returns></returns>
        public DataTable GetInstrumentDataByDate(ExcelOpenParams t, ConditionParams u)
        {
            // The date column and lower-bound value come from u and are passed through as given.
            return ExcelDAL.ReadExcelTableNameToTableByDate(t.StrPath, t.ExcelFileVersion, t.autoSql.ExcelViewName, t.autoSql.ExcelViewSql, u.TableName, u.DateColumn, u.DateValue);
        }

        /// <summary>
        /// 读取数据表结构
        /// </summary>
        /// <param name="t"></param>
        /// <param name="u"></param>
        /// <returns></returns>
        public DataTable GetInstrumentDataStruct(ExcelOpenParams t, ConditionParams u)
        {
            return ExcelDAL.ReadExcelTableStruct(t.StrPath, t.ExcelFileVersion, t.autoSql.ExcelViewName, t.autoSql.ExcelViewSql, u.TableName);
        }

    }
}
