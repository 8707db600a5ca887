/*
 * Shared constants for module messages: interface names, numeric error codes, result, reason and
 * error-code field names, command names, and fields describing device identity, calibration,
 * licensing and serial-port settings.
 */
namespace LANLADOR.Foundation.Common
{
    public static class ModuleConstants
    {
        public const string INTERFACE_NAME = "IModule";
        /// <summary>
        /// The older interface name is kept alongside the current one.
        /// </summary>
        public const string OLD_INTERFACE_NAME = "IManifest";
        /// <summary>
        /// Error codes run 1 to 4 and are all distinct; zero is assigned to none of them.
        /// </summary>
        public const int MISSING_COMMAND_FIELD = 1;
        public const int INVALID_MESSAGE = 2;
        public const int UNKNOWN_COMMAND = 3;
        public const int MISSING_MANIFEST_FILE = 4;

        /// <summary>
        /// These field names are capitalized while COMMAND_FIELD and COUNT_FIELD are lowercase, so
        /// keys should be written exactly as given.
        /// </summary>
        public const string RESULT_FIELD = "Results";
        public const string REASON_FIELD = "Reason";
        public const string ERROR_CODE_FIELD = "ErrorCode";
        public const string COMMAND_FIELD = "command";

        public const string FAIL_VALUE = "Fail";

        public const string COUNT_FIELD = "count";
        public const string SUCCESS_VALUE = "Success";

        /// <summary>
        /// Command values are camelCase strings, distinct from the capitalized field names.
        /// </summary>
        public const string GET_MANFIEST_FILE_COMMAND = "getFile";

        public const string SET_MANIFEST_FILE_COMMAND = "setFile";

        public const string GET_LICENSE_LEVEL_COMMAND = "getLicense";

        public const string PUBLIC_KEY_FIELD = "PublicKey";
        public const string MODEL_FIELD = "Model";
        public const string COMPANY_NAME_FIELD = "CompanyName";
        public const string CALIBRATION_STARTUP_FIELD = "CalibrationStartup";
        public const string HARDWARE_VERSION_FIELD = "HardwareVersion";
        public const string SERIAL_NUMBER_FIELD = "SerialNumber";
        public const string CALIBRATION_DATE_FIELD = "CalibrationDate";
        public const string VERSION_FIELD = "Version";
        public const string VID_FIELD = "Vid";
        public const string PID_FIELD = "Pid";
        /// <summary>
        /// Baud rate, data bits, stop bits, parity and flow control together describe a serial port
        /// setup.
        /// </summary>
        public const string BAUD_RATE_FIELD = "BaudRate";
        public const string DATA_BITS_FIELD = "DataBits";
        public const string STOP_BITS_FIELD = "StopBits";
        public const string PARITY_FIELD = "Parity";
        public const string FLOW_CONTROL_FIELD = "FlowControl";
        public const string TYPE_FIELD = "Type";

        public const string LICENSE_FIELD = "License";
    }
}
