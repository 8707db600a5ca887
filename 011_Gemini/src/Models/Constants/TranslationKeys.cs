/*
 * Declares a single enum of keys that the model constants pass to the translation service to get
 * display text. TestMethod and TestType store one of these keys per instance and look up their
 * Text with it. The members carry no explicit values, so each one's number is its position in the
 * declaration.
 */
namespace Gemini.Models.Constants
{
    public class TranslationKeys
    {
        /// <summary>
        /// Numbering starts at 0 and rises by one per member; inserting, removing or reordering a
        /// member changes the value of every member after it.
        /// </summary>
        public enum Key
        {
            /// <summary>
            /// Value 0, used by TestMethod.NONE.
            /// </summary>
            TRANSLATION_NONE,

            /// <summary>
            /// Values 1 to 3, one key for each TestType instance.
            /// </summary>
            TRANSLATION_TESTTYPE_CERT,
            TRANSLATION_TESTTYPE_OLTS,
            TRANSLATION_TESTTYPE_INSPECT,

            /// <summary>
            /// Values 4 to 14: eleven keys, one for each TestMethod instance other than NONE, which
            /// uses TRANSLATION_NONE.
            /// </summary>
            TRANSLATION_TESTMETHOD_ONECORD,
            TRANSLATION_TESTMETHOD_TWOCORD,
            TRANSLATION_TESTMETHOD_THREECORD,
            TRANSLATION_TESTMETHOD_THREECORDMPO,
            TRANSLATION_TESTMETHOD_ONEJUMPER,
            TRANSLATION_TESTMETHOD_OPTICALRETURNLOSS,
            TRANSLATION_TESTMETHOD_SELFREFERENCE,
            TRANSLATION_TESTMETHOD_SINGLEENGINEDCQ,
            TRANSLATION_TESTMETHOD_MANUALORL,
            TRANSLATION_TESTMETHOD_MANUALOLTS,
            TRANSLATION_TESTMETHOD_ONECORDMPO,

            /// <summary>
            /// Values 15 to 33, from TRANSLATION_REFMETHOD_ONECORD up to
            /// TRANSLATION_REFMETHOD_SINGLEENGINE.
            /// </summary>
            TRANSLATION_REFMETHOD_ONECORD,
            TRANSLATION_REFMETHOD_TWOCORD,
            TRANSLATION_REFMETHOD_THREECORD,
            TRANSLATION_REFMETHOD_THREECORDMPO,
            TRANSLATION_REFMETHOD_THREECORDMPODCQ,
            TRANSLATION_REFMETHOD_ONECORDMOD,
            TRANSLATION_REFMETHOD_ORL_APC,
            TRANSLATION_REFMETHOD_ORL_UPC,
            TRANSLATION_REFMETHOD_MM_ONECORD,
            TRANSLATION_REFMETHOD_SM_ONECORD,
            TRANSLATION_REFMETHOD_ONECORDMPO,
            TRANSLATION_REFMETHOD_ONECORDMPODMM,
            TRANSLATION_REFMETHOD_ONECORDMPODSM,
            TRANSLATION_REFMETHOD_SELFREFERENCE,
            TRANSLATION_REFMETHOD_MM_THREECORD,
            TRANSLATION_REFMETHOD_SM_THREECORD,
            TRANSLATION_REFMETHOD_THREECORDMPODMM,
            TRANSLATION_REFMETHOD_THREECORDMPODSM,
            TRANSLATION_REFMETHOD_SINGLEENGINE,

            /// <summary>
            /// Values 34 to 36.
            /// </summary>
            TRANSLATION_DIRECTION_M2R,
            TRANSLATION_DIRECTION_R2M,
            TRANSLATION_DIRECTION_BI,

            /// <summary>
            /// Values 37 to 39.
            /// </summary>
            TRANSLATION_EFI_BOTHENDS,
            TRANSLATION_EFI_END1,
            TRANSLATION_EFI_END2,

            /// <summary>
            /// Values 40 and 41.
            /// </summary>
            TRANSLATION_SINGLEMODE,
            TRANSLATION_MULTIMODE,

            /// <summary>
            /// Values 42 to 50, ending with TRANSLATION_MPO_POLARITY_BASE8POLA.
            /// </summary>
            TRANSLATION_MPO_POLARITY_A,
            TRANSLATION_MPO_POLARITY_B,
            TRANSLATION_MPO_POLARITY_C,
            TRANSLATION_MPO_POLARITY_CUSTOM,
            TRANSLATION_MPO_POLARITY_UNKNOWN,
            TRANSLATION_MPO_POLARITY_UNIVERSAL,
            TRANSLATION_MPO_POLARITY_BASE8,
            TRANSLATION_MPO_POLARITY_BASE12,
            TRANSLATION_MPO_POLARITY_BASE8POLA,

            /// <summary>
            /// Values 51 and 52.
            /// </summary>
            TRANSLATION_YES,
            TRANSLATION_NO,

            /// <summary>
            /// Values 53 to 57.
            /// </summary>
            TRANSLATION_ENGINE,
            TRANSLATION_LEFT,
            TRANSLATION_RIGHT,
            TRANSLATION_END1,
            TRANSLATION_END2,

            /// <summary>
            /// Values 58 and 59, the last members with upper-case names.
            /// </summary>
            REMOTE_TEST_COMPLETE_RESULT,
            REMOTE_TEST_CANCELED,

            /// <summary>
            /// The keys 009's TranslationService maps to string resources.
            /// </summary>
            OTPCodePrompt,
            /// <summary>
            /// Naming switches to Pascal case from OTPCodePrompt at 60 onward, but numbering runs
            /// on unbroken, so this member is 61.
            /// </summary>
            OTPResentTitle,
            OTPCodeError,
            OverrideTitle,
            OverrideTyping,
            OverrideRecording,
            OverrideLocked,
            OverrideCommentPresent,
            OverrideKeyEntryError,
            OverrideIncorrectPassword,
            OverrideApplyCommentsToOriginal,
            MessageEditText,
            MessageViewVersionHistory,
            OverrideEditOriginal,
            HomeScreenMyInbox,
            ProjectListTitle,
            ProjectListSearch,
            ProjectListSearchHintClient,
            ProjectListSearchHintName,
            ProjectListSearchHintCode,
            PermissionsNewHeader,
            PermissionsOpenHeader,
            PermissionsSelectPermissions,
            PermissionsName,
            PermissionsUserName,
            PermissionsSelectPermissionsLabel,
            PermissionsUserNameLabel,
            PermissionsNameLabel,
            PermissionsHeader,
            PermissionsLabelManage,
            PermissionsTitle,
            PermissionsConfirmDelete,
            ProjectDirectoriesConfirmDelete,
            ProjectsConfirmDelete,
            ProjectsConfirmQuit,
            PasscodeChecking,
            PasscodeError,
            PasscodePrompt,
            PasscodeTitle,
            KeyEntryChecking,
            KeyEntryError,
            KeyEntryPrompt,
            KeyEntryTitle,
            DetailProjectTitle,
            SettingsAppBarTitle,
            SettingsClientTitle,
            SettingsLabelResetAll,
            SettingsLabelSyncStart,
            SettingsLabelImportProject,
            SettingsLabelAccount,
            SettingsLabelTeam,
            SettingsLabelDataProcessing,
            SettingsLabelDelete,
            SettingsLabelPasscode,
            SettingsLabelAutomaticSync,
            SettingsLabelSettings,
            SettingsLabelCheckForUpdate,
            SettingsLabelGenerateReport,
            SettingsLabelSynchronize,
            /// <summary>
            /// Last member, value 119; a member appended after it gets the next number and leaves
            /// every existing value unchanged.
            /// </summary>
            SettingsLabelAbout
        }
    }
}
