/*
 * Declares protobuf-net contracts for the Gemini response and event messages. Each class maps one
 * wire message through the field numbers in its ProtoMember attributes and holds no logic.
 * Repeated fields are getter-only List properties that the serializer fills by adding items, and
 * required scalars are written even when zero. Every optional scalar has a DefaultValue equal to
 * its field's initial value, so an absent field reads back as the value that was left unsent. Each
 * class also implements IExtensible, so fields the contract does not declare survive a read and a
 * later write.
 */
namespace Gemini
{
  /// <summary>
  /// The ProtoContract Name only labels the message for schema output; the binary format depends on
  /// field numbers alone, so renaming the class leaves the bytes unchanged while changing any
  /// ProtoMember number breaks exchange with existing peers.
  /// </summary>
  [global::ProtoBuf.ProtoContract(Name=@"GeminiEnginesResponse")]
  public class GeminiEnginesResponse : global::ProtoBuf.IExtensible
  {
    /// <summary>
    /// By default protobuf-net creates instances through this public parameterless constructor when
    /// deserializing, so it has to stay if other constructors are added.
    /// </summary>
    public GeminiEnginesResponse() {}
    
    /// <summary>
    /// Each GeminiEngine is written as a nested message under field 1, one tag per element, and an
    /// empty list writes nothing. The field is readonly behind a getter-only property, so the
    /// serializer adds to this list instead of replacing it, and deserializing into an instance
    /// that already holds engines appends to them.
    /// </summary>
    private readonly global::System.Collections.Generic.List<Gemini.GeminiEngine> _engines = new global::System.Collections.Generic.List<Gemini.GeminiEngine>();
    [global::ProtoBuf.ProtoMember(1, Name=@"engines", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<Gemini.GeminiEngine> engines
    {
      get { return _engines; }
    }

    /// <summary>
    /// Stores fields whose numbers this contract does not declare; it stays null until the
    /// serializer asks with createIfMissing true, so messages without unknown fields allocate
    /// nothing extra.
    /// </summary>
    private global::ProtoBuf.IExtension extensionObject;
    /// <summary>
    /// Explicit interface implementation, reached only through IExtensible; protobuf-net calls it
    /// to keep unknown fields while reading and to write them back when the same instance is
    /// serialized again.
    /// </summary>
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }

  [global::ProtoBuf.ProtoContract(Name=@"GeminiWavelengthResponse")]
  public class GeminiWavelengthResponse : global::ProtoBuf.IExtensible
  {
    public GeminiWavelengthResponse() {}
    
    private readonly global::System.Collections.Generic.List<int> _wavelength = new global::System.Collections.Generic.List<int>();
    /// <summary>
    /// TwosComplement writes each int as a plain varint: 300 is above 127 and below 16384, so it
    /// takes two bytes, while any negative value is sign-extended to 64 bits and takes ten.
    /// </summary>
    [global::ProtoBuf.ProtoMember(1, Name=@"wavelength", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public global::System.Collections.Generic.List<int> wavelength
    {
      get { return _wavelength; }
    }

    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }

  [global::ProtoBuf.ProtoContract(Name=@"GeminiTonesResponse")]
  public class GeminiTonesResponse : global::ProtoBuf.IExtensible
  {
    public GeminiTonesResponse() {}
    
    private readonly global::System.Collections.Generic.List<int> _tones = new global::System.Collections.Generic.List<int>();
    /// <summary>
    /// Not packed, since IsPacked is not set: each tone carries its own field-1 tag, so five tones
    /// cost five tags plus five varints.
    /// </summary>
    [global::ProtoBuf.ProtoMember(1, Name=@"tones", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public global::System.Collections.Generic.List<int> tones
    {
      get { return _tones; }
    }

    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }

  [global::ProtoBuf.ProtoContract(Name=@"GeminiOlsStateResponse")]
  public class GeminiOlsStateResponse : global::ProtoBuf.IExtensible
  {
    public GeminiOlsStateResponse() {}
    
    private int _engine_id;
    /// <summary>
    /// IsRequired true makes protobuf-net write engine_id even when it is 0; without it a zero
    /// would count as the implicit default and be dropped from the message.
    /// </summary>
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"engine_id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public int engine_id
    {
      get { return _engine_id; }
      set { _engine_id = value; }
    }
    private Gemini.OlsModes _mode;
    /// <summary>
    /// The enum is written as its underlying integer in a varint and, being required, is sent even
    /// when that integer is 0.
    /// </summary>
    [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"mode", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public Gemini.OlsModes mode
    {
      get { return _mode; }
      set { _mode = value; }
    }
    private readonly global::System.Collections.Generic.List<int> _wavelengths = new global::System.Collections.Generic.List<int>();
    /// <summary>
    /// The only non-required field here, between required fields 2 and 4; the serializer writes
    /// members in field-number order, so where it sits in the class does not change the bytes.
    /// </summary>
    [global::ProtoBuf.ProtoMember(3, Name=@"wavelengths", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public global::System.Collections.Generic.List<int> wavelengths
    {
      get { return _wavelengths; }
    }

    private int _tone;
    [global::ProtoBuf.ProtoMember(4, IsRequired = true, Name=@"tone", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public int tone
    {
      get { return _tone; }
      set { _tone = value; }
    }
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }

  [global::ProtoBuf.ProtoContract(Name=@"GeminiMainOrRemoteResponse")]
  public class GeminiMainOrRemoteResponse : global::ProtoBuf.IExtensible
  {
    public GeminiMainOrRemoteResponse() {}
    
    private bool _is_main;
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"is_main", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public bool is_main
    {
      get { return _is_main; }
      set { _is_main = value; }
    }
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }

  [global::ProtoBuf.ProtoContract(Name=@"GeminiOpmTestResponse")]
  public class GeminiOpmTestResponse : global::ProtoBuf.IExtensible
  {
    public GeminiOpmTestResponse() {}
    
    private int _engine_id;
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"engine_id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public int engine_id
    {
      get { return _engine_id; }
      set { _engine_id = value; }
    }
    private readonly global::System.Collections.Generic.List<int> _wavelengths = new global::System.Collections.Generic.List<int>();
    [global::ProtoBuf.ProtoMember(2, Name=@"wavelengths", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public global::System.Collections.Generic.List<int> wavelengths
    {
      get { return _wavelengths; }
    }

    private readonly global::System.Collections.Generic.List<int> _readings = new global::System.Collections.Generic.List<int>();
    /// <summary>
    /// Field 3 is a separate list from wavelengths in field 2; nothing in this class ties their
    /// counts together, so callers pairing them by index must check the lengths.
    /// </summary>
    [global::ProtoBuf.ProtoMember(3, Name=@"readings", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public global::System.Collections.Generic.List<int> readings
    {
      get { return _readings; }
    }

    /// <summary>
    /// Optional with DefaultValue 0 and a field that starts at 0: the serializer skips tone when it
    /// is 0, and a reader finding no field 4 keeps 0, so both ends agree. Changing the initial
    /// value or the DefaultValue without the other makes an unsent value read back as something
    /// else.
    /// </summary>
    private int _tone;
    [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"tone", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(int))]
    public int tone
    {
      get { return _tone; }
      set { _tone = value; }
    }
    /// <summary>
    /// Same pairing of initial value and DefaultValue as tone: false is never sent, and an absent
    /// field 5 reads as false.
    /// </summary>
    private bool _wave_id_detected = default(bool);
    [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name=@"wave_id_detected", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(default(bool))]
    public bool wave_id_detected
    {
      get { return _wave_id_detected; }
      set { _wave_id_detected = value; }
    }
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }

  [global::ProtoBuf.ProtoContract(Name=@"GeminiOltsTestResponse")]
  public class GeminiOltsTestResponse : global::ProtoBuf.IExtensible
  {
    public GeminiOltsTestResponse() {}
    
    /// <summary>
    /// Fields 1 to 4 are independent repeated lists; each fills on its own, and nothing here
    /// requires them to match wavelengths in count.
    /// </summary>
    private readonly global::System.Collections.Generic.List<int> _power_results_m_to_r = new global::System.Collections.Generic.List<int>();
    [global::ProtoBuf.ProtoMember(1, Name=@"power_results_m_to_r", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public global::System.Collections.Generic.List<int> power_results_m_to_r
    {
      get { return _power_results_m_to_r; }
    }

    private readonly global::System.Collections.Generic.List<int> _power_results_r_to_m = new global::System.Collections.Generic.List<int>();
    [global::ProtoBuf.ProtoMember(2, Name=@"power_results_r_to_m", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public global::System.Collections.Generic.List<int> power_results_r_to_m
    {
      get { return _power_results_r_to_m; }
    }

    private readonly global::System.Collections.Generic.List<int> _orl_results_m_to_r = new global::System.Collections.Generic.List<int>();
    [global::ProtoBuf.ProtoMember(3, Name=@"orl_results_m_to_r", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public global::System.Collections.Generic.List<int> orl_results_m_to_r
    {
      get { return _orl_results_m_to_r; }
    }

    private readonly global::System.Collections.Generic.List<int> _orl_results_r_to_m = new global::System.Collections.Generic.List<int>();
    [global::ProtoBuf.ProtoMember(4, Name=@"orl_results_r_to_m", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public global::System.Collections.Generic.List<int> orl_results_r_to_m
    {
      get { return _orl_results_r_to_m; }
    }

    private readonly global::System.Collections.Generic.List<int> _wavelengths = new global::System.Collections.Generic.List<int>();
    [global::ProtoBuf.ProtoMember(5, Name=@"wavelengths", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public global::System.Collections.Generic.List<int> wavelengths
    {
      get { return _wavelengths; }
    }

    /// <summary>
    /// A ulong with TwosComplement is an unsigned varint, so the whole 0 to 2^64-1 range
    /// round-trips; 0 equals the default and is left off the wire.
    /// </summary>
    private ulong _length = default(ulong);
    [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name=@"length", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(ulong))]
    public ulong length
    {
      get { return _length; }
      set { _length = value; }
    }
    private int _length_raw = default(int);
    [global::ProtoBuf.ProtoMember(7, IsRequired = false, Name=@"length_raw", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(int))]
    public int length_raw
    {
      get { return _length_raw; }
      set { _length_raw = value; }
    }
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }

  [global::ProtoBuf.ProtoContract(Name=@"GeminiEvents")]
  public class GeminiEvents : global::ProtoBuf.IExtensible
  {
    public GeminiEvents() {}
    
    private Gemini.EventTypes _type;
    /// <summary>
    /// type is the only required field of the event, so field 1 is always present; every other
    /// field is omitted whenever it equals its default.
    /// </summary>
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"type", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public Gemini.EventTypes type
    {
      get { return _type; }
      set { _type = value; }
    }
    /// <summary>
    /// The initializer matches DefaultValue, so an event read without field 2 keeps this initial
    /// value instead of getting null, and a message_received equal to it is not written.
    /// </summary>
    private string _message_received = "";
    [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"message_received", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue("")]
    public string message_received
    {
      get { return _message_received; }
      set { _message_received = value; }
    }
    private int _engine_id = default(int);
    /// <summary>
    /// With default 0 for both engine_id and remote_engine_id, an id of 0 is never sent, so a
    /// reader cannot distinguish 0 from an id that was not set.
    /// </summary>
    [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"engine_id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(int))]
    public int engine_id
    {
      get { return _engine_id; }
      set { _engine_id = value; }
    }
    private int _remote_engine_id = default(int);
    [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"remote_engine_id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(int))]
    public int remote_engine_id
    {
      get { return _remote_engine_id; }
      set { _remote_engine_id = value; }
    }
    private string _remote_serial_number = "";
    [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name=@"remote_serial_number", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue("")]
    public string remote_serial_number
    {
      get { return _remote_serial_number; }
      set { _remote_serial_number = value; }
    }
    /// <summary>
    /// Unlike the other optional fields, the default is the named member Linked rather than zero.
    /// Linked is never written, an event lacking field 6 reads back as Linked, and only other
    /// statuses appear on the wire. The initializer and DefaultValue must change together to keep
    /// that true.
    /// </summary>
    private Gemini.LinkStatus _linked_status = Gemini.LinkStatus.Linked;
    [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name=@"linked_status", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(Gemini.LinkStatus.Linked)]
    public Gemini.LinkStatus linked_status
    {
      get { return _linked_status; }
      set { _linked_status = value; }
    }
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }

}
