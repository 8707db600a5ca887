/*
 * Contract and string constants for querying a module. IModule returns a list of
 * ModuleInformation, and IModuleInfoCombo extends it with a dictionary of extra key and value
 * pairs; both calls accept a cancellation token. ModuleConstants holds the interface names, RPC
 * error codes, message field names and values, command names and manifest field names used around
 * these calls.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace LANLADOR.AppShell.Kernel.Services.RogueConnectivity.ModuleClient
{
    public interface IModule
    {
        Task<List<ModuleInformation>> GetModuleInformation(CancellationToken token);
    }

    public interface IModuleInfoCombo : IModule
    {
        Task<Dictionary<string, string>> GetAdditionalKeyValueInfo(CancellationToken token);
    }

    public static class ModuleConstants
    {
        public const string INTERFACE_NAME = "IModule";
        /// <summary>
        /// Two separate interface names are kept, one of them labelled old, so either one can be
        /// referred to by name.
        /// </summary>
        public const string OLD_INTERFACE_NAME = "IManifest";

        // RpcError codes
        public const int MISSING_COMMAND_FIELD = 1;
        /// <summary>
        /// Codes run from 1 to 4, with MISSING_COMMAND_FIELD as 1; InstallerConstants gives codes 1
        /// to 3 the same names but uses 4 for a missing package name instead of a missing manifest
        /// file.
        /// </summary>
        public const int INVALID_MESSAGE = 2;
        public const int UNKNOWN_COMMAND = 3;
        public const int MISSING_MANIFEST_FILE = 4;

        // RpcMessage Fields
        public const string RESULT_FIELD = "Results";
        /// <summary>
        /// Field names mix casings, such as Results and ErrorCode against command and count, so
        /// keep each one exactly as written.
        /// </summary>
        public const string REASON_FIELD = "Reason";
        public const string ERROR_CODE_FIELD = "ErrorCode";
        public const string COMMAND_FIELD = "command";
        /// <summary>
        /// FAIL_VALUE and SUCCESS_VALUE are values, not field names.
        /// </summary>
        public const string FAIL_VALUE = "Fail";
        public const string COUNT_FIELD = "count";
        public const string SUCCESS_VALUE = "Success";

        // Commands
        public const string GET_MANFIEST_FILE_COMMAND = "getFile";
        /// <summary>
        /// getFile, setFile and getLicense are command values, separate from the field names above.
        /// </summary>
        public const string SET_MANIFEST_FILE_COMMAND = "setFile";
        public const string GET_LICENSE_LEVEL_COMMAND = "getLicense";

        // Manifest fields
        public const string PUBLIC_KEY_FIELD = "PublicKey";
        /// <summary>
        /// Manifest keys cover identity (model, company, serial number, versions), calibration,
        /// serial-port settings such as baud rate, data bits, stop bits, parity and flow control,
        /// and also type and license.
        /// </summary>
        public const string MODEL_FIELD = "Model";
        public const string COMPANY_NAME_FIELD = "CompanyName";
        public const string CALIBRATION_STARTUP_FIELD = "CalibrationStartup";
        public const string HARDWARE_VERSION_FIELD = "HardwareVersion";
        public const string SERIAL_NUMBER_FIELD = "SerialNumber";
        public const string CALIBRATION_DATE_FIELD = "CalibrationDate";
        public const string VERSION_FIELD = "Version";
        public const string VID_FIELD = "Vid";
        public const string PID_FIELD = "Pid";
        public const string BAUD_RATE_FIELD = "BaudRate";
        public const string DATA_BITS_FIELD = "DataBits";
        public const string STOP_BITS_FIELD = "StopBits";
        public const string PARITY_FIELD = "Parity";
        public const string FLOW_CONTROL_FIELD = "FlowControl";
        public const string TYPE_FIELD = "Type";
        public const string LICENSE_FIELD = "License";
    }
}
