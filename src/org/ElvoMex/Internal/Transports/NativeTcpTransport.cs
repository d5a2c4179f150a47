/*
 * Defines the transport contract used by the client and a raw-socket implementation that frames
 * each message with a 4-byte little-endian length. ATcpTransport stores the config and the
 * connect, disconnect and receive callbacks given to Init and raises them through its protected On
 * methods. NativeTcpTransport connects on a thread-pool worker, then starts a background reader
 * thread that polls the socket, appends bytes to a CircularBuffer and cuts complete frames out of
 * it. Update drives reconnects on a backoff schedule, notices a dead reader thread and runs a
 * periodic health poll. Volatile flags plus a client lock and a send lock coordinate these
 * threads, and callbacks can fire on the worker or reader thread.
 */
using System;
using System.Net.Sockets;
using System.Threading;

namespace org.ElvoMex.Internal.Transports
{
    /// <summary>
    /// Subclasses forward events through OnConnected, OnReceive and OnDisconnected; once Dispose
    /// has nulled the callbacks those calls do nothing.
    /// </summary>
    public abstract class ATcpTransport
    {
        protected readonly log4net.ILog Log = log4net.LogManager.GetLogger("Internal");

        private Action _onConnect;
        private Action _onDisconnect;
        private Action<ArraySegment<byte>> _onReceive;

        protected org.ElvoMex.Tools.Internal.TcpConfig Config { get; private set; }

        public abstract void Update(float time);
        public abstract void Connect();
        public abstract void Disconnect();
        public abstract void Send(ArraySegment<byte> data);
        public abstract bool IsConnected();

        /// <summary>
        /// The callbacks are stored only here, so Init must run before a subclass raises any event.
        /// </summary>
        public virtual void Init(org.ElvoMex.Tools.Internal.TcpConfig config,
                         Action connect,
                         Action disconnect,
                         Action<ArraySegment<byte>> receive)
        {
            Config = config;
            _onConnect = connect;
            _onDisconnect = disconnect;
            _onReceive = receive;
        }

        /// <summary>
        /// Only detaches the callbacks; subclasses close their own connections in their overrides.
        /// </summary>
        public virtual void Dispose()
        {
            _onConnect = null;
            _onDisconnect = null;
            _onReceive = null;
        }

        protected virtual void OnConnected()
        {
            Log.Info($"<color=green>Connected to server</color>");
            _onConnect?.Invoke();
        }

        protected virtual void OnReceive(ArraySegment<byte> data)
        {
            _onReceive?.Invoke(data);
        }

        protected virtual void OnDisconnected()
        {
            Log.Info($"<color=red>Disconnected from server</color>");
            _onDisconnect?.Invoke();
        }
    }

    public class NativeTcpTransport : ATcpTransport
    {
        /// <summary>
        /// Time BeginConnect may take before the attempt counts as failed.
        /// </summary>
        private const int CONNECTION_TIMEOUT_MS = 5000;
        private const int THREAD_JOIN_TIMEOUT_MS = 2000;
        private const int READER_SLEEP_MS = 0;
        /// <summary>
        /// Update runs the health poll at most once per 30 s while connected.
        /// </summary>
        private const int KEEPALIVE_INTERVAL_MS = 30000;
        /// <summary>
        /// Each reader Poll waits 100 microseconds, keeping loop passes short so the stop flags are
        /// rechecked often.
        /// </summary>
        private const int POLL_TIMEOUT_MICROSECONDS = 100;
        /// <summary>
        /// Largest payload in either direction: larger outgoing sends return without writing and a
        /// larger incoming length header empties the buffer.
        /// </summary>
        private const int MAX_MESSAGE_SIZE = 8192;

        /// <summary>
        /// Base delay by failed-attempt count: 0 failures wait about 50 ms, 1 about 100 ms, and
        /// from 4 failures on it stays at 1000 ms.
        /// </summary>
        private static readonly int[] RECONNECT_BASE_DELAYS = { 50, 100, 200, 500, 1000 };

        private TcpClient _client;
        private NetworkStream _stream;
        private Thread _readerThread;
        private CancellationTokenSource _cancellationTokenSource;

        private volatile bool _disposed;
        /// <summary>
        /// Set by Disconnect and Dispose; it blocks Send, TryConnect and Update until Connect
        /// clears it.
        /// </summary>
        private volatile bool _userDisconnected;
        /// <summary>
        /// The intent to stay online; the reader loop and the reconnect checks stop when it is
        /// false.
        /// </summary>
        private volatile bool _shouldBeConnected;
        private int _reconnectAttempts;
        /// <summary>
        /// True while a ConnectWorker is queued or running, so TryConnect and Update keep only one
        /// attempt in flight.
        /// </summary>
        private volatile bool _isReconnecting;

        /// <summary>
        /// _clientLock guards swapping and closing _stream and _client; _sendLock serializes writes
        /// and the shared send buffer. Send takes _sendLock first and then _clientLock.
        /// </summary>
        private readonly object _clientLock = new object();
        private readonly object _sendLock = new object();
        /// <summary>
        /// Start of the last attempt; CheckAndTriggerReconnect measures the backoff delay from it.
        /// </summary>
        private DateTime _lastReconnectAttempt = DateTime.MinValue;
        private readonly Random _jitterRandom = new Random();
        /// <summary>
        /// Collects raw reads until a whole frame is present; grows when a burst exceeds its 16384
        /// bytes.
        /// </summary>
        private readonly CircularBuffer _messageBuffer = new CircularBuffer(16384);
        private readonly byte[] _readBuffer = new byte[8192];
        /// <summary>
        /// Holds the 4-byte header plus the payload, so 8196 bytes fits the largest allowed payload
        /// of 8192 without growing.
        /// </summary>
        private byte[] _sendBuffer = new byte[8196];
        private DateTime _lastKeepaliveCheck = DateTime.Now;

        /// <summary>
        /// Unlike the base, starts connecting right away, so the connect callback can fire on a
        /// pool thread shortly after Init.
        /// </summary>
        public override void Init(org.ElvoMex.Tools.Internal.TcpConfig config,
                         Action connect,
                         Action disconnect,
                         Action<ArraySegment<byte>> receive)
        {
            base.Init(config, connect, disconnect, receive);
            _cancellationTokenSource = new CancellationTokenSource();
            _userDisconnected = false;
            _shouldBeConnected = true;
            TryConnect();
        }

        /// <summary>
        /// Resets the backoff so an explicit call tries at once; TryConnect ignores it while an
        /// attempt is already running.
        /// </summary>
        public override void Connect()
        {
            _userDisconnected = false;
            _shouldBeConnected = true;
            _reconnectAttempts = 0;
            TryConnect();
        }

        /// <summary>
        /// The time argument is not used. After Disconnect this returns early, so automatic
        /// reconnection stops until Connect is called again.
        /// </summary>
        public override void Update(float time)
        {
            if (_disposed || _userDisconnected)
            {
                return;
            }

            var now = DateTime.Now;

            // While offline this runs on every call, but TryConnect only fires once the backoff
            // delay has passed.
            if (_shouldBeConnected && !IsConnected() && !_isReconnecting)
            {
                CheckAndTriggerReconnect();
            }

            // Reader thread stopped on its own: the connection is gone
            if (_shouldBeConnected && _readerThread != null && !_readerThread.IsAlive && !_isReconnecting)
            {
                // A referenced reader thread that has ended counts as a lost connection: the
                // socket is closed and the disconnect callback raised.
                HandleConnectionLost();
            }

            if (IsConnected() && (now - _lastKeepaliveCheck).TotalMilliseconds > KEEPALIVE_INTERVAL_MS)
            {
                // The timestamp moves before the check, so a failing poll is not repeated on every
                // call.
                _lastKeepaliveCheck = now;
                if (!IsConnectionHealthy())
                {
                    HandleConnectionLost();
                }
            }
        }

        /// <summary>
        /// Marks the disconnect as user-initiated, which makes both the reader's finally block and
        /// HandleConnectionLost skip the disconnect callback for this close.
        /// </summary>
        public override void Disconnect()
        {
            _userDisconnected = true;
            _shouldBeConnected = false;
            _isReconnecting = false;
            _cancellationTokenSource?.Cancel();
            CloseConnection();
        }

        public override void Send(ArraySegment<byte> data)
        {
            if (_disposed || _userDisconnected)
            {
                return;
            }

            // Null or empty payloads, payloads over 8192 bytes, a closed stream and write
            // exceptions all end the call without writing; Send returns no result either way.
            if (data.Array == null || data.Count == 0)
            {
                return;
            }

            if (data.Count > MAX_MESSAGE_SIZE)
            {
                return;
            }

            lock (_sendLock)
            {
                var totalSize = data.Count + 4;
                if (_sendBuffer.Length < totalSize)
                {
                    _sendBuffer = new byte[Math.Max(totalSize, _sendBuffer.Length * 2)];
                }

                lock (_clientLock)
                {
                    // Rechecked under _clientLock because the connect worker or CloseConnection
                    // can replace the stream between the earlier checks and the write.
                    if (_stream == null || !IsConnected())
                    {
                        return;
                    }

                    try
                    {
                        // 4-byte little-endian length prefix
                        var length = data.Count;
                        // Explicit shifts give little-endian order on any machine: length 300
                        // (0x12C) becomes 2C 01 00 00.
                        _sendBuffer[0] = (byte)(length & 0xFF);
                        _sendBuffer[1] = (byte)((length >> 8) & 0xFF);
                        _sendBuffer[2] = (byte)((length >> 16) & 0xFF);
                        _sendBuffer[3] = (byte)((length >> 24) & 0xFF);
                        Buffer.BlockCopy(data.Array, data.Offset, _sendBuffer, 4, length);

                        // Header and payload leave in one Write call from the shared buffer.
                        _stream.Write(_sendBuffer, 0, 4 + length);
                        _stream.Flush();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Checks both the TcpClient and its socket; an exception thrown during disposal is
        /// reported as not connected.
        /// </summary>
        public override bool IsConnected()
        {
            if (_disposed || _userDisconnected || _client == null)
            {
                return false;
            }

            try
            {
                return _client.Connected && _stream != null && _client.Client != null && _client.Client.Connected;
            }
            catch
            {
                return false;
            }
        }

        private bool IsConnectionHealthy()
        {
            if (!IsConnected())
            {
                return false;
            }

            try
            {
                var socket = _client?.Client;
                if (socket == null)
                {
                    return false;
                }

                // Zero-timeout polls: the socket counts as healthy when it is writable and has no
                // pending error.
                var writable = socket.Poll(0, SelectMode.SelectWrite);
                return !socket.Poll(0, SelectMode.SelectError) && writable;
            }
            catch
            {
                return false;
            }
        }

        private void CheckAndTriggerReconnect()
        {
            var now = DateTime.Now;
            // After 2 failures the base is 200 ms and jitter lies within plus or minus 25% (about
            // 50 ms), giving a wait near 150 to 250 ms; the result is clamped to at least 10 ms.
            var index = Math.Min(_reconnectAttempts, RECONNECT_BASE_DELAYS.Length - 1);
            var baseDelay = RECONNECT_BASE_DELAYS[index];
            var jitter = (int)(baseDelay * 0.25 * (_jitterRandom.NextDouble() * 2.0 - 1.0));
            var delay = TimeSpan.FromMilliseconds(Math.Max(baseDelay + jitter, 10));

            if (now - _lastReconnectAttempt >= delay)
            {
                TryConnect();
            }
        }

        /// <summary>
        /// Returns for user disconnects and disposal, so only unexpected losses raise the
        /// disconnect callback.
        /// </summary>
        private void HandleConnectionLost()
        {
            if (_userDisconnected || _disposed)
            {
                return;
            }

            CloseConnection();
            OnDisconnected();
        }

        private void TryConnect()
        {
            // Returns when another attempt is in flight, after Disconnect or Dispose, or when
            // already connected, the last case also resetting the backoff count.
            if (_disposed || _userDisconnected || !_shouldBeConnected || _isReconnecting)
            {
                return;
            }

            if (IsConnected())
            {
                _reconnectAttempts = 0;
                return;
            }

            // Timestamp and flag are set before queueing so Update cannot queue a second worker
            // before this one starts.
            _lastReconnectAttempt = DateTime.Now;
            _isReconnecting = true;
            ThreadPool.QueueUserWorkItem(_ => ConnectWorker());
        }

        /// <summary>
        /// Runs on a pool thread. A timeout or any exception raises the attempt count, lengthening
        /// the next backoff, and the finally block always clears _isReconnecting so Update can
        /// retry.
        /// </summary>
        private void ConnectWorker()
        {
            try
            {
                // Closes any previous socket and waits up to 2 s for its reader before the message
                // buffer is reset.
                CloseConnection();

                _client = new TcpClient
                {
                    NoDelay = true,
                    SendTimeout = Config.SendTimeoutMs,
                    ReceiveTimeout = Config.ReadTimeoutMs
                };
                _client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                _client.Client.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.NoDelay, true);

                var result = _client.BeginConnect(Config.Host, Config.Port, null, null);
                // Bounds the attempt at CONNECTION_TIMEOUT_MS; on timeout the half-open client is
                // closed and the attempt counted as failed.
                if (!result.AsyncWaitHandle.WaitOne(CONNECTION_TIMEOUT_MS))
                {
                    _reconnectAttempts++;
                    CloseConnection();
                    return;
                }

                // EndConnect throws if the connection failed, and the catch counts that as a
                // failed attempt.
                _client.EndConnect(result);

                lock (_clientLock)
                {
                    _stream = _client.GetStream();
                    _stream.ReadTimeout = Config.ReadTimeoutMs;
                    _stream.WriteTimeout = Config.SendTimeoutMs;
                }

                // Bytes left from the previous connection would misalign frame parsing, so the
                // buffer starts empty.
                _messageBuffer.Clear();

                // Named with the attempt number; a background thread does not keep the process
                // alive.
                _readerThread = new Thread(ReaderWorker)
                {
                    Name = $"NativeTcp-Reader-{_reconnectAttempts + 1}",
                    IsBackground = true
                };
                _readerThread.Start();

                _reconnectAttempts = 0;
                _lastKeepaliveCheck = DateTime.Now;
                // The connect callback runs on this pool thread, after the reader has started.
                OnConnected();
            }
            catch (Exception)
            {
                _reconnectAttempts++;
                CloseConnection();
            }
            finally
            {
                _isReconnecting = false;
            }
        }

        /// <summary>
        /// The loop ends on a stop flag, a missing client, stream or socket, a zero-byte read, a
        /// failed health check or any exception. The finally block then reports the loss only if
        /// this thread is still the registered reader and no stop was requested.
        /// </summary>
        private void ReaderWorker()
        {
            try
            {
                while (!_disposed && !_userDisconnected && _shouldBeConnected)
                {
                    try
                    {
                        if (!IsConnected())
                        {
                            return;
                        }

                        NetworkStream stream;
                        lock (_clientLock)
                        {
                            stream = _stream;
                        }

                        if (stream == null)
                        {
                            return;
                        }

                        var socket = _client?.Client;
                        if (socket == null)
                        {
                            return;
                        }

                        if (socket.Poll(POLL_TIMEOUT_MICROSECONDS, SelectMode.SelectRead))
                        {
                            // Readable with no data means the remote side closed the connection
                            if (socket.Available <= 0)
                            {
                                return;
                            }

                            var bytesRead = stream.Read(_readBuffer, 0, _readBuffer.Length);
                            if (bytesRead <= 0)
                            {
                                return;
                            }

                            // Every complete frame is dispatched right here, so OnReceive
                            // callbacks run on the reader thread.
                            _messageBuffer.Write(_readBuffer, 0, bytesRead);
                            ProcessMessages();
                        }
                        else if (!IsConnectionHealthy())
                        {
                            return;
                        }
                    }
                    catch (Exception)
                    {
                        return;
                    }
                }
            }
            finally
            {
                // A reader that CloseConnection has already detached by nulling _readerThread does
                // not report a second loss.
                if (!_disposed && !_userDisconnected && _shouldBeConnected && _readerThread == Thread.CurrentThread)
                {
                    HandleConnectionLost();
                }
            }
        }

        /// <summary>
        /// Example: bytes 05 00 00 00 followed by 3 payload bytes are incomplete (9 needed, 7
        /// held), so the loop stops; once 9 are buffered it skips the header and delivers 5 bytes.
        /// </summary>
        private void ProcessMessages()
        {
            while (_messageBuffer.AvailableToRead >= 4)
            {
                var header = new byte[4];
                _messageBuffer.Peek(header, 0, 4);
                var messageLength = BitConverter.ToInt32(header, 0);

                // A length outside 0 to 8192 is treated as unreadable, and everything buffered is
                // discarded.
                if (messageLength < 0 || messageLength > MAX_MESSAGE_SIZE)
                {
                    _messageBuffer.Clear();
                    return;
                }

                if (_messageBuffer.AvailableToRead < 4 + messageLength)
                {
                    break;
                }

                _messageBuffer.Skip(4);
                // Each frame gets its own array because the ring buffer slots are overwritten by
                // later reads.
                var message = new byte[messageLength];
                _messageBuffer.Read(message, 0, messageLength);
                OnReceive(new ArraySegment<byte>(message));
            }
        }

        /// <summary>
        /// The reader reference is taken under the lock but joined outside it, because the reader
        /// needs _clientLock to fetch the stream; a reader calling this on itself skips the join.
        /// </summary>
        private void CloseConnection()
        {
            Thread readerThread;
            lock (_clientLock)
            {
                readerThread = _readerThread;
                _readerThread = null;
                try
                {
                    _stream?.Close();
                    _stream?.Dispose();
                    _stream = null;

                    _client?.Close();
                    _client?.Dispose();
                    _client = null;
                }
                catch (Exception)
                {
                }
            }

            if (readerThread != null && readerThread.IsAlive)
            {
                if (readerThread != Thread.CurrentThread)
                {
                    // Waits at most 2 s for the old reader to leave its loop.
                    readerThread.Join(THREAD_JOIN_TIMEOUT_MS);
                }
            }
        }

        /// <summary>
        /// Repeat calls return early. The flags are set before closing so the reader's finally
        /// block skips HandleConnectionLost, and base.Dispose has already detached the callbacks.
        /// </summary>
        public override void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            base.Dispose();

            _shouldBeConnected = false;
            _userDisconnected = true;
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
            CloseConnection();
        }
    }

    /// <summary>
    /// Growable FIFO byte ring: _readPos is the next byte to read, _writePos the next free slot and
    /// _count the bytes held. Every member takes _lock, so calls from the reader thread and the
    /// connect worker are serialized.
    /// </summary>
    internal class CircularBuffer
    {
        private byte[] _buffer;
        private int _capacity;
        private int _readPos;
        private int _writePos;
        private int _count;
        private readonly object _lock = new object();

        public CircularBuffer(int initialCapacity)
        {
            _capacity = initialCapacity;
            _buffer = new byte[initialCapacity];
        }

        public int AvailableToRead
        {
            get
            {
                lock (_lock)
                {
                    return _count;
                }
            }
        }

        public int AvailableToWrite
        {
            get
            {
                lock (_lock)
                {
                    return _capacity - _count;
                }
            }
        }

        public void Write(byte[] data, int offset, int count)
        {
            if (data == null || count <= 0)
            {
                return;
            }

            lock (_lock)
            {
                // Growth happens before copying, so a write never overwrites unread bytes; e.g.
                // 16000 of 16384 held plus an 8192-byte write grows the buffer to 32768.
                if (count > AvailableToWrite)
                {
                    ExpandBuffer(count);
                }

                if (_writePos + count <= _capacity)
                {
                    Buffer.BlockCopy(data, offset, _buffer, _writePos, count);
                    _writePos = (_writePos + count) % _capacity;
                }
                else
                {
                    // Wrap-around: capacity 10, write position 8 and 5 bytes puts 2 in slots 8 and
                    // 9 and 3 in slots 0 to 2, leaving write position 3.
                    var firstPart = _capacity - _writePos;
                    Buffer.BlockCopy(data, offset, _buffer, _writePos, firstPart);
                    Buffer.BlockCopy(data, offset + firstPart, _buffer, 0, count - firstPart);
                    _writePos = count - firstPart;
                }

                _count += count;
            }
        }

        public int Read(byte[] data, int offset, int count)
        {
            if (data == null || count <= 0)
            {
                return 0;
            }

            lock (_lock)
            {
                // Reads at most what is buffered and returns that count, 0 when empty.
                var toRead = Math.Min(count, _count);

                if (_readPos + toRead <= _capacity)
                {
                    Buffer.BlockCopy(_buffer, _readPos, data, offset, toRead);
                    _readPos = (_readPos + toRead) % _capacity;
                }
                else
                {
                    var firstPart = _capacity - _readPos;
                    Buffer.BlockCopy(_buffer, _readPos, data, offset, firstPart);
                    Buffer.BlockCopy(_buffer, 0, data, offset + firstPart, toRead - firstPart);
                    _readPos = toRead - firstPart;
                }

                _count -= toRead;
                return toRead;
            }
        }

        /// <summary>
        /// Copies without moving _readPos, so ProcessMessages can inspect a header before the whole
        /// frame has arrived; with fewer bytes buffered the rest of data is left untouched.
        /// </summary>
        public void Peek(byte[] data, int offset, int count)
        {
            if (data == null || count <= 0)
            {
                return;
            }

            lock (_lock)
            {
                var toPeek = Math.Min(count, _count);
                var position = _readPos;

                if (position + toPeek <= _capacity)
                {
                    Buffer.BlockCopy(_buffer, position, data, offset, toPeek);
                    return;
                }

                var firstPart = _capacity - position;
                Buffer.BlockCopy(_buffer, position, data, offset, firstPart);
                Buffer.BlockCopy(_buffer, 0, data, offset + firstPart, toPeek - firstPart);
            }
        }

        public void Skip(int count)
        {
            lock (_lock)
            {
                var toSkip = Math.Min(count, _count);
                // The modulo wraps the read position past the end of the array.
                _readPos = (_readPos + toSkip) % _capacity;
                _count -= toSkip;
            }
        }

        public void Clear()
        {
            lock (_lock)
            {
                _readPos = 0;
                _writePos = 0;
                _count = 0;
            }
        }

        private void ExpandBuffer(int additionalCapacity)
        {
            // Example: capacity 16384 needing 20000 more grows to 36384, since doubling would give
            // only 32768.
            var newCapacity = Math.Max(_capacity * 2, _capacity + additionalCapacity);
            var newBuffer = new byte[newCapacity];

            if (_count > 0)
            {
                // Unread bytes are copied to the front of the new array in order, undoing any
                // wrap, which is why the read position resets to 0 and the write position to
                // _count.
                if (_readPos + _count <= _capacity)
                {
                    Buffer.BlockCopy(_buffer, _readPos, newBuffer, 0, _count);
                }
                else
                {
                    var firstPart = _capacity - _readPos;
                    Buffer.BlockCopy(_buffer, _readPos, newBuffer, 0, firstPart);
                    Buffer.BlockCopy(_buffer, 0, newBuffer, firstPart, _count - firstPart);
                }
            }

            _buffer = newBuffer;
            _capacity = newCapacity;
            _readPos = 0;
            _writePos = _count;
        }
    }
}
