namespace VaultClientUILib
{
	/// <summary>
	/// A file or folder selected in a FileExplorer.
	/// </summary>
	public class FileExplorerSelectedItem
	{
		public enum ItemType
		{
			File, Folder
		}

		private ItemType _type;
		private string _name;
		private string _fullPath;
		private int _index;

		/// <summary>
		/// Creates a selected folder, which has no list index.
		/// </summary>
		public FileExplorerSelectedItem(ItemType type, string name, string fullPath) : this(type, name, fullPath, -1)
		{
		}

		/// <summary>
		/// Creates a selected file with its index in the file list.
		/// </summary>
		public FileExplorerSelectedItem(ItemType type, string name, string fullPath, int index)
		{
			_type = type;
			_name = name;
			_fullPath = fullPath;
			_index = index;
		}

		public ItemType Type
		{
			get {return _type;}
		}

		public string Name
		{
			get {return _name;}
		}

		public string FullPath
		{
			get {return _fullPath;}
		}

		/// <summary>
		/// The file's index in the list when it was selected, or -1 for a folder.
		/// </summary>
		public int Index
		{
			get {return _index;}
		}
	}
}
