/*
 * Drives viFsq over its instr link against a SpectrumAnalyzer server on a free loopback port, with
 * the tone at 1000 MHz. Connect replaces any earlier server, and Dispose stops the last one. Query
 * reads raw replies to check settings, and Peak takes the trace maximum. Expected levels follow
 * from the server's model: noise reads -115 dBm in a 10 kHz RBW with 10 dB attenuation, and levels
 * clip 10 dB above the reference.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DraviRen;
using StandIn;
using Xunit;

namespace AwgPlayer.Tests
{
	/// <summary>
	/// viFsq through wsInstr against the analyzer stand-in (stubs/analyzer), started on a free
	/// loopback port with its tone at 1000 MHz. No path here may reach GetMarker()'s MessageBox.
	/// </summary>
	public class AnalyzerTests : IDisposable
	{
		SpectrumAnalyzer analyzer;

		/// <summary>
		/// Starts the stand-in with the tone at that level, and a viFsq showing it at the centre of
		/// a 10 MHz span: reference level 0, RBW 10 kHz, attenuation automatic, single sweeps.
		/// </summary>
		viFsq Connect(double toneDbm)
		{
			// Stopping the earlier server lets one test connect twice without leaving its listener
			// open.
			if (analyzer != null) analyzer.Stop();
			analyzer = new SpectrumAnalyzer(1000e6, toneDbm);
			viFsq fsq = new viFsq();
			// Start(0) binds a free port and returns it, so tests never clash over a fixed port.
			Assert.Equal(0, fsq.instr.Open("127.0.0.1:" + analyzer.Start(0)));
			fsq.SetRefer(0);
			fsq.SetFrequency(1000);
			fsq.SetSpan(10000000);
			fsq.SetRbw(10000);
			// From here the trace changes only when a sweep is triggered, which
			// TrigOnce_SweepsOnceInSingleSweepMode relies on.
			fsq.TrigOff();
			return fsq;
		}

		public void Dispose()
		{
			analyzer.Stop();
		}

		static string Query(viFsq fsq, string query)
		{
			string reply = null;
			Assert.Equal(0, fsq.instr.Read(query, ref reply));
			return reply.TrimEnd('\n');
		}

		static decimal Peak(viFsq fsq)
		{
			decimal[] trace;
			Assert.Equal(0, fsq.GetTrace32(out trace));
			return trace.Max();
		}

		[Fact]
		public void Settings_AreAllAcceptedAndKept()
		{
			viFsq fsq = Connect(-20);

			fsq.CalAuto(false);
			fsq.SetRefer(-30);
			fsq.SetVbw(30000);
			fsq.SetAtt("25");
			fsq.ModePhaseNoise();
			fsq.ModeSpectrum();
			fsq.MarkerNoise();
			fsq.MarkerNormal();
			fsq.SetMarker(1002);
			fsq.TrigCount();

			Assert.Equal(0, fsq.ESR());
			string[] queries = { "CAL:AUTO?", "DISP:WIND:TRAC:Y:RLEV?", "POW:ATT?", "SENS:FREQ:CENT?", "SENS:FREQ:SPAN?",
				"SENS:BAND:RES?", "SENS:BAND:VID?", "INIT:CONT?", "INST:SEL?", "CALC:MARK:FUNC?", "CALC:MARK:X?" };
			// Frequencies go in as MHz and come back as Hz (1002 becomes 1002000000), while span
			// and RBW go in as Hz. INST:SEL shows only the last mode set.
			Assert.Equal(new[] { "0", "-30", "25", "1000000000", "10000000", "10000", "30000", "1", "SA", "OFF", "1002000000" },
				queries.Select(q => Query(fsq, q)));
		}

		[Fact]
		public void NumbersAreSentAndReadWithAPoint_UnderACommaCulture()
		{
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			// A comma is this culture's decimal separator, and the server parses only a point, so
			// it would reject a number written with one.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try {
				viFsq fsq = Connect(-20.5);
				double y;
				Assert.Equal(0, fsq.GetMarker(out y));
				Assert.Equal(-20.5, y, 3);

				fsq.SetFrequency(1000.5);
				fsq.SetMarker(1002.25);
				Assert.Equal("1000500000", Query(fsq, "SENS:FREQ:CENT?"));
				Assert.Equal("1002250000", Query(fsq, "CALC:MARK:X?"));
			} finally {
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		[Fact]
		public void QueryAtt_ReadsAutoOrTheValue_AndSetAttNumberHonoursAttAuto()
		{
			viFsq fsq = Connect(-20);
			string att;

			Assert.Equal(0, fsq.QueryAtt(out att));
			Assert.Equal("Auto", att);
			// While attenuation is automatic, the numeric overload leaves it automatic, so the
			// reading stays Auto.
			fsq.SetAtt(30m);
			fsq.QueryAtt(out att);
			Assert.Equal("Auto", att);

			fsq.SetAtt("20");
			Assert.Equal(0, fsq.QueryAtt(out att));
			Assert.Equal("20", att);
			fsq.SetAtt(30m);
			fsq.QueryAtt(out att);
			Assert.Equal("30", att);

			fsq.SetAtt("Auto");
			fsq.QueryAtt(out att);
			Assert.Equal("Auto", att);
		}

		[Fact]
		public void TrigOnce_SweepsOnceInSingleSweepMode()
		{
			viFsq fsq = Connect(-20);

			fsq.SetFrequency(1100);
			Assert.Equal(-20m, Peak(fsq));
			Assert.Equal(0, fsq.TrigOnce());
			Assert.True(Peak(fsq) < -100);
		}

		[Fact]
		public void GetMarkerOut_AveragesThePeak()
		{
			viFsq fsq = Connect(-20);
			fsq.Average = 3;
			double y;

			Assert.Equal(0, fsq.GetMarker(out y));
			Assert.Equal(-20, y, 3);
		}

		[Fact]
		public void GetMarker_MovesTheReferenceLevelUpOrDownToThePeak()
		{
			// Above the reference level the reading clips 10 dB over it: 0 -> 20 -> 40 -> 60.
			viFsq fsq = Connect(45);
			Assert.Equal(45, fsq.GetMarker(), 3);
			Assert.Equal(60m, fsq.Refer);
			Assert.Equal("60", Query(fsq, "DISP:WIND:TRAC:Y:RLEV?"));

			// More than 50 dB under it: 0 -> -40 -> -80, then averaged.
			fsq = Connect(-95);
			fsq.Average = 2;
			// Precision 1 is used because at -80 the automatic attenuation stays 10 dB, so noise
			// of -115 dBm adds about 0.04 dB and -95 reads about -94.96.
			Assert.Equal(-95, fsq.GetMarker(), 1);
			Assert.Equal(-80m, fsq.Refer);
			Assert.Equal("-80", Query(fsq, "DISP:WIND:TRAC:Y:RLEV?"));
		}

		[Fact]
		public void GetMarkerFunction_ReadsTheNoiseDensityWhereTheMarkerIs()
		{
			viFsq fsq = Connect(-20);
			// SetMarker also turns the marker on, without which the server answers no marker
			// query. At 3 MHz off the tone with a 10 kHz RBW, only noise remains.
			fsq.SetMarker(1003);
			fsq.Average = 2;
			decimal level, density;

			Assert.Equal(0, fsq.GetMarkerFunction(out level));
			fsq.MarkerNoise();
			Assert.Equal(0, fsq.GetMarkerFunction(out density));

			Assert.True(level < -100);
			// The noise function subtracts 10·log10 of the 10 kHz RBW, which is 40 dB, so -115 dBm
			// becomes -155 dBm/Hz.
			Assert.Equal(level - 40, density);
		}

		[Fact]
		public void GetTrace32_ReadsTheTrace_WithAndWithoutAnOffset()
		{
			viFsq fsq = Connect(-20);
			decimal[] trace, shifted;

			Assert.Equal(0, fsq.GetTrace32(out trace));
			Assert.Equal(0, fsq.GetTrace32(out shifted, 5.5m));

			Assert.Equal(625, trace.Length);
			// Point 312 is the centre of the 625 points, where the tone sits. The noise there is
			// 95 dB lower, so the float reads exactly -20.
			Assert.Equal(-20m, trace[312]);
			Assert.Equal(-20m, trace.Max());
			Assert.Equal(trace.Select(v => v + 5.5m), shifted);
		}

		[Fact]
		public void GetImage_FetchesTheStoredScreenAndDeletesIt()
		{
			viFsq fsq = Connect(-20);
			Stream image;

			Assert.Equal(0, fsq.GetImage("screen.bmp", out image));

			byte[] bytes = ((MemoryStream)image).ToArray();
			Assert.Equal("BM", Encoding.ASCII.GetString(bytes, 0, 2));
			// Bytes 2 to 5 of a BMP hold the file size: 54 + 376 × 50 = 18854 for the 125-column,
			// 50-row image.
			Assert.Equal(bytes.Length, BitConverter.ToInt32(bytes, 2));
			Assert.Equal(0, fsq.ESR());
			Assert.Empty(analyzer.Files);
		}

		[Fact]
		public void Queries_ToAnAnalyzerThatHasGone_ReturnTheFailure()
		{
			viFsq fsq = Connect(-20);
			analyzer.Stop();
			string att;
			decimal[] trace;

			Assert.True(fsq.QueryAtt(out att) < 0);
			Assert.Equal("Error", att);
			Assert.True(fsq.GetTrace32(out trace) < 0);
			// Runs on a task with a 10-second wait, so a hang fails the test instead of stalling
			// it.
			Task<int> sweep = Task.Run(() => fsq.TrigOnce());
			Assert.True(sweep.Wait(10000));
			Assert.True(sweep.Result < 0);
		}
	}
}
