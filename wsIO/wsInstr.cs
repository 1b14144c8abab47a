namespace wsIO
{
	using System;
	using System.Globalization;

	/// <summary>
	/// Base of the instrument drivers: the connection to one instrument, and the common queries.
	/// </summary>
	public class wsInstr
	{
		public wsTcpip instr;

		public wsInstr() {
			instr = new wsTcpip();
		}

		/// <summary>
		/// Status of the last call on instr: negative on failure.
		/// </summary>
		public int ErrorCode {
			get { return instr.ErrorCode; }
		}

		/// <summary>
		/// Reads (and so clears) the event status register: its value, or the negative status.
		/// </summary>
		public int ESR() {
			string reply = string.Empty;
			if (instr.Read("*ESR?", ref reply) < 0) return ErrorCode;
			return int.Parse(reply.Trim(), CultureInfo.InvariantCulture);
		}
	}
}
