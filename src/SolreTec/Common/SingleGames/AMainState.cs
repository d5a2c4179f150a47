using System.Collections.Generic;
using org.ElvoMex.Core;
using org.ElvoMex.Core.FiniteStateMachine;
using org.ElvoMex.Core.Model;

namespace SolreTec.Common.SingleGames
{
    // Base of the main FSM's states; hands the round's state changes on to the player FSMs.
    public abstract class AMainState : FSMState
    {
        protected AMainState()
        {
            Bind("OnStateChanged", () => InvokeAllPlayers("OnStateChanged"));
        }

        public override string StateName => GetType().Name;

        protected DynamicModel GlobalModel => Settings.GlobalModel;

        protected void InvokeAllPlayers(string eventName)
        {
            foreach (var fsm in Model.GetList("playerfsms", new List<FSM>()))
            {
                fsm.Invoke(eventName);
            }
        }
    }
}
