/*
 * Round close glyph with a hover highlight. Each paint clips the control to an ellipse filling its
 * client area, then clears it to translucent red while hovered or to BackColor otherwise. It draws
 * an X in ForeColor and a 2-pixel BackColor ring over the edge. Hover and leave flip ShowOuter and
 * call Refresh, so the change shows at once. Drawing goes into a buffer that is allocated and
 * disposed on each paint.
 */
namespace RalvaVex.Forms
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Windows.Forms;

	[ToolboxItem(true), ToolboxBitmap(typeof(Button))]
	public class wsSystemClose : UserControl
	{
		private BufferedGraphicsContext bgc;
		private BufferedGraphics bg;

		private bool ShowOuter = false;

		public wsSystemClose() {
			this.DoubleBuffered = true;
			this.ResizeRedraw = true;
			this.Size = new System.Drawing.Size(15, 15);
			this.BackColor = Color.FromArgb(64, 64, 64);
			this.ForeColor = Color.Wheat;
			this.MouseHover += SystemClose_MouseHover;
			this.MouseLeave += SystemClose_MouseLeave;
		}

		public virtual void SystemClose_MouseHover(object sender, EventArgs e) {
			ShowOuter = true;
			this.Refresh();
		}

		public virtual void SystemClose_MouseLeave(object sender, EventArgs e) {
			ShowOuter = false;
			this.Refresh();
		}

		public virtual void OnDraw(Graphics g) {
			GraphicsPath graphicsPath = new GraphicsPath();
			Rectangle rect = this.ClientRectangle;
			graphicsPath.AddEllipse(rect);
			// The old region is kept until the new one is assigned and is then disposed, so
			// repeated paints do not pile up Region objects.
			Region region = this.Region;
			this.Region = new Region(graphicsPath);
			if (region != null) region.Dispose();
			graphicsPath.Dispose();
			if (ShowOuter) {
				g.Clear(Color.FromArgb(128, Color.Red));
			} else
				g.Clear(this.BackColor);
			Pen pen = new Pen(this.ForeColor, 1f);
			// Both diagonals run corner to corner, and the elliptic region cuts them off where
			// they meet the circle.
			g.DrawLine(pen, 0, 0, this.Width, this.Height);
			g.DrawLine(pen, this.Width, 0, 0, this.Height);
			pen.Dispose();
			pen = new Pen(this.BackColor, 2f);
			g.DrawEllipse(pen, rect);
			pen.Dispose();
		}

		protected override void OnPaint(PaintEventArgs e) {
			bgc = BufferedGraphicsManager.Current;

			bg = bgc.Allocate(e.Graphics, new Rectangle(0, 0, this.ClientSize.Width, this.ClientSize.Height));

			OnDraw(bg.Graphics);

			bg.Render(e.Graphics);
			bg.Dispose();
		}
	}
}
