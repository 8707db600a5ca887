/*
 * Lists open source licenses in Android's built-in two-line list item, with the tool name on the
 * first line and the license text on the second. Rows are recycled through a ViewHolder kept in
 * each view's Tag, so the two TextViews are looked up only when a row is first inflated.
 */
using System.Collections.Generic;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Gemini.Activities;
using Gemini.Shared;

namespace Gemini.Adapters
{
    public class OpenSourceLicensesAdapter : BaseAdapter<OpenSourceLicense>
    {
        private readonly List<OpenSourceLicense> _licenses;
        private readonly OpenSourceLicensesActivity _context;

        public OpenSourceLicensesAdapter(OpenSourceLicensesActivity context, List<OpenSourceLicense> licenses)
        {
            _context = context;
            _licenses = licenses;
        }

        /// <summary>
        /// Derives from Java.Lang.Object because View.Tag only holds Java objects.
        /// </summary>
        private class ViewHolder : Java.Lang.Object
        {
            public TextView TvToolName;
            public TextView TvLicense;
        }

        public override long GetItemId(int position)
        {
            // Row ids are simply positions, matching the list index.
            return position;
        }

        public override OpenSourceLicense this[int index] => _licenses[index];

        public override int Count => _licenses.Count;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ViewHolder holder;
            if (convertView == null)
            {
                // The layout is inflated without a parent, so layout parameters on the layout's
                // root are not applied.
                convertView = _context.LayoutInflater.Inflate(Android.Resource.Layout.SimpleListItem2, null);
                holder = new ViewHolder
                {
                    TvToolName = convertView.FindViewById<TextView>(Android.Resource.Id.Text1),
                    TvLicense = convertView.FindViewById<TextView>(Android.Resource.Id.Text2)
                };

                convertView.Tag = holder;
            }
            else
            {
                holder = convertView.Tag as ViewHolder;
            }

            holder.TvToolName.Text = _licenses[position].ToolName;
            holder.TvLicense.Text = _licenses[position].License;

            return convertView;
        }
    }
}
