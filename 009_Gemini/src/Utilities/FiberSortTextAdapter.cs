/*
 * Pairs a sort preference key and direction with the localized label shown for it. The label is
 * resolved once, at construction, from Android string resources.
 */
namespace Gemini.Utilities {
    using Android.Content;
    using Java.Lang;

    /// <summary>
    /// Text Containing fiber groups properties for sorting
    /// </summary>
    public class FiberSortTextAdapter: Java.Lang.Object {
        /// <summary>
        /// Fixed at construction; changing Key or Ascending later does not update it.
        /// </summary>
        public string DisplayValue { get; set; }
        public string Key { get; set; }
        public bool Ascending { get; set; }

        public FiberSortTextAdapter(Context activity, string sPreferenceKey, bool bAscending) {
            // Ascending must be set before PopulateWordings, because the name, last_updated and
            // default cases read it to choose between the ascending and descending labels.
            Ascending = bAscending;
            Key = sPreferenceKey;
            PopulateWordings(activity, sPreferenceKey);
        }

        /// <summary>
        /// Populate the correct text for UI, change these if DB Key Names are changed
        /// </summary>
        /// <param name="sPreferenceKey"></param> Data base key for sorting preferences
        private void PopulateWordings(Context activity, string sPreferenceKey) {
            // Compares the exact key strings used in Constants.SortPreferencesKey. For example,
            // ("last_updated", false) gets sort_last_updated_desc, while fiber_type, mpo_polarity
            // and the three progress keys ignore the direction.
            switch (sPreferenceKey) {
                case "fiber_type":
                    DisplayValue = activity.GetString(Resource.String.sort_sm_mm);
                    break;
                case "mpo_polarity":
                    DisplayValue = activity.GetString(Resource.String.sort_mpo_polarity);
                    break;
                case "name":
                    DisplayValue = Ascending ? activity.GetString(Resource.String.sort_standard_asc) : activity.GetString(Resource.String.sort_standard_desc);
                    break;
                case "progress_failed":
                    DisplayValue = activity.GetString(Resource.String.sort_fails);
                    break;
                case "progress_passed":
                    DisplayValue = activity.GetString(Resource.String.sort_passes);
                    break;
                case "progress_total":
                    DisplayValue = activity.GetString(Resource.String.sort_total);
                    break;
                case "last_updated":
                    DisplayValue = Ascending ? activity.GetString(Resource.String.sort_last_updated_asc) : activity.GetString(Resource.String.sort_last_updated_desc);
                    break;
                // An unknown key falls back to the same labels as name, so a renamed key shows the
                // standard ascending or descending text without any error.
                default:
                    DisplayValue = Ascending ? activity.GetString(Resource.String.sort_standard_asc) : activity.GetString(Resource.String.sort_standard_desc);
                    break;
            }
        }
    }
} 
