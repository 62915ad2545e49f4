namespace CnasSynchrousModel
{
    /// <summary>
    /// 同步字段映射：目标表、目标字段、是否关键字段
    /// </summary>
    public class SyncParamasInfo
    {
        public string TargetTable { get; set; }
        public string TargetField { get; set; }
        public bool IfPrimaryKey { get; set; }
    }
}
