/*
 * Builds per-player model keys and event names from a player index, and holds a pending-reload
 * flag plus a service state that restarts an FSM from "Init".
 */
using org.ElvoMex.Core.FiniteStateMachine;

namespace SolreTec
{
    public static class CommonUtils
    {
        private static bool _reloadRequested;

        public static EGameType CurrentSelectedGame { get; set; }

        /// <summary>
        /// Player 3 and "Bet" give "P3Bet"; Event with the same arguments gives "OnP3Bet".
        /// </summary>
        public static string Field(this int playerIndex, string name) => $"P{playerIndex}{name}";

        public static string Event(this int playerIndex, string name) => $"OnP{playerIndex}{name}";

        public static void RequestReload() => _reloadRequested = true;

        /// <summary>
        /// Null until RequestReload is called, and again once the Reload state has been entered.
        /// </summary>
        public static string GetReloadStateName() => _reloadRequested ? "Reload" : null;

        /// <summary>
        /// The FSM must also have an "Init" state, because entering Reload changes straight to it.
        /// </summary>
        public static void AddServiceStates(this FSM fsm) => fsm.Add(new SReload());

        // Starts the game over from "Init": the game info is requested and applied again.
        private class SReload : FSMState
        {
            public override string StateName => "Reload";

            public SReload()
            {
                AddEnter(() =>
                {
                    // Cleared before the change, so a later GetReloadStateName does not send the
                    // FSM back here.
                    _reloadRequested = false;
                    Parent.Change("Init");
                });
            }
        }
    }
}
