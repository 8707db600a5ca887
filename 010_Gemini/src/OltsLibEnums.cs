/*
 * Declares the protobuf-net enums for event types, link status, request message types and
 * light-source modes. Each ProtoEnum Value equals the member's C# value, so the names and numbers
 * are part of the serialized format. Renumbering or reordering a member changes what is encoded.
 */
using ProtoBuf;
namespace Gemini
{
    [ProtoContract(Name = "EventTypes")]
    public enum EventTypes
    {
        [ProtoEnum(Name = "ReceivedMessage", Value = 0)]
        ReceivedMessage,
        [ProtoEnum(Name = "LinkStatusChanged", Value = 1)]
        LinkStatusChanged,
        [ProtoEnum(Name = "LaserOn", Value = 2)]
        LaserOn,
        [ProtoEnum(Name = "AllLasersOff", Value = 3)]
        AllLasersOff
    };

    [ProtoContract(Name = "LinkStatus")]
    public enum LinkStatus
    {
        /// <summary>
        /// Linked is 0, so default(LinkStatus) and any unset field read as Linked.
        /// </summary>
        [ProtoEnum(Name = "Linked", Value = 0)]
        Linked,
        [ProtoEnum(Name = "NotLinked", Value = 1)]
        NotLinked
    };

    /// <summary>
    /// Numbered 0 through 19 by declaration order, matching each ProtoEnum Value; appending keeps
    /// earlier values, while inserting shifts every later one.
    /// </summary>
    [ProtoContract(Name = "MessageTypes")]
    public enum MessageTypes
    {
        [ProtoEnum(Name = "GetDeviceInformation", Value = 0)]
        GetDeviceInformation,
        [ProtoEnum(Name = "GetEngines", Value = 1)]
        GetEngines,
        [ProtoEnum(Name = "GetWavelengths", Value = 2)]
        GetWavelengths,
        [ProtoEnum(Name = "GetTones", Value = 3)]
        GetTones,
        [ProtoEnum(Name = "GetOlsState", Value = 4)]
        GetOlsState,
        [ProtoEnum(Name = "SetLocalOlsState", Value = 5)]
        SetLocalOlsState,
        [ProtoEnum(Name = "PerformOpmTest", Value = 6)]
        PerformOpmTest,
        [ProtoEnum(Name = "SetIsMainOrRemote", Value = 7)]
        SetIsMainOrRemote,
        [ProtoEnum(Name = "GetIsMainOrRemote", Value = 8)]
        GetIsMainOrRemote,
        [ProtoEnum(Name = "SendMessageToRemote", Value = 9)]
        SendMessageToRemote,
        [ProtoEnum(Name = "PerformOltsTest", Value = 10)]
        PerformOltsTest,
        [ProtoEnum(Name = "GetVFLState", Value = 11)]
        GetVFLState,
        [ProtoEnum(Name = "SetVFLState", Value = 12)]
        SetVFLState,
        [ProtoEnum(Name = "GetDebugInfo", Value = 13)]
        GetDebugInfo,
        [ProtoEnum(Name = "SoftReset", Value = 14)]
        SoftReset,
        [ProtoEnum(Name = "CleanSlate", Value = 15)]
        CleanSlate,
        [ProtoEnum(Name = "SetMode", Value = 16)]
        SetMode,
        [ProtoEnum(Name = "SetRemoteToneGen", Value = 17)]
        SetRemoteToneGen,
        [ProtoEnum(Name = "PerformSingleSidedOrl", Value = 18)]
        PerformSingleSidedOrl,
        [ProtoEnum(Name = "SetLinkDelay", Value = 19)]
        SetLinkDelay,
    };

    /// <summary>
    /// Starts at 1, so 0 is no named mode. These values are one higher than the matching members of
    /// OLSModes in IOLS, which also has Universal.
    /// </summary>
    [ProtoContract(Name = "OlsModes")]
    public enum OlsModes
    {
        [ProtoEnum(Name = "Off", Value = 1)]
        Off = 1,
        [ProtoEnum(Name = "Tone", Value = 2)]
        Tone = 2,
        [ProtoEnum(Name = "WaveId", Value = 3)]
        WaveId = 3,
        [ProtoEnum(Name = "ContinuousWave", Value = 4)]
        ContinuousWave = 4
    };
}
