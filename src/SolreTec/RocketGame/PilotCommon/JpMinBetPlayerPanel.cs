// JpMinBetPlayerPanel

namespace SolreTec.RocketGame.PilotCommon
{
    using System.Collections.Generic;
    using System.Linq;
    using org.ElvoMex.Tools.Lists;
    using org.ElvoMex.Core.Model;
    using org.ElvoMex.Core.Translation;
    using org.ElvoMex.Tools.UI;
    using TMPro;
    using UnityEngine;

    /// <summary>
    /// Shows the jackpot minimum bet and, for each active player index, whether that player's
    /// current bet reaches it. Handlers are registered in the constructor through the base pool's
    /// lifecycle hooks, and UpdateMinBet also runs on a 0.33-second loop.
    /// </summary>
    public class JpMinBetPlayerPanel : ItemsListPool<JpMinBetPlayerItem, MinBetPlayerData>
    {
        [SerializeField]
        private TMP_Text _text;

        private long _minBetValue;
        private List<MinBetPlayerData> _minBetData;

        public JpMinBetPlayerPanel()
            : base()
        {
            AddStart(StartThis);
            AddDestroy(OnDestroyThis);
            AddEnable(EnableThis);
            AddLoop(UpdateMinBet, 0.33f);
        }

        private void StartThis()
        {
            Model.EventManager.Bind("OnActivePlayerIndexesChanged", OnActivePlayerIndexesChanged);
        }

        private void EnableThis()
        {
            OnActivePlayerIndexesChanged();
            UpdateMinBet();
        }

        private void OnDestroyThis()
        {
            Model.EventManager.UnBind("OnActivePlayerIndexesChanged", OnActivePlayerIndexesChanged);
        }
        
        public void UpdateIndicators(long value)
        {
            _text.text = Text.Get("app.game.minbet_value", GameUtils.FormatValue(value));
            // The value is saved after the label is formatted, and UpdateMinBet then uses it for
            // visibility and the row flags.
            _minBetValue = value;
            UpdateMinBet();
        }

        private void OnActivePlayerIndexesChanged()
        {
            List<int> activePlayers = Model.Get<List<int>>("ActivePlayerIndexes", new List<int>());
            _minBetData = activePlayers.Select(p => new MinBetPlayerData { Id = p }).ToList();

            UpdateMinBet();
        }

        private void UpdateMinBet()
        {
            // Shown only when the minimum bet is positive and above the smallest BetArray entry;
            // with no BetArray the comparison with null is false, so the panel is hidden. Example:
            // BetArray {10, 50} with min bet 20 shows it, and min bet 10 hides it.
            gameObject.SetActive(_minBetValue > 0 && _minBetValue > Model.Get<int[]>("BetArray", null)?.Min());
            // A hidden panel, or one under an inactive parent, skips the row refresh.
            if (!gameObject.activeInHierarchy || !gameObject.activeSelf) return;

            foreach (var item in _minBetData)
            {
                // A player's row is enabled when that player's PlayBet field in the model is at
                // least the minimum bet; a missing field reads as 0.
                item.Enable = Model.GetLong(CommonUtils.Field(item.Id, "PlayBet"), 0) >= _minBetValue;
            }

            RefreshList(_minBetData);
        }
    }
}
