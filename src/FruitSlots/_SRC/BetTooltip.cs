/*
 * Shows the current bet as a formatted, translated label. The text is redrawn at start, whenever
 * OnBetCostChanged fires and whenever ValueFormat changes in Settings.Model. The ValueFormat
 * binding is removed again on destroy.
 */
using UnityEngine;
using TMPro;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Translation;
using org.ElvoMex.Tools;
using SolreTec;

namespace FruitSlots._SRC
{
    public class BetTooltip : Binder
    {
        [SerializeField]
        private TMP_Text betText;

        public BetTooltip()
        {
            AddStart(PerformStart);
            AddDestroy(PerformDestroy);
        }

        private void PerformStart()
        {
            AutoBind("OnBetCostChanged", UpdateBetCost);
            Settings.Model.EventManager.Bind(Constants.OnChanged("ValueFormat"), UpdateBetCost);
            UpdateBetCost();
        }

        private void UpdateBetCost()
        {
            // A missing BetCost is shown as 0.
            int betCost = Model.GetInt("BetCost", 0);
            betText.text = Text.Get("app.fruit_slot.bet_count", GameUtils.FormatValue(betCost));
        }

        private void PerformDestroy()
        {
            Settings.Model.EventManager.UnBind(Constants.OnChanged("ValueFormat"), UpdateBetCost);
        }
    }
}
