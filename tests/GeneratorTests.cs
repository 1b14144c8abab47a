/*
 * Drives Form_AWG_Player and Usb3Device against the one generator the USB library reports,
 * reaching private members by reflection. Field and SetField read and set fields, Click raises a
 * control's OnClick, and RunJob runs the background worker's handlers on the test thread. Each
 * test gets its own temporary folder for waveform files, which Dispose removes. The tests check
 * what the window shows once opened, read back through the device's queries what its controls
 * sent, and trace the card's page layout across writes, a deletion and a reopened device.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DraviRen;
using RalvaVex;
using RalvaVex.wsControls;
using Xunit;

namespace AwgPlayer.Tests
{
	/// <summary>
	/// The AWG player window and Usb3Device on the declcftusb3 stand-in (one generator). The tests
	/// of this class run one after another, as they share that generator. The file dialogs are
	/// answered by setting the file name they would give; no path here shows a MessageBox.
	/// </summary>
	public class GeneratorTests : IDisposable
	{
		/// <summary>
		/// Every field and method looked up is an instance non-public member. A wrong name makes
		/// GetField return null, and the test fails there.
		/// </summary>
		const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
		/// <summary>
		/// xUnit builds a new instance for each test, so each test has its own folder.
		/// </summary>
		readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

		public GeneratorTests()
		{
			Directory.CreateDirectory(folder);
		}

		public void Dispose()
		{
			Directory.Delete(folder, true);
		}

		static object Field(object owner, string name)
		{
			return owner.GetType().GetField(name, Private).GetValue(owner);
		}

		static void SetField(object owner, string name, object value)
		{
			owner.GetType().GetField(name, Private).SetValue(owner, value);
		}

		static T Find<T>(Form window, string name) where T : Control
		{
			// Single fails the test when the name is missing or matches more than one control; the
			// search covers all nested controls.
			return (T)window.Controls.Find(name, true).Single();
		}

		static void Click(Control control)
		{
			// OnClick is protected; invoking it runs the Click handlers without a shown window or
			// a message loop.
			typeof(Control).GetMethod("OnClick", Private).Invoke(control, new object[] { EventArgs.Empty });
		}

		/// <summary>
		/// Opens the window as Main does, and speeds up its device's MCU exchanges.
		/// </summary>
		static Form_AWG_Player OpenWindow(out Usb3Device device)
		{
			Form_AWG_Player window = new Form_AWG_Player();
			device = (Usb3Device)Field(window, "device");
			// This is set only after the constructor, so exchanges made while the window opens
			// still use the default delay.
			device.WRDelay = 0;
			return window;
		}

		/// <summary>
		/// Runs a job of the window's background worker, as its buttons start it, on this thread:
		/// the worker's own completion would be posted to a message loop that tests don't run.
		/// </summary>
		static void RunJob(Form_AWG_Player window, WorkType job)
		{
			object worker = Field(window, "backgroundWorker1");
			// The DoWork handler picks its job from this field.
			SetField(window, "WorkType", job);
			window.GetType().GetMethod("BackgroundWorker1_DoWork", Private).Invoke(window,
				new object[] { worker, new DoWorkEventArgs(null) });
			if (job != WorkType.ReadSD)  // shows "Operation Complete!"
				window.GetType().GetMethod("BackgroundWorker1_RunWorkerCompleted", Private).Invoke(window,
					new object[] { worker, new RunWorkerCompletedEventArgs(null, null, false) });
		}

		static Usb3Device Link()
		{
			Usb3Device device = new Usb3Device();
			device.WRDelay = 0;
			device.PageDelay = 0;
			// Exactly one generator must be reported, and index 0 gives its handle before Open.
			Assert.Equal(1, device.GetConnectedDevices());
			Assert.True(device.GetHandelFromIndex(0));
			Assert.True(device.Open());
			return device;
		}

		static BackgroundWorker Worker()
		{
			// The device methods report progress, and BackgroundWorker.ReportProgress throws
			// unless WorkerReportsProgress is set.
			return new BackgroundWorker { WorkerReportsProgress = true };
		}

		/// <summary>
		/// A waveform file as LoadWfmFile reads it: a 512-byte header ("#WFM", data size at 8, DAC
		/// clock at 16, index at 32, 12 DAC registers counted at 48 and stored from 64, registers 7
		/// and 8 giving a clock word), then the samples.
		/// </summary>
		string WriteWfm(string name, int dataBytes)
		{
			// For dataBytes 4096 the file is 4608 bytes. The samples are (byte)(i × 7), which
			// wraps every 256.
			byte[] file = new byte[512 + dataBytes];
			"#WFM".Select(c => (byte)c).ToArray().CopyTo(file, 0);
			BitConverter.GetBytes((ulong)dataBytes).CopyTo(file, 8);
			BitConverter.GetBytes(1000000000UL).CopyTo(file, 16);
			BitConverter.GetBytes(1UL).CopyTo(file, 32);
			BitConverter.GetBytes(12UL).CopyTo(file, 48);
			for (int i = 0; i < 12; i++)
				BitConverter.GetBytes((uint)(i << 16)).CopyTo(file, 64 + 4 * i);
			BitConverter.GetBytes(0x140000u).CopyTo(file, 64 + 4 * 7);
			BitConverter.GetBytes(0x154000u).CopyTo(file, 64 + 4 * 8);
			for (int i = 512; i < file.Length; i++)
				file[i] = (byte)(i * 7);
			string path = Path.Combine(folder, name);
			File.WriteAllBytes(path, file);
			return path;
		}

		[Fact]
		public void Start_LinksTheGeneratorAndShowsItsIdentityFrequencyAndPower()
		{
			Usb3Device generator = Link();
			Assert.True(generator.SetFrequency(2000000000));
			Assert.True(generator.SetPower(-1750));
			// QueryIdn's reply is what the window's label must show once it is opened.
			Assert.True(generator.QueryIdn(out string identity));

			using (Form_AWG_Player window = OpenWindow(out Usb3Device device)) {
				Assert.Equal(identity, Find<Control>(window, "label_NumberOfDevices").Text);
				Assert.Equal(2000000000m, Find<NumberBox>(window, "numberBox_Frequency").Number);
				// Power goes in as hundredths of a dB, so -1750 shows as -17.5.
				Assert.Equal(-17.5m, Find<NumberBox>(window, "numberBox_Pwr").Number);
				Assert.Equal("RF OFF", Find<Control>(window, "wsDarkLabel_RF").Text);

				Click(Find<Button>(window, "button_Search"));

				// Search lists the one generator and reports index 0 as linked.
				Assert.Equal(new object[] { "[0] AWG-STUB-0001" }, Find<ComboBox>(window, "combo_DeviceList").Items.Cast<object>());
				Assert.Equal("#[0] of 1 Device(s) Linked.", Find<Control>(window, "label_NumberOfDevices").Text);
			}
		}

		[Fact]
		public void FrequencyAndPowerBoxes_SendWhatTheQueriesReadBack()
		{
			using (Form_AWG_Player window = OpenWindow(out Usb3Device device)) {
				// Five bytes, split over the two frequency frames.
				Find<NumberBox>(window, "numberBox_Frequency").Number = 6543210987;
				// The box takes dB and the device reads back hundredths: -12.35 becomes -1235, and
				// a positive 7.5 gives 750.
				Find<NumberBox>(window, "numberBox_Pwr").Number = -12.35m;

				Assert.True(device.QueryFrequecy(out ulong frequency));
				Assert.Equal(6543210987UL, frequency);
				Assert.True(device.QueryPower(out int power));
				Assert.Equal(-1235, power);

				Find<NumberBox>(window, "numberBox_Pwr").Number = 7.5m;
				Assert.True(device.QueryPower(out power));
				Assert.Equal(750, power);
			}
		}

		[Fact]
		public void WindowButtons_ShowTheLowerPartAndTheProductionWindow_AndTheBodyDrags()
		{
			using (Form_AWG_Player window = OpenWindow(out Usb3Device device)) {
				Click(Find<Control>(window, "wsRoundButton_Manual"));
				// The Manual button toggles the window between 570 and 130 pixels high.
				Assert.Equal(570, window.Height);
				Click(Find<Control>(window, "wsRoundButton_Manual"));
				Assert.Equal(130, window.Height);

				Click(Find<Control>(window, "wsRoundButton_Production"));
				Form_Production production = (Form_Production)Field(window, "fP");
				Assert.True(production.IsShown);
				Assert.Same(device, production.device);
				// The production window opens against the player's right edge.
				Assert.Equal(window.Right, production.Left);
				// The window is modeless and outside the using block, so it is disposed here.
				production.Dispose();

				// Only checks that starting a drag on the body does not throw.
				window.GrayForm_MouseDown(window, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
			}
		}

		[Fact]
		public void RfAndReferenceLabels_ToggleWhatTheStateQueryReads()
		{
			using (Form_AWG_Player window = OpenWindow(out Usb3Device device)) {
				Control rf = Find<Control>(window, "wsDarkLabel_RF");
				Control reference = Find<Control>(window, "wsDarkLabel_REF");

				Click(rf);
				Click(reference);
				Assert.True(device.QueryState(out bool on, out bool modulation, out bool external));
				// Clicking RF and reference switches those two states and leaves modulation off.
				Assert.True(on && external && !modulation);
				Assert.Equal("RF ON", rf.Text);
				Assert.Equal("Ext REF", reference.Text);

				Click(rf);
				Click(reference);
				Assert.True(device.QueryState(out on, out modulation, out external));
				Assert.False(on || external);
				Assert.Equal("Int REF", reference.Text);
			}
		}

		[Fact]
		public void Waveform_LoadsPlaysAndStops()
		{
			string file = WriteWfm("tone.wfm", 4096);
			using (Form_AWG_Player window = OpenWindow(out Usb3Device device)) {
				Control bbg = Find<Control>(window, "wsDarkLabel_BBG");
				((OpenFileDialog)Field(window, "ofd")).FileName = file;

				// LoadWfm reads the file named in the open dialog, which is set above instead of
				// being shown.
				RunJob(window, WorkType.LoadWfm);
				Assert.Equal(file, Find<Control>(window, "wsDarkLabel_WFM").Text);
				// 4096 data bytes give 2048 samples of 2 bytes each.
				Assert.Equal(2048, device.WfmSampleCount);
				Assert.True(device.CheckBbg());

				RunJob(window, WorkType.PlayWfm);
				Assert.True(device.QueryState(out bool on, out bool modulation, out bool external));
				Assert.True(modulation);
				Assert.Equal("BBG On", bbg.Text);

				RunJob(window, WorkType.BbgStop);
				Assert.True(device.QueryState(out on, out modulation, out external));
				Assert.False(modulation);
				Assert.Equal("BBG Off", bbg.Text);
			}
		}

		[Fact]
		public void Card_StoresListsReadsAndDeletesWaveforms()
		{
			string first = WriteWfm("first.wfm", 2048), second = WriteWfm("second.wfm", 4096);
			using (Form_AWG_Player window = OpenWindow(out Usb3Device device)) {
				ListView list = Find<ListView>(window, "listView_SD");
				// Clearing the card first makes the page numbers below predictable.
				Assert.True(device.SD_Clear());
				SetField(window, "SD_FileName", first);
				RunJob(window, WorkType.WriteSD);
				SetField(window, "SD_FileName", second);
				RunJob(window, WorkType.WriteSD);

				Assert.Equal(2, list.Items.Count);
				Assert.StartsWith("first@", list.Items[0].SubItems[1].Text);
				// Each waveform file, header included, takes whole 512-byte pages. The first file
				// is 2560 bytes, so 5 pages from 128. The second is 4608 bytes, so 9 pages from
				// 133, which is 128 + 5.
				Assert.Equal(new[] { "128", "5", "133", "9" }, new[] {
					list.Items[0].SubItems[2].Text, list.Items[0].SubItems[3].Text,
					list.Items[1].SubItems[2].Text, list.Items[1].SubItems[3].Text });

				string copy = Path.Combine(folder, "copy.wfm");
				((SaveFileDialog)Field(window, "sfd")).FileName = copy;
				SetField(window, "page_readaddress", 133u);
				SetField(window, "readpages", 9u);
				// Reading the second waveform's 9 pages from 133 must give back its file byte for
				// byte.
				RunJob(window, WorkType.ReadSD);
				Assert.Equal(File.ReadAllBytes(second), File.ReadAllBytes(copy));

				Click(Find<Button>(window, "button_SD_Delete"));
				// One entry goes, and the rewrite below lands at 133, so the space freed there is
				// reused.
				Assert.Single(list.Items);
				SD_Page listPage = new SD_Page();
				Assert.True(listPage.Read(device, 8));
				// Bytes 32 to 63 of list page 8, the second entry's 32 bytes, are cleared by the
				// deletion.
				Assert.True(listPage.Data.Skip(32).Take(32).All(b => b == 0));
				SetField(window, "SD_FileName", first);
				RunJob(window, WorkType.WriteSD);
				Assert.Equal(2, list.Items.Count);
				Assert.Equal("133", list.Items[1].SubItems[2].Text);
				Assert.StartsWith("first@", list.Items[1].SubItems[1].Text);
			}

			// After a restart the next waveform goes after the two the card holds.
			Usb3Device restarted = Link();
			Assert.True(restarted.SD_Append(second, Worker()));
			SD_Page page0 = new SD_Page();
			Assert.True(page0.Read(restarted, 0));
			// Page 0 counts 3 entries at 0x20. The value 147 at 0x40 is 138 + 9: the appended
			// 9-page waveform starts at 138, after the 5-page one at 133.
			Assert.Equal(3, BitConverter.ToInt32(page0.Data, 0x20));
			Assert.Equal(147u, BitConverter.ToUInt32(page0.Data, 0x40));
		}

		[Fact]
		public void AlcAndQmcTables_AreWrittenAndCheckedBack()
		{
			Usb3Device device = Link();
			Collection<short> alc = new Collection<short>();
			Collection<ushort> qmc = new Collection<ushort>();
			// 256 entries of 2 bytes each make the 512-byte tables that the check reads.
			for (int i = 0; i < 256; i++) {
				alc.Add((short)(i * 97 - 9000));
				qmc.Add((ushort)(i * 131));
			}

			Assert.True(device.AlcWriteData(alc, Worker()));
			BackgroundWorker check = Worker();
			int reports = 0;
			check.ProgressChanged += (s, e) => reports++;
			Assert.True(device.AlcCheckData(alc, check));
			// One report for each 8 of the table's 512 bytes, then 100.
			Assert.Equal(512 / 8 + 1, reports);
			Assert.True(device.QmcWriteData(qmc, Worker()));
			Assert.True(device.QmcCheckData(qmc, Worker()));
		}

		[Fact]
		public void LibraryCalls_AreAcknowledged()
		{
			Usb3Device device = new Usb3Device { WRDelay = 0, PageDelay = 0 };
			byte[] serial = new byte[16];
			Assert.Equal(1, Usb3Device.GetSerial(serial, 0));
			byte[] unknown = (byte[])serial.Clone();
			unknown[12]++;  // "AWG-STUB-0002": no such generator
			// An unknown serial returns 0 and leaves the handle zero.
			Assert.Equal(0, Usb3Device.GetHandelBySerial(unknown, ref device.Handel));
			Assert.Equal(IntPtr.Zero, device.Handel);
			Assert.Equal(1, Usb3Device.GetHandelBySerial(serial, ref device.Handel));
			Assert.True(device.Open());

			Assert.True(device.ReadReg());
			Assert.True(device.GetDeviceConfig());
			Assert.NotEqual(string.Empty, device.DeviceProperty.Manufacturer);
			Assert.True(device.ConfigPLL(1, 2, 3, 4, 5));
			Assert.True(device.SetVca0(100) && device.SetVca1(-100) && device.SetDsa(0x123456));
			Assert.False(device.CheckBbg());
			// Loads waveform indexes 1 to 3 in turn, each of which must be acknowledged.
			for (device.WaveFormIndex = 1; device.WaveFormIndex <= 3; device.WaveFormIndex++)
				Assert.True(device.LoadWaveform());
		}

		[Fact]
		public void Close_ReleasesTheGenerator()
		{
			Usb3Device device = Link();
			uint reply = 0;
			Assert.True(device.ReadMcu(ref reply));

			Assert.True(device.Close());

			// After Close the same read fails, so the handle has been released.
			Assert.False(device.ReadMcu(ref reply));
		}
	}
}
