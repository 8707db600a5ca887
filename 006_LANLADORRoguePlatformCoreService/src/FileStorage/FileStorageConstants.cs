namespace LANLADOR.RoguePlatform.CoreServices.FileStorage
{
    /// <summary>
    /// String and numeric values here are shared with the service on the device; changing one
    /// breaks that link.
    /// </summary>
    internal class FileStorageConstants
    {
        // Service-side errors
        public const int MISSING_COMMAND_FIELD = 1;
        /// <summary>
        /// Numeric error codes the service returns; 5 is not used.
        /// </summary>
        public const int INVALID_MESSAGE = 2;
        public const int UNKNOWN_COMMAND = 3;
        public const int MISSING_PACKAGE_NAME_FIELD = 4;
        public const int COULD_NOT_CREATE_FILE = 6;
        public const int START_NEVER_CALLED = 7;
        public const int MISSING_DATA_FIELD = 8;
        public const int IO_EXCEPTION = 9;
        public const int NO_MODULE = 10;
        public const int MISSING_PATH_FIELD = 11;
        public const int FILE_DOES_NOT_EXIST = 12;

        // Commands
        public const string GET_FOUNDATION_DIR = "getFoundationDir";
        /// <summary>
        /// Command names sent in the command field of each request.
        /// </summary>
        public const string GET_MODULE_DIR = "getModuleDir";
        public const string GET_FILE_STORAGE_DIR = "getFileStorageDir";
        public const string GET_FILES = "getFiles";
        public const string GET_FILE_HANDLE = "getFileHandle";
        public const string START_FILE_TRANSFER = "startFileTransfer";
        public const string CONTINUE_FILE_TRANSFER = "continueFileTransfer";
        public const string FINISH_FILE_TRANSFER = "finishFileTransfer";
        public const string PULL_FILE_CHUNK = "pullFileChunk";
        public const string START_DIR_WATCH = "startDirWatch";
        public const string STOP_DIR_WATCH = "stopDirWatch";
        public const string DELETE_FILE = "deleteFile";
        public const string GET_UNIQUE_PATH = "getUniquePath";

        // Services
        public const string IFILESTORAGE = "IFileStorage";
        public const string IFILESTORAGEBULK = "IBulkFileStorage";

        // Responses
        public const string FAIL = "Fail";
        public const string SUCCESS = "Success";

        // Events
        public const string FILE_CREATED_EVENT = "lanlador.file.created";
        public const string FILE_MODIFIED_EVENT = "lanlador.file.modified";
        public const string FILE_DELETED_EVENT = "lanlador.file.deleted";
        public const string DIR_DELETED_EVENT = "lanlador.dir.deleted";

        // Properties
        public const int DEFAULT_BUFFER_SIZE = 30000; // Bytes

        public FileStorageConstants()
        {
        }
    }
}
