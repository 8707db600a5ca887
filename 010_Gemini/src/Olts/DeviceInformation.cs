/*
 * Holds one device's board versions, protocol version, serial number, description, model,
 * calibration date and firmware version, fixed at construction and rendered as one line by
 * ToString.
 */
using System;

namespace Gemini.Olts
{
    public class DeviceInformation
    {
        public DeviceInformation(string receiveVersion, string transmitVersion, string serialNumber, DateTime calibrationDate,
            string description = "UNKNOWN", string protocolVersion = "0.0.0.1", string modelInformation = "UNKNOWN", string firmwareVersion = "UNKNOWN")
        {
            ReceiveBoardVersion = receiveVersion;
            TransmitBoardVersion = transmitVersion;
            ProtocolVersion = protocolVersion;
            SerialNumber = serialNumber;
            Description = description;
            CalibrationDate = calibrationDate;
            ModelInformation = modelInformation;
            FirmwareVersion = firmwareVersion;
        }

        public string TransmitBoardVersion { get; private set; }

        public string ReceiveBoardVersion { get; private set; }
        
        public string ProtocolVersion { get; private set; }

        public string SerialNumber { get; private set; }

        public string Description { get; private set; }
        
        public string ModelInformation { get; private set; }

        public DateTime CalibrationDate { get; private set; }

        public string FirmwareVersion { get; private set; }

        public override string ToString()
        {
            // string.Format uses the current culture, so CalibrationDate text varies with machine
            // settings, and a null string prints as empty.
            return string.Format("[DeviceInformation: TransmitBoardVersion={0}, ReceiveBoardVersion={1}, ProtocolVersion={2}, SerialNumber={3}, Description={4}, ModelInformation={5}, CalibrationDate={6}, FirmwareVersion={7}]", TransmitBoardVersion, ReceiveBoardVersion, ProtocolVersion, SerialNumber, Description, ModelInformation, CalibrationDate, FirmwareVersion);
        }
    }
}
