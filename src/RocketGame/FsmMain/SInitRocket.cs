/*
 * Main "Init" state for the rocket game. It asks the server for the game configuration and reports
 * readiness once the round is in its betting phase. `RequestGameInfo` sends an info request
 * through the client registered under "RocketGameClient". A reply without info is turned into an
 * error, a good reply is applied to the model on the main thread, and a failure clears the
 * requested flag. `CheckGameReady` then reports readiness only while the server state is in the
 * Bet phase.
 */
using org.ElvoMex.Core;
using org.ElvoMex.Core.Games.Common;
using org.ElvoMex.Core.Model;
using SolreTec.Common.Internal.Client;
using SolreTec.Common.SingleGames;
using SolreTec.RocketGame.InternalRocket;
using ZalmeNo.Internal.Proto.Stellar;
using System;
using org.ElvoMex.Core.FiniteStateMachine;
using UniRx;

namespace RocketGame.FsmMain
{
    public class SInitRocket : SInit
    {
        private IGameClientRequester<PPilotGameRequest> Client => Model.Get<IGameClientRequester<PPilotGameRequest>>("RocketGameClient");

        public SInitRocket(DynamicModel model) : base(model)
        {
        }

        public override void RequestGameInfo()
        {
            var observable = Client.Request(new PPilotGameRequest {Info = new PPilotInfo()});
            observable.Select(res =>
                {
                    // Throwing inside `Select` sends a reply without info down the error path
                    // below instead of the success handler.
                    if (res.Pilot.Info == null)
                    {
                        throw new NullReferenceException("Info is NULL");
                    }

                    return res;
                })
                .ObserveOnMainThread().Subscribe(res =>
                {
                    Log.Info($"Rocket config: {res.Pilot.Info}");
                    RocketUtils.ApplyInfo(Model, res.Pilot.Info);

                    // The flag is set in two places: in the shared model for other readers, and on
                    // the state itself.
                    Model.Set("InfoApplied", true);
                    InfoApplied = true;
                },
                error =>
                {
                    // On failure only `InfoRequested` is reset. `InfoApplied` stays unset, so the
                    // state does not count as configured.
                    InfoRequested = false;
                    Log.Error(error);
                });
        }

        public override bool CheckGameReady()
        {
            var state = Model.Get<PPilotState>("State");
            // Only the Bet phase counts as ready; a null state or any other phase returns false.
            return state != null && state.GameState == PEventGameState.Bet;
        }
    }
}
