/*
 * Reads a comma-separated text export into a DataTable with thirteen named columns.
 * BaseReadFileMode guesses a file's text encoding from its bytes: it reads the whole file and
 * picks UTF8 when the bytes form valid UTF-8 or start with the UTF-8 BOM. Otherwise it checks two
 * three-byte prefixes that select BigEndianUnicode or Unicode, and falls back to Encoding.Default.
 * ReadTableData opens the file with that encoding, copies batch values from fixed header lines
 * into every row, and turns each later line with exactly fourteen fields into a row. Errors are
 * logged, not thrown.
 */
using System;
using System.IO;
using System.Text;
using CnasSynchronousCommon;
using System.Data;
using System.Collections.Generic;

namespace CnasSynchronusDAL
{
    /// <summary>
    /// 读取基类
    /// </summary>
    public class BaseReadFileMode
    {
        /// <summary>
        /// 获取txt文件编码格式
        /// </summary>
        /// <param name="FILE_NAME">文件路径</param>
        /// <returns></returns>
        public static Encoding GetType(string FILE_NAME)
        {
            // The file is opened read-only just for detection and closed once the encoding is
            // chosen.
            FileStream fs = new FileStream(FILE_NAME, FileMode.Open, FileAccess.Read);
            Encoding r = GetType(fs);
            fs.Close();
            return r;
        }

        /// <summary>
        /// 获取txt文件编码格式
        /// </summary>
        /// <param name="fs">文件流 流的位数复位为0</param>
        /// <returns></returns>
        public static Encoding GetType(FileStream fs)
        {
            byte[] Unicode = new byte[] { 0xFF, 0xFE ,(byte)'A' };
            byte[] UnicodeBIG = new byte[] { 0xFE, 0xFF, 0x00 };
            byte[] UTF8 = new byte[] { 0xEF, 0xBB, 0xBF }; //带BOM

            // Encoding.Default is returned whenever none of the tests below match.
            Encoding reVal = Encoding.Default;
            BinaryReader r = new BinaryReader(fs, Encoding.Default);
            // Length is a long; for a file longer than int.MaxValue the parse fails and i stays 0.
            // No bytes are then read, and an empty array counts as valid UTF-8 below.
            int.TryParse(fs.Length.ToString(), out int i);
            byte[] ss = r.ReadBytes(i);
            // The UTF-8 test runs first, so plain ASCII text yields UTF8. Because && binds tighter
            // than ||, the length check only guards the BOM comparison.
            if (IsUTF8Bytes(ss) || ss.Length >= 3 && ss[0] == 0xEF && ss[1] == 0xBB && ss[2] == 0xBF)
            {
                reVal = Encoding.UTF8;
            }
            else if (ss.Length >= 3 && ss[0] == 0xFE && ss[1] == 0xFF && ss[2] == 0x00)
            {
                reVal = Encoding.BigEndianUnicode;
            }
            else if (ss.Length >= 3 && ss[0] == 0xFF && ss[1] == 0xFE && ss[2] == 0x41)
            {
                reVal = Encoding.Unicode;
            }
            // Closing the BinaryReader also closes the stream it wraps.
            r.Close();
            return reVal;
        }

        /// <summary>
        /// 判断是否是不带 BOM 的 UTF8 格式
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private static bool IsUTF8Bytes(byte[] data)
        {
            // Holds one plus the number of continuation bytes still expected; 1 means the next
            // byte must start a new character.
            int charByteCounter = 1; //计算当前正分析的字符应还有的字节数
            byte curByte; //当前分析的字节.
            for (int i = 0; i < data.Length; i++)
            {
                curByte = data[i];
                if (charByteCounter == 1)
                {
                    // Bytes below 0x80 are single-byte characters and leave the counter at 1.
                    if (curByte >= 0x80)
                    {
                        //判断当前
                        while (((curByte <<= 1) & 0x80) != 0)
                        {
                            charByteCounter++;
                        }
                        //标记位首位若为非0 则至少以2个1开始 如:110XXXXX...........1111110X　
                        if (charByteCounter == 1 || charByteCounter > 6)
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    //若是UTF-8 此时第一位必须为1
                    if ((curByte & 0xC0) != 0x80)
                    {
                        return false;
                    }
                    charByteCounter--;
                }
            }
            // Data ending partway through a multi-byte character is not treated as UTF-8.
            if (charByteCounter > 1)
            {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// 读取文件数据
    /// </summary>
    public class ReadFileSecond: BaseReadFileMode
    {
        /// <summary>
        /// 读取表结构
        /// </summary>
        /// <returns></returns>
        public static DataTable ReadTableStructure()
        {
            // ReadTableData fills these columns by name, so a rename here needs the same change
            // there.
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("入厂批次号");
            dataTable.Columns.Add("录入时间");
            dataTable.Columns.Add("录入人");
            dataTable.Columns.Add("车厢总数");
            dataTable.Columns.Add("车厢序号");
            dataTable.Columns.Add("车厢型号");
            dataTable.Columns.Add("车厢编码");
            dataTable.Columns.Add("毛重");
            dataTable.Columns.Add("皮重");
            dataTable.Columns.Add("标重");
            dataTable.Columns.Add("净重");
            dataTable.Columns.Add("车速");
            dataTable.Columns.Add("运损");
            return dataTable;
        }

        /// <summary>
        /// 读取表数据
        /// </summary>
        /// <param name="strFilePath"></param>
        /// <returns></returns>
        public static DataTable ReadTableData(string strFilePath)
        {
            DataTable dataTable = ReadTableStructure();
            try
            {
                List<string> lstLines = new List<string>();
                // If the file is missing, reading is skipped and the table is returned with
                // columns but no rows.
                if (File.Exists(strFilePath))
                {
                    FileStream fileStream = new FileStream(strFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                    // GetType opens the file a second time while this stream is open;
                    // FileShare.Read on this stream is what permits that.
                    StreamReader streamReader = new StreamReader(fileStream, GetType(strFilePath));
                    string line = "";
                    while ((line = streamReader.ReadLine()) != null)
                    {
                        lstLines.Add(line);
                    }
                    fileStream.Close();
                }
                if (lstLines.Count > 0)
                {
                    // Data starts at index 11; earlier lines are header, and indexes 0, 2, 4 and 7
                    // supply the batch values.
                    for (int i = 11; i < lstLines.Count; i++)
                    {
                        string line = lstLines[i].Trim();
                        string[] separatStrs = line.Split(',');
                        // Only lines with exactly 14 comma-separated fields become rows, so blank
                        // or short lines are skipped. Only the first nine fields are stored.
                        if (separatStrs.Length == 14)
                        {
                            DataRow dataRow = dataTable.NewRow();
                            // The loop runs only when there are at least 12 lines, so header
                            // indexes 0 to 7 always exist here.
                            dataRow["入厂批次号"] = lstLines[0].Trim();
                            dataRow["录入时间"] = lstLines[2].Trim();
                            dataRow["录入人"] = lstLines[4].Trim();
                            dataRow["车厢总数"] = lstLines[7].Trim();
                            dataRow["车厢序号"] = separatStrs[0];
                            dataRow["车厢型号"] = separatStrs[1];
                            dataRow["车厢编码"] = separatStrs[2];
                            dataRow["毛重"] = separatStrs[3];
                            dataRow["皮重"] = separatStrs[4];
                            dataRow["标重"] = separatStrs[5];
                            dataRow["净重"] = separatStrs[6];
                            dataRow["车速"] = separatStrs[7];
                            dataRow["运损"] = separatStrs[8];
                           
                            dataTable.Rows.Add(dataRow);
                        }
                    }
                }

            }
            catch (Exception ex)
            {

                // Any exception is logged by its message only, and the rows added so far are still
                // returned.
                AppLog.Error(ex.Message);
            }
            return dataTable;
        }
    }
}
