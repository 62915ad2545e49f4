/*
 * Parses a delimited text file into a DataTable with columns F1, F2 and so on. Static properties
 * set the delimiter, the start line, and an optional extra column filled from a date in the file
 * name. These settings are shared by all callers and must be set before either reader runs. Both
 * readers take the column count from the line at StartLineIndex, and ReadFileMessage supplies the
 * lines.
 */
using CnasSynchronousCommon;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;

namespace CnasSynchronusDAL
{
    public class ReadFileCommon01 : BaseReadFileMode
    {

        /// <summary>
        /// //0-空格，1-tab制表符,2-即空格也是制表符,3-逗号
        /// </summary>
        public static string SplitType { get; set; }

        /// <summary>
        /// 解析开始行数
        /// </summary>
        public static int StartLineIndex { get; set; }

        /// <summary>
        /// 是否自定义日期列
        /// </summary>
        public static bool IfCustomCreateDateColumn { get; set; }

        /// <summary>
        /// 文件名后缀-yyyy-MM-dd.txt
        /// </summary>
        public static string Suffix { get; set; }

        /// <summary>
        /// 文件名日期格式-yyyy-MM-dd
        /// </summary>
        public static string FileNameFormat { get; set; }

        #region 读取~ReadLineMatch~类型

        /// <summary>
        /// 读取表结构
        /// </summary>
        /// <param name="strFilePath"></param>
        /// <returns></returns>
        public static DataTable ReadTableStructure(string strFilePath)
        {
            DataTable dtReturn = new DataTable();
            try
            {
                List<string> lsStrings = ReadFileMessage(strFilePath);

                // StartLineIndex is 1-based, and 0 is treated like 1; a file shorter than that
                // gives a table with no columns. An empty file with StartLineIndex 0 passes this
                // check, lsStrings[0] throws, and the catch returns the empty table.
                if (lsStrings.Count >= StartLineIndex)
                {
                    string _value = lsStrings[Math.Max(StartLineIndex - 1, 0)];
                    string[] strs = _value.Trim().Split(GetSplitStrings(), StringSplitOptions.RemoveEmptyEntries);
                    if (strs.Length > 0)
                    {
                        // One column per field of that line, e.g. "12 34 ab" with SplitType "0"
                        // gives F1, F2 and F3.
                        for (int i = 0; i < strs.Length; i++)
                        {
                            dtReturn.Columns.Add(string.Format("F{0}", (i + 1)));
                        }
                        if (IfCustomCreateDateColumn)
                            dtReturn.Columns.Add("日期(系统添加)");
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            return dtReturn;
        }

        /// <summary>
        /// 读取表数据
        /// </summary>
        /// <param name="strFilePath"></param>
        /// <returns></returns>
        internal static DataTable ReadTableData(string strFilePath)
        {
            DataTable dtReturn = new DataTable();
            try
            {
                List<string> lsStrings = ReadFileMessage(strFilePath);

                if (lsStrings.Count >= StartLineIndex)
                {
                    string _value = lsStrings[Math.Max(StartLineIndex - 1, 0)];
                    string[] strs = _value.Trim().Split(GetSplitStrings(), StringSplitOptions.RemoveEmptyEntries);
                    if (strs.Length > 0)
                    {
                        for (int i = 0; i < strs.Length; i++)
                        {
                            dtReturn.Columns.Add(string.Format("F{0}", (i + 1)));
                        }
                        if (IfCustomCreateDateColumn)
                            dtReturn.Columns.Add("日期(系统添加)");
                    }
                }

                if (lsStrings.Count > 0)
                {
                    for (int i = 0; i < lsStrings.Count; i++)
                    {
                        // The line at StartLineIndex is also read as data, e.g. StartLineIndex 3
                        // starts at the third line. A line with more fields than that line throws
                        // on the missing F column and ends the read with the rows gathered so far.
                        if (i + 1 < StartLineIndex)
                        {
                            continue;
                        }
                        string _value = lsStrings[i];
                        string value = _value.Trim();
                        string[] strs = value.Split(GetSplitStrings(), StringSplitOptions.RemoveEmptyEntries);
                        if (strs.Length > 0)
                        {
                            DataRow row = dtReturn.NewRow();
                            for (int j = 0; j < strs.Length; j++)
                            {
                                row[string.Format("F{0}", (j + 1))] = strs[j].Trim();
                            }
                            if (IfCustomCreateDateColumn)
                            {
                                if (FileNameFormat.Length > 0 && Suffix.Length > 0)
                                {
                                    // iCount is how many trailing characters of the path are cut
                                    // off before the date is taken. Suffix length 4 and
                                    // FileNameFormat yyyyMMdd give 3*2+1+8 = 15, and the first 8
                                    // of those last 15 characters are parsed. A short path or a
                                    // non-matching date throws and stops the read.
                                    int iCount = (Suffix.Length - 1) * 2 + 1 + FileNameFormat.Length;

                                    string strRealTime = string.Concat(strFilePath.Substring(strFilePath.Length - iCount, iCount).Take(FileNameFormat.Length));

                                    DateTime dt = DateTime.ParseExact(strRealTime, FileNameFormat,
                                        new CultureInfo("zh-CN", true));

                                    // Stored re-formatted with FileNameFormat, so every row of the
                                    // file gets the same text.
                                    row["日期(系统添加)"] = dt.ToString(FileNameFormat);
                                }
                            }
                            dtReturn.Rows.Add(row);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            return dtReturn;
        }

        /// <summary>
        /// A missing file yields an empty list. FileShare.Read lets other processes keep reading
        /// the file at the same time.
        /// </summary>
        private static List<string> ReadFileMessage(string strFilePath)
        {
            List<string> lsStrings = new List<string>();
            if (File.Exists(strFilePath))
            {



                FileStream fs = new FileStream(strFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                StreamReader sr = new StreamReader(fs, GetType(strFilePath));

                string value = "";
                while ((value = sr.ReadLine()) != null)
                {
                    lsStrings.Add(value);
                }
                fs.Close();
            }

            return lsStrings;
        }

        #endregion 读取~ReadLineMatch~类型

        #region ~公共操作~

        private static string[] GetSplitStrings()
        {
            string[] strs = null;
            // An unknown or unset SplitType yields null, and String.Split with a null separator
            // array splits on white space.
            switch (SplitType)
            {
                case "0":
                    strs = new string[] { " " };
                    break;
                case "1":
                    strs = new string[] { "\t" };
                    break;
                case "2":
                    strs = new string[] { " ", "\t" };
                    break;
                case "3":
                    strs = new string[] { "," };
                    break;
                default:
                    break;
            }
            return strs;
        }

        #endregion ~公共操作~
    }
}
