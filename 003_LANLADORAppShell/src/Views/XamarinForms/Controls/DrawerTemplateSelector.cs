/*
 * Chooses a drawer list cell template. Section headers get SectionTemplate and other
 * DrawerItemViewModel rows get RowTemplate.
 */
using System;

using Xamarin.Forms;

using LANLADOR.AppShell.ViewModels;

namespace LANLADOR.AppShell.Views.XamarinForms.Controls
{
	public class DrawerTemplateSelector : DataTemplateSelector
	{
		#region IDataTemplateSelector implementation

		public DataTemplate SectionTemplate { get; set; }

		public DataTemplate RowTemplate { get; set; }

		protected  override DataTemplate OnSelectTemplate( Object item, BindableObject container )
		{
			var data = item as DrawerItemViewModel;
			// Items that are not DrawerItemViewModel, including null, get no template.
			if( data == null ) { return null; }

			return data.IsSectionHeader ? SectionTemplate : RowTemplate;
		}

		#endregion
	}
}
