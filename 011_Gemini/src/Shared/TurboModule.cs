/*
 * Holds a Turbo module's identity and version details as settable properties. One constructor
 * fills them from a DeviceInformation, Clone copies them from another TurboModule, and ToString
 * prints them once a serial number is present. Both copy paths give each non-empty string a fresh
 * instance built from a char array. Null or empty source strings are left as null, so a copied
 * empty string reads back as null. Only the DeviceInformation path supplies a default serial
 * number.
 */
using Gemini.Olts;
using LANLADOR.Foundation.Common;
using LANLADOR.RoguePlatform.CoreServices;

namespace Gemini.Shared
{
    public class TurboModule
    {
        /// <summary>
        /// Leaves every string null and CalibrationDate at DateTime.MinValue. Clone relies on this
        /// before it copies fields.
        /// </summary>
        public TurboModule()
        {
            
        }

        /// <summary>
        /// Initializes a TurboModule using the specified device information.
        /// </summary>
        /// <param name="source"></param>
        public TurboModule(DeviceInformation source)
        {
            // DateTime is a value type, so plain assignment copies it. source must not be null, or
            // this first access throws.
            this.CalibrationDate = source.CalibrationDate;
            if (!string.IsNullOrEmpty(source.Description))
            {
                // Builds a char array of the same length and copies the whole string into it, so
                // the new string has equal content in its own instance. For "ABC" the array holds
                // 'A', 'B', 'C' and yields a new "ABC".
                var sourceChars = new char[source.Description.Length];
                source.Description.CopyTo(0, sourceChars, 0, sourceChars.Length);
                this.Description = new string(sourceChars);
            }
            if (!string.IsNullOrEmpty(source.FirmwareVersion))
            {
                var sourceChars = new char[source.FirmwareVersion.Length];
                source.FirmwareVersion.CopyTo(0, sourceChars, 0, sourceChars.Length);
                this.FirmwareVersion = new string(sourceChars);
            }
            if (!string.IsNullOrEmpty(source.ModelInformation))
            {
                var sourceChars = new char[source.ModelInformation.Length];
                source.ModelInformation.CopyTo(0, sourceChars, 0, sourceChars.Length);
                this.ModelInformation = new string(sourceChars);
            }
            if (!string.IsNullOrEmpty(source.ProtocolVersion))
            {
                var sourceChars = new char[source.ProtocolVersion.Length];
                source.ProtocolVersion.CopyTo(0, sourceChars, 0, sourceChars.Length);
                this.ProtocolVersion = new string(sourceChars);
            }
            if (!string.IsNullOrEmpty(source.ReceiveBoardVersion))
            {
                var sourceChars = new char[source.ReceiveBoardVersion.Length];
                source.ReceiveBoardVersion.CopyTo(0, sourceChars, 0, sourceChars.Length);
                this.ReceiveBoardVersion = new string(sourceChars);
            }
            // The serial number is the only field with a fallback. An empty or null value marks
            // the module as uncalibrated.
            if (!string.IsNullOrEmpty(source.SerialNumber))
            {
                var sourceChars = new char[source.SerialNumber.Length];
                source.SerialNumber.CopyTo(0, sourceChars, 0, sourceChars.Length);
                this.SerialNumber = new string(sourceChars);
            }
            else
            {
                // The default comes from SerialNumberUtility and is logged with the warning, so
                // ToString still uses its full format for such a module.
                this.SerialNumber = SerialNumberUtility.GetDefaultTurboOltsModuleSerialNumber(); 
                LANLADOR.Foundation.Common.Logger.GetLogger().Log("Warning: uncalibrated Turbo OLTS module detected.  Will use default serial # {0}", SerialNumber);
            }
            // As with the other fields, an empty TransmitBoardVersion leaves the property null
            // rather than empty.
            if (!string.IsNullOrEmpty(source.TransmitBoardVersion))
            {
                var sourceChars = new char[source.TransmitBoardVersion.Length];
                source.TransmitBoardVersion.CopyTo(0, sourceChars, 0, sourceChars.Length);
                this.TransmitBoardVersion = new string(sourceChars);
            }
        }

        /// <summary>
        /// Gets or sets the transmit board version.
        /// </summary>
        public string TransmitBoardVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the receive board version.
        /// </summary>
        public string ReceiveBoardVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the protocol version.
        /// </summary>
        public string ProtocolVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the device serial number.
        /// </summary>
        public string SerialNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the device description.
        /// </summary>
        public string Description
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the device model information.
        /// </summary>
        public string ModelInformation
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the device calibration date.
        /// </summary>
        public System.DateTime CalibrationDate
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the device firmware version.
        /// </summary>
        public string FirmwareVersion
        {
            get;
            set;
        }

        /// <summary>
        /// With a serial number set, returns every field in one bracketed line, printing null
        /// strings as empty and CalibrationDate in the current culture's default format. Otherwise
        /// falls back to object.ToString, which gives the type's full name.
        /// </summary>
        public override string ToString()
        {
            if (ValidateFields())
            {
                return string.Format("[DeviceInformation: TransmitBoardVersion={0}, ReceiveBoardVersion={1}, ProtocolVersion={2}, SerialNumber={3}, Description={4}, ModelInformation={5}, CalibrationDate={6}, FirmwareVersion={7}]", TransmitBoardVersion ?? string.Empty, ReceiveBoardVersion ?? string.Empty, ProtocolVersion ?? string.Empty, SerialNumber ?? string.Empty, Description ?? string.Empty, ModelInformation ?? string.Empty, CalibrationDate, FirmwareVersion ?? string.Empty);
            }
            else
            {
                return base.ToString();
            }
        }

        /// <summary>
        /// Only SerialNumber is checked, so the other fields may be null or empty and ToString
        /// still uses the full format.
        /// </summary>
        private bool ValidateFields()
        {
            if (string.IsNullOrEmpty(SerialNumber))
                return false;

            return true;
        }

        // Needed by ATDSyncService to build DeviceInfo for ATD sync to AeroServer.
        public static TurboModule Clone(TurboModule source)
        {
            // Starts from the parameterless constructor, so any field skipped below stays null.
            var clone = new TurboModule();
            // source must not be null, or this first access throws NullReferenceException.
            clone.CalibrationDate = source.CalibrationDate;
            if (!string.IsNullOrEmpty(source.Description))
            {
                var sourceChars = new char[source.Description.Length];
                source.Description.CopyTo(0, sourceChars, 0, sourceChars.Length);
                clone.Description = new string(sourceChars);
            }
            if (!string.IsNullOrEmpty(source.FirmwareVersion))
            {
                var sourceChars = new char[source.FirmwareVersion.Length];
                source.FirmwareVersion.CopyTo(0, sourceChars, 0, sourceChars.Length);
                clone.FirmwareVersion = new string(sourceChars);
            }
            if (!string.IsNullOrEmpty(source.ModelInformation))
            {
                var sourceChars = new char[source.ModelInformation.Length];
                source.ModelInformation.CopyTo(0, sourceChars, 0, sourceChars.Length);
                clone.ModelInformation = new string(sourceChars);
            }
            if (!string.IsNullOrEmpty(source.ProtocolVersion))
            {
                var sourceChars = new char[source.ProtocolVersion.Length];
                source.ProtocolVersion.CopyTo(0, sourceChars, 0, sourceChars.Length);
                clone.ProtocolVersion = new string(sourceChars);
            }
            if (!string.IsNullOrEmpty(source.ReceiveBoardVersion))
            {
                var sourceChars = new char[source.ReceiveBoardVersion.Length];
                source.ReceiveBoardVersion.CopyTo(0, sourceChars, 0, sourceChars.Length);
                clone.ReceiveBoardVersion = new string(sourceChars);
            }
            // Unlike the DeviceInformation constructor, an empty serial number here gets no
            // default and no log entry. The clone's ToString then falls back to object.ToString.
            if (!string.IsNullOrEmpty(source.SerialNumber))
            {
                var sourceChars = new char[source.SerialNumber.Length];
                source.SerialNumber.CopyTo(0, sourceChars, 0, sourceChars.Length);
                clone.SerialNumber = new string(sourceChars);
            }
            if (!string.IsNullOrEmpty(source.TransmitBoardVersion))
            {
                var sourceChars = new char[source.TransmitBoardVersion.Length];
                source.TransmitBoardVersion.CopyTo(0, sourceChars, 0, sourceChars.Length);
                clone.TransmitBoardVersion = new string(sourceChars);
            }

            // The result shares no reference with source, since its strings are freshly built and
            // the date is a value type.
            return clone;
        }
    }
}
