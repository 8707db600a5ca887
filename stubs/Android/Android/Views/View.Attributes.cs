// Stands in for Mono.Android's Android.Views.View: the View attributes of a layout element (id, visibility,
// enabled, clickable, focusable, tag, background, alpha, padding, android:onClick), applied as Android's View
// constructor applies them.
using System;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;

namespace Android.Views
{
    public partial class View
    {
        private const string Ns = XmlAttributeSet.AndroidNamespace;

        internal static ViewStates ParseVisibility(string value)
        {
            switch (value)
            {
                case "gone": return ViewStates.Gone;
                case "invisible": return ViewStates.Invisible;
                default: return ViewStates.Visible;
            }
        }

        /// <summary>The view-level attributes; a view made with only (Context) also gets its class's own ones (text, checked ...).</summary>
        internal virtual void ApplyAttributes(IAttributeSet attrs)
        {
            ApplyViewAttributes(attrs);
        }

        private void ApplyViewAttributes(IAttributeSet attrs)
        {
            if (attrs == null)
                return;
            Attributes = attrs;
            int id = Resources.FindReference(attrs.IdAttribute);
            if (id != 0)
                Id = id;
            string value = attrs.GetAttributeValue(Ns, "visibility");
            if (value != null)
                Visibility = ParseVisibility(value);
            Enabled = attrs.GetAttributeBooleanValue(Ns, "enabled", Enabled);
            Clickable = attrs.GetAttributeBooleanValue(Ns, "clickable", Clickable);
            LongClickable = attrs.GetAttributeBooleanValue(Ns, "longClickable", LongClickable);
            Focusable = attrs.GetAttributeBooleanValue(Ns, "focusable", Focusable);
            FocusableInTouchMode = attrs.GetAttributeBooleanValue(Ns, "focusableInTouchMode", FocusableInTouchMode);
            Selected = attrs.GetAttributeBooleanValue(Ns, "selected", Selected);
            Alpha = attrs.GetAttributeFloatValue(Ns, "alpha", Alpha);
            value = attrs.GetAttributeValue(Ns, "tag");
            if (value != null)
                Tag = new Java.Lang.String(Resources.Resolve(value));
            value = attrs.GetAttributeValue(Ns, "contentDescription");
            if (value != null)
                ContentDescription = Resources.Resolve(value);
            value = attrs.GetAttributeValue(Ns, "background");
            if (value != null)
                Background = ParseDrawable(value);
            int padding = ViewGroup.LayoutParams.Dimension(Context, attrs.GetAttributeValue(Ns, "padding"));
            SetPadding(Padding(attrs, padding, "paddingLeft", "paddingStart"), Padding(attrs, padding, "paddingTop"),
                Padding(attrs, padding, "paddingRight", "paddingEnd"), Padding(attrs, padding, "paddingBottom"));
            value = attrs.GetAttributeValue(Ns, "onClick");
            if (value != null)
            {
                string method = value;
                LayoutOnClick = v => InvokeOnClick(v.Context, method, v);
            }
        }

        private int Padding(IAttributeSet attrs, int all, params string[] names)
        {
            foreach (string name in names)
            {
                string value = attrs.GetAttributeValue(Ns, name);
                if (value != null)
                    return ViewGroup.LayoutParams.Dimension(Context, value);
            }
            return all;
        }

        /// <summary>"#rrggbb", "@color/x", "@android:color/x" or "@drawable/x".</summary>
        internal Drawable ParseDrawable(string value)
        {
            if (value.StartsWith("#") || value.StartsWith("@color/") || value.StartsWith("@android:color/"))
                return new ColorDrawable(Android.Content.Res.Resources.ParseColor(value, Resources));
            int id = Android.Content.Res.Resources.FindReference(value);
            return id == 0 ? null : Resources.GetDrawable(id);
        }

        /// <summary>android:onClick="Name": the context's (the activity's) public method exported as, or named, Name, with the view.</summary>
        internal static void InvokeOnClick(Context context, string name, View view)
        {
            for (Type type = context.GetType(); type != null; type = type.BaseType)
            {
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    ParameterInfo[] parameters = method.GetParameters();
                    if (parameters.Length != 1 || !parameters[0].ParameterType.IsAssignableFrom(view.GetType()))
                        continue;
                    if (ExportName(method) == name || method.Name == name)
                    {
                        method.Invoke(context, new object[] { view });
                        return;
                    }
                }
            }
            throw new Java.Lang.RuntimeException("Could not find method " + name + "(View) in a parent or ancestor Context for android:onClick attribute defined on view class " + view.GetType().Name);
        }

        private static string ExportName(MethodInfo method)
        {
            foreach (CustomAttributeData attribute in method.CustomAttributes.Where(a => a.AttributeType.Name == "ExportAttribute"))
            {
                if (attribute.ConstructorArguments.Count > 0)
                    return attribute.ConstructorArguments[0].Value as string;
                CustomAttributeNamedArgument named = attribute.NamedArguments.FirstOrDefault(a => a.MemberName == "Name");
                return named.TypedValue.Value as string ?? method.Name;
            }
            return null;
        }
    }
}
