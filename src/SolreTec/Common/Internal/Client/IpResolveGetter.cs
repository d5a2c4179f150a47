/*
 * Builds the list of candidate server addresses for a set of configured connections. Each host
 * name is resolved with a hand-built DNS query sent over UDP and parsed by this class. When
 * nothing resolves, the host is parsed as a literal IP. Results are deduplicated by IP against a
 * starting list and emitted once as a single list from a thread-pool task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using UniRx;

namespace SolreTec.Common.Internal.Client
{
    public class IpResolveGetter
    {
        /// <summary>
        /// Entries from initialServers stay first, and resolved entries are appended only if no
        /// entry already has the same IP string. An exception for one connection drops only that
        /// host. For example, an unresolvable name that is not an IP literal makes IPAddress.Parse
        /// throw. The observer gets exactly one OnNext then OnCompleted, or OnError if the outer
        /// block fails.
        /// </summary>
        public IObservable<List<ServerAddressData>> SelectIps(List<ServerDataConnection> connections,
            List<ServerAddressData> initialServers)
        {
            return Observable.Create<List<ServerAddressData>>(observer =>
                    {
                        
                        Task.Run(() =>
                        {
                            try
                            {
                                var serversList = new List<ServerAddressData>(initialServers);

                                foreach (var connection in connections)
                                {
                                    try
                                    {
                                        var resolvedIps = ResolveDomainSync(connection.AddressTcp);
                                        if (!resolvedIps.Any())
                                        {
                                            resolvedIps.Add(IPAddress.Parse(connection.AddressTcp));
                                        }
                                        foreach (var ip in resolvedIps)
                                        {
                                            var ipString = ip.ToString();
                                            if (serversList.All(d => d.Ip != ipString))
                                            {
                                                serversList.Add(new ServerAddressData
                                                {
                                                    Address = connection.AddressTcp,
                                                    Ip = ipString,
                                                    Port = connection.PortTcp
                                                });
                                            }
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                    }
                                }

                                observer.OnNext(serversList);
                                observer.OnCompleted();
                            }
                            catch (Exception ex)
                            {
                                observer.OnError(ex);
                            }
                        });

                        // The task is not tied to this disposable, so unsubscribing does not stop
                        // it.
                        return Disposable.Empty;
                    })
                    .ObserveOn(Scheduler.ThreadPool)
                .SubscribeOn(Scheduler.ThreadPool);
        }

        /// <summary>
        /// The DNS_SERVER and DNS_PORT environment variables override the defaults; a DNS_PORT that
        /// does not parse as an int keeps the default. Send and receive wait up to timeoutMs, and a
        /// timeout surfaces as a SocketException, which yields an empty list. Only one reply
        /// datagram is read.
        /// </summary>
        private List<IPAddress> ResolveDomainSync(string domain, string dnsServer = "8.8.8.8", int port = 53,
            int timeoutMs = 1500)
        {
            dnsServer = Environment.GetEnvironmentVariable("DNS_SERVER") ?? dnsServer;
            port = int.TryParse(Environment.GetEnvironmentVariable("DNS_PORT"), out var dnsPort) ? dnsPort : port;
            var client = new UdpClient();
            client.Client.ReceiveTimeout = timeoutMs;
            client.Client.SendTimeout = timeoutMs;
            try
            {
                client.Connect(dnsServer, port);


                var query = BuildQuery(domain);
                client.Send(query, query.Length);
                // A placeholder endpoint; Receive overwrites it with the sender's address.
                var remoteEP = new IPEndPoint(new IPAddress(new byte[] { 0, 0, 0, 0 }), 0);


                var response = client.Receive(ref remoteEP);

                return ParseResponse(response).ToList();
            }
            catch (SocketException)
            {
                return new List<IPAddress>();
            }
            finally
            {
                client.Close();
            }
        }

        /// <summary>
        /// Produces a query for one name. A 12-byte header starts with a random two-byte id. Then
        /// each dot-separated label is written as a length byte and its ASCII bytes, followed by a
        /// zero byte and four fixed bytes. Example: "a.bc" becomes 1 'a' 2 'b' 'c' 0 before the
        /// trailing four bytes.
        /// </summary>
        private byte[] BuildQuery(string domain)
        {
            var random = new Random();
            ushort transactionId = (ushort)random.Next(0, 65535);

            var query = new List<byte>
            {
                (byte)(transactionId >> 8),
                (byte)(transactionId & 0xFF),

                0x01, 0x00,
                0x00, 0x01,
                0x00, 0x00,
                0x00, 0x00,
                0x00, 0x00
            };

            var parts = domain.Split('.');
            foreach (var part in parts)
            {
                query.Add((byte)part.Length);
                query.AddRange(Encoding.ASCII.GetBytes(part));
            }

            query.Add(0x00);

           

            query.AddRange(new byte[] { 0x00, 0x01, 0x00, 0x01 });

            return query.ToArray();
        }

        /// <summary>
        /// Reads the answer count from bytes 6–7 and the question count from bytes 4–5, both
        /// big-endian. Parsing starts after the 12-byte header. Each question is skipped as a name
        /// plus 4 bytes. Each answer has a name, 10 fixed bytes holding the type at +0 and the data
        /// length at +8, then the data. Only answers of type 1 become addresses. A truncated reply
        /// throws an index exception, which SelectIps' per-connection catch absorbs.
        /// </summary>
        private IEnumerable<IPAddress> ParseResponse(byte[] response)
        {
            var ips = new List<IPAddress>();

            ushort answerCount = (ushort)((response[6] << 8) | response[7]);

            var pos = 12;
            var questionCount = (ushort)((response[4] << 8) | response[5]);
            for (var i = 0; i < questionCount; i++)
            {
                pos = SkipName(response, pos) + 4;
            }

            for (var i = 0; i < answerCount; i++)
            {
                var offset = SkipName(response, pos);
                var type = (ushort)((response[offset] << 8) | response[offset + 1]);
                var dataLen = (ushort)((response[offset + 8] << 8) | response[offset + 9]);

                offset += 10;


                if (type == 1)
                {
                    var ipBytes = new byte[dataLen];
                    Array.Copy(response, offset, ipBytes, 0, dataLen);
                    ips.Add(new IPAddress(ipBytes));
                }

                pos = offset + dataLen;
            }

            return ips;
        }

        /// <summary>
        /// Returns the index just past a name. A byte with both top bits set is a two-byte pointer
        /// that ends the name. Otherwise each label advances by its length plus one. Example: bytes
        /// 3 'w' 'w' 'w' 0 starting at 12 return 17.
        /// </summary>
        private int SkipName(byte[] response, int index)
        {
            while (response[index] != 0)
            {
                if ((response[index] & 0xC0) == 0xC0)
                    return index + 2;
                index += response[index] + 1;
            }

            return index + 1;
        }
    }
}
