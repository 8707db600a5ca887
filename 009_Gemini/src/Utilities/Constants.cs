/*
 * Shared values: the fiber-group sort preference keys, arrow symbols for display, the default MPO
 * link delay, and the ordered list of sort options.
 */
namespace Gemini.Utilities {
    public static class Constants {
        public static readonly string FiberGroupSortAsc = "fiber_group_sort_asc_1";
        public static readonly string FiberGroupSort = "fiber_group_sort_1";
        public static readonly string LeftRightArrow = "↔";
        public static readonly string RightArrow = "→";
        /// <summary>
        /// Used as the delay for each engine when RemoteMpoModeViewModel puts an MPO device into
        /// auto-test mode.
        /// </summary>
        public static readonly int OLTS_DEFAULT_MPO_LINK_DELAY = 100;
        /// <summary>
        /// Each pair is a sort key and whether it sorts ascending. "name" and "last_updated" appear
        /// twice, once for each direction. Every key matches a case in FiberSortTextAdapter's
        /// wording switch. The field is not readonly, so the list can be replaced at run time.
        /// </summary>
        public static System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, bool>> SortPreferencesKey = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, bool>>() {
                new System.Collections.Generic.KeyValuePair<string, bool>("name", true),
                new System.Collections.Generic.KeyValuePair<string, bool>("name", false),
                new System.Collections.Generic.KeyValuePair<string, bool>("fiber_type", true),
                new System.Collections.Generic.KeyValuePair<string, bool>("mpo_polarity", true),
                new System.Collections.Generic.KeyValuePair<string, bool>("last_updated", false),
                new System.Collections.Generic.KeyValuePair<string, bool>("last_updated", true),
                new System.Collections.Generic.KeyValuePair<string, bool>("progress_failed", false),
                new System.Collections.Generic.KeyValuePair<string, bool>("progress_passed", false),
                new System.Collections.Generic.KeyValuePair<string, bool>("progress_total", false)
            };
    }
} 
