using System;

namespace LANLADOR.Foundation.Common
{
    /// <summary>
    /// Common part of the messages sent to and from a remote interface: the command asked for, and
    /// in replies the error code (0 when none) with an optional reason. The lowercase fields match
    /// the serialized names.
    /// </summary>
    public class FoundationInterfaceDataTransferObject
    {
        public String command;

        public int errorCode;

        public String reason;
    }
}
