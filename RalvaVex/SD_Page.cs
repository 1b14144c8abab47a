/*
 * Holds one page of Usb3Device.PageLength bytes in Data and moves it to and from the device's TF
 * storage. Write confirms each page by reading it back into rd and comparing the bytes. The
 * separate tfbuf, 512 pages long, is used only by the multi-page transfers, never by Data.
 */
namespace RalvaVex
{
	using System;
	using System.Linq;
	using System.Text;

	public class SD_Page
	{
		public byte[] Data;
		byte[] rd = new byte[Usb3Device.PageLength];
		public byte[] tfbuf = new byte[512 * Usb3Device.PageLength];

		public SD_Page() {
			Data = new byte[Usb3Device.PageLength];
		}

		public SD_Page(byte[] _data) {
			Data = new byte[Usb3Device.PageLength];
			// Longer input is cut to one page, and shorter input leaves the rest of the page as
			// zeros.
			if (_data.Length > Usb3Device.PageLength)
				Array.Copy(_data, Data, Usb3Device.PageLength);
			else
				Array.Copy(_data, Data, _data.Length);
		}

		public SD_Page(byte[] _data, int start_index) {
			Data = new byte[Usb3Device.PageLength];
			// start_index plus PageLength must not exceed _data.Length, or Array.Copy throws.
			Array.Copy(_data, start_index, Data, 0, Usb3Device.PageLength);
		}

		public UInt32 Sum(int iStart, int iStop) {
			UInt32 sum = 0;
			// iStop is inclusive; a UInt32 cannot overflow here, since 496 bytes of 0xFF sum to
			// only 126480.
			for(int i = iStart; i <= iStop; i++)
				sum += Data[i];
			return sum;
		}
		public void ApplySum16() {  // размещение контрольной суммы начиная с байта 496.
			UInt32 sum = Sum(0, 495);  // контрольная сумма первых 496 байтов.
			byte[] sum_bytes = BitConverter.GetBytes(sum);
			// The four sum bytes go to offsets 496 to 499 in host byte order, so Data must be at
			// least 500 bytes long.
			Array.Copy(sum_bytes, 0, Data, 496, sum_bytes.Length);  // копирование массива в область данных
			return;
		}

		public bool Read(Usb3Device device, uint page_address) {
			return device.SReadTF(page_address, Data, 0, Usb3Device.PageLength);
		}

		public bool Write(Usb3Device device, uint page_address) {
			// Data is a public field and can be replaced, so a shorter array is zero-padded to a
			// full page before writing.
			if (Data.Length < Usb3Device.PageLength) {
				byte[] pg = new byte[Usb3Device.PageLength];
				Array.Copy(Data, 0, pg, 0, Data.Length);
				Data = new byte[Usb3Device.PageLength];
				Array.Copy(pg, Data, Usb3Device.PageLength);
			}
			if (device.SWriteTF(Data, page_address, 0, Usb3Device.PageLength)) {
				// The result is true only when the write succeeds, the read-back succeeds and
				// every byte matches.
				if (device.SReadTF(page_address, rd, 0, Usb3Device.PageLength) && Data.SequenceEqual(rd)) return true;
			}
			return false;
		}

		public bool WritePages(Usb3Device device, uint page_address, uint pages) {
			return device.WriteTFPages(tfbuf, page_address, pages);
		}

		public bool ReadPages(Usb3Device device, uint page_address, uint pages) {
			return device.ReadTFPages(tfbuf, page_address, pages);
		}
	}
}
