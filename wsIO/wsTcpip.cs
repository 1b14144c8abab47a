namespace wsIO
{
	using System;
	using System.IO;
	using System.Net.Sockets;
	using System.Text;

	/// <summary>
	/// SCPI over a raw TCP socket. Every call returns a status, also kept in ErrorCode: 0 or more
	/// on success, negative on failure.
	/// </summary>
	public class wsTcpip
	{
		const int DefaultPort = 5025;
		const int Failed = -1;
		const int TimedOut = -2;
		/// <summary>
		/// How long a read waits for the instrument, in milliseconds.
		/// </summary>
		const int ReadTimeout = 5000;

		public int ErrorCode = Failed;
		private Socket socket;
		private byte[] rx = new byte[8192];
		private int rxPos = 0;
		private int rxLen = 0;

		/// <summary>
		/// Connects to "host:port"; the port is 5025 when left out.
		/// </summary>
		public int Open(string address) {
			Close();
			string[] parts = address.Split(':');
			int port = parts.Length > 1 ? int.Parse(parts[1]) : DefaultPort;
			try {
				TcpClient client = new TcpClient(parts[0], port);
				client.NoDelay = true;
				socket = client.Client;
				return ErrorCode = 0;
			} catch (SocketException) {
				return ErrorCode = Failed;
			}
		}

		public void Close() {
			if (socket != null) socket.Close();
			socket = null;
			rxPos = rxLen = 0;
		}

		/// <summary>
		/// Sends the command and "\n".
		/// </summary>
		public int Write(string command) {
			if (socket == null) return ErrorCode = Failed;
			try {
				socket.Send(Encoding.ASCII.GetBytes(command + "\n"));
				return ErrorCode = 0;
			} catch (Exception e) when (e is SocketException || e is ObjectDisposedException) {
				return ErrorCode = Failed;
			}
		}

		/// <summary>
		/// Sends the query, then reads its reply.
		/// </summary>
		public int Read(string query, ref string reply) {
			if (Write(query) < 0) return ErrorCode;
			return Read(ref reply);
		}

		/// <summary>
		/// Reads one line, its "\n" kept. The reply is left as it was when none comes.
		/// </summary>
		public int Read(ref string reply) {
			StringBuilder line = new StringBuilder();
			int b;
			do {
				b = ReadByte();
				if (b < 0) return ErrorCode = b;
				line.Append((char)b);
			} while (b != '\n');
			reply = line.ToString();
			return ErrorCode = 0;
		}

		/// <summary>
		/// Reads a block of little-endian 32-bit floats.
		/// </summary>
		public int GetEsaTrace32(ref decimal[] data) {
			return GetEsaTrace32(ref data, 0m);
		}

		/// <summary>
		/// Reads a block of little-endian 32-bit floats, adding offset to each.
		/// </summary>
		public int GetEsaTrace32(ref decimal[] data, decimal offset) {
			byte[] block = null;
			if (ReadBlock(ref block) < 0) return ErrorCode;
			data = new decimal[block.Length / 4];
			for (int i = 0; i < data.Length; i++)
				data[i] = (decimal)BitConverter.ToSingle(block, 4 * i) + offset;
			return ErrorCode;
		}

		/// <summary>
		/// Reads a block into a stream at position 0.
		/// </summary>
		public int GetImageStream(ref Stream stream) {
			byte[] block = null;
			if (ReadBlock(ref block) < 0) return ErrorCode;
			stream = new MemoryStream(block);
			return ErrorCode;
		}

		/// <summary>
		/// Reads an IEEE 488.2 definite-length block: '#', the digit count n, n digits of byte
		/// count, the bytes, then "\n".
		/// </summary>
		private int ReadBlock(ref byte[] block) {
			int b;
			do {
				b = ReadByte();
				if (b < 0) return ErrorCode = b;
			} while (b != '#');
			b = ReadByte();
			if (b < '1' || b > '9') return ErrorCode = b < 0 ? b : Failed;
			int count = 0;
			for (int n = b - '0'; n > 0; n--) {
				b = ReadByte();
				if (b < '0' || b > '9') return ErrorCode = b < 0 ? b : Failed;
				count = count * 10 + b - '0';
			}
			byte[] data = new byte[count];
			for (int i = 0; i < count; i++) {
				b = ReadByte();
				if (b < 0) return ErrorCode = b;
				data[i] = (byte)b;
			}
			if ((b = ReadByte()) != '\n') return ErrorCode = b < 0 ? b : Failed;
			block = data;
			return ErrorCode = 0;
		}

		/// <summary>
		/// The next received byte, TimedOut when none comes in time, Failed when the link is gone.
		/// </summary>
		private int ReadByte() {
			if (rxPos == rxLen) {
				if (socket == null) return Failed;
				try {
					if (!socket.Poll(ReadTimeout * 1000, SelectMode.SelectRead)) return TimedOut;
					rxLen = socket.Receive(rx);
				} catch (Exception e) when (e is SocketException || e is ObjectDisposedException) {
					rxLen = 0;
				}
				rxPos = 0;
				if (rxLen == 0) return Failed;
			}
			return rx[rxPos++];
		}
	}
}
