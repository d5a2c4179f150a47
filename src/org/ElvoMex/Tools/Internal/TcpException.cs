/*
 * Exception types for the TCP client layer; TcpException and GameTcpException put their kind or
 * status first in the message, as in "DisposeClient: Client disposed".
 */
using System;
using ZalmeNo.Internal.Proto.Stellar;

namespace org.ElvoMex.Tools.Internal
{
    public enum ETcpExceptionType
    {
        Connect,
        DisposeClient,
        RequestIsNull,
        ResponseIsNull
    }

    public class TcpException : Exception
    {
        public TcpException(ETcpExceptionType type, string message) : base($"{type}: {message}")
        {
        }
    }

    // A non-Ok status reported by the server.
    public class GameTcpException<TStatus> : Exception
    {
        /// <summary>
        /// Kept so handlers can branch on the status without parsing the message.
        /// </summary>
        public TStatus Status { get; }

        public GameTcpException(TStatus status, string statusDescription) : base($"{status}: {statusDescription}")
        {
            Status = status;
        }
    }

    public class DisconnectException : Exception
    {
    }

    // The server refused or replaced the connection.
    public class ConnectionException : Exception
    {
        public ConnectionException(PResult result) : base($"Connection result: {result}")
        {
        }
    }
}
