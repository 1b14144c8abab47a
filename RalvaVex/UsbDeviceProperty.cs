namespace RalvaVex
{
	using System;

	public class UsbDeviceProperty
	{
		public ushort VID;
		public ushort PID;
		public string Manufacturer;
		public string ProductDesc;

		public UsbDeviceProperty() {
			VID = 0;
			PID = 0;
			Manufacturer = string.Empty;
			ProductDesc = string.Empty;
		}

		/// <summary>
		/// Reads VID and PID as little-endian words at bytes 0 and 2, then scans printable ASCII
		/// from byte 4 on. A byte of 3 ends each field, and at most 128 bytes are scanned.
		/// </summary>
		public bool UpdateProperty(byte[] descriptor) {
			VID = BitConverter.ToUInt16(descriptor, 0);
			PID = BitConverter.ToUInt16(descriptor, 2);
			int i = 4;
			Manufacturer = string.Empty;
			for (; i < 128; i++) {
				if (descriptor[i] > 31 && descriptor[i] < 127)
					Manufacturer += ((char)descriptor[i]).ToString();
				else if (descriptor[i] == 3) {
					break;
				}
			}
			// Drops the last character kept; an empty Manufacturer stays empty.
			if (Manufacturer.Length > 0) Manufacturer = Manufacturer.Substring(0, Manufacturer.Length - 1);
			i++;
			ProductDesc = string.Empty;
			for (; i < 128; i++) {
				if (descriptor[i] > 31 && descriptor[i] < 127)
					ProductDesc += ((char)descriptor[i]).ToString();
				else if (descriptor[i] == 3) {
					break;
				}
			}
			// ProductDesc ends up as two fields joined by a newline and closed with '#'.
			ProductDesc += "\n";
			i++;
			for (; i < 128; i++) {
				if (descriptor[i] > 31 && descriptor[i] < 127)
					ProductDesc += ((char)descriptor[i]).ToString();
				else if (descriptor[i] == 3) {
					break;
				}
			}
			ProductDesc += "#";
			return true;
		}
	}
}
