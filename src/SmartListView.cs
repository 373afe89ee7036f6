using System;
using System.Collections;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace VaultClientUILib
{
	/// <summary>
	/// Keeps a SmartListView's rows filled on demand, with each call fetching a window around the
	/// visible page. Rows whose Text is empty are treated as not yet fetched. The GlanceBar is kept
	/// in step with the fetched ranges and the visible extent.
	/// </summary>
	public class GlanceBarManager : IDisposable
	{
		SmartListView	_listView;
		GlanceBar		_glanceBar;
		int				_visibleRows;
		int				_fetchChunkSize = 200;
		int				_generation;	// counts the resets of the rows, so a fetch asked for before one is dropped

		GlanceBarManagerItemsNeeded		_itemsNeededFunc;
		GlanceBarManagerCreateListViewItems		_createListViewItemsFunc;

		delegate void ReplaceItemsFunc(GetItemsNeededData data, ListViewItem[] items);

		/// <summary>
		/// Sets up a GlanceBarManager to manage a listview. This will add several eventhandlers to the listview to monitor paining
		/// and such.
		/// </summary>
		/// <param name="listView"></param>
		/// <param name="glanceBar"></param>
		public GlanceBarManager(SmartListView listView, GlanceBar glanceBar, GlanceBarManagerItemsNeeded itemsNeededFunc,
			GlanceBarManagerCreateListViewItems createListViewItemsFunc)
		{
			_listView = listView;
			_listView.Resize += new EventHandler(listView_Resize);
			_listView.VScroll += new ScrollEventHandler(listView_VScroll);
			_listView.KeyUp += new KeyEventHandler(listView_KeyUp);
			_listView.MouseWheel += new MouseEventHandler(listView_MouseWheel);

			_glanceBar = glanceBar;
			_glanceBar.Paint += new PaintEventHandler(glanceBar_Paint);

			_createListViewItemsFunc	= createListViewItemsFunc;
			_itemsNeededFunc			= itemsNeededFunc;
		}

		public void Dispose()
		{
			// A freshly created delegate removes the earlier one because delegates compare equal
			// by target and method.
			_listView.Resize -= new EventHandler(listView_Resize);
			_listView.VScroll -= new ScrollEventHandler(listView_VScroll);
			_listView.KeyUp -= new KeyEventHandler(listView_KeyUp);
			_listView.MouseWheel -= new MouseEventHandler(listView_MouseWheel);
			_listView = null;

			_glanceBar.Paint -= new PaintEventHandler(glanceBar_Paint);
			_glanceBar = null;

			System.GC.SuppressFinalize(this);
		}

		public int FetchChunkSize
		{
			get
			{
				return _fetchChunkSize;
			}
			set
			{
				_fetchChunkSize = value;
			}
		}

		public int VisibleRows
		{
			get
			{
				return _visibleRows;
			}
		}

		public int ItemCount
		{
			get
			{
				return _listView.Items.Count;
			}
			// Every row is replaced by an empty item, so every row counts as unfetched.
			// RefreshVisibleRows then queues the first fetch, and fetches still pending are dropped.
			set
			{
				_generation++;
				// Initializing to a new (value) size
				ListViewItem[] newItems = new ListViewItem[value];
				for (int i = 0; i < value; i++)
				{
					newItems[i] = new ListViewItem();
				}

				_listView.BeginUpdate();
				_listView.Items.Clear();
				_listView.Items.AddRange(newItems);
				_listView.EndUpdate();
				
				_glanceBar.ItemCount = value;
				RefreshVisibleRows();
			}
		}

		/// <summary>
		/// Replace items (on the GUI thread) with the list of items provided.
		/// </summary>
		/// <param name="items"></param>
		public void ReplaceItems(int startIndex, ListViewItem[] items)
		{

			// Same save and restore as in RefreshVisibleRows: assigning new items into the
			// collection loses selection and focus. The range
			// startIndex..startIndex+items.Length-1 must lie inside Items.
			ArrayList selections = new ArrayList(_listView.SelectedIndices);
			// get the focused item, if any
			int focusedIndex = -1;
			if (_listView.FocusedItem != null)
				focusedIndex = _listView.FocusedItem.Index;
			try
			{
				_listView.BeginUpdate();

				// Overwrite each item from the source with the replacement.
				for (int i = 0; i < items.Length; i++)
				{
					_listView.Items[startIndex + i] = items[i];
				}
			}
			finally
			{
				_listView.EndUpdate();
			}

			foreach (int index in selections)  // Restore the listview selection
				_listView.Items[index].Selected = true;
			if (focusedIndex >= 0)
				_listView.Items[focusedIndex].Focused = true;

			// Marks the replaced range as filled on the glance bar. Both bounds are inclusive.
			_glanceBar.SetItemRangeState(startIndex, startIndex + items.Length - 1, true);
			_glanceBar.Invalidate();

		}

		/// <summary>
		/// Replaces the fetched rows (on the GUI thread) unless the rows were reset since the fetch was asked for.
		/// </summary>
		void ReplaceFetchedItems(GetItemsNeededData data, ListViewItem[] items)
		{
			if (data.Generation == _generation)
				ReplaceItems(data.StartIndex, items);
		}

		/// <summary>
		/// Erase all the items in the ListView.
		/// </summary>
		public void ClearItems()
		{
			_generation++;
			_listView.Items.Clear();
			_glanceBar.Invalidate();
		}

		#region Private Members
		/// <summary>
		/// Cause the visible rows in the listview to be refreshed. Also presorts which rows to fetch from a data source.
		/// </summary>
		void RefreshVisibleRows()
		{
			if (_listView.Items.Count == 0)
				return;	// No items to even consider refreshing.

			// _visibleRows is recomputed on every refresh so that a scrollbar appearing or
			// vanishing is taken into account.
			CalculateVisibleRows(); // Needed in case the window is resized.

			int startIndex=-1;
			int chunksize = _fetchChunkSize;
			// If we can't fit the chunk size on a page, expand it to a page in size.
			if (chunksize < _visibleRows)
				chunksize = _visibleRows;

			// Get our presort task out of the way first.  This is the chunk we are currently viewing.

			int currentIndex = _listView.TopItem.Index;

			// This calculation determines our possible sort range.  It is chunkSize  in size
			// and the visible portion is centered in it.  Basically, always GET AHEAD!  Seems most logical.
			// That said, it may not always be that obvious to the user looking at what's visible.

			int minStart = currentIndex - (int)Math.Round(chunksize*.25);
			// The fetch window runs from a quarter chunk above the top row to three quarters below
			// it. With a chunk of 200 and a top row of 1000, it spans 950 to 1150.
			int maxStart = currentIndex + (int)Math.Round(chunksize*.75);
			int retrieveEnd=-1;

			// Set any limits.
			
			if (minStart < 0)
				minStart = 0;

			// When the chunk is no bigger than a page, three quarters of it falls short of the
			// page end. For example, with a chunk of 40 and 40 visible rows, maxStart would be
			// top+30, so the window is pinned to the visible page instead.
			if (maxStart < currentIndex + _visibleRows) 
			{	
				// If we are near the end, just move up the max to be just at the end.
				minStart = currentIndex;
				maxStart = currentIndex + _visibleRows;
			}

			if (maxStart >= _listView.Items.Count)
				maxStart = _listView.Items.Count-1;
			
			// Optimization

			// See if the top items in the result are resolved yet.
			bool needfetch=false;
			// Only the visible page is checked first. If it is fully filled, no fetch starts, even
			// when rows just past it are blank.
			int endofpage = ((currentIndex + _visibleRows) >= _listView.Items.Count ? _listView.Items.Count-1 : currentIndex + _visibleRows);
			for (int i=currentIndex; i<=endofpage; i++)
			{
				if (_listView.Items[i].Text == string.Empty)
				{
					needfetch = true;
					break;
				}
			}
			if (!needfetch) 
			{
				// No need to fetch - the top of the page is ok.
				// Set selections to reflect our top item. Then return.
				RefreshSelection();
				return; 
			}

			// OK - first determine WHICH chunk size do we need to refetch -- i.e. find the
			// first blank entry in minStart to maxStart

			for (int i=minStart; i<=maxStart; i++)
			{
				if (_listView.Items[i].Text == string.Empty) 
				{
					startIndex = i;
					break;
				}
			}

			// By default, if we're forcing ourselves to page ahead.
			if (startIndex == -1)
			{
				RefreshSelection();
				return;
			}

			// Second, determine the range of assets to go fetch from the server -- at the most, the whole size of the 
			// chunk.			

			endofpage = ((startIndex + chunksize-1) >= _listView.Items.Count ? _listView.Items.Count-1 : startIndex + chunksize-1);
			// startIndex is blank by construction, so retrieveEnd is at least startIndex once this
			// loop ends. The loop stops at the first row that already has text, or after one
			// chunk.
			for (int i=startIndex; i<=endofpage; i++)
			{
				if (_listView.Items[i].Text != string.Empty) 
					break;
				else 
					retrieveEnd = i;	// this may fall out with no good retrieveEnd (we have the 'death page', all resolved in the viewport).
			}
		
			// Don't go over the amount needed - we only want to 'force in' a chunk.  Backup until we resolve the amount.
			if (retrieveEnd - startIndex < (chunksize-1))
			{
				for (int i=retrieveEnd-chunksize+1; i <= retrieveEnd; i++)
				{
					if (i >= 0 && _listView.Items[i].Text == string.Empty)
					{
						startIndex = i;
						break;
					}
				}
			}
			// Set selections to reflect our top item
			ArrayList selections = new ArrayList(_listView.SelectedIndices);
			// get the focused item, if any
			int focusedIndex = -1;
			if (_listView.FocusedItem != null)
				focusedIndex = _listView.FocusedItem.Index;

			// Rows in the fetch range get non-empty placeholder text, so later refreshes do not
			// treat them as blank and queue them again while the worker runs.
			_listView.BeginUpdate();
			for (int i=startIndex; i<=retrieveEnd; i++)
				_listView.Items[i] = new ListViewItem("Retrieving...");		// Change blank ListView items to hourglass icons etc.

			_listView.EndUpdate();

			foreach (int index in selections)  // Restore the listview selection
				_listView.Items[index].Selected = true;
			if (focusedIndex >= 0)
				_listView.Items[focusedIndex].Focused = true;

			// start up the retrieve thread
			ThreadPool.QueueUserWorkItem(new WaitCallback(GetItemsNeeded_Worker), new GetItemsNeededData(startIndex, retrieveEnd, _generation));
		}

		public void ForceFetchAll()
		{
			// Fetches every row in one request and sets no placeholders first. With zero items the
			// range is 0..-1.
			ThreadPool.QueueUserWorkItem(new WaitCallback(GetItemsNeeded_Worker), new GetItemsNeededData(0, _listView.Items.Count-1, _generation));
		}

		
		/// <summary>
		/// Called from the retrieve thread to fetch records from a data source.
		/// </summary>
		void GetItemsNeeded_Worker(Object state)
		{
			GetItemsNeededData data = (GetItemsNeededData)state;

			// assume both procedures exist
			if (_itemsNeededFunc != null && _createListViewItemsFunc != null)
			{
				// get the raw data (using the handler) from the owner
				// This handler runs on the pool thread, not the GUI thread. It receives an
				// inclusive index range.
				Object[] itemsnew = _itemsNeededFunc(data.StartIndex, data.EndIndex);

				// convert the returned items into the correct ListViewItem array
				// The GlanceBarManager has very little understanding about the actual data being returned
				// from the handler. Since the listview definition is done by the owner, the owner
				// implements a delegate routine which will return an array of ListViewItems.
				ListViewItem[] listitems = null;
				// ListViewItems are built on the GUI thread. Invoke blocks this worker until the
				// owner's delegate returns.
				if (_listView.InvokeRequired)
				{
					try
					{
						listitems = (ListViewItem[])_listView.Invoke(_createListViewItemsFunc, new object[] {itemsnew});
					}
					catch (InvalidOperationException)
					{
						// The listview may already be gone if the main window closed while fetching.
						return;
					}
				}
				else
				{
					listitems = _createListViewItemsFunc(itemsnew);
				}

				// update the view (from the gui thread)
				if (listitems != null)
					try 
					{
						// BeginInvoke queues ReplaceFetchedItems without waiting. If the control handle
						// is gone, it throws, and the throw is swallowed below.
						_listView.BeginInvoke(new ReplaceItemsFunc(ReplaceFetchedItems), new object[] {data, listitems});
					}
					catch
					{
						// The listview may already be gone if the main window closed while fetching.
					}
			}
		}

		/// <summary>
		/// Determines how many rows can be shown in the glancebar (and be visible)
		/// </summary>
		void CalculateVisibleRows()
		{
			try
			{
				if (_listView.Items.Count > 0 && _listView.TopItem != null)
				{
					Rectangle rect = _listView.TopItem.Bounds;
					if (rect.Height > 0)
						_visibleRows = (_listView.Height - (_listView.TopItem.Bounds.Height + 9)) / _listView.TopItem.Bounds.Height; 
					else
						_visibleRows = 0;
				}
				else
					_visibleRows = 0;

			}
			catch (Exception)
			{
				// The following might kick an error when resizing sometimes.
				// TopItem.Bounds.Height might be 0 and there are other corners we've seen on this.
				// Just handle it.
				_visibleRows = 0;
			}
		}

		void RefreshSelection()
		{
			if (_listView.Items.Count > 0)
				_glanceBar.SetSelectionExtents(_listView.TopItem.Index, _listView.TopItem.Index + _visibleRows);
		}
		#endregion

		#region Event Handlers
		void glanceBar_Paint(object sender, PaintEventArgs e)
		{
			RefreshSelection();
		}

		void listView_Resize(object sender, EventArgs e)
		{
			// Note that having the scrollbar influences how wide the listview is.
			// Thus, if we don't recalculate visiblerows here, there are cases when
			// a ridiculous number (very high) of visiblerows is returned when switching
			// from a folder with a scrollbar to one without.
			// Real estate gets subtracted from the width and the height of the listview.

			RefreshVisibleRows();
		}

		void listView_VScroll(object sender, ScrollEventArgs e)
		{
			// our friend: msdn article: http://msdn.microsoft.com/library/en-us/dnnetcomp/html/colorful.asp?frame=true

			if (e.Type == ScrollEventType.EndScroll)
				RefreshVisibleRows();
			else if (e.Type == ScrollEventType.ThumbTrack)
				_glanceBar.Invalidate();

		}

		void listView_KeyUp(object sender, KeyEventArgs e)
		{
			// Handle keys that would require a rerefresh
			if (e.KeyCode == Keys.Next || e.KeyCode == Keys.Prior 
				|| e.KeyCode == Keys.Home || e.KeyCode == Keys.End
				|| e.KeyCode == Keys.Up || e.KeyCode == Keys.Down)
				RefreshVisibleRows();
		}

		void listView_MouseWheel(object sender, MouseEventArgs e)
		{
			RefreshVisibleRows();
		}
		#endregion

	}

	/// <summary>
	/// This smart listview will sort when it's columns are clicked rather than just call listview's normal sort.
	/// Additionally, whenever you call Sort(), it will sort first and then call the base class's Sort().  Thus,
	/// you can very easily use the Sort() at almost any point without thinking hard about it.  The only caveat
	/// is that Listview.AddItems() will NOT cause a sort to occur, which is expected anyway...but perhaps well
	/// worth mentioning here.
	/// </summary>
	public class SmartListView : System.Windows.Forms.ListView, ISettingSerializable
	{
		public struct LVCOLUMN
		{
			public UInt32 mask;
			public int fmt;
			public int cx;
			public IntPtr pszText;
			public int cchTextMax;
			public int iSubItem;
			public int iImage;
			public int iOrder;
		}

		[System.Runtime.InteropServices.DllImport("user32.dll")]
		private static extern bool SendMessage(IntPtr hWnd, int msg, int wParam, int[] lParam);


		//windows constants
		const int WM_ERASEBKGND = 0x0014;
		const int WM_ICONERASEBKGND = 0x0027;

		const int WM_HSCROLL = 0x0114;		// used to send us scrolling messages
		const int WM_VSCROLL = 0x0115;

		const uint HDN_FIRST = 0xfffffed4;		// these messages are passed back from the header
		const uint HDN_ITEMCHANGEDA = 0xfffffed3;
		const uint HDN_ITEMCHANGEDW = 0xfffffebf;

		struct NMHDR
		{
			public UInt32 hwndFrom;
			public UInt32 idFrom;
			public UInt32 code;
		}

		//scroll bar constants
		const ushort SB_LINEUP        = 0;
		const ushort SB_LINELEFT      = 0;
		const ushort SB_LINEDOWN      = 1;
		const ushort SB_LINERIGHT     = 1;
		const ushort SB_PAGEUP        = 2;
		const ushort SB_PAGELEFT      = 2;
		const ushort SB_PAGEDOWN      = 3;
		const ushort SB_PAGERIGHT     = 3;
		const ushort SB_THUMBPOSITION = 4;
		const ushort SB_THUMBTRACK    = 5;
		const ushort SB_TOP           = 6;
		const ushort SB_LEFT          = 6;
		const ushort SB_BOTTOM        = 7;
		const ushort SB_RIGHT         = 7;
		const ushort SB_ENDSCROLL     = 8;
		
		public event System.Windows.Forms.ScrollEventHandler HScroll; 
		public event System.Windows.Forms.ScrollEventHandler VScroll; 
		private System.Windows.Forms.Cursor	_cursor = Cursors.Default;

		public SmartListView() : base()
		{
			View = View.Details;
			FullRowSelect = true;
		}

		public new void Clear()
		{
			base.Clear();
			// Notify that the selection (by clearing) has changed.
			NotifySelectedIndexChanged();
		}

		protected override void OnItemActivate(EventArgs e)
		{
			base.OnItemActivate (e);

			// Fake out the selected change event - at least to the parent listview form since doubleclick can change the
			// selection -- this way the doubleclicked item is gotten by the form controls.

			NotifySelectedIndexChanged();

		}

		/// <summary>
		/// Left empty so the base event is never raised by the control itself. SelectedIndexChanged
		/// fires only through NotifySelectedIndexChanged, from Clear, item activation, SelectAll,
		/// InvertSelection, key up and mouse up.
		/// </summary>
		protected override void OnSelectedIndexChanged(System.EventArgs e)
		{
			// Kill this event for the listview so it can never be monitored.  Instead, notify the parent
			// by the control with the 'notify' mechanism.
		}

		protected void NotifySelectedIndexChanged()
		{
			// Just for notification -- selectedindex has changed.
			base.OnSelectedIndexChanged (new EventArgs());
		}

		/// <summary>
		/// Select all items in this control.
		/// </summary>
		public void SelectAll()
		{
			foreach (ListViewItem item	in Items)
				item.Selected = true;
			NotifySelectedIndexChanged();
		}

		public void InvertSelection()
		{
			foreach (ListViewItem item	in Items)
				item.Selected = !item.Selected;
			NotifySelectedIndexChanged();
		}


		#region Setting Serializable
		public virtual string GetSettingString()
		{
			return GetSettingTable().GetSettingString();
		}

		public virtual void SetSettingString(string settingString)
		{
			SetSettingTable(new SettingTable(settingString));
		}

		public virtual SettingTable GetSettingTable()
		{
			SettingTable table = new SettingTable();
			// store all the column widths
			foreach (ColumnHeader ch in Columns)
			{
				// Widths are keyed by header text, so two columns with the same text share one
				// key.
				table.SetInt("SmartListView", "Column."+ch.Text+".width", ch.Width);
			}

			// store the order of the columns
			try
			{
				// LVM_GETCOLUMNORDERARRAY fills the array with column indices in display order,
				// one entry per column.
				int[] colorder = GetColumnDisplayOrder();              
				ArrayList colorder_names = new ArrayList();
				foreach (int i in colorder)
					colorder_names.Add(Columns[i].Text);

				string cols = string.Join(",", (string[])colorder_names.ToArray(typeof(string)));
				table.SetString("SmartListView", "ColumnOrders",cols);
			}
			catch {}
			return table;
		}

		public virtual void SetSettingTable(SettingTable table)
		{
			// load column widths
			foreach (ColumnHeader ch in Columns)
			{
				try
				{
					// Each width is loaded in its own try, so a missing key leaves only that
					// column at its current width.
					ch.Width = table.GetInt("SmartListView", "Column."+ch.Text+".width");
				}
				catch {}
			}
			// load the column order
			try
			{
				int[] colorder;
				ArrayList colorder_ints = new ArrayList();
				string cols = table.GetString("SmartListView", "ColumnOrders");
				// Names that match no current column are dropped. Columns missing from the saved
				// list are appended in index order, so a changed column set still yields an order
				// for every column.
				string[] colorder_names = cols.Split(new Char[] {','});
			
				// Add any columns that are in the list
				foreach (string s in colorder_names)
				{
					foreach (ColumnHeader ch in Columns)
						if (ch.Text == s)
							colorder_ints.Add(ch.Index);
				}
	
				// Add any columns not gotten from the list
				foreach (ColumnHeader ch in Columns)
					if (!colorder_ints.Contains(ch.Index))
						colorder_ints.Add(ch.Index);

				colorder = (int[])colorder_ints.ToArray(typeof(int));
				SetColumnDisplayOrder(colorder);
			}
			catch
			{
				// We always want at least column order, but we don't care much if we load the widths.
				// This lets us not worry too much about whether a change in column definition occurs.
			}
		}
		#endregion

		bool SetColumnDisplayOrder(int[] orders)
		{
			const int LVM_SETCOLUMNORDERARRAY = 0x103a;
			return SendMessage(this.Handle, LVM_SETCOLUMNORDERARRAY, orders.Length, orders);
		}

		public int[] GetColumnDisplayOrder()
		{
			const int LVM_GETCOLUMNORDERARRAY = 0x103b;
			int[] orders = new int[Columns.Count];
			SendMessage(this.Handle, LVM_GETCOLUMNORDERARRAY, Columns.Count, orders);
			return orders;
		}

		/// <summary>
		/// Listview displays it's own cursor, defaulting to the arrow.  This allows us an easy way to set a busy cursor
		/// Without having to override OnMouseMove().
		/// </summary>
		public override Cursor Cursor
		{
			get 
			{ 
				return _cursor;
			}
			set
			{
				_cursor = value;
				// Cursor.Current is set at once so the new cursor shows without waiting for a
				// mouse move.
				Cursor.Current = value;
			}
		}

		private void InitializeComponent()
		{
		}

		protected override void WndProc (ref Message m)
		{
			switch (m.Msg)
			{
				// The background is filled with the window color here, and the return skips
				// base.WndProc, so the default erase never runs.
				case WM_ERASEBKGND: //intercept background erase messages
					IntPtr hdc; 
					Graphics g;
					hdc = m.WParam; 
					g = Graphics.FromHdc(hdc); 
					try
					{
						g.Clear(SystemColors.Window); 
					}
					finally				// Make sure we dispose of graphics object.
					{
						if (g != null) g.Dispose(); 
					}
					return;
				
				case WM_HSCROLL:
				case WM_VSCROLL:

					// Codes not matched below are reported as EndScroll.
					ScrollEventType se = ScrollEventType.EndScroll;
					int pos = 0;
					if (HScroll != null || VScroll != null)
					{
						// The low word of wParam is the scroll code. The high word carries a
						// position only for SB_THUMBPOSITION and SB_THUMBTRACK; for other codes
						// pos stays 0.
						UInt16 sm_type = unchecked((UInt16)( (uint)(int)m.WParam & 0xFFFFu));
					    UInt16 data = unchecked((UInt16)(((uint)(int)m.WParam >> 16) & 0xFFFFu)); 

						switch (sm_type)
						{
							case SB_LINEUP:
								se = System.Windows.Forms.ScrollEventType.SmallDecrement;
								break;
							case SB_LINEDOWN:
								se = System.Windows.Forms.ScrollEventType.SmallIncrement;
								break;
							case SB_PAGEUP:
								se = System.Windows.Forms.ScrollEventType.LargeDecrement;
								break;
							case SB_PAGEDOWN:
								se = System.Windows.Forms.ScrollEventType.LargeIncrement;
								break;
							case SB_THUMBPOSITION:
								se = System.Windows.Forms.ScrollEventType.ThumbPosition;
								pos = data;
								break;
							case SB_THUMBTRACK:
								se = System.Windows.Forms.ScrollEventType.ThumbTrack;
								pos = data;
								break;
							case SB_TOP:
								se = System.Windows.Forms.ScrollEventType.First;
								break;
							case SB_BOTTOM:
								se = System.Windows.Forms.ScrollEventType.Last;
								break;
							case SB_ENDSCROLL:
								se = System.Windows.Forms.ScrollEventType.EndScroll;
								break;
						}

						if (HScroll != null && m.Msg == WM_HSCROLL)
							HScroll(this, new System.Windows.Forms.ScrollEventArgs(se, pos));	
						if (VScroll != null && m.Msg == WM_VSCROLL)
							VScroll(this, new System.Windows.Forms.ScrollEventArgs(se, pos));	
					}
					// The base handler still runs, so the control scrolls normally after the
					// events are raised.
					break;
			}
			base.WndProc (ref m);
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			// Basically, this is so the base class does not get this event, opting to let
			// the listview catch it all and use notify selectedindexchanged mechanism instead.
			
			base.OnKeyUp (e);
			// Raised on every key release, whether or not the selection actually changed.
			NotifySelectedIndexChanged();
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			// Basically, this is so the base class does not get this event, opting to let
			// the listview catch it all and use notify selectedindexchanged mechanism instead.
			
			base.OnMouseUp (e);
			NotifySelectedIndexChanged();
		}
	}

	public delegate Object[] GlanceBarManagerItemsNeeded(int startIndex, int endIndex);
	public delegate ListViewItem[] GlanceBarManagerCreateListViewItems(Object[] items);

	
	public class SortedListView : SmartListView
	{
		private System.ComponentModel.IContainer components;
		[System.Runtime.InteropServices.DllImport("gdi32.dll")]
		public static extern bool DeleteObject(System.IntPtr hObject);

		[System.Runtime.InteropServices.DllImport("USER32.DLL")]
        public static extern IntPtr SendMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam);

		struct HDITEM
		{
			public UInt32 mask;
			public int cxy;
			public IntPtr pszText;
			public IntPtr hbm;
			public int cchTextMax;
			public int fmt;
			public IntPtr lParam;
			public      int   iImage;
			public      int   iOrder;
			public      UInt32 type;
			public   IntPtr pvFilter;
		}  

		public enum SortType 
		{
			Text = 0, Numeric = 1, Date = 2, FileSize = 3, Details=4
		}

		private System.Windows.Forms.ImageList imageList;
		private IntPtr _sortUpHbitmap;
		private IntPtr _sortDownHbitmap;
		private SortedListViewComparer _comparer;

		bool		_drawArrows = true;

		public SortedListView() : base()
		{
			InitializeComponent();

			// Images 0 and 1 become up and down HBITMAPs for the header. These GDI handles are
			// released in Dispose with DeleteObject; the bitmaps they are made from are not needed after.
			Bitmap bmp = new Bitmap(imageList.Images[0]);
			_sortUpHbitmap = bmp.GetHbitmap();
			bmp.Dispose();
			bmp = new Bitmap(imageList.Images[1]);
			_sortDownHbitmap = bmp.GetHbitmap();
			bmp.Dispose();

			_comparer = new SortedListViewComparer();
			// The comparer is installed before Sorting is set, so the ascending sort that Sorting
			// triggers uses it.
			this.ListViewItemSorter = _comparer;
			this.Sorting = SortOrder.Ascending;
			this.View = View.Details;
			ColumnClick += new ColumnClickEventHandler(Column_Clicked);
		}

		public void SetSortType(int column, SortType type)
		{
			_comparer.SetSortType(column, type);
		}

		public int SortColumn
		{
			get
			{
				return _comparer.SortColumn;
			}
			// Goes through SortByColumn, so assigning the column that is already sorted flips the
			// order instead of keeping it.
			set
			{
				SortByColumn(value);
			}
		}

		public override string GetSettingString()
		{
			return GetSettingTable().GetSettingString();
		}

		public override void SetSettingString(string settingString)
		{
			SetSettingTable(new SettingTable(settingString));
		}

		/// <summary>
		/// Overrider to serialize our sorts.
		/// </summary>
		/// <returns></returns>
		public override SettingTable GetSettingTable()
		{
			SettingTable table = base.GetSettingTable();

			table.SetBool("SortedListView", "DrawArrows", DrawArrows);
			table.SetInt("SortedListView", "SortOrder", (int)_comparer.Order);
			table.SetInt("SortedListView", "SortColumn", _comparer.SortColumn);
			return table;
		}

		/// <summary>
		/// Overrider to serialize our sorts.
		/// </summary>
		/// <returns></returns>
		public override void SetSettingTable(SettingTable table)
		{
			base.SetSettingTable(table);

			// Each value is read in its own try, so a missing key keeps the current value.
			// SortColumn is set directly on the comparer rather than through SortByColumn, which
			// would toggle the order.
			try
			{
				DrawArrows = table.GetBool("SortedListView", "DrawArrows"); 
			}
			catch {}

			try
			{
				_comparer.Order = (SortOrder)table.GetInt("SortedListView", "SortOrder"); 
			}
			catch {}

			try
			{
				_comparer.SortColumn = table.GetInt("SortedListView", "SortColumn");
			}
			catch{}

			UpdateColumnHeaders();
			Sort();
		}

		/// <summary>
		/// Show or hide the sortarrows.  NOTE: you must call UpdateColumnHeaders for the change to take effect.
		/// I didn't built this in due to liklihood multiple changed would be made at once.
		/// </summary>
		public bool DrawArrows 
		{
			get
			{
				return _drawArrows;
			}
			set
			{
				_drawArrows = value;
			}
		}

		public override void Refresh()
		{
			base.Refresh ();

			UpdateColumnHeaders();
		}
				
		protected void UpdateColumnHeaders()
		{
			foreach (ColumnHeader ch in Columns)
			{
				if (_drawArrows && _comparer.SortColumn == ch.Index)
				{
					SetHeaderSortImage(ch, _comparer.Order);
				}
				else
				{
					SetHeaderSortImage(ch, SortOrder.None);
				}
			}
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				DeleteObject(_sortUpHbitmap);
				DeleteObject(_sortDownHbitmap);
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Sort by the column toggling the sort order with each click.  
		/// Keep the sortorder for serialization purposes.
		/// </summary>
		/// <param name="column"></param>
		protected void SortByColumn(int column)     
		{
			// A click on the current sort column toggles the direction. A click on a different
			// column always starts ascending.
			if (column == _comparer.SortColumn)
			{
				if (_comparer.Order == SortOrder.Ascending)
					_comparer.Order = SortOrder.Descending;
				else
					_comparer.Order = SortOrder.Ascending;
			}
			else
			{
				_comparer.SortColumn = column;
				_comparer.Order = SortOrder.Ascending;
			}

			// Sort runs before the headers are updated so the arrows match the order actually
			// applied.
			Sort();		// Fires the base event
			UpdateColumnHeaders();
		}

		protected void Column_Clicked(object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
			SortByColumn(e.Column);
		}

		private void SetHeaderImageList(System.Windows.Forms.ListView lv, System.Windows.Forms.ImageList il)
		{
			const int LVM_GETHEADER = 0x1000 + 31;
			const int HDM_SETIMAGELIST = 0x1200 + 8; 
			IntPtr header = SendMessage(lv.Handle, LVM_GETHEADER, new IntPtr(0), new IntPtr(0));
			SendMessage(header, HDM_SETIMAGELIST, new IntPtr(0), il.Handle);
		}

		unsafe private void SetHeaderSortImage(System.Windows.Forms.ColumnHeader ch, SortOrder order)
		{
			const int LVM_GETHEADER = 0x1000 + 31;
			const int HDM_SETITEM = 0x1200 + 4;

			IntPtr header = SendMessage(ch.ListView.Handle, LVM_GETHEADER, new IntPtr(0), new IntPtr(0));           
			HDITEM hdItem = new HDITEM();

			switch (order)
			{
				case SortOrder.Ascending:		// show up bitmap
					// A mask of 20 is HDI_FORMAT together with HDI_BITMAP, and fmt adds HDF_BITMAP
					// (0x2000) to HDF_STRING, so the header shows the text and the bitmap.
					hdItem.mask   = 20; 
					hdItem.fmt    = 0x4000 | 0x2000; 
					hdItem.hbm    = _sortUpHbitmap; 
					break; 

				case SortOrder.Descending:		// show down bitmap
					hdItem.mask   = 20; 
					hdItem.fmt    = 0x4000 | 0x2000; 
					hdItem.hbm    = _sortDownHbitmap; 

					break; 
				case SortOrder.None:			// show no sortorder bitmap
					hdItem.mask = 4;   //  HDI_FORMAT 
					hdItem.fmt  = 0x4000;   //  HDF_STRING  
                    break;
			}
			// The header item index is taken from ch.Index, so the header must be in the same
			// order as Columns.
			SendMessage(header,HDM_SETITEM,new IntPtr(ch.Index),new IntPtr(&hdItem)); 
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(SortedListView));
			this.imageList = new System.Windows.Forms.ImageList(this.components);
			// 
			// imageList
			// 
			this.imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
			this.imageList.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
			this.imageList.TransparentColor = System.Drawing.SystemColors.Control;

			this.Size = new System.Drawing.Size(488, 320);

		}

	}
}
