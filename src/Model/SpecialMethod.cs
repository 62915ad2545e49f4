namespace CnasSynchrousModel
{
    /// <summary>
    /// FoxPro的个性化处理：方法名（如 comcat）与参数
    /// </summary>
    public class SpecialMethod
    {
        public string Method { get; set; }
        public string Value { get; set; }
    }
}
