/*
 * String vocabulary for data store messages: the interface name, field names, the get, set and
 * remove commands, the success and failed results, and module and carrier targets.
 */
namespace Gemini.Olts.Protocols
{
    public class DataStoreProtocol
    {
        /// <summary>
        /// These are static readonly rather than const, so they cannot appear in switch case labels
        /// or attribute arguments and are read at run time.
        /// </summary>
        public static readonly string DATA_STORE_INTERFACE = "IDATASTORE";
        public static readonly string COMMAND = "command";
        public static readonly string SUCCESS = "success";
        public static readonly string FAIL = "failed";
        public static readonly string REASON = "reason";
        public static readonly string RESULT = "result";
        public static readonly string VALUE = "value";
        public static readonly string GET = "get";
        public static readonly string SET = "set";
        public static readonly string REMOVE = "remove";
        public static readonly string TARGET = "target";
        public static readonly string MODULE = "module";
        public static readonly string CARRIER = "carrier";
        public static readonly string MODULE_FILE = "modulefile";
        public static readonly string CARRIER_FILE = "carrierfile";
    }
}
