using System;

namespace Gemini.Olts
{
    /// <summary>
    /// Turns a numeric status from the firmware into an exception object.
    /// </summary>
    public static class GeminiErrors
    {
        /// <summary>
        /// Returns the exception rather than throwing it, and returns null for the OK code. Callers
        /// must check for null before throwing. Every code that is not listed still yields an
        /// exception, never null.
        /// </summary>
        public static Exception GetException(int errorCode)
        {
            // The cases compare against ErrorCodes values cast to int, so the mapping follows that
            // enum. Renumbering it silently shifts which exception each code produces.
            switch (errorCode)
            {
                case (int)ErrorCodes.GEMINI_ERROR_CODE_OK:
                    return null;
                case (int)ErrorCodes.GEMINI_ERROR_CODE_FAILED_TO_GET_WAVELENGTH:
                    return new FailedToGetWavelengthException("The firmware does not know what wavelengths are available.");
                // This is the framework's System.NotImplementedException, with no message and no
                // type from this assembly.
                case (int)ErrorCodes.GEMINI_ERROR_CODE_NOT_IMPLEMENTED:
                    return new NotImplementedException();
                case (int)ErrorCodes.GEMINI_ERROR_CODE_FAILED_TO_SEND_PACKET:
                    return new FailedToSendPacketException("The hardware could not send the response packet.");
                case (int)ErrorCodes.GEMINI_ERROR_CODE_HARDWARE_BUSY:
                    return new HardwareBusyException("The hardware is busy with another command.");
                case (int)ErrorCodes.GEMINI_ERROR_CODE_FAILED_TO_GENERATE_PACKET:
                    return new FailedToGeneratePacketException("Could not generate a response packet.");
                case (int)ErrorCodes.GEMINI_ERROR_CODE_FAILED_TO_SET_MAIN_REMOTE:
                    return new FailedToSetMainRemoteException("Could not change main/remote state.");
                case (int)ErrorCodes.GEMINI_ERROR_CODE_MAX_WAVELENGTH_EXCEEDED:
                    return new MaxWavelengthCountExceededException("To many wavelengths have been passed to the command.");
                case (int)ErrorCodes.GEMINI_ERROR_CODE_INVALID_ENGINE_ID:
                    return new InvalidEngineIdException("Engine id was invalid.");
                case (int)ErrorCodes.GEMINI_ERROR_CODE_ENGINE_DOES_NOT_EXIST:
                    return new EngineDoesNotExistException("Engine does not currently exists");
                // Returned without a message.
                case (int)ErrorCodes.GEMINI_ERROR_CODE_OPM_ALREADY_STOPPED:
                    return new OpmAlreadyStopppedException();
                // This type derives directly from Exception, not from GeminiHardwareException. A
                // catch on the hardware base type does not see it, and the same holds for every
                // type above the AT cases.
                case (int)ErrorCodes.GEMINI_ERROR_CODE_AT_OLT_INVALID_TEST_LENGTH:
                    return new InvalidLengthTestException("Length measurement circuit failed because of no RCV pulse");
                // Returned without a message.
                case (int)ErrorCodes.GEMINI_ERROR_CODE_ENGINE_NOT_IN_MANUAL_MODE:
                    return new EngineNotInManualMode();
                case (int)ErrorCodes.GEMINI_ERROR_CODE_LINK_NOT_ESTABLISHED:
                    return new LinkNotEstablishedException("Command could not be processed because the link is not established.");
                case (int)ErrorCodes.GEMINI_ERROR_CODE_INVALID_WAVE_ID_MODE:
                    return new InvalidOlsWaveIdMode("OLS does not support the selected wavelengths.");
                // From here to the end of the switch, every returned type derives from
                // GeminiHardwareException. One catch of that base type covers all of these
                // auto-test failures.
                case (int)ErrorCodes.GEMINI_ERROR_CODE_AT_TEST_TIMEOUT:
                    return new AutoTestTimeoutException("Auto Test timed out");
                case (int)ErrorCodes.GEMINI_ERROR_CODE_AT_TEST_BAD_REPLY_FIELD_ID:
                    return new AutoTestBadReplyFieldIdException("Auto Test returned a bad reply field id");
                case (int)ErrorCodes.GEMINI_ERROR_CODE_AT_CMD_TIMEOUT:
                    return new AtCmdTimeoutException("Auto Test command timed out");
                case (int)ErrorCodes.GEMINI_ERROR_CODE_AT_CMD_BAD_CONTENT:
                    return new AtCmdBadContentException("Auto Test bad content");
                case (int)ErrorCodes.GEMINI_ERROR_CODE_AT_CMD_INBOX:
                    return new AtCmdInboxException("Auto Test command inbox");
                case (int)ErrorCodes.GEMINI_ERROR_CODE_AT_CMD_START_PENDING_TIMEOUT:
                    return new AtCmdStartPendingTimeoutException("Auto Test start of command pending timed out");
                case (int)ErrorCodes.GEMINI_ERROR_CODE_AT_CMD_START_SEND:
                    return new AtCmdStartSendException("Auto Test start send");
                case (int)ErrorCodes.GEMINI_ERROR_CODE_AT_CMD_BAD_ARG:
                    return new AtCmdBadArgException("Auto Test command bad argument");
                case (int)ErrorCodes.GEMINI_ERROR_CODE_AT_GET_LOSS_REMOTE:
                    return new AtGetLossRemoteException("Auto Test error getting remote loss");
                case (int)ErrorCodes.GEMINI_ERROR_CODE_AT_CMD_LEN_SEND:
                    return new AtCmdLenSendException("Auto Test error sending length");
                case (int)ErrorCodes.GEMINI_ERROR_CODE_AT_CMD_STOP:
                    return new AtCmdStopException("Auto Test error stopping");
                case (int)ErrorCodes.GEMINI_ERROR_CODE_AT_REMOTE_LOSS_TIMEOUT:
                    return new AtRemoteLossTimeoutException("Auto Test error remote loss timed out");
                case (int)ErrorCodes.GEMINI_ERROR_CODE_AT_ORL_GET_REMOTE_RESULTS:
                    return new AtORLGetRemoteResultsException("Auto Test error getting remote ORL results");
                case (int)ErrorCodes.GEMINI_ERROR_CODE_AT_CMD_LEN_START_TIMEOUT:
                    return new AtCmdLenStartTimeoutException("Auto Test error length start timed out");
                case (int)ErrorCodes.GEMINI_ERROR_CODE_AT_CMD_LEN_CONTENT:
                    return new AtCmdLenContentException("Auto Test error in length content");
                case (int)ErrorCodes.GEMINI_ERROR_CODE_AT_CMD_LEN_INBOX:
                    return new AtCmdLenInboxException("Auto Test error length inbox");
                case (int)ErrorCodes.GEMINI_ERROR_CODE_AT_CMD_STOP_INVALID_STATE:
                    return new AtCmdStopInvalidStateException("Auto Test is in invalid state");
                case (int)ErrorCodes.GEMINI_ERROR_CODE_AT_INVALID_EVENT:
                    return new AtInvalidEventException("Auto Test got invalid event");
                case (int)ErrorCodes.GEMINI_ERROR_CODE_AT_CMD_R2M_LOSS_TIMEOUT:
                    return new AtCmdR2mLossTimeoutException("Auto Test remote to main timed out");
                case (int)ErrorCodes.GEMINI_ERROR_CODE_AT_CMD_R2M_LOSS_CONTENT:
                    return new AtCmdR2mLossContentException("Auto Test error in remote to main loss content");
                case (int)ErrorCodes.GEMINI_ERROR_CODE_AT_CMD_R2M_INBOX:
                    return new AtCmdR2mInboxException("Auto Test error in remote to main inbox");
                case (int)ErrorCodes.GEMINI_ERROR_CODE_AT_CMD_M2R_LOSS_CONTENT:
                    return new AtCmdM2rLossContentException("Auto Test error in main to remote loss content");
                case (int)ErrorCodes.GEMINI_ERROR_CODE_AT_CMD_M2R_LOSS_TIMEOUT:
                    return new AtCmdM2rLossTimeoutException("Auto Test error in main to remote loss ");
                case (int)ErrorCodes.GEMINI_ERROR_CODE_AT_CMD_M2R_LOSS_INBOX:
                    return new AtCmdM2rLossInboxException("Auto Test main to remote loss inbox");
                case (int)ErrorCodes.GEMINI_ERROR_CODE_AT_CMD_ORL_R2M_START_TIMEOUT:
                    return new AtCmdORLR2mStartTimeoutException("Auto Test ORL remote to main start timed out");
                case (int)ErrorCodes.GEMINI_ERROR_CODE_AT_CMD_ORL_R2M_CONTENT:
                    return new AtCmdORLR2mContentException("Auto Test ORL Remote to main content");
                case (int)ErrorCodes.GEMINI_ERROR_CODE_AT_CMD_ORL_R2M_INBOX:
                    return new AtCmdORLR2mInboxException("Auto Test ORL remote to main inbox");
                case (int)ErrorCodes.GEMINI_ERROR_CODE_AT_CMD_ORL_R2M_DONE_SEND:
                    return new AtCmdORLR2mDoneSendException("Auto Test error in ORL remote to main done send");
                case (int)ErrorCodes.GEMINI_ERROR_CODE_AT_CMD_ORL_M2R_START_TIMEOUT:
                    return new AtCmdORLM2rStartTimeoutException("Auto Test error ORL main to remote start timed out");
                case (int)ErrorCodes.GEMINI_ERROR_CODE_AT_CMD_ORL_M2R_CONTENT:
                    return new AtCmdORLM2rContentException("Auto Test error ORL main to remote content");
                case (int)ErrorCodes.GEMINI_ERROR_CODE_AT_CMD_ORL_M2R_INBOX:
                    return new AtCmdORLM2rInboxException("Auto Test error ORL main to remote inbox");
                case (int)ErrorCodes.GEMINI_ERROR_CODE_AT_CMD_ORL_M2R_START:
                    return new AtCmdORLM2rStartException("Auto Test error ORL main to remote start");
                case (int)ErrorCodes.GEMINI_ERROR_CODE_AT_CMD_ORL_M2R_DONE_SEND:
                    return new AtCmdORLM2rDoneSendException("Auto Test error in ORL main to remote done sending");
                // This is the only StartOltsTest* type that this switch produces.
                case (int)ErrorCodes.GEMINI_ERROR_CODE_AT_START_OLTS_TEST_NOT_LINKED:
                    return new StartOltsTestNotLinkedException("Auto Test error. Starting OLTS test not linked");
                // Keeps the raw code in the message. For example, an unlisted code 999 gives
                // "Error code not recognized. 999".
                default:
                    return new UnknownErrorException(string.Format("Error code not recognized. {0}", errorCode));
            }
        }
    }

    /// <summary>
    /// Carries a message and derives from Exception, not GeminiHardwareException.
    /// </summary>
    public class InvalidOlsWaveIdMode : Exception
    {
        public InvalidOlsWaveIdMode(string message)
            : base(message)
        {}
	}

    /// <summary>
    /// Only a parameterless constructor exists, so this exception never carries a specific message.
    /// </summary>
    public class EngineNotInManualMode : Exception
    {
        public EngineNotInManualMode()
        {}
    }

    public class LinkNotEstablishedException : Exception
    {
        public LinkNotEstablishedException(string message)
            : base(message)
        {}
    }

	public class FailedToGetWavelengthException : Exception
	{
		public FailedToGetWavelengthException(string message)
			: base(message)
		{}
	}
	
	public class FailedToSendPacketException : Exception
	{
		public FailedToSendPacketException(string message)
			: base(message)
		{}
	}
	
	public class FailedToGeneratePacketException : Exception
	{
		public FailedToGeneratePacketException(string message)
			: base(message)
		{}
	}
	
	public class FailedToSetMainRemoteException : Exception
	{
		public FailedToSetMainRemoteException(string message)
			: base(message)
		{}
	}
	
	public class MaxWavelengthCountExceededException : Exception
	{
		public MaxWavelengthCountExceededException(string message)
			: base(message)
		{}
	}
	
	public class EngineDoesNotExistException : Exception
	{
		public EngineDoesNotExistException(string message)
			: base(message)
		{}
	}
	
	public class InvalidEngineIdException : Exception
	{
		public InvalidEngineIdException(string message)
			: base(message)
		{}
	}
	
	/// <summary>
	/// Produced for any code the switch does not list, so new firmware codes surface here until a
	/// case is added.
	/// </summary>
	public class UnknownErrorException : Exception
	{
		public UnknownErrorException(string message)
			: base(message)
		{}
	}

	public class HardwareBusyException : Exception
	{
		public HardwareBusyException(string message)
			: base(message)
		{}
	}
}
