/*
 * Base for game client modules that copy server response data into a shared DynamicModel and into
 * global settings. OnResponseHandler is the common entry: it applies the response's balances and
 * then forwards its game event. Derived modules call the other helpers for info, jackpots, flags
 * and referrer data. Balance handling keeps a per-place offset in the model, so a negative server
 * balance can be lifted to zero and the lift carried into later updates.
 */
using System.Collections.Generic;
using org.ElvoMex.Core.Model;
using static org.ElvoMex.Core.Settings;
using SolreTec.Common.SystemSrc;
using ZalmeNo.Internal.Proto.Stellar;
using System;

namespace SolreTec.Common.Internal.Client
{
    public abstract class AGameClientModule
    {
        public DynamicModel Model { get; set; }

        protected log4net.ILog Log = log4net.LogManager.GetLogger("GAME");

        protected AGameClientModule(DynamicModel model)
        {
            Model = model;
        }

        public virtual void OnResponseHandler(PClientResponse res)
        {
            UpdateBalance(res.Balances);
            UpdateEvents(res.Event);
        }

        /// <summary>
        /// UpdateRtp writes only the display name, so "RTP" still holds the previous value when it
        /// is read next. A restart event fires only when both old and new values are non-empty and
        /// differ. Setting "RTP" before the read would stop the restart from ever firing.
        /// </summary>
        protected virtual void UpdateInfo(string rtp, string valueFormat, string lang)
        {
            UpdateRtp(rtp);
            var prevRtp = Model.GetString("RTP");
            if(!string.IsNullOrEmpty(prevRtp) && !string.IsNullOrEmpty(rtp) && prevRtp != rtp)
                Model.EventManager.Invoke("OnGameEvent", new PGameEvent()
                {
                    Restart = new PGameEventRestart(),
                });
            Model.Set("RTP", rtp);
            Model.Set("ValueFormat",valueFormat);
            
            GameUtils.UpdateLang(lang);
        }

        protected void UpdateRtp(string stateName)
        {
            if (!string.IsNullOrEmpty(stateName))
            {
                org.ElvoMex.Core.Settings.Model.Set("Name",GameUtils.FirstCharToUpper(stateName));
                GlobalModel.Set("Name",GameUtils.FirstCharToUpper(stateName));
            }
        }

        protected void UpdateJackpot(List<PEventJackpot> jps)
        {
            Model?.Set("Jackpots", jps);
        }
        
        /// <summary>
        /// With no config yet, the data is created with the flag. With existing data, it is written
        /// and saved only when the value changes.
        /// </summary>
        protected void UpdateFlagLogo(bool disableLogo)
        {
            // if flag updates then update the config independently
            if (StellarConfig.Instance.StellarConfigData == null)
            {
                StellarConfig.Instance.CreateData(new StellarConfigData()
                {
                    DisableLogoFlag = disableLogo,
                });
            }
            else if (StellarConfig.Instance.StellarConfigData.DisableLogoFlag != disableLogo)
            {
                StellarConfig.Instance.StellarConfigData.DisableLogoFlag = disableLogo;
                StellarConfig.Instance.Save();
            }
        }
        
        /// <summary>
        /// Makes sure config data exists before UpdateFlags is called on it.
        /// </summary>
        protected void UpdateClientFlags(List<PClientFlag> flags)
        {
            // if flag updates then update the config independently
            if (StellarConfig.Instance.StellarConfigData == null)
            {
                StellarConfig.Instance.CreateData(new StellarConfigData());
            }
            
            StellarConfig.Instance.UpdateFlags(flags);
        }
        
        protected void UpdateReferrer(ulong referrerId)
        {
            // The unchecked cast makes ids above long.MaxValue negative.
            GlobalModel.Set("ReferrerId",(long)referrerId);
        }

        /// <summary>
        /// Each place's balance is stored as the server value plus a stored offset. Example: value
        /// -30 with offset 0 gives -30. Unless WinOffset is blocked for that place, the offset
        /// becomes 30, OnP{place}WinOffset fires with 30, and the shown balance is 0. Later values
        /// keep the +30. An exception on one entry is logged and the loop goes on to the next
        /// place.
        /// </summary>
        protected void UpdateBalance(Google.Protobuf.Collections.RepeatedField<PBalance> balances)
        {
            foreach (var b in balances)
                try
                {
                    Model.Set($"P{b.Place}Currency", b.Currency);
                    Model.SilentSet($"P{b.Place}BalanceReal", (long)b.Value);
                    var offset = Model.GetLong($"P{b.Place}BalanceOffset", 0);
                    var winLayer = (long)b.Value + offset;
                    if (winLayer < 0 && !Model.GetBool($"P{b.Place}WinOffsetBlock"))
                    {
                        Model.Set($"P{b.Place}BalanceOffset", offset - winLayer);
                        Model.EventManager.Invoke($"OnP{b.Place}WinOffset", Math.Abs(winLayer));
                    }

                    Model.Set($"P{b.Place}Balance", (long)b.Value + Model.GetLong($"P{b.Place}BalanceOffset"));
                }
                catch(Exception e)
                {
                    Log.Error($"Balance Update Error [{e}, {e.StackTrace}] for {b}");
                }
        }

        /// <summary>
        /// A null event is ignored. Every non-null event is forwarded, but events carrying TakeBet
        /// are not logged.
        /// </summary>
        protected void UpdateEvents(PGameEvent gameEvent)
        {
            if (gameEvent == null) return;
            if(gameEvent.TakeBet == null) Log.Info($"<color=green>OnEventGame:</color> {gameEvent}");
            Model.EventManager.Invoke("OnGameEvent", gameEvent);
        }

    }
}
