/*
 * Encodes PushMessage objects as a flat JSON string dictionary and decodes the replies. ToBytes
 * writes command, version, packageName and the data payload, Base64-encoded through the injected
 * encoder. Decoding reads version, command and packageName, then checks the Results field through
 * CheckForError, and reads nextByte only when no error is found. No decode error escapes: parse
 * exceptions and reported failures both land on the message's Error.
 */
using System;
using System.Collections.Generic;
using LANLADOR.Foundation.Common;
using LANLADOR.Foundation.Converter;
using LANLADOR.AppShell.Services.Interfaces;

namespace LANLADOR.AppShell.Services
{
    public class PusherProtocolConverter : IConverter<PushMessage>
    {
        private IBase64 _encoder;

        public PusherProtocolConverter(ILogger logger, IBase64 encoder)
        {
            _encoder = encoder;
        }

		public PushMessage FromBytes(byte[] data)
		{
            return SafeFromBytes(data);
		}

		public byte[] ToBytes(PushMessage obj)
		{
            // Null fields are omitted; the payload is the only value that is encoded before
            // writing.
            Dictionary<string, string> dict = new Dictionary<string, string>();

            if(obj.Command != null)
            {
                dict.Add("command", obj.Command);
            }

            if(obj.Version != null)
            {
                dict.Add("version", obj.Version);
            }

            if(obj.Name != null)
            {
                dict.Add("packageName", obj.Name);
            }

            if(obj.Data != null)
            {
                dict.Add("data", _encoder.Encode(obj.Data));
            }

            return JSONFormatter.ToBytes(dict);
		}

        private PushMessage SafeFromBytes(byte[] bytes)
        {
            PushMessage message = new PushMessage();

            try
            {
                UnsafeParsePushMessage(bytes, message);
            }
            catch (Exception error)
            {
                message.Error = error;
            }

            return message;
        }

        private void UnsafeParsePushMessage(byte[] bytes, PushMessage obj)
        {
            Dictionary<string, string> dict = JSONFormatter.FromBytes(bytes);

            if(dict.ContainsKey("version"))
            {
                obj.Version = dict["version"];
            }

            if(dict.ContainsKey("command"))
            {
                obj.Command = dict["command"];
            }

            if(dict.ContainsKey("packageName"))
            {
                obj.Name = dict["packageName"];
            }

            // A reply that parses as JSON but lacks Results or reports Fail returns here with
            // Error set and NextByte unassigned.
            obj.Error = CheckForError(dict);

            if(obj.Error != null)
            {
                return;
            }

            // NextByte is -1 when the key is absent. When the key is present but not an integer,
            // TryParse writes 0 over the -1, so such a value reads as 0.
            int nextByte = -1;

            if (dict.ContainsKey("nextByte"))
            {
                int.TryParse(dict["nextByte"], out nextByte);
            }

            obj.NextByte = nextByte;
        }

        /// <summary>
        /// Checks for error.
        /// 
        /// 1 - Missing command field
        /// 4 - Missing Package Name
        /// 5 - Missing Package Version
        /// 6 - Unable to create file
        /// 7 - Unable to start package
        /// 8 - Missing data field
        /// </summary>
        /// <returns>The error, or null if the message reports no failure.</returns>
        /// <param name="message">Message.</param>
        private Exception CheckForError(Dictionary<string, string> message)
        {
            if (!message.ContainsKey("Results"))
            {
                return new MissingRequiredFieldException("Results");
            }

            // Only the exact, case-sensitive value Fail counts as failure; any other Results
            // value, including an empty one, means success.
            if (message["Results"] == "Fail")
            {
                if (!message.ContainsKey("ErrorCode"))
                {
                    return new MissingRequiredFieldException("ErrorCode");                
                }

                int errorCode = 0;
                // A non-numeric ErrorCode is reported the same way as a missing one.
                if (!int.TryParse(message["ErrorCode"], out errorCode))
                {
                    return new MissingRequiredFieldException("ErrorCode");    
                }

                // Codes 2 and 3, and any code outside the listed ones, fall through to
                // UnknownErrorException with the number in its message.
                switch (errorCode)
                {
                    case 1: return new MissingRequiredFieldException("Server reports that previous message was missing command field");
                    case 8: return new MissingRequiredFieldException("Server reports that the previous message was missing data field");
                    case 4: return new MissingRequiredFieldException("Server reports that the previous message was missing package name field");
                    case 5: return new MissingRequiredFieldException("Server reports that the previous message was missing version field");
                    case 6: return new CouldNotCreateFileException();
                    case 7: return new PackageStartException();
                }

                return new UnknownErrorException(string.Format("Installer reports a failure. Unknow error code: {0}", errorCode));
            }

            return null;
        }
    }
}
