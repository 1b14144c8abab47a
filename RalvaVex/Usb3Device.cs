/*
 * Drives a USB 3 instrument through a native library. It finds devices, opens one handle, and then
 * reaches the device over three paths: FPGA registers (ReadReg and WriteReg), a 4-byte command
 * channel to an MCU (WriteMcu, then ReadMcu for the reply), and bulk transfers to onboard DDR
 * memory and a TF card. A caller first runs GetConnectedDevices, which sets the count that the
 * serial loops walk, then fills Handel by index or serial and calls Open; every later native call
 * uses that Handel. LoadWfmFile fills the sample list and the DAC register words (dacreg) that
 * PlayWfm, QmcEnable and the clock packet read later, and FREQUENCY selects the QMC correction
 * entries used by BbgCorrection. The TF card keeps a waveform list in page 0 and pages 8 onward,
 * mirrored in WfmCount, PageAddress, page0 and WaveForms, and SD_Refresh loads that mirror. Most
 * failures show a message box and return false instead of throwing.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace RalvaVex
{
    public class Usb3Device
    {
        /// <summary>
        /// Total Number of Connected this Type of Connected Device
        /// </summary>
        public int NumOfActiveDevices;
        /// <summary>
        /// Serial the caller wants to open; GetHandelFromSerial compares it with each device's
        /// serial after trailing and leading NULs are stripped. It is empty after construction.
        /// </summary>
        public string Serial;
        /// <summary>
        /// Native device handle, filled through ref by GetHandelByIndex or GetHandelBySerial and
        /// passed to every native call. It is zero until one of those succeeds.
        /// </summary>
        public IntPtr Handel;
        public UInt16 VID;
        public UInt16 PID;
        public UInt64 FirmwareVer;
        public UInt64 DriverVer;
        public UInt64 LibraryVer;
        /// <summary>
        /// Values read by ReadReg(), indexed by register address, so entry i holds register i for i
        /// from 0 to RegisterCount - 1.
        /// </summary>
        public UInt32[] Register;
        const int RegisterCount = 5;
        /// <summary>
        /// Byte limit for one ReadDDR call into a caller buffer: 8192 bytes is 128 blocks of 64
        /// bytes, the same amount as MaxLen64.
        /// </summary>
        const UInt64 MaxByteLength = 8192;
        /// <summary>
        /// Largest number of 64-byte blocks that SWriteDDR passes to one native WriteDDR call; the
        /// chunked WriteDDR splits longer data at this size.
        /// </summary>
        const UInt64 MaxLen64 = 128;

        /// <summary>
        /// writeBuf and readBuf are 0x4000 (16384) bytes each. SinWaveBuilder fills writeBuf at 4
        /// bytes per sample, WriteDDR(uint, ulong) sends it, and ReadDDR(uint, ulong) fills
        /// readBuf.
        /// </summary>
        public byte[] writeBuf;
        public byte[] readBuf;

        /// <summary>
        /// Every import uses the Cdecl convention. The wrappers below treat a return of 1 as
        /// success, except SReadTF, which expects TFRead to return PageLength.
        /// </summary>
        [DllImport("declcftusb3.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        static extern int add(int a, int b);

        [DllImport("declcftusb3.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        static extern int OkGetAllDevice();

        [DllImport("declcftusb3.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        static extern int delayus();

        [DllImport("declcftusb3.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetActiveDevices();

        /// <summary>
        /// Fills the caller's buffer with the serial of the device at this index; callers here pass
        /// a 16-byte buffer, and TrimToString strips its NUL padding.
        /// </summary>
        [DllImport("declcftusb3.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetSerial(byte[] serial, byte deviceindex);

        /// <summary>
        /// Takes the raw serial bytes as GetSerial returned them, not the trimmed string, and
        /// writes the handle through the ref argument.
        /// </summary>
        [DllImport("declcftusb3.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetHandelBySerial(byte[] serial, ref IntPtr Handel);

        [DllImport("declcftusb3.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetHandelByIndex(byte index, ref IntPtr Handel);

        [DllImport("declcftusb3.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        static extern int GetID(IntPtr Handel, ref ushort vid, ref ushort pid);

        [DllImport("declcftusb3.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        static extern int GetFirmwareVer(IntPtr Handel, ref ulong ver);

        [DllImport("declcftusb3.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        static extern int GetDriverVer(IntPtr Handel, ref ulong ver);

        [DllImport("declcftusb3.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        static extern int GetLibVer(ref ulong ver);

        [DllImport("declcftusb3.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        static extern int GetConfig(IntPtr Handel, byte[] conf);

        [DllImport("declcftusb3.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        static extern int LinkDevice(IntPtr Handel, byte[] ack);

        [DllImport("declcftusb3.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        static extern int UnLink(IntPtr Handel);

        [DllImport("declcftusb3.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        static extern int InitGPIO(IntPtr Handel);

        [DllImport("declcftusb3.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        static extern int RestDevice(IntPtr Handel, ulong rstms);

        [DllImport("declcftusb3.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        static extern int CloseHandel(IntPtr Handel);

        [DllImport("declcftusb3.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        static extern int ReadReg(IntPtr Handel, byte address, ref uint data);

        [DllImport("declcftusb3.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        static extern int WriteReg(IntPtr Handel, byte address, uint data);

        [DllImport("declcftusb3.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        static extern int TFWrite(IntPtr Handel, UInt32 address, byte[] data);

        [DllImport("declcftusb3.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        static extern int TFWritePages(IntPtr Handel, UInt32 address, UInt32 pagecount, byte[] data);

        [DllImport("declcftusb3.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        static extern int TFRead(IntPtr Handel, UInt32 address, byte[] data);

        [DllImport("declcftusb3.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        static extern int TFReadPages(IntPtr Handel, UInt32 address, UInt32 pagecount, byte[] data);

        [DllImport("declcftusb3.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        static extern int WriteMcu(IntPtr Handel, byte[] byte4);

        [DllImport("declcftusb3.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        static extern int WriteMcuDirect(IntPtr Handel, byte[] byte4);

        [DllImport("declcftusb3.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        static extern int ReadMcu(IntPtr Handel, ref uint data);

        [DllImport("declcftusb3.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        static extern int WriteDDR(IntPtr Handel, uint address, byte[] data, ushort len64);

        [DllImport("declcftusb3.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        static extern int ReadDDR(IntPtr Handel, uint address, byte[] data, ushort len64);

        [DllImport("declcftusb3.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        static extern int TestDDR(IntPtr Handel, UInt64 len64);

        [DllImport("declcftusb3.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        static extern int DumyWriteDDR(IntPtr Handel, UInt64 len64);

        [DllImport("declcftusb3.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        static extern int DumyReadDDR(IntPtr Handel, UInt64 len64);

        [DllImport("declcftusb3.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        static extern int DacSet(IntPtr Handel, byte setting);

        [DllImport("declcftusb3.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        static extern int DacStart(IntPtr Handel, UInt32 start_addr, UInt32 stop_addr, byte[] msg);

        [DllImport("declcftusb3.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        static extern int DacStop(IntPtr Handel, byte[] msg);

        [DllImport("declcftusb3.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        static extern int ConfigMMCM(IntPtr Handel, ushort D, UInt32 M, UInt32 M0, UInt32 M1, UInt32 M2);

        [DllImport("declcftusb3.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        static extern int Write_Wavwform1(IntPtr Handel);

        [DllImport("declcftusb3.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        static extern int Write_Wavwform2(IntPtr Handel);

        [DllImport("declcftusb3.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        static extern int Write_Wavwform3(IntPtr Handel);

        /// <summary>
        /// DAC register words from the waveform file header. PlayWfm streams them over SPI,
        /// QmcEnable reads entry 1, and the clock packet reads entries 7 and 8, so those calls need
        /// a file with at least nine words loaded.
        /// </summary>
        Collection<UInt32> dacreg = new Collection<uint>();
        /// <summary>
        /// Decodes with the system default code page and trims NUL characters from both ends only,
        /// so a 4-byte reply "ACK" plus one NUL compares equal to "ACK"; NULs inside the text are
        /// kept.
        /// </summary>
        private static string TrimToString(byte[] bytearray)
        {
            string serialstring = Encoding.Default.GetString(bytearray);
            return serialstring.Trim(new char[] { (Char)0x00 });
        }

        /// <summary>
        /// Leaves every identity field empty or zero; new IntPtr() is a zero handle, so native
        /// calls made before a handle is fetched receive zero.
        /// </summary>
        public Usb3Device()
        {
            NumOfActiveDevices = 0;
            Serial = string.Empty;
            Handel = new IntPtr();
            VID = 0;
            PID = 0;
            FirmwareVer = 0;
            DriverVer = 0;
            LibraryVer = 0;
            Register = new uint[RegisterCount];
            writeBuf = new byte[0x4000];
            readBuf = new byte[0x4000];
        }
        /// <summary>
        /// Device description filled by GetHardwareId (VID and PID) and by GetDeviceConfig, which
        /// hands it the 128 raw configuration bytes.
        /// </summary>
        public UsbDeviceProperty DeviceProperty = new UsbDeviceProperty();

        /// <summary>
        /// Stores the count in NumOfActiveDevices as well as returning it. A negative result shows
        /// an error box and is kept as is, so the serial loops then run zero times. Zero shows an
        /// information box. An exception from the native call, such as a library that can't be
        /// loaded, silently gives 0.
        /// </summary>
        public int GetConnectedDevices()
        {
            try
            {
                NumOfActiveDevices = GetActiveDevices();
                if (NumOfActiveDevices < 0)
                    System.Windows.Forms.MessageBox.Show("Unable To Retrieve Connected Devices ", "USB Device Fail",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                else if (NumOfActiveDevices == 0)
                    System.Windows.Forms.MessageBox.Show("No Devices Connected System.", "USB Device",
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch
            {
                NumOfActiveDevices = 0;
            }
            return NumOfActiveDevices;
        }

        /// <summary>
        /// Walks indices 0 to NumOfActiveDevices - 1, so GetConnectedDevices must run first. One
        /// 16-byte buffer is reused, since each GetSerial call overwrites it. With a count of 0 it
        /// returns true with an empty list. On a failure it returns false and serials keeps the
        /// entries found so far.
        /// </summary>
        public bool GetDeviceSerial(out Collection<string> serials)
        {
            serials = new Collection<string>();
            byte[] bytearray = new byte[16];
            for (int i = 0; i < NumOfActiveDevices; i++)
            {
                if (GetSerial(bytearray, (byte)i) != 1)
                {
                    System.Windows.Forms.MessageBox.Show("Unable To Retrieve Device Serial, Device Index = " + i.ToString(), "USB Device Fail",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                serials.Add(TrimToString(bytearray));
            }
            return true;
        }

        /// <summary>
        /// Looks for the device whose trimmed serial equals the Serial field and fetches its handle
        /// into Handel. It returns false with no message when no index matches, and with a message
        /// when a serial or handle read fails.
        /// </summary>
        bool GetHandelFromSerial(string serial)
        {
            byte[] bytearray = new byte[16];
            for (int i = 0; i < NumOfActiveDevices; i++)
            {
                if (GetSerial(bytearray, (byte)i) != 1)
                {
                    System.Windows.Forms.MessageBox.Show("Unable To Retrieve Device Serial, Device Index = " + i.ToString(), "USB Device Fail",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                if (TrimToString(bytearray) == this.Serial)
                {
                    if (GetHandelBySerial(bytearray, ref Handel) != 1)
                    {
                        System.Windows.Forms.MessageBox.Show("Unable To Retrieve Device Handel, Device Index = " + i.ToString(), "USB Device Fail",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Fills Handel for the device at this enumeration index; the index is narrowed to a byte
        /// for the native call.
        /// </summary>
        public bool GetHandelFromIndex(int index)
        {
            if (GetHandelByIndex((byte)index, ref Handel) != 1)
            {
                System.Windows.Forms.MessageBox.Show("Unable To Retrieve Device Handel, Device Index = " + index.ToString(), "USB Device Fail",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Overload resolution sends the call on the next lines to the native WriteReg, because
        /// this wrapper takes no handle. After a successful write it waits 10 ms before returning;
        /// a native exception becomes false.
        /// </summary>
        private bool WriteReg(byte reg, uint val)
        {
            try
            {
                if (WriteReg(this.Handel, reg, val) != 1)
                    return false;
                System.Threading.Thread.Sleep(10);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Stores the value in Register[i], so i must be below RegisterCount. The address is
        /// narrowed to a byte.
        /// </summary>
        private bool ReadReg(int i)
        {
            uint data = 0;
            if (ReadReg(this.Handel, (byte)i, ref data) != 1)
            {
                System.Windows.Forms.MessageBox.Show("Unable To Read Register at " + i.ToString(), "USB Device Fail",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            else
            {
                Register[i] = data;
                return true;
            }
        }

        /// <summary>
        /// Reads addresses 0 to 4 in order and stops at the first failure, so entries before the
        /// failing address hold new values and later ones keep their old ones.
        /// </summary>
        public bool ReadReg()
        {
            for (int i = 0; i < RegisterCount; i++)
                if (!ReadReg(i))
                    return false;
            return true;
        }

        /// <summary>
        /// Puts the IDs into DeviceProperty, not into the VID and PID fields of this class.
        /// </summary>
        private bool GetHardwareId()
        {
            ushort v = 0;
            ushort p = 0;
            if (GetID(Handel, ref v, ref p) != 1)
                return false;
            else
            {
                this.DeviceProperty.PID = p;
                this.DeviceProperty.VID = v;
                return true;
            }
        }

        /// <summary>
        /// The native call fills a 128-byte buffer, which UpdateProperty then parses.
        /// </summary>
        public bool GetDeviceConfig()
        {
            byte[] config = new byte[128];
            if (GetConfig(Handel, config) != 1)
            {
                System.Windows.Forms.MessageBox.Show("Unable To Retrieve Device Configuration.", "USB Device Fail",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            else
            {
                this.DeviceProperty.UpdateProperty(config);
                return true;
            }
        }

        /// <summary>
        /// Passes the divider and the multipliers to the native clock setup unchanged; no range
        /// check is made here.
        /// </summary>
        public bool ConfigPLL(UInt16 D, UInt32 M, UInt32 M0, UInt32 M1, UInt32 M2)
        {
            if (ConfigMMCM(Handel, D, M, M0, M1, M2) != 1)
                return false;
            return true;
        }

        /// <summary>
        /// Needs Handel filled by GetHandelFromIndex or GetHandelFromSerial first. Each step inside
        /// Open(IntPtr) shows its own message, then this one adds a general one.
        /// </summary>
        public bool Open()
        {
            if (!Open(Handel))
            {
                System.Windows.Forms.MessageBox.Show("Unable To Open Device", "USB Device Fail", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The bring-up order is: set up the FPGA I/O, reset with the value 100, link and expect
        /// the 4-byte reply "ACK", read registers 0 to 4, read the configuration, and finally send
        /// a 4-byte link command to the MCU and read its reply. Any failing step stops the sequence
        /// with a message.
        /// </summary>
        private bool Open(IntPtr _handel)
        {
            if (InitGPIO(_handel) != 1)
            {
                System.Windows.Forms.MessageBox.Show("Fail To Init FPGA IO.", "USB Device Fail",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            if (RestDevice(_handel, 100) != 1)
            {
                System.Windows.Forms.MessageBox.Show("Unable To Reset Device.", "USB Device Fail",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            byte[] byte4 = new byte[4];
            // The link and the steps after it use the Handel field rather than the parameter.
            if (LinkDevice(Handel, byte4) != 1)
            {
                System.Windows.Forms.MessageBox.Show("Unable To Link Device.", "USB Device Fail",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            if (TrimToString(byte4) != "ACK")
            {
                System.Windows.Forms.MessageBox.Show("Incorrect Link Ack.", "USB Device Fail",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            if (!ReadReg())
            {
                System.Windows.Forms.MessageBox.Show("Fail To Read USB Reg.", "USB Device Fail",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            if (!GetDeviceConfig())
            {
                System.Windows.Forms.MessageBox.Show("Fail To Get USB Config.", "USB Device Fail",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // Sent through WriteMcu as one 4-byte packet. The three waits add up to 3 × WRDelay
            // (30 ms at the default) before the reply is read.
            byte[] cmd = { 0x00, 0x01, 0x02, 0x03 };
            if (!WriteMcu(cmd))
            {
                System.Windows.Forms.MessageBox.Show("Fail To Send Link Cmd.", "USB Device Fail",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            System.Threading.Thread.Sleep(WRDelay);
            System.Threading.Thread.Sleep(WRDelay);
            System.Threading.Thread.Sleep(WRDelay);
            UInt32 config = 0;
            // Only the success of the read counts; the reply value in config is not examined.
            if (!ReadMcu(ref config))
            {
                System.Windows.Forms.MessageBox.Show("Fail To Read Link Cmd.", "USB Device Fail",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Sends the 4-byte unlink command {1,0,0,0} through WriteMcuDirect(byte[], string), which
        /// raises byte 0 to 0x81, and ignores that result, so UnLink and CloseHandel still run if
        /// it fails. The Handel field is not cleared afterwards.
        /// </summary>
        private bool Close(IntPtr _handel)
        {
            int res = 0;
            byte[] cmd = { 1, 0, 0, 0 };
            WriteMcuDirect(cmd, "Fail To Send USB Unlink Info.");
            res = UnLink(Handel);
            if (res != 1)
                return false;
            res = CloseHandel(Handel);
            if (res != 1)
                return false;
            return true;
        }
        public bool Close()
        {
            if (!Close(Handel))
            {
                System.Windows.Forms.MessageBox.Show("Unable To Close Device", "USB Device Fail", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            return true;
        }

        #region Onboard Memory Operations
        /// <summary>
        /// Length is counted in whole 64-byte blocks, so a remainder under 64 bytes is dropped. For
        /// example, 8192 bytes gives 128 blocks and passes, while 8256 bytes gives 129 and is
        /// rejected with a message.
        /// </summary>
        private bool SWriteDDR(uint address64, byte[] data, ulong bytelength)
        {
            UInt64 len64 = bytelength / 64;

            if (len64 > MaxLen64)
            {
                System.Windows.Forms.MessageBox.Show("Data Length Exceed Limit When Trying to Write To Onboard Memory.", "USB Device Fail",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            if (WriteDDR(Handel, address64, data, (ushort)len64) != 1)
            {
                System.Windows.Forms.MessageBox.Show("Unable To Write Data To Onboard Memory.", "USB Device Fail",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            return true;

        }
        /// <summary>
        /// Splits the write into chunks of at most 128 blocks. accuadd counts 64-byte blocks from
        /// address64: each chunk is copied from data at accuadd × 64 and written to device address
        /// accuadd × 8. For address64 = 0 and 20000 bytes, that gives 312 blocks sent as 128
        /// (address 0), 128 (address 1024) and 56 (address 2048); the last 32 bytes are not sent.
        /// </summary>
        private bool WriteDDR(uint address64, byte[] data, ulong bytelength)
        {
            UInt64 len64 = bytelength / 64;
            UInt64 count = len64;
            UInt64 accuadd = address64;
            byte[] buffer = null;

            while (len64 != 0)
            {
                count = (len64 > MaxLen64) ? MaxLen64 : len64;
                buffer = new byte[count * 64];
                Array.Copy(data, (int)accuadd * 64, buffer, 0, buffer.Length);
                if (!SWriteDDR((uint)accuadd*8, buffer, count * 64))
                    return false;
                accuadd += count;
                len64 -= count;
            }
            return true;
        }

        /// <summary>
        /// Sends the first bytelength/64 blocks of writeBuf in one native call; unlike SWriteDDR it
        /// has no length limit check, and the block count is narrowed to ushort.
        /// </summary>
        private bool WriteDDR(uint address64, ulong bytelength)
        {
            UInt64 len64 = bytelength / 64;
            if (WriteDDR(Handel, address64, writeBuf, (ushort)len64) != 1)
            {
                System.Windows.Forms.MessageBox.Show("Unable To Write Data To Onboard Memory.", "USB Device Fail",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Read Data From Onboard Memory, Read Length MUST Be Multiple of 64 Bytes
        /// Maximum Length Allowed Is 8192 Bytes
        /// </summary>
        /// <param name="address64">Onboard Memory Address = 8 * address64</param>
        /// <param name="data">Data Buffer</param>
        /// <param name="bytelength">Read Length</param>
        /// <returns>True/False</returns>
        private bool ReadDDR(uint address64, byte[] data, ulong bytelength)
        {

            // The limit is in bytes here, while SWriteDDR checks blocks; both stop at 8192 bytes
            // per native call.
            if (bytelength > MaxByteLength)
            {
                System.Windows.Forms.MessageBox.Show("Data Length Exceed Limit When Trying to Read From Onboard Memory.", "USB Device Fail",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            if (ReadDDR(Handel, address64, data, (ushort)(bytelength / 64)) != 1)
            {
                System.Windows.Forms.MessageBox.Show("Unable To Write Data To Onboard Memory.", "USB Device Fail",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            return true;

        }

        /// <summary>
        /// Reads into readBuf (16384 bytes) with no length check; the block count is bytelength/64,
        /// narrowed to ushort.
        /// </summary>
        private bool ReadDDR(uint address64, ulong bytelength)
        {

            if (ReadDDR(Handel, address64, readBuf, (ushort)(bytelength / 64)) != 1)
            {
                System.Windows.Forms.MessageBox.Show("Unable To Write Data To Onboard Memory.", "USB Device Fail",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            return true;

        }

        /// <summary>
        /// TestDDR, DDR_WriteTest and DDR_ReadTest hand a block count to the native memory test,
        /// write and read routines and report only whether the result is 1.
        /// </summary>
        private bool TestDDR(ulong len64)
        {
            if (TestDDR(Handel, len64) != 1)
                return false;
            return true;
        }

        private bool DDR_WriteTest(ulong len64)
        {
            if (DumyWriteDDR(Handel, len64) != 1)
                return false;
            return true;
        }

        private bool DDR_ReadTest(ulong len64)
        {
            if (DumyReadDDR(Handel, len64) != 1)
                return false;
            return true;
        }

        /// <summary>
        /// Writes 1 to the baseband control register (0x10) with the native call directly, so there
        /// is no 10 ms wait here as in the private WriteReg wrapper.
        /// </summary>
        private bool DacControl()
        {
            try
            {
                if (WriteReg(this.Handel, BBG_CTRL, 0x01) == 1)
                    return true;
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Pulses the baseband reset register: write 1, wait 10 ms, write 0, wait 10 ms. A failed
        /// write stops the pulse where it is.
        /// </summary>
        private bool DacReset()
        {
            try
            {
                if (WriteReg(this.Handel, BBG_RST, 0x01) != 1)
                    return false;
                System.Threading.Thread.Sleep(10);
                if (WriteReg(this.Handel, BBG_RST, 0x00) != 1)
                    return false;
                System.Threading.Thread.Sleep(10);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Writes the whole 32-bit word into the SPI control register; the word comes from dacreg
        /// or from the QMC command builders below.
        /// </summary>
        private bool DacSpiWrite(uint reg)
        {
            try
            {
                if (WriteReg(this.Handel, BBG_SPI_CTRL, reg) != 1)
                    return false;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Places the register address in the upper 16 bits, so regaddr 0x05 becomes 0x50000. It
        /// then reads the result from the SPI data register. If the address write fails, data keeps
        /// 0xFFFFFFFF.
        /// </summary>
        private bool DacSpiRead(uint regaddr, out uint data)
        {
            uint tempa = regaddr << 16;
            data = 0xffffffff;
            if (WriteReg(this.Handel, BBG_SPI_ADDR, tempa) != 1)
                return false;
            if (ReadReg(this.Handel, BBG_SPI_DAT, ref data) != 1)
                return false;
            return true;
        }

        private bool SetDAC(byte setting)
        {
            if (DacSet(Handel, setting) != 1)
                return false;
            return true;
        }

        /// <summary>
        /// Passes the start and stop addresses to the native call, which fills a 4-byte reply.
        /// Success needs that reply to read "ACK"; msg keeps the reply text so callers can show it,
        /// and it stays empty if the native call itself fails.
        /// </summary>
        private bool StartDAC(UInt32 start_address64, UInt32 stop_address64, out string msg)
        {
            byte[] byte4 = new byte[4];
            msg = string.Empty;
            if (DacStart(Handel, start_address64, stop_address64, byte4) != 1)
                return false;
            msg = TrimToString(byte4);
            if (msg != "ACK")
                return false;
            return true;
        }

        /// <summary>
        /// Like StartDAC, but success needs the reply text "STOP".
        /// </summary>
        private bool StopDAC(out string msg)
        {
            byte[] byte4 = new byte[4];
            msg = string.Empty;
            if (DacStop(Handel, byte4) != 1)
                return false;
            msg = TrimToString(byte4);
            if (msg != "STOP")
                return false;
            return true;
        }
        #endregion

        /// <summary>
        /// Builds the identity string from nine query replies. Each reply contributes bytes 1 to 3
        /// of its little-endian value as three ASCII characters; byte 0 is dropped. cmd[1] selects
        /// a group (0, 1 or 2), cmd[3] selects a position in that group, and literal separators go
        /// between groups. A failed query returns false and leaves the partly built string in idn.
        /// </summary>
        public bool QueryIdn(out string idn)
        {
            idn = "BelraTix ";
            byte[] cmd = new byte[4];
            cmd[0] = IDN;
            cmd[1] = 0;
            cmd[2] = 0;
            cmd[3] = 0;
            uint res = 0;
            // WriteMcu32 sends the 4-byte command, waits, and reads one 32-bit reply; cmd is
            // reused, so fields set for one query carry into the next unless they are overwritten.
            if (!WriteMcu32(cmd, out res))
                return false;
            byte[] resbytes = BitConverter.GetBytes(res);
            idn += Encoding.ASCII.GetString(resbytes, 1, resbytes.Length - 1);
            cmd[3] = 0x03;
            if (!WriteMcu32(cmd, out res))
                return false;
            resbytes = BitConverter.GetBytes(res);
            idn += Encoding.ASCII.GetString(resbytes, 1, resbytes.Length - 1);
            idn += "BB";
            cmd[1] = 0x01;
            cmd[3] = 0x00;
            if (!WriteMcu32(cmd, out res))
                return false;
            resbytes = BitConverter.GetBytes(res);
            idn += Encoding.ASCII.GetString(resbytes, 1, resbytes.Length - 1);
            cmd[1] = 0x01;
            cmd[3] = 0x03;
            if (!WriteMcu32(cmd, out res))
                return false;
            resbytes = BitConverter.GetBytes(res);
            idn += Encoding.ASCII.GetString(resbytes, 1, resbytes.Length - 1);
            cmd[1] = 0x01;
            cmd[3] = 0x09;
            if (!WriteMcu32(cmd, out res))
                return false;
            resbytes = BitConverter.GetBytes(res);
            idn += Encoding.ASCII.GetString(resbytes, 1, resbytes.Length - 1);
            idn += " RF";
            cmd[1] = 0x02;
            cmd[3] = 0x00;
            if (!WriteMcu32(cmd, out res))
                return false;
            resbytes = BitConverter.GetBytes(res);
            idn += Encoding.ASCII.GetString(resbytes, 1, resbytes.Length - 1);
            cmd[1] = 0x02;
            cmd[3] = 0x03;
            if (!WriteMcu32(cmd, out res))
                return false;
            resbytes = BitConverter.GetBytes(res);
            idn += Encoding.ASCII.GetString(resbytes, 1, resbytes.Length - 1);
            cmd[1] = 0x02;
            cmd[3] = 0x06;
            if (!WriteMcu32(cmd, out res))
                return false;
            resbytes = BitConverter.GetBytes(res);
            idn += Encoding.ASCII.GetString(resbytes, 1, resbytes.Length - 1);
            cmd[1] = 0x02;
            cmd[3] = 0x09;
            if (!WriteMcu32(cmd, out res))
                return false;
            resbytes = BitConverter.GetBytes(res);
            idn += Encoding.ASCII.GetString(resbytes, 1, resbytes.Length - 1);
            cmd[1] = 0x02;
            cmd[3] = 0x0C;
            if (!WriteMcu32(cmd, out res))
                return false;
            resbytes = BitConverter.GetBytes(res);
            idn += Encoding.ASCII.GetString(resbytes, 1, resbytes.Length - 1);
            return true;
        }

        ///<summary>
        ///BBG Status Query, byte[0] = 0x1D
        ///Return Data: byte[2] = bMOD, byte[3] = bEXT
        ///</summary>
        ///<param name="bRF">Output</param>
        ///<param name="bMod">Modulation Output</param>
        ///<param name="bExt">External Reference</param>
        public bool QueryState(out bool bRF, out bool bMod, out bool bExt)
        {
            // Reply byte 0 is not used. Any nonzero value in bytes 1, 2 or 3 sets the matching
            // flag. The 5 ms wait comes on top of the WRDelay that WriteMcu already spends after
            // the packet.
            byte[] cmd = new byte[4];
            cmd[0] = QUERY_STATE;
            bRF = false;
            bMod = false;
            bExt = false;
            if (!this.WriteMcu(cmd))
                return false;
            System.Threading.Thread.Sleep(5);
            uint val = 0;
            if (!this.ReadMcu(ref val))
                return false;
            byte[] res = BitConverter.GetBytes(val);
            if (res[1] > 0)
                bRF = true;
            if (res[2] > 0)
                bMod = true;
            if (res[3] > 0)
                bExt = true;
            return true;
        }

        /// <summary>
        /// Query Frequency, byte[0] = 0x1E (8 Bytes Return)
        /// </summary>
        /// <param name="frequency">Frequency</param>
        /// <returns>True or False</returns>
        public bool QueryFrequecy(out ulong frequency)
        {
            // Joins two replies into a 48-bit value: bytes 1 to 3 of the high reply fill buffer
            // bytes 3 to 5, bytes 1 to 3 of the low reply fill bytes 0 to 2, and bytes 6 and 7
            // stay zero. For example, 1,000,000,000 (0x3B9ACA00) comes back as a high reply of
            // 0x00003B00 and a low reply of 0x9ACA0000.
            frequency = 0;
            byte[] cmd = new byte[4];
            byte[] buffer = new byte[8];
            cmd[0] = QUERY_FH;
            if (!this.WriteMcu(cmd))
                return false;
            uint f_h = 0;
            if (!this.ReadMcu(ref f_h))
                return false;
            byte[] res_h = BitConverter.GetBytes(f_h);
            Array.Copy(res_h, 1, buffer, 3, 3);
            System.Threading.Thread.Sleep(5);
            cmd[0] = QUERY_FL;
            if (!this.WriteMcu(cmd))
                return false;
            uint f_l = 0;
            if (!this.ReadMcu(ref f_l))
                return false;
            byte[] res_l = BitConverter.GetBytes(f_l);
            Array.Copy(res_l, 1, buffer, 0, 3);
            frequency = BitConverter.ToUInt64(buffer, 0);
            // Cached because BbgCorrection picks its correction entries from FREQUENCY.
            FREQUENCY = frequency;
            return true;
        }

        /// <summary>
        /// Query Power, byte[0] = 0x20 (4 Bytes Return)
        /// </summary>
        /// <param name="power">POWER UNIT = 0.001</param>
        ///<returns>True of False</returns>
        public bool QueryPower(out int power)
        {
            // The starting value is what power keeps if the query fails. The reply is sign and
            // magnitude: bits 0 to 6 of byte 3 and bytes 2 and 1 form a 23-bit magnitude, and bit
            // 7 of byte 3 is the sign. For example, bytes 0x70, 0x44, 0x80 in positions 1 to 3
            // give 0x4470 = 17520, then -17520.
            power = -17500;
            byte[] cmd = new byte[4];
            cmd[0] = QUERY_POWR;
            if (!this.WriteMcu(cmd))
                return false;
            System.Threading.Thread.Sleep(5);
            uint val = 0;
            if (!this.ReadMcu(ref val))
                return false;
            byte[] res = BitConverter.GetBytes(val);
            power = (res[3] & 0x7F) << 16;
            power += res[2] << 8;
            power += res[1];
            if ((res[3] & 0x80) > 0)
                power = -power;
            POWER = power;
            return true;
        }

        /// <summary>
        /// Sends the low three bytes of the byte address, least significant first; 0x016200 becomes
        /// 26 00 62 01. The device accepts when it replies with a nonzero value.
        /// </summary>
        private bool AlcSetAddress(uint address)
        {
            byte[] bytes = BitConverter.GetBytes(address);
            byte[] cmd = new byte[4];
            cmd[0] = CAL_ADDR;
            cmd[1] = bytes[0];
            cmd[2] = bytes[1];
            cmd[3] = bytes[2];
            uint res = 0;
            if (!this.WriteMcu32(cmd, out res))
                return false;
            if (res != 0)
                return true;
            return false;
        }

        /// <summary>
        /// Stages one 16-bit value, low byte first, for the page that AlcWritePage later commits; a
        /// zero reply means the value was not accepted.
        /// </summary>
        private bool AlcRecordData16(byte[] bVar)
        {
            byte[] cmd = new byte[4];
            cmd[0] = this.CAL_CAL1;
            cmd[1] = bVar[0];
            cmd[2] = bVar[1];
            cmd[3] = 0x00;
            uint res = 0;
            if (!this.WriteMcu32(cmd, out res))
                return false;
            if (res != 0)
                return true;
            return false;
        }

        /// <summary>
        /// Goes through the private WriteMcuDirect, which leaves byte 0 unchanged, waits 200 ms,
        /// and expects no reply of its own. Then it waits PageDelay on each side of the reply read
        /// so the page write can finish. Success needs a nonzero reply.
        /// </summary>
        private bool AlcWritePage()
        {
            byte[] cmd = new byte[4];
            cmd[0] = this.CAL_WRITEPAGE;
            cmd[1] = 1;
            if (!this.WriteMcuDirect(cmd))
                return false;
            System.Threading.Thread.Sleep(this.PageDelay);
            uint res = 0;
            if (!this.ReadMcu(ref res))
                return false;
            System.Threading.Thread.Sleep(this.PageDelay);
            if (res != 0)
                return true;
            return false;
        }

        /// <summary>
        /// Pads the caller's collection in place with zeros to a multiple of 256 entries; each
        /// 512-byte page holds 256 values. For example, 300 entries are padded to 512, giving 2
        /// pages at 0x16000 and 0x16200. Each page is addressed, filled with 256 values, then
        /// committed. An empty collection writes nothing and reports 100.
        /// </summary>
        public bool AlcWriteData(Collection<short> caldata, BackgroundWorker background)
        {
            while (caldata.Count % 256 > 0)
                caldata.Add(0);
            int pages = caldata.Count * 2 / PageLength;
            byte[] bytes;
            uint address = ALC_ADDRESS;
            int i = 0;
            for (int n = 0; n < pages; n++)
            {
                address = (uint)(ALC_ADDRESS + PageLength * n);
                if (!AlcSetAddress(address))
                {
                    System.Windows.Forms.MessageBox.Show("Fail To Write ALC Address = 0x" + address.ToString("X"), "ALC",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                for (int k = 0; k < 256; k++)
                {
                    bytes = BitConverter.GetBytes(caldata[i]);
                    i++;
                    if (!AlcRecordData16(bytes))
                    {
                        System.Windows.Forms.MessageBox.Show("Fail To Write ALC Data Page = " + n.ToString() + ", i = " + k.ToString(), "ALC",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return false;
                    }
                }
                if (!AlcWritePage())
                {
                    System.Windows.Forms.MessageBox.Show("Fail To Write ALC Page at Address = 0x" + address.ToString("X"), "ALC",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                // Reported after each committed page, so 2 pages report 0 and 50 before the final
                // 100.
                background.ReportProgress(n * 100 / pages);

            }

            background.ReportProgress(100);
            return true;
        }

        /// <summary>
        /// Sends the 24-bit byte address after the command byte. The value sits in reply bits 8 to
        /// 23: a reply of 0x00FFFE00 shifted right by 8 gives 0xFFFE, which the short cast turns
        /// into -2.
        /// </summary>
        private bool AlcReadData16(uint address, out short data)
        {
            data = 0;
            byte[] bytes = BitConverter.GetBytes(address);
            byte[] cmd = new byte[4];
            cmd[0] = this.CAL_READINT;
            cmd[1] = bytes[0];
            cmd[2] = bytes[1];
            cmd[3] = bytes[2];
            uint res = 0;
            if (!this.WriteMcu32(cmd, out res))
                return false;
            data = (short)(res >> 8);
            return true;
        }

        /// <summary>
        /// Steps through the table's bytes (two per entry of alcArray) 8 at a time. At each byte
        /// address it reads three words, at +0, +4 and +6, and compares them with entries i/2,
        /// i/2+2 and i/2+3. The word at +2 is never checked.
        /// </summary>
        public bool AlcCheckData(Collection<short> alcArray, BackgroundWorker background)
        {
            short val = 0;
            uint addr;
            for (int i = 0; i < alcArray.Count * 2; i += 8)
            {
                addr = (uint)(ALC_ADDRESS + i);
                if (!AlcReadData16(addr, out val))
                {
                    System.Windows.Forms.MessageBox.Show("Fail To Read DSA Data at Addr = 0x" + addr.ToString("X"), "ALC",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                if (val != alcArray[i / 2])
                {
                    System.Windows.Forms.MessageBox.Show("Wrong DSA Data at Addr = 0x" + addr.ToString("X"), "ALC",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                if (!AlcReadData16(addr + 4, out val))
                {
                    System.Windows.Forms.MessageBox.Show("Fail To Read VCA1 Data at Addr = 0x" + addr.ToString("X"), "ALC",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                if (val != alcArray[i / 2 + 2])
                {
                    System.Windows.Forms.MessageBox.Show("Wrong VCA1 Data at Addr = 0x" + addr.ToString("X"), "ALC",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                if (!AlcReadData16(addr + 6, out val))
                {
                    System.Windows.Forms.MessageBox.Show("Fail To Read VCA0 Data at Addr = 0x" + addr.ToString("X"), "ALC",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                if (val != alcArray[i / 2 + 3])
                {
                    System.Windows.Forms.MessageBox.Show("Wrong VCA0 Data at Addr = 0x" + addr.ToString("X"), "ALC",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                // i runs up to twice the entry count, so i × 50 / Count stays between 0 and 100;
                // with 512 entries the last step reports 1016 × 50 / 512 = 99.
                background.ReportProgress(i * 50 / alcArray.Count);
            }
            background.ReportProgress(100);
            return true;
        }

        /// <summary>
        /// index is the slot (0 to 255) in the page being built, and only the low 16 bits of data
        /// are sent. A nonzero reply means accepted.
        /// </summary>
        private bool QmcRecord16(byte index, UInt32 data)
        {
            byte[] bytes = BitConverter.GetBytes(data);
            byte[] cmd = new byte[4];
            cmd[0] = QMC_RECORD;
            cmd[1] = index;
            cmd[2] = bytes[0];
            cmd[3] = bytes[1];
            uint res = 0;
            if (!this.WriteMcu32(cmd, out res))
                return false;
            if (res != 0)
                return true;
            return false;
        }

        /// <summary>
        /// Commits the 256 staged values to page pageofs, with the same 200 ms, WRDelay and
        /// PageDelay waits as AlcWritePage, and needs a nonzero reply.
        /// </summary>
        private bool QmcPageAddress(byte pageofs)
        {
            byte[] cmd = new byte[4];
            cmd[0] = QMC_PAGEADDR;
            cmd[1] = pageofs;
            if (!this.WriteMcuDirect(cmd))
                return false;
            System.Threading.Thread.Sleep(this.PageDelay);
            uint res = 0;
            if (!this.ReadMcu(ref res))
                return false;
            System.Threading.Thread.Sleep(this.PageDelay);
            if (res != 0)
                return true;
            return false;
        }

        /// <summary>
        /// Pads the caller's collection in place to a multiple of 256. For each page it stages 256
        /// values by slot, then commits them under the page number narrowed to a byte. Progress is
        /// reported as 0 at the start, after each page, and as 100 at the end.
        /// </summary>
        public bool QmcWriteData(Collection<ushort> dat, BackgroundWorker background)
        {
            background.ReportProgress(0);
            while (dat.Count % 256 > 0)
                dat.Add(0);
            int pages = dat.Count * 2 / PageLength;
            int i = 0;
            for (int n = 0; n < pages; n++)
            {
                for (int k = 0; k < 256; k++)
                {
                    if (!QmcRecord16((byte)k, dat[i]))
                    {
                        MessageBox.Show("Fail To Set QMC Data: [" + k.ToString() + "] = " + dat[i].ToString(), "CAL",
                   MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return false;
                    }
                    i++;
                }
                if (!QmcPageAddress((byte)n))
                {
                    MessageBox.Show("Fail To Page QMC Data at page = " + n.ToString(), "CAL",
                   MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                background.ReportProgress(n * 100 / pages);

            }

            background.ReportProgress(100);
            return true;
        }

        /// <summary>
        /// Sends the 16-bit index little-endian in bytes 1 and 2; the value comes back in bits 8 to
        /// 23 of the reply.
        /// </summary>
        private bool QmcReadData16(UInt16 byteofs, out UInt16 data)
        {
            data = 0;
            byte[] bytes = BitConverter.GetBytes(byteofs);
            byte[] cmd = new byte[4];
            cmd[0] = QMC_READ16;
            cmd[1] = bytes[0];
            cmd[2] = bytes[1];
            cmd[3] = 0x00;
            uint res = 0;
            if (!this.WriteMcu32(cmd, out res))
                return false;
            data = (ushort)(res >> 8);
            return true;
        }

        /// <summary>
        /// Reads entries by their index 0 to Count - 1 and stops at the first read failure or
        /// mismatch; the mismatch box shows the read value, then the expected one.
        /// </summary>
        public bool QmcCheckData(Collection<UInt16> dat, BackgroundWorker background)
        {
            background.ReportProgress(0);
            UInt16 val = 0;
            for (int i = 0; i < dat.Count; i++)
            {
                if (!QmcReadData16((ushort)i, out val))
                {
                    MessageBox.Show("Fail To Read QMC Data at i = " + i.ToString(), "CAL",
                   MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                if (val != dat[i])
                {
                    MessageBox.Show("Incorrect Value i = " + i.ToString() + "[ " + val.ToString() + "/" + dat[i].ToString() + " ]");
                    return false;
                }
                background.ReportProgress(i * 100 / dat.Count);
            }

            background.ReportProgress(100);
            return true;
        }

        public bool BbgCorrection()
        {
            ushort offset = (ushort)(FREQUENCY < QMC_FREQ_MIN ? 0 : (FREQUENCY - QMC_FREQ_MIN) / 25000000);
            offset *= 6;
            ushort iOfs = 0;
            if (!QmcReadData16(offset, out iOfs))
            {
                MessageBox.Show("Fail To Retrive QMC Correction iOFS Data", "QMC",
                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            offset++;
            ushort qOfs = 0;
            if (!QmcReadData16(offset, out qOfs))
            {
                MessageBox.Show("Fail To Retrive QMC Correction qOFS Data", "QMC",
                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            offset++;
            ushort iGain = 0;
            if (!QmcReadData16(offset, out iGain))
            {
                MessageBox.Show("Fail To Retrive QMC Correction iGain Data", "QMC",
                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            offset++;
            ushort qGain = 0;
            if (!QmcReadData16(offset, out qGain))
            {
                MessageBox.Show("Fail To Retrive QMC Correction qGain Data", "QMC",
                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            offset++;
            ushort phase = 0;
            if (!QmcReadData16(offset, out phase))
            {
                MessageBox.Show("Fail To Retrive QMC Correction Qmcphase Data", "QMC",
                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            offset++;
            ushort Qmcpwr = 0;
            if (!QmcReadData16(offset, out Qmcpwr))
            {
                MessageBox.Show("Fail To Retrive QMC Correction QmcPwr Data", "QMC",
                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            if (!QmcEnable())
                return false;
            short ior = (short)iOfs;
            short qor = (short)qOfs;
            short ig = (short)iGain;
            short qg = (short)qGain;
            short ph = (short)phase;
            Qmc_Pwr_Ofs = (short)Qmcpwr;
            if (!QmcSetOfs(ior, qor))
                return false;
            if (!QmcSetCor(ig, qg, ph))
                return false;
            if (!SetQmcPwrOfs())
                return false;
            return true;
        }

        /// <summary>
        /// Starts from dacreg[1], so a waveform file must be loaded. It sets bits 0x8000 and 0x2000
        /// and writes the word over SPI; dacreg itself is not changed. For example, 0x10000 becomes
        /// 0x1A000.
        /// </summary>
        public bool QmcEnable()
        {
            uint cmd = this.dacreg[1];
            cmd |= 0x8000;
            cmd |= 0x2000;
            return this.DacSpiWrite(cmd);
        }
        /// <summary>
        /// Turns a signed value into the field's two's-complement form when mask is 2 to the field
        /// width: with mask 0x2000, -1 gives 0x1FFF and -100 gives 0x1F9C, while values of 0 or
        /// more pass through unchanged.
        /// </summary>
        private int Get2sValue(int val, int mask)
        {
            int res = 0;

            if (val >= 0)
                res = val;
            else
                res = mask + val;
            return res;
        }

        public bool QmcSetOfs(int iOfs, int qOfs)
        {
            uint cmd = 0x98000;
            cmd += (ushort)Get2sValue(qOfs, QMC_OFS_MASK);
            uint cmd1 = 0x80000;
            cmd1 += (ushort)Get2sValue(iOfs, QMC_OFS_MASK);

            if (!this.DacSpiWrite(cmd))
            {
                MessageBox.Show("Fail To Set QMC OFS(Q)", "BBG", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            System.Threading.Thread.Sleep(5);
            if (!this.DacSpiWrite(cmd1))
            {
                MessageBox.Show("Fail To Set QMC OFS(I)", "BBG", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            System.Threading.Thread.Sleep(5);

            return true;
        }

        public bool QmcSetCor(int iGain, int qGain, int phase)
        {
            uint cmd = 0xC0000;
            cmd += (ushort)Get2sValue(iGain, QMC_Gain_MASK);
            if (!this.DacSpiWrite(cmd))
            {
                MessageBox.Show("Fail To Set QMC Gain(I)", "BBG", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            System.Threading.Thread.Sleep(5);
            uint cmdq = 0xD0000;
            cmdq += (ushort)Get2sValue(qGain, QMC_Gain_MASK);
            if (!this.DacSpiWrite(cmdq))
            {
                MessageBox.Show("Fail To Set QMC Gain(Q)", "BBG", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            System.Threading.Thread.Sleep(5);
            return this.QmcSetPhase(phase);
        }

        /// <summary>
        /// Phase also uses mask 0x1000, so phase = -1 gives 0x103000 + 0xFFF = 0x103FFF.
        /// </summary>
        public bool QmcSetPhase(int phase)
        {
            uint cmd = 0x103000;
            cmd += (ushort)Get2sValue(phase, QMC_Phase_MASK);
            if (!this.DacSpiWrite(cmd))
            {
                MessageBox.Show("Fail To Set QMC Phase", "BBG", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            System.Threading.Thread.Sleep(5);
            return true;
        }

        /// <summary>
        /// Records FREQUENCY before the write, so it holds the new value even if the write fails.
        /// The 8-byte buffer becomes [FREQ_L, f0, f1, f2, FREQ_H, f3, f4, f5], which WriteMcu sends
        /// as two packets carrying bits 0 to 23 and 24 to 47; bytes 6 and 7 of f are dropped. For
        /// 1,000,000,000 the packets are 15 00 CA 9A and 14 3B 00 00.
        /// </summary>
        public bool SetFrequency(UInt64 f)
        {
            FREQUENCY = f;
            byte[] txFreq = BitConverter.GetBytes(f);
            txFreq[7] = txFreq[5];
            txFreq[6] = txFreq[4];
            txFreq[5] = txFreq[3];
            txFreq[4] = FREQ_H;
            txFreq[3] = txFreq[2];
            txFreq[2] = txFreq[1];
            txFreq[1] = txFreq[0];
            txFreq[0] = FREQ_L;
            if (!this.WriteMcu(txFreq))
            {
                System.Windows.Forms.MessageBox.Show("Fail To Set Frequency", "Communication Error",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            // One reply is read after both packets, and only the read's success counts.
            uint dat = 0;
            System.Threading.Thread.Sleep(this.WRDelay);
            if (!this.ReadMcu(ref dat))
                return false;

            return true;
        }

        /// <summary>
        /// Records POWER first, then sends only the low 16 bits of p as two's complement in bytes 2
        /// and 3. For example, -17520 is 0xBB90, so the packet is 16 00 90 BB.
        /// </summary>
        public bool SetPower(int p)
        {
            POWER = p;
            byte[] txPow = BitConverter.GetBytes(p);
            txPow[3] = txPow[1];
            txPow[2] = txPow[0];
            txPow[1] = 0;
            txPow[0] = RFPOWER;
            if (!this.WriteMcu(txPow))
            {
                System.Windows.Forms.MessageBox.Show("Fail To Set Power", "Communication Error",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            uint dat = 0;
            System.Threading.Thread.Sleep(this.WRDelay);
            if (!this.ReadMcu(ref dat))
                return false;

            return true;
        }

        /// <summary>
        /// When the baseband is running and output is being switched on, the QMC correction and the
        /// power-limit query run again before the RF command. Set OUTPUT before calling.
        /// WriteMcu(byte[], string) also reads and checks the reply.
        /// </summary>
        public bool SetOutput()
        {
            if (this.BBG && this.OUTPUT)
            {
                if (!this.BbgCorrection())
                {
                    MessageBox.Show("Fail To Set Peform QMC Correction.", "BBG",
                   MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                if (!QueryOvp())
                {
                    MessageBox.Show("Fail To Query Power Limit.", "BBG",
                   MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }
            byte[] cmd = new byte[4];
            cmd[0] = RF;
            if (OUTPUT)
                cmd[1] = 1;
            else
                cmd[1] = 0;
            return this.WriteMcu(cmd, "Fail To Set Output.");
        }

        /// <summary>
        /// Set EXTREF before calling; the reply is checked as in SetOutput.
        /// </summary>
        public bool SetRef()
        {
            byte[] cmd = new byte[4];
            cmd[0] = REF;
            if (EXTREF)
                cmd[1] = 1;
            else
                cmd[1] = 0;
            return this.WriteMcu(cmd, "Fail To Set REF.");
        }

        /// <summary>
        /// SetVca0, SetVca1 and SetDsa each wait 5 ms, then send the low 24 bits of val, least
        /// significant byte first, after their command byte, and check the reply.
        /// </summary>
        public bool SetVca0(int val)
        {
            System.Threading.Thread.Sleep(5);
            byte[] cmd = new byte[4];
            byte[] data = BitConverter.GetBytes(val);
            cmd[0] = VCA0;
            cmd[1] = data[0];
            cmd[2] = data[1];
            cmd[3] = data[2];
            return this.WriteMcu(cmd, "Fail To Set VCA0.");
        }

        public bool SetVca1(int val)
        {
            System.Threading.Thread.Sleep(5);
            byte[] cmd = new byte[4];
            byte[] data = BitConverter.GetBytes(val);
            cmd[0] = VCA1;
            cmd[1] = data[0];
            cmd[2] = data[1];
            cmd[3] = data[2];
            return this.WriteMcu(cmd, "Fail To Set VCA1.");
        }

        public bool SetDsa(int val)
        {
            System.Threading.Thread.Sleep(5);
            byte[] cmd = new byte[4];
            byte[] data = BitConverter.GetBytes(val);
            cmd[0] = DSA;
            cmd[1] = data[0];
            cmd[2] = data[1];
            cmd[3] = data[2];
            return this.WriteMcu(cmd, "Fail To Set DSA.");
        }

        #region TF Card Operations
        /// <summary>
        /// Copies at most PageLength bytes from buf at startindex into a zeroed 512-byte page, so a
        /// short length leaves the rest of the page zero; 100 bytes leaves 412 zero bytes after
        /// them.
        /// </summary>
        public bool SWriteTF(byte[] buf, UInt32 tfaddress, int startindex, int length)
        {
            byte[] tfbuf = new byte[PageLength];

            int len = (length > PageLength) ? PageLength : length;
            Array.Copy(buf, startindex, tfbuf, 0, len);
            int ret = TFWrite(this.Handel, tfaddress, tfbuf);
            if (ret == 1)
                return true;
            return false;
        }

        /// <summary>
        /// Passes the buffer and page count to the native multi-page write unchanged.
        /// </summary>
        public bool WriteTFPages(byte[] tfbuf , UInt32 tfaddress, UInt32 pages)
        {
            int res = TFWritePages(this.Handel, tfaddress, pages, tfbuf);

            if (res == 1)
                return true;
            return false;
        }

        /// <summary>
        /// Success here is a native return equal to PageLength, not 1. Only after that are at most
        /// PageLength bytes copied into buf at startindex.
        /// </summary>
        public bool SReadTF(UInt32 tfaddress, byte[] buf, int startindex, int length)
        {
            byte[] tfbuf = new byte[PageLength];

            int len = (length > PageLength) ? PageLength : length;

            int res = TFRead(this.Handel, tfaddress, tfbuf);
            if (res != PageLength)
                return false;
            Array.Copy(tfbuf, 0, buf, startindex, len);
            return true;
        }

        /// <summary>
        /// Passes the buffer and page count to the native multi-page read unchanged; success is a
        /// return of 1.
        /// </summary>
        public bool ReadTFPages(byte[] tfbuf, UInt32 tfaddress, UInt32 pages)
        {
            int res = TFReadPages(this.Handel, tfaddress, pages, tfbuf);
            if (res == 1)
                return true;

            return false;
        }
        #endregion

        #region BBG Functions
        /// <summary>
        /// Number of 16-bit samples LoadWfmFile placed in data.
        /// </summary>
        public int WfmSampleCount
        {
            get { return this.data.Count; }
        }

        /// <summary>
        /// Reads a 512-byte header. Bytes 0 to 3 must be '#','W','F','M'. It takes the data byte
        /// length from the 64-bit value at 8, the DAC clock from 16, DacInx from 32, the DAC
        /// register word count from 48, the words from byte 64 on (4 bytes each), and a 32-bit
        /// power offset from byte 256. Any rejected header closes the file and returns with the
        /// earlier waveform state untouched.
        /// </summary>
        public void LoadWfmFile(string filename)
        {
            FileStream fs = new FileStream(filename, FileMode.Open);
            BinaryReader fr = new BinaryReader(fs, new UTF8Encoding());
            fr.BaseStream.Seek(0, System.IO.SeekOrigin.Begin);
            if (fr.BaseStream.Length < PageLength)
            {
                MessageBox.Show("Invalidate WaveForm Format", "BBG",
                   MessageBoxButtons.OK, MessageBoxIcon.Information);
                fr.Close();
                fs.Close();
                return;
            }
            databuffer = fr.ReadBytes(PageLength);
            if ((databuffer[0] != '#') || (databuffer[1] != 'W') || (databuffer[2] != 'F'))
            {
                MessageBox.Show("Invalidate WaveForm Format", "BBG",
                   MessageBoxButtons.OK, MessageBoxIcon.Information);
                fr.Close();
                fs.Close();
                return;
            }
            if (databuffer[3] != 'M')
            {
                MessageBox.Show("Invalidate WaveForm Format", "BBG",
                   MessageBoxButtons.OK, MessageBoxIcon.Information);
                fr.Close();
                fs.Close();
                return;
            }
            UInt64 datasize = BitConverter.ToUInt64(databuffer, 8);
            DacClock = BitConverter.ToUInt64(databuffer, 16);
            DacInx = BitConverter.ToUInt64(databuffer, 32);
            UInt64 dawreg = BitConverter.ToUInt64(databuffer, 48);
            // The register count must fit in the header after byte 64, that is (512 - 64) / 4 =
            // 112 words at most. The data length must fit an int and the bytes left in the file.
            if ((dawreg > (UInt64)(databuffer.Length - 64) / 4) ||
                (datasize > (UInt64)int.MaxValue) ||
                (datasize > (UInt64)(fr.BaseStream.Length - fr.BaseStream.Position)))
            {
                MessageBox.Show("Invalidate WaveForm Format", "BBG",
                   MessageBoxButtons.OK, MessageBoxIcon.Information);
                fr.Close();
                fs.Close();
                return;
            }
            this.dacreg.Clear();
            UInt32 temp = 0;
            for (UInt32 i = 0; i < dawreg; i++)
            {
                temp = BitConverter.ToUInt32(databuffer, 64 + (int)i * 4);
                this.dacreg.Add(temp);
            }
            // Kept as the header offset minus Wfm_Pwr_REF (8847); a header value of 9847 gives
            // 1000.
            this.Wfm_Pwr_Ofs = (short)BitConverter.ToInt32(databuffer, 256);
            this.Wfm_Pwr_Ofs -= Wfm_Pwr_REF;
            int datalen = (int)datasize;
            databuffer = fr.ReadBytes(datalen);
            this.data.Clear();
            // Samples are little-endian 16-bit pairs; an odd last byte is ignored.
            for (int i = 0; i < datalen / 2; i++)
            {
                temp = BitConverter.ToUInt16(databuffer, 2 * i);
                this.data.Add((short)temp);
            }
            fr.Close();
            fs.Close();
            // Runs after the streams are closed and sends the new power offset to the MCU with a
            // reply check.
            this.SetWfmPwrOfs();
        }

        /// <summary>
        /// Packs the samples little-endian into one buffer. Progress is reported every 65536
        /// samples as 10 + i × 80 / Count, so it moves between 10 and 90. waveformlength keeps the
        /// byte size for PlayWfm, and the chunked WriteDDR writes the buffer from address 0; its
        /// result is not checked here.
        /// </summary>
        private void WriteWFM(BackgroundWorker backgroundWorker1)
        {
            byte[] wfmbuffer = new byte[this.data.Count * 2];
            byte[] Shortbuffer;
            for (int i = 0; i < this.data.Count; i++)
            {
                Shortbuffer = BitConverter.GetBytes(this.data[i]);
                wfmbuffer[2 * i] = Shortbuffer[0];
                wfmbuffer[2 * i + 1] = Shortbuffer[1];
                if (i % 65536 == 0)
                    backgroundWorker1.ReportProgress(10 + (i * 80 / this.data.Count));
            }
            this.waveformlength = (ulong)wfmbuffer.Length;
            this.WriteDDR(0, wfmbuffer, waveformlength);
        }

        /// <summary>
        /// Builds an 8-byte clock packet: the command byte, the low byte of DacInx, then 6 bytes of
        /// a derived rate. The 8-byte packet is sent as two 4-byte packets, after which the
        /// waveform is uploaded.
        /// </summary>
        private void WriteDDR(BackgroundWorker backgroundWorker1)
        {
            byte[] ben = new byte[8];
            ben[0] = DACINX;
            ben[1] = (byte)DacInx;
            // hi = dacreg[8] - 0x150000 and lo = dacreg[7] - 0x140000; the rate is DacClock /
            // (2^32 / (hi << 16 + lo)). For hi = 1 and lo = 0 the divisor is 2^32 / 0x10000 =
            // 65536, so the rate is DacClock / 65536. When hi is 0 the rate stays 0.
            UInt64 val = dacreg[8] - 0x150000;
            if (val != 0)
            {
                val <<= 16;
                val += (dacreg[7] - 0x140000);
                val = 0x100000000 / val;
                val = DacClock / val;
            }
            byte[] bytes = BitConverter.GetBytes(val);
            Array.Copy(bytes, 0, ben, 2, 6);
            // The public WriteMcuDirect adds 0x80 to byte 0, so the device receives 0x92 for the
            // clock command; ben is changed in place.
            this.WriteMcuDirect(ben, "Fail To Set Clock.");
            this.WriteWFM(backgroundWorker1);

        }

        /// <summary>
        /// Order matters: clock and waveform upload, baseband enable, reset pulse, two register
        /// writes whose results are not checked, DAC setting 4, then every dacreg word over SPI
        /// with DAC setting 11 right after word 11. An early return skips the final progress
        /// report.
        /// </summary>
        public void PlayWfm(System.ComponentModel.BackgroundWorker backgroundWorker1)
        {
            this.WriteDDR(backgroundWorker1);
            //Write BBG Register
            if (!DacControl())
            {
                MessageBox.Show("Fail At BBG Control", "BBG Control",
                   MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (!DacReset())
            {
                MessageBox.Show("Fail To BBG RST", "BBG RST",
                   MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            this.WriteReg(session_num_cycles_REG, 0x1F);
            this.WriteReg(constant_modulation_phase_inc_REG, 0x2000);
            if (!this.SetDAC(0x04))
            {
                MessageBox.Show("Fail At BBG Control", "BBG Control",
                   MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            for (int i = 0; i < dacreg.Count; i++)
            {
                if (!this.DacSpiWrite(dacreg[i]))
                {
                    MessageBox.Show("Fail At BBG Control", "BBG Control",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                if (i == 11)
                {
                    if (!this.SetDAC(11))
                    {
                        MessageBox.Show("Fail At BBG Control", "BBG Control",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                }
            }
            // Addresses are in 8-byte units and stop points 8 units before the end: 4096 samples
            // are 8192 bytes, so stop = 1024 - 8 = 1016.
            this.addr_start = 0;
            this.addr_stop = (uint)(waveformlength / 8);
            this.addr_stop = addr_stop - 8;
            // Its result is not checked, so progress 100 is reported even if starting fails.
            BbgStart();
            backgroundWorker1.ReportProgress(100);
        }

        /// <summary>
        /// cmd[1] stays 0 when BBG is false; the reply is checked.
        /// </summary>
        private bool BbgSetStatus()
        {
            byte[] cmd = new byte[4];
            cmd[0] = MOD;
            if (this.BBG)
                cmd[1] = 1;
            return this.WriteMcu(cmd, "Fail To Set BBG Status.");
        }

        /// <summary>
        /// dacreg is created with the object and changed only by LoadWfmFile, so this reports
        /// whether a waveform header with register words has been loaded.
        /// </summary>
        public bool CheckBbg()
        {
            if ((this.dacreg == null) || (this.dacreg.Count == 0))
                return false;
            return true;
        }

        public bool BbgStart()
        {
            try
            {
                System.Threading.Thread.Sleep(10); // Wait For USB to Finish Sending Wavefrom, Othersize BBG Will Not Start Properly

                string msg;

                // BBG is set as soon as the DAC acknowledges, so a later failure in correction or
                // the power query leaves BBG true while returning false.
                if (!StartDAC(addr_start, addr_stop, out msg))
                {
                    MessageBox.Show("Input String Format Invalidate or Device Not Linked. \n" + msg, "Fail Start DAC",
                       MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                BBG = true;

                if (!this.BbgCorrection())
                {
                    MessageBox.Show("Fail To Set Peform QMC Correction", "BBG",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                if (!QueryOvp())
                {
                    MessageBox.Show("Fail To Query Power Limit.", "BBG",
                   MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                return BbgSetStatus();

            }
            catch
            {
                return false;
            }

        }

        /// <summary>
        /// The dialog appears only when more than one sample is loaded; BBG is cleared and the
        /// status is sent only after the DAC replies "STOP".
        /// </summary>
        public bool BbgStop()
        {
            try
            {
                string msg;

                if (!StopDAC(out msg))
                {
                    if (this.WfmSampleCount > 1)
                        MessageBox.Show("Device May Not Linked. \n" + msg, "Stop BBG",
                       MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                BBG = false;
                return BbgSetStatus();
            }
            catch
            {
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Index 1, 2 or 3 picks one of the native built-in waveform writers. Any other index shows
        /// a warning but still returns true.
        /// </summary>
        public bool LoadWaveform()
        {
            switch (WaveFormIndex)
            {
                case 1:
                    if (Write_Wavwform1(Handel) != 1)
                        return false;
                    break;
                case 2:
                    if (Write_Wavwform2(Handel) != 1)
                        return false;
                    break;
                case 3:
                    if (Write_Wavwform3(Handel) != 1)
                        return false;
                    break;
                default:
                    MessageBox.Show("Invalidate WaveForm, No Actions Maked.", "Waveform",
                   MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;

            }
            return true;
        }
        #region SineBuilder
        public void SinWaveBuilder(int nop_cycle, int num_samples)
        {
            UInt16[] data_i = new UInt16[num_samples];
            UInt16[] data_q = new UInt16[num_samples];
            byte[] bytearray;
            for (int i = 0; i < num_samples; i++)
            {
                data_i[i] = (UInt16)(32767 * Math.Cos(2 * Math.PI * i / nop_cycle) + 32768);
                data_q[i] = (UInt16)(32767 * Math.Sin(2 * Math.PI * i / nop_cycle) + 32768);
                bytearray = BitConverter.GetBytes(data_i[i]);
                this.writeBuf[4 * i] = bytearray[0];
                this.writeBuf[4 * i + 1] = bytearray[1];
                bytearray = BitConverter.GetBytes(data_q[i]);
                this.writeBuf[4 * i + 2] = bytearray[0];
                this.writeBuf[4 * i + 3] = bytearray[1];
            }
            return;
        }

        /// <summary>
        /// Same formula and byte layout as SinWaveBuilder(int, int), but each value passes through
        /// an Int16 cast before its two bytes are stored.
        /// </summary>
        public void SinWaveBuilder2(int nop_cycle, int num_samples)
        {
            Int16[] data_i = new Int16[num_samples];
            Int16[] data_q = new Int16[num_samples];
            byte[] bytearray;
            for (int i = 0; i < num_samples; i++)
            {
                data_i[i] = (Int16)(32767 * Math.Cos(2 * Math.PI * i / nop_cycle) + 32768);
                data_q[i] = (Int16)(32767 * Math.Sin(2 * Math.PI * i / nop_cycle) + 32768);
                bytearray = BitConverter.GetBytes(data_i[i]);
                this.writeBuf[4 * i] = bytearray[0];
                this.writeBuf[4 * i + 1] = bytearray[1];
                bytearray = BitConverter.GetBytes(data_q[i]);
                this.writeBuf[4 * i + 2] = bytearray[0];
                this.writeBuf[4 * i + 3] = bytearray[1];
            }
            return;
        }

        /// <summary>
        /// Same samples and layout, written into a new array of exactly num_samples × 4 bytes, so
        /// writeBuf's size doesn't limit it.
        /// </summary>
        public void SinWaveBuilder(int nop_cycle, int num_samples, out byte[] ar)
        {
            ar = new byte[num_samples * 4];
            UInt16[] data_i = new UInt16[num_samples];
            UInt16[] data_q = new UInt16[num_samples];
            byte[] bytearray;
            for (int i = 0; i < num_samples; i++)
            {
                data_i[i] = (UInt16)(32767 * Math.Cos(2 * Math.PI * i / nop_cycle) + 32768);
                data_q[i] = (UInt16)(32767 * Math.Sin(2 * Math.PI * i / nop_cycle) + 32768);
                bytearray = BitConverter.GetBytes(data_i[i]);
                ar[4 * i] = bytearray[0];
                ar[4 * i + 1] = bytearray[1];
                bytearray = BitConverter.GetBytes(data_q[i]);
                ar[4 * i + 2] = bytearray[0];
                ar[4 * i + 3] = bytearray[1];
            }
            return;
        }

        /// <summary>
        /// Each byte of each sample is added as its own short, so the collection holds 4 entries
        /// from 0 to 255 per sample, not 16-bit samples.
        /// </summary>
        public void SinWaveBuilder(int nop_cycle, int num_samples, out Collection<short> ar)
        {
            ar = new Collection<short>();
            UInt16[] data_i = new UInt16[num_samples];
            UInt16[] data_q = new UInt16[num_samples];
            byte[] bytearray;
            for (int i = 0; i < num_samples; i++)
            {
                data_i[i] = (UInt16)(32767 * Math.Cos(2 * Math.PI * i / nop_cycle) + 32768);
                data_q[i] = (UInt16)(32767 * Math.Sin(2 * Math.PI * i / nop_cycle) + 32768);
                bytearray = BitConverter.GetBytes(data_i[i]);
                ar.Add(bytearray[0]);
                ar.Add(bytearray[1]);
                bytearray = BitConverter.GetBytes(data_q[i]);
                ar.Add(bytearray[0]);
                ar.Add(bytearray[1]);
            }
            return;
        }
        #endregion

        /// <summary>
        /// Needs at least 4 bytes. WriteMcu already waits WRDelay after each packet and this waits
        /// WRDelay again, so each reply is read at least 2 × WRDelay after the last packet. Exactly
        /// one reply is read.
        /// </summary>
        private bool WriteMcu32(byte[] bCmd, out uint res)
        {
            res = 0;
            if (bCmd.Length < 4)
                return false;

            if (!this.WriteMcu(bCmd))
                return false;
            System.Threading.Thread.Sleep(this.WRDelay);
            if (!this.ReadMcu(ref res))
                return false;
            return true;
        }

        /// <summary>
        /// Same as WriteMcu32(byte[], out uint), but the pause before the reply read is the
        /// caller's delay in milliseconds.
        /// </summary>
        private bool WriteMcu32(byte[] bCmd, int delay, out uint res)
        {
            res = 0;
            if (bCmd.Length < 4)
                return false;

            if (!this.WriteMcu(bCmd))
                return false;
            System.Threading.Thread.Sleep(delay);
            if (!this.ReadMcu(ref res))
                return false;
            return true;
        }

        /// <summary>
        /// Sends data in 4-byte packets, each followed by a WRDelay wait; a short last chunk is
        /// zero-padded, so 6 bytes go out as d0 to d3, then d4 d5 00 00. An empty array sends
        /// nothing and returns true. It stops at the first failed packet.
        /// </summary>
        public bool WriteMcu(byte[] data)
        {
            byte[] cmd = new byte[4];

            int index = 0;
            while (index < data.Length)
            {
                if (data.Length - index < 4)
                {
                    Array.Clear(cmd, 0, 4);
                    Array.Copy(data, index, cmd, 0, data.Length - index);
                }
                else
                    Array.Copy(data, index, cmd, 0, 4);

                if (WriteMcu(Handel, cmd) != 1)
                    return false;
                System.Threading.Thread.Sleep(this.WRDelay);
                index += 4;
            }
            return true;
        }

        /// <summary>
        /// After the write it reads one reply and checks it, even when data spans many packets, as
        /// the 128-byte info block in SD_Append does.
        /// </summary>
        public bool WriteMcu(byte[] data, string errString)
        {
            if (!this.WriteMcu(data))
            {
                System.Windows.Forms.MessageBox.Show(errString, "Communication Error",
               System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return false;
            }
            System.Threading.Thread.Sleep(1);
            return CheckMcuRead(errString);
        }

        /// <summary>
        /// Waits 200 ms before the first packet and WRDelay before each packet, where WriteMcu
        /// waits after; it reads no reply. A short last chunk is zero-padded.
        /// </summary>
        private bool WriteMcuDirect(byte[] data)
        {
            byte[] cmd = new byte[4];
            int index = 0;
            System.Threading.Thread.Sleep(200);
            while (index < data.Length)
            {
                if (data.Length - index < 4)
                {
                    Array.Clear(cmd, 0, 4);
                    Array.Copy(data, index, cmd, 0, data.Length - index);
                }
                else
                    Array.Copy(data, index, cmd, 0, 4);
                System.Threading.Thread.Sleep(this.WRDelay);
                if (WriteMcuDirect(this.Handel, cmd) != 1)
                    return false;
                index += 4;
            }
            return true;
        }

        /// <summary>
        /// Adds 0x80 to the caller's data[0] in place, so the array passed in is changed and
        /// passing the same array twice adds 0x80 twice. No reply is read.
        /// </summary>
        public bool WriteMcuDirect(byte[] data, string errString)
        {
            data[0] += 0x80;
            if (!this.WriteMcuDirect(data))
            {
                System.Windows.Forms.MessageBox.Show(errString, "Communication Error",
               System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return false;
            }
            return true;
        }

        public bool ReadMcu(ref uint data)
        {
            if (ReadMcu(Handel, ref data) != 1)
                return false;
            return true;
        }
        /// <summary>
        /// The reply's low 3 bits must equal 1: 0x09 passes and 0x08 fails.
        /// </summary>
        private bool CheckMcuRead(string errString)
        {
            uint res = 0;
            if (!this.ReadMcu(ref res))
            {
                System.Windows.Forms.MessageBox.Show(errString, "Communication Error",
               System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return false;
            }
            if (res % 8 != 1)
            {
                System.Windows.Forms.MessageBox.Show(errString, "Communication Error",
               System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// SetWfmPwrOfs and SetQmcPwrOfs send their 16-bit signed offset little-endian in bytes 1
        /// and 2, and the reply is checked.
        /// </summary>
        private bool SetWfmPwrOfs()
        {
            byte[] cmd = new byte[4];
            cmd[0] = WFMOFS;
            byte[] data = BitConverter.GetBytes(this.Wfm_Pwr_Ofs);
            cmd[1] = data[0];
            cmd[2] = data[1];
            return this.WriteMcu(cmd, "Fail To Set WFMOFS.");
        }

        private bool SetQmcPwrOfs()
        {
            byte[] cmd = new byte[4];
            cmd[0] = QMCOFS;
            byte[] data = BitConverter.GetBytes(this.Qmc_Pwr_Ofs);
            cmd[1] = data[0];
            cmd[2] = data[1];
            return this.WriteMcu(cmd, "Fail To Set WFMOFS.");
        }

        ///<summary>
        ///OVP Query, byte[0] = 0x31
        ///Return True or False
        ///</summary>
        public bool QueryOvp()
        {
            byte[] cmd = new byte[4];
            cmd[0] = Query_OVP;
            cmd[1] = 0;
            cmd[2] = 0;
            cmd[3] = 0;

            uint res = 0;
            if (!WriteMcu32(cmd, out res))
                return false;
            // Any bit above the low byte means the limit is reached: 0x100 sets OVP and 0xFF
            // clears it. Returning true only means the query worked; OVP holds the result.
            if ((res / 256) != 0)
            {
                this.OVP = true;
                MessageBox.Show("Reached Output Power Limit!", "Power",
                   MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
                this.OVP = false;
            return true;
        }
        /// <summary>
        /// Size of one TF page and of one ALC or QMC page (256 16-bit values), and the header size
        /// read by LoadWfmFile.
        /// </summary>
        public const int PageLength = 512;

        //BBG REGISTERS
        const byte BBG_CTRL = 0x10;
        const byte BBG_RST = 0x11;
        const byte BBG_SPI_CTRL = 0x12;
        const byte BBG_SPI_ADDR = 0x13;
        const byte BBG_SPI_DAT = 0x14;
        const byte constant_modulation_phase_inc_REG = 0x15;
        const byte session_num_cycles_REG = 0x16;
        /// <summary>
        /// These four command bytes are instance fields rather than constants.
        /// </summary>
        private byte CAL_ADDR = 0x26;
        private byte CAL_CAL1 = 0x27;
        private byte CAL_WRITEPAGE = 0x28;
        private byte CAL_READINT = 0x29;

        const byte IDN = 0x2D;
        const byte QUERY_FH = 0x1E;
        const byte QUERY_FL = 0x1F;
        const byte QUERY_POWR = 0x20;
        const byte QUERY_STATE = 0x1D;

        /// <summary>
        /// Byte address where the ALC table starts; page n is written at ALC_ADDRESS + 512 × n.
        /// </summary>
        public const UInt32 ALC_ADDRESS = 0x016000;
        public const UInt32 QMC_ADDRESS = 0x011800;
        const byte QMC_RECORD = 0x2A;
        const byte QMC_PAGEADDR = 0x2B;
        const byte QMC_READ16 = 0x2C;
        /// <summary>
        /// Frequency where QMC band 0 begins; bands are 25,000,000 wide, in the same unit as
        /// FREQUENCY.
        /// </summary>
        const UInt64 QMC_FREQ_MIN = 400000000;
        /// <summary>
        /// Masks are 2 to the field width: 0x2000 gives a 14-bit offset field, and 0x1000 gives
        /// 13-bit gain and phase fields.
        /// </summary>
        const Int16 QMC_OFS_MASK = 0x2000;
        const Int16 QMC_Gain_MASK = 0x1000;
        const Int16 QMC_Phase_MASK = 0x1000;
        //Attribute
        ulong DacClock = 0;
        ulong DacInx = 0;
        uint addr_start;
        uint addr_stop;
        /// <summary>
        /// Updated by SetFrequency before sending and by QueryFrequecy; read by BbgCorrection.
        /// </summary>
        public UInt64 FREQUENCY = 0;
        public int POWER = 0;
        public const byte RFPOWER = 0x16;
        const byte FREQ_L = 0x15;
        const byte FREQ_H = 0x14;
        const byte RF = 24;
        const byte REF = 0x19;
        public const byte MOD = 23;
        /// <summary>
        /// OUTPUT and EXTREF are read by SetOutput and SetRef, so callers set them first.
        /// </summary>
        public bool OUTPUT = false;
        public bool EXTREF = false;
        const byte DSA = 35;
        const byte VCA0 = 36;
        const byte VCA1 = 37;
        const byte WFMOFS = 0x2F;
        const byte QMCOFS = 0x30;
        const byte Query_OVP = 0x31;
        short Wfm_Pwr_Ofs = 0;
        short Qmc_Pwr_Ofs = 0;
        public const byte WFMINFO = 0x1A;
        public int WaveFormIndex = 0;
        /// <summary>
        /// WRDelay is the wait in milliseconds around MCU packets and before reply reads; PageDelay
        /// is the wait around a page commit reply.
        /// </summary>
        public int WRDelay = 10;
        public int PageDelay = 10;
        /// <summary>
        /// Set and cleared by BbgStart and BbgStop; SetOutput and BbgSetStatus read it.
        /// </summary>
        public bool BBG = false;
        public bool OVP = false;
        public const byte DELWFM = 0x1B;
        public const byte WFMCLR = 0x1C;
        /// <summary>
        /// Samples from LoadWfmFile. databuffer is its read scratch, and waveformlength is the byte
        /// size last uploaded, which PlayWfm uses for the stop address.
        /// </summary>
        private Collection<short> data = new Collection<short>();
        byte[] databuffer = null;
        ulong waveformlength = 0;
        const int Wfm_Pwr_REF = 8847;
        const byte DACINX = 0x12;
        /// <summary>
        /// In-memory copy of the TF card list: entry count, page 0 contents, list entries, and
        /// PageAddress, the first free data page. The default 128 matches the value SD_Clear
        /// writes.
        /// </summary>
        private int WfmCount = 0;
        private SD_Page page0 = new SD_Page();
        public Collection<Wfm> WaveForms = new Collection<Wfm>();
        private uint PageAddress = 128;
        /// <summary>
        /// Checks a fixed 16-byte signature at the start of page 0, then takes the entry count from
        /// 0x20 and the first free page from 0x40. Entries sit 15 per page from page 8, 32 bytes
        /// each: name (16 bytes), year (16-bit at 16), month, day, hour, minute and second (bytes
        /// 18 to 22), start page at 24 and page count at 28. 31 entries fill pages 8, 9 and 10.
        /// </summary>
        public bool SD_Refresh()
        {
            this.page0.Read(this, 0);
            string str = Encoding.Default.GetString(this.page0.Data, 0, 16).Trim(new char[] { (Char)0x00 });
            if (str != "BelraTix AwgWfm")
            {
                MessageBox.Show("It Seems AWG WFM List Is Not Synchronized, Try Refresh Again.", "AWG",
                   MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }

            this.WfmCount = BitConverter.ToInt32(page0.Data, 0x20);
            this.PageAddress = BitConverter.ToUInt32(page0.Data, 0x40);
            SD_Page subpage = new SD_Page();
            // Number of list pages, rounded up: 31 entries give 2 full pages plus one more.
            int n = this.WfmCount / 15;
            if (this.WfmCount % 15 > 0)
                n++;
            this.WaveForms.Clear();
            Wfm wfm;
            for (int i = 0; i < n; i++)
            {
                subpage.Read(this, (uint)(8 + i));
                // Only the first WfmCount slots are in use; the last list page may be partly
                // filled.
                for (int k = 0; k < 15 && i * 15 + k < this.WfmCount; k++)
                {
                    // The display name is the stored name followed by "@YYYY-MM-DD hh:mm:ss",
                    // built from the entry's date bytes.
                    wfm = new Wfm();
                    wfm.WfmFileName = Encoding.Default.GetString(subpage.Data, k * 32, 16);
                    wfm.WfmFileName = wfm.WfmFileName.Trim(new char[] { (Char)0x00 });
                    wfm.WfmFileName += "@";
                    wfm.WfmFileName += BitConverter.ToUInt16(subpage.Data, k * 32 + 16).ToString("D4");
                    wfm.WfmFileName += "-";
                    wfm.WfmFileName += subpage.Data[k * 32 + 18].ToString("D2");
                    wfm.WfmFileName += "-";
                    wfm.WfmFileName += subpage.Data[k * 32 + 19].ToString("D2");
                    wfm.WfmFileName += " ";
                    wfm.WfmFileName += subpage.Data[k * 32 + 20].ToString("D2");
                    wfm.WfmFileName += ":";
                    wfm.WfmFileName += subpage.Data[k * 32 + 21].ToString("D2");
                    wfm.WfmFileName += ":";
                    wfm.WfmFileName += subpage.Data[k * 32 + 22].ToString("D2");
                    wfm.Address = BitConverter.ToUInt32(subpage.Data, k * 32 + 24);
                    wfm.filepages = BitConverter.ToUInt32(subpage.Data, k * 32 + 28);
                    this.WaveForms.Add(wfm);
                }
            }
            return true;
        }

        ///<summary>
        ///WAVFORM LIST MEMORY CLR
        ///</summary>
        public bool SD_Clear()
        {
            page0 = new SD_Page();
            byte[] str = Encoding.ASCII.GetBytes("BelraTix AwgWfm");
            Array.Copy(str, 0, page0.Data, 0, str.Length);
            page0.Data[32] = 0x00;
            page0.Data[64] = 0x80;
            page0.ApplySum16();
            this.PageAddress = 128;
            this.WfmCount = 0;
            if (!page0.Write(this, 0))
            {
                MessageBox.Show("Fail To Init Memory", "Awg Memory Init",
                   MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            byte[] cmd = new byte[4];
            cmd[0] = WFMCLR;
            if (!this.WriteMcu(cmd))
            {
                System.Windows.Forms.MessageBox.Show("Fail To Write Waveform Info.", "Communication Error",
               System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Expects at least one entry and page0 and WaveForms loaded by SD_Refresh. Entry index
        /// WfmCount - 1 sits on page 8 + index / 15 at byte (index % 15) × 32; with WfmCount = 16
        /// that is page 9, byte 0. The entry is zeroed, the count is lowered, and the first free
        /// page goes back to the removed waveform's start, so its pages are reused by the next
        /// append.
        /// </summary>
        public bool SD_DeleteLast()
        {
            SD_Page subpage = new SD_Page();
            uint n = (uint)(8 + (this.WfmCount - 1) / 15);
            if (!subpage.Read(this, n))
            {
                MessageBox.Show("Fail To Read AWG Memory.", "Awg Memory",
                   MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            int p = (this.WfmCount - 1) % 15 * 32;
            Array.Clear(subpage.Data, p, 32);
            subpage.ApplySum16();
            int a = 8 + (this.WfmCount - 1) / 15;
            if (!subpage.Write(this, (uint)a))
            {
                MessageBox.Show("Fail To Write AWG Memory.", "Awg Memory",
                   MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            //Update Head Info

            this.WfmCount--;
            byte[] bytes = BitConverter.GetBytes(this.WfmCount);
            Array.Copy(bytes, 0, page0.Data, 32, bytes.Length);

            int lastindex = this.WaveForms.Count - 1;
            this.PageAddress = this.WaveForms[lastindex].Address;
            bytes = BitConverter.GetBytes(this.PageAddress);
            Array.Copy(bytes, 0, page0.Data, 64, bytes.Length);
            page0.ApplySum16();
            if (!page0.Write(this, 0))
            {
                MessageBox.Show("Fail To Write AWG Memory.", "Awg Memory",
                   MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            // The removed index goes in bytes 2 and 3 (low 16 bits), and the reply is checked;
            // WaveForms loses its last item only after that succeeds.
            byte[] cmd = new byte[4];
            cmd[0] = DELWFM;
            cmd[1] = 0;
            bytes = BitConverter.GetBytes(lastindex);
            Array.Copy(bytes, 0, cmd, 2, 2);
            if (!this.WriteMcu(cmd, "Fail To Write Waveform Info."))
            {
                return false;
            }
            this.WaveForms.RemoveAt(lastindex);
            return true;
        }

        /// <summary>
        /// Writes the 512-byte header page at PageAddress, then the remaining data in blocks of up
        /// to 511 pages. After that it adds a list entry, updates page 0, and sends a 128-byte info
        /// block to the MCU. The list is refreshed first, so after a restart the count, the free
        /// page and page 0 are the card's.
        /// </summary>
        public bool SD_Append(string filename, BackgroundWorker background)
        {
            // Refreshing first also checks the card signature; addr starts at the first free page
            // and moves forward as pages are written.
            if (!this.SD_Refresh())
                return false;
            uint addr = this.PageAddress;
            byte[] info = new byte[128];
            FileStream fs = null;
            try
            {
                fs = new FileStream(filename, FileMode.Open);
                BinaryReader fr = new BinaryReader(fs, new UTF8Encoding());
                fr.BaseStream.Seek(0, System.IO.SeekOrigin.Begin);
                // Pages rounded up: 1,000,000 bytes gives 1953 full pages plus one partial page,
                // 1954 in all.
                int pages = (int)(fr.BaseStream.Length / PageLength);
                if (fr.BaseStream.Length % PageLength > 0)
                    pages++;
                SD_Page subpage = new SD_Page();

                subpage.Data = fr.ReadBytes(PageLength);
                string str = Encoding.Default.GetString(subpage.Data, 0, 8);
                if (str.Substring(0, 4) != "#WFM")
                {
                    MessageBox.Show("Invalidate WaveForm Format", "AWG",
                   MessageBoxButtons.OK, MessageBoxIcon.Information);
                    fr.Close();
                    fs.Close();
                    return false;
                }
                // The 128-byte info block for the MCU is laid out as: name at 0, date at 16, start
                // page at 20, header bytes 8 to 11 at 24, header bytes 16 to 19 at 28, header byte
                // 32 at 32, the register count (header byte 48) at 33, the new entry count at 34,
                // the register words from 36, the power offset at 120 and a derived clock at 124.
                Array.Copy(subpage.Data, 256, info, 120, 4);
                Array.Copy(subpage.Data, 8, info, 24, 4);
                Array.Copy(subpage.Data, 16, info, 28, 4);
                info[32] = subpage.Data[32];
                info[33] = subpage.Data[48];
                Array.Copy(subpage.Data, 64, info, 36, info[33] * 4);
                if (!subpage.Write(this, addr))
                {
                    MessageBox.Show("Fail To Write AWG Memory, Write WFM INFO", "AWG",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                    fr.Close();
                    fs.Close();
                    return false;
                }
                addr++;
                int leftcount = 511 * PageLength;

                // Writes 511 pages (261,632 bytes) at a time while more than that remains. For a
                // 1,000,000-byte file starting at page 128, the header takes page 128, three
                // blocks take pages 129 to 1661, and the 214,592-byte tail takes 420 pages, ending
                // with addr = 2082.
                while (fr.BaseStream.Length - fr.BaseStream.Position > leftcount)
                {
                    subpage.tfbuf = fr.ReadBytes(leftcount);
                    if (!subpage.WritePages(this, addr, 511))
                    {
                        MessageBox.Show("Fail To Write AWG Memory, Write WFM Page Data", "AWG",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                        fr.Close();
                        fs.Close();
                        return false;
                    }
                    background.ReportProgress((int)(100 * fr.BaseStream.Position / fr.BaseStream.Length));
                    addr += 511;
                }
                if (fr.BaseStream.Length > fr.BaseStream.Position)
                {
                    Array.Clear(subpage.tfbuf, 0, subpage.tfbuf.Length);
                    int len = (int)(fr.BaseStream.Length - fr.BaseStream.Position);
                    subpage.tfbuf = fr.ReadBytes(len);
                    // Rounds the tail up to whole pages: 1000 bytes becomes 1512, and 1512 / 512 =
                    // 2 pages.
                    if (len % PageLength > 0)
                        len += PageLength;
                    if (!subpage.WritePages(this, addr, (uint)len / PageLength))
                    {
                        MessageBox.Show("Fail To Write AWG Memory, Write WFM Page Data", "AWG",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                        fr.Close();
                        fs.Close();
                        return false;
                    }
                    addr += (uint)len / PageLength;
                }

                subpage = new SD_Page();
                // The new entry goes in slot WfmCount, still the old count, so it follows the last
                // existing entry on the same list page or starts the next one.
                uint update = (uint)(8 + this.WfmCount / 15);
                if (!subpage.Read(this, update))
                {
                    MessageBox.Show("Fail To Read AWG Memory.", "Awg Memory",
                   MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    fr.Close();
                    fs.Close();
                    return false;
                }
                int offset = this.WfmCount % 15 * 32;
                Array.Clear(subpage.Data, offset, 32);
                string wfmname = Path.GetFileNameWithoutExtension(filename);
                byte[] fileinfo = Encoding.ASCII.GetBytes(Path.GetFileName(wfmname));
                int fileinfolehgth = fileinfo.Length > 16 ? 16 : fileinfo.Length;
                Array.Copy(fileinfo, 0, subpage.Data, offset, fileinfolehgth);
                Array.Copy(fileinfo, 0, info, 0, fileinfolehgth);
                offset += 16;

                // The year is 4 bytes and spills into the month and day slots; the next two copies
                // overwrite them, so this order must stay. Each date part reads the clock again.
                fileinfo = BitConverter.GetBytes(DateTime.Now.Year);
                Array.Copy(fileinfo, 0, subpage.Data, offset, fileinfo.Length);
                Array.Copy(fileinfo, 0, info, 16, fileinfo.Length);
                offset += 2;
                fileinfo = BitConverter.GetBytes(DateTime.Now.Month);
                Array.Copy(fileinfo, 0, subpage.Data, offset, 1);
                Array.Copy(fileinfo, 0, info, 18, 1);
                offset += 1;
                fileinfo = BitConverter.GetBytes(DateTime.Now.Day);
                Array.Copy(fileinfo, 0, subpage.Data, offset, 1);
                Array.Copy(fileinfo, 0, info, 19, 1);
                offset += 1;
                fileinfo = BitConverter.GetBytes(DateTime.Now.Hour);
                Array.Copy(fileinfo, 0, subpage.Data, offset, 1);
                offset += 1;
                fileinfo = BitConverter.GetBytes(DateTime.Now.Minute);
                Array.Copy(fileinfo, 0, subpage.Data, offset, 1);
                offset += 1;
                fileinfo = BitConverter.GetBytes(DateTime.Now.Second);
                Array.Copy(fileinfo, 0, subpage.Data, offset, 1);
                // Skips byte 23, so the start page lands at byte 24 of the entry.
                offset += 2;
                // The start page is the old first free page, where the header page was written.
                fileinfo = BitConverter.GetBytes(this.PageAddress);
                Array.Copy(fileinfo, 0, subpage.Data, offset, fileinfo.Length);
                Array.Copy(fileinfo, 0, info, 20, fileinfo.Length);
                offset += 4;
                fileinfo = BitConverter.GetBytes(pages);
                Array.Copy(fileinfo, 0, subpage.Data, offset, fileinfo.Length);
                subpage.ApplySum16();
                update = (uint)(8 + this.WfmCount / 15);
                if (!subpage.Write(this, update))
                {
                    MessageBox.Show("Fail To Write AWG Memory.", "Awg Memory",
                   MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    fr.Close();
                    fs.Close();
                    return false;
                }
                // After the entry is written, page 0 gets the new count and the next free page
                // addr. WaveForms is not updated here; SD_Refresh rebuilds it.
                this.WfmCount++;
                fileinfo = BitConverter.GetBytes(this.WfmCount);
                Array.Copy(fileinfo, 0, page0.Data, 32, fileinfo.Length);
                info[34] = (byte)this.WfmCount;
                fileinfo = BitConverter.GetBytes(addr);
                Array.Copy(fileinfo, 0, page0.Data, 64, fileinfo.Length);
                page0.ApplySum16();
                if (!page0.Write(this, 0))
                {
                    MessageBox.Show("Fail To Write AWG Memory.", "Awg Memory",
                   MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    fr.Close();
                    fs.Close();
                    return false;
                }

                this.PageAddress = addr;
                byte[] cmd = new byte[4];
                cmd[0] = WFMINFO;
                cmd[1] = 0;
                cmd[2] = (byte)info.Length;
                cmd[3] = 0;

                // Bytes 64 and 68 of info are register words 7 and 8 (36 + 28 and 36 + 32). Their
                // low 16 bits form the divisor 2^32 / (word8 << 16 + word7), and header bytes 16
                // to 19 are divided by it. This gives the same rate as the clock packet in
                // WriteDDR(BackgroundWorker) when those words carry 0x15 and 0x14 in their upper
                // bits.
                UInt64 res1 = BitConverter.ToUInt16(info, 64);
                UInt64 res2 = BitConverter.ToUInt16(info, 68);
                UInt64 res3 = BitConverter.ToUInt32(info, 28);
                UInt64 tfClock = res2;
                tfClock <<= 16;
                tfClock += res1;
                if (tfClock != 0)
                {
                    tfClock = 0x100000000 / tfClock;
                    tfClock = res3 / tfClock;
                }
                byte[] tfWord = BitConverter.GetBytes(tfClock);
                Array.Copy(tfWord, 0, info, 124, 4);
                // The command announces a 128-byte block in byte 2; the block then goes out as 32
                // packets with one reply check. The results of both writes are not checked here.
                this.WriteMcu(cmd, "Fail To Write Waveform Command.");
                this.WriteMcu(info, "Fail To Write Waveform Info.");

                fr.Close();
                fs.Close();
            }
            catch
            {
                // Any exception, such as a file that can't be opened, closes the stream if it was
                // opened and returns false after a dialog.
                if (fs != null)
                    fs.Close();
                MessageBox.Show("Unkonwn Error.", "Awg",
                   MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            return true;
        }
    }
}
