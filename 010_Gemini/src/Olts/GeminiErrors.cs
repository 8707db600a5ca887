/*
 * Turns a numeric error code into an exception object: GetException compares the code with
 * GeminiErrorCodes members cast to int and returns a new exception with a fixed message for each
 * known one. The no-error code yields null instead, and any unlisted code yields
 * UnknownErrorException carrying the number, so callers test the result before throwing it. The
 * method builds but never throws; raising the exception is left to the caller. The rest of the
 * file declares several of the returned types as thin Exception subclasses, most of which only
 * pass a message to the base constructor.
 */
using System;

namespace Gemini.Olts
{
    public static class GeminiErrors
    {
        /// <summary>
        /// Holds no state and makes a fresh exception on each call, so the result has no stack
        /// trace until the caller throws it. Example: the Busy code gives HardwareBusyException
        /// with the busy text, and if 4711 matches no member, the result is UnknownErrorException
        /// whose Message is "Error code not recognized. 4711".
        /// </summary>
        public static Exception GetException(int errorCode)
        {
            // Each label is an enum member cast to int, a compile-time constant; two members with
            // the same value would be duplicate labels and fail to compile, so every listed member
            // must have its own code.
            switch (errorCode)
            {
                // Null marks success, so this method can be run on every reply; throw on a null
                // value raises NullReferenceException, which is why the caller's null check is
                // required.
                case (int)GeminiErrorCodes.NoError:
                    return null;
                case (int)GeminiErrorCodes.FailedToGetWavelength:
                    return new FailedToGetWavelengthException("The firmware does not know what wavelengths are available.");
                // Built with no message, so Message is the framework's default text for
                // NotImplementedException.
                case (int)GeminiErrorCodes.NotImplemented:
                    return new NotImplementedException();
                case (int)GeminiErrorCodes.FailedToSendPacket:
                    return new FailedToSendPacketException("The hardware could not send the response packet.");
                case (int)GeminiErrorCodes.Busy:
                    return new HardwareBusyException("The hardware is busy with another command.");
                case (int)GeminiErrorCodes.FailedToGeneratePacket:
                    return new FailedToGeneratePacketException("Could not generate a response packet.");
                case (int)GeminiErrorCodes.CouldNotSetMainRemote:
                    return new FailedToSetMainRemoteException("Could not change main/remote state.");
                case (int)GeminiErrorCodes.MaxWavelengthCountExceeded:
                    return new MaxWavelengthCountExceededException("To many wavelengths have been passed to the command.");
                case (int)GeminiErrorCodes.InvalidEngineId:
                    return new InvalidEngineIdException("Engine id was invalid.");
                case (int)GeminiErrorCodes.EngineDoesNotExist:
                    return new EngineDoesNotExistException("Engine does not currently exists");
                case (int)GeminiErrorCodes.OpmAlreadyStopped:
                    return new OpmAlreadyStopppedException();
                // InvalidLengthTestException derives straight from Exception, so a catch of
                // GeminiHardwareException does not see it.
                case (int)GeminiErrorCodes.InvalidLengthTest:
                    return new InvalidLengthTestException("Length measurement circuit failed because of no RCV pulse");
                // Built without a message; the type name is the only detail a handler gets.
                case (int)GeminiErrorCodes.EngineNotInManualMode:
                    return new EngineNotInManualMode();
                case (int)GeminiErrorCodes.LinkNotEstablished:
                    return new LinkNotEstablishedException("Command could not be processed because the link is not established.");
                case (int)GeminiErrorCodes.InvalidOlsWaveIdMode:
                    return new InvalidOlsWaveIdMode("OLS does not support the selected wavelengths.");
                // Every type returned from here through AtCmdORLM2rDoneSend derives from
                // GeminiHardwareException, so one catch of that base covers the block, while most
                // codes above return types based directly on Exception.
                case (int)GeminiErrorCodes.AutoTestTimeout:
                    return new AutoTestTimeoutException("Auto Test timed out");
                case (int)GeminiErrorCodes.AutoTestBadReplyFieldId:
                    return new AutoTestBadReplyFieldIdException("Auto Test returned a bad reply field id");
                case (int)GeminiErrorCodes.AtCmdTimeout:
                    return new AtCmdTimeoutException("Auto Test command timed out");
                case (int)GeminiErrorCodes.AtCmdBadContent:
                    return new AtCmdBadContentException("Auto Test bad content");
                case (int)GeminiErrorCodes.AtCmdInbox:
                    return new AtCmdInboxException("Auto Test command inbox");
                case (int)GeminiErrorCodes.AtCmdStartPendingTimeout:
                    return new AtCmdStartPendingTimeoutException("Auto Test start of command pending timed out");
                case (int)GeminiErrorCodes.AtCmdStartSend:
                    return new AtCmdStartSendException("Auto Test start send");
                case (int)GeminiErrorCodes.AtCmdBadArg:
                    return new AtCmdBadArgException("Auto Test command bad argument");
                case (int)GeminiErrorCodes.AtGetLossRemote:
                    return new AtGetLossRemoteException("Auto Test error getting remote loss");
                case (int)GeminiErrorCodes.AtCmdLenSend:
                    return new AtCmdLenSendException("Auto Test error sending length");
                case (int)GeminiErrorCodes.AtCmdStop:
                    return new AtCmdStopException("Auto Test error stopping");
                case (int)GeminiErrorCodes.AtRemoteLossTimeout:
                    return new AtRemoteLossTimeoutException("Auto Test error remote loss timed out");
                case (int)GeminiErrorCodes.AtORLGetRemoteResults:
                    return new AtORLGetRemoteResultsException("Auto Test error getting remote ORL results");
                case (int)GeminiErrorCodes.AtCmdLenStartTimeout:
                    return new AtCmdLenStartTimeoutException("Auto Test error length start timed out");
                case (int)GeminiErrorCodes.AtCmdLenContent:
                    return new AtCmdLenContentException("Auto Test error in length content");
                case (int)GeminiErrorCodes.AtCmdLenInbox:
                    return new AtCmdLenInboxException("Auto Test error length inbox");
                case (int)GeminiErrorCodes.AtCmdStopInvalidState:
                    return new AtCmdStopInvalidStateException("Auto Test is in invalid state");
                case (int)GeminiErrorCodes.AtInvalidEvent:
                    return new AtInvalidEventException("Auto Test got invalid event");
                case (int)GeminiErrorCodes.AtCmdR2mLossTimeout:
                    return new AtCmdR2mLossTimeoutException("Auto Test remote to main timed out");
                case (int)GeminiErrorCodes.AtCmdR2mLossContent:
                    return new AtCmdR2mLossContentException("Auto Test error in remote to main loss content");
                case (int)GeminiErrorCodes.AtCmdR2mInbox:
                    return new AtCmdR2mInboxException("Auto Test error in remote to main inbox");
                case (int)GeminiErrorCodes.AtCmdM2rLossContent:
                    return new AtCmdM2rLossContentException("Auto Test error in main to remote loss content");
                case (int)GeminiErrorCodes.AtCmdM2rLossTimeout:
                    return new AtCmdM2rLossTimeoutException("Auto Test error in main to remote loss ");
                case (int)GeminiErrorCodes.AtCmdM2rLossInbox:
                    return new AtCmdM2rLossInboxException("Auto Test main to remote loss inbox");
                case (int)GeminiErrorCodes.AtCmdORLR2mStartTimeout:
                    return new AtCmdORLR2mStartTimeoutException("Auto Test ORL remote to main start timed out");
                case (int)GeminiErrorCodes.AtCmdORLR2mContent:
                    return new AtCmdORLR2mContentException("Auto Test ORL Remote to main content");
                case (int)GeminiErrorCodes.AtCmdORLR2mInbox:
                    return new AtCmdORLR2mInboxException("Auto Test ORL remote to main inbox");
                case (int)GeminiErrorCodes.AtCmdORLR2mDoneSend:
                    return new AtCmdORLR2mDoneSendException("Auto Test error in ORL remote to main done send");
                case (int)GeminiErrorCodes.AtCmdORLM2rStartTimeout:
                    return new AtCmdORLM2rStartTimeoutException("Auto Test error ORL main to remote start timed out");
                case (int)GeminiErrorCodes.AtCmdORLM2rContent:
                    return new AtCmdORLM2rContentException("Auto Test error ORL main to remote content");
                case (int)GeminiErrorCodes.AtCmdORLM2rInbox:
                    return new AtCmdORLM2rInboxException("Auto Test error ORL main to remote inbox");
                case (int)GeminiErrorCodes.AtCmdORLM2rStart:
                    return new AtCmdORLM2rStartException("Auto Test error ORL main to remote start");
                case (int)GeminiErrorCodes.AtCmdORLM2rDoneSend:
                    return new AtCmdORLM2rDoneSendException("Auto Test error in ORL main to remote done sending");
                // Also a GeminiHardwareException subtype, unlike LinkNotEstablishedException
                // above, so the two not-linked failures need different handlers unless Exception
                // itself is caught.
                case (int)GeminiErrorCodes.StartOltsTestNotLinked:
                    return new StartOltsTestNotLinkedException("Auto Test error. Starting OLTS test not linked");
                // Any code without a case, including any GeminiErrorCodes member not listed above,
                // lands here; the number survives only inside the message text.
                default:
                    return new UnknownErrorException(string.Format("Error code not recognized. {0}", errorCode));
            }
        }
    }

    /// <summary>
    /// Carries only its message; the code that led to it is not stored as a property, as with every
    /// exception type in this file.
    /// </summary>
    public class InvalidOlsWaveIdMode : Exception
    {
        public InvalidOlsWaveIdMode(string message)
            : base(message)
        {}
	}

    /// <summary>
    /// Has only a parameterless constructor, which GetException calls, so its Message is always the
    /// framework's generic text.
    /// </summary>
    public class EngineNotInManualMode : Exception
    {
        public EngineNotInManualMode()
        {}
    }

    /// <summary>
    /// Returned for the LinkNotEstablished code with a fixed message; its base is Exception, not
    /// GeminiHardwareException.
    /// </summary>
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
	/// Also the result of GetException's default branch, where the unmatched number is written into
	/// the message because this type has no field for it.
	/// </summary>
	public class UnknownErrorException : Exception
	{
		public UnknownErrorException(string message)
			: base(message)
		{}
	}

	/// <summary>
	/// Returned for the Busy code; like the others here it extends Exception directly, so catching
	/// GeminiHardwareException misses it.
	/// </summary>
	public class HardwareBusyException : Exception
	{
		public HardwareBusyException(string message)
			: base(message)
		{}
	}
}
