using System;
using System.Drawing;
using System.Windows.Forms;
using VaultClientOperationsLib;

namespace VaultClientUILib.Example
{
	/// <summary>
	/// A short example hosting the library's controls as a caller would: a FileExplorer that reports
	/// its selection into a MessagesTextBox, and a long list filled on demand beside its GlanceBar.
	/// </summary>
	public class ExampleForm : Form
	{
		private const int _rowCount = 5000;

		private FileExplorer _explorer = new FileExplorer();
		private MessagesTextBox _messages = new MessagesTextBox();
		private SmartListView _rows = new SmartListView();
		private GlanceBar _glanceBar = new GlanceBar();
		private GlanceBarManager _manager;

		public ExampleForm()
		{
			this.Text = "VaultClientUILib example";
			this.ClientSize = new Size(960, 600);

			_explorer.Dock = DockStyle.Fill;
			_explorer.SelectionChanged += new EventHandler(ReportSelection);
			_explorer.FileDoubleClick += new EventHandler(ReportSelection);
			_messages.Dock = DockStyle.Bottom;
			_messages.Height = 150;

			_rows.Dock = DockStyle.Fill;
			_rows.Columns.Add("Row", 100, HorizontalAlignment.Left);
			_rows.Columns.Add("Square", 120, HorizontalAlignment.Right);
			_glanceBar.Dock = DockStyle.Right;
			Panel listPanel = new Panel();
			listPanel.Dock = DockStyle.Right;
			listPanel.Width = 280;
			listPanel.Controls.AddRange(new Control[] {_rows, _glanceBar});

			this.Controls.AddRange(new Control[] {_explorer, listPanel, _messages});

			_manager = new GlanceBarManager(_rows, _glanceBar, new GlanceBarManagerItemsNeeded(FetchRows),
				new GlanceBarManagerCreateListViewItems(MakeItems));
			// The manager reads the list's top row, so the rows are made once the list is on screen.
			this.Shown += delegate { _manager.ItemCount = _rowCount; };
		}

		/// <summary>
		/// The data source: called on a pool thread for an inclusive range of rows.
		/// </summary>
		private object[] FetchRows(int startIndex, int endIndex)
		{
			object[] rows = new object[endIndex - startIndex + 1];
			for (int i = 0; i < rows.Length; i++)
			{
				rows[i] = startIndex + i;
			}
			return rows;
		}

		/// <summary>
		/// Turns fetched rows into list items, on the GUI thread.
		/// </summary>
		private ListViewItem[] MakeItems(object[] rows)
		{
			ListViewItem[] items = new ListViewItem[rows.Length];
			for (int i = 0; i < rows.Length; i++)
			{
				long row = (int)rows[i];
				items[i] = new ListViewItem(new string[] {"Row " + row, (row * row).ToString()});
			}
			return items;
		}

		private void ReportSelection(object sender, EventArgs e)
		{
			if (_explorer.SelectedItemsCount == 0)
			{
				_messages.Write(new ProgressMessage(ProgressMessage.MessageLevel.warning, "Nothing is selected."));
				return;
			}
			foreach (FileExplorerSelectedItem item in _explorer.SelectedItems)
			{
				_messages.Write(new ProgressMessage(ProgressMessage.MessageLevel.info, item.FullPath));
			}
		}

		[STAThread]
		static void Main()
		{
			Application.Run(new ExampleForm());
		}
	}
}
