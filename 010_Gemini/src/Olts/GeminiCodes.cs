/*
 * Defines the numeric codes for the OLTS layer: engine mode types, the operating modes passed when
 * activating engines, the multimode source wavelengths and the error codes. Only the error codes
 * use implicit numbering, so their order carries meaning. The other enums spell out every value.
 */
namespace Gemini.Olts
{
    public enum EngineModeType
    {
        SINGLEMODE = 0,
        MULTIMODE = 1,
        BOTH = 2,
        Off = 3
    }
    /// <summary>
    /// Members are listed out of numeric order and none is 0, so default(GeminiModes) and an unset
    /// field hold 0, which matches no named mode.
    /// </summary>
    public enum GeminiModes
    {
        Manual = 2,
        AutoTest = 1,
        IDLE = 3
    }
    /// <summary>
    /// Each value is the wavelength figure spelled by its name, so casting a member to int gives
    /// that number; for example, (int)EIGHTFIFTY is 850.
    /// </summary>
    public enum MultiModeWaveLengths
    {
        SIXFIFTY = 650,
        SEVENEIGHTY = 780,
        EIGHTFIFTY = 850,
        NINEEIGHTY = 980,
        THIRTEENHUNDRED = 1300
    }
    /// <summary>
    /// Codes up to AutoTestTimeout have explicit values, mostly written in hex, and no two share a
    /// value.
    /// </summary>
    public enum GeminiErrorCodes
    {
        NoError = 0x0000,
        NotImplemented = 0x0001,
        MaxWavelengthCountExceeded = 0x0002,
        CouldNotSetMainRemote = 0x0003,
        Busy = 0x0004,
        FailedToGeneratePacket = 0x0005,
        FailedToSendPacket = 0x0006,
        FailedToGetWavelength = 0x0007,
        InvalidEngineId = 0x0008,
        LinkNotEstablished = 0x0009,
        EngineDoesNotExist = 0x0016,
        InvalidOlsWaveIdMode = 17,
        OpmAlreadyStopped = 0x0017,
        InvalidLengthTest = 0x0018,
        EngineNotInManualMode = 0x0021,

        /// <summary>
        /// Members from here on have no explicit value, so each takes the previous value plus one:
        /// AutoTestBadReplyFieldId is 0x002A and AtCmdTimeout is 0x002B. Inserting, removing or
        /// moving any member below shifts every later code. The hex markers further down stay true
        /// only while the sequence is untouched.
        /// </summary>
        AutoTestTimeout = 0x0029,
        AutoTestBadReplyFieldId,

        AtCmdTimeout,
        AtCmdBadContent,
        AtCmdInbox,
        AtCmdStartPendingTimeout,
        AtCmdStartSend,
        AtCmdBadArg,
        AtGetLossRemote,
        AtCmdLenSend,
        AtCmdStop,
        AtRemoteLossTimeout,
        AtORLGetRemoteResults,
        AtCmdLenStartTimeout,
        AtCmdLenContent,
        AtCmdLenInbox,

        AtCmdStopInvalidState,
        AtInvalidEvent,

        AtCmdR2mLossTimeout,
        AtCmdR2mLossContent,
        AtCmdR2mInbox,
        AtCmdM2rLossContent,
        AtCmdM2rLossTimeout,
        AtCmdM2rLossInbox,

        AtCmdORLR2mStartTimeout,
        AtCmdORLR2mContent,
        AtCmdORLR2mInbox,
        AtCmdORLR2mDoneSend,
        AtCmdORLM2rStartTimeout,
        AtCmdORLM2rContent,
        AtCmdORLM2rInbox,
        AtCmdORLM2rStart,
        AtCmdORLM2rDoneSend,

        AtCmdRemoteWavexTimeout,
        AtCmdRemoteWavexContent,
        AtCmdRemoteWavexInbox,

        AtCmdR2mLossSend,
        AtM2rLossRpyPayload,
        AtR2mLossRpy,
        EngineMgrDoesNotExist,

        // 0x0051
        AtTestInfo,
        StartOltsTestNotLinked,
        StartOltsTestActive,
        StartOltsTestOutMsgPending,
        StartOltsTestInMsgPending,
        StartOltsTestPending,
        AtTonerSetStateSendEvt,
        AtTonerStatusSendEvt,
        InputArg,
        AtTonerNoLeftPort,
        AtInvalidObject,
        AtInvalidState,
        AtCmdRemoteToneState,
        AtCmdSetRemoteToneStateTimeout,
        AtCmdSetRemoteToneStateContent,
        AtCmdSetRemoteToneStateInbox,
        AtPingMsgSendQueueFull,
        AtPingMsgRcvWaiting,
        AtStartTestPending,
        AtCmdLossM2rDoneSend,
        AtCmdLossR2mDoneSend,
        AtCmdLenDoneSend,
        AtCmdLenDoneTimeout,
        AtCmdLenDoneContent,
        AtCmdLenDoneInbox,
        EngineCreateOlsNotAvail,
        EngineCreateOpmNotAvail,

        // 0x006c
        InvalidOlsId,
        EngineCreateOpmUndefined,
        EngineCreateExtPdNotAvail,
        EngineCreateExtPdUndefined,
        EngineCreateObject,
        EngineCreateInitFailed,
        AtFpgaReadyTimeout,
        AtStartSelfRefInconsistentWithLoopback,
        AtPingMsgSendBadMsgLen,
        AtPingMsgSendNotInit,
        AtPingMsgSendUnlinked,
        AtPingMsgSendInvalidEngine,
        AtTestTypesInvalidCombo,
        AtCmdOrlR2mStart,

        // 0x007a
        AtCmdDoneTimeout,
        AtTestDirectionInvalid,

        AtCmdM2rLossOrlStart,
        AtCmdR2mLossOrlStart,
        AtCmdM2rLossOrlDoneSend,
        AtCmdR2mLossOrlDoneSend,
        AtCmdR2rComboLossOrlTimeout,
        AtCmdR2mComboLossOrlContent,
        AtCmdR2mComboLossOrlInbox,
        AtLenInvalidMeasWavelength,
        SetModeLinkDelayLen,
        EngineSetLinkDelay,
        SetLinkDelayLen,
        /// <summary>
        /// Last code in the sequence; counting on from AtCmdDoneTimeout at 0x007A gives it 0x0087.
        /// </summary>
        AtSelfRefToneRequiresSmFiber
    };
}
