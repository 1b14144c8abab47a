/*
 * Borderless panel with a dark gray (32, 32, 32) background and a default size of 300 by 75
 * pixels.
 */
namespace RalvaVex.wsControls
{
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;

	[ToolboxItem(true), ToolboxBitmap(typeof(Panel))]
	public class wsDarkPanel : Panel
	{
		public wsDarkPanel() {
			BorderStyle = BorderStyle.None;
			this.BackColor = Color.FromArgb(32, 32, 32);
			this.Size = new Size(300, 75);
		}
	}
}
