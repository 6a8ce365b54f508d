/*
 * Declares two property attributes. One pairs a settable result-set position with a fixed list of
 * child key names. The other maps a property to a column name and adds optional required and
 * read-only flags. The required flag is stored as a nullable bool so that an unset flag can be
 * told apart from an explicit false.
 */
using System;

namespace LanbeLio.Data
{
	[AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
	public sealed class RelationPropertyNameAttribute : Attribute
	{
		public RelationPropertyNameAttribute(int resultSetPosition, params string[] childKey)
		{
			this.ChildKey = childKey;
			this.ResultSetPosition = resultSetPosition;
		}

		public int ResultSetPosition { get; set; }
		public string[] ChildKey { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = true)]
	public class ColumnAttribute : Attribute
	{
		public ColumnAttribute() : base()
		{ }

		public ColumnAttribute(string columnName) : this()
		{
			myColumnName = columnName;
		}

		public ColumnAttribute(string columnName, bool required) : this(columnName)
		{
			this.Required = required;
		}

		private string myColumnName;

		public string ColumnName
		{
			get
			{
				// A null or unset name reads as an empty string, never as null.
				if (myColumnName != null)
				{
					return myColumnName;
				}
				return string.Empty;
			}
			set { myColumnName = value; }
		}

		private bool? _required;
		public bool Required
		{
			// Reading Required always throws, so consumers must read IsRequiredOrDefault, which is
			// null unless a constructor or the setter supplied a value.
			get { throw new InvalidOperationException("Please use IsRequiredOrDefault instead!"); }
			set { _required = value; }
		}

		public bool? IsRequiredOrDefault
		{
			get { return _required; }
		}

		public bool ReadOnly
		{
			get;
			set;
		}

	}
}
