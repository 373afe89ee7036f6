/*
 * Tests SortedListViewComparer for each sort type in both orders, and for a sort column that is
 * negative or past the row's last column. Values sit in column 1 of two rows, and results are
 * reduced to their sign.
 */
using System;
using System.Windows.Forms;
using Xunit;

namespace VaultClientUILib.Tests
{
	public class SortedListViewComparerTests
	{
		static int Compare(SortedListView.SortType type, SortOrder order, string x, string y)
		{
			SortedListViewComparer comparer = new SortedListViewComparer();
			comparer.SetSortType(1, type);
			comparer.SortColumn = 1;
			comparer.Order = order;
			// Column 0 holds "a" and "b", so only column 1 decides, and Math.Sign lets the tests
			// compare with -1, 0 and 1.
			return Math.Sign(comparer.Compare(new ListViewItem(new string[] {"a", x}), new ListViewItem(new string[] {"b", y})));
		}

		/// <summary>
		/// Both dates are written with the current culture's ToString, the form the comparer is
		/// expected to parse back.
		/// </summary>
		static readonly string OldDate = new DateTime(2019, 12, 1, 8, 0, 0).ToString();
		static readonly string NewDate = new DateTime(2020, 1, 2, 8, 0, 0).ToString();

		[Theory]
		// Text ignores case
		[InlineData(SortedListView.SortType.Text, "apple", "Banana", -1)]
		[InlineData(SortedListView.SortType.Text, "APPLE", "apple", 0)]
		// Numeric compares values; blank is 0; text that does not parse ties
		[InlineData(SortedListView.SortType.Numeric, "9", "10", -1)]
		[InlineData(SortedListView.SortType.Numeric, "", "0", 0)]
		[InlineData(SortedListView.SortType.Numeric, "x", "1", 0)]
		// Date compares dates; blank sorts first
		[InlineData(SortedListView.SortType.Date, "old", "new", -1)]
		[InlineData(SortedListView.SortType.Date, "", "old", -1)]
		[InlineData(SortedListView.SortType.Date, "not a date", "old", 0)]
		// FileSize compares real sizes; blank sorts first
		[InlineData(SortedListView.SortType.FileSize, "900 bytes", "2 KB", -1)]
		[InlineData(SortedListView.SortType.FileSize, "2 KB", "1.5 MB", -1)]
		[InlineData(SortedListView.SortType.FileSize, "", "0 bytes", -1)]
		[InlineData(SortedListView.SortType.FileSize, "0 bytes", "", 1)]
		// Details compares sizes, but as text when either side is not a size
		[InlineData(SortedListView.SortType.Details, "900 bytes", "2 KB", -1)]
		[InlineData(SortedListView.SortType.Details, "abc", "2 KB", 1)]
		public void EachSortTypeOrdersBothWays(SortedListView.SortType type, string x, string y, int ascending)
		{
			// The attributes need constant strings, so "old" and "new" are swapped here for the
			// two formatted dates.
			x = x == "old" ? OldDate : x == "new" ? NewDate : x;
			y = y == "old" ? OldDate : y == "new" ? NewDate : y;
			Assert.Equal(ascending, Compare(type, SortOrder.Ascending, x, y));
			// Descending must give the exact negation, so a tie (0) stays a tie.
			Assert.Equal(-ascending, Compare(type, SortOrder.Descending, x, y));
		}

		[Fact]
		public void ANegativeOrMissingSortColumnTreatsRowsAsEqual()
		{
			SortedListViewComparer comparer = new SortedListViewComparer();
			// -1 and 3 both name no column of these one-column rows, and each is expected to give
			// 0.
			comparer.SortColumn = -1;
			Assert.Equal(0, comparer.Compare(new ListViewItem("a"), new ListViewItem("b")));
			comparer.SortColumn = 3;
			Assert.Equal(0, comparer.Compare(new ListViewItem("a"), new ListViewItem("b")));
		}
	}
}
