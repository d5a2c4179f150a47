/*
 * A module set up by Init that checks adapters, returns MAC addresses as protobuf ByteStrings, and
 * saves.
 */
using System.Collections.Generic;
using Google.Protobuf;

namespace SolreTec.Common.Internal.Client
{
    public interface IMacAddressCheckerModule
    {
        void Init();
        bool CheckAdapters();
        List<ByteString> GetMacAddresses();
        void Save();
    }
}
