/*
 * Dialog that lets the user choose how fiber groups are sorted. Each entry of
 * Constants.SortPreferencesKey is a pair of a sort key and an ascending flag, and each entry
 * becomes one radio button. SetFieldValues checks the button whose pair matches the stored shared
 * preferences. Save writes the checked pair back to the preferences and closes the dialog, while
 * Cancel only closes it.
 */
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Graphics;
using Android.Preferences;
using Android.Views;
using Android.Widget;
using Gemini.Utilities;
using Gemini;

namespace Gemini.Fragments.DialogFragments
{
    public class FiberGroupSortPreferenceFragment : BaseDialogFragment
    {
        private RadioGroup _rgSort;
        private Button _saveButton;
        private Button _cancelButton;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = Activity.LayoutInflater.Inflate(Resource.Layout.group_sort_preference_dialog, container);

            BindFields(view);
            SetFieldValues();
            SetEventHandlers(view);

            Dialog.SetTitle(Resources.GetString(Resource.String.string_title_sort_by));

            return view;
        }

        private void BindFields(View view)
        {
            _rgSort = (RadioGroup)view.FindViewById(Resource.Id.rg_sort_preference);

            var layoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent,
                ViewGroup.LayoutParams.WrapContent);

            // Buttons are added in list order, so a child's index in the group equals its entry's
            // index in the list; SetFieldValues depends on this.
            foreach (var item in Constants.SortPreferencesKey)
            {
                var fiber = new FiberSortTextAdapter(Activity, item.Key, item.Value);

                var radio = new RadioButton(Application.Context);
                radio.Text = fiber.DisplayValue;
                radio.LayoutParameters = layoutParameters;
                radio.SetTextColor(Color.Black);
                // The adapter is stored on the button under a resource-id key so that the save
                // handler can read the key and direction back from whichever button is checked.
                radio.SetTag(Resource.String.fiber_sort_text_adaptor, fiber);

                _rgSort.AddView(radio);
            }

            _saveButton = view.FindViewById<Button>(Resource.Id.button_save);
            _cancelButton = view.FindViewById<Button>(Resource.Id.button_cancel);
        }

        private void SetFieldValues()
        {
            ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
            // With nothing stored yet, the defaults are ascending and the first entry's key.
            var prefAsc = prefs.GetBoolean(Constants.FiberGroupSortAsc, true);
            var prefSort = prefs.GetString(Constants.FiberGroupSort, Constants.SortPreferencesKey.First().Key);
            // An entry matches only when both the key and the direction agree. FindIndex gives -1
            // when none does, GetChildAt(-1) then returns null and no button is checked.
            var checkedValue = Constants.SortPreferencesKey.FindIndex(a => a.Key.Equals(prefSort) && a.Value == prefAsc);

            RadioButton selectedSortType = _rgSort.GetChildAt(checkedValue) as RadioButton;

            if (selectedSortType != null)
            {
                selectedSortType.Checked = true;
            }
        }

        private void SetEventHandlers(View view)
        {
            _saveButton.Click += (sender, e) =>
            {
                var prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);

                // If no button is checked, CheckedRadioButtonId is -1 and the lookup returns null,
                // so nothing is saved and the dialog stays open.
                var checkedButton = _rgSort.FindViewById(_rgSort.CheckedRadioButtonId);
                if (checkedButton == null)
                {
                    return;
                }

                FiberSortTextAdapter temp = (FiberSortTextAdapter)checkedButton
                    .GetTag(Resource.String.fiber_sort_text_adaptor);

                var editor = prefs.Edit();

                editor.PutString(Constants.FiberGroupSort, temp.Key);

                editor.PutBoolean(Constants.FiberGroupSortAsc, temp.Ascending);
               
                // Commit writes the change synchronously before the dialog is dismissed.
                editor.Commit();
                
                Dismiss();
            };

            _cancelButton.Click += (sender, e) => { Dismiss(); };
        }
    }
}
