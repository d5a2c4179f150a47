/*
 * Holds one protobuf response message and moves it to and from the binary wire format through
 * Google.Protobuf. It carries transaction bytes, a status with its description, a state
 * sub-message, three repeated lists (bets, bots and 64-bit history values), a name, and single
 * sub-messages for jackpots, info, bet, unbet and take. InternalMergeFrom fills the fields from
 * incoming tags, and InternalWriteTo writes them back in field-number order. CalculateSize must
 * predict exactly the bytes InternalWriteTo emits. Clone, Equals, GetHashCode and both MergeFrom
 * overloads follow one rule: a scalar at its default value or a null sub-message counts as absent.
 * Tags the class does not recognize are kept and written back out.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace ZalmeNo.Internal.Proto.Stellar {

#region Messages
/// <summary>
/// Implementing IBufferMessage lets the library write and parse through the span-based WriteContext
/// and ParseContext entry points further down, instead of going through a stream only.
/// </summary>
public sealed class PFootballGameResponse : pb::IMessage<PFootballGameResponse>
    , global::Google.Protobuf.IBufferMessage
{
  /// <summary>
  /// Parsing through this parser starts each message from a fresh, empty instance and then merges
  /// the input bytes into it.
  /// </summary>
  private static readonly pb::MessageParser<PFootballGameResponse> _parser = new pb::MessageParser<PFootballGameResponse>(() => new PFootballGameResponse());
  /// <summary>
  /// Stays null until an unrecognized tag is read or merged in, and null means there are no unknown
  /// fields; every use below checks for null first.
  /// </summary>
  private pb::UnknownFieldSet _unknownFields;

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public static pb::MessageParser<PFootballGameResponse> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public static pbr::MessageDescriptor Descriptor {
    // Returns the message type at index 1 of the file's reflection descriptor, so this lookup
    // depends on the order in which that descriptor lists its messages.
    get { return global::ZalmeNo.Internal.Proto.Stellar.StellarFootballReflection.Descriptor.MessageTypes[1]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  /// <summary>
  /// Each wire tag is (field number &lt;&lt; 3) | wire type; for this bytes field, (2 &lt;&lt; 3) |
  /// 2 = 18, which is the tag written and matched below.
  /// </summary>
  public const int TrxFieldNumber = 2;
  /// <summary>
  /// An empty value is the default, so it is neither written nor hashed, and a merge with an empty
  /// source leaves it unchanged.
  /// </summary>
  private pb::ByteString trx_ = pb::ByteString.Empty;

  public const int StatusFieldNumber = 3;
  /// <summary>
  /// FStlPending is the default that is left off the wire, so a message whose status is FStlPending
  /// encodes no status bytes at all.
  /// </summary>
  private global::ZalmeNo.Internal.Proto.Stellar.PFootballStatus status_ = global::ZalmeNo.Internal.Proto.Stellar.PFootballStatus.FStlPending;

  public const int StatusDescriptionFieldNumber = 4;
  private string statusDescription_ = "";

  public const int StateFieldNumber = 6;
  /// <summary>
  /// A null value means the sub-message is absent; the write, size, hash and merge code below all
  /// test this field against null.
  /// </summary>
  private global::ZalmeNo.Internal.Proto.Stellar.PFootballState state_;

  public const int BetsFieldNumber = 7;
  /// <summary>
  /// The codec's tag 58 is (7 &lt;&lt; 3) | 2, a length-delimited entry, and each bet is written as
  /// its own tagged entry.
  /// </summary>
  private static readonly pb::FieldCodec<global::ZalmeNo.Internal.Proto.Stellar.PFootballBet> _repeated_bets_codec
      = pb::FieldCodec.ForMessage(58, global::ZalmeNo.Internal.Proto.Stellar.PFootballBet.Parser);
  private readonly pbc::RepeatedField<global::ZalmeNo.Internal.Proto.Stellar.PFootballBet> bets_ = new pbc::RepeatedField<global::ZalmeNo.Internal.Proto.Stellar.PFootballBet>();

  public const int BotsFieldNumber = 8;
  private static readonly pb::FieldCodec<global::ZalmeNo.Internal.Proto.Stellar.PFootballBot> _repeated_bots_codec
      = pb::FieldCodec.ForMessage(66, global::ZalmeNo.Internal.Proto.Stellar.PFootballBot.Parser);
  private readonly pbc::RepeatedField<global::ZalmeNo.Internal.Proto.Stellar.PFootballBot> bots_ = new pbc::RepeatedField<global::ZalmeNo.Internal.Proto.Stellar.PFootballBot>();

  public const int HistoryFieldNumber = 9;
  /// <summary>
  /// Tag 74 is (9 &lt;&lt; 3) | 2, so the codec writes every history value in one packed,
  /// length-prefixed block.
  /// </summary>
  private static readonly pb::FieldCodec<long> _repeated_history_codec
      = pb::FieldCodec.ForInt64(74);
  /// <summary>
  /// The repeated fields are readonly and are never replaced outside the constructors, so callers
  /// change their contents through the collection.
  /// </summary>
  private readonly pbc::RepeatedField<long> history_ = new pbc::RepeatedField<long>();

  public const int NameFieldNumber = 12;
  private string name_ = "";

  public const int JackpotsFieldNumber = 13;
  private global::ZalmeNo.Internal.Proto.Stellar.PEventJackpots jackpots_;

  public const int InfoFieldNumber = 14;
  private global::ZalmeNo.Internal.Proto.Stellar.PFootballInfo info_;

  public const int BetFieldNumber = 15;
  private global::ZalmeNo.Internal.Proto.Stellar.PFootballBet bet_;

  public const int UnBetFieldNumber = 16;
  /// <summary>
  /// Field numbers 16 and 17 no longer fit a one-byte tag, so unbet and take use two-byte tags on
  /// the wire.
  /// </summary>
  private global::ZalmeNo.Internal.Proto.Stellar.PFootballBet unBet_;

  public const int TakeFieldNumber = 17;
  private global::ZalmeNo.Internal.Proto.Stellar.PFootballBet take_;

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public PFootballGameResponse() {
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public PFootballGameResponse(PFootballGameResponse other) : this() {
    // Assigning directly is enough for the bytes, status and name values, because ByteString and
    // string are immutable and the enum is a value type.
    trx_ = other.trx_;
    status_ = other.status_;
    statusDescription_ = other.statusDescription_;
    // Sub-messages and repeated fields are cloned so the copy shares no mutable object with the
    // source; a null source stays null.
    State = other.state_ != null ? other.State.Clone() : null;
    bets_ = other.bets_.Clone();
    bots_ = other.bots_.Clone();
    history_ = other.history_.Clone();
    name_ = other.name_;
    Jackpots = other.jackpots_ != null ? other.Jackpots.Clone() : null;
    Info = other.info_ != null ? other.Info.Clone() : null;
    Bet = other.bet_ != null ? other.Bet.Clone() : null;
    UnBet = other.unBet_ != null ? other.UnBet.Clone() : null;
    Take = other.take_ != null ? other.Take.Clone() : null;
    // Copies the unknown fields as well, so a clone writes the same extra bytes as the original.
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public PFootballGameResponse Clone() {
    return new PFootballGameResponse(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public pb::ByteString Trx {
    get { return trx_; }
    set {
      // Passing null throws an ArgumentNullException, so "no value" is expressed as
      // ByteString.Empty and never as null.
      trx_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public global::ZalmeNo.Internal.Proto.Stellar.PFootballStatus Status {
    get { return status_; }
    set {
      status_ = value;
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public string StatusDescription {
    get { return statusDescription_; }
    set {
      statusDescription_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public global::ZalmeNo.Internal.Proto.Stellar.PFootballState State {
    get { return state_; }
    set {
      // Null is accepted here and clears the sub-message, so it is no longer written, hashed or
      // counted in the size.
      state_ = value;
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public pbc::RepeatedField<global::ZalmeNo.Internal.Proto.Stellar.PFootballBet> Bets {
    // Has no setter; to replace the list, clear it and add entries, or use MergeFrom, which
    // appends.
    get { return bets_; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public pbc::RepeatedField<global::ZalmeNo.Internal.Proto.Stellar.PFootballBot> Bots {
    get { return bots_; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public pbc::RepeatedField<long> History {
    get { return history_; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public string Name {
    get { return name_; }
    set {
      name_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public global::ZalmeNo.Internal.Proto.Stellar.PEventJackpots Jackpots {
    get { return jackpots_; }
    set {
      jackpots_ = value;
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public global::ZalmeNo.Internal.Proto.Stellar.PFootballInfo Info {
    get { return info_; }
    set {
      info_ = value;
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public global::ZalmeNo.Internal.Proto.Stellar.PFootballBet Bet {
    get { return bet_; }
    set {
      bet_ = value;
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public global::ZalmeNo.Internal.Proto.Stellar.PFootballBet UnBet {
    get { return unBet_; }
    set {
      unBet_ = value;
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public global::ZalmeNo.Internal.Proto.Stellar.PFootballBet Take {
    get { return take_; }
    set {
      take_ = value;
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public override bool Equals(object other) {
    return Equals(other as PFootballGameResponse);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public bool Equals(PFootballGameResponse other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    // ByteString's != compares contents, so two distinct instances holding the same bytes count as
    // equal.
    if (Trx != other.Trx) return false;
    if (Status != other.Status) return false;
    if (StatusDescription != other.StatusDescription) return false;
    // object.Equals treats two nulls as equal and null against non-null as unequal, then uses the
    // sub-message's own Equals.
    if (!object.Equals(State, other.State)) return false;
    // RepeatedField equality compares element by element in order, so the same bets in a different
    // order make the messages unequal.
    if(!bets_.Equals(other.bets_)) return false;
    if(!bots_.Equals(other.bots_)) return false;
    if(!history_.Equals(other.history_)) return false;
    if (Name != other.Name) return false;
    if (!object.Equals(Jackpots, other.Jackpots)) return false;
    if (!object.Equals(Info, other.Info)) return false;
    if (!object.Equals(Bet, other.Bet)) return false;
    if (!object.Equals(UnBet, other.UnBet)) return false;
    if (!object.Equals(Take, other.Take)) return false;
    // Unknown fields take part in equality, so two messages that differ only in unrecognized tags
    // are not equal.
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public override int GetHashCode() {
    // XORs in only the non-default fields, matching how Equals treats defaults, so equal messages
    // always produce equal hashes.
    int hash = 1;
    if (Trx.Length != 0) hash ^= Trx.GetHashCode();
    if (Status != global::ZalmeNo.Internal.Proto.Stellar.PFootballStatus.FStlPending) hash ^= Status.GetHashCode();
    if (StatusDescription.Length != 0) hash ^= StatusDescription.GetHashCode();
    if (state_ != null) hash ^= State.GetHashCode();
    hash ^= bets_.GetHashCode();
    hash ^= bots_.GetHashCode();
    hash ^= history_.GetHashCode();
    if (Name.Length != 0) hash ^= Name.GetHashCode();
    if (jackpots_ != null) hash ^= Jackpots.GetHashCode();
    if (info_ != null) hash ^= Info.GetHashCode();
    if (bet_ != null) hash ^= Bet.GetHashCode();
    if (unBet_ != null) hash ^= UnBet.GetHashCode();
    if (take_ != null) hash ^= Take.GetHashCode();
    if (_unknownFields != null) {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public override string ToString() {
    // Produces a JSON rendering meant for logs and debugging.
    return pb::JsonFormatter.ToDiagnosticString(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public void WriteTo(pb::CodedOutputStream output) {
    // Hands off to the library, which calls InternalWriteTo below through the IBufferMessage
    // interface.
    output.WriteRawMessage(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
    // Each field is written only when it is not at its default, and the order of writing follows
    // the field numbers.
    if (Trx.Length != 0) {
      output.WriteRawTag(18);
      output.WriteBytes(Trx);
    }
    if (Status != global::ZalmeNo.Internal.Proto.Stellar.PFootballStatus.FStlPending) {
      output.WriteRawTag(24);
      // The enum is written as a varint of its integer value, with tag 24 = (3 << 3) | 0.
      output.WriteEnum((int) Status);
    }
    if (StatusDescription.Length != 0) {
      output.WriteRawTag(34);
      output.WriteString(StatusDescription);
    }
    if (state_ != null) {
      output.WriteRawTag(50);
      output.WriteMessage(State);
    }
    // Each repeated list writes through its codec; an empty list writes nothing.
    bets_.WriteTo(ref output, _repeated_bets_codec);
    bots_.WriteTo(ref output, _repeated_bots_codec);
    history_.WriteTo(ref output, _repeated_history_codec);
    if (Name.Length != 0) {
      output.WriteRawTag(98);
      output.WriteString(Name);
    }
    if (jackpots_ != null) {
      output.WriteRawTag(106);
      output.WriteMessage(Jackpots);
    }
    if (info_ != null) {
      output.WriteRawTag(114);
      output.WriteMessage(Info);
    }
    if (bet_ != null) {
      output.WriteRawTag(122);
      output.WriteMessage(Bet);
    }
    if (unBet_ != null) {
      // 16 << 3 | 2 = 130; as a varint, 130 becomes 0x82 followed by 0x01, so the tag takes the
      // two bytes 130, 1.
      output.WriteRawTag(130, 1);
      output.WriteMessage(UnBet);
    }
    if (take_ != null) {
      // Likewise 17 << 3 | 2 = 138 encodes as the two bytes 138, 1.
      output.WriteRawTag(138, 1);
      output.WriteMessage(Take);
    }
    // Unknown fields go last, after every known field, so they survive a read-then-write round
    // trip.
    if (_unknownFields != null) {
      _unknownFields.WriteTo(ref output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public int CalculateSize() {
    // Must add up exactly what InternalWriteTo emits: for each present field, its tag length plus
    // the encoded value length.
    int size = 0;
    if (Trx.Length != 0) {
      // The 1 is the one-byte tag 18; ComputeBytesSize counts the length prefix plus the bytes, so
      // 3 bytes of data give 1 + (1 + 3) = 5.
      size += 1 + pb::CodedOutputStream.ComputeBytesSize(Trx);
    }
    if (Status != global::ZalmeNo.Internal.Proto.Stellar.PFootballStatus.FStlPending) {
      size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Status);
    }
    if (StatusDescription.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(StatusDescription);
    }
    if (state_ != null) {
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(State);
    }
    size += bets_.CalculateSize(_repeated_bets_codec);
    size += bots_.CalculateSize(_repeated_bots_codec);
    // Codec-based sizing covers each list's tags, and for the packed history it also covers the
    // single length prefix.
    size += history_.CalculateSize(_repeated_history_codec);
    if (Name.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(Name);
    }
    if (jackpots_ != null) {
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(Jackpots);
    }
    if (info_ != null) {
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(Info);
    }
    if (bet_ != null) {
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(Bet);
    }
    if (unBet_ != null) {
      // Counts 2 for the two-byte tag of field 16, which must stay in line with WriteRawTag(130,
      // 1).
      size += 2 + pb::CodedOutputStream.ComputeMessageSize(UnBet);
    }
    if (take_ != null) {
      size += 2 + pb::CodedOutputStream.ComputeMessageSize(Take);
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public void MergeFrom(PFootballGameResponse other) {
    // A null source is ignored, so merging null leaves this message unchanged.
    if (other == null) {
      return;
    }
    // Scalars from the source overwrite this message only when they are not at their defaults, so
    // an empty or FStlPending value in the source never clears an existing value.
    if (other.Trx.Length != 0) {
      Trx = other.Trx;
    }
    if (other.Status != global::ZalmeNo.Internal.Proto.Stellar.PFootballStatus.FStlPending) {
      Status = other.Status;
    }
    if (other.StatusDescription.Length != 0) {
      StatusDescription = other.StatusDescription;
    }
    // Sub-messages merge recursively into the existing instance and are created only when missing,
    // so fields set here and not in the source are kept.
    if (other.state_ != null) {
      if (state_ == null) {
        State = new global::ZalmeNo.Internal.Proto.Stellar.PFootballState();
      }
      State.MergeFrom(other.State);
    }
    // Repeated lists are appended to, not replaced; merging two messages with two bets each leaves
    // four.
    bets_.Add(other.bets_);
    bots_.Add(other.bots_);
    history_.Add(other.history_);
    if (other.Name.Length != 0) {
      Name = other.Name;
    }
    if (other.jackpots_ != null) {
      if (jackpots_ == null) {
        Jackpots = new global::ZalmeNo.Internal.Proto.Stellar.PEventJackpots();
      }
      Jackpots.MergeFrom(other.Jackpots);
    }
    if (other.info_ != null) {
      if (info_ == null) {
        Info = new global::ZalmeNo.Internal.Proto.Stellar.PFootballInfo();
      }
      Info.MergeFrom(other.Info);
    }
    if (other.bet_ != null) {
      if (bet_ == null) {
        Bet = new global::ZalmeNo.Internal.Proto.Stellar.PFootballBet();
      }
      Bet.MergeFrom(other.Bet);
    }
    if (other.unBet_ != null) {
      if (unBet_ == null) {
        UnBet = new global::ZalmeNo.Internal.Proto.Stellar.PFootballBet();
      }
      UnBet.MergeFrom(other.UnBet);
    }
    if (other.take_ != null) {
      if (take_ == null) {
        Take = new global::ZalmeNo.Internal.Proto.Stellar.PFootballBet();
      }
      Take.MergeFrom(other.Take);
    }
    // Combines the two unknown field sets, which can still be null when neither side has any.
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public void MergeFrom(pb::CodedInputStream input) {
    // Routes through the library, which calls InternalMergeFrom below.
    input.ReadRawMessage(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
    uint tag;
    // A tag of 0 means there is no more input, which ends the loop; merging into a message that
    // already holds data adds to it rather than resetting it.
    while ((tag = input.ReadTag()) != 0) {
    switch(tag) {
        default:
          // Any tag not matched below, including a recognized field number sent with an unexpected
          // wire type, is kept as an unknown field.
          _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
          break;
        case 18: {
          Trx = input.ReadBytes();
          break;
        }
        case 24: {
          // Casting keeps numeric values that PFootballStatus does not name, so a newer status
          // value survives instead of failing the parse.
          Status = (global::ZalmeNo.Internal.Proto.Stellar.PFootballStatus) input.ReadEnum();
          break;
        }
        case 34: {
          StatusDescription = input.ReadString();
          break;
        }
        case 50: {
          // When the same sub-message tag appears more than once, later occurrences merge into the
          // first instance rather than replacing it.
          if (state_ == null) {
            State = new global::ZalmeNo.Internal.Proto.Stellar.PFootballState();
          }
          input.ReadMessage(State);
          break;
        }
        case 58: {
          // Each tag-58 occurrence adds one parsed bet to the end of the list.
          bets_.AddEntriesFrom(ref input, _repeated_bets_codec);
          break;
        }
        case 66: {
          bots_.AddEntriesFrom(ref input, _repeated_bots_codec);
          break;
        }
        // 74 is the packed form of field 9 and 72 = (9 << 3) | 0 is a single unpacked varint; both
        // forms are accepted, and the codec reads each one correctly.
        case 74:
        case 72: {
          history_.AddEntriesFrom(ref input, _repeated_history_codec);
          break;
        }
        case 98: {
          Name = input.ReadString();
          break;
        }
        case 106: {
          if (jackpots_ == null) {
            Jackpots = new global::ZalmeNo.Internal.Proto.Stellar.PEventJackpots();
          }
          input.ReadMessage(Jackpots);
          break;
        }
        case 114: {
          if (info_ == null) {
            Info = new global::ZalmeNo.Internal.Proto.Stellar.PFootballInfo();
          }
          input.ReadMessage(Info);
          break;
        }
        case 122: {
          if (bet_ == null) {
            Bet = new global::ZalmeNo.Internal.Proto.Stellar.PFootballBet();
          }
          input.ReadMessage(Bet);
          break;
        }
        // Matches the whole varint tag value 130, which is the two bytes 130, 1 decoded into one
        // number, not just its first byte.
        case 130: {
          if (unBet_ == null) {
            UnBet = new global::ZalmeNo.Internal.Proto.Stellar.PFootballBet();
          }
          input.ReadMessage(UnBet);
          break;
        }
        case 138: {
          if (take_ == null) {
            Take = new global::ZalmeNo.Internal.Proto.Stellar.PFootballBet();
          }
          input.ReadMessage(Take);
          break;
        }
      }
    }
  }
}

#endregion

}

#endregion Designer generated code
