/*
 * Sends one game's typed request, with an optional outer PClientRequest, and returns an observable
 * response.
 */
using System;
using ZalmeNo.Internal.Proto.Stellar;

namespace SolreTec.Common.Internal.Client
{
    // Sender of one game's requests.
    public interface IGameClientRequester<TRequest>
    {
        IObservable<PClientResponse> Request(TRequest gameRequest, PClientRequest request = null, bool addConnection = true);
    }
}
