/*
 * Common base for every state of one simulated rocket-game player. Each state reads server data
 * that TestRocketGameClient writes into Model under keys prefixed with the client's token string,
 * and exposes that data as Balance, ServerBet and State. On entry, a state copies its
 * PlayerStateType into the shared player config. A periodic loop reloads the latest server state
 * and passes it to the RefreshState override, where subclasses choose their transitions. Log
 * helpers tag each message with the account, token, place, balances and bets.
 */
using org.ElvoMex.Core.FiniteStateMachine;
using static org.ElvoMex.Core.Settings;
using SolreTec.RocketGame.Test.Db;
using ZalmeNo.Internal.Proto.Stellar;

namespace SolreTec.RocketGame.Test.TestFsmPlayer
{
    public abstract class SRocketTestBase: FSMState
    {
        public TestRocketPlayerCfg PlayerData;

        /// <summary>
        /// Keys must match those the client writes. Balances are stored per place, so PlayerIndex
        /// picks this player's seat among all players sharing the token.
        /// </summary>
        public ulong Balance => Model.Get<ulong>($"{PlayerData.Client.TokenString}Balance{PlayerData.PlayerIndex}");
        /// <summary>
        /// Null when the latest current-bets list has no bet for this place. The client writes
        /// these keys only for places 1 through 8.
        /// </summary>
        public PPilotBet ServerBet => Model.Get<PPilotBet>($"{PlayerData.Client.TokenString}ServerBet{PlayerData.PlayerIndex}");

        public PPilotState State;
        protected abstract EPlayerState PlayerStateType { get; }

        private string _stateKey;
        
        public SRocketTestBase(TestRocketPlayerCfg cfg)
        {
            PlayerData = cfg;
            // The state key has no place suffix, so every player on the same client sees one
            // shared game state.
            _stateKey = $"{PlayerData.Client.TokenString}State";

            AddEnter(SetStateType);
            AddLoop(RefreshState, 0.2f);
        }

        protected void SetStateType()
        {
            PlayerData.State = PlayerStateType;
        }

        protected void RefreshState()
        {
            // The field is updated before the override runs, so subclasses can read either the
            // field or the argument.
            State = Model.Get<PPilotState>(_stateKey);
            RefreshState(State);
        }

        protected virtual void RefreshState(PPilotState state)
        {
        }

        public void LogInfo(string msg)
        {
        }

        public void LogError(string msg, bool isCritical = false)
        {
            if (isCritical)
            {
                CriticalLog(msg);
            }
            else
            {
                ErrorLog(msg);
            }
        }

        void ErrorLog(string msg)
        {
            FileLogger.Error(GetLogMsg(msg));
        }

        void CriticalLog(string msg)
        {
            FileLogger.Critical(GetLogMsg(msg));
        }

        public string GetLogMsg(string msg)
        {
            // Balance and ServerBet are read from Model when the message is built, so they show
            // values as of logging rather than as of the event.
            return $"[Acc={PlayerData.Client.AccountId}][Tok={PlayerData.Client.TokenString}][Pl={PlayerData.PlayerIndex}][msg={msg}][ServerBalance={Balance}][BalanceAfterBet={PlayerData.BalanceAfterBet}][LocalBet={PlayerData.PlayBet}][ServerBet={ServerBet}][State={State}]";
        }
    }
}
