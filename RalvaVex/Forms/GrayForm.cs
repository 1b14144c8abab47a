/*
 * Borderless, 90% opaque dark dialog that paints its own frame, logo and title, and can be dragged
 * by pressing anywhere on its surface. A small round close control sits at the top right. Clicking
 * it first sets DialogResult to Cancel, then calls Close, because the two handlers run in the
 * order they were subscribed.
 */
namespace RalvaVex.Forms
{
	using System;
	using System.Drawing;
	using System.Reflection;
	using System.Runtime.InteropServices;
	using System.Windows.Forms;

	public class GrayForm : Form
	{
		public wsSystemClose systemClose;

		[DllImport("user32.dll")]
		public static extern bool ReleaseCapture();

		[DllImport("user32.dll")]
		public static extern bool SendMessage(IntPtr hwnd, int wMsg, int wParam, int lParam);
		public const int WM_SYSCOMMAND = 0x0112;
		public const int SC_MOVE = 0xF010;
		public const int HTCAPTION = 0x0002;

		public Image Logo { get; set; }

		public GrayForm() {
			// The logo comes from an embedded resource; OnPaint skips drawing it whenever Logo is
			// null.
			Logo = Image.FromStream(Assembly.GetExecutingAssembly().GetManifestResourceStream("RalvaVex.Logo1.png"));
			InitializeComponent();
			this.MouseDown += GrayForm_MouseDown;
			// This must follow InitializeComponent, which creates systemClose and subscribes
			// subClose_Click first.
			systemClose.Click += systemClose_Click;
		}

		private void InitializeComponent() {
			systemClose = new wsSystemClose();
			this.SuspendLayout();
			// 
			// systemClose
			// 
			systemClose.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			systemClose.BackColor = Color.FromArgb(64, 64, 64);
			systemClose.ForeColor = Color.Wheat;
			systemClose.Location = new Point(278, 6);
			systemClose.Name = "systemClose";
			systemClose.Size = new Size(15, 15);
			systemClose.TabIndex = 0;
			systemClose.Click += subClose_Click;
			// 
			// GrayForm
			// 
			AutoScaleDimensions = new SizeF(9F, 19F);
			AutoScaleMode = AutoScaleMode.Font;
			BackColor = Color.FromArgb(64, 64, 64);
			ClientSize = new Size(300, 159);
			Controls.Add(systemClose);
			Font = new Font("Tahoma", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			ForeColor = Color.White;
			FormBorderStyle = FormBorderStyle.None;
			Margin = new Padding(4);
			Name = "GrayForm";
			Opacity = 0.90000000000000002D;
			ShowIcon = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "GrayForm";
			ResumeLayout(false);
		}

		private void systemClose_Click(object sender, EventArgs e) {
			Close();
		}

		public virtual void GrayForm_MouseDown(object sender, EventArgs e) {
			ReleaseCapture();
			// After mouse capture is released, SC_MOVE plus HTCAPTION (0xF012) makes Windows start
			// a move as if the caption bar had been grabbed.
			SendMessage(this.Handle, WM_SYSCOMMAND, SC_MOVE + HTCAPTION, 0);
		}

		private void subClose_Click(object sender, EventArgs e) {
			DialogResult = DialogResult.Cancel;
		}

		protected override void OnPaint(PaintEventArgs e) {
			base.OnPaint(e);
			Rectangle rBorder = this.DisplayRectangle;
			rBorder.Location = new Point(0, 0);
			rBorder.Inflate(-1, -1);
			// The 8-pixel pen is centred on a rectangle inset by 1, so part of the frame falls
			// outside the client area.
			Pen p = new Pen(Color.FromArgb(32, 32, 32), 8f);
			e.Graphics.DrawRectangle(p, rBorder);
			p.Dispose();
			if (Logo != null) e.Graphics.DrawImage(Logo, 10, 8, 22, 22);
			SolidBrush brush = new SolidBrush(this.ForeColor);
			e.Graphics.DrawString(this.Text, this.Font, brush, 36, 8);
			brush.Dispose();
		}
	}
}
