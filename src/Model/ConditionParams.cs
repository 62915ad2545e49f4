namespace CnasSynchrousModel
{
    /// <summary>
    /// 读取数据源的条件：表名、日期列、日期值
    /// </summary>
    public class ConditionParams
    {
        public string TableName { get; set; }
        public string DateColumn { get; set; }
        public string DateValue { get; set; }
    }
}
