/*
 * protobuf-net contract for the packet FoundationRouter writes to data links: source and
 * destination each carry an address string and a port, plus a message type, an optional event id
 * and a byte payload. The field numbers, 2–6 on the message and 1–2 on Address, and the enum
 * values fix the wire layout, so changing any of them breaks exchange with peers that use the
 * current numbers. Both classes implement IExtensible and keep fields they do not recognise in
 * extensionObject, so those fields survive being read and written again.
 */
using System.ComponentModel;
using ProtoBuf;

    namespace LANLADOR.Foundation.Common {
  
    [global::ProtoBuf.ProtoContractAttribute(Name=@"RoutingMessage")]
    public class RoutingMessage : global::ProtoBuf.IExtensible {
        public RoutingMessage() {}
        
        [global::ProtoBuf.ProtoContract(Name=@"MessageType")]
        public enum MessageType
        {
            
            /// <summary>
            /// Enum values are written as numbers on the wire, and FoundationRouter chooses its
            /// handler by them.
            /// </summary>
            [global::ProtoBuf.ProtoEnum(Name=@"Message", Value=0)]
            Message = 0,
            [global::ProtoBuf.ProtoEnum(Name=@"Error", Value=1)]
            Error = 1,
            [global::ProtoBuf.ProtoEnum(Name=@"Event", Value=2)]
            Event = 2,
            [global::ProtoBuf.ProtoEnum(Name=@"Router", Value=3)]
            Router = 3
        }
        
        private Address _source;
        [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"source", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public Address source
        {
          get { return _source; }
          set { _source = value; }
        }
        private Address _destination;
        [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name=@"destination", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public Address destination
        {
          get { return _destination; }
          set { _destination = value; }
        }
        /// <summary>
        /// Being optional with a DefaultValue of "", an empty event id is left off the wire and
        /// reads back as "".
        /// </summary>
        private string _eventid = "";
        [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"eventid", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string eventid
        {
          get { return _eventid; }
          set { _eventid = value; }
        }
        /// <summary>
        /// Defaults to Message, so a new RoutingMessage is a data message unless its type is set.
        /// </summary>
        private RoutingMessage.MessageType _type = MessageType.Message;
        [global::ProtoBuf.ProtoMember(5, IsRequired = true, Name=@"type", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public RoutingMessage.MessageType type
        {
          get { return _type; }
          set { _type = value; }
        }
        private byte[] _data;
        [global::ProtoBuf.ProtoMember(6, IsRequired = true, Name=@"data", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public byte[] data
        {
          get { return _data; }
          set { _data = value; }
        }

        ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
        private ProtoBuf.IExtension extensionObject;
        [global::ProtoBuf.ProtoContract(Name=@"Address")]
        public class Address : global::ProtoBuf.IExtensible {
            public Address() {}
            private string _address;
            [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"address", DataFormat = global::ProtoBuf.DataFormat.Default)]
            public string address
            {
              get { return _address; }
              set { _address = value; }
            }
            private int _port;
            /// <summary>
            /// TwosComplement writes the port as a plain varint, so a negative port such as -1
            /// takes ten bytes.
            /// </summary>
            [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"port", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
            public int port
            {
              get { return _port; }
              set { _port = value; }
            }

            ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
			{
            return ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
		}
        private ProtoBuf.IExtension extensionObject;
        }
      }
	}
