using System;
using ZalmeNo.Internal.Proto.Stellar;

namespace SolreTec.Common.Internal.Client
{
    // Game-specific part of the client: handles pushed responses and builds the reconnect and pin requests.
    public interface IGameClientHandler
    {
        void ResponseHandle(PClientResponse response);
        IObservable<PClientResponse> RequestReconnect();
        IObservable<PClientResponse> RequestPin();
    }
}
