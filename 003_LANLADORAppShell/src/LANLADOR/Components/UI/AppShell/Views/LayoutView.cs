/*
 * Shows the items of ItemsSource that are already View instances as the stack's children. The
 * whole child list is rebuilt whenever the source is replaced or raises CollectionChanged.
 */
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace LANLADOR.Components.UI.AppShell.Views
{
    /// <summary>
    /// Stacks the views of its ItemsSource, one below the other, and follows changes of the
    /// collection.
    /// </summary>
    public class LayoutView : StackLayout
    {
        /// <summary>
        /// The binding mode defaults to TwoWay, unlike the OneWay default of the ItemsView source.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(LayoutView), null, BindingMode.TwoWay, propertyChanged: OnItemsSourceChanged);

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        private static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var layout = (LayoutView)bindable;
            if (oldValue is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= layout.OnCollectionChanged;
            if (newValue is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += layout.OnCollectionChanged;
            layout.Reload();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Reload();
        }

        private void Reload()
        {
            // All children are removed first, including any added outside ItemsSource; items that
            // are not Views, such as plain data objects, are skipped without notice.
            Children.Clear();
            if (ItemsSource == null)
                return;
            foreach (var item in ItemsSource)
            {
                if (item is View view)
                    Children.Add(view);
            }
        }
    }
}
