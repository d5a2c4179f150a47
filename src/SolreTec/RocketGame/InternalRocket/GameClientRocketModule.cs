/*
 * Copies decoded server responses into the shared dynamic model that the rest of the game reads.
 * OnResponseHandler stamps the receive time and forwards top-level events. For the pilot section
 * it calls CheckState, which compares the incoming state's CurrentTime with the stored one; an
 * older state is swapped for the stored one and the rest of the pilot section is skipped. When the
 * state is not older, it writes info, bets, jackpots, the state and a repacked community jackpot
 * event through the base class's update helpers. Exceptions are logged, not rethrown, so any
 * writes made before the failure stay in the model.
 */
using org.ElvoMex.Tools.Lists;
using SolreTec.Common.Internal.Client;
using ZalmeNo.Internal.Proto.Stellar;
using System;
using System.Linq;
using UnityEngine;

namespace SolreTec.RocketGame.InternalRocket
{
public class GameClientRocketModule : AGameClientModule
    {
        int _stateWithErrorSame;

        public GameClientRocketModule(org.ElvoMex.Core.Model.DynamicModel model) : base(model) { }

        public override void OnResponseHandler(PClientResponse res)
        {
            try
            {
                Model.Set("LastSuccessResponseTime", DateTime.Now);

                // Top-level events are forwarded only when they carry no community jackpots;
                // community jackpot data is taken from res.Pilot.Event further down instead.
                if (res.Event != null && res.Event.CommunityJackpots == null)
                    UpdateEvents(res.Event);

                if (res.Pilot != null)
                {
                    // Defaults to true, so a pilot section with no state still has its info, bets
                    // and jackpots applied.
                    bool isNewPilotState = true;
                    if (res.Pilot.State != null)
                    {
                        isNewPilotState = CheckState(res.Pilot.State);
                        // A stale state is replaced on the response object itself by the stored
                        // one, so callers that read res after this handler see the newer state.
                        if (!isNewPilotState)
                            res.Pilot.State = Model?.Get<PPilotState>("State", res.Pilot.State) ?? res.Pilot.State;
                    }

                    if (isNewPilotState)
                    {
                        if (res.Pilot.Info != null)
                        {
                            Model.Set("VideoUrl", res.Pilot.Info.BannerUrl);
                            Model.Set("BetDefault", (int) res.Pilot.Info.DefaultBet);
                            UpdateInfo(res.Pilot.Info.StateName, res.Pilot.Info.ValueFormat, res.Pilot.Info.Language);
                            UpdateFlagLogo(res.Pilot.Info.DisableLogo);
                            UpdateClientFlags(res.Pilot.Info.Flags.ToList());
                            UpdateReferrer(res.Pilot.Info.Referrer);
                            UpdateSkin(res.Pilot.Info.CustomSkin);
                            UpdateHomePlayFlags(res.Pilot.Info.IsLightBlockHomePlay, res.Pilot.Info.IsHardBlockHomePlay);
                        }

                        // Bets from an expired response are not stored.
                        if (!res.IsExpired && res.Pilot.CurrentBets != null)
                            Model.Set("PilotPlayerBets", res.Pilot.CurrentBets.Bets.ToList());

                        if (res.Pilot.Jackpots != null)
                            UpdateJackpot(res.Pilot.Jackpots.Jackpots.ToList());

                        if (res.Pilot.State != null)
                            UpdateState(res.Pilot.State);

                        if (res.Pilot.Event != null && res.Pilot.Event.CommunityJackpot != null)
                        {
                            // Wraps the single pilot community jackpot in a PGameEvent, so both
                            // event sources go through the same UpdateEvents path.
                            var gameEvent = new PGameEvent { CommunityJackpots = new PGameEventCommunityJackpots { Currency = res.Pilot.Event.CommunityJackpot.Currency, TotalWin = res.Pilot.Event.CommunityJackpot.TotalWin } };
                            gameEvent.CommunityJackpots.Jackpots.Add(res.Pilot.Event.CommunityJackpot.Jackpots);
                            UpdateEvents(gameEvent);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error($"Response Handle Error: {e}, stackTrace: {e.StackTrace}");
            }
        }

        private void UpdateHomePlayFlags(bool isLightBlockHomePlay, bool isHardBlockHomePlay)
        {
            org.ElvoMex.Core.Settings.GlobalModel.Set("IsLightBlockHomePlay", isLightBlockHomePlay);
            org.ElvoMex.Core.Settings.GlobalModel.Set("IsHardBlockHomePlay", isHardBlockHomePlay);
        }

        private void UpdateSkin(PPilotCustomSkin infoCustomSkin)
        {
            Model.Set("RocketCustomSkin", infoCustomSkin);
        }

        private void UpdateState(PPilotState stateNew)
        {
            // A zero or negative interval keeps the previous TickTime, but the state is still
            // stored.
            if (stateNew.TickInterval > 0)
                Model.Set("TickTime", (long)stateNew.TickInterval);

            Model?.Set("State", stateNew);
        }

        private bool CheckState(PPilotState stateNew)
        {
            try
            {
                // The new state is passed as the default, so when nothing is stored yet stateOld
                // is stateNew and the comparison is equal. Example: stored time 1000 and new time
                // 999 gives false; new time 1000 gives true.
                var stateOld = Model?.Get<PPilotState>("State", stateNew);
                return stateOld == null || stateNew.CurrentTime >= stateOld.CurrentTime; // вернет true если обновление пришло новое или обновлениев приходят тогоже времени, иначе false
            }
            catch (Exception e)
            {
                return true;
            }
        }
    }
}
