// Example of viFsq (DraviRen/viFsq.cs): sets the spectrum analyzer at host:port up around
// a tone at the centre frequency and prints what it measures.
//
//     mono AnalyzerExample.exe host:port [centre-MHz]      (centre 1000 MHz when left out)
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using DraviRen;

namespace AnalyzerExample
{
	static class Program
	{
		static int Main(string[] args)
		{
			if (args.Length < 1) {
				Console.WriteLine("usage: AnalyzerExample host:port [centre-MHz]");
				return 2;
			}
			double centre = args.Length > 1 ? double.Parse(args[1], CultureInfo.InvariantCulture) : 1000;
			viFsq fsq = new viFsq();
			if (fsq.instr.Open(args[0]) < 0) {
				Console.WriteLine("cannot connect to " + args[0]);
				return 1;
			}
			fsq.ModeSpectrum();
			fsq.SetRefer(fsq.Refer);
			fsq.SetAtt("auto");
			fsq.SetFrequency(centre);
			fsq.SetSpan(10000000);
			fsq.SetRbw(10000);
			fsq.SetVbw(10000);
			fsq.TrigOff();

			string att;
			fsq.QueryAtt(out att);
			Console.WriteLine("attenuation: " + att);
			// Moves the reference level to the peak, so the readings below are not clipped.
			double peak = fsq.GetMarker();
			Console.WriteLine("peak: {0} dBm, reference level now {1} dBm", peak, fsq.Refer);
			fsq.Average = 4;
			double y;
			fsq.GetMarker(out y);
			Console.WriteLine("peak, average of 4: {0} dBm", y);
			fsq.SetMarker(centre + 2);
			fsq.MarkerNoise();
			decimal noise;
			fsq.GetMarkerFunction(out noise);
			fsq.MarkerNormal();
			Console.WriteLine("noise 2 MHz above the centre: {0} dBm/Hz", noise);
			decimal[] trace;
			if (fsq.GetTrace32(out trace) < 0) return 1;
			Console.WriteLine("trace: {0} points, maximum {1} dBm", trace.Length, trace.Max());
			Stream image;
			if (fsq.GetImage("example.bmp", out image) < 0) return 1;
			Console.WriteLine("screen image: {0} bytes", image.Length);
			return 0;
		}
	}
}
