// Stands in for Mono.Android's Android.Views menus (IMenu, IMenuItem, ISubMenu, MenuInflater): the options menu's
// items from the menu XML (id, title, visible, enabled, checked, action view), kept for the host to see and pick.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Util;

namespace Android.Views
{
    [Flags]
    public enum ShowAsAction
    {
        Never = 0,
        IfRoom = 1,
        Always = 2,
        WithText = 4,
        CollapseActionView = 8,
    }

    public interface IMenuItemOnMenuItemClickListener : Android.Runtime.IJavaObject
    {
        bool OnMenuItemClick(IMenuItem item);
    }

    public interface IMenuItem : Android.Runtime.IJavaObject
    {
        int ItemId { get; }
        int GroupId { get; }
        int Order { get; }
        string TitleFormatted { get; }
        bool IsVisible { get; }
        bool IsEnabled { get; }
        bool IsChecked { get; }
        bool IsCheckable { get; }
        bool HasSubMenu { get; }
        ISubMenu SubMenu { get; }
        View ActionView { get; }
        Drawable Icon { get; }
        IMenuItem SetTitle(string title);
        IMenuItem SetTitle(int title);
        IMenuItem SetVisible(bool visible);
        IMenuItem SetEnabled(bool enabled);
        IMenuItem SetChecked(bool @checked);
        IMenuItem SetCheckable(bool checkable);
        IMenuItem SetIcon(int iconRes);
        IMenuItem SetIcon(Drawable icon);
        IMenuItem SetActionView(View view);
        IMenuItem SetActionView(int resId);
        IMenuItem SetShowAsAction(ShowAsAction actionEnum);
        void SetShowAsActionFlags(ShowAsAction actionEnum);
        IMenuItem SetOnMenuItemClickListener(IMenuItemOnMenuItemClickListener menuItemClickListener);
        bool CollapseActionView();
        bool ExpandActionView();
    }

    public interface IMenu : Android.Runtime.IJavaObject
    {
        int Size();
        IMenuItem GetItem(int index);
        IMenuItem FindItem(int id);
        IMenuItem Add(string title);
        IMenuItem Add(int titleRes);
        IMenuItem Add(int groupId, int itemId, int order, string title);
        IMenuItem Add(int groupId, int itemId, int order, int titleRes);
        ISubMenu AddSubMenu(string title);
        void RemoveItem(int id);
        void Clear();
        bool HasVisibleItems { get; }
        void SetGroupVisible(int group, bool visible);
        void SetGroupEnabled(int group, bool enabled);
    }

    public interface ISubMenu : IMenu
    {
        IMenuItem Item { get; }
    }

    /// <summary>A menu: items in order; also a sub-menu when it has an owner item.</summary>
    public class Menu : Java.Lang.Object, ISubMenu
    {
        private readonly List<MenuItem> _items = new List<MenuItem>();

        public Menu(Context context)
        {
            Context = context;
        }

        public Context Context { get; private set; }

        public IMenuItem Item { get; internal set; }

        public IList<MenuItem> Items
        {
            get { return _items.AsReadOnly(); }
        }

        public int Size()
        {
            return _items.Count;
        }

        public IMenuItem GetItem(int index)
        {
            return _items[index];
        }

        /// <summary>The item with that id here or in a sub-menu.</summary>
        public IMenuItem FindItem(int id)
        {
            foreach (MenuItem item in _items)
            {
                if (item.ItemId == id)
                    return item;
                if (item.SubMenu != null)
                {
                    IMenuItem found = item.SubMenu.FindItem(id);
                    if (found != null)
                        return found;
                }
            }
            return null;
        }

        public IMenuItem Add(string title)
        {
            return Add(0, 0, 0, title);
        }

        public IMenuItem Add(int titleRes)
        {
            return Add(0, 0, 0, Context.GetString(titleRes));
        }

        public IMenuItem Add(int groupId, int itemId, int order, int titleRes)
        {
            return Add(groupId, itemId, order, Context.GetString(titleRes));
        }

        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            var item = new MenuItem(this, groupId, itemId, order, title);
            int index = _items.FindLastIndex(i => i.Order <= order);
            _items.Insert(index + 1, item);
            return item;
        }

        public ISubMenu AddSubMenu(string title)
        {
            var item = (MenuItem)Add(title);
            var sub = new Menu(Context) { Item = item };
            item.SubMenuOf = sub;
            return sub;
        }

        public void RemoveItem(int id)
        {
            // Every item with that id is removed, while Android removes only the first, and
            // neither looks inside sub-menus.
            _items.RemoveAll(i => i.ItemId == id);
        }

        public void Clear()
        {
            _items.Clear();
        }

        public bool HasVisibleItems
        {
            get { return _items.Any(i => i.IsVisible); }
        }

        public void SetGroupVisible(int group, bool visible)
        {
            foreach (MenuItem item in _items.Where(i => i.GroupId == group))
                item.SetVisible(visible);
        }

        public void SetGroupEnabled(int group, bool enabled)
        {
            foreach (MenuItem item in _items.Where(i => i.GroupId == group))
                item.SetEnabled(enabled);
        }
    }

    public class MenuItem : Java.Lang.Object, IMenuItem
    {
        private readonly Menu _menu;
        private IMenuItemOnMenuItemClickListener _listener;

        internal MenuItem(Menu menu, int groupId, int itemId, int order, string title)
        {
            _menu = menu;
            GroupId = groupId;
            ItemId = itemId;
            Order = order;
            TitleFormatted = title;
        }

        public int ItemId { get; internal set; }
        public int GroupId { get; private set; }
        public int Order { get; private set; }
        public string TitleFormatted { get; private set; }
        public bool IsVisible { get; private set; } = true;
        public bool IsEnabled { get; private set; } = true;
        public bool IsChecked { get; private set; }
        public bool IsCheckable { get; private set; }
        public ShowAsAction ShowAsAction { get; private set; }
        public View ActionView { get; private set; }
        public Drawable Icon { get; private set; }
        internal Menu SubMenuOf { get; set; }

        public bool HasSubMenu
        {
            get { return SubMenuOf != null; }
        }

        public ISubMenu SubMenu
        {
            get { return SubMenuOf; }
        }

        public IMenuItem SetTitle(string title)
        {
            TitleFormatted = title;
            return this;
        }

        public IMenuItem SetTitle(int title)
        {
            return SetTitle(_menu.Context.GetString(title));
        }

        public IMenuItem SetVisible(bool visible)
        {
            IsVisible = visible;
            return this;
        }

        public IMenuItem SetEnabled(bool enabled)
        {
            IsEnabled = enabled;
            return this;
        }

        public IMenuItem SetChecked(bool @checked)
        {
            IsChecked = @checked;
            return this;
        }

        public IMenuItem SetCheckable(bool checkable)
        {
            IsCheckable = checkable;
            return this;
        }

        public IMenuItem SetIcon(int iconRes)
        {
            Icon = iconRes == 0 ? null : _menu.Context.Resources.GetDrawable(iconRes);
            return this;
        }

        public IMenuItem SetIcon(Drawable icon)
        {
            Icon = icon;
            return this;
        }

        public IMenuItem SetActionView(View view)
        {
            ActionView = view;
            return this;
        }

        public IMenuItem SetActionView(int resId)
        {
            return SetActionView(LayoutInflater.From(_menu.Context).Inflate(resId, null));
        }

        public IMenuItem SetShowAsAction(ShowAsAction actionEnum)
        {
            ShowAsAction = actionEnum;
            return this;
        }

        public void SetShowAsActionFlags(ShowAsAction actionEnum)
        {
            ShowAsAction = actionEnum;
        }

        public IMenuItem SetOnMenuItemClickListener(IMenuItemOnMenuItemClickListener menuItemClickListener)
        {
            _listener = menuItemClickListener;
            return this;
        }

        /// <summary>
        /// State never changes here and the result depends only on an action view being set, while
        /// Android also returns false when the CollapseActionView flag is missing.
        /// </summary>
        public bool CollapseActionView()
        {
            return ActionView != null;
        }

        public bool ExpandActionView()
        {
            return ActionView != null;
        }

        /// <summary>The item's own click listener; true when it took the click.</summary>
        internal bool InvokeListener()
        {
            return _listener != null && _listener.OnMenuItemClick(this);
        }

        public override string ToString()
        {
            return TitleFormatted;
        }
    }

    /// <summary>Fills a menu from a menu XML file: items (id, title, visible, enabled, checkable, checked, showAsAction, actionLayout, actionViewClass), groups and sub-menus.</summary>
    public class MenuInflater : Java.Lang.Object
    {
        private readonly Context _context;

        public MenuInflater(Context context)
        {
            _context = context;
        }

        public void Inflate(int menuRes, IMenu menu)
        {
            string path = Android.Content.Res.Resources.FilePath(menuRes);
            if (path == null)
                throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + menuRes.ToString("x") + ": no menu file");
            Fill(XDocument.Load(path).Root, menu, 0);
        }

        private void Fill(XElement parent, IMenu menu, int groupId)
        {
            XNamespace android = XmlAttributeSet.AndroidNamespace;
            foreach (XElement element in parent.Elements())
            {
                var attrs = new XmlAttributeSet(element);
                if (element.Name.LocalName == "group")
                {
                    // Only the group's id reaches its items: its visible, enabled and
                    // checkableBehavior attributes, which Android applies to them, are not read.
                    Fill(element, menu, Android.Content.Res.Resources.FindReference(attrs.IdAttribute));
                    continue;
                }
                if (element.Name.LocalName != "item")
                    continue;
                string title = _context.Resources.Resolve(attrs.GetAttributeValue(null, "title") ?? "");
                int id = Android.Content.Res.Resources.FindReference(attrs.IdAttribute);
                int order = attrs.GetAttributeIntValue(null, "orderInCategory", 0);
                XElement subMenu = element.Element("menu");
                IMenuItem item;
                if (subMenu != null)
                {
                    // The sub-menu's item is added with group 0 and order 0 rather than the group
                    // and orderInCategory given, and gets its id only afterwards, while Android
                    // passes them to addSubMenu.
                    ISubMenu sub = menu.AddSubMenu(title);
                    item = sub.Item;
                    Fill(subMenu, sub, 0);
                }
                else
                {
                    item = menu.Add(groupId, id, order, title);
                }
                var menuItem = (MenuItem)item;
                if (subMenu != null)
                    menuItem.ItemId = id;
                item.SetVisible(attrs.GetAttributeBooleanValue(null, "visible", true));
                item.SetEnabled(attrs.GetAttributeBooleanValue(null, "enabled", true));
                item.SetCheckable(attrs.GetAttributeBooleanValue(null, "checkable", false));
                item.SetChecked(attrs.GetAttributeBooleanValue(null, "checked", false));
                int icon = attrs.GetAttributeResourceValue(null, "icon", 0);
                if (icon != 0)
                    item.SetIcon(icon);
                string show = attrs.GetAttributeValue(null, "showAsAction") ?? "";
                // withText is not read, so that flag is never set, though Android parses it.
                item.SetShowAsAction((show.Contains("always") ? ShowAsAction.Always : show.Contains("ifRoom") ? ShowAsAction.IfRoom : ShowAsAction.Never)
                    | (show.Contains("collapseActionView") ? ShowAsAction.CollapseActionView : 0));
                int actionLayout = attrs.GetAttributeResourceValue(null, "actionLayout", 0);
                if (actionLayout != 0)
                    item.SetActionView(actionLayout);
                string actionViewClass = attrs.GetAttributeValue(null, "actionViewClass");
                if (actionViewClass != null)
                    item.SetActionView(LayoutInflater.From(_context).CreateView(actionViewClass, null));
            }
        }
    }
}
