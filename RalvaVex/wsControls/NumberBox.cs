namespace RalvaVex.wsControls
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;

	[ToolboxItem(true), ToolboxBitmap(typeof(NumericUpDown))]
	public class NumberBox : TextBox
	{
		public NumberBox() {
			this.BorderStyle = BorderStyle.None;
			this.Font = new Font("Swis721 Ex BT", 14.25f);
			this.ForeColor = Color.FromArgb(128, 255, 128);
			this.BackColor = Color.FromArgb(32, 32, 32);
			this.Size = new Size(175, 28);
			this.TextAlign = HorizontalAlignment.Right;
			this.DecimalPlaces = 0;
			// The range is set before Number, so the 4,000,000,000 start value is clamped to
			// NumberMax on the first UpdateText.
			this.Digits = 13;
			this.NumberMax = 1000000000;
			this.NumberMin = 50000000;
			this.Number = 4000000000;
			this.Interval = 1;
			this.KeyDown += NumberBox_KeyDown;
			this.MouseWheel += NumberBox_MouseWheel;
			this.LostFocus += NumberBox_LostFocus;
		}

		private void NumberBox_LostFocus(object sender, EventArgs e) {
			GetNumber();
			UpdateText();
			if (NumberChanged != null) NumberChanged(this, new EventArgs());
		}

		protected void NumberBox_KeyDown(object sender, KeyEventArgs e) {
			switch(e.KeyCode) {
			case Keys.Up:
				e.Handled = true;
				NumberUp();
				break;
			case Keys.Down:
				e.Handled = true;
				NumberDown();
				break;
			case Keys.Left:
				// The caret is kept at index 1 or later, so the step exponent never takes in the
				// leftmost position. The key is handled here, so the box does not move it again.
				e.Handled = true;
				if (SelectionStart > 1) SelectionStart--;
				else SelectionStart = 1;
				break;
			case Keys.Right:
				e.Handled = true;
				if (SelectionStart < Text.Length - 1) SelectionStart++;
				break;
			case Keys.Return:
				GetNumber();
				UpdateText();
				if(NumberChanged != null) NumberChanged(this, new EventArgs());
				break;
			}
		}
		private void NumberBox_Leave(object sender, EventArgs e) {
			GetNumber();
			UpdateText();
			if (NumberChanged != null) NumberChanged(this, new EventArgs());
		}

		private void NumberBox_MouseWheel(object sender, MouseEventArgs e) {
			if (e.Delta > 0) NumberUp();
			else NumberDown();
			UpdateText();
		}
		/// <summary>
		/// newString is built here but never read. GetNumber keeps the last number for text it
		/// cannot parse, and UpdateText then shows that number again.
		/// </summary>
		public bool ValidateText() {
			string newString = Text;
			int i = 1;
			while(i < newString.Length - 1) {
				if((newString[i] < '0' || newString[i] > '9') && newString[i] != ',' && newString[i] != '.') {
					newString = newString.Remove(i);
				} else i++;
			}
			try {
				GetNumber();
			} catch {
				return false;
			}
			UpdateText();
			return true;
		}
		/// <summary>
		/// Counts the separators to the right of the caret, so callers can work out the digit place
		/// under it, then parses Text with commas trimmed only from the ends. Text it cannot parse
		/// leaves number as it was.
		/// </summary>
		private int GetNumber() {
			int ss = SelectionStart;
			int iComma = 0;
			while(ss < Text.Length) {
				if (Text[ss] < '0' || Text[ss] > '9') iComma++;
				ss++;
			}
			string numberText = Text.Trim(new char[] { ',' });
			if (decimal.TryParse(numberText, out decimal parsed)) number = parsed;
			return iComma;
		}
		public decimal Number {
			get { return number; }
			set {
				if (number == value) return;
				number = value;
				UpdateText();
				if (NumberChanged != null) NumberChanged(this, new EventArgs());
			}
		}
		public decimal number;

		public int DecimalPlaces { get; set; }

		public ushort Digits { get; set; }

		public decimal NumberMin { get; set; }

		public decimal NumberMax { get; set; }

		public decimal Interval { get; set; }

		/// <summary>
		/// Clamps number to [NumberMin, NumberMax] and formats it with thousands commas. For
		/// example, 1234567 becomes "1,234,567". The caret keeps its distance from the end of the
		/// text.
		/// </summary>
		public virtual void UpdateText() {
			if (number < NumberMin) number = NumberMin;
			if (number > NumberMax) number = NumberMax;
			string strNumber = number.ToString("F" + DecimalPlaces.ToString());
			int iInsert = strNumber.Length;
			if (DecimalPlaces > 0) iInsert = strNumber.Length - DecimalPlaces - 1;
			while (iInsert > 3) {
				iInsert -= 3;
				strNumber = strNumber.Insert(iInsert, ",");
			}
			int num = Text.Length - SelectionStart; //keep cursor at position relative to last digit
			Text = strNumber;
			num = strNumber.Length - num;
			if (num < 1) num = 1;
			SelectionStart = (num > Text.Length) ? strNumber.Length : num;
		}
		public void NumberDown() {
			int iComma = GetNumber();
			// Steps by 10^(digits right of the caret). For example, "1,234,567" with the caret
			// before '5' gives 10^(3-1-0)=100. The step is never smaller than Interval.
			decimal decNumber = (decimal)Math.Pow(10, Text.Length - SelectionStart - iComma - DecimalPlaces);
			number -= Interval > decNumber ? Interval : decNumber;
			UpdateText();
			if (NumberChanged != null) NumberChanged(this, new EventArgs());
		}
		public void NumberUp() {
			int iComma = GetNumber();
			decimal decNumber = (decimal)Math.Pow(10, Text.Length - SelectionStart - iComma - DecimalPlaces);
			number += Interval > decNumber ? Interval : decNumber;
			UpdateText();
			if (NumberChanged != null) NumberChanged(this, new EventArgs());
		}

		public event EventHandler NumberChanged;
	}
}
