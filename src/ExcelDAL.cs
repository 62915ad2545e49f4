/*
 * Reads Excel workbooks through OLE DB into DataTables. Every method builds the same connection
 * string: the JET 4.0 provider with Excel 8.0 by default, or the ACE 12.0 provider with Excel 12.0
 * when the version argument is non-blank and not "0". HDR=NO makes the driver return the sheet's
 * first row as data, and IMEX=1 opens it in import mode. Each method opens a connection to list
 * worksheets from the OLE DB schema, then fills a DataSet through a separate adapter built from
 * the same string. Exceptions are logged through AppLog and swallowed, so callers receive an empty
 * or partly filled result instead of an error.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using CnasSynchronousCommon;

namespace CnasSynchronusDAL
{
    public static class ExcelDAL
    {
        /// <summary>
        /// Returns the whole first listed sheet as the driver reads it, header row included,
        /// because HDR=NO keeps it as data; any failure returns the empty table created here.
        /// </summary>
        public static DataTable ReadExcelFirstSheetToTable(string strPath, string strExcelFileVersion)
        {
            DataTable dt = new DataTable();
            try
            {
                string strConn = "Provider = Microsoft.JET.OLEDB.4.0; Data Source = " + strPath + "; Extended Properties = 'Excel 8.0;HDR=NO;IMEX=1'; ";
                //Excel2007+
                if (!string.IsNullOrWhiteSpace(strExcelFileVersion) && strExcelFileVersion != "0")
                    strConn = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + strPath + ";" + "Extended Properties='Excel 12.0;HDR=NO;IMEX=1';";

                using (OleDbConnection conn = new OleDbConnection(strConn))
                {
                    conn.Open();
                    // The fourth restriction limits the listing to objects of type "Table". Column
                    // 2 of each schema row is TABLE_NAME, which the next line reads.
                    DataTable sheetData = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "Table" });
                    // Takes whichever sheet the provider lists first. An empty listing throws here
                    // and falls through to the catch.
                    string firstSheetName = sheetData.Rows[0][2].ToString();
                    // The schema name is used as returned, so no "$" is appended here, unlike the
                    // by-name readers.
                    string strExcel = string.Format("SELECT * FROM [{0}]", firstSheetName);
                    // The adapter gets the connection string rather than conn, so it opens and
                    // closes its own connection during Fill.
                    OleDbDataAdapter adapter = new OleDbDataAdapter(strExcel, strConn);
                    DataSet ds = new DataSet();
                    adapter.Fill(ds);
                    // Returning inside the using block still disposes conn.
                    return ds.Tables[0];
                }
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            return dt;
        }
        /// <summary>
        /// Returns only the column layout of a sheet or view: the appended "where 1=0" matches no
        /// rows, but Fill still creates the columns. When the view name equals the table name and
        /// is non-blank, strViewSQL is used with the filter appended, so it must end where a WHERE
        /// clause can follow.
        /// </summary>
        internal static DataTable ReadExcelTableStruct(string strPath, string strExcelFileVersion, string strViewName, string strViewSQL, string strTableName)
        {
            DataTable dt = new DataTable();
            try
            {
                string strConn = "Provider = Microsoft.JET.OLEDB.4.0; Data Source = " + strPath + "; Extended Properties = 'Excel 8.0;HDR=NO;IMEX=1'; ";
                //Excel2007+
                if (!string.IsNullOrWhiteSpace(strExcelFileVersion) && strExcelFileVersion != "0")
                    strConn = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + strPath + ";" + "Extended Properties='Excel 12.0;HDR=NO;IMEX=1';";

                using (OleDbConnection conn = new OleDbConnection(strConn))
                {
                    conn.Open();
                    DataTable sheetData = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "Table" });
                    string strExcel = "";
                    OleDbDataAdapter adapter = null;
                    if (strViewName == strTableName && !string.IsNullOrWhiteSpace(strViewName))
                        strExcel = strViewSQL + " where 1=0";
                    else
                        strExcel = string.Format("SELECT * FROM [{0}$] where 1=0", strTableName);

                    adapter = new OleDbDataAdapter(strExcel, strConn);
                    DataSet ds = new DataSet();
                    adapter.Fill(ds);
                    dt = ds.Tables[0];
                }
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            return dt;
        }
        /// <summary>
        /// Reads a sheet or view and promotes its first row to column headers. For example, if row
        /// 0 holds "ID" and "Name" under driver columns F1 and F2, the result has columns ID and
        /// Name, with data rows starting at source row 1 and each column keeping its source type.
        /// An empty sheet throws at Rows[0], and duplicate header texts make Columns.Add throw;
        /// either way the catch returns dt as built so far.
        /// </summary>
        public static DataTable ReadExcelByNameToTable(string strPath, string strExcelFileVersion, string strViewName, string strViewSQL, string strTableName)
        {
            DataTable dt = new DataTable();
            try
            {
                string strConn = "Provider = Microsoft.JET.OLEDB.4.0; Data Source = " + strPath + "; Extended Properties = 'Excel 8.0;HDR=NO;IMEX=1'; ";
                //Excel2007+
                if (!string.IsNullOrWhiteSpace(strExcelFileVersion) && strExcelFileVersion != "0")
                    strConn = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + strPath + ";" + "Extended Properties='Excel 12.0;HDR=NO;IMEX=1';";

                using (OleDbConnection conn = new OleDbConnection(strConn))
                {
                    conn.Open();
                    DataTable sheetData = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "Table" });
                    string strExcel = "";
                    OleDbDataAdapter adapter = null;
                    if (strViewName==strTableName&&!string.IsNullOrWhiteSpace(strViewName))
                        strExcel = strViewSQL;
                    else
                        strExcel = string.Format("SELECT * FROM [{0}$]", strTableName);

                    adapter = new OleDbDataAdapter(strExcel, strConn);
                    DataSet ds = new DataSet();
                    adapter.Fill(ds);
                    DataTable excelDt = ds.Tables[0];
                    // With HDR=NO, row 0 carries the header texts.
                    DataRow drCNAME = excelDt.Rows[0];
                    foreach (DataColumn item in excelDt.Columns)
                    {
                        // A blank header cell gives an empty name, which DataColumnCollection
                        // replaces with a default "ColumnN" name when the column is added.
                        DataColumn dtColumn = new DataColumn
                        {
                            DataType = item.DataType,
                            ColumnName = drCNAME[item.ColumnName].ToString()
                        };
                        dt.Columns.Add(dtColumn);
                    }
                    // Starts at 1 so the header row is not copied as data.
                    for (int i = 1; i < excelDt.Rows.Count; i++)
                    {
                        DataRow drNew = dt.NewRow();
                        for (int j = 0; j < excelDt.Columns.Count; j++)
                        {
                            // Copies by ordinal because the target columns were renamed and only
                            // their positions match the source.
                            drNew[j] = excelDt.Rows[i][j];
                        }
                        dt.Rows.Add(drNew);
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            return dt;
        }
        /// <summary>
        /// Reads every listed sheet into its own table, keyed by the upper-cased schema name (for
        /// example "SHEET1$"), with header rows left in as data. An exception, including a
        /// duplicate key from Add, stops the loop and returns the sheets read so far.
        /// </summary>
        public static Dictionary<string,DataTable> ReadExcelTableNameToTable(string strPath, string strExcelFileVersion)
        {
            Dictionary<string, DataTable> lstTable = new Dictionary<string, DataTable>();
            try
            {
                string strConn = "Provider = Microsoft.JET.OLEDB.4.0; Data Source = " + strPath + "; Extended Properties = 'Excel 8.0;HDR=NO;IMEX=1'; ";
                //Excel2007+
                if (!string.IsNullOrWhiteSpace(strExcelFileVersion) && strExcelFileVersion != "0")
                    strConn = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + strPath + ";" + "Extended Properties='Excel 12.0;HDR=NO;IMEX=1';";

                using (OleDbConnection conn = new OleDbConnection(strConn))
                {
                    conn.Open();
                    DataTable sheetData = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "Table" });
                    string strExcel = "";
                    OleDbDataAdapter adapter = null;
                    foreach (DataRow row in sheetData.Rows)
                    {
                        string strTableName = row[2].ToString();
                        strExcel = string.Format("SELECT * FROM [{0}]", strTableName);
                        adapter = new OleDbDataAdapter(strExcel, strConn);
                        DataSet ds = new DataSet();
                        adapter.Fill(ds);
                        // Upper-casing the key means callers must look sheets up by the
                        // upper-cased name.
                        lstTable.Add(strTableName.ToUpper(), ds.Tables[0]);
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            return lstTable;
        }

        /// <summary>
        /// Reads a sheet or view, then keeps the rows whose date column compares greater than
        /// strDate, skipping the header row. Unlike ReadExcelByNameToTable, strTableName is
        /// bracketed as given with no "$" added. strDateColumn must name a column of the filled
        /// table, which with HDR=NO is a driver name such as F3 unless the view SQL renames it.
        /// </summary>
        public static DataTable ReadExcelTableNameToTableByDate(string strPath, string strExcelFileVersion, string strViewName, string strViewSQL, string strTableName, string strDateColumn, string strDate)
        {
            DataTable dt1 = new DataTable();
            try
            {
                string strConn = "Provider=Microsoft.JET.OLEDB.4.0;Data Source=" + strPath + ";Extended Properties='Excel 8.0;HDR=NO;IMEX=1';";
                //Excel2007+
                if (!string.IsNullOrWhiteSpace(strExcelFileVersion) && strExcelFileVersion != "0")
                    strConn = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + strPath + ";" + "Extended Properties='Excel 12.0;HDR=NO;IMEX=1';";

                using (OleDbConnection conn = new OleDbConnection(strConn))
                {
                    conn.Open();
                    DataTable sheetData = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "Table" });
                    string strExcel = "";
                    OleDbDataAdapter adapter = null;
                    if (strViewName == strTableName && !string.IsNullOrWhiteSpace(strViewName))
                        strExcel = strViewSQL;
                    else
                        strExcel = string.Format("SELECT * FROM [{0}]", strTableName);

                    adapter = new OleDbDataAdapter(strExcel, strConn);
                    DataSet ds = new DataSet();
                    adapter.Fill(ds);
                    // Clone copies the schema without any rows, so the filtered rows can be added
                    // with matching columns.
                    dt1 = ds.Tables[0].Clone();
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        // The value is quoted, so Select compares it with the column as text when
                        // the column holds strings; the stored format must sort in time order for
                        // this filter to select later times.
                        DataRow[] drArr = ds.Tables[0].Select(string.Format("{0}>'{1}'", strDateColumn, strDate));
                        foreach (DataRow dr in drArr)
                        {
                            //首行是列名（HDR=NO），不作为数据
                            if (dr == ds.Tables[0].Rows[0])
                                continue;
                            DataRow drnew = dt1.NewRow();
                            // Copies values positionally; the schemas match because dt1 is a clone
                            // of the source.
                            drnew.ItemArray = dr.ItemArray;
                            dt1.Rows.Add(drnew);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message);
            }
            return dt1;
        }
    }
}
