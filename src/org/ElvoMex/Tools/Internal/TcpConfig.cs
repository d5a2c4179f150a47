/*
 * Settings for a TCP connection: host, port and compression from a given size, with send and read
 * timeouts of 5000 ms and a reconnect delay of 1000 ms by default.
 */
namespace org.ElvoMex.Tools.Internal
{
    public class TcpConfig
    {
        public string Host { get; set; }
        public int Port { get; set; }
        public bool Compression { get; set; }
        public int CompressionFromSize { get; set; }
        public int SendTimeoutMs { get; set; } = 5000;
        public int ReadTimeoutMs { get; set; } = 5000;
        public int ReconnectDelayMls { get; set; } = 1000;
    }
}
