/*
 * Loads a comma-separated text file into a DataTable of ten text columns, F1 to F10.
 * ReadTableStructure creates the empty schema, and ReadTableData fills it by position.
 * ReadTableData buffers every line of the file, splits each line on commas, and adds a row only
 * when exactly ten fields remain. Any exception is logged, and whatever rows were added before it
 * are returned.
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
    public class ReadFileForth:BaseReadFileMode
    {
        /// <summary>
        /// 构建表结构
        /// </summary>
        /// <returns></returns>
        public static DataTable ReadTableStructure()
        {
            // The columns are plain strings named only by position, and ReadTableData writes field
            // n of a line into Fn.
            DataTable dt = new DataTable();
            
            dt.Columns.Add("F1");
            dt.Columns.Add("F2");
            dt.Columns.Add("F3");
            dt.Columns.Add("F4");
            dt.Columns.Add("F5");
            dt.Columns.Add("F6");
            dt.Columns.Add("F7");
            dt.Columns.Add("F8");
            dt.Columns.Add("F9");
            dt.Columns.Add("F10");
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
                    // FileShare.Read allows other readers to open the file at the same time, and
                    // the encoding comes from the inherited GetType helper.
                    FileStream fs = new FileStream(strFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                    StreamReader objStreamReader = new StreamReader(fs, GetType(strFilePath));
                    string objDataInput = "";

                    while ((objDataInput = objStreamReader.ReadLine()) != null)
                    {
                        listRow.Add(objDataInput);
                    }

                    // If the file does not exist, listRow stays empty and an empty table with only
                    // the schema is returned.
                    fs.Close();
                }

                if (listRow.Count > 0)
                {
                    // No header line is skipped here, so a first line that happens to have exactly
                    // ten comma fields becomes a data row.
                    for (int j = 0; j < listRow.Count; j++)
                    {
                        string strRow = listRow[j].Trim();
                        // Empty fields are removed before counting, so "a,b,,c" becomes three
                        // values. A line with a blank field therefore usually fails the ten-field
                        // check.
                        string[] arrColumns = strRow.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                        // Lines with any other field count are dropped silently, without logging.
                        if(arrColumns.Length==10)
                        {
                            DataRow dr = dt.NewRow();
                            // Each value is trimmed again, so the field " 12 " is stored as "12".
                            dr["F1"] = arrColumns[0].Trim();
                            dr["F2"] = arrColumns[1].Trim();
                            dr["F3"] = arrColumns[2].Trim();
                            dr["F4"] = arrColumns[3].Trim();
                            dr["F5"] = arrColumns[4].Trim();
                            dr["F6"] = arrColumns[5].Trim();
                            dr["F7"] = arrColumns[6].Trim();
                            dr["F8"] = arrColumns[7].Trim();
                            dr["F9"] = arrColumns[8].Trim();
                            dr["F10"] = arrColumns[9].Trim();
                            dt.Rows.Add(dr);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and the partly filled table is still
                // returned to the caller.
                AppLog.Error(ex.Message);
            }
            return dt;
        }
    }
}
