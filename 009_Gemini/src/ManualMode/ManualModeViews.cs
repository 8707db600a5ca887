namespace Gemini.ManualMode {
    /// <summary>
    /// This is in correspondance with JSON file defining the view.
    /// OLS ModeView.JSON
    /// </summary>
    public static class ManualModeViews {
        /// <summary>
        /// Keys for the views named in the mode-view JSON; the values must match that file.
        /// </summary>
        public static string OLS_VIEW = "ols";
        public static string OPM_VIEW = "opm";
        public static string OLTS_VIEW = "olts";
        public static string ORL_VIEW = "orl";
        public static string INSPECTION_VIEW = "endface";
        public static string ORL_REFERENCE_VIEW = "reference";
    }
}
