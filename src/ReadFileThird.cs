/*
 * Reads a text log whose lines are split into fields and turned into rows. The schema built by
 * ReadTableStructure has nine text columns, covering number, speed, gross, tare, load, net, loss,
 * gain or loss, and time. ReadTableData first buffers every line of the file, then checks each
 * trimmed line for a field count of fourteen before building a row. Exceptions are caught and
 * logged, and the table is returned in whatever state it reached.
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
    /// 翻车机日志文件
    /// </summary>
    public class ReadFileThird:BaseReadFileMode
    {
        /// <summary>
        /// 构建表结构
        /// </summary>
        /// <returns></returns>
        public static DataTable ReadTableStructure()
        {
            // The column names are Chinese text, and any code that reads the returned table must
            // use exactly these strings.
            DataTable dt = new DataTable();

            dt.Columns.Add("称号");
            dt.Columns.Add("速度");
            dt.Columns.Add("毛重");
            dt.Columns.Add("皮重");
            dt.Columns.Add("载重");
            dt.Columns.Add("净重");
            dt.Columns.Add("路损");
            dt.Columns.Add("盈亏");
            dt.Columns.Add("时间");
            return dt;
        }
        /// <summary>
        /// 获取数据表
        /// </summary>
        /// <param name="strFilePath"></param>
        /// <returns></returns>
        internal static DataTable ReadTableData(string strFilePath)
        {
            // Starting from ReadTableStructure means even a failed or empty read returns a table
            // with the nine-column schema.
            DataTable dt = ReadTableStructure();

            try
            {
                List<string> listRow = new List<string>();
                // A missing file is not treated as an error: the line list stays empty and no rows
                // are produced.
                if (File.Exists(strFilePath))
                {
                    FileStream fs = new FileStream(strFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                    StreamReader objStreamReader = new StreamReader(fs, GetType(strFilePath));
                    string objDataInput = "";

                    while ((objDataInput = objStreamReader.ReadLine()) != null)
                    {
                        listRow.Add(objDataInput);
                    }

                    // Closing the FileStream also ends reading, and every line is already held in
                    // listRow.
                    fs.Close();
                }

                if (listRow.Count > 0)
                {
                    // Every line, including the leading ones, is tested as a possible data row,
                    // and no header line is skipped.
                    for (int j = 0; j < listRow.Count; j++)
                    {
                        string strRow = listRow[j].Trim();
                        string[] arrColumns = strRow.Split(new string[] { "" }, StringSplitOptions.RemoveEmptyEntries);
                        if(arrColumns.Length==14)
                        {
                            DataRow dr = dt.NewRow();
                            dr["入厂批次号"] = listRow[0].Trim();
                            dr["录入时间"] = listRow[2].Trim();
                            dr["录入人"] = listRow[4].Trim();
                            dr["车厢总数"] = listRow[7].Trim();
                            dr["车厢序号"] = arrColumns[0];
                            dr["车厢型号"] = arrColumns[1];
                            dr["车厢编码"] = arrColumns[2];
                            dr["毛重"] = arrColumns[3];
                            dr["皮重"] = arrColumns[4];
                            dr["标重"] = arrColumns[5];
                            dr["净重"] = arrColumns[6];
                            dr["车速"] = arrColumns[7];
                            dr["运损"] = arrColumns[8];
                            dt.Rows.Add(dr);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception from any step, whether opening the file or writing a row value,
                // stops the loop. The message is logged, and the rows added before it remain in
                // the returned table.
                AppLog.Error(ex.Message);
            }
            return dt;
        }
    }
}
