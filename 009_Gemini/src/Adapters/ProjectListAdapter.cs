/*
 * Backs a RecyclerView of projects held in a list of ProjectObservableObject. Each bound row shows
 * the project name and pass/fail progress. Taps, edit swipes and delete swipes are forwarded as
 * ItemSelected, EditItemClicked and DeleteItemClicked events carrying the project at the reported
 * position. A null list is replaced by an empty one, so ItemCount is then zero.
 */
using System;
using System.Collections.Generic;
using Android.Support.V7.Widget;
using Android.Views;
using Gemini.ObservableObjects;
using Gemini.Views;
using RecyclerView = Android.Support.V7.Widget.RecyclerView;

namespace Gemini.Adapters
{
    public class ProjectListAdapter : RecyclerView.Adapter, IAdapterItemSelected<ProjectObservableObject>, ISwipeActions<ProjectObservableObject>
    {
        private readonly IList<ProjectObservableObject> _projects;

        public event EventHandler<ProjectObservableObject> ItemSelected;

        public event EventHandler<ProjectObservableObject> EditItemClicked;

        public event EventHandler<ProjectObservableObject> DeleteItemClicked;

        public override int ItemCount => _projects.Count;

        public ProjectListAdapter(IList<ProjectObservableObject> projects)
        {
            _projects = projects ?? new List<ProjectObservableObject>();
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var viewHolder = holder as ProjectListViewHolder;
            var project = _projects[position];
            viewHolder.ProjectName.Text = project.Name;
            viewHolder.ResultProgressBar.SetProgress(project.ProgressPass, project.ProgressFail, project.ProgressTotal);
            // Listeners are set on every bind. Each handler looks up the project by the position
            // it receives when the event fires.
            viewHolder.SetOnDeleteSwipeListener(RaiseDeleteItemClicked);
            viewHolder.SetOnEditSwipeListener(RaiseEditItemClicked);
            viewHolder.SetOnClickListener(OnItemClicked);
            viewHolder.SwipeLayout.CurrentShowMode = SwipeLayout.ShowMode.LayDown;
            // The swipe layout mode is set and the row is closed again on every bind, as well as
            // when the holder is created.
            viewHolder.SwipeLayout.Close(false, false);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            ProjectListViewHolder viewHolder = new ProjectListViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.project_list_item_row, parent, false));
            viewHolder.SwipeLayout.Close(false,false);
            return viewHolder;
        }

        private void OnItemClicked(int p) => ItemSelected?.Invoke(this, _projects[p]);
        private void RaiseDeleteItemClicked(int p) => DeleteItemClicked?.Invoke(this, _projects[p]);  
        private void RaiseEditItemClicked(int p) => EditItemClicked?.Invoke(this, _projects[p]);
    }
}
