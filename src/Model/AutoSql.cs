namespace CnasSynchrousModel
{
    /// <summary>
    /// 自定义视图：视图名与视图SQL，按数据源分列
    /// </summary>
    public class AutoSql
    {
        public string AccessViewName { get; set; }
        public string AccessViewSql { get; set; }
        public string ExcelViewName { get; set; }
        public string ExcelViewSql { get; set; }
        public string FoxProViewName { get; set; }
        public string FoxProViewSql { get; set; }
        public string SqliteViewName { get; set; }
        public string SqliteViewSql { get; set; }
        public string MySqlViewName { get; set; }
        public string MySqlViewSql { get; set; }
        public string PostgreSqlViewName { get; set; }
        public string PostgreSqlViewSql { get; set; }
        public string KingbaseViewName { get; set; }
        public string KingbaseViewSql { get; set; }
        public string DmViewName { get; set; }
        public string DmViewSql { get; set; }
        public string OracleViewName { get; set; }
        public string OracleViewSql { get; set; }
        public string SqlServerViewName { get; set; }
        public string SqlServerViewSql { get; set; }
    }
}
