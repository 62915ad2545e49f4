/*
 * Joins the text of several columns of a FoxPro DataTable into one new column, changing the given
 * table in place and returning it.
 */
using CnasSynchronousCommon;
using System;
using System.Data;
using System.Linq;

namespace CnasSynchronusDAL
{
    /// <summary>
    /// 针对FoxPro的个性化处理
    /// </summary>
    public class FoxProSpecialDtMethod
    {
        /// <summary>
        /// 字段合并
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="strParams"></param>
        /// <returns></returns>
        public static DataTable FoxProSpecialDtMethodForComcat(DataTable dt, string strParams)
        {
          // The parameter has the form {A,B}{Merged}. Splitting on the braces gives the source
          // list and the new column name; any other number of parts leaves the table untouched.
          string[] strColNameColNewName= strParams.Split(new string[] { "{", "}" }, StringSplitOptions.RemoveEmptyEntries);
            if (strColNameColNewName.Length == 2)
            {
                // Throws DuplicateNameException if a column of that name already exists.
                dt.Columns.Add(strColNameColNewName[1]);
                string[] strRealNames = strColNameColNewName[0].Split(new char[] { ',' });
                if (strRealNames.Length > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        foreach (string strRealName in strRealNames)
                        {
                            // Source names not in the table are skipped and the rest are appended
                            // in list order, e.g. A="12" and B="x" give Merged="12x"; a null cell
                            // adds nothing.
                            if (dt.Columns.Contains(strRealName))
                                dr[strColNameColNewName[1]] = dr[strColNameColNewName[1]].ToString() + dr[strRealName].ToString();
                            else
                                continue;
                        }
                    }
                }
            }
            return dt;
        }
    }
}
