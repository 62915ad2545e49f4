/*
 * Reads text files into DataTables by choosing one of three reader classes from a mode string, and
 * separately guesses a file's text encoding from its bytes. Mode 1 first copies the open
 * parameters onto static properties of ReadFileCommon01 and only then calls it, so those settings
 * stay in place between calls. A failure or an unknown mode yields an empty table.
 */
using CnasSynchrousModel;
using CnasSynchronousCommon;
using System;
using System.Data;
using System.IO;
using System.Text;

namespace CnasSynchronusDAL
{
    /// <summary>
    /// TXT 文件数据库
    /// </summary>
    public class TXTDAL
    {
        #region 公共方法
        /// <summary>
        /// 读取单个Txt文件的结构
        /// </summary>
        /// <param name="t">Txt文件参数</param>
        /// <returns></returns>
        public static DataTable ReadTxtFileColumn(TXTOpenParams t)
        {
            DataTable dt = new DataTable();
            try
            {
                #region 读取文件
                switch (t.TxtFileMode)
                {
                    case "1":
                        ReadFileCommon01.SplitType = t.SplitType;
                        ReadFileCommon01.StartLineIndex = t.StartLineIndex;
                        ReadFileCommon01.IfCustomCreateDateColumn = t.IfCustomCreateDateColumn;
                        ReadFileCommon01.Suffix = t.Suffix;
                        ReadFileCommon01.FileNameFormat = t.FileNameFormat;
                        dt = ReadFileCommon01.ReadTableStructure(t.StrPath);
                        break;
                    case "2":
                        dt = ReadFileSecond.ReadTableStructure();
                        break;
                    case "3":
                        dt = ReadFileThirdth.ReadTableStructure();
                        break;
                    default:
                        break;
                }
                #endregion
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            return dt;

        }
        /// <summary>
        /// 读取单个Txt文件
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public static DataTable ReadTxtFileData(TXTOpenParams t)
        {
            DataTable dt = new DataTable();
            try
            {
                #region 读取文件
                switch (t.TxtFileMode)
                {
                    case "1":
                        ReadFileCommon01.SplitType = t.SplitType;
                        ReadFileCommon01.StartLineIndex = t.StartLineIndex;
                        ReadFileCommon01.IfCustomCreateDateColumn = t.IfCustomCreateDateColumn;
                        ReadFileCommon01.Suffix = t.Suffix;
                        ReadFileCommon01.FileNameFormat = t.FileNameFormat;
                        dt = ReadFileCommon01.ReadTableData(t.StrPath);
                        break;
                    case "2":
                        dt = ReadFileSecond.ReadTableData(t.StrPath);
                        break;
                    case "3":
                        dt = ReadFileThirdth.ReadTableData(t.StrPath);
                        break;
                    default:
                        break;
                }
                #endregion
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            return dt;
        }
        #endregion

        #region 判断txt文件类型

        public static Encoding GetType(string FILE_NAME)
        {
            // The stream overload closes this stream through its BinaryReader, so the Close that
            // follows finds it already closed.
            FileStream fs = new FileStream(FILE_NAME, FileMode.Open, FileAccess.Read);
            Encoding r = GetType(fs);
            fs.Close();
            return r;
        }

        public static Encoding GetType(FileStream fs)
        {
            byte[] Unicode = new byte[] { 0xFF, 0xFE, 0x41 };
            byte[] UnicodeBIG = new byte[] { 0xFE, 0xFF, 0x00 };
            byte[] UTF8 = new byte[] { 0xEF, 0xBB, 0xBF };
            //默认编码
            Encoding reVal = Encoding.Default;

            BinaryReader r = new BinaryReader(fs, Encoding.Default);
            int i;
            // The length goes through text into an int; a file larger than int.MaxValue bytes
            // fails the parse, leaves i at 0 and reads nothing, and empty input then counts as
            // UTF-8.
            int.TryParse(fs.Length.ToString(), out i);
            byte[] ss = r.ReadBytes(i);
            // Reading starts at the stream's current position and loads the rest into memory. The
            // UTF-8 scan runs first: 0xFF carries eight leading 1-bits and 0xFE seven, both above
            // the limit of 6, so the two-byte UTF-16 marks fail it and reach the checks below.
            if (IsUTF8Bytes(ss) || (ss.Length >= 3 && ss[0] == 0xEF && ss[1] == 0xBB && ss[2] == 0xBF))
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
            // Closing the reader also closes the FileStream that was passed in, so a caller cannot
            // use that stream afterwards.
            r.Close();
            return reVal;

        }

        private static bool IsUTF8Bytes(byte[] data)
        {
            // Counts how many bytes the current character still spans, the byte under examination
            // included; 1 means the next byte must start a new character.
            int charByteCounter = 1;　 //计算当前正分析的字符应还有的字节数 
            byte curByte; //当前分析的字节. 
            for (int i = 0; i < data.Length; i++)
            {
                curByte = data[i];
                if (charByteCounter == 1)
                {
                    // The loop below counts a lead byte's leading 1-bits, dropping the top bit on
                    // each shift because curByte is a byte. Example: 0xE4 shifts to 0xC8 and then
                    // 0x90 before 0x20 stops the loop, giving 3, so two continuation bytes must
                    // follow.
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
                            // A count of 1 means a 10xxxxxx byte arrived with no lead byte before
                            // it, such as a lone 0x80.
                            return false;
                        }
                    }
                }
                else
                {
                    //若是UTF-8 此时第一位必须为1 
                    if ((curByte & 0xC0) != 0x80)
                    {
                        // Continuation bytes must have the form 10xxxxxx; each valid one reduces
                        // the count until the next byte is treated as a lead.
                        return false;
                    }
                    charByteCounter--;
                }
            }
            // A count above 1 means the data ended in the middle of a character; empty or pure
            // ASCII data returns true and is therefore reported as UTF-8.
            if (charByteCounter > 1)
            {
                return false;
            }
            return true;
        }
        #endregion

    }
}
