/*
 * Base for game pollers. Each poll sends the subclass's Request, copies any balances into
 * per-place model fields and hands the whole response to ApplyResponse. Balances also arrive
 * through the "OnUpdateBalance" binding. PingHandle turns ping timestamps into a running average.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Google.Protobuf.Collections;
using org.ElvoMex.Core;
using ZalmeNo.Internal.Proto.Stellar;
using UniRx;

namespace SolreTec.Common
{
    // Polls the game every second and keeps the places' balances and the ping up to date.
    public abstract class GameUpdater : Binder
    {
        private readonly List<double> _pings = new List<double>();

        protected GameUpdater()
        {
            AddLoop(Poll, 1f, 1f);
        }

        protected int Ping { get; private set; }

        public abstract IObservable<PClientResponse> Request();

        public abstract void ApplyResponse(PClientResponse res);

        protected override void BindOnStart()
        {
            base.BindOnStart();
            AutoBind<RepeatedField<PBalance>>("OnUpdateBalance", UpdateBalance);
        }

        protected void PingHandle(long pingFileTime)
        {
            // The timestamp is a Windows file time read as local time, so the difference is the
            // round trip in milliseconds. Keeping at most 10 samples makes Ping the mean of the
            // last ten; for example, 40, 60 and 80 ms give 60.
            _pings.Add((DateTime.Now - DateTime.FromFileTime(pingFileTime)).TotalMilliseconds);
            if (_pings.Count > 10)
            {
                _pings.RemoveAt(0);
            }

            Ping = (int)_pings.Average();
        }

        private void Poll()
        {
            Request().Subscribe(res =>
            {
                // Expired responses and responses without balances leave the balance fields
                // unchanged but still reach ApplyResponse.
                if (res.Balances.Count > 0 && !res.IsExpired)
                {
                    UpdateBalance(res.Balances);
                }

                ApplyResponse(res);
            }, e => Log.Warn(e));
        }

        private void UpdateBalance(RepeatedField<PBalance> balances)
        {
            foreach (var balance in balances)
            {
                Model.Set($"P{balance.Place}Currency", balance.Currency);
                Model.Set($"P{balance.Place}BalanceReal", (long)balance.Value);
                // Place 3 writes P3Currency, P3BalanceReal and P3Balance. The shown balance is the
                // real value plus the place's offset, so real 1000 with offset -200 shows 800.
                Model.Set($"P{balance.Place}Balance", (long)balance.Value + Model.GetLong($"P{balance.Place}BalanceOffset"));
            }
        }
    }
}
