namespace DraviRen
{
	partial class Form_AWG_Player
	{
		/// <summary>
		/// 필수 디자이너 변수입니다.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// 사용 중인 모든 리소스를 정리합니다.
		/// </summary>
		/// <param name="disposing">관리되는 리소스를 삭제해야 하면 true이고, 그렇지 않으면 false입니다.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows 폼 디자이너에서 생성한 코드

		/// <summary>
		/// 디자이너 지원에 필요한 메서드입니다. 
		/// 이 메서드의 내용을 코드 편집기로 수정하지 마십시오.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form_AWG_Player));
			this.wsDarkPanel1 = new RalvaVex.wsControls.wsDarkPanel();
			this.wsDarkLabel_RF = new RalvaVex.wsControls.wsDarkLabel();
			this.wsDarkLabel_BBG = new RalvaVex.wsControls.wsDarkLabel();
			this.wsDarkLabel_REF = new RalvaVex.wsControls.wsDarkLabel();
			this.wsDarkLabel_Frequency = new RalvaVex.wsControls.wsDarkLabel();
			this.wsDarkLabel_Amplitude = new RalvaVex.wsControls.wsDarkLabel();
			this.wsDarkLabel_dBm = new RalvaVex.wsControls.wsDarkLabel();
			this.wsDarkLabel_Hz = new RalvaVex.wsControls.wsDarkLabel();
			this.numberBox_Pwr = new RalvaVex.wsControls.NumberBox();
			this.numberBox_Frequency = new RalvaVex.wsControls.NumberBox();
			this.wsDarkLabel_WFM = new RalvaVex.wsControls.wsDarkLabel();
			this.wsRoundButton_Manual = new RalvaVex.wsControls.wsRoundButton();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.button_SD_Init = new System.Windows.Forms.Button();
			this.button_SD_Read = new System.Windows.Forms.Button();
			this.progressBar2 = new System.Windows.Forms.ProgressBar();
			this.button_SD_Append = new System.Windows.Forms.Button();
			this.button_SD_Delete = new System.Windows.Forms.Button();
			this.listView_SD = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.button_SD_Refresh = new System.Windows.Forms.Button();
			this.groupBox_Device = new System.Windows.Forms.GroupBox();
			this.label_NumberOfDevices = new RalvaVex.wsControls.wsDarkLabel();
			this.button_Search = new System.Windows.Forms.Button();
			this.combo_DeviceList = new System.Windows.Forms.ComboBox();
			this.wsDarkLabel2 = new RalvaVex.wsControls.wsDarkLabel();
			this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
			this.wsRoundButton_Production = new RalvaVex.wsControls.wsRoundButton();
			this.wsDarkPanel1.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.groupBox_Device.SuspendLayout();
			this.SuspendLayout();
			// 
			// systemClose
			// 
			this.systemClose.Location = new System.Drawing.Point(303, 6);
			// 
			// wsDarkPanel1
			// 
			this.wsDarkPanel1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(32)))), ((int)(((byte)(32)))), ((int)(((byte)(32)))));
			this.wsDarkPanel1.Controls.Add(this.wsDarkLabel_RF);
			this.wsDarkPanel1.Controls.Add(this.wsDarkLabel_BBG);
			this.wsDarkPanel1.Controls.Add(this.wsDarkLabel_REF);
			this.wsDarkPanel1.Controls.Add(this.wsDarkLabel_Frequency);
			this.wsDarkPanel1.Controls.Add(this.wsDarkLabel_Amplitude);
			this.wsDarkPanel1.Controls.Add(this.wsDarkLabel_dBm);
			this.wsDarkPanel1.Controls.Add(this.wsDarkLabel_Hz);
			this.wsDarkPanel1.Controls.Add(this.numberBox_Pwr);
			this.wsDarkPanel1.Controls.Add(this.numberBox_Frequency);
			this.wsDarkPanel1.Location = new System.Drawing.Point(12, 34);
			this.wsDarkPanel1.Name = "wsDarkPanel1";
			this.wsDarkPanel1.Size = new System.Drawing.Size(306, 67);
			this.wsDarkPanel1.TabIndex = 1;
			// 
			// wsDarkLabel_RF
			// 
			this.wsDarkLabel_RF.AutoSize = true;
			this.wsDarkLabel_RF.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(32)))), ((int)(((byte)(32)))), ((int)(((byte)(32)))));
			this.wsDarkLabel_RF.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.wsDarkLabel_RF.ForeColor = System.Drawing.Color.Red;
			this.wsDarkLabel_RF.Location = new System.Drawing.Point(260, 50);
			this.wsDarkLabel_RF.Name = "wsDarkLabel_RF";
			this.wsDarkLabel_RF.Size = new System.Drawing.Size(40, 13);
			this.wsDarkLabel_RF.TabIndex = 8;
			this.wsDarkLabel_RF.Text = "RF Off";
			this.wsDarkLabel_RF.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.wsDarkLabel_RF.Click += new System.EventHandler(this.WsDarkLabel_RF_Click);
			// 
			// wsDarkLabel_BBG
			// 
			this.wsDarkLabel_BBG.AutoSize = true;
			this.wsDarkLabel_BBG.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(32)))), ((int)(((byte)(32)))), ((int)(((byte)(32)))));
			this.wsDarkLabel_BBG.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.wsDarkLabel_BBG.ForeColor = System.Drawing.Color.Red;
			this.wsDarkLabel_BBG.Location = new System.Drawing.Point(120, 51);
			this.wsDarkLabel_BBG.Name = "wsDarkLabel_BBG";
			this.wsDarkLabel_BBG.Size = new System.Drawing.Size(48, 13);
			this.wsDarkLabel_BBG.TabIndex = 7;
			this.wsDarkLabel_BBG.Text = "BBG Off";
			this.wsDarkLabel_BBG.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.wsDarkLabel_BBG.Click += new System.EventHandler(this.WsDarkLabel_BBG_Click);
			// 
			// wsDarkLabel_REF
			// 
			this.wsDarkLabel_REF.AutoSize = true;
			this.wsDarkLabel_REF.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(32)))), ((int)(((byte)(32)))), ((int)(((byte)(32)))));
			this.wsDarkLabel_REF.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.wsDarkLabel_REF.Location = new System.Drawing.Point(3, 51);
			this.wsDarkLabel_REF.Name = "wsDarkLabel_REF";
			this.wsDarkLabel_REF.Size = new System.Drawing.Size(47, 13);
			this.wsDarkLabel_REF.TabIndex = 6;
			this.wsDarkLabel_REF.Text = "Int REF";
			this.wsDarkLabel_REF.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.wsDarkLabel_REF.Click += new System.EventHandler(this.WsDarkLabel_REF_Click);
			// 
			// wsDarkLabel_Frequency
			// 
			this.wsDarkLabel_Frequency.AutoSize = true;
			this.wsDarkLabel_Frequency.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(32)))), ((int)(((byte)(32)))), ((int)(((byte)(32)))));
			this.wsDarkLabel_Frequency.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.wsDarkLabel_Frequency.Location = new System.Drawing.Point(3, 6);
			this.wsDarkLabel_Frequency.Name = "wsDarkLabel_Frequency";
			this.wsDarkLabel_Frequency.Size = new System.Drawing.Size(58, 13);
			this.wsDarkLabel_Frequency.TabIndex = 5;
			this.wsDarkLabel_Frequency.Text = "Frequency";
			// 
			// wsDarkLabel_Amplitude
			// 
			this.wsDarkLabel_Amplitude.AutoSize = true;
			this.wsDarkLabel_Amplitude.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(32)))), ((int)(((byte)(32)))), ((int)(((byte)(32)))));
			this.wsDarkLabel_Amplitude.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.wsDarkLabel_Amplitude.Location = new System.Drawing.Point(188, 5);
			this.wsDarkLabel_Amplitude.Name = "wsDarkLabel_Amplitude";
			this.wsDarkLabel_Amplitude.Size = new System.Drawing.Size(54, 13);
			this.wsDarkLabel_Amplitude.TabIndex = 4;
			this.wsDarkLabel_Amplitude.Text = "Amplitude";
			// 
			// wsDarkLabel_dBm
			// 
			this.wsDarkLabel_dBm.AutoSize = true;
			this.wsDarkLabel_dBm.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(32)))), ((int)(((byte)(32)))), ((int)(((byte)(32)))));
			this.wsDarkLabel_dBm.Location = new System.Drawing.Point(262, 21);
			this.wsDarkLabel_dBm.Name = "wsDarkLabel_dBm";
			this.wsDarkLabel_dBm.Size = new System.Drawing.Size(41, 19);
			this.wsDarkLabel_dBm.TabIndex = 3;
			this.wsDarkLabel_dBm.Text = "dBm";
			// 
			// wsDarkLabel_Hz
			// 
			this.wsDarkLabel_Hz.AutoSize = true;
			this.wsDarkLabel_Hz.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(32)))), ((int)(((byte)(32)))), ((int)(((byte)(32)))));
			this.wsDarkLabel_Hz.Location = new System.Drawing.Point(142, 21);
			this.wsDarkLabel_Hz.Name = "wsDarkLabel_Hz";
			this.wsDarkLabel_Hz.Size = new System.Drawing.Size(27, 19);
			this.wsDarkLabel_Hz.TabIndex = 2;
			this.wsDarkLabel_Hz.Text = "Hz";
			// 
			// numberBox_Pwr
			// 
			this.numberBox_Pwr.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(32)))), ((int)(((byte)(32)))), ((int)(((byte)(32)))));
			this.numberBox_Pwr.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.numberBox_Pwr.DecimalPlaces = 2;
			this.numberBox_Pwr.Digits = ((ushort)(13));
			this.numberBox_Pwr.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.numberBox_Pwr.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(255)))), ((int)(((byte)(128)))));
			this.numberBox_Pwr.Interval = new decimal(new int[] {
            5,
            0,
            0,
            131072});
			this.numberBox_Pwr.Location = new System.Drawing.Point(196, 20);
			this.numberBox_Pwr.Name = "numberBox_Pwr";
			this.numberBox_Pwr.Number = new decimal(new int[] {
            50000000,
            0,
            0,
            0});
			this.numberBox_Pwr.NumberMax = new decimal(new int[] {
            15,
            0,
            0,
            0});
			this.numberBox_Pwr.NumberMin = new decimal(new int[] {
            40,
            0,
            0,
            -2147483648});
			this.numberBox_Pwr.Size = new System.Drawing.Size(60, 22);
			this.numberBox_Pwr.TabIndex = 1;
			this.numberBox_Pwr.Text = "0.00";
			this.numberBox_Pwr.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// numberBox_Frequency
			// 
			this.numberBox_Frequency.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(32)))), ((int)(((byte)(32)))), ((int)(((byte)(32)))));
			this.numberBox_Frequency.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.numberBox_Frequency.DecimalPlaces = 0;
			this.numberBox_Frequency.Digits = ((ushort)(13));
			this.numberBox_Frequency.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.numberBox_Frequency.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(255)))), ((int)(((byte)(128)))));
			this.numberBox_Frequency.Interval = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.numberBox_Frequency.Location = new System.Drawing.Point(16, 20);
			this.numberBox_Frequency.Name = "numberBox_Frequency";
			this.numberBox_Frequency.Number = new decimal(new int[] {
            1000000000,
            0,
            0,
            0});
			this.numberBox_Frequency.NumberMax = new decimal(new int[] {
            -589934592,
            1,
            0,
            0});
			this.numberBox_Frequency.NumberMin = new decimal(new int[] {
            150000000,
            0,
            0,
            0});
			this.numberBox_Frequency.Size = new System.Drawing.Size(120, 22);
			this.numberBox_Frequency.TabIndex = 0;
			this.numberBox_Frequency.Text = "6,000,000,000";
			this.numberBox_Frequency.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// wsDarkLabel_WFM
			// 
			this.wsDarkLabel_WFM.AutoSize = true;
			this.wsDarkLabel_WFM.BackColor = System.Drawing.Color.Transparent;
			this.wsDarkLabel_WFM.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.wsDarkLabel_WFM.Location = new System.Drawing.Point(12, 108);
			this.wsDarkLabel_WFM.Name = "wsDarkLabel_WFM";
			this.wsDarkLabel_WFM.Size = new System.Drawing.Size(85, 13);
			this.wsDarkLabel_WFM.TabIndex = 7;
			this.wsDarkLabel_WFM.Text = "No WFM Loaded";
			this.wsDarkLabel_WFM.Click += new System.EventHandler(this.WsDarkLabel_WFM_Click);
			// 
			// wsRoundButton_Manual
			// 
			this.wsRoundButton_Manual.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
			this.wsRoundButton_Manual.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.wsRoundButton_Manual.ForeColor = System.Drawing.Color.Wheat;
			this.wsRoundButton_Manual.Lab = "M";
			this.wsRoundButton_Manual.Location = new System.Drawing.Point(282, 6);
			this.wsRoundButton_Manual.Name = "wsRoundButton_Manual";
			this.wsRoundButton_Manual.Size = new System.Drawing.Size(15, 15);
			this.wsRoundButton_Manual.TabIndex = 8;
			this.wsRoundButton_Manual.Click += new System.EventHandler(this.WsRoundButton_Manual_Click);
			// 
			// progressBar1
			// 
			this.progressBar1.Location = new System.Drawing.Point(243, 106);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(75, 15);
			this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
			this.progressBar1.TabIndex = 27;
			this.progressBar1.Value = 75;
			this.progressBar1.Visible = false;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.button_SD_Init);
			this.groupBox1.Controls.Add(this.button_SD_Read);
			this.groupBox1.Controls.Add(this.progressBar2);
			this.groupBox1.Controls.Add(this.button_SD_Append);
			this.groupBox1.Controls.Add(this.button_SD_Delete);
			this.groupBox1.Controls.Add(this.listView_SD);
			this.groupBox1.Controls.Add(this.button_SD_Refresh);
			this.groupBox1.ForeColor = System.Drawing.Color.White;
			this.groupBox1.Location = new System.Drawing.Point(9, 223);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(309, 333);
			this.groupBox1.TabIndex = 29;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Build-In WaveForm";
			// 
			// button_SD_Init
			// 
			this.button_SD_Init.BackColor = System.Drawing.Color.DimGray;
			this.button_SD_Init.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.button_SD_Init.Location = new System.Drawing.Point(240, 82);
			this.button_SD_Init.Name = "button_SD_Init";
			this.button_SD_Init.Size = new System.Drawing.Size(64, 30);
			this.button_SD_Init.TabIndex = 30;
			this.button_SD_Init.Text = "Clear";
			this.button_SD_Init.UseVisualStyleBackColor = false;
			this.button_SD_Init.Click += new System.EventHandler(this.Button_SD_Init_Click);
			// 
			// button_SD_Read
			// 
			this.button_SD_Read.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(32)))), ((int)(((byte)(32)))), ((int)(((byte)(32)))));
			this.button_SD_Read.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.button_SD_Read.Location = new System.Drawing.Point(240, 215);
			this.button_SD_Read.Name = "button_SD_Read";
			this.button_SD_Read.Size = new System.Drawing.Size(64, 30);
			this.button_SD_Read.TabIndex = 29;
			this.button_SD_Read.Text = "Read";
			this.button_SD_Read.UseVisualStyleBackColor = false;
			this.button_SD_Read.Click += new System.EventHandler(this.Button_SD_Read_Click);
			// 
			// progressBar2
			// 
			this.progressBar2.Location = new System.Drawing.Point(240, 61);
			this.progressBar2.Name = "progressBar2";
			this.progressBar2.Size = new System.Drawing.Size(60, 15);
			this.progressBar2.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
			this.progressBar2.TabIndex = 28;
			this.progressBar2.Value = 75;
			this.progressBar2.Visible = false;
			// 
			// button_SD_Append
			// 
			this.button_SD_Append.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(32)))), ((int)(((byte)(32)))), ((int)(((byte)(32)))));
			this.button_SD_Append.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.button_SD_Append.Location = new System.Drawing.Point(240, 251);
			this.button_SD_Append.Name = "button_SD_Append";
			this.button_SD_Append.Size = new System.Drawing.Size(64, 30);
			this.button_SD_Append.TabIndex = 12;
			this.button_SD_Append.Text = "Append";
			this.button_SD_Append.UseVisualStyleBackColor = false;
			this.button_SD_Append.Click += new System.EventHandler(this.Button_SD_Append_Click);
			// 
			// button_SD_Delete
			// 
			this.button_SD_Delete.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(32)))), ((int)(((byte)(32)))), ((int)(((byte)(32)))));
			this.button_SD_Delete.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.button_SD_Delete.Location = new System.Drawing.Point(240, 287);
			this.button_SD_Delete.Name = "button_SD_Delete";
			this.button_SD_Delete.Size = new System.Drawing.Size(64, 30);
			this.button_SD_Delete.TabIndex = 11;
			this.button_SD_Delete.Text = "Del Last";
			this.button_SD_Delete.UseVisualStyleBackColor = false;
			this.button_SD_Delete.Click += new System.EventHandler(this.Button_SD_Delete_Click);
			// 
			// listView_SD
			// 
			this.listView_SD.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
			this.listView_SD.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
			this.listView_SD.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.listView_SD.ForeColor = System.Drawing.Color.White;
			this.listView_SD.FullRowSelect = true;
			this.listView_SD.GridLines = true;
			this.listView_SD.HideSelection = false;
			this.listView_SD.Location = new System.Drawing.Point(9, 26);
			this.listView_SD.MultiSelect = false;
			this.listView_SD.Name = "listView_SD";
			this.listView_SD.Size = new System.Drawing.Size(225, 291);
			this.listView_SD.TabIndex = 10;
			this.listView_SD.UseCompatibleStateImageBehavior = false;
			this.listView_SD.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "#";
			this.columnHeader1.Width = 40;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "WaveForm";
			this.columnHeader2.Width = 200;
			// 
			// button_SD_Refresh
			// 
			this.button_SD_Refresh.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(32)))), ((int)(((byte)(32)))), ((int)(((byte)(32)))));
			this.button_SD_Refresh.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.button_SD_Refresh.Location = new System.Drawing.Point(240, 25);
			this.button_SD_Refresh.Name = "button_SD_Refresh";
			this.button_SD_Refresh.Size = new System.Drawing.Size(64, 30);
			this.button_SD_Refresh.TabIndex = 9;
			this.button_SD_Refresh.Text = "Refresh";
			this.button_SD_Refresh.UseVisualStyleBackColor = false;
			this.button_SD_Refresh.Click += new System.EventHandler(this.Button_SD_Refresh_Click);
			// 
			// groupBox_Device
			// 
			this.groupBox_Device.Controls.Add(this.label_NumberOfDevices);
			this.groupBox_Device.Controls.Add(this.button_Search);
			this.groupBox_Device.Controls.Add(this.combo_DeviceList);
			this.groupBox_Device.Controls.Add(this.wsDarkLabel2);
			this.groupBox_Device.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.groupBox_Device.ForeColor = System.Drawing.Color.White;
			this.groupBox_Device.Location = new System.Drawing.Point(9, 138);
			this.groupBox_Device.Name = "groupBox_Device";
			this.groupBox_Device.Size = new System.Drawing.Size(309, 79);
			this.groupBox_Device.TabIndex = 28;
			this.groupBox_Device.TabStop = false;
			this.groupBox_Device.Text = "Equipment Link";
			// 
			// label_NumberOfDevices
			// 
			this.label_NumberOfDevices.AutoSize = true;
			this.label_NumberOfDevices.BackColor = System.Drawing.Color.Transparent;
			this.label_NumberOfDevices.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label_NumberOfDevices.Location = new System.Drawing.Point(6, 59);
			this.label_NumberOfDevices.Name = "label_NumberOfDevices";
			this.label_NumberOfDevices.Size = new System.Drawing.Size(58, 13);
			this.label_NumberOfDevices.TabIndex = 10;
			this.label_NumberOfDevices.Text = "AWG Info:";
			// 
			// button_Search
			// 
			this.button_Search.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(32)))), ((int)(((byte)(32)))), ((int)(((byte)(32)))));
			this.button_Search.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.button_Search.Location = new System.Drawing.Point(240, 25);
			this.button_Search.Name = "button_Search";
			this.button_Search.Size = new System.Drawing.Size(60, 25);
			this.button_Search.TabIndex = 9;
			this.button_Search.Text = "Search";
			this.button_Search.UseVisualStyleBackColor = false;
			this.button_Search.Click += new System.EventHandler(this.button_Search_Click);
			// 
			// combo_DeviceList
			// 
			this.combo_DeviceList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.combo_DeviceList.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.combo_DeviceList.FormattingEnabled = true;
			this.combo_DeviceList.Location = new System.Drawing.Point(51, 26);
			this.combo_DeviceList.Name = "combo_DeviceList";
			this.combo_DeviceList.Size = new System.Drawing.Size(183, 22);
			this.combo_DeviceList.TabIndex = 1;
			this.combo_DeviceList.SelectedIndexChanged += new System.EventHandler(this.combo_DeviceList_SelectedIndexChanged);
			// 
			// wsDarkLabel2
			// 
			this.wsDarkLabel2.AutoSize = true;
			this.wsDarkLabel2.BackColor = System.Drawing.Color.Transparent;
			this.wsDarkLabel2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.wsDarkLabel2.Location = new System.Drawing.Point(6, 30);
			this.wsDarkLabel2.Name = "wsDarkLabel2";
			this.wsDarkLabel2.Size = new System.Drawing.Size(39, 13);
			this.wsDarkLabel2.TabIndex = 8;
			this.wsDarkLabel2.Text = "AWG#";
			this.wsDarkLabel2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// backgroundWorker1
			// 
			this.backgroundWorker1.WorkerReportsProgress = true;
			this.backgroundWorker1.WorkerSupportsCancellation = true;
			this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.BackgroundWorker1_DoWork);
			this.backgroundWorker1.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.BackgroundWorker1_ProgressChanged);
			this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.BackgroundWorker1_RunWorkerCompleted);
			// 
			// wsRoundButton_Production
			// 
			this.wsRoundButton_Production.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
			this.wsRoundButton_Production.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.wsRoundButton_Production.ForeColor = System.Drawing.Color.Wheat;
			this.wsRoundButton_Production.Lab = "P";
			this.wsRoundButton_Production.Location = new System.Drawing.Point(261, 6);
			this.wsRoundButton_Production.Name = "wsRoundButton_Production";
			this.wsRoundButton_Production.Size = new System.Drawing.Size(15, 15);
			this.wsRoundButton_Production.TabIndex = 30;
			// 
			// Form_AWG_Player
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.ClientSize = new System.Drawing.Size(330, 570);
			this.Controls.Add(this.wsRoundButton_Production);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.groupBox_Device);
			this.Controls.Add(this.progressBar1);
			this.Controls.Add(this.wsRoundButton_Manual);
			this.Controls.Add(this.wsDarkLabel_WFM);
			this.Controls.Add(this.wsDarkPanel1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "Form_AWG_Player";
			this.ShowInTaskbar = true;
			this.Text = "BelraTix AWG Player";
			this.Controls.SetChildIndex(this.wsDarkPanel1, 0);
			this.Controls.SetChildIndex(this.systemClose, 0);
			this.Controls.SetChildIndex(this.wsDarkLabel_WFM, 0);
			this.Controls.SetChildIndex(this.wsRoundButton_Manual, 0);
			this.Controls.SetChildIndex(this.progressBar1, 0);
			this.Controls.SetChildIndex(this.groupBox_Device, 0);
			this.Controls.SetChildIndex(this.groupBox1, 0);
			this.Controls.SetChildIndex(this.wsRoundButton_Production, 0);
			this.wsDarkPanel1.ResumeLayout(false);
			this.wsDarkPanel1.PerformLayout();
			this.groupBox1.ResumeLayout(false);
			this.groupBox_Device.ResumeLayout(false);
			this.groupBox_Device.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private RalvaVex.wsControls.wsDarkPanel wsDarkPanel1;
		private RalvaVex.wsControls.NumberBox numberBox_Pwr;
		private RalvaVex.wsControls.NumberBox numberBox_Frequency;
		private RalvaVex.wsControls.wsDarkLabel wsDarkLabel_dBm;
		private RalvaVex.wsControls.wsDarkLabel wsDarkLabel_Hz;
		private RalvaVex.wsControls.wsDarkLabel wsDarkLabel_Frequency;
		private RalvaVex.wsControls.wsDarkLabel wsDarkLabel_Amplitude;
		private RalvaVex.wsControls.wsDarkLabel wsDarkLabel_RF;
		private RalvaVex.wsControls.wsDarkLabel wsDarkLabel_BBG;
		private RalvaVex.wsControls.wsDarkLabel wsDarkLabel_REF;
		private RalvaVex.wsControls.wsDarkLabel wsDarkLabel_WFM;
		private RalvaVex.wsControls.wsRoundButton wsRoundButton_Manual;
		private System.Windows.Forms.ProgressBar progressBar1;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Button button_SD_Read;
		private System.Windows.Forms.ProgressBar progressBar2;
		private System.Windows.Forms.Button button_SD_Append;
		private System.Windows.Forms.Button button_SD_Delete;
		private System.Windows.Forms.ListView listView_SD;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.Button button_SD_Refresh;
		private System.Windows.Forms.GroupBox groupBox_Device;
		private System.Windows.Forms.ComboBox combo_DeviceList;
		private RalvaVex.wsControls.wsDarkLabel wsDarkLabel2;
		private System.ComponentModel.BackgroundWorker backgroundWorker1;
		private System.Windows.Forms.Button button_SD_Init;
		private RalvaVex.wsControls.wsDarkLabel label_NumberOfDevices;
		private System.Windows.Forms.Button button_Search;
		private RalvaVex.wsControls.wsRoundButton wsRoundButton_Production;
	}
}
