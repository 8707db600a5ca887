using System.Linq;
using Xamarin.Forms;

namespace LANLADOR.AppShell.Views.XamarinForms.Behaviours
{
    /// <summary>
    /// Keeps an Entry to digits only: a change that brings in any other character is undone.
    /// </summary>
    internal class NumericValidator : Behavior<Entry>
    {
        protected override void OnAttachedTo(Entry bindable)
        {
            bindable.TextChanged += bindable_TextChanged;
        }

        void bindable_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.NewTextValue) || e.NewTextValue.All(char.IsDigit))
                return;

            ((Entry)sender).Text = e.OldTextValue;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.TextChanged -= bindable_TextChanged;
        }
    }
}
