// Stands in for Mono.Android's Android.Views.LayoutInflater: builds views from the layout XML files under
// res/<assembly>/layout (framework tags by simple name, support views by Java name, the project's views by .NET
// type name with their (Context, IAttributeSet) constructor, <include>, <merge>, <fragment>, <requestFocus>).
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Util;

namespace Android.Views
{
    public class LayoutInflater : Java.Lang.Object
    {
        private static readonly ConcurrentDictionary<string, Type> s_types = new ConcurrentDictionary<string, Type>();
        private static readonly string[] s_frameworkNamespaces = { "Android.Widget.", "Android.Views.", "Android.Webkit." };

        protected LayoutInflater(Context context)
        {
            Context = context;
        }

        public Context Context { get; private set; }

        public static LayoutInflater From(Context context)
        {
            // Each call makes a new inflater, while Android returns the one the context holds as a
            // system service.
            return new LayoutInflater(context);
        }

        public static LayoutInflater FromContext(Context context)
        {
            return From(context);
        }

        public virtual LayoutInflater CloneInContext(Context newContext)
        {
            return new LayoutInflater(newContext);
        }

        public View Inflate(int resource, ViewGroup root)
        {
            return Inflate(resource, root, root != null);
        }

        /// <summary>The layout's root view; with attachToRoot it is added to root, and root is returned.</summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            string path = Android.Content.Res.Resources.FilePath(resource);
            if (path == null)
            {
                Android.Content.Res.Resources.Entry entry = Android.Content.Res.Resources.Find(resource);
                throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + resource.ToString("x") + (entry == null ? "" : " (layout " + entry.Name + ")") + ": no layout file");
            }
            return Inflate(XDocument.Load(path).Root, root, attachToRoot);
        }

        internal View Inflate(XElement element, ViewGroup root, bool attachToRoot)
        {
            if (element.Name.LocalName == "merge")
            {
                if (root == null || !attachToRoot)
                    throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                InflateChildren(element, root);
                return root;
            }
            var attrs = new XmlAttributeSet(element);
            View view = CreateViewFromTag(root, element, attrs);
            ViewGroup.LayoutParams @params = root == null ? null : root.GenerateLayoutParams(attrs);
            var group = view as ViewGroup;
            if (group != null)
                InflateChildren(element, group);
            if (root != null && attachToRoot)
            {
                root.AddView(view, @params);
                view.OnFinishInflate();
                return root;
            }
            if (@params != null)
                view.LayoutParameters = @params;
            view.OnFinishInflate();
            return view;
        }

        private void InflateChildren(XElement element, ViewGroup parent)
        {
            foreach (XElement child in element.Elements())
            {
                string name = child.Name.LocalName;
                if (name == "requestFocus")
                {
                    parent.RequestFocus();
                    continue;
                }
                if (name == "include")
                {
                    Include(child, parent);
                    continue;
                }
                var attrs = new XmlAttributeSet(child);
                // Tags such as <tag> or <blink>, which Android handles itself, are looked up here
                // as view classes.
                View view = CreateViewFromTag(parent, child, attrs);
                ViewGroup.LayoutParams @params = parent.GenerateLayoutParams(attrs);
                var group = view as ViewGroup;
                if (group != null && name != "fragment")
                    InflateChildren(child, group);
                // OnFinishInflate runs after AddView here, while Android calls it once the
                // children are inflated, before the view is added to its parent.
                parent.AddView(view, @params);
                view.OnFinishInflate();
            }
        }

        /// <summary>&lt;include layout="@layout/x"/&gt;: the layout's views into parent; the include's id, visibility and layout_* attributes win.</summary>
        private void Include(XElement include, ViewGroup parent)
        {
            string layout = (string)include.Attribute("layout");
            int id = Android.Content.Res.Resources.FindReference(layout);
            string path = Android.Content.Res.Resources.FilePath(id);
            if (path == null)
                throw new InflateException("You must specify a valid layout reference. The layout ID " + layout + " is not valid.");
            XElement root = XDocument.Load(path).Root;
            if (root.Name.LocalName == "merge")
            {
                InflateChildren(root, parent);
                return;
            }
            var includeAttrs = new XmlAttributeSet(include);
            View view = Inflate(root, parent, false);
            var group = parent;
            if (includeAttrs.GetAttributeValue(XmlAttributeSet.AndroidNamespace, "layout_width") != null)
                view.LayoutParameters = group.GenerateLayoutParams(includeAttrs);
            int includeId = Android.Content.Res.Resources.FindReference(includeAttrs.IdAttribute);
            if (includeId != 0)
                view.Id = includeId;
            string visibility = includeAttrs.GetAttributeValue(XmlAttributeSet.AndroidNamespace, "visibility");
            if (visibility != null)
                view.Visibility = View.ParseVisibility(visibility);
            group.AddView(view, view.LayoutParameters);
        }

        private View CreateViewFromTag(ViewGroup parent, XElement element, IAttributeSet attrs)
        {
            string name = element.Name.LocalName;
            if (name == "view")
                name = (string)element.Attribute("class");
            if (name == "fragment")
                return Android.App.FragmentInflation.Inflate(Context, parent, attrs);
            return CreateView(name, attrs);
        }

        /// <summary>A view of the class a tag names, made with its (Context, IAttributeSet) constructor.</summary>
        public View CreateView(string name, IAttributeSet attrs)
        {
            Type type = FindViewType(name);
            if (type == null)
                throw new InflateException("Binary XML file: Error inflating class " + name + " (no such view class)");
            ConstructorInfo withAttrs = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(Context), typeof(IAttributeSet) }, null);
            try
            {
                if (withAttrs != null)
                    return (View)withAttrs.Invoke(new object[] { Context, attrs });
                // A class with only a (Context) constructor is still made here, with the
                // attributes applied afterwards, while Android requires the two-argument
                // constructor and fails without it.
                ConstructorInfo plain = type.GetConstructor(new[] { typeof(Context) });
                if (plain == null)
                    throw new InflateException("Binary XML file: Error inflating class " + name + " (no (Context, IAttributeSet) constructor)");
                var view = (View)plain.Invoke(new object[] { Context });
                view.ApplyAttributes(attrs);
                return view;
            }
            catch (TargetInvocationException e)
            {
                throw new InflateException("Binary XML file: Error inflating class " + name, e.InnerException);
            }
        }

        /// <summary>A framework tag's simple name, a support view's Java name (each package segment capitalised) or a full .NET type name.</summary>
        internal static Type FindViewType(string name)
        {
            Type found;
            if (s_types.TryGetValue(name, out found))
                return found;
            found = Find(name);
            if (found != null)
                s_types[name] = found;
            return found;
        }

        private static Type Find(string n)
        {
            {
                Assembly self = typeof(View).Assembly;
                if (!n.Contains('.'))
                {
                    foreach (string ns in s_frameworkNamespaces)
                    {
                        Type type = self.GetType(ns + n);
                        if (type != null)
                            return type;
                    }
                    // Android resolves a dotless tag only against its framework packages, but here
                    // a project view written by its bare class name is also found when exactly one
                    // loaded view class has it.
                    return UniqueViewNamed(n);
                }
                string dotnet = n.StartsWith("android.") ? string.Join(".", n.Split('.').Select(s => char.ToUpperInvariant(s[0]) + s.Substring(1))) : n;
                foreach (Assembly assembly in new[] { self }.Concat(Android.Runtime.AppAssemblies.All))
                {
                    Type type = assembly.IsDynamic ? null : assembly.GetType(dotnet, false, false) ?? assembly.GetType(dotnet, false, true);
                    if (type != null && typeof(View).IsAssignableFrom(type))
                        return type;
                }
                return null;
            }
        }

        /// <summary>A project's view written by its simple name: the one view class of that name in the loaded assemblies, else null.</summary>
        private static Type UniqueViewNamed(string name)
        {
            Type[] matches = Android.Runtime.AppAssemblies.All.Where(a => !a.IsDynamic)
                .SelectMany(a =>
                {
                    try
                    {
                        return a.GetTypes();
                    }
                    catch (ReflectionTypeLoadException e)
                    {
                        return e.Types.Where(t => t != null).ToArray();
                    }
                })
                .Where(t => t.Name == name && typeof(View).IsAssignableFrom(t)).ToArray();
            return matches.Length == 1 ? matches[0] : null;
        }
    }

    public class InflateException : Android.Util.AndroidException
    {
        public InflateException(string message) : base(message)
        {
        }

        public InflateException(string message, Exception cause) : base(message)
        {
            Cause = cause;
        }

        public Exception Cause { get; private set; }

        public override string ToString()
        {
            return base.ToString() + (Cause == null ? "" : Environment.NewLine + "Caused by: " + Cause);
        }
    }
}
