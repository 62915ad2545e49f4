using System;
using System.Collections.Generic;
using System.Data;
using CnasSynchrousModel;

namespace CnasSynchronusDAL.Tests
{
    /// <summary>
    /// What the calling program hands a target service: the rows (with the fixed-value and
    /// instrument columns already filled), the field mapping with its key, and the fixed values.
    /// </summary>
    internal static class TargetRows
    {
        public const string Table = "cnas_result";

        public static DataTable Rows(params object[][] rows)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("sample_no");
            dt.Columns.Add("item");
            dt.Columns.Add("val", typeof(decimal));
            dt.Columns.Add("test_date", typeof(DateTime));
            dt.Columns.Add("lab");
            dt.Columns.Add("instrument");
            foreach (object[] row in rows)
                dt.Rows.Add(row);
            return dt;
        }

        public static List<SyncParamasInfo> Mapping() => new List<SyncParamasInfo>
        {
            new SyncParamasInfo { TargetTable = Table, TargetField = "sample_no", IfPrimaryKey = true },
            new SyncParamasInfo { TargetTable = Table, TargetField = "item" },
            new SyncParamasInfo { TargetTable = Table, TargetField = "val" },
            new SyncParamasInfo { TargetTable = Table, TargetField = "test_date" }
        };

        public static List<CnasConditionMapValue> Fixed() => new List<CnasConditionMapValue>
        {
            new CnasConditionMapValue { TableName = Table, ColumnName = "lab" }
        };
    }
}
