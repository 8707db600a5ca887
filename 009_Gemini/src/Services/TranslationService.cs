/*
 * Maps each TranslationKeys.Key to an Android string resource ID and resolves it to text through
 * the Context held by the single shared instance. Init creates that instance once and fills the
 * map: a fixed set of keys get explicit IDs, and every other enum value is looked up by its
 * lower-cased name. GetText reads the map and the resources and turns any failure into a fallback
 * text.
 */
using Android.Content;
using Gemini.Models.Constants;
using Gemini.Shared;
using System;
using System.Collections.Generic;


namespace Gemini.Services
{
    public class TranslationService : ITranslationService
    {
        /// <summary>
        /// Shared instance created by the first Init call; later calls return it unchanged.
        /// </summary>
        private static TranslationService instance;
        /// <summary>
        /// Set once by the private constructor and used both for reading strings and for resolving
        /// identifiers by name.
        /// </summary>
        public Context Context { get; private set; }
        /// <summary>
        /// Filled by initDict; the keys are enum values and the values are resource IDs passed
        /// straight to Resources.GetString.
        /// </summary>
        private Dictionary<TranslationKeys.Key, int> translation_dict;

        /// <summary>
        /// Only the context passed on the first call is kept, and the map is built from it once;
        /// contexts passed later are ignored.
        /// </summary>
        public static TranslationService Init(Context context)
        {
            if (instance == null)
            {
                instance = new TranslationService(context);
                instance.initDict();
            }

            return instance;
        }

        /// <summary>
        /// Private, so Init is the only way to get an instance, and every instance has its map
        /// filled.
        /// </summary>
        private TranslationService(Context context)
        {
            Context = context;
        }

        /// <summary>
        /// Public and rebuilds the whole map when called, which discards earlier entries; it needs
        /// Context to be set, because the name lookup reads its Resources and PackageName.
        /// </summary>
        public void initDict()
        {
            // Each value is a string resource ID from the generated Resource class. The IDs must
            // match the resources compiled into this build. An ID that no longer resolves makes
            // GetText return "No text"; a key with no entry here is looked up by name below.
            translation_dict = new Dictionary<TranslationKeys.Key, int>();
            translation_dict[TranslationKeys.Key.OTPCodePrompt] = 2131755473;
            translation_dict[TranslationKeys.Key.OTPResentTitle] = 2131755862;
            translation_dict[TranslationKeys.Key.OTPCodeError] = 2131755860;
            translation_dict[TranslationKeys.Key.OverrideTitle] = 2131755861;
            translation_dict[TranslationKeys.Key.OverrideTyping] = 2131755837;
            translation_dict[TranslationKeys.Key.OverrideRecording] = 2131755845;
            translation_dict[TranslationKeys.Key.OverrideLocked] = 2131755843;
            translation_dict[TranslationKeys.Key.OverrideCommentPresent] = 2131755844;
            translation_dict[TranslationKeys.Key.OverrideKeyEntryError] = 2131755839;
            translation_dict[TranslationKeys.Key.OverrideIncorrectPassword] = 2131755840;
            translation_dict[TranslationKeys.Key.OverrideApplyCommentsToOriginal] = 2131755841;
            translation_dict[TranslationKeys.Key.MessageEditText] = 2131755842;
            translation_dict[TranslationKeys.Key.MessageViewVersionHistory] = 2131755836;
            translation_dict[TranslationKeys.Key.OverrideEditOriginal] = 2131755835;
            translation_dict[TranslationKeys.Key.HomeScreenMyInbox] = 2131755838;
            translation_dict[TranslationKeys.Key.ProjectListTitle] = 2131755546;
            translation_dict[TranslationKeys.Key.ProjectListSearch] = 2131755562;
            translation_dict[TranslationKeys.Key.ProjectListSearchHintClient] = 2131755557;
            translation_dict[TranslationKeys.Key.ProjectListSearchHintName] = 2131755558;
            translation_dict[TranslationKeys.Key.ProjectListSearchHintCode] = 2131755559;
            translation_dict[TranslationKeys.Key.PermissionsNewHeader] = 2131755550;
            translation_dict[TranslationKeys.Key.PermissionsOpenHeader] = 2131755551;
            translation_dict[TranslationKeys.Key.PermissionsSelectPermissions] = 2131755552;
            translation_dict[TranslationKeys.Key.PermissionsName] = 2131755544;
            translation_dict[TranslationKeys.Key.PermissionsUserName] = 2131755555;
            translation_dict[TranslationKeys.Key.PermissionsSelectPermissionsLabel] = 2131755547;
            translation_dict[TranslationKeys.Key.PermissionsUserNameLabel] = 2131755548;
            translation_dict[TranslationKeys.Key.PermissionsNameLabel] = 2131755549;
            translation_dict[TranslationKeys.Key.PermissionsHeader] = 2131755553;
            translation_dict[TranslationKeys.Key.PermissionsLabelManage] = 2131755545;
            translation_dict[TranslationKeys.Key.PermissionsTitle] = 2131755556;
            translation_dict[TranslationKeys.Key.PermissionsConfirmDelete] = 2131755560;
            translation_dict[TranslationKeys.Key.ProjectDirectoriesConfirmDelete] = 2131755561;
            translation_dict[TranslationKeys.Key.ProjectsConfirmDelete] = 2131755554;
            translation_dict[TranslationKeys.Key.ProjectsConfirmQuit] = 2131755889;
            translation_dict[TranslationKeys.Key.PasscodeChecking] = 2131755890;
            translation_dict[TranslationKeys.Key.PasscodeError] = 2131755080;
            translation_dict[TranslationKeys.Key.PasscodePrompt] = 2131755192;
            translation_dict[TranslationKeys.Key.PasscodeTitle] = 2131755193;
            translation_dict[TranslationKeys.Key.KeyEntryChecking] = 2131755194;
            translation_dict[TranslationKeys.Key.KeyEntryError] = 2131755253;
            translation_dict[TranslationKeys.Key.KeyEntryPrompt] = 2131755252;
            translation_dict[TranslationKeys.Key.KeyEntryTitle] = 2131755413;
            translation_dict[TranslationKeys.Key.DetailProjectTitle] = 2131755414;
            translation_dict[TranslationKeys.Key.SettingsAppBarTitle] = 2131755418;
            translation_dict[TranslationKeys.Key.SettingsClientTitle] = 2131755419;
            translation_dict[TranslationKeys.Key.SettingsLabelResetAll] = 2131755421;
            translation_dict[TranslationKeys.Key.SettingsLabelSyncStart] = 2131755420;
            translation_dict[TranslationKeys.Key.SettingsLabelImportProject] = 2131755416;
            translation_dict[TranslationKeys.Key.SettingsLabelAccount] = 2131755415;
            translation_dict[TranslationKeys.Key.SettingsLabelTeam] = 2131755417;
            translation_dict[TranslationKeys.Key.SettingsLabelDataProcessing] = 2131755909;
            translation_dict[TranslationKeys.Key.SettingsLabelDelete] = 2131755460;
            translation_dict[TranslationKeys.Key.SettingsLabelPasscode] = 2131755571;
            translation_dict[TranslationKeys.Key.SettingsLabelAutomaticSync] = 2131755332;
            translation_dict[TranslationKeys.Key.SettingsLabelSettings] = 2131755724;
            translation_dict[TranslationKeys.Key.SettingsLabelCheckForUpdate] = 2131755198;
            translation_dict[TranslationKeys.Key.SettingsLabelGenerateReport] = 2131755200;
            translation_dict[TranslationKeys.Key.SettingsLabelSynchronize] = 2131755825;
            translation_dict[TranslationKeys.Key.SettingsLabelAbout] = 2131755824;
            // A key with no numbered entry takes the string resource named after it
            // (TRANSLATION_YES: translation_yes).
            foreach (TranslationKeys.Key key in Enum.GetValues(typeof(TranslationKeys.Key)))
                if (!translation_dict.ContainsKey(key))
                    translation_dict[key] = Context.Resources.GetIdentifier(key.ToString().ToLower(), "string", Context.PackageName);
        }

        /// <summary>
        /// Any failure makes GetString throw and yields "No text". An ID of 0 or one that does not
        /// resolve fails this way, and so does an undefined value cast to the enum, which misses
        /// the dictionary.
        /// </summary>
        public string GetText(TranslationKeys.Key key)
        {
            try { return Context.Resources.GetString(translation_dict[key]); }
            catch (Exception e)
            {
                return "No text";
            }
        }
    }
}
