/*
 * Holds three unrelated helpers that share no state. The first is a comparer that negates another
 * comparer's equality. The second is a recursive k-combination generator over a sequence. The
 * third is a Math class that rounds up or down to a number of decimal places by scaling with a
 * power of ten.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace LanbeLio.Utilities
{
	public class InverseEqualityComparer : IEqualityComparer
	{
		private IEqualityComparer _innerComparer;
		public InverseEqualityComparer(IEqualityComparer innerComparer)
		{
			this._innerComparer = innerComparer;
		}
		bool IEqualityComparer.Equals(object x, object y)
		{
			return !this._innerComparer.Equals(x, y);
		}

		public int GetHashCode(object obj)
		{
			// Every object hashes to 0, so hash-based collections fall through to Equals, which
			// returns the inverse of the inner comparer.
			return 0;
		}
	}

	public static class ListExtensions
	{
		/// <summary>
		/// Each element is joined with every (size-1)-combination of the elements after it, so each
		/// subset appears once. Because items are appended after the recursion, each list comes out
		/// in reverse source order: [a,b,c] choose 2 gives [b,a], [c,a], [c,b], and choose 0 gives
		/// one empty list.
		/// </summary>
		public static List<List<T>> Choose<T>(this IEnumerable<T> list, int combinationSize)
		{
			var retval = new List<List<T>>();
			if (list.Count() < combinationSize)
				return retval;
			else if (combinationSize == 0)
				return new List<List<T>> { new List<T>() };

			var i = 0;
			foreach (var item in list)
			{
				foreach (var subSet in list.Skip(i + 1).Choose(combinationSize - 1))
				{
					subSet.Add(item);
					retval.Add(subSet);
				}
				i++;
			}

			return retval;
		}
	}
}

namespace LanbeLio.Utilities
{
	public static class Math
	{
		/// <summary> Rounds up to a given number of digits </summary>
		public static double RoundUp(double number, int places)
		{
			var roundFactor = RoundFactor(places);
			number *= roundFactor;
			number = System.Math.Ceiling(number);
			number /= roundFactor;
			return number;
		}

		/// <summary> Rounds down to a given number of digits </summary>
		public static double RoundDown(double number, int places)
		{
			var roundFactor = RoundFactor(places);
			number *= roundFactor;
			number = System.Math.Floor(number);
			number /= roundFactor;
			return number;
		}

		/// <summary>
		/// Places 2 gives a factor of 100, so RoundUp(1.231, 2) computes Ceiling(123.1) = 124 and
		/// returns 1.24. Places -2 gives 0.01, so RoundDown(1234, -2) computes Floor(12.34) = 12
		/// and returns 1200.
		/// </summary>
		private static double RoundFactor(int places)
		{
			double factor = 1;

			if (places < 0)
			{
				// to the left of the decimal point
				places = -places;
				for (int i = 0; i < places; i++)
					factor /= 10;
			}
			else
			{
				// to the right of the decimal point
				for (int i = 0; i < places; i++)
					factor *= 10;
			}
			return factor;
		}
	}
}
