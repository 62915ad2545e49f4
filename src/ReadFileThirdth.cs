/*
 * Parses a space-separated text file whose name ends in a 14-digit timestamp and a 4-character
 * extension, such as T20210329090000.txt. The result is a fixed table of Date plus F1 to F10. The
 * first line is skipped, and each line with exactly 10 fields fills F1 to F10. In a 9-field line,
 * a field mixing leading text with Chinese characters is split into two columns. Lines with other
 * field counts are dropped, and every row's Date comes from the file name.
 */
using CnasSynchronousCommon;
using CnasSynchrousModel;
using CnasSynchronusIDAL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace CnasSynchronusDAL
{
    /// <summary>
    /// 第三版
    /// </summary>
    public class ReadFileThirdth: BaseReadFileMode
    { 
        /// <summary>
        /// Sets both the number of F columns and the field count a line needs for the plain path.
        /// </summary>
        static int ColumnCount = 10;

        public static DataTable ReadTableStructure()
        {
            DataTable dtReturn = new DataTable();

            dtReturn.Columns.Add("Date");
            for (int i = 0; i < ColumnCount; i++)
            {
                dtReturn.Columns.Add(string.Format("F{0}", i + 1));
            }
            return dtReturn;
        }

        internal static DataTable ReadTableData(string strFilePath)
        {
            // Starts from the fixed schema, so even a missing or unreadable file returns the Date
            // and F1 to F10 columns.
            DataTable dtReturn = ReadTableStructure();
            try
            {
                #region ~文件解析~
                List<string> lsStrings = new List<string>();
                if (File.Exists(strFilePath))
                {
                    //修改采用filestream和streamreader类结合的方式解决多个程序同时访问文件发生异常的问题
                    FileStream fs = new FileStream(strFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                    StreamReader sr = new StreamReader(fs, GetType(strFilePath));

                    string value = "";
                    while ((value = sr.ReadLine()) != null)
                    {
                        lsStrings.Add(value);
                    }
                    fs.Close();
                }
                #endregion

                if (lsStrings.Count > 0)
                {
                    for (int i = 0; i < lsStrings.Count; i++)
                    {
                        // The first line is a header and is skipped.
                        if (i == 0)
                        {
                            continue;
                        }
                        string _value = lsStrings[i];
                        string value = _value.Trim();
                        string[] strs = value.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);

                        if (strs.Length == ColumnCount)
                        {
                            // The last 18 characters of the path are the timestamp plus extension;
                            // T20210329090000.txt gives 20210329090000, parsed as 2021-03-29
                            // 09:00:00. A shorter path or a different name throws and ends the
                            // read.
                            DataRow drNew = dtReturn.NewRow();

                            //采用文件名中的时间，否则会出现文件名时间与存入时间不一致的情况
                            //T20210329090000.txt
                            DateTime dtCurr = DateTime.ParseExact(string.Concat(strFilePath.Substring(strFilePath.Length - 18, 18).Take(14)),
                                "yyyyMMddHHmmss", new CultureInfo("zh-CN", true));

                            //字符截取，并转化为Datetime类型yyyy-MM-dd-HH-mm-ss  T20210329090000.txt
                            drNew["Date"] = dtCurr.ToString("yyyy-MM-dd HH:mm:ss");

                            for (int j = 0; j < strs.Length; j++)
                            {
                                drNew[string.Format("F{0}", (j + 1))] = strs[j].Trim();
                            }

                            dtReturn.Rows.Add(drNew);
                        }
                        else if (strs.Length == 9)
                        {
                            DataRow drNew = dtReturn.NewRow();

                            //采用文件名中的时间，否则会出现文件名时间与存入时间不一致的情况
                            //T20210329090000.txt
                            DateTime dtCurr = DateTime.ParseExact(string.Concat(strFilePath.Substring(strFilePath.Length - 18, 18).Take(14)),
                                "yyyyMMddHHmmss", new CultureInfo("zh-CN", true));

                            //字符截取，并转化为Datetime类型yyyy-MM-dd-HH-mm-ss  T20210329090000.txt
                            drNew["Date"] = dtCurr.ToString("yyyy-MM-dd HH:mm:ss");

                            // Kept apart from j because one field can fill two columns.
                            int iCountCol = 0;//最终的列数

                            for (int j = 0; j < strs.Length; j++)
                            {
                                string strValue = strs[j].Trim();

                                // Splits a field at its first character in U+4E00 to U+9FA5, e.g.
                                // "12.5度" gives "12.5" and "度"; a field that starts with such a
                                // character gives an empty first part.
                                if (Regex.IsMatch(strValue, "[\\u4e00-\\u9fa5]"))
                                {
                                    char[] charValues = strValue.ToCharArray();
                                    string strSprit = "";
                                    for (int k = 0; k < charValues.Length; k++)
                                    {
                                        if (charValues[k] >= 0x4e00 && charValues[k] <= 0x9fa5) //["\u4e00-\u9fa5"]
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            strSprit += charValues[k].ToString();
                                        }
                                    }
                                    drNew[string.Format("F{0}", (iCountCol + 1))] = strSprit;
                                    iCountCol += 1;
                                    // Each split field adds one extra column, so two split fields
                                    // would need F11. That throws, and the catch returns the rows
                                    // parsed so far.
                                    drNew[string.Format("F{0}", (iCountCol + 1))] = strValue.Substring(strSprit.Length).Trim();
                                    iCountCol += 1;
                                }
                                else
                                {
                                    drNew[string.Format("F{0}", (iCountCol + 1))] = strs[j].Trim();
                                    iCountCol += 1;
                                }
                            }

                            dtReturn.Rows.Add(drNew);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, and the rows parsed before the failure are returned.
                AppLog.Error(ex.Message);
            }
            return dtReturn;
        }
        
    }
}
