// Stand-in for ExcelLibrary (ExcelLibrary.SpreadSheet), which no package registry here serves. Only what
// Components/Excel.cs calls: a workbook of named worksheets with text cells and a picture, saved as a real
// Excel 97-2003 .xls (BIFF8) by handing on to NPOI's HSSFWorkbook.
using System;
using System.Collections.Generic;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace ExcelLibrary.SpreadSheet
{
    public class Cell
    {
        /// <summary>
        /// Takes only text, so every cell is written as a string cell; ExcelLibrary's Cell takes an
        /// object value, such as a number or a date, and keeps it as one.
        /// </summary>
        public Cell(string value)
        {
            Value = value;
        }

        internal string Value { get; private set; }
    }

    public class CellCollection
    {
        internal readonly SortedDictionary<int, SortedDictionary<int, Cell>> Rows = new SortedDictionary<int, SortedDictionary<int, Cell>>();

        public Cell this[int row, int column]
        {
            get
            {
                SortedDictionary<int, Cell> cells;
                Cell cell;
                return Rows.TryGetValue(row, out cells) && cells.TryGetValue(column, out cell) ? cell : null;
            }
            set
            {
                SortedDictionary<int, Cell> cells;
                if (!Rows.TryGetValue(row, out cells))
                    Rows[row] = cells = new SortedDictionary<int, Cell>();
                cells[column] = value;
            }
        }
    }

    public class Image
    {
        internal byte[] Data { get; private set; }
        internal PictureType Type { get; private set; }

        // .xls holds PNG and JPEG pictures
        public static Image FromFile(string filename)
        {
            var data = File.ReadAllBytes(filename);
            if (data.Length > 8 && data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G')
                return new Image { Data = data, Type = PictureType.PNG };
            if (data.Length > 3 && data[0] == 0xFF && data[1] == 0xD8)
                return new Image { Data = data, Type = PictureType.JPEG };
            throw new NotSupportedException("Only PNG and JPEG pictures can go into an .xls: " + filename);
        }
    }

    public class Picture
    {
        public Image Image { get; set; }
    }

    public class Worksheet
    {
        private readonly CellCollection cells = new CellCollection();

        public Worksheet(string name)
        {
            Name = name;
            Pictures = new List<Picture>();
        }

        internal string Name { get; private set; }
        internal List<Picture> Pictures { get; private set; }

        public CellCollection Cells { get { return cells; } }

        public void AddPicture(Picture picture)
        {
            Pictures.Add(picture);
        }
    }

    public class Workbook
    {
        private readonly List<Worksheet> worksheets = new List<Worksheet>();

        public List<Worksheet> Worksheets { get { return worksheets; } }

        public void Save(string file)
        {
            var book = new HSSFWorkbook();
            for (int i = 0; i < worksheets.Count; i++)
            {
                var worksheet = worksheets[i];
                var name = WorkbookUtil.CreateSafeSheetName(string.IsNullOrEmpty(worksheet.Name) ? "Sheet" + (i + 1) : worksheet.Name);
                // sheet names are unique in a workbook
                for (int n = 2; book.GetSheet(name) != null; n++)
                {
                    var suffix = " (" + n + ")";
                    name = name.Substring(0, Math.Min(name.Length, 31 - suffix.Length)) + suffix;
                }
                var sheet = book.CreateSheet(name);

                int lastColumn = -1;
                foreach (var row in worksheet.Cells.Rows)
                {
                    var sheetRow = sheet.CreateRow(row.Key);
                    foreach (var cell in row.Value)
                    {
                        var sheetCell = sheetRow.CreateCell(cell.Key);
                        lastColumn = Math.Max(lastColumn, cell.Key);
                        var value = cell.Value == null ? null : cell.Value.Value;
                        if (value == null)
                            continue;
                        // a cell holds at most 32767 characters
                        sheetCell.SetCellValue(value.Length > 32767 ? value.Substring(0, 32767) : value);
                    }
                }

                // pictures at their own size, at the top, right of the data
                if (worksheet.Pictures.Count > 0)
                {
                    var drawing = sheet.CreateDrawingPatriarch();
                    int column = lastColumn + 2;
                    foreach (var picture in worksheet.Pictures)
                    {
                        if (picture == null || picture.Image == null)
                            continue;
                        int index = book.AddPicture(picture.Image.Data, picture.Image.Type);
                        var anchor = new HSSFClientAnchor(0, 0, 0, 0, column, 0, column + 1, 1);
                        var shape = drawing.CreatePicture(anchor, index);
                        shape.Resize();
                        column = shape.ClientAnchor.Col2 + 1;
                    }
                }
            }

            using (var stream = new FileStream(file, FileMode.Create, FileAccess.Write))
                book.Write(stream);
        }
    }
}
