/*
 * A user control that paints a vertical map of a list of items inside a picture box: runs of items
 * marked known are shaded light gray, and the current selection range is outlined in blue.
 * ItemCount sizes the known-state array, SetItemRangeState marks inclusive ranges and
 * SetSelectionExtents records the selection. Each of these setters invalidates the picture box, so
 * the Paint handler redraws from this shared state. Drawing goes to an off-screen bitmap first and
 * is then copied to the screen in one step. Because ItemCount replaces the array, set it before
 * marking ranges.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Forms;
using System.Resources;
using System.Security.Permissions;

namespace VaultClientUILib {
	public class GlanceBar : System.Windows.Forms.UserControl {

		private System.Windows.Forms.PictureBox pictureBoxGlanceBar;

		/// <summary>
		/// One flag per item, where true means the item is shaded as known; its length is the item
		/// count that scales every pixel position.
		/// </summary>
		private bool[] _known = new bool[0];

		/// <summary>
		/// Selection range in item indices; the bottom acts as an exclusive end when scaled, so top
		/// 2 and bottom 5 of 10 items over 100 pixels outlines rows 20 to 49.
		/// </summary>
		private int _topItem;
		private int _bottomItem;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public GlanceBar() {
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing ) {
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(GlanceBar));
			this.pictureBoxGlanceBar = new System.Windows.Forms.PictureBox();
			this.SuspendLayout();
			//
			// pictureBoxGlanceBar
			//
			this.pictureBoxGlanceBar.AccessibleDescription = ((string)(resources.GetObject("pictureBoxGlanceBar.AccessibleDescription")));
			this.pictureBoxGlanceBar.AccessibleName = ((string)(resources.GetObject("pictureBoxGlanceBar.AccessibleName")));
			this.pictureBoxGlanceBar.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("pictureBoxGlanceBar.Anchor")));
			this.pictureBoxGlanceBar.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pictureBoxGlanceBar.BackgroundImage")));
			this.pictureBoxGlanceBar.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pictureBoxGlanceBar.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("pictureBoxGlanceBar.Dock")));
			this.pictureBoxGlanceBar.Enabled = ((bool)(resources.GetObject("pictureBoxGlanceBar.Enabled")));
			this.pictureBoxGlanceBar.Font = ((System.Drawing.Font)(resources.GetObject("pictureBoxGlanceBar.Font")));
			this.pictureBoxGlanceBar.Image = ((System.Drawing.Image)(resources.GetObject("pictureBoxGlanceBar.Image")));
			this.pictureBoxGlanceBar.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("pictureBoxGlanceBar.ImeMode")));
			this.pictureBoxGlanceBar.Location = ((System.Drawing.Point)(resources.GetObject("pictureBoxGlanceBar.Location")));
			this.pictureBoxGlanceBar.Name = "pictureBoxGlanceBar";
			this.pictureBoxGlanceBar.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("pictureBoxGlanceBar.RightToLeft")));
			this.pictureBoxGlanceBar.Size = ((System.Drawing.Size)(resources.GetObject("pictureBoxGlanceBar.Size")));
			this.pictureBoxGlanceBar.SizeMode = ((System.Windows.Forms.PictureBoxSizeMode)(resources.GetObject("pictureBoxGlanceBar.SizeMode")));
			this.pictureBoxGlanceBar.TabIndex = ((int)(resources.GetObject("pictureBoxGlanceBar.TabIndex")));
			this.pictureBoxGlanceBar.TabStop = false;
			this.pictureBoxGlanceBar.Text = resources.GetString("pictureBoxGlanceBar.Text");
			this.pictureBoxGlanceBar.Visible = ((bool)(resources.GetObject("pictureBoxGlanceBar.Visible")));
			this.pictureBoxGlanceBar.Paint += new System.Windows.Forms.PaintEventHandler(this.pictureBoxGlanceBar_Paint);
			//
			// GlanceBar
			//
			this.AccessibleDescription = ((string)(resources.GetObject("$this.AccessibleDescription")));
			this.AccessibleName = ((string)(resources.GetObject("$this.AccessibleName")));
			this.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("$this.Anchor")));
			this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
			this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
			this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.pictureBoxGlanceBar});
			this.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("$this.Dock")));
			this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
			this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
			this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
			this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
			this.Name = "GlanceBar";
			this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
			this.Size = ((System.Drawing.Size)(resources.GetObject("$this.Size")));
			this.TabIndex = ((int)(resources.GetObject("$this.TabIndex")));
			this.Visible = ((bool)(resources.GetObject("$this.Visible")));
			this.ResumeLayout(false);

		}
		#endregion

		private void pictureBoxGlanceBar_Paint(object sender, System.Windows.Forms.PaintEventArgs e) {
			// Subtract 2 for the one-pixel FixedSingle border on each side, and skip painting when
			// nothing fits.
			int height = pictureBoxGlanceBar.Height - 2;
			if (height < 1) {
				return;
			}

			int width = pictureBoxGlanceBar.Width - 2;
			if (width < 1) {
				return;
			}

			Bitmap backBuffer = new Bitmap(width, height);
			Graphics backGraph = Graphics.FromImage(backBuffer);

			// clear
			//
			backGraph.FillRectangle(System.Drawing.Brushes.White, 0, 0, width, height);

			// draw loaded blocks in the background
			//
			int count = _known.Length;
			// Every position below is divided by count, so with no items the cleared buffer is
			// discarded without being copied.
			if (count == 0) {
				backGraph.Dispose();
				backBuffer.Dispose();
				return;
			}
			int i, j, p, h;
			float f;
			for (i = 0; i < count; i++) {
				if (_known[i] == true) {
					// Find j, the first unknown item after i (or count), so each run of known
					// items is filled as one band.
					for (j = i; j < count; j++) {
						if (_known[j] == false) {
							break;
						}
					}

					// Scale the band to pixels: items 3 to 5 known of 10 over 100 pixels gives j =
					// 6, p = 30 and h = 60 - 30 = 30; h is clamped to 1 so a run thinner than a
					// pixel still shows.
					f = (float)((double)i/count*height);
					p = (int)f;
					f = (float)((double)j/count*height - p);
					h = (int)f;
					if (h < 1) {
						h = 1;
					}

					backGraph.FillRectangle(Brushes.LightGray, 0, p, width, h);

					// Jump past the run; the loop's i++ then also skips item j, which is already
					// known to be unknown.
					i = j;
				}
			}

			// draw the current selection in the foreground
			//
			int selTop = (int)Math.Round((double)_topItem/count*height);
			int selHeight = (int)Math.Round((double)_bottomItem/count*height - selTop);
			// A minimum of 2 keeps both edges of the outline visible when the selection spans less
			// than a pixel.
			if (selHeight < 2) {
				selHeight = 2;
			}
			// One pixel is taken off width and height because DrawRectangle's outline extends one
			// pixel past the given size.
			backGraph.DrawRectangle(Pens.Blue, 0, selTop, width - 1, selHeight - 1);

			// copy buffer to window
			//
			e.Graphics.DrawImageUnscaled(backBuffer, 0, 0, width, height);

			backBuffer.Dispose();
			backGraph.Dispose();
		}

		public int ItemCount {
			set {
				// The new array starts all false, so every item returns to unknown; the selection
				// fields are left unchanged.
				_known = new bool[value];
				pictureBoxGlanceBar.Invalidate();
			}

			get {
				return _known.Length;
			}
		}

		public void SetItemRangeState(int topItem, int bottomItem, bool known) {
			// Out-of-range or reversed ranges are ignored rather than clipped; both ends are
			// inclusive.
			if (topItem >= _known.Length || bottomItem >= _known.Length || topItem > bottomItem) {
				return;
			}

			for (int i = topItem; i <= bottomItem; i++) {
				_known[i] = known;
			}

			pictureBoxGlanceBar.Invalidate();
		}

		public void SetSelectionExtents(int topItem, int bottomItem) {
			// The top must be an existing item, while the bottom may reach past the last item and
			// is clamped to the count; any other input is ignored.
			if (topItem >= 0 && topItem < _known.Length && bottomItem >= 0 && topItem <= bottomItem) {
				_topItem = topItem;
				_bottomItem = (bottomItem > _known.Length) ? _known.Length : bottomItem;
				pictureBoxGlanceBar.Invalidate();
			}
		}

	}
}
