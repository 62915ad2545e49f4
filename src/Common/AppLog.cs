using System;
using System.IO;

namespace CnasSynchronousCommon
{
    /// <summary>
    /// 日志：每天一个文件，写在程序目录的 Log 文件夹下
    /// </summary>
    public static class AppLog
    {
        private static readonly object lockObj = new object();

        public static void Error(string strMessage)
        {
            Write("ERROR", strMessage);
        }

        public static void Info(string strMessage)
        {
            Write("INFO", strMessage);
        }

        private static void Write(string strLevel, string strMessage)
        {
            try
            {
                string strDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
                Directory.CreateDirectory(strDir);
                string strFile = Path.Combine(strDir, DateTime.Now.ToString("yyyy-MM-dd") + ".log");
                lock (lockObj)
                {
                    File.AppendAllText(strFile, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{strLevel}] {strMessage}{Environment.NewLine}");
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }
}
