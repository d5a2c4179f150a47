/*
 * Wraps pilot-game requests in the common client envelope and sends every response through a list
 * of modules that update the model. Request sets the transaction id and token and sends through
 * the injected main requester. On the main thread it turns a missing or non-Ok pilot section into
 * an exception before the modules run. ResponseHandle lets pushed responses take the same module
 * path without a request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using org.ElvoMex.Core.Model;
using org.ElvoMex.Tools.Internal;
using SolreTec.Common.Internal.Client;
using ZalmeNo.Internal.Proto.Stellar;
using UniRx;
using UnityEngine;

namespace SolreTec.RocketGame.InternalRocket
{
    public class RocketGameClient : IGameClientHandler, IGameClientRequester<PPilotGameRequest>
    {
        public IGameClientMainRequester Client        { get; set; }

        /// <summary>
        /// Holds one GameClientRocketModule built from the constructor's model; SetModel points
        /// every module at a new model.
        /// </summary>
        private readonly List<AGameClientModule>      _modules;

        public RocketGameClient(DynamicModel model, IGameClientMainRequester client)
        {
            Client       = client;
            _modules     = new List<AGameClientModule>
            {
                new GameClientRocketModule(model)
            };
        }

        public void SetModel(DynamicModel model)
        {
            foreach (var module in _modules)
            {
                module.Model = model;
            }
        }

        public IObservable<PClientResponse> Request(PPilotGameRequest requestRocket, PClientRequest request = null, bool addConnection = true)
        {
            if (requestRocket == null)
                throw new TcpException(ETcpExceptionType.RequestIsNull, "PilotGameRequest Request is null");

            // The returned trx is stored on the request and also passed to Client.Request, so both
            // carry the same id.
            requestRocket.Trx = InternalUtils.CheckAndGetTrx(requestRocket.Trx);
            requestRocket.Token = Client.GetToken();
            if (request == null)
                request = new PClientRequest {};

            request.Module = PModule.PGamesPilot;
            request.Pilot = requestRocket;

            var responses = Client.Request(request, requestRocket.Trx, addConnection);
            // Responses are moved to the Unity main thread before the modules write to the model.
            // An exception thrown inside Select ends the observable with that error, and the
            // modules do not run for that response.
            return responses.ObserveOnMainThread().Select(res =>
            {
                if (res.Pilot == null)
                    throw new TcpException(ETcpExceptionType.ResponseIsNull, $"PilotGameResponse is null");
                else if (res.Pilot.Status != PPilotStatus.Ok)
                    throw new GameTcpException<PPilotStatus>(res.Pilot.Status, res.Pilot.StatusDescription);

                _modules.ForEach(m => m.OnResponseHandler(res));
                return res;
            });
        }

        public void ResponseHandle(PClientResponse clientResponse)
        {
            _modules.ForEach(m => m.OnResponseHandler(clientResponse));
        }

        /// <summary>
        /// Запрос переподключения
        /// </summary>
        public IObservable<PClientResponse> RequestReconnect()
        {
            // Reuses Request with an empty Info block, so the reply also passes the status checks
            // and the modules.
            return Request(new PPilotGameRequest { Info = new PPilotInfo() }, addConnection: true);
        }

        public IObservable<PClientResponse> RequestPin()
        {
            // Sends a bare module envelope with no trx and addConnection false, bypassing Request.
            // No token is added, and the reply skips the status checks and module handling.
            return Client.Request(new PClientRequest {Module = PModule.PGamesPilot}, null, false);
        }
    }
}
