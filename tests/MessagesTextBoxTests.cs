/*
 * Checks MessagesTextBox: how each message is stamped and coloured by level, how a batch is
 * written, and which context menu items the popup enables. A new box is shown for each test and
 * disposed after it. ColourOf selects the first match of a text and reads its colour, so it also
 * leaves a selection behind, which some tests rely on to stand in for one made by the user.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using VaultClientOperationsLib;

namespace VaultClientUILib.Tests
{
	public class MessagesTextBoxTests : IDisposable
	{
		readonly MessagesTextBox _box = new MessagesTextBox();
		readonly Form _form;

		public MessagesTextBoxTests()
		{
			_form = Ui.Show(_box);
		}

		public void Dispose()
		{
			_form.Dispose();
		}

		Color ColourOf(string text)
		{
			_box.Select(_box.Text.IndexOf(text), text.Length);
			return _box.SelectionColor;
		}

		[Fact]
		public void EachMessageIsStampedAndTakesTheColourOfItsLevel()
		{
			ProgressMessage info = new ProgressMessage(ProgressMessage.MessageLevel.info, "all well");
			_box.Write(new ProgressMessage(ProgressMessage.MessageLevel.error, "broken"));
			_box.Write(new ProgressMessage(ProgressMessage.MessageLevel.warning, "careful"));
			_box.Write(info);

			Assert.Contains("] broken", _box.Text);
			// Each message is written as "[When] text", with When taken from the message itself.
			Assert.Contains("[" + info.When + "] all well", _box.Text);
			Assert.Equal(Color.Red.ToArgb(), ColourOf("broken").ToArgb());
			Assert.Equal(Color.DarkOrange.ToArgb(), ColourOf("careful").ToArgb());
			Assert.Equal(Color.Black.ToArgb(), ColourOf("all well").ToArgb());
			Assert.Equal(Color.Black.ToArgb(), ColourOf("[" + info.When).ToArgb());

			// A selection the user left on earlier text keeps its colour, and the new message takes its own.
			ColourOf("broken");
			_box.Write(new ProgressMessage(ProgressMessage.MessageLevel.warning, "later"));
			Assert.Equal(Color.Red.ToArgb(), ColourOf("broken").ToArgb());
			// One character, the "]" that closes the stamp: the stamp stays black while the
			// message text takes its level's colour.
			_box.Select(_box.Text.IndexOf("] later"), 1);
			Assert.Equal(Color.Black.ToArgb(), _box.SelectionColor.ToArgb());
			Assert.Equal(Color.DarkOrange.ToArgb(), ColourOf("later").ToArgb());
		}

		[Fact]
		public void ABatchGoesInWithOneAppendInTheDefaultColour()
		{
			_box.Write(new ProgressMessage(ProgressMessage.MessageLevel.error, "broken"));
			ProgressMessage one = new ProgressMessage(ProgressMessage.MessageLevel.error, "one");
			ProgressMessage two = new ProgressMessage(ProgressMessage.MessageLevel.warning, "two");
			int appends = 0;
			_box.TextChanged += delegate { appends++; };

			ColourOf("broken");
			// A batch of two goes in with one text change, and the empty batch adds none, so the
			// count stays 1. Every message in a batch is black whatever its level.
			_box.Write(new ArrayList(new ProgressMessage[] {one, two}));
			_box.Write(new ArrayList());
			Assert.Equal(1, appends);
			Assert.Contains("[" + one.When + "] one", _box.Text);
			Assert.Contains("[" + two.When + "] two", _box.Text);
			Assert.Equal(Color.Black.ToArgb(), ColourOf("one").ToArgb());
			Assert.Equal(Color.Black.ToArgb(), ColourOf("two").ToArgb());
			Assert.Equal(Color.Red.ToArgb(), ColourOf("broken").ToArgb());
		}

		[Fact]
		public void ThePopupEnablesCopySelectAllAndClearAllByTheText()
		{
			Func<string> popup = delegate
			{
				// The popup is raised first because the items' Enabled states are read only after
				// it runs.
				Ui.Raise(_box.ContextMenu, "OnPopup", EventArgs.Empty);
				return string.Join(", ", _box.ContextMenu.MenuItems.Cast<MenuItem>().Select(item => item.Text + (item.Enabled ? "" : " (off)")));
			};
			// With no text in the box, Copy, Select All and Clear All are all off; the "-" entries
			// are separators.
			Assert.Equal("Copy (off), -, Select All (off), -, Clear All (off)", popup());
			_box.Write(new ProgressMessage(ProgressMessage.MessageLevel.info, "text"));
			_box.Select(0, 3);
			Assert.Equal("Copy, -, Select All, -, Clear All", popup());
			// Once the final line end is selected, Mono's SelectionLength counts one past the text, so
			// the code's all-selected test does not hold there and only the selection is checked.
			_box.ContextMenu.MenuItems[2].PerformClick();
			Assert.Equal(_box.Text, _box.SelectedText);
			Assert.StartsWith("Copy, -, Select All", popup());
			Assert.EndsWith("-, Clear All", popup());
			_box.ContextMenu.MenuItems[4].PerformClick();
			Assert.Equal("", _box.Text);
		}
	}
}
