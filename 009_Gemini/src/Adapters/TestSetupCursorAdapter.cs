/*
 * Fills rows of the test setup list from a database cursor. NewView creates an empty
 * TestSetupListItemView, and BindView, called for new and recycled rows, builds a TestSetup from
 * the current row through the repository, stores it on the view and shows its name.
 */
using Android.Content;
using Android.Database;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Gemini.Activities;
using Gemini.DataAccess;
using Gemini.Models.Constants;
using Gemini.Repository;
using Gemini.Views;

namespace Gemini.Adapters
{
    public class TestSetupCursorAdapter : CursorAdapter
    {
        private TestSetupListActivity _context;
        private TestSetupRepository _testSetupRepository;

        public TestSetupCursorAdapter(TestSetupListActivity context, ICursor c) : base(context, c)
        {
            _context = context;
            // The repository is looked up once from the activity and reused for every bind.
            _testSetupRepository = context.GetService<TestSetupRepository>();
        }

        public override void BindView(View view, Context context, ICursor cursor)
        {
            var c = new DataCursor(cursor);
            var testSetup = _testSetupRepository.CreateFromCursor(c);
            var testSetupListItemView = (TestSetupListItemView)view;
            testSetupListItemView.TestSetup = testSetup;
            view.FindViewById<TextView>(Resource.Id.testSetupListName).Text = testSetup.Name;
        }

        public override View NewView(Context context, ICursor cursor, ViewGroup parent)
        {
            return new TestSetupListItemView(_context);
        }
    }
}
