/*
 * A plain content page whose constructor only builds the layout declared in its XAML.
 */
using Xamarin.Forms;
using XamlX = Xamarin.Forms.Xaml;
using System.CodeDom.Compiler;

namespace LANLADOR.AppShell.Views.XamarinForms.Pages
{
	public partial class TestViewPage : ContentPage
	{	
		public TestViewPage()
		{
			InitializeComponent();			
		}
	}
}
