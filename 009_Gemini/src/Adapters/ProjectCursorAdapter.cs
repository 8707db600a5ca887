/*
 * Fills rows of the project list from a database cursor. NewView creates an empty
 * ProjectListItemView, and BindView, called for new and recycled rows, builds a Project from the
 * cursor row through the repository, stores it on the view, and shows its name and pass/fail
 * progress.
 */
using Android.Content;
using Android.Database;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Gemini.Activities;
using Gemini.DataAccess;
using Gemini.Models;
using Gemini.Repository;
using Gemini.Views;

namespace Gemini.Adapters
{
    public class ProjectCursorAdapter : CursorAdapter
    {
        private readonly ProjectListActivity _context;
        private ProjectRepository _projectRepository;
        private Button _deleteProjectSwipeView;

        public ProjectCursorAdapter(ProjectListActivity context, ICursor c) : base(context, c)
        {
            _context = context;
            _projectRepository = _context.GetService<ProjectRepository>();
        }

        public override void BindView(View view, Context context, ICursor cursor)
        {
            var c = new DataCursor(cursor);
            var project = _projectRepository.CreateFromCursor(c);
            var projectListItemView = (ProjectListItemView) view;

            //don't animate the progress bar if this is a new one
            var allocateNewView = ((projectListItemView.Project == null) ||
                                   (projectListItemView.Project.Uid != project.Uid));
            // The project is stored only after the Uid comparison above, because that comparison
            // needs the project the view showed before.
            projectListItemView.Project = project;
            view.FindViewById<TextView>(Resource.Id.projectName).Text = project.Name;

            var resultProgressBar = view.FindViewById<ResultProgressBar>(Resource.Id.fgResultProgressBar);
            // A view that is new, or that now shows a different project, jumps straight to the
            // values. A view rebound to the same project animates from its previous values to the
            // new ones.
            if (allocateNewView)
            {
                resultProgressBar.SetProgress(project.ProgressPass, project.ProgressFail, project.ProgressTotal);
            }
            else
            {
                resultProgressBar.AnimateProgress(project.ProgressPass, project.ProgressFail, project.ProgressTotal);
            }
        }

        public override View NewView(Context context, ICursor cursor, ViewGroup parent)
        {
            return new ProjectListItemView(_context);
        }
    }
}
