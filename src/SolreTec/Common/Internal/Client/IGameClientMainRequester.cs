/*
 * Device-wide client: its connection state, the token used to recognise this device's own bets,
 * and a request call that returns an observable response.
 */
using System;
using Google.Protobuf;
using ZalmeNo.Internal.Proto.Stellar;

namespace SolreTec.Common.Internal.Client
{
    // Device-level sender of client requests.
    public interface IGameClientMainRequester
    {
        bool Connected { get; }
        ByteString GetToken();
        IObservable<PClientResponse> Request(PClientRequest request, ByteString trx = null, bool addConnection = true);
    }
}
