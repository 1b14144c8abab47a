/*
 * Runs the AWG player window as the application's main form.
 */
using System;
using System.Windows.Forms;

namespace DraviRen
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.Run(new Form_AWG_Player());
		}
	}
}
