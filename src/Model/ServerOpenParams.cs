namespace CnasSynchrousModel
{
    /// <summary>
    /// 数据库服务器类数据源的打开参数
    /// </summary>
    public class ServerOpenParams
    {
        public string StrHost { get; set; }
        public string StrPort { get; set; }
        public string StrServer { get; set; }
        public string StrUser { get; set; }
        public string StrPwd { get; set; }
        public AutoSql autoSql { get; set; }
    }

    public class MySQLOpenParams : ServerOpenParams { }

    public class PostgreSQLOpenParams : ServerOpenParams { }

    public class KingbaseOpenParams : ServerOpenParams { }

    public class DmOpenParams : ServerOpenParams { }

    public class OracleOpenParams : ServerOpenParams { }

    public class SqlServerOpenParams : ServerOpenParams { }
}
