// Game server stand-in, DNS part: stands in for the public DNS server IpResolveGetter asks.
// Answers A queries on 127.0.0.1 through this machine's resolver (System.Net.Dns).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace GameServer
{
    public class DnsStandIn : IDisposable
    {
        private readonly UdpClient _udp;
        private volatile bool _disposed;

        public DnsStandIn(int port)
        {
            _udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (!_disposed)
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                try
                {
                    var answer = Answer(_udp.Receive(ref from));
                    _udp.Send(answer, answer.Length, from);
                }
                catch (Exception)
                {
                }
            }
        }

        private static byte[] Answer(byte[] query)
        {
            var labels = new List<string>();
            var pos = 12;
            for (; query[pos] != 0; pos += query[pos] + 1)
            {
                labels.Add(Encoding.ASCII.GetString(query, pos + 1, query[pos]));
            }

            var ips = new IPAddress[0];
            try
            {
                // Only a question of type A is looked up; any other type gets an answer with no
                // records, where a real DNS server returns the records of that type.
                if (query[pos + 1] == 0 && query[pos + 2] == 1)
                {
                    ips = Dns.GetHostAddresses(string.Join(".", labels)).Where(ip => ip.AddressFamily == AddressFamily.InterNetwork).ToArray();
                }
            }
            catch (SocketException)
            {
            }

            var res = query.Take(pos + 5).ToList();
            res[2] = 0x81;
            res[3] = 0x80;
            res[7] = (byte)ips.Length;
            res[11] = 0;
            foreach (var ip in ips)
            {
                res.AddRange(new byte[] { 0xC0, 0x0C, 0, 1, 0, 1, 0, 0, 0, 60, 0, 4 });
                res.AddRange(ip.GetAddressBytes());
            }

            return res.ToArray();
        }

        public void Dispose()
        {
            _disposed = true;
            _udp.Dispose();
        }
    }
}
