using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Security.Permissions;
using System.IO;
using System.Text;
using VaultLib;


namespace VaultClientUILib {
	/// <summary>
	/// Allows users to navigate throgh the file system via both folders and files. 
	/// The user can select multiple files and/or a single folder.
	/// </summary>
	public class FileExplorer : System.Windows.Forms.UserControl
	{
		//used to record the users last controll selection choice (folder view or file view)
		private FileExplorerSelectedItem.ItemType _lastSelectedType = FileExplorerSelectedItem.ItemType.Folder;
		//ial of files that will not be listed in the Files pane
		private ArrayList _excludeFiles = null;
		//holds items that have been removed from the view
		private ArrayList _removedFiles = new ArrayList();
		
		private System.Windows.Forms.Splitter splitter;
		private VaultClientUILib.SortedListView listViewFiles;
		private System.Windows.Forms.ImageList imageList;
		private System.Windows.Forms.ColumnHeader columnHeaderFile;
		private System.Windows.Forms.ColumnHeader columnHeaderSize;
		private System.Windows.Forms.TreeView treeViewFolders;
		private System.Windows.Forms.ColumnHeader columnHeaderModified;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		///  called when ever a file in the list is double clicked
		/// </summary>
		public event EventHandler FileDoubleClick;

		/// <summary>
		///  called whenever the selection changes
		/// </summary>
		public event EventHandler SelectionChanged;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="FileExplorer"/> class. Creates
		/// an instance of the FileExplorer control.
		/// </summary>
		public FileExplorer()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			// Must run after InitializeComponent, which creates the tree. It reads the fixed
			// drives synchronously.
			FillDirectoryTree();
			_lastSelectedType = FileExplorerSelectedItem.ItemType.Folder;
			listViewFiles.FullRowSelect = true;
		}

		private void FileSystemBrowser_Load(object sender, System.EventArgs e)
		{
			// Indices 1 and 2 must match the Size and Modified headers added in
			// InitializeComponent. Sizes are shown in readable form, so they need a size sort
			// rather than a text sort.
			listViewFiles.SetSortType(1, SortedListView.SortType.FileSize);
			listViewFiles.SetSortType(2, SortedListView.SortType.Date);
		}

		/// <summary>
		/// The list of filenames that will not be returned in the list of files
		/// </summary>
		public ArrayList FileFilterList
		{
			// Kept by reference and applied at the next folder selection. The current list is not
			// refiltered.
			set{_excludeFiles = value;}
		}

		/// <summary>
		/// Retrieves an array of selected files or an array of a single selected
		/// folder depending on if the users last choice was made in a listview or from
		/// the treeview.
		/// </summary>
		public VaultClientUILib.FileExplorerSelectedItem[] SelectedItems
		{
			get
			{
				// The mode follows whichever pane last got focus or last had a file selection
				// change, not where the current selection lies.
				if(_lastSelectedType == FileExplorerSelectedItem.ItemType.File)
				{
					return SelectedFiles();
				}
				else
				{
					return SelectedFolders();
				}
			}
		}
		
		/// <summary>
		/// Gets the count of selected items based upon the users focus. Returns the
		/// amount of selected files if the last focus was on a file or a count of selected
		/// folders if the last focus was on a folder. 
		/// </summary>
		public int SelectedItemsCount
		{
			get
			{
				if(_lastSelectedType == FileExplorerSelectedItem.ItemType.File)
				{
					return listViewFiles.SelectedItems.Count;
				}
				else
				{
					// Folder mode allows at most one selection.
					if(treeViewFolders.SelectedNode == null)
					{
						return 0;
					}
					else
					{
						return 1;
					}
				}
			}
		}

		/// <summary>
		/// If the user does not choose to remove an item we need to recover that item that
		/// was previously removed from the view.
		/// </summary>
		/// <param name="recoveredItem">the list item that has to be recovered</param>
		public void RecoverSelectedFileInView(ListViewItem recoveredItem)
		{
			if(_removedFiles == null) return;

			ListViewItem item = null;
			for(int i = 0; i < _removedFiles.Count; i++)
			{
				item = (ListViewItem)_removedFiles[i];
				// The removed item's Tag holds the full path, so the caller's item must carry that
				// path as its Text and the original list index in its fourth column.
				if((string)item.Tag == recoveredItem.Text)
				{
					int index = -1;
					string str = recoveredItem.SubItems[3].Text;
					try
					{
						// GetConverter on an int gives an Int32 converter. Non-numeric text or an
						// index outside the list throws, the loop moves on, and the item stays in
						// the removed list.
						index = (int)(TypeDescriptor.GetConverter(index).ConvertFrom(str));
						listViewFiles.Items.Insert(index, item);
						_removedFiles.RemoveAt(i);
					}
						// don't need to do anything here
					catch(Exception){continue;}
					// Only the first matching item is restored.
					break;
				}
			}
		}

		/// <summary>
		/// removes a file from the list view
		/// </summary>
		/// <param name="path">the path of the file to remove from the list view</param>
		public void RemoveSelectedFileFromView(string path)
		{
			if(_removedFiles == null) return;

			
			int index;
			// Only items gathered earlier by SelectedFiles or RemoveAllFilesFromView can be
			// removed. Any other path is ignored.
			foreach(ListViewItem item in _removedFiles)
			{
				if((string)item.Tag == path)
				{
					index = listViewFiles.Items.IndexOf(item);
					// A negative index means the item is already out of the list.
					if(index < 0) break;
					listViewFiles.Items.RemoveAt(index);
					break;
				}
			}
		}

		/// <summary>
		/// removes all files from the list view
		/// </summary>
		public void RemoveAllFilesFromView()
		{
			if(_removedFiles == null)
				_removedFiles = new ArrayList(listViewFiles.Items.Count);

			bool found = false;
			ListViewItem item;
			for(int i = 0; i < listViewFiles.Items.Count; i++)
			{
				item = listViewFiles.Items[i];
				found = false;
				// Skips items already recorded, so a second call adds no duplicates.
				foreach(ListViewItem removedItem in _removedFiles)
				{
					if(removedItem.Tag == item.Tag) 
					{
						found = true;
						break;
					}
				}
				if(!found) _removedFiles.Add(item);
			}
			// Only the list view is changed here, so iterating _removedFiles is not disturbed.
			foreach(ListViewItem removingItem in _removedFiles)
			{
				RemoveSelectedFileFromView((string)removingItem.Tag);
			}
		}

		/// <summary>
		/// clears the collection of removed items
		/// </summary>
		public void ClearRemovedItems()
		{
			// After this, no hidden item can be brought back through RecoverSelectedFileInView.
			_removedFiles.Clear();
		}
		
		/// <summary>
		/// selects a folder within the tree and expands it
		/// </summary>
		/// <param name="path">the path of the folder to select</param>
		public void FindFolder(string path)
		{
			//get the path components
			string[] pathParts = path.Split('\\');
			TreeNodeCollection nodes = treeViewFolders.Nodes;
			bool found = false;
			TreeNode treeNode = null;
			//start looping thought the path
			foreach(string pathPart in pathParts)
			{
				// Empty parts from a leading, trailing or doubled backslash are skipped.
				if(pathPart.Length > 0)
				{
					found = false;

					//look though the node tree for correct directory
					foreach(DirectoryNode node in nodes)
					{
						// Case-insensitive. The second test lets "C:" match the drive node "C:\".
						if(node.Text.ToLower() == pathPart.ToLower() || node.Text.ToLower() == pathPart.ToLower() + "\\")
						{
							found = true;
							//if this node has not had its child nodes added then expand them
							if(!node.SubDirectoriesAdded)
							{
								// Loads the next level so the matched node's children show whether
								// they can expand.
								AddSubDirectories(node);
							}
							nodes = node.Nodes;
							treeNode = node;
							break;
						}
					}
					//we couldn't find the node in our path
					if(!found)
					{
						// Stops at the first part with no matching node. The deepest match so far
						// is still selected.
						break;
					}
				}
			}
		
			//once found select it and expand it
			if(treeNode != null)
			{
				treeNode.Expand();
				// Selecting raises BeforeSelect and AfterSelect, which refill the file list for
				// that folder.
				treeViewFolders.SelectedNode = treeNode;
				treeNode.EnsureVisible();
			}
		}
		
		/// <summary>
		/// Gets the selected files
		/// </summary>
		/// <returns>an array of selected files</returns>
		protected FileExplorerSelectedItem[] SelectedFiles()
		{
			if(_removedFiles == null)
				_removedFiles = new ArrayList(listViewFiles.Items.Count);
			// Reading SelectedItems in file mode replaces the removed list with the current
			// selection. RemoveSelectedFileFromView later matches against this list.
			_removedFiles.Clear();
			
			FileExplorerSelectedItem[] items = new FileExplorerSelectedItem[listViewFiles.SelectedItems.Count];
			for(int i=0; i<listViewFiles.SelectedItems.Count; i++)
			{
				ListViewItem item = listViewFiles.SelectedItems[i];
				// The position at selection time is kept so a hidden item can be put back where it
				// was.
				int index = listViewFiles.Items.IndexOf(item);
				items[i] = new FileExplorerSelectedItem(FileExplorerSelectedItem.ItemType.File, item.Text, (string)item.Tag, index);
				_removedFiles.Add(item);
			}
			return items;
		}

		/// <summary>
		/// Gets an array of a singel selected folder (array syntax is there for consistency
		/// with SelectedFiles()
		/// </summary>
		/// <returns>an array with a single selected folder</returns>
		protected FileExplorerSelectedItem[] SelectedFolders()
		{
			// Requires a selected node. SelectedItemsCount returns 0 when there is none and should
			// be checked first.
			FileExplorerSelectedItem[] items = new FileExplorerSelectedItem[1];
			items[0] = new FileExplorerSelectedItem(FileExplorerSelectedItem.ItemType.Folder, 
				treeViewFolders.SelectedNode.Text, GetPathFromNode(treeViewFolders.SelectedNode));
			return items;
		}

		/// <summary>
		/// Clean up any resources being used
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FileExplorer));
			this.treeViewFolders = new System.Windows.Forms.TreeView();
			this.imageList = new System.Windows.Forms.ImageList(this.components);
			this.splitter = new System.Windows.Forms.Splitter();
			this.listViewFiles = new VaultClientUILib.SortedListView();
			this.columnHeaderFile = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderSize = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderModified = new System.Windows.Forms.ColumnHeader();
			this.SuspendLayout();
			// 
			// treeViewFolders
			// 
			this.treeViewFolders.Dock = System.Windows.Forms.DockStyle.Left;
			this.treeViewFolders.ImageIndex = 1;
			this.treeViewFolders.ImageList = imageList;
			this.treeViewFolders.Name = "treeViewFolders";
			this.treeViewFolders.SelectedImageIndex = 2;
			this.treeViewFolders.Size=new System.Drawing.Size(192, 336);
			this.treeViewFolders.TabIndex = 0;
			this.treeViewFolders.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeViewFolders_AfterSelect);
			this.treeViewFolders.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeViewFolders_BeforeSelect);
			this.treeViewFolders.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeViewFolders_BeforeExpand);
			this.treeViewFolders.Enter += new System.EventHandler(this.treeViewFolders_Enter);
			// 
			// imageList
			// 
			this.imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this.imageList.ImageSize = new System.Drawing.Size(16,16);
			this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
			this.imageList.TransparentColor = System.Drawing.Color.Transparent;
			
			// 
			// splitter
			// 
			this.splitter.Location = new System.Drawing.Point(192, 0);
			this.splitter.Name = "splitter";
			this.splitter.Size = new System.Drawing.Size(3, 336);
			this.splitter.TabIndex = 1;
			this.splitter.TabStop = false;

			// 
			// listViewFiles
			// 
			this.listViewFiles.Columns.AddRange(
				new System.Windows.Forms.ColumnHeader[] {
															this.columnHeaderFile,
															this.columnHeaderSize,
															this.columnHeaderModified});
			
			this.listViewFiles.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listViewFiles.Location = new System.Drawing.Point(195, 0);
			this.listViewFiles.Name = "listViewFiles";
			this.listViewFiles.Size = new System.Drawing.Size(349, 336);
			this.listViewFiles.SmallImageList = this.imageList;
			this.listViewFiles.TabIndex = 2;
			this.listViewFiles.View = System.Windows.Forms.View.Details;
			this.listViewFiles.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listViewFiles_KeyDown);
			this.listViewFiles.DoubleClick += new System.EventHandler(this.listViewFiles_DoubleClick);
			this.listViewFiles.Enter += new System.EventHandler(this.listViewFiles_Enter);
			this.listViewFiles.SelectedIndexChanged += new System.EventHandler(this.listViewFiles_SelectedIndexChanged);
			// 
			// columnHeaderFile
			// 
			this.columnHeaderFile.Text = "File";
			this.columnHeaderFile.Width = 160;

			// 
			// columnHeaderSize
			// 
			this.columnHeaderSize.Text = "Size";
			this.columnHeaderSize.Width = 100;
			// 
			// columnHeaderModified
			// 
			this.columnHeaderModified.Text = "Modified";
			this.columnHeaderModified.Width = 140;
			// 
			// FileExplorer
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.listViewFiles, this.splitter, this.treeViewFolders});
			this.Name = "FileExplorer";
			this.Size = new System.Drawing.Size(544, 336);
			this.Load += new System.EventHandler(this.FileSystemBrowser_Load);
			this.ResumeLayout(false);
		}
		#endregion
		
		/// <summary>
		/// Parses the drives on the machine, and retrieves the appropriate list of
		/// folders
		/// </summary>
		private void FillDirectoryTree()
		{
			//get a list of all of the drives
			string[] drives = Environment.GetLogicalDrives();
			for(int i=0; i<drives.Length; i++)
			{
				PlatformInvokeKernel32.DriveTypes drivetype = PlatformInvokeKernel32.GetDriveType(drives[i]);
				//some drives obviously can't participate
				if(drivetype != PlatformInvokeKernel32.DriveTypes.DRIVE_NO_ROOT_DIR)
				{
					//add drive to the tree
					DirectoryNode node = new DirectoryNode(drives[i]);
					treeViewFolders.Nodes.Add(node);
					// Removable, CD and unknown drives are listed but not scanned at startup.
					// Their folders load on first selection through BeforeSelect. Drives with no
					// root directory are left out above.
					switch(drivetype)
					{
						//skip these
						case PlatformInvokeKernel32.DriveTypes.DRIVE_REMOVABLE:
						case PlatformInvokeKernel32.DriveTypes.DRIVE_CDROM:
						case PlatformInvokeKernel32.DriveTypes.DRIVE_UNKNOWN:
							break;
						//add other folders
						default:
							AddDirectories(node);
							break;
					}
				}
			}

		}

		
		/// <summary>
		/// Appends folders to the tree
		/// </summary>
		/// <param name="node">the node which to add child folders to</param>
		private void AddDirectories(DirectoryNode node)
		{
			// Any failure, such as denied access or a drive not ready, leaves the node with no
			// children.
			try
			{
				//get all of the directories in the parent node path
				DirectoryInfo info = new DirectoryInfo(GetPathFromNode(node));
				foreach(DirectoryInfo directory in info.GetDirectories())
				{
					//ignore "special" folders
					string dirName = directory.Name;
					// Hides the tool's own working and backup folders, matched case-insensitively.
					if(!dirName.Equals(".")  &&
						!dirName.Equals("..")	&&
						!dirName.ToLower().Equals("_sgvault") && 
						!dirName.ToLower().Equals("_sgbak") &&
						!dirName.ToLower().Equals(".sgvault") && 
						!dirName.ToLower().Equals(".sgbak"))
					{
						//add the directory
						node.Nodes.Add(new DirectoryNode(dirName));
					}
				}
			}
			catch	
			{
				//there were permission issues on those selected folders so just bail
			}
		}

		/// <summary>
		/// Adds child folders to a given node
		/// </summary>
		/// <param name="node">the node to add folders to it</param>
		private void AddSubDirectories(DirectoryNode node)
		{
			// Loads the grandchildren of the node so each child knows whether it has subfolders.
			// The flag stops a second pass from adding duplicates.
			for(int i= 0; i< node.Nodes.Count; i++)
			{
				AddDirectories((DirectoryNode)node.Nodes[i]);
			}
			node.SubDirectoriesAdded = true;
		}

		/// <summary>
		/// Builds a string path from a given node
		/// </summary>
		/// <param name="node">the node to create the path from</param>
		/// <returns>a path</returns>
		private string GetPathFromNode(TreeNode node)
		{
			// A root node is a drive whose text is already a full root. Path.Combine("C:\",
			// "Users") gives "C:\Users".
			if(node.Parent == null)
			{
				return node.Text;
			}
			else
			{
				return Path.Combine(GetPathFromNode(node.Parent), node.Text);
			}
		}
		
		private void treeViewFolders_BeforeSelect(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
		{
			DirectoryNode node = (DirectoryNode)e.Node;
			//add child folders before drillingo,n them
			if(node.Nodes.Count <= 0)
			{
				// Only empty nodes are filled, since AddDirectories appends without checking for
				// existing children.
				AddDirectories(node);
			}
		}

		private void treeViewFolders_AfterSelect(object source, System.Windows.Forms.TreeViewEventArgs e)
		{
			try
			{
				this.Cursor = Cursors.WaitCursor;
				
				//get the path of the directory to display its contents in the list
				string path = GetPathFromNode(treeViewFolders.SelectedNode);

				//display the children folders
				listViewFiles.BeginUpdate();
				listViewFiles.Items.Clear();
				try
				{
					FileInfo file;
					ListViewItem item;
					//add the files from the selected folder
					foreach(string fileName in Directory.GetFiles(path))
					{
						file = new FileInfo(fileName);
						// The exclusion list is matched against the bare file name,
						// case-sensitively.
						if(_excludeFiles == null || _excludeFiles.IndexOf(file.Name) < 0)
						{
							item = new ListViewItem(new string[]{file.Name, Misc.GetPrettyFileSize(file.Length), file.LastWriteTime.ToString()}, 0);
							// Removal and recovery look items up by this full path.
							item.Tag = file.FullName;
							listViewFiles.Items.Add(item);
						}
					}
				}
				catch
				{
					//we don't really have to do anything when there is a directory that we don't have access to
				}
				// An unreadable folder is caught above, so EndUpdate is still reached and the list
				// stays empty.
				listViewFiles.EndUpdate();
				
				if(SelectionChanged != null)
				{
					SelectionChanged(source, e);
				}
			}
			finally
			{
				//make sure we put it back to default
				this.Cursor = Cursors.Default;
			}
		}
		
		/// <summary>
		/// Also selects the expanded node, so expanding a folder refills the file list.
		/// </summary>
		private void treeViewFolders_BeforeExpand(object source, System.Windows.Forms.TreeViewCancelEventArgs e)
		{
			try
			{
				this.Cursor = Cursors.WaitCursor;
				// expand children folders for a given expanded folder
				DirectoryNode node = (DirectoryNode)e.Node;
				if(!node.SubDirectoriesAdded)
				{
					AddSubDirectories(node);
				}
				//just to be safe
				treeViewFolders.SelectedNode = e.Node;
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Any change in the file list, including clearing it, switches the mode to files.
		/// </summary>
		private void listViewFiles_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			//user clicked on files, and therefore has shifted context, record it
			_lastSelectedType = FileExplorerSelectedItem.ItemType.File;
			
			if(SelectionChanged != null)
			{
				SelectionChanged(sender, e);
			}
				
		}

		/// <summary>
		/// The event is held back when no node is selected, because handlers reading SelectedItems
		/// would then reach SelectedFolders without a node.
		/// </summary>
		private void treeViewFolders_Enter(object sender, System.EventArgs e)
		{
			//user entered folder view, record it
			_lastSelectedType = FileExplorerSelectedItem.ItemType.Folder;
			//we don't want to kill the explorer so check if a folder has actually been selected
			if(SelectionChanged != null && treeViewFolders.SelectedNode != null)
			{
				SelectionChanged(sender, e);
			}
		}

		
		private void listViewFiles_DoubleClick(object sender, System.EventArgs e)
		{
			//signal our listeners that a file has been double clicked
			if(FileDoubleClick != null)
			{
				FileDoubleClick(sender, e);
			}
		}

		private void listViewFiles_Enter(object sender, System.EventArgs e)
		{
			//user entered file view, record it
			_lastSelectedType = FileExplorerSelectedItem.ItemType.File;
			// Raised even with nothing selected. SelectedItems then returns an empty array.
			if(SelectionChanged != null)
			{
				SelectionChanged(sender, e);
			}
		}

		// Setting Methods

		/// <summary>
		/// Gets the settings of the file list as a serialized string
		/// </summary>
		/// <returns>the settings string</returns>
		public virtual string GetSettingString()
		{
			return GetSettingTable().GetSettingString();
		}
	
		/// <summary>
		/// restores the settings from a string
		/// </summary>
		/// <param name="settingString">the string to parse and then set</param>
		public virtual void SetSettingString(string settingString)
		{
			SetSettingTable(new SettingTable(settingString));
		}
	
		/// <summary>
		/// Returns the settings of the control in a table
		/// </summary>
		/// <returns>a table of the settings</returns>
		public virtual SettingTable GetSettingTable()
		{
			SettingTable table = new SettingTable();		
			table.SetString("FileExplorer", "ListViewFiles", listViewFiles.GetSettingString());
			table.SetInt("FileExplorer", "Split", splitter.SplitPosition);
			return table;
		}

		/// <summary>
		/// restores the settings from a table
		/// </summary>
		/// <param name="table">the table to set settings from</param>
		public virtual void SetSettingTable(SettingTable table)
		{
			// The list view is restored before the split is read, so a table lacking the Split key
			// still applies its list view settings before GetInt throws.
			listViewFiles.SetSettingString(table.GetString("FileExplorer", "ListViewFiles"));
			splitter.SplitPosition = table.GetInt("FileExplorer", "Split");
		}
		
		private void listViewFiles_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if(e.Control && e.KeyCode == Keys.A)
			{
				listViewFiles.BeginUpdate();
				foreach(ListViewItem item in listViewFiles.Items)
				{
					item.Selected = true;
				}
				listViewFiles.EndUpdate();
			}
		}
		
	}
	/// <summary>
	/// encapsulates the behavior of a collection of serialized name value pairs
	/// (Kind of like the Registry only we stuff all the values in a big string)
	/// </summary>
	[Serializable]
	public class SettingTable
	{
		//the charater used to signal a new name/value pair
		private const char _delimiterChar = ';';
		//the charater used to sperate the name and value
		private const char _pairChar = '=';

		//where the real values are stuffed
		private Hashtable _hash = new Hashtable();

		/// <summary>
		/// Initializes a new instance of the <see cref="SettingTable"/> class.
		/// Creates a default instance of the SettingTable.
		/// </summary>
		public SettingTable()
		{
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="SettingTable"/> class.
		/// Creates an instance of SettingTable from a serialized string.
		/// </summary>
		/// <param name="settingstring">The string to deserialize.</param>
		public SettingTable(string settingstring)
		{
			// Extract each ("name","value") part.
			char ch;
			// Tracks nesting depth, so a value that itself holds parentheses, such as the nested
			// list view setting string, stays inside one top-level group.
			int parenCount = 0;
			StringBuilder word = new StringBuilder();
			ArrayList words = new ArrayList();
			for (int i=0; i < settingstring.Length; i++)
			{
				ch = settingstring[i];
				switch(ch)
				{
					// Only an opening parenthesis at depth 0 discards what was gathered, so any
					// text between groups is dropped.
					case '(':
						if (parenCount == 0)
						{
							word.Remove(0, word.Length);
							word.Append(ch);
						}
						else
							word.Append(ch);
						parenCount++;
						break;
					// A group is complete only when depth returns to 0. For "(A.x,1)(B.y,(p,q))"
					// the words are "(A.x,1)" and "(B.y,(p,q))".
					case ')':
						parenCount--;
						word.Append(ch);
						if (parenCount == 0)
						{
							words.Add(word.ToString());
						}
						break;
					default:
						word.Append(ch);
						break;
				} // switch
			} // for
			
			// Parse each ("name","value") part.
			foreach (string line in words)
			{
				// A word of two characters or fewer is at most "()" and carries no pair.
				if (line.Length > 2)
				{
					string pair = line.Substring(1, line.Length - 2);					
					// Splits at the first comma only, so a value may hold commas but a key must
					// not. "B.y,(p,q)" gives key "B.y" and value "(p,q)". A later duplicate key
					// overwrites the earlier one.
					string[] keyAndValue = pair.Split(new char[] {','}, 2);
					if (keyAndValue.Length == 2)
						this._hash[keyAndValue[0]] = keyAndValue[1];
				}
			}
		} // SettingTable()

		// MARSHAL
		
		/// <summary>
		/// Serializes the setting table
		/// <returns>The serialized version of the object.</returns>
		/// </summary>
		public string GetSettingString()
		{
			// Marshall the key+data to a single string.
			StringBuilder sb = new StringBuilder();
			// Hashtable key order is not defined, so group order can differ between runs. The
			// parser does not depend on it.
			foreach (object key in this._hash.Keys)
			{
				// Key "FileExplorer.Split" with value "192" becomes "(FileExplorer.Split,192)".
				sb.Append("(" + key.ToString() +  "," + this._hash[key].ToString()  + ")");
			}
			return sb.ToString();
		}

		/// <summary>
		/// Gets a string from a key
		/// </summary>
		/// <param name="id">the id part of the key</param>
		/// <param name="setting">the name part of the key</param>
		/// <returns></returns>
		public string GetString(object id, string setting) 
		{
			return (string)this._hash[BuildFullString(id, setting)];
		}

		/// <summary>
		/// sets a string
		/// </summary>
		/// <param name="id">the id part of the key</param>
		/// <param name="setting">the name part of the key</param>
		/// <param name="val">the value to set</param>
		public void SetString(object id, string setting, string val) 
		{
			_hash[BuildFullString(id, setting)] = val;
		}
		/// <summary>
		/// gets an int from a key
		/// </summary>
		/// <param name="id">the id part of the key</param>
		/// <param name="setting">the name part of the key</param>
		/// <returns>the value for a given key</returns>
		public int GetInt(object id, string setting) 
		{
			// A missing key yields null and Int32.Parse then throws, so the key must be present.
			return Int32.Parse(GetString(id, setting));
		}
		
		/// <summary>
		/// sets an int
		/// </summary>
		/// <param name="id">the id part of the key</param>
		/// <param name="setting">the name part of the key</param>
		/// <param name="val">the value to set</param>
		public void SetInt(object id, string setting, int val)  
		{
			SetString(id, setting, val.ToString());
		}

		/// <summary>
		/// gets a float from a key
		/// </summary>
		/// <param name="id">the id part of the key</param>
		/// <param name="setting">the name part of the key</param>
		/// <returns>the value for a given key</returns>
		public float GetFloat(object id, string setting)
		{
			// Parse and ToString both use the current culture, so a float must be read under the
			// culture it was written with.
			return float.Parse(GetString(id, setting));
		}

		/// <summary>
		/// sets a float
		/// </summary>
		/// <param name="id">the id part of the key</param>
		/// <param name="setting">the name part of the key</param>
		/// <param name="val">the value to set</param>
		public void SetFloat(object id, string setting, float val)
		{
			SetString(id, setting, val.ToString());
		}

		/// <summary>
		/// gets a bool from a key
		/// </summary>
		/// <param name="id">the id part of the key</param>
		/// <param name="setting">the name part of the key</param>
		/// <returns>the value for a given key</returns>
		public bool GetBool(object id, string setting)
		{
			// Any value other than "0" reads as true, including a missing key.
			return GetString(id, setting) != "0";
		}

		/// <summary>
		/// sets a bool
		/// </summary>
		/// <param name="id">the id part of the key</param>
		/// <param name="setting">the name part of the key</param>
		/// <param name="val">the value to set</param>
		public void SetBool(object id, string setting, bool val)
		{
			SetString(id, setting, val ? "1" : "0");
		}

		/// <summary>
		/// Combines an id and setting to form a complete key string
		/// </summary>
		/// <param name="id">the id part of the key</param>
		/// <param name="setting">the name part of the key</param>
		/// <returns>the combination of id and setting</returns>
		private string BuildFullString(object id, string setting)
		{
			// Id "FileExplorer" and setting "Split" give "FileExplorer.Split".
			return id.ToString() + "." + setting;
		}

		/// <summary>
		/// Makes sure that the left top corner of the given window is on the desktop.
		/// </summary>
		/// <param name="location">The Form upper left hand corner you need to ensure is a visible</param>
		/// <returns>a new point containing the adjusted form's x and y location</returns>
		public static System.Drawing.Point EnsureOnDesktop(Point location, Size size)
		{
            
			// Make sure at least the upper left corner is on the desktop.
			Point TopLeft = new Point(location.X, location.Y);
			Point TopRight = new Point(location.X+size.Width, location.Y);

            if(!System.Windows.Forms.SystemInformation.VirtualScreen.Contains(TopLeft) &&
                !System.Windows.Forms.SystemInformation.VirtualScreen.Contains(TopRight)){

			    Point newLoc = new Point(location.X, location.Y);
				
                if(newLoc.X > System.Windows.Forms.SystemInformation.VirtualScreen.Width && 
				    System.Windows.Forms.SystemInformation.VirtualScreen.Width > size.Width){
                    newLoc.X = System.Windows.Forms.SystemInformation.VirtualScreen.Width - size.Width;
			    }else if(newLoc.X < System.Windows.Forms.SystemInformation.VirtualScreen.Left ||
				    newLoc.X >= System.Windows.Forms.SystemInformation.VirtualScreen.Right){
				    newLoc.X = 0;
			    }

			    if(newLoc.Y > System.Windows.Forms.SystemInformation.VirtualScreen.Height && 
				    System.Windows.Forms.SystemInformation.VirtualScreen.Height > size.Height){
				    newLoc.Y = System.Windows.Forms.SystemInformation.VirtualScreen.Height - size.Height;
			    }else if(newLoc.Y < System.Windows.Forms.SystemInformation.VirtualScreen.Top ||
				    newLoc.Y >= System.Windows.Forms.SystemInformation.VirtualScreen.Bottom){
				    newLoc.Y = 0;
                }

                return newLoc;

            }
			return location;
		}
	}
}
