/*
 * Listens for game events that carry community jackpots. It keeps only the jackpots whose token
 * matches this device's GameClient token and passes their places and amounts to UFODrop.Init.
 */
using System.Linq;
using org.ElvoMex.Core;
using SolreTec.Common.Internal.Client;
using UnityEngine;
using ZalmeNo.Internal.Proto.Stellar;

namespace RocketGame
{
    // A community jackpot event drops the UFO over the places of this device that won it.
    public class UFODropEventController : Binder
    {
        [SerializeField] private UFODrop _ufoDrop;

        protected override void BindOnStart()
        {
            base.BindOnStart();
            AutoBind<PGameEvent>("OnGameEvent", OnGameEvent);
        }

        private void OnGameEvent(PGameEvent ev)
        {
            // Events without community jackpots are ignored. When no jackpot matches the token,
            // Init is not called at all.
            if (ev.CommunityJackpots == null)
            {
                return;
            }

            var token = Model.Get<IGameClientMainRequester>("GameClient").GetToken();
            var data = ev.CommunityJackpots.Jackpots.Where(jackpot => jackpot.Token.Equals(token))
                .Select(jackpot => new UFODrop.UFOPlData { PlayerID = jackpot.Place, Amount = jackpot.Amount }).ToArray();
            if (data.Length > 0)
            {
                _ufoDrop.Init(data);
            }
        }
    }
}
