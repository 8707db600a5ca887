using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using Gemini.Activities;
using Gemini.Models;

namespace Gemini.Views
{
    /// <summary>
    /// Limit row; edit id 0 means no edit button.
    /// </summary>
    public class LimitListItemView : ListItemViewBase
    {
        public Limit Limit { get; set; }

        // NOTE: Oddly, kind of redundant code on the 3 different classes that derive from SwipeListView,
        // but the boilerplate is necessary to make it work in the ListView context
        public LimitListItemView(LimitListActivity activity) :
            base(activity, Resource.Layout.limitslistitem, Resource.Id.deleteButton, 0)
        {
            // The handler does nothing, so tapping delete has no effect from this row.
            _deleteButton.Click += (object sender, EventArgs e) => { return; };
        }
    }
}
