/*
 * A read-only rich text box that shows a log of progress messages, each prefixed with its time in
 * brackets, with a right-click menu to copy, select all or clear. The single-message Write colours
 * the message text by its level, while the list Write appends a whole batch in the default style
 * at once. Both Write methods move the caret to the end and reset the style first, so new text
 * does not depend on where the user clicked or on the previous message. The context menu is
 * rebuilt on every popup so that each item's enabled state matches the current selection and text.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Resources;
using System.Reflection;
using System.Text;

using VaultClientOperationsLib;

namespace VaultClientUILib
{
	public class MessagesTextBox : System.Windows.Forms.RichTextBox
	{
		/// <summary>
		/// Its items are recreated in contextMenu_Popup each time it opens, so nothing is added
		/// here.
		/// </summary>
		private ContextMenu _contextMenu = new ContextMenu();

		/// <summary>
		/// Localised captions for the context menu, looked up by key when the menu opens.
		/// </summary>
		public static ResourceManager Resources =
			new ResourceManager("VaultClientUILib.Resources.MessagesTextBox.ControlStrings",
				System.Reflection.Assembly.GetExecutingAssembly());

		/// <summary>
		/// Styles per message level, shared by all instances; the three fonts are identical, so
		/// levels differ only by colour.
		/// </summary>
		static Font    _defaultFont = new Font(FontFamily.GenericSansSerif, 9);
		static Color   _defaultColor = Color.Black;
		static Font    _errorFont = new Font(FontFamily.GenericSansSerif, 9);
		static Color   _errorColor = Color.Red;
		static Font    _warningFont = new Font(FontFamily.GenericSansSerif, 9);
		static Color   _warningColor = Color.DarkOrange;

		public MessagesTextBox()
		{
			this.ReadOnly = true;
			this.ScrollBars = RichTextBoxScrollBars.ForcedBoth;
			// Keeps the selection shown when focus leaves; with word wrap off, each message stays
			// on one line and the horizontal bar scrolls it.
			this.HideSelection = false;
			this.Multiline = true;
			this.WordWrap = false;
			this.BackColor = SystemColors.Window;

			this.ContextMenu = _contextMenu;
			_contextMenu.Popup +=new EventHandler(contextMenu_Popup);
		}

		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		public void Write(ProgressMessage msg)
		{
			// Reset the style before the timestamp so it never takes the colour left by the
			// previous message's level. The caret goes to the end first, so a selection the user
			// left on earlier text keeps its style.
			this.Select(this.TextLength, 0);
			this.SelectionFont = _defaultFont;
			this.SelectionColor = _defaultColor;

			this.AppendText("[" + msg.When + "] ");

			// Only the message text after the timestamp takes the level's style; any level not
			// listed keeps the default set above.
			switch (msg.Level)
			{
				case ProgressMessage.MessageLevel.info:
					this.SelectionFont = _defaultFont;
					this.SelectionColor = _defaultColor;
					break;
				case ProgressMessage.MessageLevel.error:
					this.SelectionFont = _errorFont;
					this.SelectionColor = _errorColor;
					break;
				case ProgressMessage.MessageLevel.warning:
					this.SelectionFont = _warningFont;
					this.SelectionColor = _warningColor;
					break;
			}

			// Each message ends with CRLF so the next Write starts on a new line.
			this.AppendText(msg.Message + "\r\n");
		}

		public void Write(ArrayList aMsgs)
		{
			this.Select(this.TextLength, 0);
			this.SelectionFont = _defaultFont;
			this.SelectionColor = _defaultColor;

			// The batch is built as one string and appended in a single edit; any list item that
			// is not a ProgressMessage makes the foreach cast throw.
			StringBuilder txt = new StringBuilder();
			foreach (ProgressMessage msg in aMsgs)
				txt.AppendFormat("[{0}] {1}\r\n", msg.When, msg.Message);

			// An empty list leaves the text unchanged.
			if (txt.Length > 0)
				this.AppendText(txt.ToString());
		}

		private void contextMenu_Popup(object sender, System.EventArgs e)
		{
			MenuItem mi = null;

			// remove the previous context menu ...
			//
			_contextMenu.MenuItems.Clear();

			// build up the context menu options ...
			//
			mi = new MenuItem(Resources.GetString("contextMenu_Copy"), new EventHandler(contextMenu_Copy));
			// Copy is disabled with nothing selected, Select All when everything is already
			// selected, and Clear All when the box is empty.
			if (this.SelectionLength == 0)
				mi.Enabled = false;
			_contextMenu.MenuItems.Add(mi);

			// A caption of a single hyphen shows as a separator line.
			_contextMenu.MenuItems.Add(new MenuItem("-"));

			mi = new MenuItem(Resources.GetString("contextMenu_SelectAll"), new EventHandler(contextMenu_SelectAll));
			if (this.SelectionLength == this.Text.Length)
				mi.Enabled = false;
			_contextMenu.MenuItems.Add(mi);

			_contextMenu.MenuItems.Add(new MenuItem("-"));
			
			mi = new MenuItem(Resources.GetString("contextMenu_ClearAll"), new EventHandler(contextMenu_ClearAll));
			if (this.Text.Length == 0)
				mi.Enabled = false;
			_contextMenu.MenuItems.Add(mi);
		}

		private void contextMenu_Copy(object sender, System.EventArgs e)
		{
			this.Copy();
		}

		private void InitializeComponent()
		{
		}

		private void contextMenu_SelectAll(object sender, System.EventArgs e)
		{
			this.SelectAll();
		}

		private void contextMenu_ClearAll(object sender, System.EventArgs e)
		{
			// Clear removes every message, not only the selected text.
			this.Clear();
		}
		
	}
}
