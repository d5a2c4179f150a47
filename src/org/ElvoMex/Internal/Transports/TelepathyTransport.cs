/*
 * Adapts a Telepathy.Client to the ATcpTransport contract: its connect, data and disconnect events
 * feed the base callbacks, and Update ticks it so pending events are processed. Init replaces any
 * existing client and connects immediately, and Dispose detaches the handlers before
 * disconnecting.
 */
using System;

namespace org.ElvoMex.Internal.Transports
{
    public class TelepathyTransport : ATcpTransport
    {
        private Telepathy.Client _telepathyClient;
        private float _transportUpdateTimer;

        public override void Init(org.ElvoMex.Tools.Internal.TcpConfig config, Action connect, Action disconnect, Action<ArraySegment<byte>> receive)
        {
            base.Init(config, connect, disconnect, receive);
            _telepathyClient?.Disconnect();
            // Handlers are assigned in the initializer, before Connect runs, so no event is
            // missed.
            _telepathyClient = new Telepathy.Client(16 * 1024) { OnConnected = OnConnected, OnData = OnReceiveTelepathy, OnDisconnected = OnDisconnected };
            Connect();
        }

        public override void Connect()
        {
            _telepathyClient?.Connect(Config.Host, Config.Port);
        }

        public override void Update(float time)
        {
            // Telepathy raises its connect, data and disconnect events from Tick, so the base
            // callbacks run on whichever thread calls Update.
            _telepathyClient?.Tick(32);
        }

        public override void Disconnect()
        {
            _telepathyClient.Disconnect();
        }

        public override void Send(ArraySegment<byte> data)
        {
            _telepathyClient.Send(data);
        }

        public override bool IsConnected()
        {
            return _telepathyClient?.Connected == true;
        }

        public override void Dispose()
        {
            base.Dispose();
            if (_telepathyClient != null)
            {
                // Unsubscribe event handlers before disconnect to avoid "no subscribers" warning
                _telepathyClient.OnConnected = null;
                _telepathyClient.OnData = null;
                _telepathyClient.OnDisconnected = null;
                _telepathyClient.Disconnect();
            }

            _telepathyClient = null;
        }

        private void OnReceiveTelepathy(ArraySegment<byte> data)
        {
            // Copies the data into a new array, since the incoming segment is only valid during
            // this callback.
            OnReceive(data.ToArray());
        }
    }
}
