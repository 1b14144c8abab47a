/*
 * Holds a file name, an address and a page count, starting empty or zero.
 */
namespace RalvaVex
{
	public class Wfm
	{
		public string WfmFileName = string.Empty;
		public uint Address = 0;
		public uint filepages = 0;

		public Wfm() {}
	}
}
