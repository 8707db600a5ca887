/*
 * Declares exception types for the Gemini.Olts namespace, each with a single constructor and no
 * added state. Types from WavelengthNotSupportedException through InvalidLengthTestException
 * derive directly from Exception. GeminiHardwareException and every type declared after it derive
 * from that class, so a handler can catch the later group with one clause and still tell the
 * earlier ones apart. GeminiErrors.GetException builds InvalidLengthTestException and many of the
 * GeminiHardwareException subtypes from numeric codes. No type stores an error code or inner
 * exception, so the type and message are all a handler receives.
 */
using System;

namespace Gemini.Olts
{
    /// <summary>
    /// A direct Exception subclass, so handlers for GeminiHardwareException do not catch it; the
    /// caller must put the offending wavelength in the message text if it is to be reported.
    /// </summary>
    public class WavelengthNotSupportedException : Exception
    {
        public WavelengthNotSupportedException(string message)
            : base(message)
        {}
    }
    
    /// <summary>
    /// Separate from WavelengthNotSupportedException, with no shared parent but Exception, so a
    /// handler for one of these wavelength failures does not catch the other.
    /// </summary>
    public class WavelengthNotFoundException : Exception
    {
        public WavelengthNotFoundException(string message)
            : base(message)
        {}
    }

    /// <summary>
    /// Holds no reference to the repeated value or its position; any such detail exists only in the
    /// message the caller builds.
    /// </summary>
    public class DuplicateWavelengthException : Exception
    {
        public DuplicateWavelengthException(string message)
            : base(message)
        {}
    }

    /// <summary>
    /// A reference needed to compute a result is not among the references passed in.
    /// </summary>
    public class ReferenceNotFoundException : Exception
    {
        public ReferenceNotFoundException(string message)
            : base(message)
        {}
    }

    /// <summary>
    /// The references passed in are missing or do not fit the test.
    /// </summary>
    public class InvalidReferenceException : Exception
    {
        public InvalidReferenceException(string message)
            : base(message)
        {}
    }

    public class InvalidTimeStampException : Exception
    {
        public InvalidTimeStampException(string message)
            : base(message)
        {}
    }

    /// <summary>
    /// Derives from Exception, not GeminiHardwareException, so a handler for the latter misses it
    /// despite the similar name.
    /// </summary>
    public class InvalidHardwareStateException : Exception
    {
        public InvalidHardwareStateException(string message)
            : base(message)
        {}
    }

    /// <summary>
    /// Not produced by GetException, which returns FailedToSetMainRemoteException for its
    /// main/remote code; code reacting to a failed change may need to catch both types.
    /// </summary>
    public class MainOrRemoteNotChangedException : Exception
    {
        public MainOrRemoteNotChangedException(string message)
            : base(message)
        {}
    }

    /// <summary>
    /// Message-only like its neighbours; an empty response is reported by the type alone, with no
    /// payload carried on the exception.
    /// </summary>
    public class EmptyResponseException : Exception
    {
        public EmptyResponseException(string message)
            : base(message)
        {}
    }

    /// <summary>
    /// Chains to the parameterless base constructor, so Message is the framework's default text and
    /// the type name is the only detail.
    /// </summary>
    public class PackageStartException : Exception
    {
        public PackageStartException()
            : base()
        {}
    }

    /// <summary>
    /// Same shape as PackageStartException: no message argument, so a log entry shows only the type
    /// and the default text.
    /// </summary>
    public class CouldNotCreateFileException : Exception
    {
        public CouldNotCreateFileException()
            : base()
        {}
    }

    /// <summary>
    /// Message-only and based on Exception; the name of the missing field has to be written into
    /// the message to reach a handler.
    /// </summary>
    public class MissingRequiredFieldException : Exception
    {
        public MissingRequiredFieldException(string message)
            : base(message)
        {}
    }

    /// <summary>
    /// The one type in this file that GetException returns while deriving from plain Exception, so
    /// this code-backed failure escapes a catch of GeminiHardwareException.
    /// </summary>
    public class InvalidLengthTestException : Exception
    {
        public InvalidLengthTestException(string message)
            : base(message)
        {}
    }

    /// <summary>
    /// Base of every type below and itself concrete, so it can be thrown directly. A catch for it
    /// must follow any catch for its subclasses, since C# rejects a specific clause placed after a
    /// more general one.
    /// </summary>
    public class GeminiHardwareException : Exception
    {
        public GeminiHardwareException(string message)
            : base(message)
        {}
    }

    /// <summary>
    /// GetException returns this for the AutoTestTimeout code with the message "Auto Test timed
    /// out"; the subclasses that follow keep the same single-message constructor.
    /// </summary>
    public class AutoTestTimeoutException : GeminiHardwareException
    {
        public AutoTestTimeoutException(string message)
            : base(message)
        {}
    }

    public class AutoTestBadReplyFieldIdException : GeminiHardwareException
    {
        public AutoTestBadReplyFieldIdException(string message)
            : base(message)
        {}
    }

    public class AtCmdTimeoutException : GeminiHardwareException
    {
        public AtCmdTimeoutException(string message)
            : base(message)
        {}
    }

    public class AtCmdBadContentException : GeminiHardwareException
    {
        public AtCmdBadContentException(string message)
            : base(message)
        {}
    }

    public class AtCmdInboxException : GeminiHardwareException
    {
        public AtCmdInboxException(string message)
            : base(message)
        {}
    }

    public class AtCmdStartPendingTimeoutException : GeminiHardwareException
    {
        public AtCmdStartPendingTimeoutException(string message)
            : base(message)
        {}
    }

    public class AtCmdStartSendException : GeminiHardwareException
    {
        public AtCmdStartSendException(string message)
            : base(message)
        {}
    }

    public class AtCmdBadArgException : GeminiHardwareException
    {
        public AtCmdBadArgException(string message)
            : base(message)
        {}
    }

    public class AtGetLossRemoteException : GeminiHardwareException
    {
        public AtGetLossRemoteException(string message)
            : base(message)
        {}
    }

    public class AtCmdLenSendException : GeminiHardwareException
    {
        public AtCmdLenSendException(string message)
            : base(message)
        {}
    }

    public class AtCmdStopException : GeminiHardwareException
    {
        public AtCmdStopException(string message)
            : base(message)
        {}
    }

    public class AtRemoteLossTimeoutException : GeminiHardwareException
    {
        public AtRemoteLossTimeoutException(string message)
            : base(message)
        {}
    }

    public class AtORLGetRemoteResultsException : GeminiHardwareException
    {
        public AtORLGetRemoteResultsException(string message)
            : base(message)
        {}
    }

    public class AtCmdLenStartTimeoutException : GeminiHardwareException
    {
        public AtCmdLenStartTimeoutException(string message)
            : base(message)
        {}
    }

    public class AtCmdLenContentException : GeminiHardwareException
    {
        public AtCmdLenContentException(string message)
            : base(message)
        {}
    }

    public class AtCmdLenInboxException : GeminiHardwareException
    {
        public AtCmdLenInboxException(string message)
            : base(message)
        {}
    }

    public class AtCmdStopInvalidStateException : GeminiHardwareException
    {
        public AtCmdStopInvalidStateException(string message)
            : base(message)
        {}
    }

    public class AtInvalidEventException : GeminiHardwareException
    {
        public AtInvalidEventException(string message)
            : base(message)
        {}
    }

    /// <summary>
    /// The R2m and M2r types are separate classes with no shared base below
    /// GeminiHardwareException, so a handler wanting all of one kind must list each type.
    /// </summary>
    public class AtCmdR2mLossTimeoutException : GeminiHardwareException
    {
        public AtCmdR2mLossTimeoutException(string message)
            : base(message)
        {}
    }
    
    public class AtCmdR2mLossContentException : GeminiHardwareException
    {
        public AtCmdR2mLossContentException(string message)
            : base(message)
        {}
    }
    
    public class AtCmdR2mInboxException : GeminiHardwareException
    {
        public AtCmdR2mInboxException(string message)
            : base(message)
        {}
    }
    
    public class AtCmdM2rLossContentException : GeminiHardwareException
    {
        public AtCmdM2rLossContentException(string message)
            : base(message)
        {}
    }

    public class AtCmdM2rLossTimeoutException : GeminiHardwareException
    {
        public AtCmdM2rLossTimeoutException(string message)
            : base(message)
        {}
    }

    public class AtCmdM2rLossInboxException : GeminiHardwareException
    {
        public AtCmdM2rLossInboxException(string message)
            : base(message)
        {}
    }

    public class AtCmdORLR2mStartTimeoutException : GeminiHardwareException
    {
        public AtCmdORLR2mStartTimeoutException(string message)
            : base(message)
        {}
    }

    public class AtCmdORLR2mContentException : GeminiHardwareException
    {
        public AtCmdORLR2mContentException(string message)
            : base(message)
        {}
    }

    public class AtCmdORLR2mInboxException : GeminiHardwareException
    {
        public AtCmdORLR2mInboxException(string message)
            : base(message)
        {}
    }

    public class AtCmdORLR2mDoneSendException : GeminiHardwareException
    {
        public AtCmdORLR2mDoneSendException(string message)
            : base(message)
        {}
    }

    public class AtCmdORLM2rStartTimeoutException : GeminiHardwareException
    {
        public AtCmdORLM2rStartTimeoutException(string message)
            : base(message)
        {}
    }

    public class AtCmdORLM2rContentException : GeminiHardwareException
    {
        public AtCmdORLM2rContentException(string message)
            : base(message)
        {}
    }

    public class AtCmdORLM2rInboxException : GeminiHardwareException
    {
        public AtCmdORLM2rInboxException(string message)
            : base(message)
        {}
    }

    public class AtCmdORLM2rStartException : GeminiHardwareException
    {
        public AtCmdORLM2rStartException(string message)
            : base(message)
        {}
    }

    public class AtCmdORLM2rDoneSendException : GeminiHardwareException
    {
        public AtCmdORLM2rDoneSendException(string message)
            : base(message)
        {}
    }

    public class AtCmdRemoteWavexTimeoutException : GeminiHardwareException
    {
        public AtCmdRemoteWavexTimeoutException(string message)
            : base(message)
        {}
    }

    public class AtCmdRemoteWavexContentException : GeminiHardwareException
    {
        public AtCmdRemoteWavexContentException(string message)
            : base(message)
        {}
    }

    public class AtCmdRemoteWavexInboxException : GeminiHardwareException
    {
        public AtCmdRemoteWavexInboxException(string message)
            : base(message)
        {}
    }
    
    public class AtCmdR2mLossSendException : GeminiHardwareException
    {
        public AtCmdR2mLossSendException(string message)
            : base(message)
        {}
    }
    
    public class AtM2rLossRpyPayloadException : GeminiHardwareException
    {
        public AtM2rLossRpyPayloadException(string message)
            : base(message)
        {}
    }
    
    public class AtR2mLossRpyException : GeminiHardwareException
    {
        public AtR2mLossRpyException(string message)
            : base(message)
        {}
    }

    /// <summary>
    /// Differs from EngineDoesNotExistException, which GetException returns and which derives from
    /// plain Exception; a handler for one of the two never catches the other.
    /// </summary>
    public class EngineMgrDoesNotExistException : GeminiHardwareException
    {
        public EngineMgrDoesNotExistException(string message)
            : base(message)
        {}
    }

    public class AtTestInfoException : GeminiHardwareException
    {
        public AtTestInfoException(string message)
            : base(message)
        {}
    }

    /// <summary>
    /// The only StartOltsTest type GetException returns, for the StartOltsTestNotLinked code; the
    /// other StartOltsTest types below share its base but no closer parent.
    /// </summary>
    public class StartOltsTestNotLinkedException : GeminiHardwareException
    {
        public StartOltsTestNotLinkedException(string message)
            : base(message)
        {}
    }

    public class StartOltsTestActiveException : GeminiHardwareException
    {
        public StartOltsTestActiveException(string message)
            : base(message)
        {}
    }
    
    public class StartOltsTestOutMsgPendingException : GeminiHardwareException
    {
        public StartOltsTestOutMsgPendingException(string message)
            : base(message)
        {}
    }

    public class StartOltsTestInMsgPendingException : GeminiHardwareException
    {
        public StartOltsTestInMsgPendingException(string message)
            : base(message)
        {}
    }

    public class StartOltsTestPendingException : GeminiHardwareException
    {
        public StartOltsTestPendingException(string message)
            : base(message)
        {}
    }

    /// <summary>
    /// The toner types below, like the rest of this group, forward the message unchanged to
    /// GeminiHardwareException and from there to Exception.Message.
    /// </summary>
    public class AtTonerSetStateSendEvtException : GeminiHardwareException
    {
        public AtTonerSetStateSendEvtException(string message)
            : base(message)
        {}
    }

    public class AtTonerStatusSendEvtException : GeminiHardwareException
    {
        public AtTonerStatusSendEvtException(string message)
            : base(message)
        {}
    }

    /// <summary>
    /// Despite its general name, it derives from GeminiHardwareException, not ArgumentException, so
    /// errors raised with it bypass ArgumentException handlers and join the hardware group.
    /// </summary>
    public class InputArgException : GeminiHardwareException
    {
        public InputArgException(string message)
            : base(message)
        {}
    }
    
    public class AtTonerNoLeftPortException : GeminiHardwareException
    {
        public AtTonerNoLeftPortException(string message)
            : base(message)
        {}
    }
    
    public class AtInvalidObjectException : GeminiHardwareException
    {
        public AtInvalidObjectException(string message)
            : base(message)
        {}
    }
    
    public class AtInvalidStateException : GeminiHardwareException
    {
        public AtInvalidStateException(string message)
            : base(message)
        {}
    }
    
    public class AtCmdRemoteToneStateException : GeminiHardwareException
    {
        public AtCmdRemoteToneStateException(string message)
            : base(message)
        {}
    }

    /// <summary>
    /// The three SetRemoteToneState types have no shared parent below GeminiHardwareException, so
    /// catching all of them takes three clauses or a catch of the base.
    /// </summary>
    public class AtCmdSetRemoteToneStateTimeoutException : GeminiHardwareException
    {
        public AtCmdSetRemoteToneStateTimeoutException(string message)
            : base(message)
        {}
    }
    
    public class AtCmdSetRemoteToneStateContentException : GeminiHardwareException
    {
        public AtCmdSetRemoteToneStateContentException(string message)
            : base(message)
        {}
    }

    public class AtCmdSetRemoteToneStateInboxException: GeminiHardwareException
    {
        public AtCmdSetRemoteToneStateInboxException(string message)
            : base(message)
        {}
    }

    /// <summary>
    /// Both ping types are direct GeminiHardwareException subclasses, so one catch of the base
    /// covers them together.
    /// </summary>
    public class AtPingMsgSendQueueFullException : GeminiHardwareException
    {
        public AtPingMsgSendQueueFullException(string message)
            : base(message)
        {}
    }

    public class AtPingMsgRcvWaitingException : GeminiHardwareException
    {
        public AtPingMsgRcvWaitingException(string message)
            : base(message)
        {}
    }

    /// <summary>
    /// AtStartTestPendingException and StartOltsTestPendingException are unrelated siblings under
    /// GeminiHardwareException, so catching one never catches the other.
    /// </summary>
    public class AtStartTestPendingException : GeminiHardwareException
    {
        public AtStartTestPendingException(string message)
            : base(message)
        {}
    }

    /// <summary>
    /// Last of the group. A new hardware code that should map to its own type needs both a class
    /// here and a case in GetException, or that code falls through to UnknownErrorException.
    /// </summary>
    public class AtCmdLossM2rDoneSendException : GeminiHardwareException
    {
        public AtCmdLossM2rDoneSendException(string message)
            : base(message)
        {}
    }
}
