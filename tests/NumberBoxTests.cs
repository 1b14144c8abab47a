/*
 * Tests a number box through simulated key presses. NewBox gives each test a box with the range 0
 * to 2,000,000,000 and the value 1,234,567. KeyedNumberBox calls OnKeyDown directly, so no window
 * or focus is needed. The tests check Number, the comma-grouped Text and the NumberChanged count.
 */
using System;
using System.Windows.Forms;
using RalvaVex.wsControls;
using Xunit;

namespace AwgPlayer.Tests
{
	public class NumberBoxTests
	{
		/// <summary>
		/// Raises KeyDown as a key press in the box would.
		/// </summary>
		class KeyedNumberBox : NumberBox
		{
			public KeyEventArgs Press(Keys key)
			{
				KeyEventArgs e = new KeyEventArgs(key);
				OnKeyDown(e);
				return e;
			}
		}

		static KeyedNumberBox NewBox()
		{
			KeyedNumberBox box = new KeyedNumberBox();
			box.NumberMin = 0;
			box.NumberMax = 2000000000;
			box.Number = 1234567;
			return box;
		}

		[Fact]
		public void UpAndDown_StepTheDigitBeforeTheCaret()
		{
			KeyedNumberBox box = NewBox();
			Assert.Equal("1,234,567", box.Text);
			int changes = 0;
			box.NumberChanged += (s, e) => changes++;

			// Caret 5 in "1,234,567" sits just after "1,234", so Up steps the thousands digit from
			// 4 to 5.
			box.SelectionStart = 5;
			box.Press(Keys.Up);
			Assert.Equal(1235567m, box.Number);
			Assert.Equal("1,235,567", box.Text);

			box.SelectionStart = box.Text.Length;
			box.Press(Keys.Down);
			box.Press(Keys.Down);
			Assert.Equal(1235565m, box.Number);
			// The one Up and the two Downs each raise NumberChanged, giving three.
			Assert.Equal(3, changes);
		}

		[Fact]
		public void LeftAndRight_MoveTheCaretOnePlace_AndAreHandled()
		{
			KeyedNumberBox box = NewBox();
			box.SelectionStart = 5;

			Assert.True(box.Press(Keys.Left).Handled);
			Assert.Equal(4, box.SelectionStart);
			Assert.True(box.Press(Keys.Right).Handled);
			Assert.Equal(5, box.SelectionStart);
		}

		[Fact]
		public void Number_IsClampedToTheRange()
		{
			KeyedNumberBox box = NewBox();

			box.Number = 5000000000;
			Assert.Equal(2000000000m, box.Number);
			Assert.Equal("2,000,000,000", box.Text);

			box.SelectionStart = box.Text.Length;
			box.Number = 3;
			box.Press(Keys.Down);
			box.Press(Keys.Down);
			box.Press(Keys.Down);
			box.Press(Keys.Down);
			// Four Downs from 3 would pass below zero, so the value stops at NumberMin.
			Assert.Equal(0m, box.Number);
		}

		[Fact]
		public void Enter_ParsesTheTypedText()
		{
			KeyedNumberBox box = NewBox();
			box.DecimalPlaces = 2;
			bool changed = false;
			box.NumberChanged += (s, e) => changed = true;

			box.Text = "9876543.219";
			box.Press(Keys.Return);

			Assert.True(changed);
			Assert.Equal(9876543.219m, box.Number);
			// Number keeps all three typed decimals, while Text is rounded to DecimalPlaces.
			Assert.Equal("9,876,543.22", box.Text);

			// Text that is not a number keeps the last one.
			box.Text = "98x";
			box.Press(Keys.Return);
			Assert.Equal(9876543.219m, box.Number);
			Assert.Equal("9,876,543.22", box.Text);
		}
	}
}
