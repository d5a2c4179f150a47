#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace ZalmeNo.Internal.Proto.Stellar {

  /// <summary>Holder for reflection information generated from Stellar_game.proto</summary>
  public static partial class StellarGameReflection {
    #region Descriptor
    /// <summary>File descriptor for Stellar_game.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // Returns the field set by the static constructor. The runtime runs that constructor before
      // this getter's first use, so callers never see it unset, and every call returns the same
      // instance.
      get { return descriptor; }
    }
    /// <summary>
    /// Assigned exactly once, in the static constructor. Nothing else in this class writes it, so
    /// it behaves as a write-once value after type initialization.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// A static constructor gives the runtime's guarantee of single, thread-safe initialization. If
    /// any step throws, such as a bad base64 decode or a descriptor that fails to link, the
    /// exception surfaces as a TypeInitializationException, and this class stays unusable for the
    /// rest of the process.
    /// </summary>
    static StellarGameReflection() {
      // The chunks are joined by string.Concat before decoding, so where the string is split into
      // lines has no effect on the bytes. Any change to a chunk that breaks base64 rules makes
      // Convert.FromBase64String throw a FormatException during type initialization.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "ChJTdGVsbGFyX2dhbWUucHJvdG8SF2NvbS5TdGVsbGFyQmV0cy5TdGVsbGFy",
            "GhRTdGVsbGFyX2NvbW1vbi5wcm90bxoTU3RlbGxhcl9kdW1teS5wcm90bxoT",
            "U3RlbGxhcl9waWxvdC5wcm90bxoSU3RlbGxhcl9oaWxvLnByb3RvGhlTdGVs",
            "bGFyX2ZydWl0X3Nsb3RzLnByb3RvGhRTdGVsbGFyX2RvdWJsZS5wcm90bxoV",
            "U3RlbGxhcl9iYWxsb29uLnByb3RvGhJTdGVsbGFyX2Zyb2cucHJvdG8aE1N0",
            "ZWxsYXJfdG93ZXIucHJvdG8aGVN0ZWxsYXJfcGlsb3Rfc3BsaXQucHJvdG8a",
            "FFN0ZWxsYXJfZXZlbnRzLnByb3RvGiFTdGVsbGFyX2luc3RhbnRfZnJ1aXRf",
            "c2xvdHMucHJvdG8aFFN0ZWxsYXJfcGxpbmtvLnByb3RvGhdTdGVsbGFyX2Js",
            "YWNramFjay5wcm90bxoWU3RlbGxhcl9mb290YmFsbC5wcm90bxoTU3RlbGxh",
            "cl9waWdneS5wcm90byLeCgoOUENsaWVudFJlcXVlc3QSDQoFdG9rZW4YASAB",
            "KAwSEQoJZGV2aWNlX2lkGAIgASgEEhAKCHBsYWNlX2lkGAMgASgNEjAKBm1v",
            "ZHVsZRgEIAEoDjIgLmNvbS5TdGVsbGFyQmV0cy5TdGVsbGFyLlBNb2R1bGUS",
            "CwoDdHJ4GAUgASgMEjgKCmNvbm5lY3Rpb24YCiABKAsyJC5jb20uU3RlbGxh",
            "ckJldHMuU3RlbGxhci5QQ29ubmVjdGlvbhI5CgVkdW1teRgUIAEoCzIqLmNv",
            "bS5TdGVsbGFyQmV0cy5TdGVsbGFyLlBEdW1teUdhbWVSZXF1ZXN0EjkKBXBp",
            "bG90GBUgASgLMiouY29tLlN0ZWxsYXJCZXRzLlN0ZWxsYXIuUFBpbG90R2Ft",
            "ZVJlcXVlc3QSNwoEaGlsbxgWIAEoCzIpLmNvbS5TdGVsbGFyQmV0cy5TdGVs",
            "bGFyLlBIaUxvR2FtZVJlcXVlc3QSQwoLZnJ1aXRfc2xvdHMYFyABKAsyLi5j",
            "b20uU3RlbGxhckJldHMuU3RlbGxhci5QRnJ1aXRTbG90R2FtZVJlcXVlc3QS",
            "OwoGZG91YmxlGBggASgLMisuY29tLlN0ZWxsYXJCZXRzLlN0ZWxsYXIuUERv",
            "dWJsZUdhbWVSZXF1ZXN0Ej0KB2JhbGxvb24YGSABKAsyLC5jb20uU3RlbGxh",
            "ckJldHMuU3RlbGxhci5QQmFsbG9vbkdhbWVSZXF1ZXN0EjcKBGZyb2cYGiAB",
            "KAsyKS5jb20uU3RlbGxhckJldHMuU3RlbGxhci5QRnJvZ0dhbWVSZXF1ZXN0",
            "EjkKBXRvd2VyGBsgASgLMiouY29tLlN0ZWxsYXJCZXRzLlN0ZWxsYXIuUFRv",
            "d2VyR2FtZVJlcXVlc3QSRAoLc3BsaXRfcGlsb3QYHCABKAsyLy5jb20uU3Rl",
            "bGxhckJldHMuU3RlbGxhci5QU3BsaXRQaWxvdEdhbWVSZXF1ZXN0ElEKEmlu",
            "c3RhbnRfZnJ1aXRfc2xvdBgdIAEoCzI1LmNvbS5TdGVsbGFyQmV0cy5TdGVs",
            "bGFyLlBJbnN0YW50RnJ1aXRTbG90R2FtZVJlcXVlc3QSOwoGcGxpbmtvGCIg",
            "ASgLMisuY29tLlN0ZWxsYXJCZXRzLlN0ZWxsYXIuUFBsaW5rb0dhbWVSZXF1",
            "ZXN0EkEKCWJsYWNramFjaxgjIAEoCzIuLmNvbS5TdGVsbGFyQmV0cy5TdGVs",
            "bGFyLlBCbGFja0phY2tHYW1lUmVxdWVzdBI/Cghmb290YmFsbBgkIAEoCzIt",
            "LmNvbS5TdGVsbGFyQmV0cy5TdGVsbGFyLlBGb290YmFsbEdhbWVSZXF1ZXN0",
            "EjkKBXBpZ2d5GCYgASgLMiouY29tLlN0ZWxsYXJCZXRzLlN0ZWxsYXIuUFBp",
            "Z2d5R2FtZVJlcXVlc3QSPQoNcGxheWVyc19jb3VudBgeIAEoCzImLmNvbS5T",
            "dGVsbGFyQmV0cy5TdGVsbGFyLlBQbGF5ZXJzQ291bnQSLAoEYXV0aBgfIAEo",
            "CzIeLmNvbS5TdGVsbGFyQmV0cy5TdGVsbGFyLlBBdXRoEiwKBHBpbmcYICAB",
            "KAsyHi5jb20uU3RlbGxhckJldHMuU3RlbGxhci5QUGluZxIwCgNvdHAYISAB",
            "KAsyIy5jb20uU3RlbGxhckJldHMuU3RlbGxhci5QTW9iaWxlT1RQEi4KBWxv",
            "YmJ5GCUgASgLMh8uY29tLlN0ZWxsYXJCZXRzLlN0ZWxsYXIuUExvYmJ5EhAK",
            "CHJlZmVycmVyGDIgASgDEhcKD3RlY2huaWNhbF93b3JrcxgzIAEoCCKgCwoP",
            "UENsaWVudFJlc3BvbnNlEg0KBXRva2VuGAEgASgMEhEKCWRldmljZV9pZBgC",
            "IAEoBBIQCghwbGFjZV9pZBgDIAEoDRIwCgZtb2R1bGUYBCABKA4yIC5jb20u",
            "U3RlbGxhckJldHMuU3RlbGxhci5QTW9kdWxlEgsKA3RyeBgFIAEoDBIwCgZz",
            "dGF0dXMYBiABKA4yIC5jb20uU3RlbGxhckJldHMuU3RlbGxhci5QU3RhdHVz",
            "EhoKEnN0YXR1c19kZXNjcmlwdGlvbhgHIAEoCRI4Cgpjb25uZWN0aW9uGAog",
            "ASgLMiQuY29tLlN0ZWxsYXJCZXRzLlN0ZWxsYXIuUENvbm5lY3Rpb24SOgoF",
            "ZHVtbXkYFCABKAsyKy5jb20uU3RlbGxhckJldHMuU3RlbGxhci5QRHVtbXlH",
            "YW1lUmVzcG9uc2USOgoFcGlsb3QYFSABKAsyKy5jb20uU3RlbGxhckJldHMu",
            "U3RlbGxhci5QUGlsb3RHYW1lUmVzcG9uc2USOAoEaGlsbxgWIAEoCzIqLmNv",
            "bS5TdGVsbGFyQmV0cy5TdGVsbGFyLlBIaUxvR2FtZVJlc3BvbnNlEkQKC2Zy",
            "dWl0X3Nsb3RzGBkgASgLMi8uY29tLlN0ZWxsYXJCZXRzLlN0ZWxsYXIuUEZy",
            "dWl0U2xvdEdhbWVSZXNwb25zZRI8CgZkb3VibGUYGiABKAsyLC5jb20uU3Rl",
            "bGxhckJldHMuU3RlbGxhci5QRG91YmxlR2FtZVJlc3BvbnNlEj4KB2JhbGxv",
            "b24YGyABKAsyLS5jb20uU3RlbGxhckJldHMuU3RlbGxhci5QQmFsbG9vbkdh",
            "bWVSZXNwb25zZRI4CgRmcm9nGBwgASgLMiouY29tLlN0ZWxsYXJCZXRzLlN0",
            "ZWxsYXIuUEZyb2dHYW1lUmVzcG9uc2USOgoFdG93ZXIYHSABKAsyKy5jb20u",
            "U3RlbGxhckJldHMuU3RlbGxhci5QVG93ZXJHYW1lUmVzcG9uc2USRQoLc3Bs",
            "aXRfcGlsb3QYHiABKAsyMC5jb20uU3RlbGxhckJldHMuU3RlbGxhci5QU3Bs",
            "aXRQaWxvdEdhbWVSZXNwb25zZRJSChJpbnN0YW50X2ZydWl0X3Nsb3QYHyAB",
            "KAsyNi5jb20uU3RlbGxhckJldHMuU3RlbGxhci5QSW5zdGFudEZydWl0U2xv",
            "dEdhbWVSZXNwb25zZRI8CgZwbGlua28YISABKAsyLC5jb20uU3RlbGxhckJl",
            "dHMuU3RlbGxhci5QUGxpbmtvR2FtZVJlc3BvbnNlEkIKCWJsYWNramFjaxgi",
            "IAEoCzIvLmNvbS5TdGVsbGFyQmV0cy5TdGVsbGFyLlBCbGFja0phY2tHYW1l",
            "UmVzcG9uc2USQAoIZm9vdGJhbGwYJCABKAsyLi5jb20uU3RlbGxhckJldHMu",
            "U3RlbGxhci5QRm9vdGJhbGxHYW1lUmVzcG9uc2USOgoFcGlnZ3kYJSABKAsy",
            "Ky5jb20uU3RlbGxhckJldHMuU3RlbGxhci5QUGlnZ3lHYW1lUmVzcG9uc2US",
            "MwoIYmFsYW5jZXMYFyADKAsyIS5jb20uU3RlbGxhckJldHMuU3RlbGxhci5Q",
            "QmFsYW5jZRIwCgZkZXZpY2UYGCABKAsyIC5jb20uU3RlbGxhckJldHMuU3Rl",
            "bGxhci5QRGV2aWNlEiwKBHBpbmcYICABKAsyHi5jb20uU3RlbGxhckJldHMu",
            "U3RlbGxhci5QUGluZxIuCgVsb2JieRgmIAEoCzIfLmNvbS5TdGVsbGFyQmV0",
            "cy5TdGVsbGFyLlBMb2JieRIyCgVldmVudBgoIAEoCzIjLmNvbS5TdGVsbGFy",
            "QmV0cy5TdGVsbGFyLlBHYW1lRXZlbnQSEgoKaXNfZXhwaXJlZBgpIAEoCCKn",
            "AQoLUENvbm5lY3Rpb24SMwoEdHlwZRgBIAEoDjIlLmNvbS5TdGVsbGFyQmV0",
            "cy5TdGVsbGFyLlBSZXF1ZXN0VHlwZRIxCgdtb2R1bGVzGAIgAygOMiAuY29t",
            "LlN0ZWxsYXJCZXRzLlN0ZWxsYXIuUE1vZHVsZRIwCgZyZXN1bHQYAyABKA4y",
            "IC5jb20uU3RlbGxhckJldHMuU3RlbGxhci5QUmVzdWx0IhUKBVBQaW5nEgwK",
            "BHRpbWUYASABKAQiqAEKBlBMb2JieRIMCgRiZXRzGAEgAygNEg8KB3ZlcnNp",
            "b24YAiABKAQSEwoLdmFsdWVGb3JtYXQYAyABKAkSDwoHbWVzc2FnZRgEIAMo",
            "CRISCgpzdGF0ZV9uYW1lGAUgASgJEhAKCGxhbmd1YWdlGAYgASgJEjMKBWZs",
            "YWdzGAogAygLMiQuY29tLlN0ZWxsYXJCZXRzLlN0ZWxsYXIuUENsaWVudEZs",
            "YWcqRgoHUFN0YXR1cxIRCg1QX1NUQVRVU19OT05FEAASDwoLUF9TVEFUVVNf",
            "T0sQARIXChNQX1NUQVRVU19BTllfRVJST1JTEAIqiQEKDFBSZXF1ZXN0VHlw",
            "ZRIXChNQX1JFUVVFU1RfVFlQRV9OT05FEAASHAoYUF9SRVFVRVNUX1RZUEVf",
            "U1VCU0NSSUJFEAESHgoaUF9SRVFVRVNUX1RZUEVfVU5TVUJTQ1JJQkUQAhIi",
            "Ch5QX1JFUVVFU1RfVFlQRV9VTlNVQlNDUklCRV9BTEwQAypqCgdQUmVzdWx0",
            "EhEKDVBfUkVTVUxUX05PTkUQABIUChBQX1JFU1VMVF9TVUNDRVNTEAESEwoP",
            "UF9SRVNVTFRfRkFJTEVEEAISIQodUF9SRVNVTFRfRFVQTElDQVRFX0NPTk5F",
            "Q1RJT04QA0JAChdjb20uU3RlbGxhckJldHMuU3RlbGxhclABqgIiU3RlbGxh",
            "ckJldHMuSW50ZXJuYWwuUHJvdG8uU3RlbGxhcmIGcHJvdG8z"));
      // FromGeneratedCode parses the bytes and resolves the schema's imports against the
      // dependency array. Reading each dependency's Descriptor property first runs that class's
      // own static constructor, so dependencies are built before this file. The outer
      // GeneratedClrTypeInfo lists the enums PStatus, PRequestType and PResult, with null for
      // file-level extensions. Each inner entry is matched by position to a top-level message in
      // the descriptor, and its property-name array is matched by position to that message's
      // fields. For example, PClientRequest gets 27 names ending in "Referrer" and
      // "TechnicalWorks", and PClientResponse gets 28 ending in "Event" and "IsExpired". The four
      // trailing nulls mean no oneofs, nested enums, extensions or nested types for that message.
      // Reordering or adding schema fields without updating these arrays in step would attach
      // property names to the wrong fields.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::ZalmeNo.Internal.Proto.Stellar.StellarCommonReflection.Descriptor, global::ZalmeNo.Internal.Proto.Stellar.StellarDummyReflection.Descriptor, global::ZalmeNo.Internal.Proto.Stellar.StellarPilotReflection.Descriptor, global::ZalmeNo.Internal.Proto.Stellar.StellarHiloReflection.Descriptor, global::ZalmeNo.Internal.Proto.Stellar.StellarFruitSlotsReflection.Descriptor, global::ZalmeNo.Internal.Proto.Stellar.StellarDoubleReflection.Descriptor, global::ZalmeNo.Internal.Proto.Stellar.StellarBalloonReflection.Descriptor, global::ZalmeNo.Internal.Proto.Stellar.StellarFrogReflection.Descriptor, global::ZalmeNo.Internal.Proto.Stellar.StellarTowerReflection.Descriptor, global::ZalmeNo.Internal.Proto.Stellar.StellarPilotSplitReflection.Descriptor, global::ZalmeNo.Internal.Proto.Stellar.StellarEventsReflection.Descriptor, global::ZalmeNo.Internal.Proto.Stellar.StellarInstantFruitSlotsReflection.Descriptor, global::ZalmeNo.Internal.Proto.Stellar.StellarPlinkoReflection.Descriptor, global::ZalmeNo.Internal.Proto.Stellar.StellarBlackjackReflection.Descriptor, global::ZalmeNo.Internal.Proto.Stellar.StellarFootballReflection.Descriptor, global::ZalmeNo.Internal.Proto.Stellar.StellarPiggyReflection.Descriptor },
          new pbr::GeneratedClrTypeInfo(new[] {typeof(global::ZalmeNo.Internal.Proto.Stellar.PStatus), typeof(global::ZalmeNo.Internal.Proto.Stellar.PRequestType), typeof(global::ZalmeNo.Internal.Proto.Stellar.PResult), }, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::ZalmeNo.Internal.Proto.Stellar.PClientRequest), global::ZalmeNo.Internal.Proto.Stellar.PClientRequest.Parser, new[]{ "Token", "DeviceId", "PlaceId", "Module", "Trx", "Connection", "Dummy", "Pilot", "Hilo", "FruitSlots", "Double", "Balloon", "Frog", "Tower", "SplitPilot", "InstantFruitSlot", "Plinko", "Blackjack", "Football", "Piggy", "PlayersCount", "Auth", "Ping", "Otp", "Lobby", "Referrer", "TechnicalWorks" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ZalmeNo.Internal.Proto.Stellar.PClientResponse), global::ZalmeNo.Internal.Proto.Stellar.PClientResponse.Parser, new[]{ "Token", "DeviceId", "PlaceId", "Module", "Trx", "Status", "StatusDescription", "Connection", "Dummy", "Pilot", "Hilo", "FruitSlots", "Double", "Balloon", "Frog", "Tower", "SplitPilot", "InstantFruitSlot", "Plinko", "Blackjack", "Football", "Piggy", "Balances", "Device", "Ping", "Lobby", "Event", "IsExpired" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ZalmeNo.Internal.Proto.Stellar.PConnection), global::ZalmeNo.Internal.Proto.Stellar.PConnection.Parser, new[]{ "Type", "Modules", "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ZalmeNo.Internal.Proto.Stellar.PPing), global::ZalmeNo.Internal.Proto.Stellar.PPing.Parser, new[]{ "Time" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ZalmeNo.Internal.Proto.Stellar.PLobby), global::ZalmeNo.Internal.Proto.Stellar.PLobby.Parser, new[]{ "Bets", "Version", "ValueFormat", "Message", "StateName", "Language", "Flags" }, null, null, null, null)
          }));
    }
    #endregion

  }
}

#endregion Designer generated code
