// Stands in for Telepathy.Client: a TCP client with a receive thread. Messages are framed as NativeTcpTransport frames them
// (4-byte little-endian length, then the payload), so one server serves both transports. Connected, data and
// disconnected events are queued by the receive thread and delivered on the caller's thread by Tick.
using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Threading;

namespace Telepathy
{
    public class Client
    {
        public Action OnConnected;
        public Action<ArraySegment<byte>> OnData;
        public Action OnDisconnected;

        private readonly int _maxMessageSize;
        private Connection _connection;

        public Client(int MaxMessageSize)
        {
            _maxMessageSize = MaxMessageSize;
        }

        public bool Connected => _connection?.Connected ?? false;

        public void Connect(string ip, int port)
        {
            if (_connection != null && !_connection.Ended)
            {
                return;
            }

            var connection = new Connection();
            _connection = connection;
            new Thread(() => Receive(connection, ip, port)) { IsBackground = true }.Start();
        }

        public bool Send(ArraySegment<byte> message)
        {
            var connection = _connection;
            if (connection == null || !connection.Connected || message.Count > _maxMessageSize)
            {
                return false;
            }

            var frame = new byte[4 + message.Count];
            // Little-endian here, while Telepathy writes its length header big-endian, so this
            // stub cannot exchange messages with a real Telepathy peer.
            BinaryPrimitives.WriteInt32LittleEndian(frame, message.Count);
            message.CopyTo(frame, 4);
            try
            {
                // The frame is written on the caller's thread, so a slow socket blocks Send;
                // Telepathy instead queues it for its send thread and returns at once.
                lock (connection)
                {
                    connection.Tcp.GetStream().Write(frame, 0, frame.Length);
                }

                return true;
            }
            catch (Exception)
            {
                connection.Tcp.Close();
                return false;
            }
        }

        // Delivers up to processLimit queued events; returns how many are left.
        public int Tick(int processLimit)
        {
            var connection = _connection;
            if (connection == null)
            {
                return 0;
            }

            for (var i = 0; i < processLimit && connection.Events.TryDequeue(out var e); i++)
            {
                if (e.Data != null)
                {
                    OnData?.Invoke(new ArraySegment<byte>(e.Data));
                }
                else if (e.Connected)
                {
                    OnConnected?.Invoke();
                }
                else
                {
                    OnDisconnected?.Invoke();
                }
            }

            return connection.Events.Count;
        }

        public void Disconnect()
        {
            if (_connection != null)
            {
                _connection.Connected = false;
                _connection.Ended = true;
                _connection.Tcp.Close();
            }
        }

        private void Receive(Connection connection, string ip, int port)
        {
            try
            {
                connection.Tcp.Connect(ip, port);
                connection.Tcp.NoDelay = true;
                connection.Connected = true;
                connection.Events.Enqueue((true, null));
                var stream = connection.Tcp.GetStream();
                var header = new byte[4];
                while (true)
                {
                    stream.ReadExactly(header);
                    var size = BinaryPrimitives.ReadInt32LittleEndian(header);
                    if (size < 0 || size > _maxMessageSize)
                    {
                        break;
                    }

                    var data = new byte[size];
                    stream.ReadExactly(data);
                    connection.Events.Enqueue((false, data));
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                connection.Connected = false;
                connection.Tcp.Close();
                connection.Events.Enqueue((false, null));
                connection.Ended = true;
            }
        }

        private sealed class Connection
        {
            public readonly TcpClient Tcp = new TcpClient();
            public readonly ConcurrentQueue<(bool Connected, byte[] Data)> Events = new ConcurrentQueue<(bool, byte[])>();
            public volatile bool Connected;
            public volatile bool Ended;
        }
    }
}
