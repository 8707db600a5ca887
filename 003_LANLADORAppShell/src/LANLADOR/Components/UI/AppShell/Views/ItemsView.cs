/*
 * Rebuilds the whole grid from ItemsSource whenever the source, its collection contents, the
 * template, Columns or Content change; there is no incremental update. Reload reuses the Grid held
 * in Content, creates one when Content is empty, and gives up when Content holds anything else.
 * Each item gets a view from ItemTemplate, or from the template a DataTemplateSelector picks for
 * it. The views are placed left to right in equal-width star columns with auto-height rows.
 */
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace LANLADOR.Components.UI.AppShell.Views
{
    /// <summary>
    /// Lays out one view per item of ItemsSource, made from ItemTemplate with the item as its
    /// binding context, in rows of Columns cells of the Grid held as Content.
    /// </summary>
    public class ItemsView : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsView), null, propertyChanged: OnItemsSourceChanged);

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsView), null, propertyChanged: (b, o, n) => ((ItemsView)b).Reload());

        public static readonly BindableProperty ColumnsProperty =
            BindableProperty.Create(nameof(Columns), typeof(int), typeof(ItemsView), 1, propertyChanged: (b, o, n) => ((ItemsView)b).Reload());

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        public int Columns
        {
            get { return (int)GetValue(ColumnsProperty); }
            set { SetValue(ColumnsProperty, value); }
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // Replacing Content triggers a rebuild into the new content, so assigning a fresh Grid
            // repopulates it; content that is not a Grid leaves the items unshown.
            if (propertyName == ContentProperty.PropertyName)
                Reload();
        }

        private static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (ItemsView)bindable;
            // The handler moves from the old collection to the new one, so edits to a replaced
            // collection no longer rebuild this view.
            if (oldValue is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= view.OnCollectionChanged;
            if (newValue is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += view.OnCollectionChanged;
            view.Reload();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Reload();
        }

        private void Reload()
        {
            var grid = Content as Grid;
            if (grid == null)
            {
                if (Content != null)
                    return;
                Content = grid = new Grid();
            }

            grid.Children.Clear();
            grid.ColumnDefinitions.Clear();
            grid.RowDefinitions.Clear();
            // The grid is cleared before this check, so setting ItemsSource or ItemTemplate to
            // null empties the view.
            if (ItemsSource == null || ItemTemplate == null)
                return;

            // Columns below 1, including 0 and negatives, are treated as 1, so the modulo and
            // division below never divide by zero.
            var columns = Columns < 1 ? 1 : Columns;
            for (var c = 0; c < columns; c++)
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var index = 0;
            foreach (var item in ItemsSource)
            {
                var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
                var content = template.CreateContent();
                // A template may return a ViewCell, whose View is used, or a View directly;
                // anything else is skipped without advancing index, so it leaves no gap in the
                // grid.
                var view = content is ViewCell cell ? cell.View : content as View;
                if (view == null)
                    continue;
                view.BindingContext = item;
                // Worked example with Columns 3 and 7 items: rows are added at index 0, 3 and 6,
                // and item index 5 goes to column 5 % 3 = 2, row 5 / 3 = 1.
                if (index % columns == 0)
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.Children.Add(view, index % columns, index / columns);
                index++;
            }
        }
    }
}
