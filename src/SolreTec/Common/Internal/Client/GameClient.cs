/*
 * Keeps one persistent client that stamps outgoing protobuf requests, sends them to the game
 * server and delivers responses to a handler on Unity's main thread. On awake the first instance
 * claims the singleton slot and checks the saved network adapters, which can reset the device key.
 * It then sets the device token, publishes it to the models, and creates either a local in-process
 * transport or a network transport, depending on "LocalServerEnable". Request fills in auth,
 * token, transaction id, a default subscription, MAC addresses and referrer before sending, and
 * turns failures into exceptions. A failed connection result is left for the next frame's update,
 * which switches to the "Disconnect" scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Google.Protobuf;
using log4net;
using SolreTec.Common.Internal.LocalServer;
using SolreTec.Common.SystemSrc;
using ZalmeNo.Internal.Proto.Stellar;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;

using static org.ElvoMex.Core.Settings;
using org.ElvoMex.Core.Internal;
using org.ElvoMex.Tools;
using org.ElvoMex.Tools.Internal;
using org.ElvoMex.Tools.Utils;
using org.ElvoMex.Core;

namespace SolreTec.Common.Internal.Client
{
    public partial class GameClient : Binder, IGameClientMainRequester
    {
        /// <summary>
        /// Set by the first instance to awake and cleared when that instance is destroyed; any
        /// later instance destroys its own game object instead.
        /// </summary>
        public static GameClient Instance { get; private set; }

        [SerializeField] private EGameType _gameType;
        [SerializeField] private UrlType urlType;
        [SerializeField] private bool disableDebug;
        [SerializeField] private bool _enableDebugLogicServer;
        /// <summary>
        /// The compression settings reach only the network transport's TcpConfig; the local
        /// transport is initialised with a default TcpConfig.
        /// </summary>
        [SerializeField] private bool compression = true;
        [SerializeField] private int compressionFromSize = 1000;
        [Header("Подставить токен")]
        [SerializeField] private string _tokenHex;
        private ITcpClient<PClientRequest, PClientResponse> _gameTcpClient;
        public ByteString Token { get; private set; }
        public string TokenHex => Token.ToKeyString();
        /// <summary>
        /// Reports false while a server pinger exists, even if the transport itself says it is
        /// connected.
        /// </summary>
        public bool Connected => _serverPinger == null && _gameTcpClient?.IsConnected() == true;
        public UrlType URLType => urlType;

        /// <summary>
        /// Looked up in GlobalModel on every access, so a handler registered after awake is still
        /// found; the response path allows it to be null.
        /// </summary>
        private IGameClientHandler _clientHandler => GlobalModel.Get<IGameClientHandler>("GameClientHandler");

        private ILog _log = LogManager.GetLogger("Internal");
        /// <summary>
        /// Handoff between the response pipeline in Request, which writes a failed connection here,
        /// and UpdateThis, which acts on it during the frame update.
        /// </summary>
        private PConnection _resultConnection;
        private MacAddressChecker _macAddressChecker;
        private ServerPinger _serverPinger;
        private ServerAddressData _currentDataConnection;

        /// <summary>
        /// Registers the lifecycle callbacks with the Binder base; Ping is added as a loop with an
        /// argument of 1.
        /// </summary>
        public GameClient()
        {
            AddAwake(AwakeThis);
            AddUpdate(UpdateThis);
            AddDestroy(DestroyThis);
            AddLoop(Ping, 1);
        }

        private void AwakeThis()
        {
            if (Instance == null)
            {
                Instance = this;
                DontDestroyOnLoad(this);
                Cfg.ForceDebugDisable = disableDebug;
                
                _log = LogManager.GetLogger("Internal");
                // Must run before UpdateToken: a MAC mismatch removes the stored device key, so
                // GetOrGenerateDeviceKey then returns a fresh one.
                InitMacAddressChecker();
                InitGame();
                if (!string.IsNullOrEmpty(_tokenHex))
                {
                    // The inspector token is used as given, and UpdateToken(true) skips loading so
                    // the stored key does not replace it.
                    Token = ByteString.CopyFrom(_tokenHex.StringToByteArray());
                    UpdateToken(true);
                }
                else
                {
                    UpdateToken();
                }
                // Stored before CreateTcpClient, which reads this flag to choose between the local
                // and the network transport.
                GlobalModel.Set("LocalServerEnable", _enableDebugLogicServer);
                GlobalModel.EventManager.Bind("OnLocalServerEnableChanged", Reconnect);
                CreateTcpClient();
            }
            else
            {
                Destroy(gameObject);
            }
        }
        

        /// <summary>
        /// With ignoreLoad false the token comes from the stored or newly generated device key; in
        /// both cases the hex copy and the published model values are refreshed.
        /// </summary>
        public void UpdateToken(bool ignoreLoad = false)
        {
            if (!ignoreLoad)
            {
                Token = ByteString.CopyFrom(KeyUtils.GetOrGenerateDeviceKey());
            }

            _tokenHex = Token.ToKeyString();
            Log.Info("Device key = [" + _tokenHex+"] ["+Cfg.GetCorrectVersion()+"]");
            UpdateTokenInfo();
        }

        /// <summary>
        /// Writes each value to both Model and GlobalModel: the device key in upper case, the token
        /// unchanged, and the QR text as "uuid: " followed by the hex.
        /// </summary>
        private void UpdateTokenInfo()
        {
            Model.Set("TokenDeviceKey", TokenHex.ToUpper());
            GlobalModel.Set("TokenDeviceKey", TokenHex.ToUpper());
            
            Model.Set("Token", TokenHex);
            GlobalModel.Set("Token", TokenHex);
            
            Model.Set("QR", "uuid: " + TokenHex);
            GlobalModel.Set("QR", "uuid: " + TokenHex);
        }


        private void UpdateThis()
        {
            // Pumps the transport once per frame with the frame's delta time.
            _gameTcpClient?.Update(Time.deltaTime);
            if (_resultConnection != null)
            {
                if (_resultConnection.Result != PResult.Success)
                {
                    // The scene check stops OnDisconnect from firing again and the scene from
                    // reloading while "Disconnect" is already active.
                    if (SceneManager.GetActiveScene().name != "Disconnect")
                    {
                        GlobalModel.Invoke("OnDisconnect");
                        SceneLogger.ChangeScene("Disconnect");
                    }
                }

                // Cleared whatever the result, so each stored connection result is acted on only
                // once.
                _resultConnection = null;
            }
        }

        private void DestroyThis()
        {
            // Only the registered instance unbinds and disposes; duplicates destroyed in AwakeThis
            // skip this.
            if (Instance == this)
            {
                GlobalModel.EventManager.UnBind("OnLocalServerEnableChanged", Reconnect);
                
                _log.Debug("Destroy GameClient");
                _gameTcpClient.Dispose();
                Instance = null;
            }
        }

        public void Reconnect()
        {
            _gameTcpClient?.Reconnect();
        }

        public IObservable<PClientResponse> RequestReconnect()
        {
            return _clientHandler.RequestReconnect();
        }

        public IObservable<PClientResponse> RequestPin()
        {
            return _clientHandler.RequestPin();
        }

        /// <summary>
        /// Returns a cold pipeline over the transport: each response is logged, checked and passed
        /// on, and an exception thrown in Select reaches the subscriber as an error.
        /// </summary>
        public IObservable<PClientResponse> Request(PClientRequest req, ByteString trx = null,
            bool addConnection = true)
        {
            // Metadata must come first because InsertMacAddresses writes into req.Auth, which is
            // created here when missing.
            req = InsertMetaDataToRequest(req, trx);
            if (addConnection)
            {
                // A caller-supplied Connection is kept; with addConnection false and no
                // connection, InsertMacAddresses adds no addresses.
                req.Connection = req.Connection ?? new PConnection
                {
                    Type = PRequestType.Subscribe,
                    Modules = { PModule.PGamesPilot }
                };
            }
            InsertMacAddresses(req);
            InsertReferrer(req);

            return _gameTcpClient.ObservableSend(req)
                .Select(res =>
                {
                    LogResponse(res);
                    if (res.Connection != null && res.Connection.Result != PResult.Success)
                    {
                        Log.Error("Connection problem: " + res.Connection.Result);
                        // Kept for UpdateThis, so the scene change happens in the frame update
                        // rather than inside the response pipeline.
                        _resultConnection = res.Connection;
                        throw new ConnectionException(res.Connection.Result);
                    }

                    if (res.Status == PStatus.AnyErrors)
                    {
                        throw new GameTcpException<PStatus>(res.Status, res.StatusDescription);
                    }

                    return res;
                });
        }

        public ByteString GetToken()
        {
            return Token;
        }

        public PPlayersCount GetPlayerCount()
        {
            // Clamped to the limit: PlayersCount 12 with MaxPlayerCount 10 gives 10.
            return new PPlayersCount
            {
                PlayerCount = (uint)Math.Min(Model.GetInt("PlayersCount"), Model.GetInt("MaxPlayerCount"))
            };
        }
        
        
        private void InitMacAddressChecker()
        {
            _macAddressChecker = new MacAddressChecker();
            _macAddressChecker.Init();
            if (!_macAddressChecker.CheckAdapters())
            {
                KeyUtils.RemoveDeviceKey();
            }

            // Saved after the check, so this run's adapters become the baseline for the next
            // launch.
            _macAddressChecker.Save();
        }

        private void InitGame()
        {
            CommonUtils.CurrentSelectedGame = Cfg.GameCfg.GameType;
        }
        
        /// <summary>
        /// In local mode a new GameTcpClientLocal is built on every call and any pinger is dropped.
        /// Otherwise an existing network transport is kept, while any other transport, such as a
        /// local one, is disposed and replaced; it is then initialised with the last known address.
        /// </summary>
        private void CreateTcpClient()
        {
            if (GlobalModel.GetBool("LocalServerEnable"))
            {
                Log.Info("START DEMO PLAY");
                GlobalModel.Set("PingConnectingMessage", false);
                _gameTcpClient = new GameTcpClientLocal();
                _gameTcpClient.Init(new TcpConfig(), _log);
                _gameTcpClient.OnReceive = OnResponseToMainThreading;
                
                _serverPinger?.Dispose();
                _serverPinger = null;
                return;
            }

            if (!(_gameTcpClient is GameTcpClient))
            {
                _gameTcpClient?.Dispose();
                _gameTcpClient = new GameTcpClient();
                _gameTcpClient.OnReceive = OnResponseToMainThreading;
            }

            InitTcpClient(_currentDataConnection);
        }

        private void InitTcpClient(ServerAddressData connection)
        {
            // With no address yet, control passes to UpdatePings and nothing is initialised;
            // OnBestAddressSelected calls back here once it has an address.
            if (connection == null)
            {
                UpdatePings(true, false);
                return;
            }
            
            GlobalModel.Set("PingConnectingMessage", false);
            _log.Debug($"Init gameTcpClient {connection.Ip}:{connection.Port}");
            // Remembered so a later CreateTcpClient, for example after local mode is turned off,
            // reconnects to the same address.
            _currentDataConnection = connection;
            _gameTcpClient.Init(new TcpConfig
                {
                    Compression = compression,
                    CompressionFromSize = compressionFromSize,
                    Host = connection.Ip,
                    Port = connection.Port,
                }, _log);
        }
        
        /// <summary>
        /// Fills only missing fields: auth, a non-empty token and a non-empty transaction id
        /// supplied by the caller are kept.
        /// </summary>
        private PClientRequest InsertMetaDataToRequest(PClientRequest request = null, ByteString trx = null)
        {
            request ??= new PClientRequest();
            request.Auth ??= GetDefaultAuth();
            if (request.Token == null || request.Token.Length == 0)
            {
                request.Token = Token;
            }

            if (request.Trx == null || request.Trx.Length == 0)
            {
                request.Trx = InternalUtils.CheckAndGetTrx(trx);
            }

            return request;
        }

        /// <summary>
        /// Runs on the transport's receive path. The response is logged there, then re-emitted on
        /// the main thread, and the handler is skipped once the game object is gone.
        /// </summary>
        private void OnResponseToMainThreading(PClientResponse res)
        {
            LogResponse(res);
            Observable.Start(() => res)
                .ObserveOnMainThread()
                .Select(response =>
                {
                    if (gameObject == null)
                    {
                        throw new NullReferenceException("OnResponseToMainThreading gameobject is null");
                    }

                    return response;
                })
                .Subscribe(response => _clientHandler?.ResponseHandle(response));
        }

        private void Ping()
        {
            var connected = Connected;
        }

        public PAuth GetDefaultAuth()
        {
            var auth = new PAuth
            {
                Version = Cfg.Version,
                ScreenSize = GetScreenSize(),
                Os = GetOS()
            };
            
            // Game types without a mapping fall back to PClient.Unknown.
            auth.ClientId = Cfg.GameCfg.GameType switch
            {
                EGameType.Unknown => PClient.Unknown,
                EGameType.Rocket => PClient.Pilot,
                EGameType.FruitsSlot => PClient.FruitSlots,
                EGameType.MiniApps => PClient.MiniGames,
                EGameType.Mobile => PClient.Mobile,
                EGameType.Football => PClient.Football,
                _ => PClient.Unknown
            };

            return auth;
        }

        private PVector2 GetScreenSize()
        {
            return new PVector2
            {
                X = Screen.width,
                Y = Screen.height
            };
        }

        private POS GetOS()
        {
            // N200, Undefined and any unlisted system type all map to the unspecified OS.
            return SystemUtils.GetSystemType() switch
            {
                ESystemType.N200 => POS.PPilotOsUnspecified,
                ESystemType.Undefined => POS.PPilotOsUnspecified,
                ESystemType.Win => POS.PPilotOsWindows,
                ESystemType.Lin => POS.PPilotOsLinux,
                ESystemType.Mac => POS.PPilotOsMac,
                _ => POS.PPilotOsUnspecified
            };
        }

        private void LogResponse(PClientResponse res)
        {
            // Shows "?" when the response, its pilot state or the state value is missing.
            var stateName = res?.Pilot?.State?.Value.ToString() ?? "?";
            _log.Debug($"<color=white>[RESPONSE][bytes={res?.CalculateSize()}][kf={stateName}]</color>\n{res?.ToStringAsFormattedJson()}");
        }

        private void InsertMacAddresses(PClientRequest req)
        {
            // Only requests that carry a Connection get addresses. A null list leaves Auth
            // untouched and an empty one is only logged; the PC module never returns an empty list
            // because it falls back to its session id.
            if (req.Connection != null)
            {
                var macs = _macAddressChecker.GetMacAddresses();
                if (macs == null) return;
                req.Auth.MacAddresses.AddRange(macs);
                if (macs.Count == 0)
                {
                    _log.Error("macs.Count == 0");
                }
            }
        }

        private void InsertReferrer(PClientRequest req)
        {
            // A referrer of 0 counts as unset and is replaced by the global "ReferrerId".
            if (req.Referrer == 0)
            {
                req.Referrer = GlobalModel.GetLong("ReferrerId");
            }
        }

        private void OnBestAddressSelected(ServerAddressData address)
        {
            // The pinger is disposed before the address is checked, so Connected can turn true
            // even if no address was chosen.
            _serverPinger?.Dispose();
            _serverPinger = null;
            if (address == null)
            {
                _log.Info("Select best address is error, pinger is not have good addresses");
                return;
            }

            _log.Info($"Best ping address {address.Ip} = {address.Ping}");
            // In local mode the address is ignored and not stored, since only InitTcpClient
            // records it.
            if (!GlobalModel.GetBool("LocalServerEnable"))
            {
                InitTcpClient(address);
            }
        }
    }
}
