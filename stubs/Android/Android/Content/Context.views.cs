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
        partial void GetViewService(string name, ref Java.Lang.Object service)
        {
            switch (name)
            {
                case LayoutInflaterService:
                    service = LayoutInflater.From(this);
                    break;
                case InputMethodService:
                    service = Android.Views.InputMethods.InputMethodManager.Instance;
                    break;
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
