/*
 * Wraps a game TCP connection for one token and publishes server data for the player states. Every
 * outgoing request is stamped with cached auth, connection and player-count data. Game requests
 * also turn non-Ok pilot statuses into GameTcpException errors. Each response, reply or pushed
 * message, is written into Model under TokenString-prefixed keys: the latest game state, per-place
 * balances and per-place current bets. The states read these keys back on their refresh loops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Coffee.UIExtensions;
using Google.Protobuf;
using log4net;
using org.ElvoMex.Common.Internal.Proto.Game;
using org.ElvoMex.Core.FiniteStateMachine;
using org.ElvoMex.Core.Path;
using static org.ElvoMex.Core.Settings;
using org.ElvoMex.Core.Utils.Log;
using org.ElvoMex.Internal.Transports;
using org.ElvoMex.Tools;
using org.ElvoMex.Tools.Internal;
using SolreTec.Common.Internal.Client;
using SolreTec.RocketGame.Test.Db;
using ZalmeNo.Internal.Proto.Stellar;
using UniRx;
using UnityEngine;
using Observable = UniRx.Observable;
using PPilotGameRequest = ZalmeNo.Internal.Proto.Stellar.PPilotGameRequest;

namespace SolreTec.RocketGame.Test.TestFsmPlayer
{
    public class TestRocketGameClient
    {
        public ILog Logger = LogManager.GetLogger("TEST");

        /// <summary>
        /// Created and configured in the constructor. The native transport is used only when the
        /// settings ask for it.
        /// </summary>
        public GameTcpClient Client;

        public ByteString Token;
        /// <summary>
        /// Prefix of every Model key this client writes. The states use it to find this client's
        /// data.
        /// </summary>
        public string TokenString;
        public int AccountId;

        /// <summary>
        /// Holds a single random 16-byte value made from a GUID, which is added to the cached auth.
        /// </summary>
        private List<ByteString> _macs;
        public Action<PClientResponse> OnReceiveCallback;

        /// <summary>
        /// Built once and reused by every request, so all requests carry the same objects.
        /// </summary>
        private PConnection _connectionCache;
        private PAuth _authCache;
        private PPlayersCount _playersCountCache;

        public TestRocketGameClient(ByteString token, int accountId)
        {
          AccountId = accountId;

            Client = new GameTcpClient();
            if (TestCfg.Settings.NativeTransport)
            {
                Client.Init(new TcpConfig { Host = TestCfg.Settings.Host, Port = TestCfg.Settings.Port }, Logger,
                    new NativeTcpTransport());
            }
            else
            {
                Client.Init(new TcpConfig { Host = TestCfg.Settings.Host, Port = TestCfg.Settings.Port }, Logger);
            }
            
            // Pushed messages go through the same handler as replies, then on to the optional
            // callback.
            Client.OnReceive = ResponseHandle;


            Token = token;
            TokenString = KeyGenUtils.ToKeyString(token);
            _macs = new List<ByteString>() { ByteString.CopyFrom(Guid.NewGuid().ToByteArray()) };


            // --- CACHE ---
            _authCache = GetDefaultAuth();
            _authCache.MacAddresses.AddRange(_macs);
            _connectionCache = GetConnection();
            // Reports 8 players. The response handler also writes bets for places 1 through 8.
            _playersCountCache = new PPlayersCount() { PlayerCount = 8 };
        }
        
        public void Update()
        {
            // Advances the TCP client by Unity's last frame time.
            Client.Update(Time.deltaTime);
        }

        public IObservable<PClientResponse> Request(PClientRequest request)
        {
            // The fields set below overwrite any values the caller put on the request.
            request ??= new PClientRequest();
            request.Trx = request.Trx.CheckAndGetTrx();
            request.Token = Token;
            request.Auth = _authCache;
            request.Module = PModule.PGamesPilot;
            request.Connection = _connectionCache;
            request.PlayersCount = _playersCountCache;

            return Client.ObservableSend(request);
        }

        public IObservable<PClientResponse> Request(PPilotGameRequest requestRocket, PClientRequest request = null, bool addConnection = true)
        {
            // Throws synchronously instead of returning a failing observable, so callers must
            // check the connection first.
            if (!Client.IsConnected())
            {
                throw new TcpException(ETcpExceptionType.Connect, "Not Connected");
            }

            if (requestRocket == null)
            {
                throw new TcpException(ETcpExceptionType.RequestIsNull, "PilotGameRequest Request is null");
            }

            request ??= new PClientRequest();

            request.Pilot = requestRocket;
            
            requestRocket.Trx = requestRocket.Trx.CheckAndGetTrx();
            // The outer request takes the game request's transaction id, so both carry the same
            // id.
            request.Trx = requestRocket.Trx;
            requestRocket.Token = Token;

            // The chain checks the status, updates Model, then delivers the reply on Unity's main
            // thread.
            return Request(request)
                .Select(res =>
                {
                    // Throwing inside Select sends the error to the subscriber's onError, where
                    // the states switch on the status.
                    if (res.Pilot != null && res.Pilot.Status != PPilotStatus.Ok)
                    {
                        throw new GameTcpException<PPilotStatus>(res.Pilot.Status, res.Pilot.StatusDescription);
                    }

                    // Model is updated before the reply is emitted, so subscribers read fresh
                    // Balance, ServerBet and State.
                    OnResponseHandler(res);

                    return res;
                })
                .ObserveOnMainThread();
        }

        /// Создает PAuth с дефолтными полями и без MacAddresses
        public PAuth GetDefaultAuth()
        {
            return new PAuth()
            {
                Version = "1.999",
                ScreenSize = new PVector2()
                {
                    X = 1920,
                    Y = 1080,
                },
                Os = POS.PPilotOsWindows,
                ClientId = PClient.Pilot,
            };
        }

        private PConnection GetConnection()
        {
            // Subscribe-type connection for the pilot module, sent with every request.
            PConnection connection = new PConnection
            {
                Type = PRequestType.Subscribe,
                Modules = { PModule.PGamesPilot },
            };
            return connection;
        }

        public void ResponseHandle(PClientResponse clientResponse)
        {
            OnResponseHandler(clientResponse);
            OnReceiveCallback?.Invoke(clientResponse);
        }

        private void OnResponseHandler(PClientResponse res)
        {
            if (res.Pilot == null)
            {
                return;
            }

            if (res.Pilot.State != null)
            {
                var serverState = res.Pilot.State;
                // Out-of-order states are dropped. With a stored CurrentTime of 1500, a state at
                // 1400 is ignored and one at 1500 or later replaces it.
                if (IsNewState(serverState))
                {
                    Model.Set(TokenString + "State", serverState);
                }
            }

            foreach (var balance in res.Balances)
            {
                // Balances are keyed by place, matching the key SRocketTestBase.Balance reads.
                Model.Set($"{TokenString}Balance{balance.Place}", balance.Value);
            }

            // Expired responses leave the current bets untouched.
            if (!res.IsExpired && res.Pilot.CurrentBets != null)
            {
                // Every place from 1 to 8 is rewritten. A place missing from the list gets null,
                // which is how a state sees its bet disappear.
                for (int i = 1; i < 9; i++)
                {
                    Model.Set($"{TokenString}ServerBet{i}", res.Pilot.CurrentBets.Bets.FirstOrDefault(b => b.Place == i));
                }

                foreach (var bet in res.Pilot.CurrentBets.Bets)
                {
                    // A bet with StateId 0 is logged and counted on the player stored for that
                    // place, if there is one.
                    if (bet.StateId == 0)
                    {
                        CriticalLog($"NOT FOUND STATE ID: {res}");
                        Model.Get<TestServerPlayer>($"{TokenString}Player{bet.Place}")?.Data.Statistic
                            .AddStat(EPlayerStatsType.BetInCurrentBetsWithoutStateId);
                    }
                }
            }
        }

        void CriticalLog(string msg)
        {
            FileLogger.Critical(GetLogMsg(msg));
        }

        public string GetLogMsg(string msg)
        {
            return $"[Acc={AccountId}][Tok={TokenString}][msg={msg}]";
        }

        private bool IsNewState(PPilotState stateNew)
        {
            PPilotState stateOld;

            try
            {
                // Any exception from the lookup counts as no prior state, so the new state is
                // stored.
                stateOld = Model.Get<PPilotState>(TokenString + "State", stateNew);
            }
            catch (Exception)
            {
                return true;
            }

            if (stateOld == null)
            {
                return true;
            }

            // Equal times count as new, so a repeated state is stored again.
            return stateNew.CurrentTime >= stateOld.CurrentTime;
        }
    }
}
