// The host's view of a Forms activity: prints the page the user sees (its toolbar, its elements with their text,
// state and commands, list rows) and works it as a person would: a tap runs what the platform runs for it (a
// Button's Clicked and Command, a button controller's press, a TapGestureRecognizer, a list row's
// ItemTapped/ItemSelected, a toolbar item), typing sets an entry's text, picking sets a picker or list row.
// Runs on the main looper.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace AndroidHost
{
    internal static class FormsScreen
    {
        /// <summary>The page the user sees: the top popup, else the activity's current page.</summary>
        public static Page Page(FormsAppCompatActivity activity)
        {
            return (Page)PopupNavigation.Instance.PopupStack.LastOrDefault() ?? activity.CurrentPage;
        }

        public static void Dump(FormsAppCompatActivity activity, TextWriter output)
        {
            Page page = Page(activity);
            if (page == null)
            {
                output.WriteLine("activity " + activity.GetType().FullName + " (no page)");
                return;
            }
            output.WriteLine("page " + page.GetType().FullName + Quote(page.Title) + (page.IsBusy ? " [busy]" : ""));
            MasterDetailPage drawer = Drawer(activity);
            if (drawer != null && !drawer.IsPresented && page != drawer.Master)
                output.WriteLine("  toolbar \"drawer\" (opens " + drawer.Master.GetType().FullName + ")");
            for (int i = 0; i < page.ToolbarItems.Count; i++)
            {
                ToolbarItem item = page.ToolbarItems[i];
                output.WriteLine("  toolbar " + i + Quote(item.Text) + Id(item) + (item.IconImageSource is FileImageSource icon ? " (" + icon.File + ")" : "") + (item.IsEnabled ? "" : " [disabled]"));
            }
            foreach (Element child in Children(page))
                DumpElement(child, output, 1);
        }

        public static string Click(FormsAppCompatActivity activity, string target)
        {
            Page page = Page(activity);
            if (OpenDrawer(activity, target))
                return null;
            ToolbarItem tool = Find(page.ToolbarItems, target, t => t.Text, t => t.AutomationId);
            if (tool != null)
            {
                ((IMenuItemController)tool).Activate();
                return null;
            }
            Target found = Pick(Targets(page), target);
            if (found == null)
                return "no element " + target;
            return found.Tap();
        }

        public static string Text(FormsAppCompatActivity activity, string target, string value)
        {
            Target found = Pick(Targets(Page(activity)).Where(t => t.Element is InputView), target);
            if (found == null)
                return "no text field " + target;
            if (found.Element is VisualElement visual && !visual.IsEnabled)
                return target + " is disabled";
            ((InputView)found.Element).Text = value;
            if (found.Element is Entry entry)
                ((IEntryController)entry).SendCompleted();
            return null;
        }

        public static string Item(FormsAppCompatActivity activity, string list, int n)
        {
            Target found = Pick(Targets(Page(activity)).Where(t => t.Element is ListView || t.Element is Picker || t.Element is SelectableItemsView), list);
            if (found == null)
                return "no list " + list;
            switch (found.Element)
            {
                case Picker picker:
                    if (n < 0 || n >= picker.Items.Count)
                        return "no item " + n + " (" + picker.Items.Count + " items)";
                    picker.SelectedIndex = n;
                    return null;
                case ListView listView:
                    List<Row> rows = Rows(listView).Where(r => !r.IsHeader).ToList();
                    if (n < 0 || n >= rows.Count)
                        return "no row " + n + " (" + rows.Count + " rows)";
                    rows[n].Tap();
                    return null;
                default:
                    var items = ((SelectableItemsView)found.Element).ItemsSource?.Cast<object>().ToList() ?? new List<object>();
                    if (n < 0 || n >= items.Count)
                        return "no item " + n + " (" + items.Count + " items)";
                    ((SelectableItemsView)found.Element).SelectedItem = items[n];
                    return null;
            }
        }

        public static string Menu(FormsAppCompatActivity activity, string idOrTitle)
        {
            if (OpenDrawer(activity, idOrTitle))
                return null;
            int slash = idOrTitle.LastIndexOf('/');
            if (slash > 0)
                return RowMenu(activity, idOrTitle.Substring(0, slash).Trim(), idOrTitle.Substring(slash + 1).Trim());
            IList<ToolbarItem> tools = Page(activity).ToolbarItems;
            ToolbarItem tool = Find(tools, idOrTitle, t => t.Text, t => t.AutomationId)
                ?? (int.TryParse(idOrTitle, out int index) && index >= 0 && index < tools.Count ? tools[index] : null);
            if (tool == null)
                return "no menu item " + idOrTitle;
            ((IMenuItemController)tool).Activate();
            return null;
        }

        /// <summary>A list row's long-press menu item: the first row whose element or cell shows the text (or row number n).</summary>
        private static string RowMenu(FormsAppCompatActivity activity, string row, string action)
        {
            Target target = Targets(Page(activity)).FirstOrDefault(t => t.Row != null && (t.Is(row, exact: true) || t.Row.Label == "[" + row + "]"));
            if (target == null)
                return "no row " + row;
            MenuItem item = Find(target.Row.Cell.ContextActions, action, m => m.Text, m => m.AutomationId);
            if (item == null)
                return "no menu item " + action + " on row " + row;
            ((IMenuItemController)item).Activate();
            return null;
        }

        /// <summary>Closes the top popup; false when there is none (the activity's back then pops the navigation).</summary>
        public static bool Back()
        {
            if (PopupNavigation.Instance.PopupStack.Count == 0)
                return false;
            PopupNavigation.Instance.PopAsync();
            return true;
        }

        /// <summary>The app's drawer page (a master page beside the detail the user sees), if it has one.</summary>
        private static MasterDetailPage Drawer(FormsAppCompatActivity activity)
        {
            Page page = activity.FormsApplication?.MainPage;
            while (page != null && !(page is MasterDetailPage))
                page = page is NavigationPage navigation ? navigation.RootPage : null;
            return PopupNavigation.Instance.PopupStack.Count == 0 && (page?.Navigation.ModalStack.Count ?? 1) == 0 ? (MasterDetailPage)page : null;
        }

        /// <summary>The toolbar's drawer button: opens the drawer.</summary>
        private static bool OpenDrawer(FormsAppCompatActivity activity, string target)
        {
            MasterDetailPage drawer = Drawer(activity);
            if (drawer == null || drawer.IsPresented || !string.Equals(target, "drawer", StringComparison.OrdinalIgnoreCase))
                return false;
            drawer.IsPresented = true;
            return true;
        }

        /// <summary>The element a target names: an exact match (id, text or type name) before a partial one; "target:n" is the n-th exact match (0 the first).</summary>
        private static Target Pick(IEnumerable<Target> targets, string target)
        {
            List<Target> all = targets.ToList();
            System.Text.RegularExpressions.Match nth = System.Text.RegularExpressions.Regex.Match(target, @"^(.+):(\d+)$");
            if (nth.Success)
                return all.Where(t => t.Is(nth.Groups[1].Value, exact: true)).Skip(int.Parse(nth.Groups[2].Value)).FirstOrDefault();
            return all.FirstOrDefault(t => t.Is(target, exact: true)) ?? all.FirstOrDefault(t => t.Is(target, exact: false));
        }

        private static T Find<T>(IEnumerable<T> items, string target, params Func<T, string>[] names)
        {
            return items.FirstOrDefault(i => names.Any(n => string.Equals(n(i), target, StringComparison.OrdinalIgnoreCase)));
        }

        private static IEnumerable<Element> Children(Element element)
        {
            return ((IElementController)element).LogicalChildren;
        }

        private static bool Shown(Element element)
        {
            return !(element is VisualElement visual) || visual.IsVisible;
        }

        private static void DumpElement(Element element, TextWriter output, int depth)
        {
            if (!Shown(element))
                return;
            string line = Describe(element);
            if (line != null)
                output.WriteLine(new string(' ', depth * 2) + line);
            int inner = line == null ? depth : depth + 1;
            if (element is ListView listView)
            {
                foreach (Row row in Rows(listView))
                {
                    string actions = row.Cell == null || row.Cell.ContextActions.Count == 0 ? "" : " (menu: " + string.Join(", ", row.Cell.ContextActions.Select(a => a.Text)) + ")";
                    output.WriteLine(new string(' ', inner * 2) + row.Label + Cell(row.Cell) + actions);
                    if (row.Cell is ViewCell viewCell && viewCell.View != null)
                        DumpElement(viewCell.View, output, inner + 1);
                }
                return;
            }
            if (element is ItemsView<Cell>)
                return;
            foreach (Element child in Children(element))
                DumpElement(child, output, inner);
        }

        /// <summary>One line for an element worth showing; null for a plain layout (its children are shown in its place).</summary>
        private static string Describe(Element element)
        {
            string text = TextOf(element);
            string state = State(element);
            bool plain = element is Layout && !(element is ContentView) || element is ContentView && element.GetType().Namespace == "Xamarin.Forms";
            if (plain && text == null && Id(element) == "" && state == "")
                return null;
            return Name(element) + Id(element) + (text == null ? "" : Quote(text)) + state;
        }

        private static string Name(Element element)
        {
            Type type = element.GetType();
            return type.Namespace == "Xamarin.Forms" ? type.Name : type.FullName;
        }

        private static string Id(Element element)
        {
            string id = !string.IsNullOrEmpty(element.AutomationId) ? element.AutomationId : element.StyleId;
            return string.IsNullOrEmpty(id) ? "" : " #" + id;
        }

        private static string Quote(string text)
        {
            return text == null ? "" : " \"" + text.Replace("\n", "\\n") + "\"";
        }

        private static string TextOf(Element element)
        {
            switch (element)
            {
                case Label label:
                    return label.FormattedText != null ? label.FormattedText.ToString() : label.Text;
                case Button button:
                    return button.Text;
                case Entry entry:
                    return entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? new string('*', entry.Text.Length) : entry.Text ?? "";
                case InputView input:
                    return input.Text ?? "";
                case Picker picker:
                    return picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "";
                case Image image:
                    return image.Source is FileImageSource file ? file.File : null;
                case Span span:
                    return span.Text;
                default:
                    PropertyInfo property = element.GetType().GetProperty("Text", typeof(string));
                    return property == null ? null : (string)property.GetValue(element);
            }
        }

        private static string State(Element element)
        {
            var parts = new List<string>();
            if (element is VisualElement visual && !visual.IsEnabled)
                parts.Add("disabled");
            switch (element)
            {
                case Switch toggle:
                    parts.Add(toggle.IsToggled ? "on" : "off");
                    break;
                case CheckBox check:
                    parts.Add(check.IsChecked ? "checked" : "unchecked");
                    break;
                case Entry entry when !string.IsNullOrEmpty(entry.Placeholder):
                    parts.Add("hint: " + entry.Placeholder);
                    break;
                case SearchBar search when !string.IsNullOrEmpty(search.Placeholder):
                    parts.Add("hint: " + search.Placeholder);
                    break;
                case Picker picker:
                    parts.Add((picker.Title == null ? "" : picker.Title + ": ") + string.Join(" | ", picker.Items));
                    break;
                case ActivityIndicator spinner:
                    parts.Add(spinner.IsRunning ? "running" : "stopped");
                    break;
                case ProgressBar progress:
                    parts.Add(Math.Round(progress.Progress * 100) + "%");
                    break;
                case Slider slider:
                    parts.Add(slider.Value.ToString());
                    break;
                case Stepper stepper:
                    parts.Add(stepper.Value.ToString());
                    break;
                case DatePicker date:
                    parts.Add(date.Date.ToShortDateString());
                    break;
                case ListView list:
                    parts.Add(Rows(list).Count(r => !r.IsHeader) + " rows" + (list.IsRefreshing ? ", refreshing" : ""));
                    break;
            }
            string command = Command(element);
            if (command != null)
                parts.Add(command);
            return parts.Count == 0 ? "" : " [" + string.Join(", ", parts) + "]";
        }

        /// <summary>What a tap on the element runs, if anything: "command", "tap" or "clicked".</summary>
        private static string Command(Element element)
        {
            if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                return "tap";
            if (element is Button button)
                return button.Command != null ? "command" : "clicked";
            if (Controller(element) != null)
                return element.GetType().GetProperty("Command")?.GetValue(element) != null ? "command" : "clicked";
            return null;
        }

        /// <summary>An app's own button controller (an interface named IButtonController with Clicked), if the element has one.</summary>
        private static Type Controller(Element element)
        {
            return element.GetType().GetInterfaces().FirstOrDefault(i => i.Name == "IButtonController" && i.GetMethod("Clicked") != null);
        }

        private static string Cell(Cell cell)
        {
            switch (cell)
            {
                case TextCell text:
                    return Quote(text.Text) + (string.IsNullOrEmpty(text.Detail) ? "" : Quote(text.Detail)) + (text.Command != null ? " [command]" : "");
                case SwitchCell toggle:
                    return Quote(toggle.Text) + (toggle.On ? " [on]" : " [off]");
                case EntryCell entry:
                    return Quote(entry.Label) + Quote(entry.Text);
                default:
                    return "";
            }
        }

        /// <summary>The rows of a list, as its cells (made from its item template, bound to each item); group headers first in each group.</summary>
        private static List<Row> Rows(ListView list)
        {
            var rows = new List<Row>();
            ITemplatedItemsList<Cell> cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (list.IsGroupingEnabled)
            {
                for (int g = 0; g < cells.Count; g++)
                {
                    ITemplatedItemsList<Cell> group = cells.GetGroup(g);
                    rows.Add(new Row(list, "[group " + g + "]", group.HeaderContent, g, -1));
                    for (int i = 0; i < group.Count; i++)
                        rows.Add(new Row(list, "[" + g + "." + i + "]", group[i], g, i));
                }
            }
            else
            {
                for (int i = 0; i < cells.Count; i++)
                    rows.Add(new Row(list, "[" + i + "]", cells[i], -1, i));
            }
            return rows;
        }

        private sealed class Row
        {
            private readonly ListView _list;
            private readonly int _group;
            private readonly int _index;

            public Row(ListView list, string label, Cell cell, int group, int index)
            {
                _list = list;
                Label = label;
                Cell = cell;
                _group = group;
                _index = index;
            }

            public string Label { get; }
            public Cell Cell { get; }

            public bool IsHeader
            {
                get { return _index < 0; }
            }

            /// <summary>What a tap on the row runs: the list's ItemTapped and selection, and the cell's own tap.</summary>
            public void Tap()
            {
                if (_group >= 0)
                    _list.NotifyRowTapped(_group, _index, Cell);
                else
                    _list.NotifyRowTapped(_index, Cell);
            }
        }

        /// <summary>Everything a person can point at on the page, in tree order (list rows included).</summary>
        private static IEnumerable<Target> Targets(Element root)
        {
            foreach (Element child in Children(root))
            {
                if (!Shown(child))
                    continue;
                yield return new Target(child, null);
                if (child is ListView list)
                {
                    foreach (Row row in Rows(list).Where(r => r.Cell != null))
                    {
                        yield return new Target(row.Cell, row);
                        if (row.Cell is ViewCell viewCell && viewCell.View != null)
                        {
                            yield return new Target(viewCell.View, row);
                            foreach (Target inner in Targets(viewCell.View))
                                yield return new Target(inner.Element, row);
                        }
                    }
                    continue;
                }
                foreach (Target inner in Targets(child))
                    yield return inner;
            }
        }

        private sealed class Target
        {
            private readonly Row _row;

            public Target(Element element, Row row)
            {
                Element = element;
                _row = row;
            }

            public Element Element { get; }

            public Row Row
            {
                get { return _row; }
            }

            public bool Is(string target, bool exact)
            {
                string id = Id(Element).TrimStart(' ', '#');
                string text = Element is Cell cell ? Cell(cell).Trim() : TextOf(Element);
                if (exact)
                    return string.Equals(id, target, StringComparison.OrdinalIgnoreCase) || string.Equals(text, target, StringComparison.OrdinalIgnoreCase)
                        || string.Equals(Element.GetType().Name, target, StringComparison.OrdinalIgnoreCase)
                        || Element is TextCell textCell && string.Equals(textCell.Text, target, StringComparison.OrdinalIgnoreCase);
                return text != null && text.IndexOf(target, StringComparison.OrdinalIgnoreCase) >= 0;
            }

            /// <summary>Runs what a tap on the element runs: the element's, else its nearest tappable parent's, else its list row's.</summary>
            public string Tap()
            {
                for (Element element = Element; element != null && !(element is Page); element = element.Parent)
                {
                    if (element is VisualElement visual && !visual.IsEnabled)
                        return Name(element) + Id(element) + " is disabled";
                    string ran = TapOn(element);
                    if (ran != null)
                        return ran == "" ? null : ran;
                    if (_row != null && (element == _row.Cell || element is ViewCell))
                        break;
                }
                if (_row != null)
                {
                    _row.Tap();
                    return null;
                }
                return "nothing listens to a tap on " + Name(Element) + Id(Element);
            }

            /// <summary>"" when the tap ran, null when the element takes no taps.</summary>
            private static string TapOn(Element element)
            {
                if (element is View view)
                {
                    List<TapGestureRecognizer> taps = view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                    if (taps.Count > 0)
                    {
                        foreach (TapGestureRecognizer tap in taps)
                            tap.SendTapped(view);
                        return "";
                    }
                }
                switch (element)
                {
                    case Button button:
                        ((IButtonController)button).SendPressed();
                        ((IButtonController)button).SendReleased();
                        ((IButtonController)button).SendClicked();
                        return "";
                    // set as a renderer sets them, so a one-way binding stays and can set the value back
                    case Switch toggle:
                        ((IElementController)toggle).SetValueFromRenderer(Switch.IsToggledProperty, !toggle.IsToggled);
                        return "";
                    case CheckBox check:
                        ((IElementController)check).SetValueFromRenderer(CheckBox.IsCheckedProperty, !check.IsChecked);
                        return "";
                    case Entry _:
                    case Editor _:
                        ((VisualElement)element).Focus();
                        return "";
                }
                Type controller = Controller(element);
                if (controller != null)
                {
                    controller.GetMethod("Down")?.Invoke(element, null);
                    controller.GetMethod("Clicked").Invoke(element, null);
                    return "";
                }
                return null;
            }
        }
    }
}
