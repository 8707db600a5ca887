/*
 * A collapsible StackLayout in which clicking the header button flips IsExpanded, and the
 * IsExpanded callback rotates the arrow image and adds or removes ExpandedView as a child.
 * TextColor, HeaderBackgroundColor and Title copy each new value onto the label or button from the
 * XAML through static property-changed callbacks. ExpandedView has no callback of its own, so it
 * must be set before IsExpanded changes; otherwise the change is only logged.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using CommonServiceLocator;
using LANLADOR.AppShell.Services.Interfaces;

namespace LANLADOR.Components.UI.AppShell.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ExpanderView : StackLayout 
	{
		/// <summary>
		/// Used only to report a missing ExpandedView; every use goes through ?. so a null logger
		/// just skips the message.
		/// </summary>
		ILogger _logger;

		#region TextColor
		public static readonly BindableProperty TextColorProperty =
			BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(ExpanderView), Color.Black, BindingMode.TwoWay, 
				propertyChanged: OnTextColorChanged);

		public Color TextColor
		{
			get { return (Color)GetValue(TextColorProperty); }
			// The early return skips an unchanged value; otherwise SetValue raises its own
			// notification and OnPropertyChanged() raises another under the caller's name.
			set {
				if (TextColor == value)
					return;

				SetValue(TextColorProperty, value);
				OnPropertyChanged();
			}
		}

		static void OnTextColorChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var control = (ExpanderView)bindable;
			var color = (Color)newValue;

			// Property-changed callbacks do not run for the default value, so Black reaches the
			// label only if TextColor is set explicitly.
			control._titleLabel.TextColor = color;
		}
		#endregion

		#region HeaderBackgroundColor
		public static readonly BindableProperty HeaderBackgroundColorProperty =
			BindableProperty.Create(nameof(HeaderBackgroundColor), typeof(Color), typeof(ExpanderView), Color.FromHex("#DCDCDC"), BindingMode.TwoWay,
				propertyChanged: OnHeaderBackgroundColorChanged);

		public Color HeaderBackgroundColor
		{
			get { return (Color)GetValue(HeaderBackgroundColorProperty); }
			set {
				if (HeaderBackgroundColor == value)
					return;
				
				SetValue(HeaderBackgroundColorProperty, value);
				OnPropertyChanged();
			}
		}

		static void OnHeaderBackgroundColorChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var control = (ExpanderView)bindable;
			var color = (Color)newValue;

			control._button.BackgroundColor = color;
		}
		#endregion


		#region Title
		public static readonly BindableProperty TitleProperty =
			BindableProperty.Create(nameof(Title), typeof(string), typeof(ExpanderView), string.Empty, BindingMode.TwoWay,
				propertyChanged: OnTitleChanged);
		public string Title
		{
			get { return (string)GetValue(TitleProperty); }
			set {
				// Ordinal comparison treats null and an empty string as different, so changing
				// between them still updates the label.
				if (string.Equals(Title, value, StringComparison.Ordinal))
					return;
				
				SetValue(TitleProperty, value);
				OnPropertyChanged();
			}
		}

		static void OnTitleChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var control = (ExpanderView)bindable;
			var title = (string)newValue;

			control._titleLabel.Text = title;
		}
		#endregion

		#region IsExpanded
		public static readonly BindableProperty IsExpandedProperty =
			BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(ExpanderView), default(bool), BindingMode.TwoWay,
				propertyChanged: OnIsExpandedChanged);

		public bool IsExpanded
		{
			get { return (bool)GetValue(IsExpandedProperty); }
			set {
				if (IsExpanded == value)
					return;

				SetValue(IsExpandedProperty, value);
				OnPropertyChanged();
			}
		}

		static void OnIsExpandedChanged(BindableObject bindable, object oldValue, object newValue)
		{


			var control = (ExpanderView)bindable;
			var expanded = (bool)newValue;

			if (expanded) {

				// RotateTo targets an absolute angle over 250 ms, and collapsing targets -90, so
				// each toggle swings the arrow 180 degrees. The task is not awaited, so the child
				// is added while the arrow is still turning.
				control._arrowImage.RotateTo(90, 250);

				if (control.ExpandedView != null) {
					// The view is appended after the XAML children, so it appears below the
					// header.
					control.Children?.Add(control.ExpandedView);
				} else {
					control._logger?.Information($"ExpandedView is null. Please set the ExpandedView before the IsExpanded property. IsExpanded: {expanded}");
				}

			} else {
                control._arrowImage.RotateTo(-90, 250);

                if (control.ExpandedView != null) {
					control.Children?.Remove(control.ExpandedView);
				} else
					control._logger?.Information($"ExpandedView is null. Please set the ExpandedView before the IsExpanded property. IsExpanded: {expanded}");
			}
		}
		#endregion

		#region ExpandedView
		public static readonly BindableProperty ExpandedViewProperty =
			BindableProperty.Create(nameof(ExpandedView), typeof(View), typeof(ExpanderView), null, BindingMode.TwoWay, propertyChanged: null);
		public View ExpandedView
		{
			get { return (View)GetValue(ExpandedViewProperty); }
			set {
				// Static Equals handles null on either side.
				if (Equals(ExpandedView, value))
					return;
				
				SetValue(ExpandedViewProperty, value);
				OnPropertyChanged();
			}
		}
		#endregion

		public ExpanderView()
		{
			InitializeComponent();

			// This runs after InitializeComponent, so callbacks fired while the XAML is loading
			// see a null logger.
			_logger = ServiceLocator.Current.GetInstance<ILogger>();
		}

		void OnButtonClicked(object sender, EventArgs e)
		{
			// Going through the setter triggers OnIsExpandedChanged, and the TwoWay mode lets a
			// bound source receive the new state.
			IsExpanded = !IsExpanded;
		}
	}
}
