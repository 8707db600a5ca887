using System;
using Android.App;
using Android.Util;
using Android.Widget;
using Gemini.Activities;
using Gemini.Models;
using Gemini.ViewModels;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Helpers;
using static GalaSoft.MvvmLight.Helpers.Extensions;

namespace Gemini.Views
{
	/// <summary>
	/// List row for a fiber group, with test and draw buttons besides delete and edit.
	/// </summary>
	public class FiberGroupListItemView : ListItemViewBase
    {
        public FiberGroup FiberGroup { get; set; }

        public EventHandler ExistingEvent { get; set; }

        // NOTE: Oddly, kind of redundant code on the 3 different classes that derive from SwipeListView,
        // but the boilerplate is necessary to make it work in the ListView context
        public FiberGroupListItemView(FiberGroupListActivity activity) :
            base(activity, Resource.Layout.fibergroupslistitem, Resource.Id.deleteButton, Resource.Id.editButton)
        {
            var testFiberGroupListItemBtn = FindViewById<Button>(Resource.Id.testFiberGroupListItemBtn);
            var drawFlatTestFiberGroupListItemBtn = FindViewById<Button>(Resource.Id.drawFlatTestFiberGroupListItemBtn);
            var drawVerticalTestFiberGroupListItemBtn = FindViewById<Button>(Resource.Id.drawVerticalTestFiberGroupListItemBtn);
            var drawDownTestFiberGroupListItemBtn = FindViewById<Button>(Resource.Id.drawDownTestFiberGroupListItemBtn);
            var drawUpTestFiberGroupListItemBtn = FindViewById<Button>(Resource.Id.drawUpTestFiberGroupListItemBtn);

            //Resize these buttons (see FT-6002) if they contain too many letters for their original size
            //Subtract one from the text length because of accessibility helpers (very dumb that the other components count as chars)
            if (testFiberGroupListItemBtn.Text.Length > 7) {
                testFiberGroupListItemBtn.LayoutParameters.Width = (int)(testFiberGroupListItemBtn.LayoutParameters.Width * ((testFiberGroupListItemBtn.Text.Length - 1.0) / 7));
            }
        }
	}
}
