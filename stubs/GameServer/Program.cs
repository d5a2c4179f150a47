// Game server stand-in: serves the project's demo game (SolreTec.Common.Internal.LocalServer.LocalGame) to every
// connection on 127.0.0.1, framed like NativeTcpTransport (4-byte little-endian length + PHTTPPacket, gzip when flagged).
// Arguments: [port, default 9002] [DNS stand-in port, default 9053]. Typed stdin commands emit game events.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Google.Protobuf;
using org.ElvoMex.Tools.Internal;
using org.ElvoMex.Tools.Internal.Proto.PHttp;
using SolreTec.Common.Internal.LocalServer;
using ZalmeNo.Internal.Proto.Stellar;

namespace GameServer
{
    public static class Program
    {
        private const int CompressionFromSize = 1000;
        private const string Usage = "commands: cashin <place> <amount> | cashout <place> [amount] | jackpot <place> <amount> | restart | ufo <place> <amount> [<place> <amount>...]";

        private static readonly LocalGame Game = new LocalGame();
        private static readonly List<Connection> Connections = new List<Connection>();

        private class Connection
        {
            public TcpClient Client;
            public readonly HashSet<ByteString> Tokens = new HashSet<ByteString>();

            public void Send(PClientResponse res)
            {
                var packet = new PHTTPPacket { Payload = res.ToByteString() };
                if (packet.Payload.Length > CompressionFromSize)
                {
                    packet.Compression = PHTTPCompressionType.Gzip;
                    packet.Payload = ByteString.CopyFrom(InternalUtils.Compress(packet.Payload));
                }

                var frame = BitConverter.GetBytes(packet.CalculateSize()).Concat(packet.ToByteArray()).ToArray();
                try
                {
                    lock (this)
                    {
                        Client.GetStream().Write(frame, 0, frame.Length);
                    }
                }
                catch (Exception)
                {
                    Client.Close();
                }
            }
        }

        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 9002;
            var dnsPort = args.Length > 1 ? int.Parse(args[1]) : 9053;
            new DnsStandIn(dnsPort);
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine($"game server on 127.0.0.1:{port}, DNS stand-in on 127.0.0.1:{dnsPort}");
            Console.WriteLine(Usage);

            Game.OnRound = Console.WriteLine;
            Game.OnPush = (token, res) =>
            {
                foreach (var connection in Connections.Where(c => c.Tokens.Contains(token)))
                {
                    connection.Send(res);
                }
            };
            new Thread(ReadCommands) { IsBackground = true }.Start();
            new Thread(() =>
            {
                while (true)
                {
                    var connection = new Connection { Client = listener.AcceptTcpClient() };
                    connection.Client.NoDelay = true;
                    connection.Client.SendTimeout = 2000;
                    new Thread(() => Serve(connection)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();

            var clock = Stopwatch.StartNew();
            var last = clock.Elapsed;
            while (true)
            {
                Thread.Sleep(20);
                var now = clock.Elapsed;
                lock (Game)
                {
                    Game.Update((float)(now - last).TotalSeconds);
                }

                last = now;
            }
        }

        private static void Serve(Connection connection)
        {
            lock (Game)
            {
                Connections.Add(connection);
            }

            try
            {
                var stream = connection.Client.GetStream();
                while (true)
                {
                    var packet = PHTTPPacket.Parser.ParseFrom(Read(stream, BitConverter.ToInt32(Read(stream, 4), 0)));
                    var req = PClientRequest.Parser.ParseFrom(packet.Compression == PHTTPCompressionType.Gzip
                        ? InternalUtils.Decompress(packet.Payload)
                        : packet.Payload.ToByteArray());
                    PClientResponse res;
                    lock (Game)
                    {
                        connection.Tokens.Add(req.Token);
                        res = Game.Answer(req);
                    }

                    connection.Send(res);
                }
            }
            catch (Exception)
            {
                connection.Client.Close();
                lock (Game)
                {
                    Connections.Remove(connection);
                }
            }
        }

        private static byte[] Read(NetworkStream stream, int count)
        {
            var buffer = new byte[count];
            for (var read = 0; read < count;)
            {
                var n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    throw new EndOfStreamException();
                }

                read += n;
            }

            return buffer;
        }

        private static void ReadCommands()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }

                try
                {
                    if (words[0] == "ufo")
                    {
                        var jackpot = new PPilotEventCommunityJackpot();
                        for (var i = 1; i < words.Length; i += 2)
                        {
                            jackpot.Jackpots.Add(new PEventCommunityJackpot { Place = uint.Parse(words[i]), Amount = long.Parse(words[i + 1]) });
                        }

                        jackpot.TotalWin = jackpot.Jackpots.Sum(j => j.Amount);
                        lock (Game)
                        {
                            Game.Event(jackpot);
                        }

                        Console.WriteLine($"event sent: {line}");
                        continue;
                    }

                    var ev = words[0] switch
                    {
                        "cashin" => new PGameEvent { Balance = new PGameEventBalance { Place = uint.Parse(words[1]), Amount = long.Parse(words[2]) } },
                        "cashout" => new PGameEvent { Balance = new PGameEventBalance { Place = uint.Parse(words[1]), Amount = words.Length > 2 ? -long.Parse(words[2]) : -long.MaxValue } },
                        "jackpot" => new PGameEvent
                        {
                            Jackpot = new PGameEventJackpot
                            {
                                Jackpot = new PEventJackpot { JackpotName = "Jackpot", Module = PModule.PGamesPilot },
                                Place = uint.Parse(words[1]),
                                Amount = long.Parse(words[2])
                            }
                        },
                        "restart" => new PGameEvent { Restart = new PGameEventRestart { Ok = true } },
                        _ => throw new FormatException()
                    };
                    lock (Game)
                    {
                        Game.Event(ev);
                    }

                    Console.WriteLine($"event sent: {line}");
                }
                catch (Exception)
                {
                    Console.WriteLine(Usage);
                }
            }
        }
    }
}
