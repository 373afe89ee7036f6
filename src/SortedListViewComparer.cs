/*
 * Orders ListView items by the text of one sub-item column, for use as a ListView sort comparer.
 * The column and direction come from SortColumn and Order, and each column's comparison kind comes
 * from SetSortType. Columns that were never registered compare as case-insensitive text.
 * Descending order is made by swapping the two strings, so every comparison branch is written only
 * for ascending order.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace VaultClientUILib
{
	/// <summary>
	/// Base for a Sorted Listview with Sorting Column Support for Numeric and Text
	/// </summary>
	public class SortedListViewComparer: IComparer
	{
		private int _sortColumn = 0;
		private SortOrder _sortOrder = SortOrder.Ascending;
		private Hashtable _sortTypes = new Hashtable();
		private System.Collections.CaseInsensitiveComparer _caseInsensitiveComparer
			= new System.Collections.CaseInsensitiveComparer();

		/// <summary>
		/// Sets the type of sort used for a column on the viewer
		/// </summary>
		/// <param name="column">column number that starts with 0</param>
		/// <param name="type">type of sort to perform.</param>
		public void SetSortType(int column, SortedListView.SortType type)
		{
			_sortTypes[column] = type;
		}

		public int Compare(Object x, Object y)
		{
			try
			{
				// A negative column makes every pair equal, so no reordering is asked for.
				if (_sortColumn < 0) return 0;

				String X = ((ListViewItem) x).SubItems[_sortColumn].Text;
				String Y = ((ListViewItem) y).SubItems[_sortColumn].Text;

				if (_sortOrder == SortOrder.Descending)
				{
					//put the sorting back in ascending order but swap out the items being compared
					String temp = X; X = Y; Y = temp;
				}

				SortedListView.SortType sortType = SortedListView.SortType.Text;
				if (_sortTypes.Contains(_sortColumn))
				{
					sortType = (SortedListView.SortType) _sortTypes[_sortColumn];
				}

				int diff = 0;
				switch (sortType) 
				{
					case SortedListView.SortType.Text:
						diff = _caseInsensitiveComparer.Compare(X,Y);
					break;
					case SortedListView.SortType.Numeric:
					    // An empty cell counts as zero, so comparing "" with "5" compares 0 with 5
					    // and gives -1.
					    if (X == string.Empty)
					    {
					        X = "0";
					    }
                        if (Y == string.Empty)
                        {
                            Y = "0";
                        }
						diff = Int64.Parse(X).CompareTo(Int64.Parse(Y));
					break;
					case SortedListView.SortType.Date:
						DateTime dteX;
						DateTime dteY;
						// Empty dates become DateTime.MinValue, so blank cells sort before any
						// real date in ascending order.
						if (X==string.Empty) 
						{
							dteX=System.DateTime.MinValue;
						}
						else
						{
							dteX = System.DateTime.Parse(X);
						}
						if (Y==string.Empty) 
						{
							dteY=System.DateTime.MinValue;
						}
						else
						{
							dteY = System.DateTime.Parse(Y);
						}
						diff = dteX.CompareTo(dteY);
					break;
					case SortedListView.SortType.FileSize:
						Int64 xFile = VaultLib.Misc.GetSizeFromPretty(X);
						Int64 yFile = VaultLib.Misc.GetSizeFromPretty(Y);
					    // The empty checks come after both conversions and override them: an empty
					    // X yields -1 without looking at Y.
					    if (X == "")
					    {
					        diff = -1;
					    }
					    else if (Y == "")
					    {
					        diff = 1;
					    }
					    else
					    {
						    diff = xFile.CompareTo(yFile);
					    }
					break;
					case SortedListView.SortType.Details:
						Int64 xDet = VaultLib.Misc.GetSizeFromPretty(X);
						Int64 yDet = VaultLib.Misc.GetSizeFromPretty(Y);
						// If either converted value is zero, the two cells are compared as plain
						// case-insensitive text instead of as numbers.
						if (xDet == 0 || yDet == 0) 
						{
							diff = _caseInsensitiveComparer.Compare(X,Y);
						}
						else
						{
						    if (X == "")
						    {
						        diff = -1;
						    }
						    else if (Y == "")
						    {
						        diff = 1;
						    }
						    else
						    {
						        diff = xDet.CompareTo(yDet);
						    }
						}
					break;
				}
				return (diff); 
			}
			catch
			{
				// Any exception makes the pair compare equal, such as from an unparsable number or
				// date or a column beyond an item's sub-items.
				return 0;
			}
		}

		public int SortColumn
		{
			set {_sortColumn = value;}
			get {return _sortColumn;}
		}

		public SortOrder Order
		{
			set {_sortOrder = value;}
			get {return _sortOrder;}
		}

	}
}
