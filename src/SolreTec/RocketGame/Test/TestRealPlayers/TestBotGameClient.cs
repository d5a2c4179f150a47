/*
 * Connects one test bot to the game server over TCP and prepares its outgoing requests. Request
 * fills in missing auth, token and transaction. Unless told otherwise it adds a Pilot-module
 * subscription, then attaches this instance's MAC list and the global referrer, logs the request
 * and sends it. The returned observable logs the reply, turns connection failures and error
 * statuses into exceptions, and records bets reported with state id 0. Messages from the TCP
 * client's OnReceive callback are logged and handed to the handler on Unity's main thread.
 * UpdateThis pumps the TCP client with the frame delta time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolreTec.Common.Internal.Client;
using Google.Protobuf;
using ZalmeNo.Internal.Proto.Stellar;
using UniRx;
using org.ElvoMex.Core;
using static org.ElvoMex.Core.Settings;
using org.ElvoMex.Log.Packages;
using org.ElvoMex.Tools;
using org.ElvoMex.Tools.Internal;
using SolreTec.Common.SystemSrc;
using UnityEngine;

namespace SolreTec.RocketGame.Test.TestRealPlayers
{
    public class TestBotGameClient : IGameClientMainRequester
    {
        private ITcpClient<PClientRequest, PClientResponse> _gameTcpClient;
        private readonly IGameClientHandler _clientHandler;
        /// <summary>
        /// A single random 16-byte value from a new Guid, fixed for the lifetime of this instance,
        /// is sent as the MAC address list on connection requests.
        /// </summary>
        private List<ByteString> _macs;
        private FastLogger _logger;
        public ByteString Token { get; private set; }
        public string TokenHex { get; }
        public int AccountId { get; }
        
        public bool Connected => _gameTcpClient?.IsConnected() ?? false;

        private log4net.ILog _log = log4net.LogManager.GetLogger("Internal");
        
        /// <summary>
        /// These values are passed unchanged into TcpConfig at construction.
        /// </summary>
        private const bool compression = true;
        private const int compressionFromSize = 1000;
        
        /// <summary>
        /// This class only appends to the list; bets are matched by Id, so a bet reported again is
        /// not added twice.
        /// </summary>
        public List<PPilotBet> BetsWithoutStateId = new List<PPilotBet>();
        public TestBotGameClient(int accId, ByteString token, IGameClientHandler clientHandler, FastLogger logger)
        {
            AccountId = accId;
            Token = token;
            TokenHex = KeyGenUtils.ToKeyString(Token);
            _logger = logger;
            _clientHandler = clientHandler;
            _macs = new List<ByteString> {ByteString.CopyFrom(Guid.NewGuid().ToByteArray())};

            _gameTcpClient = new GameTcpClient();
            // Messages arriving through this callback, rather than as replies to ObservableSend,
            // are logged with the tag RESPONSE_NO_TRX.
            _gameTcpClient.OnReceive = OnResponseToMainThreading;
            _gameTcpClient.Init(new TcpConfig()
            {
                Compression = compression,
                CompressionFromSize = compressionFromSize,
                Host = TestCfg.Settings.Host,
                Port = TestCfg.Settings.Port,
            }, _log);
        }

        public void UpdateThis()
        {
            _gameTcpClient?.Update(Time.deltaTime);
        }

        public void Reconnect()
        {
            _gameTcpClient?.Reconnect();
        }
        
        /// <summary>
        /// With TestBotDevice's wiring the handler is the RocketGameClient, so reconnect and pin
        /// requests go through it.
        /// </summary>
        public IObservable<PClientResponse> RequestReconnect()
        {
            return _clientHandler.RequestReconnect();
        }
        
        public IObservable<PClientResponse> RequestPin()
        {
            return _clientHandler.RequestPin();
        }
        
        /// <summary>
        /// Order matters here. Metadata runs first so that req.Auth exists before MACs are written
        /// into it. The connection is set before InsertMacAddresses because MACs are added only
        /// when Connection is non-null. With addConnection false and no caller-set Connection, no
        /// MACs are sent.
        /// </summary>
        public IObservable<PClientResponse> Request(PClientRequest req, ByteString trx = null, bool addConnection = true)
        {
            req = InsertMetaDataToRequest(req, trx);
            
            if (addConnection)
            {
                // ??= keeps a Connection the caller already set and only supplies the default
                // subscription when none exists.
                req.Connection ??= new PConnection
                {
                    Type = PRequestType.Subscribe,
                    Modules = { PModule.PGamesPilot }
                };
            }

            InsertMacAddresses(req);
            InsertReferrer(req);
            
            _logger.Info(AccountId, TokenHex, (int)req.PlaceId, "REQUEST", 0,  req.ToString());
            
            return _gameTcpClient.ObservableSend(req)
                .Select(res =>
                {
                    _logger.Info(AccountId, TokenHex, (int)res.PlaceId, "RESPONSE", 0, res.ToString());
                    // A failed connection result is checked before the status, so it raises
                    // ConnectionException even if the status also reports errors.
                    if (res.Connection != null && res.Connection.Result != PResult.Success)
                    {
                        Log.Error("Connection problem: " + res.Connection.Result);
                        throw new ConnectionException(res.Connection.Result);
                    }
                    if (res.Status == PStatus.AnyErrors)
                    {
                        throw new GameTcpException<PStatus>(res.Status, res.StatusDescription);
                    }
                    if (res.Pilot != null && res.Pilot.CurrentBets != null)
                    {
                        // Only bets with StateId 0 whose Id is not already stored are added.
                        var betsWithoutStateId = res.Pilot.CurrentBets.Bets.Where(b => b.StateId ==0 && BetsWithoutStateId.All(bet => b.Id != bet.Id));
                        BetsWithoutStateId.AddRange(betsWithoutStateId);
                    }
                    return res;
                });
        }

        public ByteString GetToken()
        {
            return Token;
        }

        /// <summary>
        /// A null request is replaced by a new one. An empty or missing token falls back to this
        /// instance's Token, and an empty trx is filled from InternalUtils.CheckAndGetTrx.
        /// </summary>
        private PClientRequest InsertMetaDataToRequest(PClientRequest request = null, ByteString trx = null)
        {
            request ??= new PClientRequest();
            request.Auth ??= GetDefaultAuth();
            if (request.Token == null || request.Token.Length == 0) request.Token = Token;
            if (request.Trx == null || request.Trx.Length == 0) request.Trx = InternalUtils.CheckAndGetTrx(trx);
            return request;
        }


        private void OnResponseToMainThreading(PClientResponse res)
        {
            _logger.Info(AccountId, TokenHex, (int)res.PlaceId, "RESPONSE_NO_TRX", 0,  res.ToString());
            // Observable.Start moves the work off the receiving thread, and ObserveOnMainThread
            // brings it back to Unity's main thread before the handler touches the model.
            Observable.Start(() => res).ObserveOnMainThread()
                .Subscribe(response =>
                {
                    _clientHandler?.ResponseHandle(response);
                });
        }
        
        public PAuth GetDefaultAuth()
        {
            var auth = new PAuth
            {
                Version = org.ElvoMex.Core.Cfg.Version,
                ScreenSize = GetScreenSize(),
                Os = GetOS(),
            };
            PClient client;
            // Each known game type maps to its matching PClient value; any other type becomes
            // PClient.Unknown.
            switch (org.ElvoMex.Core.Cfg.GameCfg.GameType)
            {
                case EGameType.Unknown:
                    client = PClient.Unknown;
                    break;
                case EGameType.Rocket:
                    client = PClient.Pilot;
                    break;
                case EGameType.FruitsSlot:
                    client = PClient.FruitSlots;
                    break;
                case EGameType.MiniApps:
                    client = PClient.MiniGames;
                    break;
                case EGameType.Mobile:
                    client = PClient.Mobile;
                    break;
                case EGameType.Football:
                    client = PClient.Football;
                    break;
                
                default:
                    client = PClient.Unknown;
                    break;
            }
            
            auth.ClientId = client;
            return auth;
        }

        public void Dispose()
        {
            _gameTcpClient.Dispose();
        }


        private PVector2 GetScreenSize()
        {
            // The size is that of the running Unity screen.
            return new PVector2 {X = Screen.width, Y = Screen.height};
        }

        private POS GetOS()
        {
            // Undefined, N200 and any unmatched system type all report an unspecified OS.
            switch (SystemUtils.GetSystemType())
            {
                case ESystemType.N200:
                    return POS.PPilotOsUnspecified;
                case ESystemType.Undefined:
                    return POS.PPilotOsUnspecified;
                case ESystemType.Win:
                    return POS.PPilotOsWindows;
                case ESystemType.Lin:
                    return POS.PPilotOsLinux;
                case ESystemType.Mac:
                    return POS.PPilotOsMac;
                default:
                    return POS.PPilotOsUnspecified;
            }
        }

        private void InsertMacAddresses(PClientRequest req)
        {
            // MACs are appended to the request's existing Auth, which InsertMetaDataToRequest has
            // already ensured is non-null.
            if (req.Connection != null)
                req.Auth.MacAddresses.AddRange(_macs);
        }

        private void InsertReferrer(PClientRequest req)
        {
            // A Referrer of 0 counts as unset and is filled from GlobalModel's "ReferrerId", which
            // stays 0 if that key is absent.
            if (req.Referrer == 0)
                req.Referrer = GlobalModel.GetLong("ReferrerId", 0);
        }

    }
}
