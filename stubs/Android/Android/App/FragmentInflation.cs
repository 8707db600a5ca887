// Stands in for Mono.Android's handling of the <fragment> layout tag: the fragment class it names is created and
// added at once, by the activity's support or framework fragment manager, into a frame with the tag's id.
using System;
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    internal static class FragmentInflation
    {
        internal static View Inflate(Context context, ViewGroup parent, IAttributeSet attrs)
        {
            string name = attrs.GetAttributeValue(XmlAttributeSet.AndroidNamespace, "name") ?? attrs.ClassAttribute;
            var frame = new FrameLayout(context, attrs);
            var fragment = (IFragment)Instantiate(name);
            string tag = attrs.GetAttributeValue(XmlAttributeSet.AndroidNamespace, "tag");
            var activity = context as Activity;
            if (activity == null)
                throw new InflateException("<fragment " + name + "> needs an activity");
            FragmentEngine engine = fragment is Android.Support.V4.App.Fragment
                ? ((Android.Support.V4.App.FragmentActivity)activity).SupportFragmentManager.Engine
                : activity.FragmentManager.Engine;
            engine.AddFromLayout(fragment, frame, frame.Id, tag);
            return frame;
        }

        /// <summary>A fragment by .NET type name (any loaded assembly), made with its public parameterless constructor.</summary>
        internal static object Instantiate(string name)
        {
            Type type = Android.Runtime.AppAssemblies.All.Where(a => !a.IsDynamic)
                .Select(a => a.GetType(name, false, false) ?? a.GetType(name, false, true)).FirstOrDefault(t => t != null);
            if (type == null)
                throw new InflateException("Unable to instantiate fragment " + name + ": no such class");
            return Activator.CreateInstance(type);
        }
    }
}
