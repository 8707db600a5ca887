/*
 * Drives a two-page pager of test fragments, with the OLTS test page first and the inspection page
 * second. Page titles come from string resources, and FirstTabText overrides the default loss
 * title of the first page. GetItemPosition(TestType) maps a test type to its page index.
 */
using Android.Content;
using Android.Runtime;
using Android.Support.V4.App;
using Gemini.Fragments.Test;
using Gemini.Models.Constants;
using Java.Lang;
using FragmentManager = Android.Support.V4.App.FragmentManager;

namespace Gemini.Adapters
{
    public class TestTypePagerAdapter : FragmentStatePagerAdapter
    {
        private readonly Context _context;
        private readonly string _defaultTabName;

        public string FirstTabText { get; set; }

        public TestTypePagerAdapter(FragmentManager manager, Context context) : base(manager)
        {
            _context = context;

            if (_context != null)
            {
                // The default first-tab title is read once here; with a null context it stays
                // null.
                _defaultTabName = _context.GetString(Resource.String.loss);
            }
        }

        public override int Count => 2;

        public override Fragment GetItem(int position)
        {
            switch (position)
            {
                case 0:
                    return new OltsTestFragment();

                case 1:
                    return new InspectTestFragment();

                default:
                    return new Fragment();
            }
        }

        public override int GetItemPosition(Java.Lang.Object objectValue)
        {
            // Returning PositionNone for every object makes the pager treat all pages as changed,
            // so they are recreated whenever a data set change is announced.
            return PositionNone;
        }

        public int GetItemPosition(TestType testType)
        {
            // Certification and OLTS both map to the first page and EFI to the second; any other
            // type gives PositionNone.
            if (testType == TestType.CERTIFICATION || testType == TestType.OLTS)
            {
                return 0;
            }
            else if (testType == TestType.EFI)
            {
                return 1;
            }

            return PositionNone;
        }

        public override ICharSequence GetPageTitleFormatted(int position)
        {
            switch (position)
            {
                case 0:
                    return new String(FirstTabText ?? _defaultTabName);

                case 1:
                    return new String(_context.GetString(Resource.String.inspection));

                default:
                    return new String(string.Empty);
            }
        }
    }
}
