using System.Windows.Forms;

namespace VaultClientUILib
{
	/// <summary>
	/// A drive or folder in the FileExplorer's tree.
	/// </summary>
	public class DirectoryNode : TreeNode
	{
		private bool _subDirectoriesAdded = false;

		/// <summary>
		/// Creates a node showing a drive root or a folder name.
		/// </summary>
		/// <param name="text">the drive root or folder name</param>
		public DirectoryNode(string text) : base(text)
		{
		}

		/// <summary>
		/// Whether the folders of this node's children have been added.
		/// </summary>
		public bool SubDirectoriesAdded
		{
			get {return _subDirectoriesAdded;}
			set {_subDirectoriesAdded = value;}
		}
	}
}
