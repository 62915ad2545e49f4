using System.Security.Cryptography;
using System.Text;

namespace CnasSynchronousCommon
{
    /// <summary>
    /// 加密操作
    /// </summary>
    public static class EncryptionOperation
    {
        /// <summary>
        /// 字符串的MD5值（UTF-8字节，32位小写十六进制）
        /// </summary>
        public static string GetMD5Hash(string strValue)
        {
            byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(strValue ?? ""));
            StringBuilder sb = new StringBuilder();
            foreach (byte b in hash)
                sb.Append(b.ToString("x2"));
            return sb.ToString();
        }
    }
}
