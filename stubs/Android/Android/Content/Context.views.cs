// Stands in for the view side of Mono.Android's Android.Content.Context: styled attributes of a layout element,
// the layout inflater and the input method service, drawables and colours of the context's resources.
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;

namespace Android.Content
{
    public abstract partial class Context
    {
        public const string LayoutInflaterService = "layout_inflater";
        public const string InputMethodService = "input_method";
        public const string WindowService = "window";

        /// <summary>The view services by name (GetSystemService hands these names here), else null.</summary>
        internal Java.Lang.Object GetViewService(string name)
        {
            switch (name)
            {
                case LayoutInflaterService:
                    return LayoutInflater.From(this);
                case InputMethodService:
                    return Android.Views.InputMethods.InputMethodManager.Instance;
                default:
                    return null;
            }
        }

        public TypedArray ObtainStyledAttributes(IAttributeSet set, int[] attrs, int defStyleAttr, int defStyleRes)
        {
            return new TypedArray(Resources, set, attrs);
        }

        public TypedArray ObtainStyledAttributes(IAttributeSet set, int[] attrs)
        {
            return new TypedArray(Resources, set, attrs);
        }

        public TypedArray ObtainStyledAttributes(int[] attrs)
        {
            return new TypedArray(Resources, null, attrs);
        }

        public virtual AssetManager Assets
        {
            get { return Resources.Assets; }
        }

        public Drawable GetDrawable(int id)
        {
            return Resources.GetDrawable(id);
        }

        public Color GetColor(int id)
        {
            return Resources.GetColor(id);
        }
    }
}
