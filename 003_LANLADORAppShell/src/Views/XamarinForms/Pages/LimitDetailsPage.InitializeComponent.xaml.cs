/*
 * Builds the limit details page in code: the title and each row's value bind by path to the
 * binding context, and labels are translated once. Visibility bindings toggle the fiber-loss and
 * total-loss sections, and each wavelength row together with its separator. A header and the
 * scrollable details stack form the root.
 */
using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.AppShell.Views.XamarinForms.Interfaces;
using LANLADOR.AppShell.Views.XamarinForms.MarkupExtensions;
using LANLADOR.AppShell.Views.XamarinForms.PageControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANLADOR.AppShell.Views.XamarinForms.Pages
{
	public partial class LimitDetailsPage : BasePage<ILimitDetailsViewModel>, IModalPage
	{
		private void InitializeComponent()
		{
			SetBinding(Page.TitleProperty, new Binding("Title"));

			var details = new StackLayout { Spacing = 30d, Padding = new Thickness(10d) };
			details.Children.Add(CreateRow("LimitResultPage_Name", "LimitName"));
			details.Children.Add(CreateSeparator());
			details.Children.Add(CreateRow("LimitResultPage_ISCustomTestLimit", "IsCustomTestLimit"));
			details.Children.Add(CreateSeparator());
			details.Children.Add(CreateRow("LimitResultPage_FiberType", "SelectedFiberType"));
			details.Children.Add(CreateSeparator());
			details.Children.Add(CreateRow("LimitResultPage_LimitMaxLength", "MaxLength"));
			details.Children.Add(CreateSeparator());
			details.Children.Add(CreateRow("LimitResultPage_LossType", "SelectedLoss"));

			var fiberLoss = new StackLayout { Spacing = 30d };
			fiberLoss.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsFiberLossvisible"));
			fiberLoss.Children.Add(CreateSeparator());
			fiberLoss.Children.Add(CreateRow("LimitResultPage_LossPerConnector", "LossPerConnector", "IsLossPerConnectorvisible"));
			fiberLoss.Children.Add(CreateSeparator());
			fiberLoss.Children.Add(CreateRow("LimitResultPage_LossPerSlice", "LossPerSlice", "IsLossPerSlicevisible"));
			fiberLoss.Children.Add(CreateSeparator());
			fiberLoss.Children.Add(CreateRow("LimitCreatePage_MaxLossPerKm850nm", "Maxloss850Nm", "IsMaxloss850Nmvisible"));
			fiberLoss.Children.Add(CreateSeparator("IsMaxloss850Nmvisible"));
			fiberLoss.Children.Add(CreateRow("LimitCreatePage_MaxLossPerKm1300nm", "Maxloss1300Nm", "IsMaxloss1300Nmvisible"));
			fiberLoss.Children.Add(CreateSeparator("IsMaxloss1300Nmvisible"));
			fiberLoss.Children.Add(CreateRow("LimitCreatePage_MaxLossPerKm1310Nm", "Maxloss1310Nm", "IsMaxloss1310Nmvisible"));
			fiberLoss.Children.Add(CreateSeparator("IsMaxloss1310Nmvisible"));
			fiberLoss.Children.Add(CreateRow("LimitCreatePage_MaxLossPerKm1490Nm", "Maxloss1490Nm", "IsMaxloss1490Nmvisible"));
			fiberLoss.Children.Add(CreateSeparator("IsMaxloss1490Nmvisible"));
			fiberLoss.Children.Add(CreateRow("LimitCreatePage_MaxLossPerKm1550Nm", "Maxloss1550Nm", "IsMaxloss1550Nmvisible"));
			fiberLoss.Children.Add(CreateSeparator("IsMaxloss1550Nmvisible"));
			fiberLoss.Children.Add(CreateRow("LimitCreatePage_MaxLossPerKm1625Nm", "Maxloss1625Nm", "IsMaxloss1625Nmvisible"));
			fiberLoss.Children.Add(CreateSeparator("IsMaxloss1625Nmvisible"));
			details.Children.Add(fiberLoss);

			var totalLoss = new StackLayout { Spacing = 30d };
			totalLoss.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsTotalLossvisible"));
			totalLoss.Children.Add(CreateSeparator());
			totalLoss.Children.Add(CreateRow("LimitCreatePage_MaxLoss850nm", "Maxloss850Nm", "IsMaxloss850Nmvisible"));
			totalLoss.Children.Add(CreateSeparator("IsMaxloss850Nmvisible"));
			totalLoss.Children.Add(CreateRow("LimitCreatePage_MaxLoss1300nm", "Maxloss1300Nm", "IsMaxloss1300Nmvisible"));
			totalLoss.Children.Add(CreateSeparator("IsMaxloss1300Nmvisible"));
			totalLoss.Children.Add(CreateRow("LimitCreatePage_MaxLoss1310Nm", "Maxloss1310Nm", "IsMaxloss1310Nmvisible"));
			totalLoss.Children.Add(CreateSeparator("IsMaxloss1310Nmvisible"));
			totalLoss.Children.Add(CreateRow("LimitCreatePage_MaxLoss1490Nm", "Maxloss1490Nm", "IsMaxloss1490Nmvisible"));
			totalLoss.Children.Add(CreateSeparator("IsMaxloss1490Nmvisible"));
			totalLoss.Children.Add(CreateRow("LimitCreatePage_MaxLoss1550Nm", "Maxloss1550Nm", "IsMaxloss1550Nmvisible"));
			totalLoss.Children.Add(CreateSeparator("IsMaxloss1550Nmvisible"));
			totalLoss.Children.Add(CreateRow("LimitCreatePage_MaxLoss1625Nm", "Maxloss1625Nm", "IsMaxloss1625Nmvisible"));
			totalLoss.Children.Add(CreateSeparator("IsMaxloss1625Nmvisible"));
			details.Children.Add(totalLoss);

			var root = new StackLayout();
			root.Children.Add(new HeaderPageControl());
			root.Children.Add(new ScrollView { Content = details });
			Content = root;
		}

		private static StackLayout CreateRow(string translationKey, string valuePath, string visibilityPath = null)
		{
			var row = new StackLayout { Orientation = StackOrientation.Horizontal };
			// Rows without a visibility path stay visible.
			if (visibilityPath != null)
			{
				row.SetBinding(VisualElement.IsVisibleProperty, new Binding(visibilityPath));
			}

			row.Children.Add(new Label
			{
				Text = Translate(translationKey),
				HorizontalOptions = LayoutOptions.StartAndExpand
			});

			var value = new Label { HorizontalOptions = LayoutOptions.EndAndExpand };
			// The path resolves against the page's binding context.
			value.SetBinding(Label.TextProperty, new Binding(valuePath));
			row.Children.Add(value);

			return row;
		}

		private static BoxView CreateSeparator(string visibilityPath = null)
		{
			var box = new BoxView();
			if (visibilityPath != null)
			{
				box.SetBinding(VisualElement.IsVisibleProperty, new Binding(visibilityPath));
			}

			// Needs a "boxStyle" entry in the application resources.
			box.Style = (Style)Application.Current.Resources["boxStyle"];
			return box;
		}

		private static string Translate(string key)
		{
			var extension = new TranslateExtension { Text = key };
			// No service provider is passed, and the returned text is fixed once set.
			return (string)((IMarkupExtension)extension).ProvideValue(null);
		}
	}
}
