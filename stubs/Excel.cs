// Stand-in for Microsoft.Office.Interop.Excel (Excel is a host program that is not on these
// machines): only what XCelManager calls. The workbook file is read for real with ExcelDataReader;
// Value2 answers as Excel does: double for a number, string for text, null for an empty cell, and
// a 1-based object[,] for a range of several cells.
using System;
using System.Collections.Generic;
using System.IO;
using ExcelDataReader;

namespace Microsoft.Office.Interop.Excel
{
	public class ApplicationClass
	{
		public bool Visible;
		public Workbooks Workbooks = new Workbooks();
		public void Quit() { }
	}

	public class Workbooks
	{
		public Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password,
			object WriteResPassword, object IgnoreReadOnlyRecommended, object Origin, object Delimiter, object Editable,
			object Notify, object Converter, object AddToMru, object Local, object CorruptLoad)
		{
			Workbook book = new Workbook();
			using (FileStream file = File.Open(Filename, FileMode.Open, FileAccess.Read, FileShare.Read))
			using (IExcelDataReader reader = ExcelReaderFactory.CreateReader(file))
			{
				do
				{
					Worksheet sheet = new Worksheet(reader.Name);
					while (reader.Read())
					{
						object[] row = new object[reader.FieldCount];
						for (int c = 0; c < row.Length; c++)
							row[c] = reader.GetValue(c);
						sheet.Rows.Add(row);
					}
					book.Sheets.List.Add(sheet);
				} while (reader.NextResult());
			}
			return book;
		}
	}

	public class Workbook
	{
		public Sheets Sheets = new Sheets();
	}

	public class Sheets
	{
		internal List<Worksheet> List = new List<Worksheet>();
		public int Count { get { return List.Count; } }
		public object this[object Index] { get { return List[Convert.ToInt32(Index) - 1]; } }
	}

	public class Worksheet
	{
		internal List<object[]> Rows = new List<object[]>();
		public string Name;
		public Worksheet(string name) { Name = name; }

		public Range Cells { get { return new Range(this, 1, 1, 0, 0); } }

		/// <summary>
		/// A range between two A1 references, such as get_Range("A3", "F18").
		/// </summary>
		public Range get_Range(object Cell1, object Cell2)
		{
			int r1, c1, r2, c2;
			ParseA1((string)Cell1, out r1, out c1);
			ParseA1((string)Cell2, out r2, out c2);
			return new Range(this, r1, c1, r2 - r1 + 1, c2 - c1 + 1);
		}

		internal object Value(int row, int column)
		{
			if (row < 1 || row > Rows.Count || column < 1 || column > Rows[row - 1].Length)
				return null;
			return Rows[row - 1][column - 1];
		}

		private static void ParseA1(string a1, out int row, out int column)
		{
			int i = 0;
			column = 0;
			for (; i < a1.Length && char.IsLetter(a1[i]); i++)
				column = column * 26 + char.ToUpperInvariant(a1[i]) - 'A' + 1;
			row = int.Parse(a1.Substring(i));
		}
	}

	/// <summary>
	/// A block of Rows x Columns cells from (Row, Column); a size of 0 stands for the whole sheet,
	/// as Worksheet.Cells.
	/// </summary>
	public class Range
	{
		private Worksheet sheet;
		private int row, column, rows, columns;

		internal Range(Worksheet sheet, int row, int column, int rows, int columns)
		{
			this.sheet = sheet; this.row = row; this.column = column; this.rows = rows; this.columns = columns;
		}

		public Range Cells { get { return this; } }

		public object this[object RowIndex, object ColumnIndex]
		{
			get { return new Range(sheet, row + Convert.ToInt32(RowIndex) - 1, column + Convert.ToInt32(ColumnIndex) - 1, 1, 1); }
		}

		public object Value2
		{
			get
			{
				if (rows == 1 && columns == 1)
					return sheet.Value(row, column);
				Array values = Array.CreateInstance(typeof(object), new int[] { rows, columns }, new int[] { 1, 1 });
				for (int r = 1; r <= rows; r++)
					for (int c = 1; c <= columns; c++)
						values.SetValue(sheet.Value(row + r - 1, column + c - 1), r, c);
				return values;
			}
		}
	}
}
