/*
 * Describes a client that sends protobuf requests and returns their responses as observables, is
 * ticked through Update, and hands received messages to OnReceive.
 */
using System;
using Google.Protobuf;

namespace org.ElvoMex.Tools.Internal
{
    public interface ITcpClient<RQ, RS> : IDisposable
        where RQ : IMessage<RQ>
        where RS : IMessage<RS>, new()
    {
        Action<RS> OnReceive { set; }
        void Init(TcpConfig config, log4net.ILog logger);
        bool IsConnected();
        void Update(float deltaTime);
        void Reconnect();
        IObservable<RS> ObservableSend(RQ request);
    }
}
