/*
 * Shows a dialog for entering a project name. The name starts blank for a new project, or holds
 * the name of the project passed to the constructor. OK checks that the name is not empty and
 * passes it to the Dismissed subscriber, whose true result closes the dialog, then shows a created
 * or updated toast. Cancel only hides the keyboard and closes. Subscribe to Dismissed before the
 * dialog is created, because BindFields checks it while wiring the buttons.
 */
using System;
using Gemini.Models;
using Gemini.Views;
using Android.OS;
using Android.App;
using Android.Views;
using Android.Widget;
using Android.Support.V4.App;

namespace Gemini.Fragments.DialogFragments
{
    public class CreateOrEditProjectDialogFragment : BaseSupportDialogFragment
    {
        #region Private Fields

        private Button _okButton;
        private Button _cancelButton;
        private EditText _projectName;
        /// <summary>
        /// Set once in the constructor: a null project means create mode, and any project means
        /// edit mode.
        /// </summary>
        private readonly bool _isEditMode;
        private String _title;
        private readonly Project _project;

        #endregion

        #region Public Delegates

        /// <summary>
        /// The handler receives the entered name and returns whether the dialog may close; false
        /// keeps it open so the name can be changed.
        /// </summary>
        public delegate bool DialogEventHandler(object sender, string name);

        #endregion

        #region Public Fields
        public event DialogEventHandler Dismissed;

        #endregion

        #region Constructor

        /// <summary>
        /// Chains to the project constructor with null, so a dialog built this way is in create
        /// mode.
        /// </summary>
        public CreateOrEditProjectDialogFragment() : this(null)
        {
        }

        public CreateOrEditProjectDialogFragment(Project project)
        {
            _project = project;
            _isEditMode = (project != null);
        }

        #endregion

        #region Public Methods

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
            View view = Activity.LayoutInflater.Inflate(Resource.Layout.dialog_project, null);
            builder.SetView(view);
            // Must run before the next line, because BindFields is what assigns _projectName from
            // the inflated layout.
            BindFields(view);
            _projectName.Text = _isEditMode ? _project.Name : String.Empty;
            _title = _isEditMode ? GetString(Resource.String.edit_project) : GetString(Resource.String.create_project);
            builder.SetTitle(_title);
            return builder.Create();
        }

        #endregion

        #region Private Methods

        private void BindFields(View view)
        {
            _projectName = view.FindViewById<EditText>(Resource.Id.dialog_project_edit_name);
            _okButton = view.FindViewById<Button>(Resource.Id.dialog_project_ok);
            if (Dismissed == null)
            {
                Dismiss();
            }

            _okButton.Click += (s, e) =>
            {
                HideKeyboard();
                var success = IsInputValid();
                if (success)
                {
                    if (success && Dismissed != null)
                    {
                        // The subscriber's answer replaces success, so false from it skips the
                        // Dismiss call below.
                        success = Dismissed(this, _projectName.Text);
                    }
                    
                    if (success)
                    {
                        Dismiss();
                    }

                    CustomToastView toastView = new CustomToastView(Activity);
                    int resourceId = _isEditMode ? Resource.String.toast_project_updated : Resource.String.toast_project_created;
                    toastView.Show(Resources.GetString(resourceId), _projectName.Text);
                }
                else
                {
                    Toast.MakeText(Activity, Resources.GetString(Resource.String.input_empty), ToastLength.Short).Show();
                }
            };

            _cancelButton = view.FindViewById<Button>(Resource.Id.dialog_project_cancel);
            _cancelButton.Click += (sender, e) =>
            {
                HideKeyboard();
                Dismiss();
            };
        }

        private bool IsInputValid()
        {
            // Only the length is tested, so a name made of spaces counts as valid, while an empty
            // field leads to the input_empty toast.
            return _projectName.Text.Length > 0;
        }

        #endregion
    }
}
