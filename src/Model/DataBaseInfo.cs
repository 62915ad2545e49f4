namespace CnasSynchrousModel
{
    /// <summary>
    /// 目标数据库连接信息
    /// </summary>
    public class DataBaseInfo
    {
        public string DBHost { get; set; }
        public string DBPort { get; set; }
        public string DBName { get; set; }
        public string DBUser { get; set; }
        public string DBPwd { get; set; }
    }
}
