/*
 * Checks how a GlanceBar paints and how a GlanceBarManager fills a SmartListView on demand.
 * Painting is read by raising the picture box's OnPaint into a bitmap and reading single pixels.
 * The manager tests supply a data source that records the thread and range of each fetch, and an
 * item maker that records its own thread. The last test holds fetches open with events, to check
 * that rows from a stale fetch never reach the list and that a fetch finishing after the window
 * closes throws nothing.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace VaultClientUILib.Tests
{
	public class GlanceBarTests
	{
		/// <summary>
		/// What the bar's picture box paints, read back as a bitmap.
		/// </summary>
		static Bitmap Paint(GlanceBar bar)
		{
			PictureBox box = bar.Controls.OfType<PictureBox>().Single();
			// The bitmap has the picture box's own size, so pixel coordinates match what the box
			// would show.
			Bitmap bitmap = new Bitmap(box.Width, box.Height);
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				Ui.Raise(box, "OnPaint", new PaintEventArgs(g, box.ClientRectangle));
			}
			return bitmap;
		}

		static int Argb(Bitmap bitmap, int x, int y)
		{
			return bitmap.GetPixel(x, y).ToArgb();
		}

		[Fact]
		public void KnownRunsAreGreyAndTheSelectionIsOutlinedInBlue()
		{
			GlanceBar bar = new GlanceBar();
			using (Ui.Show(bar))
			{
				// The picture box is 16 by 150, so 148 rows lie inside its border.
				bar.ItemCount = 200;
				bar.SetItemRangeState(10, 29, true);
				// This range reaches past the last item, index 199, and the assertions expect it
				// to paint nothing: y 145 stays white.
				bar.SetItemRangeState(190, 200, true);
				bar.SetSelectionExtents(50, 100);
				Bitmap bitmap = Paint(bar);

				int grey = Color.LightGray.ToArgb(), white = Color.White.ToArgb(), blue = Color.Blue.ToArgb();
				// The run of rows 10 to 29 is expected grey from y 7 through 21, with white just
				// outside it at y 6 and 22.
				Assert.Equal(new int[] {white, grey, grey, white, white}, new int[] {6, 7, 21, 22, 145}.Select(y => Argb(bitmap, 5, y)));
				// The selection of rows 50 to 100 is outlined at y 37 and 73 and at x 0 and 13,
				// with white inside at x 5.
				Assert.Equal(new int[] {blue, blue, blue, white, blue}, new int[] {37, 73}.Select(y => Argb(bitmap, 5, y))
					.Concat(new int[] {0, 5, 13}.Select(x => Argb(bitmap, x, 50))));
			}
		}

		[Fact]
		public void TheManagerFetchesTheVisibleWindowOnAPoolThreadAndForceFetchAllTheRest()
		{
			SmartListView list = new SmartListView();
			list.Columns.Add("Row", 100, HorizontalAlignment.Left);
			list.Size = new Size(200, 300);
			GlanceBar bar = new GlanceBar();
			bar.Left = 210;
			using (Ui.Show(list, bar))
			{
				// The id of the GUI thread, used to check which thread each callback runs on.
				int gui = Thread.CurrentThread.ManagedThreadId;
				bool fetchedOnPool = true, madeOnGui = true;
				string asked = "";
				GlanceBarManager manager = new GlanceBarManager(list, bar,
					delegate(int start, int end)
					{
						// With &=, one call on the wrong thread leaves the flag false for the rest
						// of the test.
						fetchedOnPool &= Thread.CurrentThread.IsThreadPoolThread && Thread.CurrentThread.ManagedThreadId != gui;
						asked += start + "-" + end + " ";
						return Enumerable.Range(start, end - start + 1).Cast<object>().ToArray();
					},
					delegate(object[] rows)
					{
						madeOnGui &= Thread.CurrentThread.ManagedThreadId == gui;
						return rows.Select(row => new ListViewItem("Row " + row)).ToArray();
					});
				// With chunks of 50, the first fetch asks for the inclusive range 0 to 49, and row
				// 50 stays blank.
				manager.FetchChunkSize = 50;

				manager.ItemCount = 1000;
				Assert.True(Ui.PumpUntil(() => list.Items[0].Text == "Row 0"));
				Assert.Equal("0-49 ", asked);
				Assert.Equal("Row 49", list.Items[49].Text);
				Assert.Equal("", list.Items[50].Text);
				Assert.True(fetchedOnPool);
				Assert.True(madeOnGui);
				// The top of the bar turns grey once the first chunk has arrived.
				Assert.Equal(Color.LightGray.ToArgb(), Argb(Paint(bar), 5, 4));

				list.EnsureVisible(600);
				// Scrolling to row 600 and raising a Page Down key-up moves the top row. How far
				// depends on how many rows fit, hence the range check on the top index.
				Ui.Raise(list, "OnKeyUp", new KeyEventArgs(Keys.Next));
				int top = list.TopItem.Index;
				Assert.InRange(top, 500, 600);
				Assert.True(Ui.PumpUntil(() => list.Items[top].Text == "Row " + top));

				// ForceFetchAll fills every remaining row, including the gap at row 50 that was
				// never scrolled into view.
				manager.ForceFetchAll();
				Assert.True(Ui.PumpUntil(() => list.Items[999].Text == "Row 999"));
				Assert.Equal("Row 50", list.Items[50].Text);
				manager.ClearItems();
				Assert.Empty(list.Items);
			}
		}

		[Fact]
		public void AFetchStillPendingWhenTheRowsAreResetOrTheWindowClosesIsDropped()
		{
			SmartListView list = new SmartListView();
			list.Columns.Add("Row", 100, HorizontalAlignment.Left);
			list.Size = new Size(200, 300);
			GlanceBar bar = new GlanceBar();
			Form form = Ui.Show(list, bar);
			// Each fetch waits for its own gate; only the first one is shut at the start.
			ManualResetEvent[] gates = {null, new ManualResetEvent(false), new ManualResetEvent(true), new ManualResetEvent(true)};
			ManualResetEvent started = new ManualResetEvent(false);
			int calls = 0;
			string made = "";
			GlanceBarManager manager = new GlanceBarManager(list, bar,
				delegate(int start, int end)
				{
					int call = Interlocked.Increment(ref calls);
					started.Set();
					gates[call].WaitOne();
					return Enumerable.Range(start, end - start + 1).Select(row => (object)(call + ":" + row)).ToArray();
				},
				delegate(object[] rows)
				{
					made += rows[0] + " ";
					return rows.Select(row => new ListViewItem((string)row)).ToArray();
				});
			manager.FetchChunkSize = 50;

			manager.ItemCount = 1000;
			// Waits until the first fetch is inside the data source, then sets ItemCount again so
			// that a second fetch starts while the first is held.
			Assert.True(started.WaitOne(10000));
			manager.ItemCount = 1000;
			Assert.True(Ui.PumpUntil(() => list.Items[0].Text == "2:0"));
			gates[1].Set();
			// Once released, the first fetch's rows still reach the item maker, but the list must
			// keep the second fetch's text. The sleep and the extra pump give any late update time
			// to show.
			Assert.True(Ui.PumpUntil(() => made.Contains("1:0")));
			Thread.Sleep(200);
			Ui.Pump();
			Assert.Equal("2:0", list.Items[0].Text);

			// A fetch whose rows come back once the window has closed, run on a thread of the test's own
			// to see what the pool thread would meet.
			form.Dispose();
			// The private worker and its request type are reached by reflection and run on a
			// thread of the test's own after the form is disposed; the test passes only if nothing
			// is thrown.
			MethodInfo worker = typeof(GlanceBarManager).GetMethod("GetItemsNeeded_Worker", BindingFlags.Instance | BindingFlags.NonPublic);
			object request = Activator.CreateInstance(typeof(GlanceBarManager).Assembly.GetType("VaultClientUILib.GetItemsNeededData"), 0, 49, 0);
			Exception thrown = null;
			Thread thread = new Thread(delegate()
			{
				try
				{
					worker.Invoke(manager, new object[] {request});
				}
				catch (TargetInvocationException e)
				{
					thrown = e.InnerException;
				}
			});
			thread.Start();
			thread.Join();
			Assert.Null(thrown);
		}
	}
}
