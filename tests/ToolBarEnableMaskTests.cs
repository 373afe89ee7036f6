/*
 * Checks that a ToolBarEnableMask copies the toolbar's button states when built, and changes only
 * those copies until Commit. Commit writes them back only while the toolbar has the same number of
 * buttons as when the mask was built.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace VaultClientUILib.Tests
{
	public class ToolBarEnableMaskTests
	{
		[Fact]
		public void TheMaskChangesOnlyCopiesUntilCommitWritesThemBackWhileTheCountMatches()
		{
			ToolBar bar = new ToolBar();
			ToolBarButton a = new ToolBarButton("a"), b = new ToolBarButton("b"), c = new ToolBarButton("c");
			b.Enabled = false;
			bar.Buttons.AddRange(new ToolBarButton[] {a, b, c});
			ToolBarEnableMask mask = new ToolBarEnableMask(bar);
			Assert.False(mask.GetButton(b).Enabled);
			// A button that is not on the toolbar gives null.
			Assert.Null(mask.GetButton(new ToolBarButton("other")));

			mask.EnableButton(b);
			mask.DisableButton(a);
			// The toolbar still shows its original states.
			Assert.Equal(new bool[] {true, false, true}, bar.Buttons.Cast<ToolBarButton>().Select(button => button.Enabled));
			mask.Commit();
			Assert.Equal(new bool[] {false, true, true}, bar.Buttons.Cast<ToolBarButton>().Select(button => button.Enabled));

			mask.DisableAll();
			bar.Buttons.Add(new ToolBarButton("d"));
			// The toolbar now has four buttons against the mask's three, so the pending DisableAll
			// is not applied.
			mask.Commit();
			Assert.Equal(new bool[] {false, true, true, true}, bar.Buttons.Cast<ToolBarButton>().Select(button => button.Enabled));
			bar.Buttons.RemoveAt(3);
			mask.Commit();
			// With three buttons again, the pending DisableAll is written back.
			Assert.Equal(new bool[] {false, false, false}, bar.Buttons.Cast<ToolBarButton>().Select(button => button.Enabled));
			mask.EnableAll();
			mask.Commit();
			Assert.Equal(new bool[] {true, true, true}, bar.Buttons.Cast<ToolBarButton>().Select(button => button.Enabled));
		}
	}
}
