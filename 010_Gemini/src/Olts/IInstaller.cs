/*
 * Defines a callback-driven installer: query the version, transfer a package with a start call
 * followed by byte-array continuations, check for a pending install and start it.
 * InstallerConstants holds the vocabulary for these exchanges: integer error codes, field names,
 * the two result values and the command names.
 */
using LANLADOR.Foundation.Common;

namespace Gemini.Olts
{
    public interface IInstaller
    {
        void SetEncoder(IBase64 encoder);

        void GetVersion(OnGetVersionCompleteListener listener);

        void StartPackageTransfer(FoundationPackageInfo package, OnStartPackageTransferCompleteListener listener);

        void ContinuePackageTransfer(FoundationPackageInfo package, byte[] data, OnContinuePackageTransferCompleteListener listener);

        void GetPendingInstall(OnGetPendingInstallCompleteListener listener);

        void StartInstall(OnStartInstallCompleteListener listener);
    }

    public static class InstallerConstants
    {
        /// <summary>
        /// Error codes run from 1 to 8, so 0 is not one of them.
        /// </summary>
        public const int MISSING_COMMAND_FIELD = 1;
        public const int INVALID_MESSAGE = 2;
        public const int UNKNOWN_COMMAND = 3;
        public const int MISSING_PACKAGE_NAME_FIELD = 4;
        public const int MISSING_VERSION_FIELD = 5;
        public const int COULD_NOT_CREATE_FILE = 6;
        public const int START_NEVER_CALLED = 7;
        public const int MISSING_DATA_FIELD = 8;

        public const string RESULT_FIELD = "Results";
        public const string REASON_FIELD = "Reason";
        public const string ERROR_CODE_FIELD = "ErrorCode";

        public const string COMMAND_FIELD = "command";
        public const string ITEM_FIELD = "item";
        public const string COUNT_FIELD = "count";
        public const string PACKAGE_NAME_FIELD = "packageName";
        public const string VERSION_FIELD = "version";
        public const string NEXT_BYTE_FIELD = "nextByte";
        public const string DATA_FIELD = "data";

        public const string FAIL_VALUE = "Fail";
        public const string SUCCESS_VALUE = "Success";

        public const string GET_VERSION_COMMAND = "getVersion";
        public const string START_PACKAGE_TRANSFER = "startPackageTransfer";
        public const string CONTINUE_PACKAGE_TRANSFER = "continuePackageTransfer";
        public const string START_INSTALL = "startInstall";
        public const string GET_PENDING_INSTALL = "getPendingInstall";

        /// <summary>
        /// Uses printf-style %s placeholders, which .NET composite formatting such as string.Format
        /// does not substitute, so filling it needs a formatter that handles %s. Two values give a
        /// name such as a-b.tmp.
        /// </summary>
        public const string PACKAGE_TEMP_NAME_FORMAT = "%s-%s.tmp";
    }
}
