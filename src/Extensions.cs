using System.Globalization;
using OfficeOpenXml;

namespace ApiApp.Model
{
    public static class Extensions
    {
        /// <summary>
        /// Splits the list, in order, into batches of at most size items.
        /// </summary>
        public static List<List<T>> ToListOfLists<T>(this List<T> list, int size)
        {
            return list.Chunk(size).Select(o => o.ToList()).ToList();
        }

        /// <summary>
        /// Groups the digits by three with spaces: 1234567 gives "1 234 567".
        /// </summary>
        public static string ToStringWithSpaces(this int value)
        {
            return value.ToString("#,0", new NumberFormatInfo { NumberGroupSeparator = " " });
        }

        /// <summary>
        /// Replaces any file at path with a workbook of one sheet: a header of T's property names,
        /// then the rows.
        /// </summary>
        public static async Task ExcelFileCreate<T>(List<T> rows, string path, string sheetName)
        {
            using (var package = new ExcelPackage())
            {
                var sheet = package.Workbook.Worksheets.Add(sheetName);
                var properties = typeof(T).GetProperties();
                for (int column = 0; column < properties.Length; column++)
                {
                    sheet.Cells[1, column + 1].Value = properties[column].Name;
                }
                WriteRows(sheet, rows, 2);
                await File.WriteAllBytesAsync(path, package.GetAsByteArray());
            }
        }

        /// <summary>
        /// Writes the rows under the last used row of the sheet in the workbook at path.
        /// </summary>
        public static async Task ExcelFileAppendData<T>(List<T> rows, string path, string sheetName)
        {
            using (var package = new ExcelPackage(new FileInfo(path)))
            {
                var sheet = package.Workbook.Worksheets[sheetName];
                WriteRows(sheet, rows, sheet.Dimension.End.Row + 1);
                await File.WriteAllBytesAsync(path, package.GetAsByteArray());
            }
        }

        static void WriteRows<T>(ExcelWorksheet sheet, List<T> rows, int firstRow)
        {
            var properties = typeof(T).GetProperties();
            for (int row = 0; row < rows.Count; row++)
            {
                for (int column = 0; column < properties.Length; column++)
                {
                    var cell = sheet.Cells[firstRow + row, column + 1];
                    cell.Value = properties[column].GetValue(rows[row]);
                    if (cell.Value is DateTime)
                    {
                        cell.Style.Numberformat.Format = "dd.MM.yyyy HH:mm:ss";
                    }
                }
            }
        }
    }
}
