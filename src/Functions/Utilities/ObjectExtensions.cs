/*
 * Compares two objects with Equals, treating two nulls as equal and null against non-null as
 * unequal.
 */
using System;

namespace LanbeLio.Utilities
{
	public static class ObjectExtensions
	{
		public static bool EqualsOrNull(this object obj1, object obj2)
		{
			if(obj1 == null || obj2 == null)
			{
				return obj1 == obj2;
			}
			else 
				return obj1.Equals(obj2);
		}
	}
}
