/*
 * Holds spreadsheet data as plain strings: an ExcelRow keeps an ordered list of ExcelCell values,
 * and each added cell goes to the end of that list.
 */
using System.Collections.Generic;
using MySql.Data.MySqlClient;
using ExcelLibrary;
using ExcelLibrary.SpreadSheet;
using System.Web;

namespace Dashboard.Dominio.Components
{
    class ExcelRow
    {
        public List<ExcelCell> cells { get; private set; }

        /// <summary>
        /// A null argument gives an empty list, so AddCell can always append. A passed list is kept
        /// by reference, so later changes to it show in the row.
        /// </summary>
        public ExcelRow(List<ExcelCell> cells = null)
        {
            if (cells != null) this.cells = cells;
            else this.cells = new List<ExcelCell>();
        }

        public void AddCell(ExcelCell cell)
        {
            cells.Add(cell);
        }
    }
    class ExcelCell
    {
        public string value { get; private set; }

        public ExcelCell(string value)
        {
            this.value = value;
        }
    }
}
