/*
 * Tests the list views: SortedListView sorting by column clicks, the round trip of its layout
 * through a setting string, when SmartListView raises SelectedIndexChanged, and how raw scroll
 * messages become HScroll and VScroll events. Each test fills three columns and three rows through
 * Fill and shows the list before it is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace VaultClientUILib.Tests
{
	public class ListViewTests
	{
		/// <summary>
		/// Hands a window message to the list view's WndProc, as the message loop does.
		/// </summary>
		class MessageProbe : SmartListView
		{
			public void Send(int msg, int wParam)
			{
				Message m = Message.Create(Handle, msg, new IntPtr(wParam), IntPtr.Zero);
				WndProc(ref m);
			}
		}

		static T Fill<T>(T list) where T : SmartListView
		{
			list.Columns.Add("Name", 60, HorizontalAlignment.Left);
			list.Columns.Add("Count", 60, HorizontalAlignment.Left);
			list.Columns.Add("When", 60, HorizontalAlignment.Left);
			list.Items.Add(new ListViewItem(new string[] {"x", "10", ""}));
			list.Items.Add(new ListViewItem(new string[] {"y", "9", ""}));
			list.Items.Add(new ListViewItem(new string[] {"z", "100", ""}));
			return list;
		}

		static SortedListView Sorted()
		{
			SortedListView list = Fill(new SortedListView());
			// Column 1 is numeric, so "9" < "10" < "100" puts the rows in the order y, x, z; a
			// text sort would give x, z, y.
			list.SetSortType(1, SortedListView.SortType.Numeric);
			return list;
		}

		static string[] Names(ListView list)
		{
			return list.Items.Cast<ListViewItem>().Select(item => item.Text).ToArray();
		}

		[Fact]
		public void AColumnClickSortsByThatColumnAndASecondClickReverses()
		{
			SortedListView list = Sorted();
			using (Ui.Show(list))
			{
				Ui.Raise(list, "OnColumnClick", new ColumnClickEventArgs(1));
				Assert.Equal(new string[] {"y", "x", "z"}, Names(list));
				Ui.Raise(list, "OnColumnClick", new ColumnClickEventArgs(1));
				Assert.Equal(new string[] {"z", "x", "y"}, Names(list));
				// Choosing another column sorts ascending by it.
				list.SortColumn = 0;
				Assert.Equal(new string[] {"x", "y", "z"}, Names(list));
			}
		}

		[Fact]
		public void TheLayoutRoundTripsIntoASecondListView()
		{
			SortedListView first = Sorted(), second = Sorted();
			using (Ui.Show(first, second))
			{
				first.Columns[1].Width = 77;
				// Columns are named by their header text. "Gone" matches no column and is expected
				// to be skipped, which leaves When, Name, Count, so the display order is 2, 0, 1.
				first.SetSettingString("(SmartListView.ColumnOrders,When,Name,Gone)");
				Assert.Equal(new int[] {2, 0, 1}, first.GetColumnDisplayOrder());
				first.SortColumn = 1;
				// Setting the same sort column a second time reverses it to descending, which the
				// copy must keep.
				first.SortColumn = 1;
				first.DrawArrows = false;

				second.SetSettingString(first.GetSettingString());
				Assert.Equal(new int[] {2, 0, 1}, second.GetColumnDisplayOrder());
				Assert.Equal(77, second.Columns[1].Width);
				Assert.Equal(1, second.SortColumn);
				Assert.Equal(SortOrder.Descending, ((SortedListViewComparer)second.ListViewItemSorter).Order);
				Assert.False(second.DrawArrows);
				Assert.Equal(new string[] {"z", "x", "y"}, Names(second));
			}
		}

		[Fact]
		public void SelectionChangesAreRaisedOnlyThroughTheNotifyPath()
		{
			SmartListView list = Fill(new SmartListView());
			using (Ui.Show(list))
			{
				int changes = 0;
				list.SelectedIndexChanged += delegate { changes++; };
				list.Items[0].Selected = true;
				Ui.Pump();
				// Selecting an item directly raises nothing; the three changes counted at the end
				// come from InvertSelection, SelectAll and Clear, one each.
				Assert.Equal(0, changes);
				list.InvertSelection();
				Assert.Equal(new int[] {1, 2}, list.SelectedIndices.Cast<int>());
				list.SelectAll();
				Assert.Equal(3, list.SelectedItems.Count);
				list.Clear();
				Assert.Empty(list.Items);
				Assert.Equal(3, changes);
			}
		}

		[Fact]
		public void ScrollMessagesRaiseTheirOwnEventWithTheTypeAndThumbPosition()
		{
			MessageProbe list = Fill(new MessageProbe());
			using (Ui.Show(list))
			{
				List<string> seen = new List<string>();
				list.HScroll += delegate(object sender, ScrollEventArgs e) { seen.Add("H " + e.Type + " " + e.NewValue); };
				list.VScroll += delegate(object sender, ScrollEventArgs e) { seen.Add("V " + e.Type + " " + e.NewValue); };
				// The high 16 bits of wParam carry the thumb position 1234 and the low word the
				// scroll type. The expected list shows 5 read as ThumbTrack, 3 as LargeIncrement
				// and 8 as EndScroll, with NewValue 0 for every type except ThumbTrack.
				list.Send(0x115, (1234 << 16) | 5);
				list.Send(0x114, 3);
				list.Send(0x115, 8);
				Assert.Equal(new string[] {"V ThumbTrack 1234", "H LargeIncrement 0", "V EndScroll 0"}, seen);

				// Setting the list's Cursor is expected to change Cursor.Current at once.
				list.Cursor = Cursors.WaitCursor;
				Assert.Same(Cursors.WaitCursor, Cursor.Current);
			}
		}
	}
}
