/*
 * Main state for the end of a round ("Lose"). On entry it stops the idle sound, plays the stop
 * sound, turns hyper speed off and logs. It then waits for the server to enter the Bet phase
 * before moving to a reload state or to "Ready". The check runs on each "OnStateChanged" event and
 * is also registered once through `AddOne`, so it does not depend on a new event arriving.
 */
using org.ElvoMex.Core;
using org.ElvoMex.Core.Model;
using ZalmeNo.Internal.Proto.Stellar;
using SolreTec;

namespace RocketGame.FsmMain
{
    public class SLose : ARocketGameBaseState
    {
        public override string StateName => "Lose";

        public SLose(DynamicModel model) : base(model)
        {
            AddEnter(SendEvent);

            AddOne(OnStateChanged, 0.1f);
            Bind("OnStateChanged", OnStateChanged);
        }

        public void SendEvent()
        {
            Model.EventManager.Invoke("OnSoundManagerStop", "rocket_idle");
            Model.EventManager.Invoke("OnSoundManagerPlay", "stop");
            Model.Set("HyperSpeedState", false);
            
            LogState("lose");
        }

        public void OnStateChanged()
        {
            if (State.GameState == PEventGameState.Bet)
            {
                // `GetReloadStateName` takes priority; "Ready" is used only when it returns null.
                Parent.Change(CommonUtils.GetReloadStateName() ?? "Ready");
            }
        }
    }
}
