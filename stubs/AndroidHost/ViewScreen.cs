// The host's view of a non-Forms activity: prints its views, open dialog and options menu, and works them as a
// person would (tap, type, pick a row, pick a menu item, back). Runs on the main looper.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Widget;

namespace AndroidHost
{
    internal static class ViewScreen
    {
        public static void Dump(Activity activity, TextWriter output)
        {
            output.WriteLine("activity " + activity.GetType().FullName);
            DumpView(((ViewGroup)activity.Window.DecorView).GetChildAt(0), output, 1);
            List<string> items = activity.OptionsMenu.Items.Where(i => i.IsVisible).Select(i => MenuName(i) + Quote(i.TitleFormatted) + (i.IsEnabled ? "" : " [disabled]")).ToList();
            if (activity.ActionBar.HomeAsUp)
                items.Insert(0, "Home");
            if (items.Count > 0)
                output.WriteLine("menu " + string.Join(", ", items));
            Dialog dialog = TopDialog();
            if (dialog != null)
            {
                output.WriteLine("dialog " + dialog.GetType().Name + Quote(dialog.Title));
                DumpView(((ViewGroup)dialog.Window.DecorView).GetChildAt(0), output, 1);
            }
        }

        public static string Click(Activity activity, string target)
        {
            View view = Find(activity, target, v => true);
            if (view == null)
                return TopDialog() == null && FindMenuItem(activity, target) != null ? Menu(activity, target) : "no view " + target;
            string why = WhyNot(view);
            if (why != null)
                return why;
            if (view.PerformClick())
                return null;
            AdapterView list;
            int position = RowOf(view, out list);
            if (list != null)
            {
                list.PerformItemClick(view, position, list.GetItemIdAtPosition(position));
                return null;
            }
            return "nothing listens to a tap on " + Describe(view);
        }

        public static string Text(Activity activity, string target, string value)
        {
            var view = Find(activity, target, v => v is EditText) as TextView;
            if (view == null)
                return "no text field " + target;
            string why = WhyNot(view);
            if (why != null)
                return why;
            view.RequestFocus();
            view.Text = value;
            return null;
        }

        public static string Item(Activity activity, string list, int n)
        {
            View view = Find(activity, list, v => v is AdapterView);
            if (view == null)
                return "no list " + list;
            string why = WhyNot(view);
            if (why != null)
                return why;
            var adapterView = (AdapterView)view;
            if (n < 0 || n >= adapterView.Count)
                return "no row " + n + " (" + adapterView.Count + " rows)";
            if (adapterView is AbsSpinner)
            {
                adapterView.SetSelection(n);
                adapterView.NotifySelectionNow();
                return null;
            }
            View row = adapterView.RowView(n);
            adapterView.PerformItemClick(row, n, adapterView.GetItemIdAtPosition(n));
            return null;
        }

        /// <summary>An options menu item (by id name or title; "home" is the action bar's home), else a row of an open drawer's list by its text.</summary>
        public static string Menu(Activity activity, string idOrTitle)
        {
            IMenuItem item = FindMenuItem(activity, idOrTitle);
            if (item != null)
            {
                if (!item.IsEnabled)
                    return "menu item " + idOrTitle + " is disabled";
                activity.PerformOptionsItemSelected(item);
                return null;
            }
            foreach (DrawerLayout drawerLayout in All(activity.Window.DecorView).OfType<DrawerLayout>())
            {
                foreach (AdapterView list in drawerLayout.Drawers.SelectMany(All).OfType<AdapterView>())
                {
                    for (int position = 0; position < list.Count; position++)
                    {
                        if (Same(RowText(list.RowView(position)), idOrTitle))
                        {
                            list.PerformItemClick(list.RowView(position), position, list.GetItemIdAtPosition(position));
                            return null;
                        }
                    }
                }
            }
            return "no menu item " + idOrTitle;
        }

        /// <summary>Closes the open dialog (as back does: a cancelable one is cancelled), else an open drawer, else pops a fragment back stack.</summary>
        public static bool Back(Activity activity)
        {
            Dialog dialog = TopDialog();
            if (dialog != null)
            {
                dialog.OnBackPressed();
                return true;
            }
            foreach (DrawerLayout drawerLayout in All(activity.Window.DecorView).OfType<DrawerLayout>())
            {
                if (drawerLayout.Drawers.Any(d => drawerLayout.IsDrawerOpen(d)))
                {
                    drawerLayout.CloseDrawers();
                    return true;
                }
            }
            return activity.PopFragmentBackStack();
        }

        private static IMenuItem FindMenuItem(Activity activity, string idOrTitle)
        {
            if (string.Equals(idOrTitle, "home", StringComparison.OrdinalIgnoreCase) && activity.ActionBar.HomeAsUp)
                return activity.HomeItem;
            return activity.OptionsMenu.Items.FirstOrDefault(i => i.IsVisible && (string.Equals(MenuName(i), idOrTitle, StringComparison.OrdinalIgnoreCase) || Same(i.TitleFormatted, idOrTitle)));
        }

        private static string MenuName(IMenuItem item)
        {
            Android.Content.Res.Resources.Entry entry = item.ItemId > 0 ? Android.Content.Res.Resources.Find(item.ItemId) : null;
            return entry == null ? "item" : entry.Name;
        }

        private static Dialog TopDialog()
        {
            return Dialog.Showing.LastOrDefault();
        }

        /// <summary>The views a tap can reach: the open dialog's, else the activity's content.</summary>
        private static View Root(Activity activity)
        {
            Dialog dialog = TopDialog();
            return dialog != null ? dialog.Window.DecorView : activity.Window.DecorView;
        }

        /// <summary>A shown view whose id name, text or description is target (the first in tree order), else a hidden one; "target:n" is the n-th shown match (0 the first).</summary>
        private static View Find(Activity activity, string target, Func<View, bool> kind)
        {
            int colon = target.LastIndexOf(':');
            int n;
            if (colon > 0 && int.TryParse(target.Substring(colon + 1), out n))
                return All(Root(activity)).Where(v => kind(v) && v.IsShown && Matches(v, target.Substring(0, colon))).ElementAtOrDefault(n);
            List<View> matches = All(Root(activity)).Where(v => kind(v) && Matches(v, target)).ToList();
            return matches.FirstOrDefault(v => v.IsShown) ?? matches.FirstOrDefault();
        }

        /// <summary>The view and those below it that show: a list's rows (built when first asked for), a pager's current page.</summary>
        private static IEnumerable<View> All(View view)
        {
            return view.Descendants();
        }

        private static bool Matches(View view, string target)
        {
            string name = IdName(view);
            if (name != null && string.Equals(name, target, StringComparison.OrdinalIgnoreCase))
                return true;
            var text = view as TextView;
            if (text != null && (Same(text.Text, target) || (string.IsNullOrEmpty(text.Text) && Same(text.Hint, target))))
                return true;
            return Same(view.ContentDescription, target) || Same(view.GetType().Name, target);
        }

        private static bool Same(string a, string b)
        {
            return a != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        private static string WhyNot(View view)
        {
            if (!view.IsShown)
                return Describe(view) + " is not visible";
            for (View v = view; v != null; v = v.Parent as View)
            {
                if (!v.Enabled)
                    return Describe(view) + " is disabled";
            }
            return null;
        }

        /// <summary>The row of a list that holds view, and its position.</summary>
        private static int RowOf(View view, out AdapterView list)
        {
            for (View v = view; v != null; v = v.Parent as View)
            {
                list = v.Parent as AdapterView;
                if (list != null)
                    return list.GetPositionForView(v);
            }
            list = null;
            return -1;
        }

        private static void DumpView(View view, TextWriter output, int depth)
        {
            if (view == null || view.Visibility == ViewStates.Gone)
                return;
            output.WriteLine(new string(' ', depth * 2) + Describe(view) + State(view));
            if (view.Visibility != ViewStates.Visible)
                return;
            var list = view as AdapterView;
            if (list != null)
            {
                for (int position = 0; position < list.Count; position++)
                    output.WriteLine(new string(' ', depth * 2 + 2) + "[" + position + "] " + RowText(list.RowView(position)) + (list.SelectedItemPosition == position && list is AbsSpinner ? " (selected)" : ""));
                return;
            }
            var group = view as ViewGroup;
            if (group == null)
                return;
            for (int i = 0; i < group.ChildCount; i++)
                DumpView(group.GetChildAt(i), output, depth + 1);
        }

        private static string Describe(View view)
        {
            string name = IdName(view);
            string text = null;
            var textView = view as TextView;
            if (textView != null)
                text = string.IsNullOrEmpty(textView.Text) && !string.IsNullOrEmpty(textView.Hint) ? "hint " + textView.Hint : textView.Text;
            return view.GetType().Name + (name == null ? "" : " " + name) + Quote(text);
        }

        private static string State(View view)
        {
            var flags = new List<string>();
            if (view.Visibility != ViewStates.Visible)
                flags.Add(view.Visibility.ToString().ToLowerInvariant());
            if (!view.Enabled)
                flags.Add("disabled");
            var checkable = view as ICheckable;
            if (checkable != null)
                flags.Add(checkable.Checked ? "checked" : "unchecked");
            if (view.Selected)
                flags.Add("selected");
            if (view.IsFocused)
                flags.Add("focused");
            var textView = view as TextView;
            if (textView != null && !string.IsNullOrEmpty(textView.Error))
                flags.Add("error \"" + textView.Error + "\"");
            var progress = view as ProgressBar;
            if (progress != null && !progress.Indeterminate)
                flags.Add("progress " + progress.Progress + "/" + progress.Max);
            return flags.Count == 0 ? "" : " [" + string.Join(", ", flags) + "]";
        }

        /// <summary>The texts of a row's shown text views, joined.</summary>
        private static string RowText(View row)
        {
            if (row == null)
                return "";
            return string.Join(" | ", All(row).Where(v => ShownWithin(v, row)).OfType<TextView>().Select(t => t.Text).Where(t => !string.IsNullOrEmpty(t)));
        }

        private static bool ShownWithin(View view, View root)
        {
            for (View v = view; v != null; v = v.Parent as View)
            {
                if (v.Visibility != ViewStates.Visible)
                    return false;
                if (v == root)
                    return true;
            }
            return true;
        }

        private static string IdName(View view)
        {
            if (view.Id <= 0)
                return null;
            Android.Content.Res.Resources.Entry entry = Android.Content.Res.Resources.Find(view.Id);
            return entry == null ? null : entry.Name;
        }

        private static string Quote(string text)
        {
            return string.IsNullOrEmpty(text) ? "" : " \"" + text.Replace("\n", "\\n") + "\"";
        }
    }
}
