/*
 * Serves ITcpClient requests from an in-process LocalGame instead of a network. ObservableSend
 * queues a request when the observable is subscribed. Update answers queued requests in order,
 * completing each observable, then advances the game, whose pushes go to OnReceive. Init and
 * Reconnect only mark the client as connected.
 */
using System;
using System.Collections.Generic;
using org.ElvoMex.Tools.Internal;
using ZalmeNo.Internal.Proto.Stellar;
using UniRx;

namespace SolreTec.Common.Internal.LocalServer
{
    public class GameTcpClientLocal : ITcpClient<PClientRequest, PClientResponse>
    {
        private readonly LocalGame _game = new LocalGame();
        private readonly List<(PClientRequest Request, IObserver<PClientResponse> Observer)> _pending =
            new List<(PClientRequest Request, IObserver<PClientResponse> Observer)>();
        private bool _connected;

        public Action<PClientResponse> OnReceive { private get; set; }

        public GameTcpClientLocal()
        {
            _game.OnPush = (token, res) => OnReceive?.Invoke(res);
        }

        public void Init(TcpConfig config, log4net.ILog logger)
        {
            _connected = true;
        }

        public bool IsConnected()
        {
            return _connected;
        }

        public void Update(float deltaTime)
        {
            // The count is fixed on entry, so requests queued while answering wait for the next
            // Update. The second check stops the loop early if items were removed in the meantime.
            for (var count = _pending.Count; count > 0 && _pending.Count > 0; count--)
            {
                var item = _pending[0];
                _pending.RemoveAt(0);
                item.Observer.OnNext(_game.Answer(item.Request));
                item.Observer.OnCompleted();
            }

            _game.Update(deltaTime);
        }

        public void Reconnect()
        {
            _connected = true;
        }

        public IObservable<PClientResponse> ObservableSend(PClientRequest request)
        {
            return Observable.Create<PClientResponse>(observer =>
            {
                var item = (request, observer);
                _pending.Add(item);
                // Disposing the subscription before Update drops the request without an answer.
                return Disposable.Create(() => _pending.Remove(item));
            });
        }

        public void Dispose()
        {
            _connected = false;
            _pending.Clear();
        }
    }
}
