using System.Collections.Generic;
using System.Data;

namespace CnasSynchronusIDAL
{
    /// <summary>
    /// 数据源服务：读取仪器数据
    /// </summary>
    /// <typeparam name="T">数据源打开参数</typeparam>
    /// <typeparam name="U">读取条件</typeparam>
    public interface ISourceDataBaseService<T, U>
    {
        /// <summary>
        /// 全部表名（大写）与表结构
        /// </summary>
        Dictionary<string, DataTable> GetInstrumentData(T t);

        /// <summary>
        /// 指定表中日期列晚于给定日期的数据
        /// </summary>
        DataTable GetInstrumentDataByDate(T t, U u);

        /// <summary>
        /// 指定表或视图的结构
        /// </summary>
        DataTable GetInstrumentDataStruct(T t, U u);
    }
}
