/*
 * Mutable description of one candidate server, with host name, resolved IP, port and measured ping
 * in milliseconds, plus a log-friendly ToString.
 */
namespace SolreTec.Common.Internal.Client
{
    public class ServerAddressData
    {
        public string Address { get; set; }
        public string Ip { get; set; }
        public int Port { get; set; }
        public long Ping { get; set; }

        public override string ToString()
        {
            return $"{nameof(Address)}: {Address}, {nameof(Ip)}: {Ip}, {nameof(Port)}: {Port}, {nameof(Ping)}: {Ping}";
        }
    }
}
