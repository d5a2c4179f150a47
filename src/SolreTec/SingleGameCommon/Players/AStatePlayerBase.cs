/*
 * Gives each player state typed access to that player's values in the model. Keys get a "P" and
 * the player index through CommonUtils, so player 2's bet index lives under "P2BetIndex", while
 * shared values such as BetArray and GameClient use plain keys. The logging helpers prefix each
 * message with the player and can color it.
 */
using System;
using org.ElvoMex.Core;
using org.ElvoMex.Core.FiniteStateMachine;
using org.ElvoMex.Core.Model;
using SolreTec.Common.Device;
using SolreTec.Common.Internal.Client;

namespace SolreTec.SingleGameCommon.Players
{
    // Base of a player FSM's states; a player's values live in the model under P{index}.
    public abstract class AStatePlayerBase : FSMState
    {
        private readonly DynamicModel _model;

        protected AStatePlayerBase(int playerIndex, DynamicModel model)
        {
            PlayerIndex = playerIndex;
            _model = model;
        }

        public int PlayerIndex { get; }

        protected override DynamicModel Model => _model;

        public int[] BetArray => Model.Get<int[]>("BetArray");

        public int BetIndex
        {
            // Reads 0, the first bet, until an index has been set.
            get => Model.GetInt(Field("BetIndex"));
            set
            {
                // BetArray must not be empty: its upper bound would be -1 and Math.Clamp throws.
                // With bets {10, 20, 50}, setting 7 stores index 2 and bet 50.
                var index = Math.Clamp(value, 0, BetArray.Length - 1);
                Model.Set(Field("BetIndex"), index);
                // The bet amount is stored next to the index, and each Set raises its own change
                // event.
                Model.Set(Field("Bet"), BetArray[index]);
            }
        }

        // The index chosen last; it stays in the model while the player's states come and go.
        public int BetIndexLast => Model.GetInt(Field("BetIndex"));

        public int Bet => BetArray[BetIndex];

        public long BalanceReal => Model.GetLong(Field("BalanceReal"));

        public long BalanceOffset
        {
            get => Model.GetLong(Field("BalanceOffset"));
            set => Model.Set(Field("BalanceOffset"), value);
        }

        public DateTime LastInputTime
        {
            // DateTime.MinValue until a first input time is stored.
            get => Model.Get(Field("LastInputTime"), DateTime.MinValue);
            set => Model.Set(Field("LastInputTime"), value);
        }

        protected IGameClientMainRequester GameClient => Model.Get<IGameClientMainRequester>("GameClient");

        protected APlayerDevice PlayerDevice => Model.Get<APlayerDevice>(Field("Device"));

        protected string Field(string name) => PlayerIndex.Field(name);

        protected string Event(string name) => PlayerIndex.Event(name);

        /// <summary>
        /// Checks the "Balance" value, not BalanceReal.
        /// </summary>
        protected bool CheckAvailableBalance(int bet) => Model.GetLong(Field("Balance")) >= bet;

        /// <summary>
        /// Player 2 and "Bet" give "[P2][Bet]".
        /// </summary>
        protected virtual string GetLogMsg(string message) => $"[P{PlayerIndex}][{message}]";

        protected void PlayerLogInfo(string message, string color = null) => Log.Info(Colored(GetLogMsg(message), color));

        protected void PlayerLogWarn(string message) => Log.Warn(GetLogMsg(message));

        protected void PlayerLogError(string message, string color = null) => Log.Error(Colored(GetLogMsg(message), color));

        /// <summary>
        /// With a color, the text is wrapped in a color rich-text tag; with none, it is returned as
        /// it is.
        /// </summary>
        private static string Colored(string text, string color) => color == null ? text : $"<color={color}>{text}</color>";
    }
}
