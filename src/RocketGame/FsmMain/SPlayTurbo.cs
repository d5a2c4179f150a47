/*
 * Turbo phase of the rocket round. On entry it sets the HyperSpeedState model flag and loops the
 * turbo sound; on exit it stops that sound and clears the flag, so the flag is set only while this
 * state is active. Like Play, it moves to Lose when the server state becomes Bet or Win, checking
 * once shortly after entry and on every OnStateChanged event.
 */
using org.ElvoMex.Core;
using org.ElvoMex.Core.Games.Common;
using org.ElvoMex.Core.Model;
using org.ElvoMex.Core.Path;
using ZalmeNo.Internal.Proto.Stellar;
using UniRx;
using UnityEngine;
using Random = UnityEngine.Random;

namespace RocketGame.FsmMain
{
    public class SPlayTurbo : ARocketGameBaseState
    {
        public override string StateName => "PlayTurbo";

        public SPlayTurbo(DynamicModel model) : base(model)
        {
            AddEnter(SendEvent);
            AddExit(ExitThis);
            AddOne(OnStateChanged, 0.1f);
            Bind("OnStateChanged", OnStateChanged);
        }

        public void SendEvent()
        {
            Model.Set("HyperSpeedState", true);
            Model.EventManager.Invoke("OnSoundManagerLoop", "rocket_turbo");
            LogState("play_turbo");
        }

        public void OnStateChanged()
        {
            switch (State.GameState)
            {
                case PEventGameState.Bet:
                case PEventGameState.Win:
                    Parent.Change("Lose", byUser: false);
                    break;
            }
        }

        private void ExitThis()
        {
            Model.EventManager.Invoke("OnSoundManagerStop", "rocket_turbo");
            Model.Set("HyperSpeedState", false);
        }
    }
}
