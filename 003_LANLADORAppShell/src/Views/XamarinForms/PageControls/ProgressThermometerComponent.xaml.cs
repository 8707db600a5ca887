using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANLADOR.AppShell.Views.XamarinForms.PageControls {

    /// <summary>
    /// Progress thermometer component.
    /// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProgressThermometerComponent : Grid {

        /// <summary>
        /// Gets or sets the progress display.
        /// </summary>
        /// <remarks>Default value is 0.</remarks>
        public static readonly BindableProperty ProgressDisplayProperty =
			BindableProperty.Create(
				"ProgressDisplay",
				typeof(int),
				typeof(ProgressThermometerComponent),
				0,
				BindingMode.TwoWay);

		/// <summary>
		/// Gets or sets the progress percent display.
		/// </summary>
		/// <remarks>Default value is "".</remarks>
		public static readonly BindableProperty ProgressPercentProperty =
			BindableProperty.Create(
				"ProgressPercent",
				typeof(string),
				typeof(ProgressThermometerComponent),
				string.Empty,
				BindingMode.TwoWay);

		/// <summary>
		/// Gets or sets the size of the label for all
		/// labels in this component.
		/// </summary>
		/// <remarks>Default value is 0.</remarks>
		public static readonly BindableProperty LabelFontSizeProperty =
			BindableProperty.Create(
				"LabelFontSize",
				typeof(double),
				typeof(ProgressThermometerComponent),
				0.0,
				BindingMode.TwoWay);

		/// <summary>
		/// Gets or sets the message left.
		/// </summary>
		/// <remarks>Default value is "".</remarks>
		public static readonly BindableProperty MessageLeftProperty =
			BindableProperty.Create(
				"MessageLeft",
				typeof(string),
				typeof(ProgressThermometerComponent),
				string.Empty,
				BindingMode.TwoWay);

		/// <summary>
		/// Gets or sets the message right.
		/// </summary>
		/// <remarks>Default value is "".</remarks>
		public static readonly BindableProperty MessageRightProperty =
			BindableProperty.Create(
				"MessageRight",
				typeof(string),
				typeof(ProgressThermometerComponent),
				string.Empty,
				BindingMode.TwoWay);

		/// <summary>
		/// Gets or sets the message below.
		/// </summary>
		/// <remarks>Default value is "".</remarks>
		public static readonly BindableProperty MessageBelowProperty =
			BindableProperty.Create(
				"MessageBelow",
				typeof(string),
				typeof(ProgressThermometerComponent),
				string.Empty,
				BindingMode.TwoWay);

		/// <summary>
		/// Gets or sets the message above.
		/// </summary>
		/// <remarks>Default value is "".</remarks>
		public static readonly BindableProperty MessageAboveProperty =
			BindableProperty.Create(
				"MessageAbove",
				typeof(string),
				typeof(ProgressThermometerComponent),
				string.Empty,
				BindingMode.TwoWay);

		/// <summary>
		/// Gets or sets a flag that indicates that any percent complete should be displayed
		/// or not.
		/// </summary>
		/// <remarks>Default value is true.</remarks>
		public static readonly BindableProperty ShowPercentCompleteProperty =
			BindableProperty.Create(
				"ShowPercentComplete",
				typeof(bool),
				typeof(ProgressThermometerComponent),
				true,
				BindingMode.TwoWay);

		/// <summary>
		/// The wait interval millisecond.
		/// </summary>
		const int waitIntervalMs = 900;
		/// <summary>
		/// The progress max.
		/// </summary>
		int progressMax = 100;

		/// <summary>
		/// Initializes a new instance of the <see cref="LANLADOR.AppShell.Views.XamarinForms.PageControls.ProgressThermometerComponent"/> class.
		/// </summary>
		public ProgressThermometerComponent() {
			InitializeComponent();

			// The XAML labels bind to MessageAbove, ProgressPercent, LabelFontSize and the other
			// properties on this control itself, so the control must be its own binding context
			// for those bindings to resolve.
			BindingContext = this;

			// This has to come after InitializeComponent because Reset touches MainProgressBar. It
			// also overrides the XAML's Progress="1" so the bar starts empty.
			Reset();
		}

        /// <summary>
        /// Gets or sets the value of the progress max.
        /// </summary>
        /// <value>The progress max.</value>
		public int ProgressMax {
			get {
				return progressMax;
			}
			set {
				// ProgressMax is a plain field rather than a bindable property, so XAML bindings
				// cannot target it. Changing it does not recompute the percent or the bar until
				// the next ProgressAdvance or Reset.
				if (progressMax == value) {
					return;
				}

				progressMax = value;
				OnPropertyChanged("ProgressMax");
			}
		}

        /// <summary>
        /// Gets or sets the value of the progress display.
        /// </summary>
        /// <value>The progress display.</value>
		public int ProgressDisplay {
			get {
				return (int)GetValue(ProgressDisplayProperty);
			}
			set {
				// Returning on an equal value keeps repeated sets from raising change
				// notifications.
				if (ProgressDisplay == value) {
					return;
				}

				SetValue(ProgressDisplayProperty, value);
				OnPropertyChanged("ProgressDisplay");
			}
		}

        /// <summary>
        /// Gets or sets the value of the progress percent.
        /// </summary>
        /// <value>The progress percent.</value>
	    public string ProgressPercent {
            get {
				return (string)GetValue(ProgressPercentProperty);
			}
			set {
				// Ordinal comparison treats two nulls as equal and compares strings exactly,
				// without culture rules.
				if (string.Equals(ProgressPercent, value, System.StringComparison.Ordinal)) {
					return;
				}

				SetValue(ProgressPercentProperty, value);
				OnPropertyChanged("ProgressPercent");
			}
		}

        /// <summary>
        /// Gets or sets the message left.
        /// </summary>
        /// <value>The message left.</value>
		public string MessageLeft {
			get {
				return (string)GetValue(MessageLeftProperty);
			}
			set {
				if (string.Equals(MessageLeft, value, System.StringComparison.Ordinal)) {
					return;
				}

				SetValue(MessageLeftProperty, value);
				OnPropertyChanged("MessageLeft");
			}
		}

        /// <summary>
        /// Gets or sets the message right.
        /// </summary>
        /// <value>The message right.</value>
		public string MessageRight {
			get {
				return (string)GetValue(MessageRightProperty);
			}
			set {
				if (string.Equals(MessageRight, value, System.StringComparison.Ordinal)) {
					return;
				}

				SetValue(MessageRightProperty, value);
				OnPropertyChanged("MessageRight");
			}
		}

        /// <summary>
        /// Gets or sets the message above.
        /// </summary>
        /// <value>The message above.</value>
		public string MessageAbove {
			get {
				return (string)GetValue(MessageAboveProperty);
			}
			set {
				if (string.Equals(MessageAbove, value, System.StringComparison.Ordinal)) {
					return;
				}

				SetValue(MessageAboveProperty, value);
				OnPropertyChanged("MessageAbove");
			}
		}

        /// <summary>
        /// Gets or sets the message below.
        /// </summary>
        /// <value>The message below.</value>
		public string MessageBelow {
			get {
				return (string)GetValue(MessageBelowProperty);
			}
			set {
				if (string.Equals(MessageBelow, value, System.StringComparison.Ordinal)) {
					return;
				}

				SetValue(MessageBelowProperty, value);
				OnPropertyChanged("MessageBelow");
			}
		}

        /// <summary>
        /// Gets or sets a value indicating whether to show percent complete.
        /// </summary>
        /// <value><c>true</c> if show percent complete; otherwise, <c>false</c>.</value>
		public bool ShowPercentComplete {
			get {
				return (bool)GetValue(ShowPercentCompleteProperty);
			}
			set {
				if (ShowPercentComplete == value) {
					return;
				}

				SetValue(ShowPercentCompleteProperty, value);
				OnPropertyChanged("ShowPercentComplete");
			}
		}

		/// <summary>
		/// Gets or sets the label font size for all labels.
		/// </summary>
		/// <value>The size of the label font.</value>
		public double LabelFontSize {
			get {
				return (double)GetValue(LabelFontSizeProperty);
			}
			set {
				if (LabelFontSize == value) {
					return;
				}

				SetValue(LabelFontSizeProperty, value);
				OnPropertyChanged("LabelFontSize");
			}
		}

        /// <summary>
        /// Updates the value of the progress bar to the supplied value.
        /// This is an awaitable operation that will complete when the animation is finished.
        /// </summary>
        /// <returns>The <see cref="System.Threading.Tasks.Task&lt;System.Boolean&gt;"/>.</returns>
        /// <param name="value">Value.</param>
        public async Task<bool> ProgressTo(double value) {
			// The value is a bar fraction from 0 to 1, not a ProgressDisplay count. The animation
			// always lasts waitIntervalMs, however far the bar moves. This changes neither
			// ProgressDisplay nor ProgressPercent.
			await MainProgressBar.ProgressTo(value, waitIntervalMs, Easing.Linear);

			return true;
		}

        /// <summary>
        /// Advances the progress bar and thermometer value to the supplied value.
        /// </summary>
        /// <remarks>Call ProgressTo to animate the progress bar with this operation.</remarks>
        /// <param name="addToProgressValue">Add to progress value.</param>
		public void ProgressAdvance(int addToProgressValue) {
			// The sum is capped at ProgressMax. For example, with a max of 100, a display of 95
			// and an advance of 10, the display becomes 100 rather than 105.
			if (ProgressDisplay + addToProgressValue <= ProgressMax) {
				ProgressDisplay += addToProgressValue;
				SetInternalProgress();
			} else {
				ProgressDisplay = ProgressMax;
				SetInternalProgress();
			}

			SetProgressPercent();
		}

        /// <summary>
        /// Resets the progress bar value to 0.
        /// This operation does not reset the progress max
        /// value.
        /// </summary>
        public void Reset() {
			// ProgressMax is left unchanged, so the next advances count toward the same maximum.
			ProgressDisplay = 0;
			MainProgressBar.Progress = 0;
			SetProgressPercent();
		}

        /// <summary>
        /// Sets the progress percent.
        /// </summary>
		void SetProgressPercent() {
			// The cast to double avoids integer division, which would give 0 for anything below
			// the max. P0 rounds to a whole, culture-formatted percent, so 25 of 200 (0.125) shows
			// as about "13 %". A max of zero or less gives an empty label instead of an infinite
			// or NaN percent.
			ProgressPercent = ProgressMax > 0 ? string.Format("{0:P0}", (double)ProgressDisplay / ProgressMax) : string.Empty;
		}

        /// <summary>
        /// Sets the internal progress.
        /// </summary>
		void SetInternalProgress() {
			if (ProgressMax > 0) {
				// ProgressBar expects a fraction from 0 to 1, so the count is scaled by the max.
				// For example, 30 of 120 gives 0.25. A max of zero or less leaves the bar where it
				// was.
				MainProgressBar.Progress = (double)ProgressDisplay / ProgressMax;
			}
		}
	}
}
