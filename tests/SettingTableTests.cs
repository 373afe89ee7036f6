/*
 * Tests SettingTable's parsing of setting strings of "(Id.Key,value)" groups, the round trip of
 * typed values, the results for missing keys, and EnsureOnDesktop's placement of windows against
 * the virtual screen.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace VaultClientUILib.Tests
{
	public class SettingTableTests
	{
		[Fact]
		public void NestedGroupsParseWholeAndTextBetweenGroupsIsDropped()
		{
			// A value runs from the first comma to the parenthesis that closes its group, nested
			// groups included. "junk" and "more" lie outside any group and are dropped, and the
			// empty "()" adds nothing.
			SettingTable table = new SettingTable("junk(A.x,1)more(B.y,(p,q)(r,s))(C.z,a,b)()");
			Assert.Equal("1", table.GetString("A", "x"));
			Assert.Equal("(p,q)(r,s)", table.GetString("B", "y"));
			Assert.Equal("a,b", table.GetString("C", "z"));
		}

		[Fact]
		public void TypedValuesRoundTripThroughTheSettingString()
		{
			SettingTable table = new SettingTable();
			table.SetString("Id", "Name", "text");
			table.SetInt("Id", "Count", -42);
			table.SetFloat("Id", "Ratio", 1.5f);
			table.SetBool("Id", "On", true);
			table.SetBool("Id", "Off", false);
			// A whole setting string can be stored as a value and read back and parsed again.
			table.SetString("Id", "Nested", new SettingTable("(In.ner,(1,2))").GetSettingString());

			SettingTable copy = new SettingTable(table.GetSettingString());
			Assert.Equal("text", copy.GetString("Id", "Name"));
			Assert.Equal(-42, copy.GetInt("Id", "Count"));
			Assert.Equal(1.5f, copy.GetFloat("Id", "Ratio"));
			Assert.True(copy.GetBool("Id", "On"));
			Assert.False(copy.GetBool("Id", "Off"));
			Assert.Equal("(1,2)", new SettingTable(copy.GetString("Id", "Nested")).GetString("In", "ner"));
		}

		[Fact]
		public void AMissingKeyIsNullForStringsTrueForBoolsAndThrowsForNumbers()
		{
			SettingTable table = new SettingTable("(A.x,1)");
			Assert.Null(table.GetString("A", "y"));
			Assert.True(table.GetBool("A", "y"));
			// A missing number throws ArgumentNullException instead of returning a default, unlike
			// strings (null) and bools (true).
			Assert.Throws<ArgumentNullException>(() => table.GetInt("A", "y"));
		}

		[Fact]
		public void EnsureOnDesktopMovesOnlyAWindowWhoseTopCornersAreBothOff()
		{
			Rectangle screen = SystemInformation.VirtualScreen;
			Size size = new Size(100, 80);
			Assert.Equal(new Point(10, 10), SettingTable.EnsureOnDesktop(new Point(10, 10), size));
			// Its top-right corner is at x 50, still on screen, so the window stays where it is.
			Assert.Equal(new Point(-50, 10), SettingTable.EnsureOnDesktop(new Point(-50, 10), size));
			// Both top corners are off, so the window is moved to the origin. Off past the
			// bottom-right, it is moved so it just fits: screen size minus 100 by 80.
			Assert.Equal(new Point(0, 0), SettingTable.EnsureOnDesktop(new Point(-500, -500), size));
			Assert.Equal(new Point(screen.Width - 100, screen.Height - 80), SettingTable.EnsureOnDesktop(new Point(screen.Width + 5, screen.Height + 5), size));
		}
	}
}
