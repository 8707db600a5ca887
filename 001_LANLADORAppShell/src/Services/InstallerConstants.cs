/*
 * Shared constants for package installation: retry count, local directories and file extensions,
 * the software endpoint path, device model names, RPC interface names, timeouts, error codes,
 * chunk and window sizes, message field names and command names.
 */
namespace LANLADOR.AppShell.Services
{
    public static class InstallerConstants
    {
        // Installer Constants
        public const int MAX_RETRIES = 3;

        public const string APP_MODEL = "aflapps";
        public const string ZIP_EXT = ".zip";
        public const string APK_EXT = ".apk";
        public const string FOUNDATION_DIR = "/foundation";
        /// <summary>
        /// TEMP_DIR is built from FOUNDATION_DIR, so it resolves to /foundation/temp and changes
        /// along with it.
        /// </summary>
        public const string TEMP_DIR = FOUNDATION_DIR + "/temp";
        public const string SOFTWARE_URL = "/api/common/v1/software";
        public const string OS_UPDATE_PACKAGE = "foundation.os";

        public const string CB1_MODEL = "rogue1";
        public const string IB1_MODEL = "rogue2";

        public const string INSTALLER_PAGE = "InstallerPage";

        public const int UI_WAIT = 1000;

        public const string LAUNCHER_UPDATE_PACKAGE = "com.aflglobal.foundation.launcher";


        public const string INTERFACE_NAME = "IInstaller";
        /// <summary>
        /// Each installer interface name has a bulk counterpart: IInstaller pairs with
        /// IBulkInstaller2, and IRemoteRepo pairs with IBulkRemoteRepo.
        /// </summary>
        public const string INTERFACE_NAME_BULK = "IBulkInstaller2";
        public const string I_REMOTE_REPO = "IRemoteRepo";
        public const string I_REMOTE_REPO_BULK = "IBulkRemoteRepo";

        public const string MAIN_INDICATOR = "main"; // "main" - for home screen package
        public const string OS_TAG = "os"; // system tag
        public const string APP_TAG = "app"; // user tag for regular apps

        /// <summary>
        /// Versions are kept as strings; compared as text, 73.0 sorts before 9.0, so numeric
        /// ordering needs the parts parsed.
        /// </summary>
        public const string REQUIRED_LAUNCHER_OS_VERSION = "4.3";
        public const string REQUIRED_OS_VERSION_FOR_UPDATE = "73.0";

        // RPC Constants
        public const int DEFAULT_TIMEOUT = 5000; // 5 second timeout
        /// <summary>
        /// The bulk timeout is three times the default, 15000 against 5000.
        /// </summary>
        public const int DEFAULT_TIMEOUT_BULK = 15000; // 15 second timeout

        // RpcError codes
        public const int MISSING_COMMAND_FIELD = 1;
        /// <summary>
        /// Codes 1 to 8 are positive, while PACKAGE_TRANSFER_FAILED below is -1 and lies outside
        /// that range.
        /// </summary>
        public const int INVALID_MESSAGE = 2;
        public const int UNKNOWN_COMMAND = 3;
        public const int MISSING_PACKAGE_NAME_FIELD = 4;
        public const int MISSING_VERSION_FIELD = 5;
        public const int COULD_NOT_CREATE_FILE = 6;
        public const int START_NEVER_CALLED = 7;
        public const int MISSING_DATA_FIELD = 8;

        public const int PACKAGE_TRANSFER_FAILED = -1;
        /// <summary>
        /// 101 lies just above 100, outside a range of 0 to 100 percent.
        /// </summary>
        public const int INDETERMINATE_PROGRESS = 101;
        /// <summary>
        /// Plain transfers use 7000 per chunk, while bulk uses 1024 * 1024 * 5 = 5242880, about 749
        /// times larger.
        /// </summary>
        public const int PACKAGE_CHUNK_SIZE = 7000;
        public const int BULK_PACKAGE_CHUNK_SIZE = 1024 * 1024 * 5;
        public const int BULK_WINDOW_SIZE = 10; // packages to send with no ack required

        // RpcMessage Fields
        public const string RESULT_FIELD = "Results";
        /// <summary>
        /// Field names mix capitalized keys (Results, Reason, ErrorCode, SerialNumber) with lower
        /// camel case keys (command, item, packageName), so use each one with its exact casing.
        /// </summary>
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
        public const string SERIAL_NUMBER_FIELD = "SerialNumber";
        public const string SUCCESS_VALUE = "Success";

        // Commands
        public const string GET_PACKAGES_COMMAND = "getVersion";
        /// <summary>
        /// Transfer commands come as a start and continue pair, and separate commands prepare for
        /// an install, start it, and query a pending one.
        /// </summary>
        public const string START_PACKAGE_TRANSFER = "startPackageTransfer";
        public const string CONTINUE_PACKAGE_TRANSFER = "continuePackageTransfer";
        public const string START_INSTALL = "startInstall";
        public const string GET_PENDING_INSTALL = "getPendingInstall";
        public const string PREPARE_FOR_INSTALL = "prepareForInstall";

        /// <summary>
        /// A format string with two placeholders; string.Format with "app" and "1.2" gives
        /// app-1.2.tmp.
        /// </summary>
        public const string PACKAGE_TEMP_NAME_FORMAT = "{0}-{1}.tmp";
    }
}
