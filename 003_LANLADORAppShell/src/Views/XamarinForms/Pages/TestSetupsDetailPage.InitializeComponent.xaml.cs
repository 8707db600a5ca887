/*
 * Builds the test setup detail page in code, unless a runtime XAML resource or file provider
 * supplies the page, in which case it defers to runtime loading. The built page has a header, then
 * a scroll view holding the setup name, fiber mode and test type, followed by ten detail sections.
 * Each section's separator, caption and value visibility is bound through one converter. Captions
 * come from TranslateExtension keys, and styles and the converter resolve from page resources
 * before application resources.
 */
using System.Collections.Generic;
using System.Reflection;
using LANLADOR.AppShell.Views.XamarinForms.MarkupExtensions;
using LANLADOR.AppShell.Views.XamarinForms.PageControls;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace LANLADOR.AppShell.Views.XamarinForms.Pages {

    public partial class TestSetupsDetailPage : global::LANLADOR.AppShell.Views.XamarinForms.Pages.BasePage<global::LANLADOR.AppShell.ViewModels.Interfaces.ITestSetupsDetailsViewModel>, global::LANLADOR.AppShell.Views.XamarinForms.Interfaces.IModalPage {

        /// <summary>
        /// Either provider check calls __InitComponentRuntime and returns early, so none of the
        /// manual construction below runs.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private void InitializeComponent() {
            if (((global::Xamarin.Forms.Internals.ResourceLoader.ResourceProvider != null) && (global::Xamarin.Forms.Internals.ResourceLoader.ResourceProvider(typeof(TestSetupsDetailPage).GetTypeInfo().Assembly.GetName(), "Pages/TestSetupsDetailPage.xaml") != null))) {
                __InitComponentRuntime();
                return;
            }
            if (((global::Xamarin.Forms.Xaml.Internals.XamlLoader.XamlFileProvider != null) && (global::Xamarin.Forms.Xaml.Internals.XamlLoader.XamlFileProvider(this.GetType()) != null))) {
                __InitComponentRuntime();
                return;
            }

            NameScope.SetNameScope(this, new NameScope());
            this.SetBinding(Page.TitleProperty, new Binding("Title"));

            StackLayout outerLayout = new StackLayout();
            outerLayout.SetValue(StackLayout.SpacingProperty, 0D);
            outerLayout.Children.Add(new HeaderPageControl());

            StackLayout contentLayout = new StackLayout();
            contentLayout.SetValue(StackLayout.SpacingProperty, 0D);
            contentLayout.SetValue(View.MarginProperty, new Thickness(10D));

            Label setupNameCaption = new Label();
            setupNameCaption.Text = Translate("TestSetupsDetailPage_SetupName");
            contentLayout.Children.Add(setupNameCaption);

            Label setupNameLabel = new Label();
            setupNameLabel.SetBinding(Label.TextProperty, new Binding("TestSetupName"));
            contentLayout.Children.Add(setupNameLabel);

            BoxView setupNameSeparator = new BoxView();
            setupNameSeparator.SetValue(View.MarginProperty, new Thickness(0D, 10D));
            setupNameSeparator.Style = (Style)FindStaticResource("boxStyle");
            contentLayout.Children.Add(setupNameSeparator);

            StackLayout modeAndTypeLayout = new StackLayout();
            modeAndTypeLayout.SetValue(StackLayout.OrientationProperty, StackOrientation.Horizontal);

            StackLayout fiberModeLayout = new StackLayout();
            Label fiberModeCaption = new Label();
            fiberModeCaption.Text = Translate("TestSetupsDetailPage_FiberMode");
            fiberModeLayout.Children.Add(fiberModeCaption);
            Label fiberModeLabel = new Label();
            fiberModeLabel.SetBinding(Label.TextProperty, new Binding("FiberMode"));
            fiberModeLayout.Children.Add(fiberModeLabel);
            modeAndTypeLayout.Children.Add(fiberModeLayout);

            StackLayout testTypeLayout = new StackLayout();
            Label testTypeCaption = new Label();
            testTypeCaption.Text = Translate("TestSetupsDetailPage_TestType");
            testTypeLayout.Children.Add(testTypeCaption);
            Label testTypeLabel = new Label();
            testTypeLabel.SetBinding(Label.TextProperty, new Binding("TestType"));
            testTypeLayout.Children.Add(testTypeLabel);
            modeAndTypeLayout.Children.Add(testTypeLayout);

            contentLayout.Children.Add(modeAndTypeLayout);

            AddDetailSection(contentLayout, "TestDirection", "TestSetupsDetailPage_TestDirection");
            AddDetailSection(contentLayout, "EfiEnd", "TestSetupsDetailPage_EndToInspected");
            AddDetailSection(contentLayout, "EfiRule", "TestSetupsDetailPage_PassFailStandard");
            AddDetailSection(contentLayout, "PairMode", "TestSetupsDetailPage_PairMode");
            AddDetailSection(contentLayout, "TestMethod", "TestSetupsDetailPage_TestMethod");
            AddDetailSection(contentLayout, "LoopSize", "TestSetupsDetailPage_LoopSize");
            AddDetailSection(contentLayout, "IsRunLossTest", "TestSetupsDetailPage_RunLossTest");
            AddDetailSection(contentLayout, "IsRunORLTest", "TestSetupsDetailPage_RunORLTest");
            AddDetailSection(contentLayout, "ORLTestLimit", "TestSetupsDetailPage_ORLTestLimit");
            AddDetailSection(contentLayout, "Description", "TestSetupsDetailPage_Description");

            ScrollView scrollView = new ScrollView();
            scrollView.Content = contentLayout;
            outerLayout.Children.Add(scrollView);
            this.SetValue(ContentPage.ContentProperty, outerLayout);
        }

        /// <summary>
        /// The separator, caption and value label bind IsVisible to the same property through the
        /// same converter, so they show and hide together.
        /// </summary>
        private void AddDetailSection(StackLayout layout, string propertyName, string captionKey) {
            BoxView separator = new BoxView();
            separator.SetBinding(VisualElement.IsVisibleProperty, CreateVisibilityBinding(propertyName));
            separator.SetValue(View.MarginProperty, new Thickness(0D, 10D));
            separator.Style = (Style)FindStaticResource("boxStyle");
            layout.Children.Add(separator);

            Label caption = new Label();
            caption.SetBinding(VisualElement.IsVisibleProperty, CreateVisibilityBinding(propertyName));
            caption.Text = Translate(captionKey);
            layout.Children.Add(caption);

            Label valueLabel = new Label();
            valueLabel.SetBinding(VisualElement.IsVisibleProperty, CreateVisibilityBinding(propertyName));
            valueLabel.SetBinding(Label.TextProperty, new Binding(propertyName));
            layout.Children.Add(valueLabel);
        }

        /// <summary>
        /// A new binding and converter lookup on every call; throws KeyNotFoundException when the
        /// converter key is absent.
        /// </summary>
        private Binding CreateVisibilityBinding(string propertyName) {
            IValueConverter converter = (IValueConverter)FindStaticResource("StringLengthInvisibilityConverter");
            return new Binding(propertyName, BindingMode.Default, converter);
        }

        /// <summary>
        /// Page resources are searched first, so a key defined in both places, such as "boxStyle",
        /// resolves to the page's value.
        /// </summary>
        private object FindStaticResource(string key) {
            object value;
            if (this.Resources != null && this.Resources.TryGetValue(key, out value)) {
                return value;
            }
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value)) {
                return value;
            }
            throw new KeyNotFoundException("StaticResource not found for key " + key);
        }

        /// <summary>
        /// ProvideValue is called with a null service provider and its result cast to string.
        /// </summary>
        private static string Translate(string key) {
            TranslateExtension extension = new TranslateExtension();
            extension.Text = key;
            return (string)((IMarkupExtension)extension).ProvideValue(null);
        }
    }
}
