/*
 * Sends protobuf requests over a swappable TCP transport and hands each matching response back to
 * its caller as an observable. ObservableSend registers a holder with the response processor and
 * queues the request. Each Update call ticks the transport and the processor, then sends at most
 * one queued request and stamps its holder with a rising order number. Outgoing messages are
 * wrapped in a PHTTPPacket, gzip-compressed above a size threshold and passed through
 * CryptoEncode; incoming bytes take the reverse path. Init must run before Update or
 * ObservableSend, and a lost connection starts a repeating reconnect timer that OnConnected
 * clears.
 */
using System;
using System.Collections.Generic;
using UniRx;
using Google.Protobuf;
using org.ElvoMex.Internal.Transports;
using org.ElvoMex.Tools.Internal;
using org.ElvoMex.Tools.Internal.Proto.PHttp;

namespace org.ElvoMex.Internal
{
    /// <summary>
    /// Pairs a request with the holder that will receive its response, so the send queue can stamp
    /// the holder's ResponseOrder when the request actually goes out.
    /// </summary>
    public class SecureOrderSendData<RQ, RS>
        where RQ : IMessage<RQ>
        where RS : IMessage<RS>, new()
    {
        public RQ Request { get; }
        public ResponseHolder<RS> Holder { get; }

        public SecureOrderSendData(RQ request, ResponseHolder<RS> holder)
        {
            Request = request;
            Holder = holder;
        }
    }

    /// <summary>
    /// Subclasses supply GetTrx for both directions, the key that matches a response to its pending
    /// request, and SetExpiredStatus, which is handed to the response processor. The CryptoEncode,
    /// CryptoDecode and Prepare hooks pass values through unchanged unless overridden.
    /// </summary>
    public abstract class ClientRequester<RQ, RS> : ITcpClient<RQ, RS>
        where RQ : IMessage<RQ>
        where RS : IMessage<RS>, new()
    {
        private ClientResponseProcessor<RQ, RS> _responseProcessor;

        protected log4net.ILog Log { get; private set; }

        /// <summary>
        /// Both counters report 0 before Init has created the processor.
        /// </summary>
        public int ClientRequestCollectionPending => _responseProcessor?.PendingCount ?? 0;
        public int RequestsQueueCount => _requestsQueue?.Count ?? 0;

        /// <summary>
        /// Receives responses whose GetTrx key is null or empty, i.e. messages not tied to a
        /// request; outside callers can only set it.
        /// </summary>
        public Action<RS> OnReceive { private get; set; }

        protected virtual PHTTPPacket CryptoEncode(PHTTPPacket pck)
        {
            return pck;
        }

        protected virtual PHTTPPacket CryptoDecode(PHTTPPacket pck)
        {
            return pck;
        }

        protected virtual RQ Prepare(RQ request)
        {
            return request;
        }

        protected virtual RS Prepare(RS response)
        {
            return response;
        }

        protected abstract ByteString GetTrx(RQ request);
        protected abstract ByteString GetTrx(RS response);
        protected abstract void SetExpiredStatus(RS response);

        // Reconnect management
        private CompositeDisposable _reconnectDisposables = new CompositeDisposable();
        /// <summary>
        /// Set false by Dispose so that neither OnDisconnected nor a running timer schedules
        /// further attempts.
        /// </summary>
        private bool _shouldReconnect = true;

        // Transport
        private ATcpTransport _transport;
        private TcpConfig _config;

        private IDisposable _requestsQueueProcessor;
        private readonly Queue<SecureOrderSendData<RQ, RS>> _requestsQueue = new Queue<SecureOrderSendData<RQ, RS>>();
        /// <summary>
        /// Incremented before each send, so the first request sent gets ResponseOrder 1.
        /// </summary>
        private long _responseOrderCurrent;

        /// <summary>
        /// The default transport; the three-argument Init overload replaces it before initializing.
        /// </summary>
        protected ClientRequester()
        {
            _transport = new TelepathyTransport();
        }

        public void Init(TcpConfig config, log4net.ILog logger)
        {
            _config = config;
            Log = logger;

            // Created before _transport.Init because transport Init may connect at once
            // (TelepathyTransport.Init calls Connect). The timeout is passed in seconds, e.g.
            // SendTimeoutMs 5000 becomes 5f.
            _responseProcessor = new ClientResponseProcessor<RQ, RS>(
                SetExpiredStatus,
                _config.SendTimeoutMs / 1000f)
            {
                GetRequestId = GetTrx,
                GetResponseId = GetTrx
            };

            // Initialize transport
            _transport.Init(config, OnConnected, OnDisconnected, OnDataReceived);
        }

        /// <summary>
        /// Uses the caller's transport in place of the constructor's default, then runs the normal
        /// Init with it.
        /// </summary>
        public void Init(TcpConfig config, log4net.ILog logger, ATcpTransport transport)
        {
            _transport = transport;
            Init(config, logger);
        }

        // Connection established: stop pending reconnect attempts
        private void OnConnected()
        {
            // Clear disposes the timer subscription added in OnDisconnected, which stops further
            // reconnect attempts.
            _reconnectDisposables.Clear();
        }

        // Event-driven reconnection, started when the connection is lost
        private void OnDisconnected()
        {
            // After Dispose has set the flag false, a late disconnect callback schedules nothing.
            if (!_shouldReconnect)
                return;

            // Clear any existing reconnect attempts to avoid conflicts
            _reconnectDisposables.Clear();

            // Only attempt reconnect when connection is actually lost
            Observable.Timer(TimeSpan.FromMilliseconds(_config.ReconnectDelayMls))
                .Repeat()
                .Where(_ => !_transport.IsConnected() && _shouldReconnect)
                .Subscribe(_ =>
                {
                    // Timer plus Repeat fires every ReconnectDelayMls, e.g. 2000 ms gives one
                    // attempt every 2 s; the Where filter skips ticks while the transport reports
                    // connected.
                    Log.Info("Attempting reconnect...");
                    _transport.Connect();
                })
                .AddTo(_reconnectDisposables);
        }

        public bool IsConnected()
        {
            return _transport.IsConnected();
        }

        /// <summary>
        /// Meant to be called repeatedly, e.g. once per frame. The transport tick delivers received
        /// data, the processor advances its clock, then one queued request is sent, so a backlog of
        /// N requests needs N calls to drain.
        /// </summary>
        public void Update(float time)
        {
            _transport.Update(time);
            _responseProcessor?.UpdateTime(time);
            SendPendingRequest();
        }

        private void SendPendingRequest()
        {
            // Requests stay queued while disconnected and go out in FIFO order once the transport
            // is connected again.
            if (_requestsQueue.Count <= 0)
            {
                return;
            }

            if (!_transport.IsConnected())
            {
                return;
            }

            _responseOrderCurrent++;
            var orderNumber = _responseOrderCurrent;
            var data = _requestsQueue.Dequeue();
            // Stamped at dequeue time, so the order reflects when requests actually reached the
            // transport.
            data.Holder.ResponseOrder = orderNumber;

            _transport.Send(Pack(data.Request));
        }

        /// <summary>
        /// Forces a fresh connection even when the current one reports connected.
        /// </summary>
        public void Reconnect()
        {
            _transport.Disconnect();
            _transport.Connect();
        }

        /// <summary>
        /// Fails at once with a Connect TcpException when EnsureConnection cannot connect. Prepare
        /// and GetTrx run at call time, but registering and queueing wait until subscription, so
        /// nothing is sent without a subscriber and each new subscription queues the request again.
        /// </summary>
        public IObservable<RS> ObservableSend(RQ request)
        {
            if (!EnsureConnection())
            {
                return Observable.Throw<RS>(
                    new TcpException(ETcpExceptionType.Connect, "Not connected"));
            }

            var prepared = Prepare(request);
            var trx = GetTrx(prepared);

            // Register response holder with timeout tracking
            return Observable.Create<RS>(observer =>
            {
                var holder = _responseProcessor.Register(prepared);
                holder.Observer = observer;

                // Add request to queue
                _requestsQueue.Enqueue(new SecureOrderSendData<RQ, RS>(prepared, holder));
                // Unsubscribing reports a DisposeClient error to the processor under this
                // request's key.
                return Disposable.Create(() =>
                {
                    _responseProcessor.ProcessError(trx,
                        new TcpException(ETcpExceptionType.DisposeClient, "Client disposed"));
                });
            });
        }

        private bool EnsureConnection()
        {
            if (_transport.IsConnected())
                return true;

            // NativeTcpTransport connects on a thread-pool worker, so for it this check usually
            // still fails right after Connect and the send is rejected.
            _transport.Connect();
            return _transport.IsConnected();
        }

        private ArraySegment<byte> Pack(RQ request)
        {
            // 1. Create packet from PB
            var packet = new PHTTPPacket { Payload = request.ToByteString() };

            // 2. Apply compression if enabled
            if (_config.Compression && packet.Payload.Length > _config.CompressionFromSize)
            {
                // Only payloads strictly larger than CompressionFromSize are compressed, e.g. with
                // a threshold of 1024 a 1024-byte payload goes raw and 1025 bytes gets gzip; the
                // Compression field tells the receiver to decompress.
                packet.Compression = PHTTPCompressionType.Gzip;
                packet.Payload = ByteString.CopyFrom(InternalUtils.Compress(packet.Payload));
            }

            // 3. Apply encryption
            var encoded = CryptoEncode(packet);

            // 4. Pack to send
            var size = encoded.CalculateSize();
            // The buffer is sized exactly by CalculateSize, so the returned segment covers the
            // whole array.
            var buffer = new byte[size];
            encoded.WriteTo(buffer);

            return new ArraySegment<byte>(buffer, 0, size);
        }

        /// <summary>
        /// Runs from the transport's receive callback; a parse or dispatch exception is logged and
        /// that message dropped instead of propagating into the transport.
        /// </summary>
        private void OnDataReceived(ArraySegment<byte> data)
        {
            try
            {
                var response = Unpack(data);
                response = Prepare(response);
                var trx = GetTrx(response);

                // A null or empty key marks an unsolicited message, which goes to OnReceive
                // instead of the pending-request processor.
                if (trx == null || trx.Length == 0)
                {
                    OnReceive?.Invoke(response);
                    return;
                }

                _responseProcessor.ProcessResponse(response);
            }
            catch (Exception ex)
            {
                Log.Warn($"Receive error: {ex.Message}\n{ex.StackTrace}");
            }
        }

        private RS Unpack(ArraySegment<byte> data)
        {
            // 1. Unpack from PB
            var pck = PHTTPPacket.Parser.ParseFrom(data.Array, data.Offset, data.Count);

            // 2. Apply decryption
            var decoded = CryptoDecode(pck);

            // 3. Decompress and parse
            var response = new RS();

            // Decompression follows the flag carried in the received packet, not the local
            // Compression setting.
            if (decoded.Compression == PHTTPCompressionType.Gzip)
            {
                response.MergeFrom(InternalUtils.Decompress(decoded.Payload));
            }
            else
            {
                response.MergeFrom(decoded.Payload);
            }
            Log.Debug($"<color=cyan>Unpack -> R:{data.Count} ({response})</color>");

            return response;
        }

        /// <summary>
        /// The flag is cleared first so that a disconnect callback raised by _transport.Disconnect
        /// cannot start a new reconnect timer.
        /// </summary>
        public void Dispose()
        {
            _shouldReconnect = false; // Stop scheduling new reconnect
            _reconnectDisposables.Dispose();
            _responseProcessor.Dispose();
            _transport.Disconnect();
            _transport.Dispose();
        }
    }
}
