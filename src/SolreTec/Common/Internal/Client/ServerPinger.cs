/*
 * Chooses a server for a UrlType. It resolves the configured connections to IPs, puts a previously
 * saved best server first, then pings candidates one at a time through one shared TCP client. A
 * ping under GoodPingThreshold ends the search early; otherwise the lowest positive ping wins. The
 * winner is saved to disk, or the saved file is deleted when the chosen server has no positive
 * ping. The returned observable emits one server and completes, using the first configured
 * connection when anything fails. GlobalModel's "PingConnectingMessage" is true while a search
 * runs and false once a result is handled or the pinger is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using org.ElvoMex.Core;
using static org.ElvoMex.Core.Settings;
using org.ElvoMex.Tools.Internal;
using ZalmeNo.Internal.Proto.Stellar;
using UniRx;
using Google.Protobuf;
using org.ElvoMex.Core.Model;

namespace SolreTec.Common.Internal.Client
{
    public class ServerPinger : IDisposable
    {
        private readonly log4net.ILog _log = log4net.LogManager.GetLogger("PING_CHECKER");
        private readonly PingConfig _config;
        private readonly IpResolveGetter _ipResolveGetter;
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        /// <summary>
        /// Replaced on every FindBestServer call and re-initialised for each server, so pings
        /// cannot overlap.
        /// </summary>
        private ITcpClient<PClientRequest, PClientResponse> _client;
        /// <summary>
        /// Read once in the constructor; null when no saved file exists.
        /// </summary>
        private ServerAddressData _loadedData;
        private bool _disposed;

        public ServerPinger(PingConfig config = null)
        {
            _config = config ?? PingConfig.Default;
            _ipResolveGetter = new IpResolveGetter();
            _loadedData = LoadSavedServer();
        }

        /// <summary>
        /// Nothing runs until subscription. With zero candidates the fallback is used. With one
        /// candidate it is returned without pinging, so its Ping is 0 unless it is the promoted
        /// saved entry; HandleResult then deletes or rewrites the saved file. Two or more
        /// candidates are pinged.
        /// </summary>
        public IObservable<ServerAddressData> FindBestServer(UrlType urlType, ITcpClient<PClientRequest, PClientResponse> client, bool loadSaved = true)
        {
            _client = client;
            if (_disposed)
            {
                return Observable.Throw<ServerAddressData>(new ObjectDisposedException(nameof(ServerPinger)));
            }

            return Observable.Create<ServerAddressData>(observer =>
            {
                GlobalModel.Set("PingConnectingMessage", true);
                _log.Info("Starting server ping check");

                var checkCompleted = GetServersToCheck(urlType, loadSaved)
                    .SelectMany(servers =>
                    {
                        if (servers.Count == 0)
                        {
                            _log.Error("No servers available");
                            return Observable.Return(GetFallbackServer(urlType));
                        }
                        
                        if (servers.Count == 1)
                        {
                            return Observable.Return(servers.First());
                        }
                        
                        return PingServers(servers);
                    })
                    .ObserveOnMainThread()
                    .Subscribe(
                        bestServer =>
                        {
                           
                            // ObserveOnMainThread places this callback on Unity's main thread,
                            // where the model flag and the file are updated.
                            HandleResult(bestServer, urlType);
                            observer.OnNext(bestServer);
                            observer.OnCompleted();
                        },
                        error =>
                        {
                           
                            _log.Error($"Ping check failed: {error}");
                            var fallback = GetFallbackServer(urlType);
                            HandleResult(fallback, urlType);
                            observer.OnNext(fallback);
                            observer.OnCompleted();
                        }
                    );

                return checkCompleted;
            });
        }

        /// <summary>
        /// The saved server is promoted only if its IP is among the fresh results. The saved object
        /// replaces the fresh entry, so its stored Address, Port and Ping are kept. Example:
        /// resolved [A, B, C] with saved B gives [B(saved), A, C].
        /// </summary>
        private IObservable<List<ServerAddressData>> GetServersToCheck(UrlType urlType, bool loadSaved)
        {
            var connections = Cfg.AvailableConnections[urlType];
            return _ipResolveGetter.SelectIps(connections, new List<ServerAddressData>())
                .Select(servers =>
                {
                    if (servers == null || servers.Count == 0)
                        return new List<ServerAddressData>();

                    if (loadSaved && _loadedData != null)
                    {
                        // Перемещаем загруженный сервер в начало списка
                        var hasLoaded = servers.Any(s => s.Ip == _loadedData.Ip);
                        if (hasLoaded)
                        {
                            servers = servers.Where(s => s.Ip != _loadedData.Ip).ToList();
                            servers.Insert(0, _loadedData);
                        }
                    }

                    return servers;
                });
        }

        /// <summary>
        /// Pings servers in list order, each next one starting from the previous result's callback.
        /// With a threshold of 250, pings of 400 then 180 stop at the second server. If none is
        /// below the threshold, the lowest positive ping wins; if none is positive, the first
        /// server is returned.
        /// </summary>
        private IObservable<ServerAddressData> PingServers(List<ServerAddressData> servers)
        {
            return Observable.Create<ServerAddressData>(observer =>
            {
                var serverIndex = 0;
                ServerAddressData bestServer = null;

                Action checkNext = null;
                checkNext = () =>
                {
                    if (serverIndex >= servers.Count)
                    {
                        // После цикла возвращаем лучший найденный сервер
                        var result = bestServer ?? servers.FirstOrDefault(s => s.Ping > 0) ?? servers.FirstOrDefault();
                        observer.OnNext(result);
                        observer.OnCompleted();
                        return;
                    }

                    // The index advances before the ping, so each recursive checkNext moves on to
                    // the next server.
                    var server = servers[serverIndex++];
                    PingSingleServer(server)
                        .Subscribe(ping =>
                        {
                            server.Ping = ping;
                            _log.Info($"Server {server.Address}: {ping}ms");

                            // Если нашли быстрый сервер - сразу возвращаем его
                            if (ping > 0 && ping < _config.GoodPingThreshold)
                            {
                                bestServer = server;
                                observer.OnNext(server);
                                observer.OnCompleted();
                                return;
                            }

                            // Запоминаем сервер только если он проверен и это первый успешный или быстрее предыдущего
                            if (ping > 0)
                            {
                                if (bestServer == null || ping < bestServer.Ping)
                                {
                                    bestServer = server;
                                }
                            }

                            checkNext();
                        }, error =>
                        {
                            _log.Info($"Failed to ping {server.Address}: {error.Message}");
                            // A failed connect or ping stores 0, which never counts as a
                            // candidate.
                            server.Ping = 0;
                            checkNext();
                        });
                };

                checkNext();
                return Disposable.Empty;
            });
        }

        /// <summary>
        /// Connection errors propagate, so PingServers' error branch records the server as failed.
        /// </summary>
        private IObservable<long> PingSingleServer(ServerAddressData server)
        {
            _log.Debug($"Starting ping test for [{server.Address}][{server.Ip}]");

            return ConnectToServer(server)
                .SelectMany(_ => MeasurePing(server))
                .Do(avgPing => _log.Info(avgPing > 0
                    ? $"Average ping for [{server.Address}][{server.Ip}] = {avgPing}ms"
                    : $"No successful pings for [{server.Address}][{server.Ip}]"));
        }

        /// <summary>
        /// Init runs, then 100 ms later IsConnected is checked; not connected raises an error. The
        /// whole step is bounded by ConnectionTimeout.
        /// </summary>
        private IObservable<Unit> ConnectToServer(ServerAddressData server)
        {
            return Observable.Start(() =>
                {
                    _client.Init(new TcpConfig() { Host = server.Ip, Port = server.Port }, _log);
                })
                .Delay(TimeSpan.FromMilliseconds(100))
                .Select(_ =>
                {
                   if(!_client.IsConnected()) throw new Exception("Failed to connect");
                   return Unit.Default;
                })
                .Timeout(TimeSpan.FromMilliseconds(_config.ConnectionTimeout));
        }

        /// <summary>
        /// Sends PingAttempts + 1 requests, PingInterval apart; the first is a warmup and is
        /// discarded. With defaults, 4 sends: if the counted results are 50, an error and 70, the
        /// result is (50 + 70) / 2 = 60. Only positive pings are averaged, the average is truncated
        /// to long, and 0 means no ping succeeded.
        /// </summary>
        private IObservable<long> MeasurePing(ServerAddressData server)
        {
            return Observable.Create<long>(observer =>
            {
                var pings = new List<long>();
                var attemptCount = 0;
                var totalAttempts = _config.PingAttempts + 1;

                Action sendNextPing = null;
                sendNextPing = () =>
                {
                    if (attemptCount >= totalAttempts)
                    {
                        var result = pings.Count > 0 ? (long)pings.Average() : 0;
                        observer.OnNext(result);
                        observer.OnCompleted();
                        return;
                    }

                    var currentAttempt = attemptCount + 1;
                    var isWarmupPing = currentAttempt == 1; // First ping is warmup
                    attemptCount++;

                    _client.ObservableSend(CreatePingRequest())
                        .Select(response =>
                        {
                            // A missing Ping makes this comparison false, and the dereference
                            // below then throws, so a missing Ping and a zero time both end in the
                            // error handler.
                            if (response.Ping?.Time == 0) throw new Exception("Invalid ping response");
                            var localTime = DateTime.Now;
                            // The ping is the current local time minus the response's Time read as
                            // a Windows file time, in milliseconds.
                            var remoteTime = DateTime.FromFileTime((long)response.Ping.Time);
                            return (long)(localTime - remoteTime).TotalMilliseconds;
                        })
                        .Timeout(TimeSpan.FromMilliseconds(_config.PingTimeout))
                        .Subscribe(ping =>
                        {
                            if (isWarmupPing)
                            {
                                _log.Info($"[{server.Ip}] warmup ping = {ping}ms (not counted)");
                            }
                            else
                            {
                                if (ping > 0) pings.Add(ping);
                                _log.Info($"[{server.Ip}] ping[{currentAttempt - 1}] = {ping}ms");
                            }
                            
                            // Past the last attempt, sendNextPing is called immediately so it
                            // reaches the completion branch without waiting an interval.
                            if (currentAttempt < totalAttempts)
                            {
                                Observable.Timer(TimeSpan.FromMilliseconds(_config.PingInterval))
                                    .Subscribe(_ => sendNextPing());
                            }
                            else
                            {
                                sendNextPing(); // Complete after last attempt
                            }
                        }, error =>
                        {
                            _log.Info(isWarmupPing
                                ? $"[{server.Ip}] warmup ping = 0ms (error: {error.Message})"
                                : $"[{server.Ip}] ping[{currentAttempt - 1}] = 0ms (error: {error.Message})");
                            
                            if (currentAttempt < totalAttempts)
                            {
                                Observable.Timer(TimeSpan.FromMilliseconds(_config.PingInterval))
                                    .Subscribe(_ => sendNextPing());
                            }
                            else
                            {
                                sendNextPing(); // Complete after last attempt
                            }
                        });
                };

                sendNextPing();
                return Disposable.Empty;
            });
        }

        /// <summary>
        /// Each request gets a fresh random transaction id, and its Time holds the local send time
        /// as a file time.
        /// </summary>
        private PClientRequest CreatePingRequest()
        {
            return new PClientRequest
            {
                Trx = ByteString.CopyFrom(Guid.NewGuid().ToByteArray()),
                Token = GameClient.Instance.Token,
                Auth = GameClient.Instance.GetDefaultAuth(),
                Ping = new PPing
                {
                    Time = (ulong)DateTime.Now.ToFileTime(),
                }
            };
        }

        /// <summary>
        /// Only a server with a positive ping is saved. Otherwise the saved file is removed, so the
        /// next run does not promote a failed entry.
        /// </summary>
        private void HandleResult(ServerAddressData server, UrlType urlType)
        {
            GlobalModel.Set("PingConnectingMessage", false);
            
            if (server != null && server.Ping > 0)
            {
                SaveBestServer(server);
                _log.Info($"Selected server: {server.Address} ({server.Ping}ms)");
            }
            else
            {
                RemoveSavedServer();
                _log.Warn($"Using fallback server: {server?.Address}");
            }
        }

        /// <summary>
        /// Uses the first configured connection with its host string as the Ip, since nothing is
        /// resolved here.
        /// </summary>
        private ServerAddressData GetFallbackServer(UrlType urlType)
        {
            // if no server selected
            var connection = Cfg.AvailableConnections[urlType].FirstOrDefault();
            return new ServerAddressData
            {
                Address = connection.AddressTcp,
                Ip = connection.AddressTcp, 
                Port = connection.PortTcp
            };
        }

        #region Storage

        /// <summary>
        /// Returns null when no saved file exists, which turns off promotion in GetServersToCheck.
        /// </summary>
        private ServerAddressData LoadSavedServer()
        {
            var savePath = GetSavePath();
            return DataSaver.IsExists(savePath)
                ? DataSaver.Load<ServerAddressData>(savePath)
                : null;
        }

        private void SaveBestServer(ServerAddressData server)
        {
            DataSaver.Save(server, GetSavePath());
        }

        private void RemoveSavedServer()
        {
            DataSaver.Remove(GetSavePath());
        }

        private string GetSavePath()
        {
            return DataSaver.CombineEndPoint(Cfg.PathInfoFolder, "best_server.txt");
        }

        #endregion

        /// <summary>
        /// Repeated calls do nothing. After disposal, FindBestServer returns an observable that
        /// fails with ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            
            GlobalModel.Set("PingConnectingMessage", false);
            _disposables.Dispose();
        }
    }

    /// <summary>
    /// All times are in milliseconds.
    /// </summary>
    public class PingConfig
    {
        /// <summary>
        /// Each access returns a new instance, so changing one does not affect later defaults.
        /// </summary>
        public static PingConfig Default => new PingConfig();

        public int ConnectionTimeout { get; set; } = 1500;
        public int PingTimeout { get; set; } = 1000;
        public int PingAttempts { get; set; } = 3;
        public int PingInterval { get; set; } = 100;
        public int GoodPingThreshold { get; set; } = 250;
    }
}
