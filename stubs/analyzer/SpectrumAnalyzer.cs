// Stand-in for the spectrum analyzer (a device, not to be had here) that DraviRen.viFsq drives
// with SCPI over TCP. It listens on 127.0.0.1, keeps the settings it is sent and measures, from
// them, one CW tone over a noise floor:
//
//     mono AnalyzerStandIn.exe [port [tone-MHz [tone-dBm]]]      (5025, 1000 MHz, -20 dBm)
//
// Commands on a line are split at ';'. Header nodes match in their short or long form, in any
// case. An unknown command or parameter sets the command-error bit (32) of the event status
// register; a query that cannot be answered sets the execution-error bit (16) and gets no reply.
// *ESR? answers the register and clears it. Sweeps end before the next command is read, so *WAI
// has nothing to wait for.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace StandIn
{
	public class SpectrumAnalyzer
	{
		const int Points = 625;
		/// <summary>
		/// How far over the reference level a level still reads true; above it the IF clips.
		/// </summary>
		const double Headroom = 10;
		static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
		/// <summary>
		/// The header nodes known; the capitals are the short form.
		/// </summary>
		static readonly string[] Nodes = { "CALibration", "AUTO", "DISPlay", "WINDow", "TRACe", "Y", "RLEVel",
			"POWer", "ATTenuation", "SENSe", "FREQuency", "CENTer", "SPAN", "BANDwidth", "RESolution", "VIDeo",
			"INITiate", "CONTinuous", "IMMediate", "CALCulate", "MARKer", "STATe", "X", "MAXimum", "FUNCtion",
			"INSTrument", "SELect", "FORMat", "BORDer", "DATA", "MMEMory", "STORe", "SCReen", "DELete" };
		static readonly Dictionary<string, string[]> Choices = new Dictionary<string, string[]> {
			{ "INST:SEL", new[] { "SA", "PNOISE" } }, { "CALC:MARK:FUNC", new[] { "OFF", "NOISe" } },
			{ "FORM:BORD", new[] { "NORMal", "SWAPped" } }, { "FORM:DATA", new[] { "ASCii", "REAL,32" } } };
		static readonly Regex NumberWithUnit = new Regex(@"^([-+]?[0-9.]+(?:E[-+]?[0-9]+)?)\s*(HZ|KHZ|MHZ|GHZ|DB|DBM)?$",
			RegexOptions.IgnoreCase);

		readonly double toneHz, toneDbm;
		/// <summary>
		/// Settings: numbers (Hz, dB, dBm), switches, and words of Choices (short form).
		/// </summary>
		readonly Dictionary<string, double> numbers = new Dictionary<string, double> {
			{ "DISP:WIND:TRAC:Y:RLEV", 0 }, { "POW:ATT", 10 }, { "SENS:FREQ:CENT", 1e9 }, { "SENS:FREQ:SPAN", 1e6 },
			{ "SENS:BAND:RES", 1e5 }, { "SENS:BAND:VID", 1e5 }, { "CALC:MARK:X", 1e9 } };
		readonly Dictionary<string, bool> switches = new Dictionary<string, bool> {
			{ "CAL:AUTO", true }, { "POW:ATT:AUTO", true }, { "INIT:CONT", true }, { "CALC:MARK:STAT", false } };
		readonly Dictionary<string, string> words = new Dictionary<string, string> {
			{ "INST:SEL", "SA" }, { "CALC:MARK:FUNC", "OFF" }, { "FORM:BORD", "NORM" }, { "FORM:DATA", "ASC" } };
		readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
		readonly float[] trace = new float[Points];
		int esr;
		TcpListener listener;
		TcpClient client;

		public SpectrumAnalyzer(double toneHz, double toneDbm)
		{
			this.toneHz = toneHz;
			this.toneDbm = toneDbm;
			Sweep();
		}

		/// <summary>
		/// Names of the files stored on the analyzer.
		/// </summary>
		public ICollection<string> Files
		{
			get { return files.Keys; }
		}

		static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0], Inv) : 5025;
			double mhz = args.Length > 1 ? double.Parse(args[1], Inv) : 1000;
			double dbm = args.Length > 2 ? double.Parse(args[2], Inv) : -20;
			port = new SpectrumAnalyzer(mhz * 1e6, dbm).Start(port);
			Console.WriteLine("Spectrum analyzer stand-in on 127.0.0.1:{0}: tone at {1} MHz, {2} dBm",
				port, mhz.ToString(Inv), dbm.ToString(Inv));
			Thread.Sleep(Timeout.Infinite);
		}

		/// <summary>
		/// Listens on 127.0.0.1 at the port (a free one for 0), serving one client at a time on a
		/// background thread. Returns the port.
		/// </summary>
		public int Start(int port)
		{
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			new Thread(Run) { IsBackground = true }.Start();
			return ((IPEndPoint)listener.LocalEndpoint).Port;
		}

		/// <summary>
		/// Goes away: stops listening and drops the client.
		/// </summary>
		public void Stop()
		{
			listener.Stop();
			TcpClient c = client;
			if (c == null) return;
			try {
				c.Client.Shutdown(SocketShutdown.Both);
			} catch (Exception e) when (e is SocketException || e is ObjectDisposedException) {
			}
			c.Close();
		}

		void Run()
		{
			try {
				while (true) {
					using (client = listener.AcceptTcpClient())
						Serve(client.GetStream());
				}
			} catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException) {
				// stopped
			}
		}

		void Serve(NetworkStream stream)
		{
			StreamReader reader = new StreamReader(stream, Encoding.ASCII);
			try {
				string line;
				while ((line = reader.ReadLine()) != null) {
					List<byte> reply = new List<byte>();
					foreach (string command in line.Split(';')) {
						byte[] answer = Execute(command.Trim());
						if (answer == null) continue;
						if (reply.Count > 0) reply.Add((byte)';');
						reply.AddRange(answer);
					}
					if (reply.Count == 0) continue;
					reply.Add((byte)'\n');
					stream.Write(reply.ToArray(), 0, reply.Count);
				}
			} catch (Exception e) when (e is IOException || e is ObjectDisposedException) {
				// the client has gone
			}
		}

		/// <summary>
		/// Runs one command; returns the reply of a query, null when there is none.
		/// </summary>
		byte[] Execute(string command)
		{
			if (command.Length == 0) return null;
			int space = command.IndexOfAny(new[] { ' ', '\t' });
			string header = space < 0 ? command : command.Substring(0, space);
			string arg = space < 0 ? string.Empty : command.Substring(space).Trim();
			bool query = header.EndsWith("?");
			string key = Key(header.TrimEnd('?'));
			byte[] reply = null;
			if (key == null || !Do(key, query, arg, ref reply)) esr |= 32;
			return reply;
		}

		/// <summary>
		/// The header in short form, suffix 1 left out ("CALC:MARK:X" for "CALCulate:MARKer1:X");
		/// null when unknown.
		/// </summary>
		static string Key(string header)
		{
			if (header.StartsWith("*")) return header.ToUpperInvariant();
			List<string> key = new List<string>();
			foreach (string node in header.TrimStart(':').Split(':')) {
				string name = node.TrimEnd("0123456789".ToCharArray());
				string suffix = node.Substring(name.Length);
				string known = Nodes.FirstOrDefault(n => Is(name, n));
				if (known == null || (suffix != string.Empty && suffix != "1")) return null;
				key.Add(Short(known));
			}
			return string.Join(":", key);
		}

		static string Short(string mnemonic)
		{
			return new string(mnemonic.Where(c => !char.IsLower(c)).ToArray());
		}

		static bool Is(string word, string mnemonic)
		{
			word = word.ToUpperInvariant();
			return word == Short(mnemonic) || word == mnemonic.ToUpperInvariant();
		}

		/// <summary>
		/// Carries out a known header; false on a command error.
		/// </summary>
		bool Do(string key, bool query, string arg, ref byte[] reply)
		{
			string name;
			switch (key + (query ? "?" : string.Empty)) {
			case "*WAI":
				return arg.Length == 0;
			case "*ESR?":
				reply = Text(esr);
				esr = 0;
				return arg.Length == 0;
			case "INIT:IMM":
				Sweep();
				return arg.Length == 0;
			case "INIT:CONT":
				// A sweep under way when continuous sweeping is switched off still ends.
				if (switches[key]) Sweep();
				break;
			case "POW:ATT?":
				reply = Text(Attenuation());
				return arg.Length == 0;
			case "CALC:MARK:MAX":
				float[] t = Trace();
				numbers["CALC:MARK:X"] = Frequency(Array.IndexOf(t, t.Max()));
				switches["CALC:MARK:STAT"] = true;
				return arg.Length == 0;
			case "CALC:MARK:Y?":
				if (!switches["CALC:MARK:STAT"]) esr |= 16;
				else if (words["CALC:MARK:FUNC"] == "NOIS")
					reply = Text((float)(Trace()[Index(numbers["CALC:MARK:X"])] - 10 * Math.Log10(numbers["SENS:BAND:RES"])));
				else
					reply = Text(Trace()[Index(numbers["CALC:MARK:X"])]);
				return arg.Length == 0;
			case "TRAC:DATA?":
				if (!Is(arg, "TRACe1")) return false;
				reply = TraceData();
				return true;
			case "MMEM:STOR:SCR":
				if ((name = Unquote(arg)) == null) return false;
				files[name] = Image(Trace());
				return true;
			case "MMEM:DATA?":
				if ((name = Unquote(arg)) == null) return false;
				if (files.ContainsKey(name)) reply = Block(files[name]);
				else esr |= 16;
				return true;
			case "MMEM:DEL":
				if ((name = Unquote(arg)) == null) return false;
				if (!files.Remove(name)) esr |= 16;
				return true;
			}
			if (!Setting(key, query, arg, ref reply)) return false;
			// A value set by hand ends the automatic one; a marker set somewhere is on.
			if (!query && key == "POW:ATT") switches["POW:ATT:AUTO"] = false;
			if (!query && key == "CALC:MARK:X") switches["CALC:MARK:STAT"] = true;
			return true;
		}

		/// <summary>
		/// Sets a setting, or answers it to a query; false on a command error.
		/// </summary>
		bool Setting(string key, bool query, string arg, ref byte[] reply)
		{
			if (query && arg.Length > 0) return false;
			string[] choices;
			if (numbers.ContainsKey(key)) {
				if (query) {
					reply = Text(numbers[key]);
					return true;
				}
				Match m = NumberWithUnit.Match(arg);
				double value;
				if (!m.Success || !double.TryParse(m.Groups[1].Value, NumberStyles.Float, Inv, out value)) return false;
				switch (m.Groups[2].Value.ToUpperInvariant()) {
				case "KHZ": value *= 1e3; break;
				case "MHZ": value *= 1e6; break;
				case "GHZ": value *= 1e9; break;
				}
				numbers[key] = value;
			} else if (switches.ContainsKey(key)) {
				if (query) {
					reply = Text(switches[key] ? 1 : 0);
					return true;
				}
				string a = arg.ToUpperInvariant();
				if (a != "ON" && a != "1" && a != "OFF" && a != "0") return false;
				switches[key] = a == "ON" || a == "1";
			} else if (Choices.TryGetValue(key, out choices)) {
				if (query) {
					reply = Encoding.ASCII.GetBytes(words[key]);
					return true;
				}
				string choice = choices.FirstOrDefault(c => Is(arg, c));
				if (choice == null) return false;
				words[key] = Short(choice);
			} else
				return false;
			return true;
		}

		double Attenuation()
		{
			if (!switches["POW:ATT:AUTO"]) return numbers["POW:ATT"];
			// Automatic: 10 dB over the reference level in 5 dB steps, from 10 to 70 dB.
			double att = 5 * Math.Ceiling((numbers["DISP:WIND:TRAC:Y:RLEV"] + 10) / 5);
			return Math.Max(10, Math.Min(70, att));
		}

		double Frequency(int point)
		{
			return numbers["SENS:FREQ:CENT"] + numbers["SENS:FREQ:SPAN"] * ((double)point / (Points - 1) - 0.5);
		}

		int Index(double frequency)
		{
			double span = numbers["SENS:FREQ:SPAN"];
			if (span == 0) return Points / 2;
			double point = (frequency - numbers["SENS:FREQ:CENT"]) / span * (Points - 1) + (Points - 1) / 2.0;
			return (int)Math.Max(0, Math.Min(Points - 1, Math.Round(point)));
		}

		/// <summary>
		/// One sweep: the tone through a Gaussian RBW filter (3 dB down at RBW/2) over the noise,
		/// whose density is -165 dBm/Hz plus the attenuation.
		/// </summary>
		void Sweep()
		{
			double rbw = numbers["SENS:BAND:RES"];
			double noise = -165 + Attenuation() + 10 * Math.Log10(rbw);
			double top = numbers["DISP:WIND:TRAC:Y:RLEV"] + Headroom;
			for (int i = 0; i < Points; i++) {
				double d = 2 * (Frequency(i) - toneHz) / rbw;
				double level = 10 * Math.Log10(Math.Pow(10, (toneDbm - 3.01 * d * d) / 10) + Math.Pow(10, noise / 10));
				trace[i] = (float)Math.Min(level, top);
			}
		}

		/// <summary>
		/// The trace: swept again first while sweeping continuously.
		/// </summary>
		float[] Trace()
		{
			if (switches["INIT:CONT"]) Sweep();
			return trace;
		}

		byte[] TraceData()
		{
			float[] t = Trace();
			if (words["FORM:DATA"] == "ASC")
				return Encoding.ASCII.GetBytes(string.Join(",", t.Select(v => v.ToString("R", Inv))));
			byte[] data = new byte[4 * Points];
			for (int i = 0; i < Points; i++) {
				BitConverter.GetBytes(t[i]).CopyTo(data, 4 * i);
				if (BitConverter.IsLittleEndian != (words["FORM:BORD"] == "SWAP")) Array.Reverse(data, 4 * i, 4);
			}
			return Block(data);
		}

		/// <summary>
		/// The screen as a 24-bit BMP: the trace drawn as yellow bars, 5 points a column, from the
		/// reference level down 100 dB at 2 dB a row.
		/// </summary>
		byte[] Image(float[] t)
		{
			const int Width = Points / 5, Height = 50, Row = (3 * Width + 3) & ~3;
			double bottom = numbers["DISP:WIND:TRAC:Y:RLEV"] - 100;
			MemoryStream stream = new MemoryStream();
			BinaryWriter w = new BinaryWriter(stream);
			w.Write(Encoding.ASCII.GetBytes("BM"));
			foreach (int v in new[] { 54 + Row * Height, 0, 54, 40, Width, Height, 1 + (24 << 16), 0, Row * Height, 2835, 2835, 0, 0 })
				w.Write(v);
			for (int y = 0; y < Height; y++) {
				for (int x = 0; x < Width; x++) {
					bool lit = t.Skip(5 * x).Take(5).Max() >= bottom + 2 * y;
					w.Write(lit ? new byte[] { 0, 255, 255 } : new byte[3]);
				}
				w.Write(new byte[Row - 3 * Width]);
			}
			return stream.ToArray();
		}

		static string Unquote(string arg)
		{
			if (arg.Length < 3 || (arg[0] != '\'' && arg[0] != '"') || arg[arg.Length - 1] != arg[0]) return null;
			return arg.Substring(1, arg.Length - 2);
		}

		static byte[] Text(double value)
		{
			return Encoding.ASCII.GetBytes(value.ToString("R", Inv));
		}

		static byte[] Text(float value)
		{
			return Encoding.ASCII.GetBytes(value.ToString("R", Inv));
		}

		static byte[] Block(byte[] data)
		{
			string length = data.Length.ToString(Inv);
			byte[] header = Encoding.ASCII.GetBytes("#" + length.Length + length);
			return header.Concat(data).ToArray();
		}
	}
}
