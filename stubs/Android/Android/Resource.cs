// Stands in for Mono.Android's Android.Resource: the framework's resource ids (as in the platform's
// framework-res.apk) that the projects name; their layouts and values are in stubs/Android/res/.
using System;
using System.Reflection;
using Android.Graphics;

namespace Android
{
    public sealed partial class Resource
    {
        public sealed class Animation
        {
            public const int FadeIn = 0x010a0000;
            public const int FadeOut = 0x010a0001;
            public const int SlideInLeft = 0x010a0002;
            public const int SlideOutRight = 0x010a0003;
        }

        public sealed class Attribute
        {
            public const int TextColor = 0x01010098;
            public const int Id = 0x010100d0;
            public const int Background = 0x010100d4;
            public const int LayoutWidth = 0x010100f4;
            public const int LayoutHeight = 0x010100f5;
            public const int Text = 0x0101014f;
        }

        public sealed class Color
        {
            public const int DarkerGray = 0x01060000;
            public const int White = 0x0106000b;
            public const int Black = 0x0106000c;
            public const int Transparent = 0x0106000d;
            public const int HoloBlueLight = 0x01060012;
            public const int HoloGreenLight = 0x01060014;
            public const int HoloRedLight = 0x01060016;
            public const int HoloOrangeLight = 0x01060018;
        }

        public sealed class Id
        {
            public const int Checkbox = 0x01020001;
            public const int Content = 0x01020002;
            public const int Empty = 0x01020004;
            public const int Icon = 0x01020006;
            public const int List = 0x0102000a;
            public const int Message = 0x0102000b;
            public const int Text1 = 0x01020014;
            public const int Text2 = 0x01020015;
            public const int Title = 0x01020016;
            public const int Button1 = 0x01020019;
            public const int Button2 = 0x0102001a;
            public const int Button3 = 0x0102001b;
            public const int Home = 0x0102002c;
        }

        public sealed class Layout
        {
            public const int SimpleListItem1 = 0x01090003;
            public const int SimpleListItem2 = 0x01090004;
            public const int SimpleListItemChecked = 0x01090005;
            public const int SimpleSpinnerItem = 0x01090008;
            public const int SimpleSpinnerDropDownItem = 0x01090009;
            public const int SimpleListItemSingleChoice = 0x0109000f;
            public const int SimpleListItemMultipleChoice = 0x01090010;
            public const int SimpleListItemActivated1 = 0x01090016;
        }

        public sealed class String
        {
            public const int Cancel = 0x01040000;
            public const int No = 0x01040009;
            public const int Ok = 0x0104000a;
            public const int Yes = 0x01040013;
        }

        /// <summary>The id of a framework resource by kind and XML name ("simple_list_item_1" is Layout.SimpleListItem1), else 0.</summary>
        internal static int Find(string kind, string name)
        {
            // Only the framework ids listed above exist in this stub, so any other name that
            // Android defines gives 0 here.
            Type nested = typeof(Resource).GetNestedType(kind);
            if (nested == null)
                return 0;
            string plain = name.Replace("_", "");
            foreach (FieldInfo field in nested.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (string.Equals(field.Name, plain, StringComparison.OrdinalIgnoreCase))
                    return (int)field.GetValue(null);
            }
            return 0;
        }

        /// <summary>A framework colour by XML name ("white", "holo_blue_light").</summary>
        internal static Android.Graphics.Color FrameworkColor(string name)
        {
            // Only the eight colours listed in Color resolve in this stub; any other framework
            // colour name throws NotFoundException.
            int id = Find("Color", name);
            if (id == 0)
                throw new Android.Content.Res.Resources.NotFoundException("No framework colour " + name);
            return Android.Content.Res.Resources.System.GetColor(id);
        }
    }
}
