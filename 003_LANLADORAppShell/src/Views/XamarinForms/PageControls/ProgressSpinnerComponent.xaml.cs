/*
 * Shows a spinner with optional messages to its left, right, above and below, plus a progress
 * count and a percent string, all held in bindable properties that the component binds to itself.
 * Callers set ProgressMax, then call ProgressAdvance to raise ProgressDisplay, which starts the
 * spinner and recomputes ProgressPercent. Reset zeroes the count and stops the spinner. Setting
 * MessageAbove or MessageBelow runs AdjustAboveBelow, which pads the side messages against that
 * message's length and, for the above case, moves the spinner to a single row.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANLADOR.AppShell.Views.XamarinForms.PageControls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProgressSpinnerComponent : Grid
	{
		#region Data Members

		private const int waitIntervalMs = 900;

		/// <summary>
		/// Upper bound for ProgressDisplay and divisor for ProgressPercent. It stays 0 until set,
		/// which keeps ProgressPercent empty.
		/// </summary>
		private int _progressMax;

		#endregion
		#region Constructors / Destructor

		public ProgressSpinnerComponent()
		{
			InitializeComponent();

			// Makes the markup's bindings resolve against this component's own properties. Reset
			// must follow InitializeComponent because it touches the Spinner element created
			// there.
			BindingContext = this;
			Reset();
		}

		#endregion
		#region Instance Methods

		protected override void OnPropertyChanged(string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);

			// Only the top and bottom messages change layout. The side messages that
			// AdjustAboveBelow sets do not trigger it again.
			if (propertyName == "MessageAbove" || propertyName == "MessageBelow")
			{
				AdjustAboveBelow();
			}
		}

		/// <summary>
		/// MessageBelow wins over MessageAbove when both are set. PadLeft and PadRight take a total
		/// width, so each side text is padded to the difference of the lengths. For example, a
		/// 10-character MessageBelow and a 4-character MessageLeft give a fill of 6 and two leading
		/// spaces. Side text at least as long as the difference is left as is.
		/// </summary>
		private void AdjustAboveBelow()
		{
			if (!String.IsNullOrEmpty(MessageBelow))
			{
				int fill = MessageBelow.Length - MessageLeft.Length;
				MessageLeft = MessageLeft.PadLeft(fill > 0 ? fill : 0);

				fill = MessageBelow.Length - MessageRight.Length;
				MessageRight = MessageRight.PadRight(fill > 0 ? fill : 0);
			}
            else if(!String.IsNullOrEmpty(MessageAbove))
			{
				int fill = MessageAbove.Length - MessageLeft.Length;
				MessageLeft = MessageLeft.PadLeft(fill > 0 ? fill : 0);

				fill = MessageAbove.Length - MessageRight.Length;
				MessageRight = MessageRight.PadRight(fill > 0 ? fill : 0);

				// Only the above-message case moves the spinner, placing it alone in row 1,
				// beneath row 0.
				Grid.SetRowSpan(Spinner, 1);
				Grid.SetRow(Spinner, 1);
			}
		}

		#endregion
		#region Accessors

		public int ProgressMax
		{
			get { return _progressMax; }
			set
			{
				// Assigning the current value returns before any notification.
				if (_progressMax == value)
					return;

				if (_progressMax < 0)
					throw new NotSupportedException("ProgressMax must be greater than zero.");

				_progressMax = value;

				OnPropertyChanged("ProgressMax");
			}
		}

		#endregion
		#region Bindable Properties

		#region ProgressDisplayProperty

		public static readonly BindableProperty ProgressDisplayProperty =
			BindableProperty.Create("ProgressDisplay", typeof(int), typeof(ProgressSpinnerComponent), 0, BindingMode.TwoWay);
		public int ProgressDisplay
		{
			get { return (int)GetValue(ProgressDisplayProperty); }
			set
			{
				if (ProgressDisplay == value)
					return;

				SetValue(ProgressDisplayProperty, value);

				OnPropertyChanged("ProgressDisplay");
			}
		}

		#endregion
		#region ProgressPercentProperty

		public static readonly BindableProperty ProgressPercentProperty =
			BindableProperty.Create("ProgressPercent", typeof(string), typeof(ProgressSpinnerComponent), String.Empty, BindingMode.TwoWay);
		public string ProgressPercent
		{
			get { return (string)GetValue(ProgressPercentProperty); }
			set
			{
				// Like the other string setters here, this ignores case under the current culture.
				// A value that differs only in letter case is dropped, and the old text stays.
				if (String.Equals(ProgressPercent, value, StringComparison.CurrentCultureIgnoreCase))
					return;

				SetValue(ProgressPercentProperty, value);

				OnPropertyChanged("ProgressPercent");
			}
		}

		#endregion
		#region LabelFontSizeProperty

		public static readonly BindableProperty LabelFontSizeProperty =
			BindableProperty.Create("LabelFontSize", typeof(double), typeof(ProgressSpinnerComponent), 0.0, BindingMode.TwoWay);
		public double LabelFontSize
		{
			get { return (double)GetValue(LabelFontSizeProperty); }
			set
			{
				if (LabelFontSize == value)
					return;

				SetValue(LabelFontSizeProperty, value);

				OnPropertyChanged("LabelFontSize");
			}
		}

		#endregion
		#region MessageLeftProperty

		public static readonly BindableProperty MessageLeftProperty =
			BindableProperty.Create("MessageLeft", typeof(string), typeof(ProgressSpinnerComponent), String.Empty, BindingMode.TwoWay);
		public string MessageLeft
		{
			get { return (string)GetValue(MessageLeftProperty); }
			set
			{
				if (String.Equals(MessageLeft, value, StringComparison.CurrentCultureIgnoreCase))
					return;

				SetValue(MessageLeftProperty, value);

				OnPropertyChanged("MessageLeft");
			}
		}

		#endregion
		#region MessageRightProperty

		public static readonly BindableProperty MessageRightProperty =
			BindableProperty.Create("MessageRight", typeof(string), typeof(ProgressSpinnerComponent), String.Empty, BindingMode.TwoWay);
		public string MessageRight
		{
			get { return (string)GetValue(MessageRightProperty); }
			set
			{
				if (String.Equals(MessageRight, value, StringComparison.CurrentCultureIgnoreCase))
					return;

				SetValue(MessageRightProperty, value);

				OnPropertyChanged("MessageRight");
			}
		}

		#endregion
		#region MessageBelowProperty

		public static readonly BindableProperty MessageBelowProperty =
			BindableProperty.Create("MessageBelow", typeof(string), typeof(ProgressSpinnerComponent), String.Empty, BindingMode.TwoWay);
		public string MessageBelow
		{
			get { return (string)GetValue(MessageBelowProperty); }
			set
			{
				if (String.Equals(MessageBelow, value, StringComparison.CurrentCultureIgnoreCase))
					return;

				SetValue(MessageBelowProperty, value);
                
				OnPropertyChanged("MessageBelow");
			}
		}

		#endregion
		#region MessageAboveProperty

		public static readonly BindableProperty MessageAboveProperty =
			BindableProperty.Create("MessageAbove", typeof(string), typeof(ProgressSpinnerComponent), String.Empty, BindingMode.TwoWay);
		public string MessageAbove
		{
			get { return (string)GetValue(MessageAboveProperty); }
			set
			{
				if (String.Equals(MessageAbove, value, StringComparison.CurrentCultureIgnoreCase))
					return;
				
                SetValue(MessageAboveProperty, value);
				
                OnPropertyChanged("MessageAbove");
			}
		}

		#endregion
		#region ShowPercentCompleteProperty

		public static readonly BindableProperty ShowPercentCompleteProperty =
			BindableProperty.Create("ShowPercentComplete", typeof(bool), typeof(ProgressSpinnerComponent), true, BindingMode.TwoWay);
		public bool ShowPercentComplete
		{
			get { return (bool)GetValue(ShowPercentCompleteProperty); }
			set
			{
				if (ShowPercentComplete == value)
					return;

				SetValue(ShowPercentCompleteProperty, value);

				OnPropertyChanged("ShowPercentComplete");
			}
		}

		#endregion

		#endregion
		#region Methods

		public void ProgressAdvance(int addToProgressValue)
		{
			// A step that keeps the total within ProgressMax is applied and starts the spinner. An
			// overshoot clamps to ProgressMax without starting it. For example, with a max of 200,
			// 150 plus 30 gives 180, while 180 plus 80 would be 260, so the display becomes 200.
			if (ProgressDisplay + addToProgressValue <= ProgressMax)
			{
				ProgressDisplay = ProgressDisplay + addToProgressValue;

				SetInternalProgress();
			}
			else
				ProgressDisplay = ProgressMax;

			// Runs on both branches, so the percent text also follows a clamped value.
			SetProgressPercent();
		}

		public void Reset()
		{
			ProgressDisplay = 0;
			// The stop is queued to the UI thread rather than applied in place, so Reset can be
			// called from a background thread.
			Device.BeginInvokeOnMainThread(() => Spinner.IsRunning = false );
			SetProgressPercent();
		}

		private void SetProgressPercent()
		{
			// P0 multiplies by 100 and rounds to a whole percent in the current culture. For
			// example, 180 of 200 is 0.9 and shows as 90 percent. A ProgressMax of zero or less
			// yields empty text instead of dividing by zero.
			ProgressPercent = ProgressMax > 0 
				? string.Format("{0:P0}", ((double) ProgressDisplay /ProgressMax))
				: string.Empty;
		}

		private void SetInternalProgress()
		{
			// Only ProgressAdvance calls this. The start is queued to the UI thread, like Reset's
			// stop.
			Device.BeginInvokeOnMainThread(() => Spinner.IsRunning = true );
		}

		#endregion
	}
}
