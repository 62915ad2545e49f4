using System;
using System.Collections.Generic;
using System.Globalization;
using System.Data;

namespace CnasSynchronousCommon
{
    /// <summary>
    /// 对象比较
    /// </summary>
    public static class CompareObjectOperation
    {
        /// <summary>
        /// 比较库中已有的行与待写入的行：列表中两行都有的列值全部相同时返回true
        /// </summary>
        /// <param name="drStored">库中已有的行</param>
        /// <param name="drIncoming">待写入的行</param>
        /// <param name="lstColumnName">比较的列</param>
        public static bool DataRowCompare(DataRow drStored, DataRow drIncoming, List<string> lstColumnName)
        {
            foreach (string strColumn in lstColumnName)
            {
                if (!drStored.Table.Columns.Contains(strColumn) || !drIncoming.Table.Columns.Contains(strColumn))
                    continue;
                if (!SameValue(ValueText(drStored[strColumn]), ValueText(drIncoming[strColumn])))
                    return false;
            }
            return true;
        }

        private static string ValueText(object value)
        {
            if (value is DateTime dt)
                return dt.ToString("yyyy-MM-dd HH:mm:ss");
            if (value is IFormattable f)
                return f.ToString(null, CultureInfo.InvariantCulture);
            return value?.ToString() ?? "";
        }

        /// <summary>
        /// 文本相同，或同为数字、同为日期且值相等
        /// </summary>
        private static bool SameValue(string strA, string strB)
        {
            if (strA == strB)
                return true;
            if (decimal.TryParse(strA, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal decA)
                && decimal.TryParse(strB, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal decB))
                return decA == decB;
            if (DateTime.TryParse(strA, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dtA)
                && DateTime.TryParse(strB, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dtB))
                return dtA == dtB;
            return false;
        }
    }
}
