/*
 * Loads a space-separated text log into a DataTable with a Date column followed by 46 text fields,
 * F1 to F46. ReadTableStructure builds the empty schema, and ReadTableData fills it. ReadTableData
 * reads every line into memory and skips the first line. It keeps only lines that split into
 * exactly 46 tokens. A missing file gives an empty table, and an error is logged while the rows
 * added so far are returned.
 */
using CnasSynchronousCommon;
using CnasSynchronusIDAL;
using CnasSynchrousModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace CnasSynchronusDAL
{
    /// <summary>
    /// 翻车机日志文件(箱数，重量)
    /// </summary>
    public class ReadFileFifth : BaseReadFileMode
    {
        /// <summary>
        /// This one value sets both the number of generated F columns and the exact token count a
        /// line must have to be kept, so changing it changes the schema and the filter together.
        /// </summary>
        static int ColumnCount = 46;
        /// <summary>
        /// 构建表结构
        /// </summary>
        /// <returns></returns>
        public static DataTable ReadTableStructure()
        {
            DataTable dt = new DataTable();

            dt.Columns.Add("Date");
            // Date is added first, then F1 to F46, giving 47 columns in total.
            for (int i = 0; i < ColumnCount; i++)
            {
                dt.Columns.Add(string.Format("F{0}",(i+1)));
            }
            return dt;
        }
        /// <summary>
        /// 获取数据表
        /// </summary>
        /// <param name="strFilePath"></param>
        /// <returns></returns>
        internal static DataTable ReadTableData(string strFilePath)
        {
            DataTable dt = ReadTableStructure();

            try
            {
                List<string> listRow = new List<string>();
                if (File.Exists(strFilePath))
                {
                    // FileShare.Read lets other processes keep reading the file while it is open
                    // here.
                    FileStream fs = new FileStream(strFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                    StreamReader objStreamReader = new StreamReader(fs, GetType(strFilePath));
                    string objDataInput = "";

                    // The whole file is buffered before parsing, so rows can be addressed by index
                    // and the first one skipped.
                    while ((objDataInput = objStreamReader.ReadLine()) != null)
                    {
                        listRow.Add(objDataInput);
                    }

                    fs.Close();
                }

                if (listRow.Count > 0)
                {
                    for (int j = 0; j < listRow.Count; j++)
                    {
                        // The first line is treated as a header, so a one-line file yields an
                        // empty table.
                        if (j == 0)
                        {
                            continue;
                        }                        
                        string strRow = listRow[j].Trim();
                        // Empty entries are dropped, so runs of spaces act as one separator: "a
                        // b c" gives three tokens. Tabs are not split on.
                        string[] arrColumns = strRow.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                        if (arrColumns.Length == ColumnCount)
                        {
                            DataRow dr = dt.NewRow();
                            // The date comes from the clock at read time, formatted as two-digit
                            // year, month and day, not from the file.
                            dr["Date"] = DateTime.Now.ToString("yyMMdd");
                            for (int k = 0; k < arrColumns.Length; k++)
                            {
                                dr[string.Format("F{0}", (k + 1))] = arrColumns[k].Trim();                                
                            }
                            dt.Rows.Add(dr);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            return dt;
        }
    }
}
