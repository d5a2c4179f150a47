/*
 * Modules that react to game replies passed on by FruitGameClient. The fruit-slot module runs the
 * base handling first. It then copies the reply's info block and state list into Settings.Model,
 * skipping each part that is absent. The double module reads its payload and changes nothing.
 */
using SolreTec.Common.Internal.Client;
using ZalmeNo.Internal.Proto.Stellar;
using System.Linq;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Model;

namespace FruitSlots.InternalFruit
{
    public class GameClientFruitSlotModule : AGameClientModule
    {
        public GameClientFruitSlotModule(DynamicModel model) :
            base(model)
        {
        }

        public override void OnResponseHandler(PClientResponse res)
        {
            base.OnResponseHandler(res);
            if (res.InstantFruitSlot == null) return;
            if (res.InstantFruitSlot.Info != null)
            {
                UpdateInfo(res.InstantFruitSlot.Info.StateName, res.InstantFruitSlot.Info.ValueFormat, res.InstantFruitSlot.Info.Language);
                Settings.Model.Set("VideoUrl", res.InstantFruitSlot.Info.BannerUrl);
                UpdateFlagLogo(res.InstantFruitSlot.Info.DisableLogo);
                UpdateClientFlags(res.InstantFruitSlot.Info.Flags.ToList());
                // The bet is stored as an int under BetCost, the key BetTooltip reads.
                Settings.Model.Set("BetCost", (int)res.InstantFruitSlot.Info.Bet);
            }
            if (res.InstantFruitSlot.States != null)
            {
                // States is replaced only when the reply carries it, so a reply without states
                // keeps the previous list.
                Settings.Model.Set("States", res.InstantFruitSlot.States);
            }
        }
    }
    
    public class GameClientDoubleModule : AGameClientModule
    {
        public GameClientDoubleModule(DynamicModel model) :
            base(model)
        {
        }

        public override void OnResponseHandler(PClientResponse res)
        {
            _ = res.Double;
        }
    }
}
