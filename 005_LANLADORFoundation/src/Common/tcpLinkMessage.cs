/*
 * protobuf-net contract wrapping one required byte payload as field 1; fields it does not
 * recognise are kept through IExtensible.
 */
using ProtoBuf;

    namespace LANLADOR.Foundation.Common {
  
    [global::ProtoBuf.ProtoContractAttribute(Name=@"TCPLinkMessage")]
    public class TCPLinkMessage : global::ProtoBuf.IExtensible {
      public TCPLinkMessage() {}
      
      private byte[] _data;
      /// <summary>
      /// Peers read the payload under field number 1, so that number must not change.
      /// </summary>
      [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"data", DataFormat = global::ProtoBuf.DataFormat.Default)]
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
    }
	}
