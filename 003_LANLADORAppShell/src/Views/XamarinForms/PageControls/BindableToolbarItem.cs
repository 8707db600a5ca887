/*
 * Toolbar item whose IsVisible property adds it to, or removes it from, the ToolbarItems of its
 * parent ContentPage. A change made before a parent exists is skipped, then applied in OnParentSet
 * using the current value.
 */
using System;
using Xamarin.Forms;

namespace LANLADOR.AppShell.Views.XamarinForms.PageControls
{
    public class BindableToolbarItem : ToolbarItem
    {
        public static BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool),
            typeof(BindableToolbarItem), false, BindingMode.OneWay, propertyChanged: OnIsVisibleChanged);

        public bool IsVisible
        {
            get { return (bool)GetValue(IsVisibleProperty); }
            set
            {
                if (IsVisible == value)
                    return;

                SetValue(IsVisibleProperty, value);
                OnPropertyChanged(nameof(IsVisible));
            }
        }

        static void OnIsVisibleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var thisItem = bindable as BindableToolbarItem;

            if (thisItem.Parent == null)
                return; // Deferred to OnParentSet

            // The parent is cast directly to ContentPage, so the item is expected to sit on a
            // ContentPage.
            var toolbarItems = ((ContentPage) thisItem.Parent).ToolbarItems;

            var isCurrentlyVisible = (bool) newValue;

            // The Contains checks stop the item from being added twice or removed when absent, so
            // repeated calls with the same value change nothing.
            if (isCurrentlyVisible && !toolbarItems.Contains(thisItem))
            {
                toolbarItems.Add(thisItem);
            }

            else if (!isCurrentlyVisible && toolbarItems.Contains(thisItem))
            {
                toolbarItems.Remove(thisItem);
            }
        }

        override
        protected void OnParentSet()
        {
            OnIsVisibleChanged(this, false, IsVisible);
        }
    }
}
