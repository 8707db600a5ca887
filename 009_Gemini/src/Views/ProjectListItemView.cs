using System.Collections.Generic;
using Android.App;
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
	/// List row for a project; delete and edit buttons come from the base.
	/// </summary>
	public class ProjectListItemView : ListItemViewBase
    {
        public Project Project { get; set; }

        // NOTE: Oddly, kind of redundant code on the 3 different classes that derive from SwipeListView,
        // but the boilerplate is necessary to make it work in the ListView context
        public ProjectListItemView(ProjectListActivity activity) :
            base(activity, Resource.Layout.projectlistitem, Resource.Id.deleteButton, Resource.Id.editButton)
        {
		}
	}

	/// <summary>
	/// Base for swipeable list rows: inflates the row layout and ties the delete button's look and
	/// enabled state to the shared view model's DeleteEnabled.
	/// </summary>
	public class ListItemViewBase : FrameLayout
	{
		protected ListScreenViewModel _viewModel;
		protected ImageView _deleteButton;
		protected ImageView _editButton;
		protected bool _isEditable;
		private List<Binding> _bindings;

		public ListItemViewBase(Activity activity, int activityResource, int deleteButtonResource, int editButtonResource) : base(activity)
		{
			activity.LayoutInflater.Inflate(activityResource, this, true);

			_deleteButton = FindViewById<ImageView>(deleteButtonResource);
			// An edit resource id of 0 or less means the row has no edit button, and _editButton
			// stays null.
			_isEditable = editButtonResource > 0;
			if (_isEditable)
			{
				_editButton = FindViewById<ImageView>(editButtonResource);
			}

			_viewModel = ServiceLocator.Current.GetInstance<ListScreenViewModel>();

			// Bindings are kept in a field, so they stay reachable for as long as the row lives.
			_bindings = new List<Binding>();

			// The callback runs whenever DeleteEnabled changes, so the delete button's colour and
			// enabled state always follow it.
			_bindings.Add(this.SetBinding(() => _viewModel.DeleteEnabled)
				 .WhenSourceChanges(() => SetSwipeViewMode()));
		}

		void SetSwipeViewMode()
		{
			if (_viewModel.DeleteEnabled)
			{
				_deleteButton.SetBackgroundResource(Resource.Color.renneFen);
				_deleteButton.Enabled = true;
			}
			else
			{
				_deleteButton.SetBackgroundResource(Resource.Color.turboDisabled);
				_deleteButton.Enabled = false;
			}
		}
	}
}
