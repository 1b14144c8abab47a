/*
 * Checks RalvaVex data helpers on in-memory buffers. It covers SD_Page sums and where ApplySum16
 * puts its total, UsbDeviceProperty's reading of a 128-byte descriptor, and the three output forms
 * of the Usb3Device sine builders.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using RalvaVex;
using Xunit;

namespace AwgPlayer.Tests
{
	public class DeviceDataTests
	{
		[Fact]
		public void ApplySum16_PutsTheSumOfBytes0To495AtByte496()
		{
			SD_Page page = new SD_Page();
			for (int i = 0; i < 512; i++) page.Data[i] = 0xFF;
			Assert.Equal(496u * 255u, page.Sum(0, 495));
			Assert.Equal(2u * 255u, page.Sum(10, 11));

			page.ApplySum16();

			// With every byte 0xFF, bytes 0 to 495 sum to 496 × 255 = 126480, which is written as
			// a 32-bit value at 496. Bytes from 500 on stay untouched.
			Assert.Equal(496u * 255u, BitConverter.ToUInt32(page.Data, 496));
			Assert.True(page.Data.Skip(500).All(b => b == 0xFF));
			Assert.Equal(496u * 255u, page.Sum(0, 495));
		}

		[Fact]
		public void UpdateProperty_ReadsTheDescriptorFields()
		{
			byte[] descriptor = new byte[128];
			BitConverter.GetBytes((ushort)0x04B4).CopyTo(descriptor, 0);
			BitConverter.GetBytes((ushort)0x0102).CopyTo(descriptor, 2);
			// Strings start at byte 4 and are split by 0x03. The expected texts show the
			// manufacturer ending at '.', and the later separators becoming a newline and a
			// closing '#'.
			Encoding.ASCII.GetBytes("Maker.\u0003Generator\u0003Line two\u0003").CopyTo(descriptor, 4);
			UsbDeviceProperty property = new UsbDeviceProperty();

			Assert.True(property.UpdateProperty(descriptor));

			Assert.Equal(0x04B4, property.VID);
			Assert.Equal(0x0102, property.PID);
			Assert.Equal("Maker", property.Manufacturer);
			Assert.Equal("Generator\nLine two#", property.ProductDesc);
		}

		[Fact]
		public void UpdateProperty_SkipsThePidBytes_AndTakesAnEmptyManufacturer()
		{
			byte[] descriptor = new byte[128];
			// 0x4103 puts 0x03 and 'A' in bytes 2 and 3. The manufacturer still reads Maker, so
			// those bytes are not taken as text.
			BitConverter.GetBytes((ushort)0x4103).CopyTo(descriptor, 2);
			Encoding.ASCII.GetBytes("Maker.\u0003Generator\u0003").CopyTo(descriptor, 4);
			UsbDeviceProperty property = new UsbDeviceProperty();

			Assert.True(property.UpdateProperty(descriptor));
			Assert.Equal("Maker", property.Manufacturer);

			descriptor = new byte[128];
			// A separator at byte 4 gives an empty manufacturer, which is still accepted.
			descriptor[4] = 3;
			Assert.True(property.UpdateProperty(descriptor));
			Assert.Equal(string.Empty, property.Manufacturer);
		}

		[Fact]
		public void SinWaveBuilder_GivesTheSameIQSamplesInEveryForm()
		{
			Usb3Device device = new Usb3Device();
			// Four samples a cycle: I = cos, Q = sin, both offset by 32768 and truncated (cos 270° is just under 0).
			ushort[] expected = { 65535, 32768, 32768, 65535, 1, 32768, 32767, 1 };

			device.SinWaveBuilder(4, 4);
			device.SinWaveBuilder(4, 4, out byte[] array);
			device.SinWaveBuilder(4, 4, out Collection<short> collection);

			for (int i = 0; i < expected.Length; i++)
				Assert.Equal(expected[i], BitConverter.ToUInt16(device.writeBuf, 2 * i));
			Assert.Equal(device.writeBuf.Take(16), array);
			// The collection holds each byte widened to short, not the 16-bit samples.
			Assert.Equal(array.Select(b => (short)b), collection);

			Array.Clear(device.writeBuf, 0, 16);
			device.SinWaveBuilder2(4, 4);
			Assert.Equal(1, BitConverter.ToInt16(device.writeBuf, 8));
			Assert.Equal(1, BitConverter.ToInt16(device.writeBuf, 14));
		}
	}
}
