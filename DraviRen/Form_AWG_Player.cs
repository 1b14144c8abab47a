/*
 * Drives a USB-linked AWG from one window: it finds and opens a device, shows and sets its
 * frequency, power, RF output, baseband (BBG) and reference state, and manages waveforms stored in
 * the device's memory. Slow work (loading, playing or stopping a waveform, and writing or reading
 * stored waveforms) runs on one BackgroundWorker. The shared WorkType field picks which branch
 * DoWork, ProgressChanged and RunWorkerCompleted take, so every starter sets it just before
 * RunWorkerAsync, after checking IsBusy. All device calls go through the single device object,
 * which is also handed to the production form.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Text;
using System.Collections.ObjectModel;
using System.IO;
using System.Drawing;
using RalvaVex.Forms;
using RalvaVex;
using RalvaVex.wsControls;

namespace DraviRen
{

	public partial class Form_AWG_Player : GrayForm
	{
		/// <summary>
		/// If no device is found the constructor returns early, so the frequency and power handlers
		/// are never attached and no state is queried. With several devices none is linked until
		/// one is chosen in the list, so no state is queried either.
		/// </summary>
		public Form_AWG_Player()
		{
			InitializeComponent();
			// The window starts collapsed to a height of 130; WsRoundButton_Manual_Click toggles
			// it between that and the full 570 used by the designer layout.
			this.Size = new Size(330, 130);
			FormClosing += new FormClosingEventHandler(Form_AWG_Player_FormClosing);
			wsRoundButton_Production.Click += new EventHandler(WsRoundButton_Production_Click);
			// Fills the device list now; with exactly one device this selects it, which fires
			// SelectedIndexChanged and opens it before the handle check below.
			button_Search_Click(this, new EventArgs());
			if (combo_DeviceList.Items.Count < 1)
			{
				MessageBox.Show("No Device(s) Detected.", "AWG", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}

			// The handlers are attached only after a device is found, so the query results
			// assigned further down go through number and UpdateText rather than through these
			// handlers.
			numberBox_Frequency.NumberChanged += new EventHandler(NumberBox_Frequency_NumberChanged);
			numberBox_Pwr.NumberChanged += new EventHandler(NumberBox_Pwr_NumberChanged);

			listView_SD.Columns.Add("Address");
			listView_SD.Columns.Add("Length");
			// A zero handle means nothing was opened, e.g. several devices were listed and none is
			// selected yet, so the device is not queried.
			if (device.Handel == IntPtr.Zero) return;
			//Query Power & Frequency & Output Status
			System.Threading.Thread.Sleep(250);
			if (!device.QueryIdn(out string idn)) MessageBox.Show("Fail To Set Get Devie Info", "AWG", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			label_NumberOfDevices.Text = idn;
			System.Threading.Thread.Sleep(5);

			ulong f = 0;
			if (!device.QueryFrequecy(out f))
			{
				MessageBox.Show("Uable To Get Device Frequency.", "AWG", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			numberBox_Frequency.number = f;
			numberBox_Frequency.UpdateText();
			int p = -17500;
			if (!device.QueryPower(out p))
			{
				MessageBox.Show("Uable To Get Device Power.", "AWG", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			// The device reports power in hundredths, so -1750 becomes -17.50 in the box;
			// NumberBox_Pwr_NumberChanged multiplies by 100 on the way back.
			numberBox_Pwr.number = p / 100m;
			numberBox_Pwr.UpdateText();
			// QueryState writes straight into the device's OUTPUT, BBG and EXTREF fields, which
			// the click handlers later toggle and resend.
			if (!device.QueryState(out device.OUTPUT, out device.BBG, out device.EXTREF))
			{
				MessageBox.Show("Uable To Get Device Info.", "AWG", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			if (device.OUTPUT)
			{
				wsDarkLabel_RF.Text = "RF ON";
				wsDarkLabel_RF.ForeColor = Color.FromArgb(128, 255, 128);
			}
			else
			{
				wsDarkLabel_RF.Text = "RF OFF";
				wsDarkLabel_RF.ForeColor = Color.White;
			}
			if (device.BBG)
			{
				wsDarkLabel_BBG.Text = "BBG On";
				wsDarkLabel_BBG.ForeColor = Color.FromArgb(128, 255, 128);
			}
			else
			{
				wsDarkLabel_BBG.Text = "BBG Off";
				wsDarkLabel_BBG.ForeColor = Color.Red;
			}
			if (device.EXTREF)
			{
				wsDarkLabel_REF.Text = "Ext REF";
				wsDarkLabel_REF.ForeColor = Color.FromArgb(128, 255, 128);
			}
			else
			{
				wsDarkLabel_REF.Text = "Int REF";
				wsDarkLabel_REF.ForeColor = Color.White;
			}
			System.Threading.Thread.Sleep(10);
		}

		/// <summary>
		/// The single device object shared by every handler, the worker and the production form;
		/// Handel is zero until a list entry is opened.
		/// </summary>
		private Usb3Device device = new Usb3Device();
		private Form_Production fP = new Form_Production();
		private byte[] fbyte = new byte[8];
		private bool exMode = false;
		private OpenFileDialog ofd = new OpenFileDialog();
		private SaveFileDialog sfd = new SaveFileDialog();
		/// <summary>
		/// Chooses the branch of the worker's DoWork, ProgressChanged and RunWorkerCompleted; it
		/// must not change while the worker is busy.
		/// </summary>
		private WorkType WorkType = WorkType.None;

		private int WfmCount = 0;
		/// <summary>
		/// Starts at 128 but SD_Append reloads it from page 0 before using it.
		/// </summary>
		private uint PageAddress = 128u;
		/// <summary>
		/// Copy of the memory header page: the waveform count sits at byte 32 and the next free
		/// page address at byte 64.
		/// </summary>
		private SD_Page page0 = new SD_Page();
		private int wfmindex = 0;
		private string SD_FileName = string.Empty;
		/// <summary>
		/// Set from the selected list row by Button_SD_Read_Click and consumed by ReadWfm on the
		/// worker thread.
		/// </summary>
		private uint page_readaddress;
		private uint readpages;

		private void WsRoundButton_Production_Click(object sender, EventArgs e)
		{
			// A closed production form is disposed, so a new one is made; an already shown one is
			// left as it is.
			if (fP.IsDisposed) fP = new Form_Production();
			if (fP.IsShown) return;
			fP.Location = new Point(Location.X + Width, Location.Y);
			// The production form gets this same device object, so both windows act on one open
			// handle.
			fP.device = device;
			fP.Show();
		}

		private void Form_AWG_Player_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Answering No cancels the close; on Yes the baseband is stopped before RF output is
			// turned off, and only then is the device closed.
			if (MessageBox.Show("Sure to Quit?", "Close", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
			{
				if (device.BBG)
				{
					device.BbgStop();
					UpdateBbgStatus();
				}
				if (device.OUTPUT)
				{
					device.OUTPUT = false;
					if (!device.SetOutput()) System.Threading.Thread.Sleep(250);
				}
				if (!device.Close()) MessageBox.Show("Fail To Close Device.", "AWG", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			else e.Cancel = true;
		}
		private void NumberBox_Pwr_NumberChanged(object sender, EventArgs e)
		{
			// The box value is sent in hundredths, e.g. -17.5 becomes -1750; on failure the box
			// keeps the new value with no message.
			if (!device.SetPower((int)(numberBox_Pwr.Number * 100)))
			{
				return;
			}
			if (device.BBG)
			{
				// While baseband playback runs, a power change is followed by QueryOvp; its result
				// only ends the handler early.
				if (!device.QueryOvp()) return;
			}
		}
		private void NumberBox_Frequency_NumberChanged(object sender, EventArgs e)
		{
			// Frequency changes are refused while the baseband runs; the box still shows the value
			// that was typed.
			if (device.BBG)
			{
				MessageBox.Show("Please Stop Modulation Prior to Changing Frequency", "Operation Secquence", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			if (!device.SetFrequency((ulong)numberBox_Frequency.Number))
			{
				MessageBox.Show("Fail To Set Frequency.", "AWG", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
		}
		private void button_Search_Click(object sender, EventArgs e)
		{
			device.GetConnectedDevices();
			// If the serial query fails the combo keeps its previous entries.
			if (!device.GetDeviceSerial(out Collection<string> str)) return;
			
            combo_DeviceList.Items.Clear();
			for (int i = 0; i < str.Count; i++)
				combo_DeviceList.Items.Add("[" + i.ToString() + "] " + str[i]);
			// Auto-selection happens only for a single device; with several the user must pick
			// one.
			if(str.Count == 1) combo_DeviceList.SelectedIndex = 0; 
			
		}
		private void combo_DeviceList_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (device.Handel != IntPtr.Zero)
			{
				// A previously opened device is closed first so that only one handle is held at a
				// time.
				device.Close();
			}
			int nindex = combo_DeviceList.SelectedIndex;
			if (!device.GetHandelFromIndex(nindex)) return;
			if (!device.Open()) return;
			// The label shows the chosen index and the active device count, e.g. "#[0] of 2
			// Device(s) Linked.".
			label_NumberOfDevices.Text = "#[" + nindex.ToString() + "] of " + device.NumOfActiveDevices.ToString() + " Device(s) Linked.";
		}
		private void WsRoundButton_Manual_Click(object sender, EventArgs e)
		{
			exMode = !exMode;
			if (exMode) this.Height = 570;
			else this.Height = 130;
		}
		private void WsDarkLabel_REF_Click(object sender, EventArgs e)
		{
			// The flag is flipped first because SetRef sends the current EXTREF value; the label
			// follows the flag whether or not SetRef succeeded.
			device.EXTREF = !device.EXTREF;
			device.SetRef();
			if (device.EXTREF)
			{
				wsDarkLabel_REF.Text = "Ext REF";
				wsDarkLabel_REF.ForeColor = Color.FromArgb(128, 255, 128);
			}
			else
			{
				wsDarkLabel_REF.Text = "Int REF";
				wsDarkLabel_REF.ForeColor = Color.White;
			}
		}
		private void WsDarkLabel_RF_Click(object sender, EventArgs e)
		{
			// Same pattern as the reference toggle: flip OUTPUT, send it with SetOutput, then
			// redraw the label from the flag.
			device.OUTPUT = !device.OUTPUT;
			device.SetOutput();
			if (device.OUTPUT)
			{
				wsDarkLabel_RF.Text = "RF ON";
				wsDarkLabel_RF.ForeColor = Color.FromArgb(128, 255, 128);
			}
			else
			{
				wsDarkLabel_RF.Text = "RF OFF";
				wsDarkLabel_RF.ForeColor = Color.White;
			}
		}
		/// <summary>
		/// Redraws the BBG label from device.BBG; called after the worker finishes playing or
		/// stopping, and on close.
		/// </summary>
		private void UpdateBbgStatus()
		{
			if (device.BBG)
			{
				wsDarkLabel_BBG.Text = "BBG On";
				wsDarkLabel_BBG.ForeColor = Color.FromArgb(128, 255, 128);
			}
			else
			{
				wsDarkLabel_BBG.Text = "BBG Off";
				wsDarkLabel_BBG.ForeColor = Color.Red;
			}
		}
		private void WsDarkLabel_BBG_Click(object sender, EventArgs e)
		{
			// Starting needs a loaded waveform, but stopping is allowed with none loaded.
			if (device.WfmSampleCount < 1 && !device.BBG)
			{
				MessageBox.Show("Please Load WaveForm", "BBG", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
			if (backgroundWorker1.IsBusy)
			{
				MessageBox.Show("Thread Busy", "System", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			progressBar2.Style = ProgressBarStyle.Continuous;
			progressBar1.Value = 0;
			progressBar1.Visible = true;
			// The current BBG flag decides whether the worker plays the waveform or stops the
			// baseband.
			if (!device.BBG) WorkType = WorkType.PlayWfm;
			else WorkType = WorkType.BbgStop;
			backgroundWorker1.RunWorkerAsync();
		}
		private void WsDarkLabel_WFM_Click(object sender, EventArgs e)
		{
			if (device.BBG)
			{
				MessageBox.Show("Please Stop BBG, Then Load WaveForm","BBG",MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
			if (backgroundWorker1.IsBusy)
			{
				MessageBox.Show("Thread Busy", "System", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			// The file is only picked here; reading it into the device happens on the worker in
			// the LoadWfm branch.
			ofd.Filter = "WaveForm File (*.wfm)|*.wfm";
			ofd.RestoreDirectory = true;
			if (ofd.ShowDialog() != DialogResult.OK) return;
			WorkType = WorkType.LoadWfm;
			progressBar2.Style = ProgressBarStyle.Continuous;
			progressBar2.Value = 0;
			progressBar2.Visible = true;
			backgroundWorker1.RunWorkerAsync();
		}
		private void BackgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
		{
			switch (WorkType)
			{
				case WorkType.LoadWfm:
					device.LoadWfmFile(ofd.FileName);
					break;
				case WorkType.PlayWfm:
					// Only the branches that receive the worker can report progress; the others
					// finish without progress updates.
					device.PlayWfm(backgroundWorker1);
					break;
				case WorkType.BbgStop:
					device.BbgStop();
					break;
				case WorkType.WriteSD:
					device.SD_Append(SD_FileName, backgroundWorker1);
					break;
				case WorkType.ReadSD:
					// ReadWfm runs on the worker thread and uses sfd.FileName, page_readaddress
					// and readpages set beforehand on the UI thread.
					ReadWfm();
					break;
			}
		}
		private void BackgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			// BbgStop has no case here, so progress reports for it are ignored.
			switch (WorkType)
			{
				case WorkType.LoadWfm:
					progressBar1.Value = e.ProgressPercentage;
					break;
				case WorkType.PlayWfm:
					progressBar1.Value = e.ProgressPercentage;
					break;
				case WorkType.WriteSD:
					progressBar2.Value = e.ProgressPercentage;
					break;
				case WorkType.ReadSD:
					progressBar2.Value = e.ProgressPercentage;
					break;
			}
		}
		private void BackgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			switch (WorkType)
			{
				case WorkType.LoadWfm:
					wsDarkLabel_WFM.Text = ofd.FileName;
					break;
				case WorkType.PlayWfm:
					UpdateBbgStatus();
					break;
				case WorkType.BbgStop:
					UpdateBbgStatus();
					break;
				case WorkType.WriteSD:
					progressBar2.Visible = false;
					// After a write, the list is reloaded from the device so it shows the new
					// entry.
					Button_SD_Refresh_Click(this, new EventArgs());
					break;
				case WorkType.ReadSD:
					MessageBox.Show("Operation Complete!", "AWG", MessageBoxButtons.OK, MessageBoxIcon.Information);
					progressBar2.Visible = false;
					break;
			}
			// Both bars are hidden after every kind of work, whichever one was shown.
			progressBar1.Visible = false;
			progressBar2.Visible = false;
		}

		private void Button_SD_Refresh_Click(object sender, EventArgs e)
		{
			// The list is cleared only after a successful refresh, so a failed read keeps the
			// previous rows.
			if (!device.SD_Refresh())
			{
				MessageBox.Show("Fail To Read WFM Memory.", "WFM", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			listView_SD.Items.Clear();
			ListViewItem lvitem;
			for (int i = 0; i < device.WaveForms.Count; i++)
			{
				// Subitem 2 holds the start address and subitem 3 the page count;
				// Button_SD_Read_Click parses those two columns back.
				lvitem = new ListViewItem(listView_SD.Items.Count.ToString());
				lvitem.SubItems.Add(device.WaveForms[i].WfmFileName);
				lvitem.SubItems.Add(device.WaveForms[i].Address.ToString());
				lvitem.SubItems.Add(device.WaveForms[i].filepages.ToString());
				listView_SD.Items.Add(lvitem);
			}
			// A width of -1 makes each column fit its longest item.
			foreach (ColumnHeader col in listView_SD.Columns)
				col.Width = -1;
		}

		private void ReadWfm()
		{
			SD_Page page = new SD_Page();
			// FileMode.Create overwrites any existing file at the chosen path.
			BinaryWriter bw = new BinaryWriter(File.Open(sfd.FileName, FileMode.Create), new UTF8Encoding());
			uint nPage;
			// Pages are read in blocks of at most 31; e.g. readpages 70 gives blocks of 31, 31 and
			// 8 starting at offsets 0, 31 and 62.
			for (int i = 0; i < readpages; i += 31)
			{
				nPage = (uint)(readpages - i);
				if (nPage > 31) nPage = 31;
				if (!page.ReadPages(device, page_readaddress + (uint)i, nPage))
				{
					MessageBox.Show("Fail To Read AWG Memory",
						"AWG", MessageBoxButtons.OK, MessageBoxIcon.Information);
					bw.Close();
					return;
				}
				// Only the bytes of the pages just read are written, PageLength times nPage.
				bw.Write(page.tfbuf, 0, Usb3Device.PageLength * (int)nPage);
			}
			bw.Close();
		}

		private void Button_SD_Read_Click(object sender, EventArgs e)
		{
			if (listView_SD.SelectedIndices.Count < 1)
			{
				MessageBox.Show("No Wfm File Selected.", "AWG", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
			// The address and length are taken from the row's text, so they reflect the last
			// refresh rather than a fresh device query.
			wfmindex = listView_SD.SelectedIndices[0];
			page_readaddress = Convert.ToUInt32(listView_SD.Items[wfmindex].SubItems[2].Text);
			readpages = Convert.ToUInt32(listView_SD.Items[wfmindex].SubItems[3].Text);

			if (backgroundWorker1.IsBusy)
			{
				MessageBox.Show("Thread Busy", "System", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			sfd.RestoreDirectory = true;
			sfd.Filter = "WaveForm |*.wfm";

			if (sfd.ShowDialog() != DialogResult.OK) return;
			progressBar2.Value = 0;
			progressBar2.Style = ProgressBarStyle.Continuous;
			progressBar2.Visible = true;
			WorkType = WorkType.ReadSD;
			backgroundWorker1.RunWorkerAsync();
		}
		private void Button_SD_Init_Click(object sender, EventArgs e)
		{
			if (MessageBox.Show("All Data In AWG Memory Will Be Deleted, Contintue?",
				"Reset Awg Memory", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK) return;
			// The list is emptied only when the device reports that clearing succeeded.
			if (!device.SD_Clear())
			{
				MessageBox.Show("Fail To Clear WFM Memory", "WFM Memory", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			listView_SD.Items.Clear();
			MessageBox.Show("Operation Complete!", "Memory", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}
		/// <summary>
		/// Writes one .wfm file into device memory in order: an info page at PageAddress, the data
		/// pages after it, a directory entry, then the page 0 header with the new count and free
		/// address. It runs on the worker thread and always returns false after showing a message
		/// when any step fails. The count, the free address and page 0 are first read from the
		/// card, so a restart or a Clear in between leaves no stale positions.
		/// </summary>
		private bool SD_Append()
		{
			if (!device.SD_Refresh()) return false;
			page0.Read(device, 0);
			WfmCount = BitConverter.ToInt32(page0.Data, 32);
			PageAddress = BitConverter.ToUInt32(page0.Data, 64);
			uint NextAddress = PageAddress;
			byte[] attribute = new byte[128];
			FileStream fs = null;
			try
			{
				fs = new FileStream(SD_FileName, FileMode.Open);
				BinaryReader br = new BinaryReader(fs, new UTF8Encoding());
				br.BaseStream.Seek(0, SeekOrigin.Begin);
				// Rounded up to whole pages, e.g. a length of two pages plus one byte gives 3.
				int TotalPage = (int)(br.BaseStream.Length / Usb3Device.PageLength);
				if (br.BaseStream.Length % Usb3Device.PageLength > 0) TotalPage++;
				SD_Page page = new SD_Page();
				page.Data = br.ReadBytes(Usb3Device.PageLength);
				string header = System.Text.Encoding.Default.GetString(page.Data, 0, 8);
				// The first page is both checked for the "#WFM" tag and later written unchanged as
				// the info page.
				if (header.Substring(0, 4) != "#WFM")
				{
					MessageBox.Show("Invalidate WaveForm Format","AWG",MessageBoxButtons.OK, MessageBoxIcon.Information);
					br.Close();
					fs.Close();
					return false;
				}
				// Builds the 128-byte attribute block from fields of the first page; byte 33 holds
				// the number of 4-byte words copied from offset 64.
				Array.Copy(page.Data, 256, attribute, 120, 4);
				Array.Copy(page.Data, 8, attribute, 24, 4);
				Array.Copy(page.Data, 16, attribute, 28, 4);
				attribute[32] = page.Data[32];
				attribute[33] = page.Data[48];
				Array.Copy(page.Data, 64, attribute, 36, attribute[33] * 4);
				//write info page
				if (!page.Write(device, NextAddress))
				{
					MessageBox.Show("Fail To Write AWG Memory, Write WFM INFO", "AWG", MessageBoxButtons.OK, MessageBoxIcon.Information);
					br.Close();
					fs.Close();
					return false;
				}
				//write data
				NextAddress++;
				// Full blocks of 511 pages are written while more than one block remains; the
				// remainder goes out in the step below.
				int nBuffer = 511 * Usb3Device.PageLength;
				while ((br.BaseStream.Length - br.BaseStream.Position) > nBuffer)
				{
					page.tfbuf = br.ReadBytes(nBuffer);
					if (!page.WritePages(device, NextAddress, 511))
					{
						MessageBox.Show("Fail To Write AWG Memory, Write WFM Page Data", "AWG", MessageBoxButtons.OK, MessageBoxIcon.Information);
						br.Close();
						fs.Close();
						return false;
					}
					// Progress is the share of file bytes consumed so far, e.g. 100 * 5 MB / 20 MB
					// = 25.
					backgroundWorker1.ReportProgress((int)(100 * (br.BaseStream.Position) / br.BaseStream.Length));
					NextAddress += 511;
				}
				if (br.BaseStream.Length > br.BaseStream.Position)
				{
					Array.Clear(page.tfbuf, 0, page.tfbuf.Length);
					int cbytes = (int)(br.BaseStream.Length - br.BaseStream.Position);
					page.tfbuf = br.ReadBytes(cbytes);
					// Adding a page before the integer division rounds up, so a tail of 1.5 pages
					// is written as 2.
					if (cbytes % Usb3Device.PageLength > 0) cbytes += Usb3Device.PageLength;
					if (!page.WritePages(device, NextAddress, (uint)cbytes / Usb3Device.PageLength))
					{
						MessageBox.Show("Fail To Write AWG Memory, Write WFM Page Data", "AWG", MessageBoxButtons.OK, MessageBoxIcon.Information);
						br.Close();
						fs.Close();
						return false;
					}
					NextAddress += (uint)cbytes / Usb3Device.PageLength;
				}
				//write info
				page = new SD_Page();
				// The directory holds 15 entries of 32 bytes per page from page 8; e.g. WfmCount
				// 17 lands on page 9 at offset 2 * 32 = 64.
				uint nPage = (uint)(8 + WfmCount / 15);
				if (!page.Read(device, nPage))
				{
					MessageBox.Show("Fail To Read AWG Memory.", "Awg Memory", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					br.Close();
					fs.Close();
					return false;
				}
				int offset = (WfmCount % 15) * 32;
				Array.Clear(page.Data, offset, 32);
				//WAVEFORM FILE NAME
				string filename = Path.GetFileNameWithoutExtension(SD_FileName);
				// The name without extension is stored truncated to 16 bytes, in both the
				// directory entry and the attribute block.
				byte[] fbyte = Encoding.ASCII.GetBytes(Path.GetFileName(filename));
				Array.Copy(fbyte, 0, page.Data, offset, fbyte.Length > 16 ? 16 : fbyte.Length);
				Array.Copy(fbyte, 0, attribute, 0, fbyte.Length > 16 ? 16 : fbyte.Length);
				offset += 16;
				//TIME STAMP
				fbyte = BitConverter.GetBytes(System.DateTime.Now.Year);
				Array.Copy(fbyte, 0, page.Data, offset, fbyte.Length);
				Array.Copy(fbyte, 0, attribute, 16, fbyte.Length);
				offset += 2;
				fbyte = BitConverter.GetBytes(System.DateTime.Now.Month);
				Array.Copy(fbyte, 0, page.Data, offset, 1);
				Array.Copy(fbyte, 0, attribute, 18, 1);
				offset++;
				fbyte = BitConverter.GetBytes(System.DateTime.Now.Day);
				Array.Copy(fbyte, 0, page.Data, offset, 1);
				Array.Copy(fbyte, 0, attribute, 19, 1);
				offset++;
				fbyte = BitConverter.GetBytes(System.DateTime.Now.Hour);
				Array.Copy(fbyte, 0, page.Data, offset, 1);
				offset++;
				fbyte = BitConverter.GetBytes(System.DateTime.Now.Minute);
				Array.Copy(fbyte, 0, page.Data, offset, 1);
				offset++;
				fbyte = BitConverter.GetBytes(System.DateTime.Now.Second);
				Array.Copy(fbyte, 0, page.Data, offset, 1);
				offset += 2;
				//ADDRESS
				fbyte = BitConverter.GetBytes(PageAddress);
				Array.Copy(fbyte, 0, page.Data, offset, fbyte.Length);
				Array.Copy(fbyte, 0, attribute, 20, fbyte.Length);
				offset += 4;
				//LENGTH
				fbyte = BitConverter.GetBytes(TotalPage);
				Array.Copy(fbyte, 0, page.Data, offset, fbyte.Length);
				// The checksum is applied after every byte of the page has been set and before it
				// is written.
				page.ApplySum16();
				int iPage = 8 + WfmCount / 15;
				if (!page.Write(device, (uint)iPage))
				{
					MessageBox.Show("Fail To Write AWG Memory.", "Awg Memory", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					br.Close();
					fs.Close();
					return false;
				}
				//Add Count
				WfmCount++;
				fbyte = BitConverter.GetBytes(WfmCount);
				Array.Copy(fbyte, 0, page0.Data, 32, fbyte.Length);
				attribute[34] = (byte)WfmCount;
				//Free Address
				fbyte = BitConverter.GetBytes(NextAddress);
				Array.Copy(fbyte, 0, page0.Data, 64, fbyte.Length);
				page0.ApplySum16();
				if (!page0.Write(device, 0u))
				{
					MessageBox.Show("Fail To Write AWG Memory.", "Awg Memory", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					br.Close();
					fs.Close();
					return false;
				}
				// Moves the in-memory free address past this waveform's last page.
				PageAddress = NextAddress;
				byte[] cmd = new byte[4];
				// The 4-byte command announces the info block and its length, 128; the block
				// itself is sent by the next WriteMcu.
				cmd[0] = Usb3Device.WFMINFO;
				cmd[1] = 0;
				cmd[2] = (byte)attribute.Length;
				cmd[3] = 0;
				ulong finteger = BitConverter.ToUInt16(attribute, 64);
				ulong fdiv = BitConverter.ToUInt16(attribute, 68);
				ulong fconvert = BitConverter.ToUInt32(attribute, 28);
				ulong tfClock = fdiv;
				tfClock = tfClock << 16;
				// Combines the two 16-bit fields into one value; e.g. fdiv 1 and finteger 0 give
				// 65536, then 0x100000000 / 65536 = 65536 and the word at offset 124 becomes
				// fconvert / 65536.
				tfClock = tfClock + finteger;
				// A zero combined value skips the divisions and leaves 0 in the word.
				if (tfClock > 0)
				{
					tfClock = 0x100000000UL / tfClock;
					tfClock = fconvert / tfClock;
				}
				byte[] tfWord = BitConverter.GetBytes(tfClock);
				Array.Copy(tfWord, 0, attribute, 124, 4);
				device.WriteMcu(cmd, "Fail To Write Waveform Command.");
				device.WriteMcu(attribute, "Fail To Write Waveform Info.");
				br.Close();
				fs.Close();
				return true;
			}
			catch
			{
				// Closing the stream is enough here; the reader is not closed separately.
				if (fs != null) fs.Close();
				MessageBox.Show("Unkonwn Error.", "Awg", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}

		}
		private void Button_SD_Append_Click(object sender, EventArgs e)
		{
			
			if (backgroundWorker1.IsBusy)
			{
				MessageBox.Show("Thread Busy", "System", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			ofd.Filter = "WaveForm File (*.wfm)|*.wfm";
			ofd.RestoreDirectory = true;
			if (ofd.ShowDialog() != DialogResult.OK) return;
			// The path is kept in SD_FileName because the worker reads it after this handler
			// returns.
			SD_FileName = ofd.FileName;
			progressBar2.Value = 0;
			progressBar2.Style = ProgressBarStyle.Continuous;
			progressBar2.Visible = true;
			WorkType = WorkType.WriteSD;
			backgroundWorker1.RunWorkerAsync();
		}

		private void Button_SD_Delete_Click(object sender, EventArgs e)
		{
			if (!device.SD_DeleteLast())
			{
				MessageBox.Show("Fail To Remove WFM", 
					"WFM Memory", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			// A successful delete is followed by a refresh so the list drops the removed entry.
			Button_SD_Refresh_Click(this, new EventArgs());
		}
	}
}
