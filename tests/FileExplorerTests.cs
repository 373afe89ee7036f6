/*
 * Drives a FileExplorer over a fresh temporary folder tree, checking tree expansion, FindFolder,
 * size sorting, selection reporting, hiding and recovering files, and copying the layout into a
 * second explorer. The constructor builds a folder with a unique name and a new explorer for each
 * test, and Dispose removes both, so the tests share no state. The file list and the tree are
 * reached as the explorer's only SortedListView and TreeView children. Paths are split on '/' and
 * the drive is looked up as "/", so the tests assume a Unix-like file system under Mono.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace VaultClientUILib.Tests
{
	public class FileExplorerTests : IDisposable
	{
		/// <summary>
		/// The "N" format gives the Guid as 32 hex digits with no dashes, so each test instance
		/// gets its own folder name under the temp path.
		/// </summary>
		readonly string _dir = Path.Combine(Path.GetTempPath(), "fe" + Guid.NewGuid().ToString("N"));
		readonly FileExplorer _explorer = new FileExplorer();
		readonly Form _form;
		readonly SortedListView _files;
		readonly TreeView _tree;

		public FileExplorerTests()
		{
			Directory.CreateDirectory(Path.Combine(_dir, "sub", "deeper"));
			// These two folders and skip.txt are never expected to show: the tree under the test
			// folder lists only "sub", and the file list shows only the other three files.
			Directory.CreateDirectory(Path.Combine(_dir, "_SGBAK"));
			Directory.CreateDirectory(Path.Combine(_dir, ".sgvault"));
			File.WriteAllBytes(Path.Combine(_dir, "a.txt"), new byte[2048]);
			File.WriteAllBytes(Path.Combine(_dir, "b.bin"), new byte[10240]);
			File.WriteAllBytes(Path.Combine(_dir, "c.dat"), new byte[900]);
			File.WriteAllBytes(Path.Combine(_dir, "skip.txt"), new byte[1]);
			// Names in FileFilterList are left out of the file list, which is how skip.txt stays
			// hidden in every listing below.
			_explorer.FileFilterList = new ArrayList(new string[] {"skip.txt"});
			_form = Ui.Show(_explorer);
			// Single throws unless there is exactly one control of each type, so a change in the
			// explorer's child controls fails every test here.
			_files = _explorer.Controls.OfType<SortedListView>().Single();
			_tree = _explorer.Controls.OfType<TreeView>().Single();
		}

		public void Dispose()
		{
			// Disposing a shown explorer releases its list view's header bitmaps.
			_form.Dispose();
			Directory.Delete(_dir, true);
		}

		/// <summary>
		/// The backslash-separated path FindFolder takes: under Mono the drive is the root "/".
		/// </summary>
		static string TreePath(string dir)
		{
			// For "/tmp/feX" this gives "/\tmp\feX": the drive root "/" followed by the folder
			// names joined by backslashes.
			return "/" + dir.Replace('/', '\\');
		}

		string[] FileNames()
		{
			return _files.Items.Cast<ListViewItem>().Select(item => item.Text).ToArray();
		}

		static string[] Texts(TreeNode node)
		{
			return node.Nodes.Cast<TreeNode>().Select(child => child.Text).ToArray();
		}

		[Fact]
		public void ExpandingFoldersFillsTheTreeAndListsTheFilesOfTheFolder()
		{
			// Walks down from the "/" drive node one path part at a time, expanding each node
			// before its children are searched for the next part.
			TreeNode node = _tree.Nodes.Cast<TreeNode>().Single(drive => drive.Text == "/");
			foreach (string part in _dir.Split(new char[] {'/'}, StringSplitOptions.RemoveEmptyEntries))
			{
				node.Expand();
				Ui.Pump();
				node = node.Nodes.Cast<TreeNode>().Single(child => child.Text == part);
			}
			node.Expand();
			Ui.Pump();

			// Expanding the last folder is expected to select it as well, and to fill the file
			// list with its files.
			Assert.Same(node, _tree.SelectedNode);
			Assert.Equal(new string[] {"sub"}, Texts(node));
			Assert.Equal(new string[] {"deeper"}, Texts(node.Nodes[0]));
			Assert.Equal(new string[] {"a.txt", "b.bin", "c.dat"}, FileNames());
			ListViewItem a = _files.Items[0];
			// The Size column holds GetPrettyFileSize text: 2048 bytes shows as "2 KB", 10240 as
			// "10 KB", and 900 stays in bytes.
			Assert.Equal(new string[] {"2 KB", "10 KB", "900 bytes"}, _files.Items.Cast<ListViewItem>().Select(item => item.SubItems[1].Text));
			Assert.Equal(File.GetLastWriteTime(Path.Combine(_dir, "a.txt")).ToString(), a.SubItems[2].Text);
			// Each file row keeps its full path in Tag.
			Assert.Equal(Path.Combine(_dir, "a.txt"), a.Tag);
		}

		[Fact]
		public void TheSizeColumnSortsByRealSize()
		{
			_explorer.FindFolder(TreePath(_dir));
			// Ascending by real size gives 900, 2048, 10240 bytes, so c, a, b. A plain text sort
			// of "10 KB", "2 KB", "900 bytes" would give b, a, c, which is only right for the
			// descending order produced by the second assignment.
			_files.SortColumn = 1;
			Assert.Equal(new string[] {"c.dat", "a.txt", "b.bin"}, FileNames());
			_files.SortColumn = 1;
			Assert.Equal(new string[] {"b.bin", "a.txt", "c.dat"}, FileNames());
		}

		[Fact]
		public void FindFolderSelectsTheNamedFolderOrItsDeepestExistingPart()
		{
			File.WriteAllText(Path.Combine(_dir, "sub", "inner.txt"), "x");
			// The folder is matched without regard to case, so "SUB" finds "sub", which is then
			// selected, expanded and has its one file listed.
			_explorer.FindFolder(TreePath(_dir) + "\\SUB");
			Assert.Equal("sub", _tree.SelectedNode.Text);
			Assert.True(_tree.SelectedNode.IsExpanded);
			Assert.Equal(new string[] {"inner.txt"}, FileNames());

			// When a part of the path does not exist, the deepest folder that does exist is
			// selected: here the test folder itself.
			_explorer.FindFolder(TreePath(_dir) + "\\missing\\sub");
			Assert.Equal(Path.GetFileName(_dir), _tree.SelectedNode.Text);
			Assert.Equal(new string[] {"a.txt", "b.bin", "c.dat"}, FileNames());
		}

		[Fact]
		public void SelectedItemsFollowThePaneLastUsed()
		{
			_explorer.FindFolder(TreePath(_dir));
			// The tree was used last, so the selection is the one folder, reported with a folder
			// type and its full path.
			FileExplorerSelectedItem folder = _explorer.SelectedItems.Single();
			Assert.Equal(FileExplorerSelectedItem.ItemType.Folder, folder.Type);
			Assert.Equal(_dir, folder.FullPath);
			Assert.Equal(1, _explorer.SelectedItemsCount);

			int changes = 0, doubleClicks = 0;
			_explorer.SelectionChanged += delegate { changes++; };
			_explorer.FileDoubleClick += delegate { doubleClicks++; };
			_files.Items[0].Selected = true;
			_files.Items[2].Selected = true;
			// Setting Selected alone is not counted; the one SelectionChanged comes from the
			// mouse-up on the list, and Index reports the rows 0 and 2.
			Ui.Raise(_files, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
			Assert.Equal(1, changes);
			Assert.Equal(2, _explorer.SelectedItemsCount);
			FileExplorerSelectedItem[] files = _explorer.SelectedItems;
			Assert.All(files, file => Assert.Equal(FileExplorerSelectedItem.ItemType.File, file.Type));
			Assert.Equal(new string[] {"a.txt", "c.dat"}, files.Select(file => file.Name));
			Assert.Equal(new string[] {Path.Combine(_dir, "a.txt"), Path.Combine(_dir, "c.dat")}, files.Select(file => file.FullPath));
			Assert.Equal(new int[] {0, 2}, files.Select(file => file.Index));

			Ui.Raise(_files, "OnDoubleClick", EventArgs.Empty);
			Assert.Equal(1, doubleClicks);
			// Control+A selects all three rows.
			Ui.Raise(_files, "OnKeyDown", new KeyEventArgs(Keys.Control | Keys.A));
			Assert.Equal(3, _explorer.SelectedItemsCount);
		}

		[Fact]
		public void HiddenFilesComeBackUntilTheRemovedItemsAreCleared()
		{
			_explorer.FindFolder(TreePath(_dir));
			_files.Items[1].Selected = true;
			Ui.Raise(_files, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
			FileExplorerSelectedItem b = _explorer.SelectedItems.Single();

			// a.txt is not the selected file (b.bin is), so asking to remove it leaves the list
			// unchanged.
			_explorer.RemoveSelectedFileFromView(Path.Combine(_dir, "a.txt"));
			Assert.Equal(3, _files.Items.Count);
			_explorer.RemoveSelectedFileFromView(b.FullPath);
			Assert.Equal(new string[] {"a.txt", "c.dat"}, FileNames());
			// The recovery item carries the full path as its first text and the old list index as
			// its fourth, so b.bin returns between a.txt and c.dat.
			_explorer.RecoverSelectedFileInView(new ListViewItem(new string[] {b.FullPath, "", "", b.Index.ToString()}));
			Assert.Equal(new string[] {"a.txt", "b.bin", "c.dat"}, FileNames());

			_explorer.RemoveAllFilesFromView();
			Assert.Empty(FileNames());
			// Once the removed items are cleared, recovering a file no longer brings it back.
			_explorer.ClearRemovedItems();
			_explorer.RecoverSelectedFileInView(new ListViewItem(new string[] {b.FullPath, "", "", "0"}));
			Assert.Empty(FileNames());
		}

		[Fact]
		public void TheLayoutRoundTripsIntoASecondExplorer()
		{
			// The setting string is expected to carry the splitter position, the column widths and
			// the sort column.
			_explorer.Controls.OfType<Splitter>().Single().SplitPosition = 250;
			_files.Columns[0].Width = 222;
			_files.SortColumn = 2;
			FileExplorer second = new FileExplorer();
			using (Ui.Show(second))
			{
				second.SetSettingString(_explorer.GetSettingString());
				Assert.Equal(250, second.Controls.OfType<Splitter>().Single().SplitPosition);
				SortedListView files = second.Controls.OfType<SortedListView>().Single();
				Assert.Equal(222, files.Columns[0].Width);
				Assert.Equal(2, files.SortColumn);
			}
		}
	}
}
