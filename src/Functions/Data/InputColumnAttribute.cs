/*
 * Maps a property to a typed SQL input column: a name, a SqlDbType, a column index, and an
 * optional precision and scale. The constructors chain, so the four-argument form adds precision
 * and the five-argument form also adds scale. Values not given stay null, and the name is null
 * when only the type and index are passed.
 */
using System;
using System.Data;

namespace LanbeLio.Data
{
	[AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
	public class InputColumnAttribute : Attribute
	{
		public InputColumnAttribute(SqlDbType dataType, int colIndex) : this(null, dataType, colIndex) { }
		public InputColumnAttribute(string columnName, SqlDbType dataType, int colIndex)
		{
			this.ColumnName = columnName;
			this.DataType = dataType;
			this.ColumnIndex = colIndex;
		}

		public InputColumnAttribute(string columnName, SqlDbType dataType, int colIndex, long precision) : this(columnName, dataType, colIndex)
		{
			this.Precision = precision;
		}

		/// <summary>
		/// The byte precision widens to long as it passes through the four-argument constructor.
		/// </summary>
		public InputColumnAttribute(string columnName, SqlDbType dataType, int colIndex, byte precision, byte scale): this(columnName, dataType, colIndex, precision)
		{
			this.Scale = scale;
		}

		public string ColumnName { get; set; }
		public int ColumnIndex { get; set; }
		public SqlDbType DataType { get; set; }
		public long? Precision { get; set; }
		public byte? Scale { get; set; }	   
	}
}
