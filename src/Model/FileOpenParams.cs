namespace CnasSynchrousModel
{
    /// <summary>
    /// Access打开参数；AccessVersionInfo：0或空=2003，1=2007及以上
    /// </summary>
    public class AccessOpenParams
    {
        public string StrPath { get; set; }
        public string StrPwd { get; set; }
        public string AccessVersionInfo { get; set; }
        public string AccessSpecialDateFormat { get; set; }
        public AutoSql autoSql { get; set; }
    }

    /// <summary>
    /// Excel打开参数；ExcelFileVersion：0或空=2003，其余=2007及以上
    /// </summary>
    public class ExcelOpenParams
    {
        public string StrPath { get; set; }
        public string ExcelFileVersion { get; set; }
        public AutoSql autoSql { get; set; }
    }

    /// <summary>
    /// FoxPro打开参数
    /// </summary>
    public class FoxProOpenParams
    {
        public string StrPath { get; set; }
        public string StrUser { get; set; }
        public string StrPwd { get; set; }
        public AutoSql autosql { get; set; }
        public SpecialMethod specialMethod { get; set; }
        public string timeFormat { get; set; }
    }

    /// <summary>
    /// SQLite打开参数
    /// </summary>
    public class SqliteOpenParams
    {
        public string StrPath { get; set; }
        public string StrPwd { get; set; }
        public AutoSql autoSql { get; set; }
    }

    /// <summary>
    /// TXT打开参数；TxtFileMode：1、2、3 对应三种读取方式
    /// </summary>
    public class TXTOpenParams
    {
        public string StrPath { get; set; }
        public string TxtFileMode { get; set; }
        public string SplitType { get; set; }
        public int StartLineIndex { get; set; }
        public bool IfCustomCreateDateColumn { get; set; }
        public string Suffix { get; set; }
        public string FileNameFormat { get; set; }
    }
}
