using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using Gemini.Activities;
using Gemini.Models;

namespace Gemini.Views
{
    /// <summary>
    /// Test setup row; edit id 0 means no edit button.
    /// </summary>
    public class TestSetupListItemView : ListItemViewBase
    {
        public TestSetup TestSetup { get; set; }

        // NOTE: Oddly, kind of redundant code on the 3 different classes that derive from SwipeListView,
        // but the boilerplate is necessary to make it work in the ListView context
        public TestSetupListItemView(TestSetupListActivity activity) :
            base(activity, Resource.Layout.testsetuplistitem, Resource.Id.deleteButton, 0)
        {
            // The handler does nothing, so tapping delete has no effect from this row.
            _deleteButton.Click += (object sender, EventArgs args) =>
            {
            };
        }
    }
}
