using System.Windows.Forms;
using RalvaVex;
using RalvaVex.Forms;

namespace DraviRen
{
	/// <summary>
	/// Production window, shown modeless beside Form_AWG_Player and handed its device.
	/// </summary>
	public class Form_Production : GrayForm
	{
		public Usb3Device device;

		public Form_Production()
		{
			Text = "Production";
			// The caller places it beside the main window.
			StartPosition = FormStartPosition.Manual;
		}

		/// <summary>
		/// True while the window is on screen.
		/// </summary>
		public bool IsShown
		{
			get { return Visible; }
		}
	}
}
