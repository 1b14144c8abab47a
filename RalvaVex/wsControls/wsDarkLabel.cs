/*
 * Label whose only change is a dark gray (32, 32, 32) default background.
 */
namespace RalvaVex.wsControls
{
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;

	[ToolboxItem(true), ToolboxBitmap(typeof(Label))]
	public class wsDarkLabel : Label
	{
		public wsDarkLabel() {
			this.BackColor = Color.FromArgb(32, 32, 32);
		}
	}
}
