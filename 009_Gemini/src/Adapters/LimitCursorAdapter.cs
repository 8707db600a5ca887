/*
 * Fills rows of the limit list from a database cursor. NewView creates an empty LimitListItemView,
 * and BindView, called for new and recycled rows alike, builds a Limit from the current row
 * through the repository, stores it on the view and shows its name.
 */
using Android.Content;
using Android.Database;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Gemini.Activities;
using Gemini.DataAccess;
using Gemini.Repository;
using Gemini.Views;

namespace Gemini.Adapters
{
    public class LimitCursorAdapter : CursorAdapter
    {
        private LimitListActivity _context;
        private LimitRepository _limitRepository;

        public LimitCursorAdapter(LimitListActivity context, ICursor c) : base(context, c)
        {
            _context = context;
            // The repository is looked up once and reused for every bind.
            _limitRepository = context.GetService<LimitRepository>();
        }

        public override void BindView(View view, Context context, ICursor cursor)
        {
            var c = new DataCursor(cursor);
            var limit = _limitRepository.CreateFromCursor(c);
            var limitListItemView = (LimitListItemView)view;
            limitListItemView.Limit = limit;
            view.FindViewById<TextView>(Resource.Id.limitName).Text = limit.Name;
        }

        public override View NewView(Context context, ICursor cursor, ViewGroup parent)
        {
            return new LimitListItemView(_context);
        }
    }
}
