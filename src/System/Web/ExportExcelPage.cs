/*
 * Builds a tab-separated text export from a collection and sends it to the browser as a
 * spreadsheet download. The enum type argument T defines the columns. Each member name, in
 * declaration order, is matched to a public property of every item. A HearderTxt attribute on the
 * member supplies the header label, and a Description attribute marks the column's kind. Names
 * listed in notExportFields are skipped in both the header and the rows, so the columns stay
 * aligned. Each row starts with a running row number, and the text is UTF-8 encoded and written to
 * the response, which is then ended.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.ComponentModel;
using System.Reflection;
using System.Text;
using System.Net.Mail;

// ---------------------------------------------------------------------------- 
namespace System.Web
{
    /// <summary>
    /// The struct constraint allows any value type, so the constructor checks at run time that T is
    /// an enum.
    /// </summary>
    public class ExportExcelPage<T> : System.Web.UI.Page where T : struct
    {

        /// <summary>
        /// Sample column set. When it is used as T, each member name must match a property on the
        /// exported items.
        /// </summary>
        public enum ExportFields
        {
            [HearderTxt("lbl_OrderID")]
            OrderID,
            [HearderTxt("lbl_CreateDate")]
            OrderCreateDate,
            [Description(PRICE_COL)]
            [HearderTxt("lbl_TotalPrice")]
            Price,

            [HearderTxt("lbl_LineNum")]
            LineNumber,
            [HearderTxt("lbl_Manufacturer")]
            Manufacturer,
            [HearderTxt("lbl_MfgPartNo")]
            MfgPartNo,
            [Description(QTY_COL)]
            [HearderTxt("lbl_OrderQty")]
            OrderQty,
            [HearderTxt("lbl_UnitPrice")]
            [Description(PRICE_COL)]
            UnitPrice,

            [Description(CUSTOM_COL)]
            [HearderTxt("lbl_Custom")]
            CustomFieldName
        }

        /// <summary>
        /// These strings are compared with a member's Description text to choose how its cell is
        /// filled.
        /// </summary>
        protected const string QTY_COL = "QtyCol";
        protected const string PRICE_COL = "PriceCol";
        protected const string BOOL_COL = "BoolCol";
        protected const string CUSTOM_COL = "CustomCol";

        public ExportExcelPage()            
        {
            if (!typeof(T).IsEnum)
                throw new InvalidOperationException(typeof(T).Name + "is not an enum");
        }

       protected void ExcelExport<E, M>(System.Web.UI.Page Page, string exportFileName, E dataColloection, M data, ArrayList notExportFields)
           where E : System.Collections.CollectionBase
           where M : System.Data.DataTable
       {
           // Passes no row range, so numbering starts at 1 and the trailing row-range block is
           // skipped.
           ExcelExport<E, M>(Page, exportFileName, dataColloection, null, null, null, data, notExportFields);
       }
       protected void ExcelExport<E, M>(System.Web.UI.Page Page, string exportFileName, E dataColloection, int? totalRow, int? firstRow, int? lastRow, M data, ArrayList notExportFields)
            where E : System.Collections.CollectionBase
            where M : System.Data.DataTable
        {
            // For example, a firstRow of 21 numbers the rows 21, 22 and so on, which suits one
            // page of a larger result.
            int currentRow = firstRow.HasValue ? firstRow.Value : 1;
            string cellText = string.Empty;
            string label = string.Empty;
            StringBuilder buffer = new StringBuilder();
            //Add header

            buffer.Append("\t");

            // The leading tab leaves the first header cell empty, above the row-number column.
            foreach (string exportField in Enum.GetNames(typeof(T)))
            {
                if (!notExportFields.Contains(exportField))
                {
                    FieldInfo fi = typeof(T).GetField(exportField);
                    HearderTxtAttribute[] titleAttributes = (HearderTxtAttribute[])fi.GetCustomAttributes(typeof(HearderTxtAttribute), false);
                    // A member without a HearderTxt attribute still gets an empty header cell, so
                    // the columns stay aligned.
                    label = titleAttributes.Length > 0 ? titleAttributes[0].HeaderTxt : string.Empty;
                    buffer.Append(label);
                    buffer.Append("\t");
                }
            }
            // CRLF ends each row, including the header.
            buffer.Append("\r\n");
            //Add Data

            foreach (object dataItem in dataColloection)
            {
                //add item number
                buffer.Append(currentRow.ToString());
                buffer.Append("\t");
                Type exportType = dataItem.GetType();
                PropertyInfo[] properties = exportType.GetProperties();
                // Cells follow the same enum order and skip list as the header, so each value sits
                // under its label.
                foreach (string exportField in Enum.GetNames(typeof(T)))
                {
                    FieldInfo fi = typeof(T).GetField(exportField);
                    DescriptionAttribute[] columnAttributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
                    label = columnAttributes.Length > 0 ? columnAttributes[0].Description : string.Empty;

                    cellText = string.Empty;
                    PropertyInfo propertyInfo = exportType.GetProperty(exportField);
                    if (!notExportFields.Contains(exportField))
                    {
                        // Columns tagged as quantity, price or custom are written empty. Any other
                        // column gets the property value through Convert.ToString, which turns a
                        // null value into an empty string.
                        switch (label)
                        {
                            case QTY_COL:
                                cellText = "";
                                break;
                            case PRICE_COL:
                                cellText = "";
                                break;
                            case CUSTOM_COL:
                                cellText = "";
                                break;
                            default:
                                cellText = Convert.ToString(propertyInfo.GetValue(dataItem, null));
                                break;
                        }

                        buffer.Append(cellText);
                        buffer.Append("\t");
                    }
                }
                buffer.Append("\r\n");
                currentRow++;
            }

            // Only when all three row values are given: lastRow is clamped to totalRow (a lastRow
            // of 50 with a totalRow of 43 becomes 43), and a blank line is appended.
            if ((firstRow.HasValue && lastRow.HasValue) && totalRow.HasValue)
            {
                lastRow = lastRow > totalRow ? totalRow : lastRow;
                buffer.Append("\r\n");
            }

            // Export Text
            byte[] dataBuffer = Encoding.UTF8.GetBytes(buffer.ToString());


            // Append Text
            Page.Response.ClearContent();
            // Clearing content and headers first keeps earlier page output out of the downloaded
            // file.
            Page.Response.ClearHeaders();
            Page.Response.ContentType = "application/vnd.ms-excel";
            Page.Response.AddHeader("Content-disposition", "attachment; filename=" + exportFileName);
            Page.Response.BinaryWrite(dataBuffer);
            Page.Response.Flush();
            // Ends the request after flushing, so the rest of the page lifecycle does not run.
            Page.Response.End();
        }

       /// <summary>
       /// Virtual hook that returns an empty string unless a subclass overrides it.
       /// </summary>
       public virtual string buildCustomCol(string s, DataTable dataItem)
       {
           return string.Empty;
        }

    }

}
