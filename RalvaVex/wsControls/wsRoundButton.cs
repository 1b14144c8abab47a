/*
 * Circular button that draws the Lab text centred. Normally it shows a ForeColor ring and text.
 * While hovered it shows a filled ForeColor disk with the text in BackColor. rect is the client
 * area inset by 1 pixel on each side, recomputed on every size change so the circle stays inside
 * the bounds. Hover and leave flip ShowOuter and repaint at once. OnDraw is virtual, so subclasses
 * can replace the drawing.
 */
namespace RalvaVex.wsControls
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;

	[ToolboxItem(true), ToolboxBitmap(typeof(Button))]
	public class wsRoundButton : UserControl
	{
		private Rectangle rect;
		private BufferedGraphicsContext bgc;
		private BufferedGraphics bg;

		private bool ShowOuter = false;

		public wsRoundButton() {
			this.DoubleBuffered = true;
			this.ResizeRedraw = true;
			Lab = "x";
			this.Size = new System.Drawing.Size(15, 15);
			this.BackColor = Color.FromArgb(64, 64, 64);
			this.ForeColor = Color.Wheat;
			// The Size set above changes before the SizeChanged handler is subscribed, so rect is
			// computed here directly.
			rect = this.ClientRectangle;
			rect.Inflate(-1, -1);
			this.MouseHover += RoundButton_MouseHover;
			this.MouseLeave += RoundButton_MouseLeave;
			this.SizeChanged += RoundButton_SizeChanged;
		}

		public virtual void RoundButton_MouseHover(object sender, EventArgs e) {
			ShowOuter = true;
			this.Refresh();
		}

		public virtual void RoundButton_MouseLeave(object sender, EventArgs e) {
			ShowOuter = false;
			this.Refresh();
		}
		public string Lab { get; set; }

		private void RoundButton_SizeChanged(object sender, EventArgs e) {
			rect = this.ClientRectangle;
			rect.Inflate(-1, -1);
		}

		public virtual void OnDraw(Graphics g) {
			g.Clear(this.BackColor);
			SizeF mSize = g.MeasureString(Lab, this.Font);
			// The text is centred on the measured string size; for example, a 15-pixel-wide
			// control with 9-pixel-wide text puts it at x = 3.
			PointF pBegin = new PointF((this.Width - mSize.Width) / 2, (this.Height - mSize.Height) / 2);
			if (ShowOuter) {
				SolidBrush fill = new SolidBrush(this.ForeColor);
				SolidBrush text = new SolidBrush(this.BackColor);
				// A pie from 0 to 360 degrees fills the whole ellipse inside rect.
				g.FillPie(fill, rect, 0, 360);
				g.DrawString(Lab, this.Font, text, pBegin);
				fill.Dispose();
				text.Dispose();
			} else {
				Pen pen = new Pen(this.ForeColor, 1f);
				SolidBrush text = new SolidBrush(this.ForeColor);
				g.DrawString(Lab, this.Font, text, pBegin);
				g.DrawEllipse(pen, rect);
				pen.Dispose();
				text.Dispose();
			}
		}

		protected override void OnPaint(PaintEventArgs e) {
			// Each paint allocates a new buffer the size of the client area, draws into it, and
			// disposes it once rendered.
			bgc = BufferedGraphicsManager.Current;
			bg = bgc.Allocate(e.Graphics, new Rectangle(0, 0, this.ClientSize.Width, this.ClientSize.Height));
			OnDraw(bg.Graphics);
			bg.Render(e.Graphics);
			bg.Dispose();
		}
	}
}
