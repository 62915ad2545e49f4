namespace CnasSynchrousModel
{
    /// <summary>
    /// 目标表的固定值列
    /// </summary>
    public class CnasConditionMapValue
    {
        public string TableName { get; set; }
        public string ColumnName { get; set; }
    }
}
