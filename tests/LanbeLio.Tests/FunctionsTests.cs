/*
 * Checks LanbeLio helper types from outside, one behaviour per fact: attribute arguments read back
 * through reflection, defaults and a BinaryFormatter round trip, parsing of 14-character date
 * strings, and small utilities for disposal, comparison, combinations, rounding and null-aware
 * equality. Each test builds its own inputs and shares no state, so the tests can run in any
 * order.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using LanbeLio.Data;
using LanbeLio.Excel;
using LanbeLio.Utilities;
using Xunit;

namespace LanbeLio.Tests
{
	public class FunctionsTests
	{
		/// <summary>
		/// Only the attributes on these properties are read; no Row is ever created.
		/// </summary>
		private class Row
		{
			[Column]
			public int Unnamed { get; set; }

			[Column("Name", true)]
			[InputColumn("Amount", SqlDbType.Decimal, 3, 18, 2)]
			[RelationPropertyName(1, "ParentId", "Kind")]
			public string Named { get; set; }
		}

		private static T Read<T>(string property) where T : Attribute
		{
			// Single throws unless the property carries exactly one attribute of type T, so each
			// attribute type may appear at most once per property.
			return (T)typeof(Row).GetProperty(property).GetCustomAttributes(typeof(T), true).Single();
		}

		[Fact]
		public void ColumnAttributesAreReadBackByReflection()
		{
			var named = Read<ColumnAttribute>("Named");
			Assert.Equal("Name", named.ColumnName);
			Assert.Equal(true, named.IsRequiredOrDefault);
			// Reading Required is expected to throw here, although IsRequiredOrDefault gives true
			// for the same attribute.
			Assert.Throws<InvalidOperationException>(() => named.Required);

			var unnamed = Read<ColumnAttribute>("Unnamed");
			// A bare [Column] gives an empty name, not null, and null rather than false for
			// IsRequiredOrDefault.
			Assert.Equal("", unnamed.ColumnName);
			Assert.Null(unnamed.IsRequiredOrDefault);

			var input = Read<InputColumnAttribute>("Named");
			// Comparing boxed values also checks their types: Precision must come back as a long
			// and Scale as a byte, so an int 18 would fail.
			Assert.Equal(new object[] { "Amount", SqlDbType.Decimal, 3, 18L, (byte)2 },
				new object[] { input.ColumnName, input.DataType, input.ColumnIndex, input.Precision, input.Scale });

			var relation = Read<RelationPropertyNameAttribute>("Named");
			Assert.Equal(1, relation.ResultSetPosition);
			Assert.Equal(new[] { "ParentId", "Kind" }, relation.ChildKey);
		}

		[Fact]
		public void UpdateInfoHasDefaultsAndSurvivesSerialization()
		{
			var fresh = new UpdateInfo();
			Assert.False(fresh.RequireUpgrade);
			Assert.False(fresh.NotifyUpgrade);
			// Message starts as an empty string, not null.
			Assert.Equal("", fresh.Message);

			var formatter = new BinaryFormatter();
			var stream = new MemoryStream();
			formatter.Serialize(stream, new UpdateInfo { RequireUpgrade = true, NotifyUpgrade = true, Message = "Version 2 is out" });
			// Rewinding is needed because Serialize leaves the stream at its end, where
			// Deserialize would find nothing to read.
			stream.Position = 0;
			var copy = (UpdateInfo)formatter.Deserialize(stream);
			Assert.True(copy.RequireUpgrade);
			Assert.True(copy.NotifyUpgrade);
			Assert.Equal("Version 2 is out", copy.Message);
		}

		[Fact]
		public void RegistryDateIsReadAsUtc()
		{
			// The digits split as year, month, day, hour, minute and second: 2013, 09, 04, 23, 42,
			// 10.
			var date = DateFunctions.ConvertStringToDateTime("20130904234210");
			Assert.Equal(new DateTime(2013, 9, 4, 23, 42, 10), date);
			Assert.Equal(DateTimeKind.Utc, date.Kind);
		}

		[Fact]
		public void RegistryDateIsDefaultWhenMissingOrNot14Characters()
		{
			// Null, empty, blank (3 characters), 12 and 16 characters all miss the required 14 and
			// give default(DateTime).
			foreach (var value in new[] { null, "", "   ", "201309042342", "2013090423421000" })
			{
				Assert.Equal(default(DateTime), DateFunctions.ConvertStringToDateTime(value));
			}
		}

		[Fact]
		public void DisposableActionRunsOnDisposeOnlyWhenSet()
		{
			var calls = 0;
			using (new DisposableAction { OnDispose = () => calls++ })
			{
				Assert.Equal(0, calls);
			}
			Assert.Equal(1, calls);

			// With no OnDispose set, Dispose must simply return without throwing.
			new DisposableAction().Dispose();
		}

		[Fact]
		public void InverseEqualityComparerAnswersTheOpposite()
		{
			// Typed as IEqualityComparer so the calls go through Equals(object, object); "abc" and
			// "ABC" match ignoring case, so the inverse says false, while "abc" and "abd" differ,
			// so it says true.
			IEqualityComparer comparer = new InverseEqualityComparer(StringComparer.OrdinalIgnoreCase);
			Assert.False(comparer.Equals("abc", "ABC"));
			Assert.True(comparer.Equals("abc", "abd"));
		}

		[Fact]
		public void ChooseGivesEveryCombination()
		{
			var combinations = new[] { 1, 2, 3, 4 }.Choose(2)
				.Select(c => string.Join(",", c.OrderBy(x => x))).OrderBy(s => s);
			Assert.Equal(new[] { "1,2", "1,3", "1,4", "2,3", "2,4", "3,4" }, combinations);
		}

		[Fact]
		public void ChooseGivesNoneWhenTooLargeAndOneEmptyForZero()
		{
			Assert.Empty(new[] { 1, 2 }.Choose(3));
			// Choose(0) must yield exactly one combination, and that one empty; Single throws on
			// zero or several.
			Assert.Empty(new[] { 1, 2 }.Choose(0).Single());
		}

		[Fact]
		public void RoundUpAndDownGoTowardsInfinity()
		{
			// The third argument compares to 10 decimal places, absorbing binary floating-point
			// error; RoundDown of -1.231 goes to -1.24, away from zero.
			Assert.Equal(1.24, LanbeLio.Utilities.Math.RoundUp(1.231, 2), 10);
			Assert.Equal(-1.24, LanbeLio.Utilities.Math.RoundDown(-1.231, 2), 10);
		}

		[Fact]
		public void NegativePlacesRoundLeftOfThePoint()
		{
			// Minus two places rounds to hundreds, so 1201 goes up to 1300.
			Assert.Equal(1300, LanbeLio.Utilities.Math.RoundUp(1201, -2), 10);
		}

		[Fact]
		public void EqualsOrNullTreatsNullsApart()
		{
			// Called on a null receiver, so EqualsOrNull is an extension method: two nulls match,
			// a null against a value never does.
			Assert.True(((object)null).EqualsOrNull(null));
			Assert.False("a".EqualsOrNull(null));
			Assert.False(((object)null).EqualsOrNull("a"));
			// new string makes a separate instance, so this checks equality of value, not
			// reference.
			Assert.True(new string('a', 2).EqualsOrNull("aa"));
		}
	}
}
