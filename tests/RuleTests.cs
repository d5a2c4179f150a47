// The rules and branches the jobs rest on: models, state machines, paths, responses by trx, packets, framing and the
// player FSM's error answers.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Google.Protobuf;
using org.ElvoMex.Core;
using org.ElvoMex.Core.FiniteStateMachine;
using org.ElvoMex.Core.Model;
using org.ElvoMex.Core.Path;
using org.ElvoMex.Internal.Transports;
using org.ElvoMex.Tools.Internal;
using org.ElvoMex.Tools.Internal.Proto.PHttp;
using RocketGame.FsmPlayer;
using SolreTec.Common.Device;
using SolreTec.Common.Internal.Client;
using SolreTec.GameStats;
using SolreTec.RocketGame.InternalRocket;
using UniRx;
using UnityEngine;
using Xunit;
using ZalmeNo.Internal.Proto.Stellar;

namespace Tests
{
    /// <summary>
    /// Unit tests of the model, FSM, path, response matching, packet compression, TCP framing and
    /// the player FSM's handling of take errors, each built directly without a running client.
    /// </summary>
    public class RuleTests : SceneTest
    {
        /// <summary>
        /// Static, so all Step states write to one log. The FSM test clears it before it starts.
        /// </summary>
        private static readonly List<string> Notes = new List<string>();

        /// <summary>
        /// An FSMState whose name is given to it. The setUp callback runs in the constructor, so
        /// each test registers its handlers while the state is being built.
        /// </summary>
        private class Step : FSMState
        {
            private readonly string _name;

            public Step(string name, Action<Step> setUp)
            {
                _name = name;
                setUp(this);
            }

            public override string StateName => _name;

            /// <summary>
            /// Each helper logs its note first and then runs the optional follow-up, so a state
            /// change made in the follow-up appears after the note.
            /// </summary>
            public void Enter(string note, Action then = null) => AddEnter(() => { Notes.Add(note); then?.Invoke(); });
            public void Exit(string note) => AddExit(() => Notes.Add(note));
            public void Loop(string note, float interval, Action then = null) => AddLoop(() => { Notes.Add(note); then?.Invoke(); }, interval);
            public void One(string note, float delay) => AddOne(() => Notes.Add(note), delay);
        }

        /// <summary>
        /// Records every observer call in the order it arrives, with completion logged as the
        /// string "done".
        /// </summary>
        private class Answers : IObserver<PClientResponse>
        {
            public readonly List<object> Got = new List<object>();
            public void OnNext(PClientResponse value) => Got.Add(value);
            public void OnError(Exception error) => Got.Add(error);
            public void OnCompleted() => Got.Add("done");
        }

        // The device's sender, answering every pilot request with one status.
        private class Server : IGameClientMainRequester
        {
            /// <summary>
            /// Set by each take case before the request, so every answer carries that status.
            /// </summary>
            public PPilotStatus Status;
            public bool Connected => true;
            public ByteString GetToken() => ByteString.Empty;

            /// <summary>
            /// Answers at once and copies the request's Trx, so the reply matches the request that
            /// was sent.
            /// </summary>
            public IObservable<PClientResponse> Request(PClientRequest request, ByteString trx = null, bool addConnection = true) =>
                Observable.Return(new PClientResponse { Trx = request.Trx, Pilot = new PPilotGameResponse { Status = Status } });
        }

        [Fact]
        public void DynamicModelRaisesChangesAndKeepsDefaults()
        {
            // Starting values come from the dictionary, so "Max" is 8 before any Set.
            var model = new GameModel(new Dictionary<string, object> { { "Max", 8 } });
            var got = new List<object>();
            // The delegate is kept in a variable so the same instance can be unbound later.
            Action<long> onBalance = v => got.Add(v);
            // Setting "Balance" raises "OnBalanceChanged" with the new value.
            model.EventManager.Bind("OnBalanceChanged", onBalance);
            model.EventManager.Bind<int, string>("OnPair", (a, b) => got.Add($"{a}{b}"));
            Assert.Equal(8, model.GetInt("Max"));
            Assert.Equal(5, model.GetInt("Missing", 5));
            // A stored null counts as missing, so Get with a default gives "x".
            model.Set("Name", null);
            Assert.Equal("x", model.Get("Name", "x"));
            // The Set raises 300. SilentSet stores 400 without an event, and Refresh then raises
            // the stored 400.
            model.Set("Balance", 300L);
            model.SilentSet("Balance", 400L);
            model.Refresh("Balance");
            model.Invoke("OnPair", 1, "a");
            // Once the handler is unbound, setting 500 adds nothing to the list.
            model.EventManager.UnBind("OnBalanceChanged", onBalance);
            model.Set("Balance", 500L);
            Assert.Equal(new object[] { 300L, 400L, "1a" }, got);
            // A stored long is read through GetInt.
            Assert.Equal(500, model.GetInt("Balance"));
        }

        [Fact]
        public void FsmRunsEnterExitLoopAndOneInOrder()
        {
            Notes.Clear();
            // Trace of the expected log. A's loop fires on each 0.1 update, and its One fires
            // after the loop in the third update, once 0.3 passes 0.25. Entering B switches to C
            // inside B's first enter action, so "B in 2" never runs.
            var fsm = new FSM();
            fsm.Add(new Step("A", s =>
            {
                s.Enter("A in");
                s.Exit("A out");
                s.Loop("A loop", 0.1f);
                s.One("A one", 0.25f);
            }));
            fsm.Add(new Step("B", s =>
            {
                s.Enter("B in", () => s.Parent.Change("C"));
                s.Enter("B in 2");
                s.Exit("B out");
            }));
            fsm.Add(new Step("C", s =>
            {
                s.Enter("C in");
                s.Loop("C loop", 0.1f, () => s.Parent.Change("A"));
                s.Loop("C loop 2", 0.1f);
            }));
            // Start runs A's enter action at once and logs "A in".
            fsm.Start("A");
            for (var i = 0; i < 4; i++)
            {
                fsm.DoUpdate(0.1f);
            }

            // B's first enter action changes to C, so the FSM is already in C when Change returns.
            fsm.Change("B");
            Assert.Equal("C", fsm.CurrentStateName);
            // The first update fires "C loop", which changes to A, so "C loop 2" does not run. C
            // has no exit action to log.
            fsm.DoUpdate(0.1f);
            // A's loop timer starts again on entry and fires after 0.1. A's One needs 0.25 and
            // does not fire.
            fsm.DoUpdate(0.1f);
            Assert.Equal(new[]
            {
                "A in", "A loop", "A loop", "A loop", "A one", "A loop", "A out",
                "B in", "B out", "C in", "C loop", "A in", "A loop"
            }, Notes);
        }

        [Fact]
        public void PathRunsWaitsActionsAndLoops()
        {
            var log = new List<string>();
            // Builds a path that waits 1, runs "a", eases from 0 to 10 over 1, and then runs "b".
            var path = CPath.Create().Wait(1f).Action(() => log.Add("a")).EasingLinear(1f, 0f, 10f, v => log.Add($"{v}")).Action(() => log.Add("b"));
            path.DoUpdate(0.75f);
            // By a total of 1.5 the wait has ended at 1.0, and the 0.5 left over carries into the
            // easing, which logs 5.
            path.DoUpdate(0.75f);
            Assert.Equal(new[] { "a", "5" }, log);
            // The easing needs only 0.5 more, so it reaches 10 and "b" runs in the same update.
            path.DoUpdate(0.75f);
            Assert.Equal(new[] { "a", "5", "10", "b" }, log);
            Assert.True(path.IsDone);

            // A loop that waits 0.5 and then logs "c", starting again each time.
            var loop = CPath.CreateLoop().Wait(0.5f).Action(() => log.Add("c"));
            for (var i = 0; i < 6; i++)
            {
                loop.DoUpdate(0.25f);
            }

            // Six updates of 0.25 make 1.5, which is three waits of 0.5.
            Assert.Equal(3, log.Count(l => l == "c"));
            Assert.False(loop.IsDone);
            // After Clear, another second of updates logs nothing more.
            loop.Clear();
            loop.DoUpdate(1f);
            Assert.Equal(3, log.Count(l => l == "c"));
        }

        [Fact]
        public void ResponsesMatchByTrxAndTimeOut()
        {
            // The first argument marks a response as expired, and the 5 is the time limit for each
            // request.
            var processor = new ClientResponseProcessor<PClientRequest, PClientResponse>(r => r.IsExpired = true, 5f)
            {
                GetRequestId = r => r.Trx,
                GetResponseId = r => r.Trx
            };
            // Three one-byte trx values: 1, 2 and 3.
            var trx = Enumerable.Range(1, 3).Select(i => ByteString.CopyFrom((byte)i)).ToArray();
            var answers = trx.Select((t, i) =>
            {
                var holder = processor.Register(new PClientRequest { Trx = t });
                // Order 1, 2 and 3 follows the order of registration.
                holder.ResponseOrder = i + 1;
                holder.Observer = new Answers();
                return (Answers)holder.Observer;
            }).ToArray();
            // The second request is answered first. Its observer gets the response, which is not
            // marked expired, and then completes.
            processor.ProcessResponse(new PClientResponse { Trx = trx[1] });
            // A trx that matches no request is ignored.
            processor.ProcessResponse(new PClientResponse { Trx = ByteString.CopyFrom(9) });
            processor.UpdateTime(3f);
            // The reply for the first request still reaches its observer at time 3, with the
            // expire callback applied to it.
            processor.ProcessResponse(new PClientResponse { Trx = trx[0] });
            Assert.Equal(1, processor.PendingCount);
            // Time reaches 3 + 2 = 5, the limit, so the third request, which was never answered,
            // ends with a TimeoutException.
            processor.UpdateTime(2f);

            Assert.Equal(0, processor.PendingCount);
            Assert.False(((PClientResponse)answers[1].Got[0]).IsExpired);
            Assert.Equal("done", answers[1].Got[1]);
            Assert.True(((PClientResponse)answers[0].Got[0]).IsExpired);
            Assert.IsType<TimeoutException>(Assert.Single(answers[2].Got));
        }

        [Fact]
        public void PacketCompressionRoundTrips()
        {
            // "balance " repeated 500 times gives 4000 characters, which compress well.
            var response = new PClientResponse { StatusDescription = string.Concat(Enumerable.Repeat("balance ", 500)) };
            var packet = new PHTTPPacket { Compression = PHTTPCompressionType.Gzip, Payload = ByteString.CopyFrom(InternalUtils.Compress(response.ToByteString())) };
            // The gzip payload must be smaller than a tenth of the uncompressed message.
            Assert.True(packet.Payload.Length < response.CalculateSize() / 10);
            // A round trip through bytes keeps the compression type and, after decompression, an
            // equal response.
            var parsed = PHTTPPacket.Parser.ParseFrom(packet.ToByteArray());
            Assert.Equal(PHTTPCompressionType.Gzip, parsed.Compression);
            Assert.Equal(response, PClientResponse.Parser.ParseFrom(InternalUtils.Decompress(parsed.Payload)));
        }

        [Fact]
        public void NativeTransportFramesAcrossSplitReads()
        {
            // Port 0 lets the system choose a free port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var received = new List<string>();
            var disconnects = 0;
            var transport = new NativeTcpTransport();
            // The data callback adds under a lock, because the transport calls it from its reader
            // while the test reads the list from its own thread.
            transport.Init(new TcpConfig { Host = "127.0.0.1", Port = ((IPEndPoint)listener.LocalEndpoint).Port }, () => { }, () => disconnects++,
                data => { lock (received) received.Add(Encoding.ASCII.GetString(data)); });
            using var server = listener.AcceptTcpClient();
            listener.Stop();
            // NoDelay sends each small write at once, so the cuts below arrive as separate pieces.
            server.NoDelay = true;
            var stream = server.GetStream();
            // Each frame is a 4-byte length from BitConverter followed by the ASCII text.
            byte[] Frame(string text) => BitConverter.GetBytes(text.Length).Concat(Encoding.ASCII.GetBytes(text)).ToArray();
            // The frames are 9, 5 and 3004 bytes long, 3018 bytes in all.
            var bytes = Frame("hello").Concat(Frame("x")).Concat(Frame(new string('z', 3000))).ToArray();
            // The cuts split the first length prefix after 2 bytes, split "hello" after "hel", end
            // one cut a single byte into the third prefix, and send the 3000-letter body in two
            // pieces.
            foreach (var cut in new[] { (0, 2), (2, 5), (7, 8), (15, 1000), (1015, bytes.Length - 1015) })
            {
                stream.Write(bytes, cut.Item1, cut.Item2);
                // The pause lets each piece reach the reader before the next one is written.
                Thread.Sleep(50);
            }

            Assert.True(SpinWait.SpinUntil(() => { lock (received) return received.Count == 3; }, 3000));
            Assert.Equal(new[] { "hello", "x", new string('z', 3000) }, received);

            Assert.True(SpinWait.SpinUntil(transport.IsConnected, 3000));
            transport.Send(new ArraySegment<byte>(Encoding.ASCII.GetBytes("ping")));
            var sent = new byte[8];
            // Read can return fewer bytes than asked for, so the loop keeps reading until all 8
            // bytes of the framed "ping" have arrived.
            for (var read = 0; read < sent.Length;)
            {
                read += stream.Read(sent, read, sent.Length - read);
            }

            // The transport sends the same framing it reads: a 4-byte length followed by the text.
            Assert.Equal(Frame("ping"), sent);

            // Disconnecting does not wait out the reader, and a reconnect that fails after it reports no lost connection.
            var clock = Stopwatch.StartNew();
            transport.Disconnect();
            Assert.True(clock.ElapsedMilliseconds < 1000, $"Disconnect took {clock.ElapsedMilliseconds} ms");
            // The listener is already stopped, so this connection attempt fails.
            transport.Connect();
            // Twenty updates of 0.02 give the transport time to process the failed attempt.
            for (var frame = 0; frame < 20; frame++)
            {
                Thread.Sleep(20);
                transport.Update(0.02f);
            }

            transport.Dispose();
            // The count proves that neither the disconnect nor the failed reconnect raised the
            // lost-connection callback.
            Assert.Equal(0, disconnects);
        }

        [Fact]
        public void PlayerTakeErrorsChooseTheNextState()
        {
            // One server object serves as both the model's GameClient and the requester of the
            // RocketGameClient.
            var server = new Server();
            var model = new GameModel(new Dictionary<string, object>
            {
                { "State", new PPilotState { GameState = PEventGameState.Play, Value = 150 } },
                { "BetArray", new[] { 100 } },
                { "P1GameStats", new GameStats() },
                { "GameClient", server },
                { "RocketGameClient", new RocketGameClient(new SimpleModel(), server) }
            });
            var fsm = new FSM();
            // Registers all six player states for place 1, so each take answer can lead to any of
            // them.
            new FSMState[]
            {
                new SPReady(1, model), new SWait(1, model), new RocketGame.FsmPlayer.SPlay(1, model), new STakeWait(1, model),
                new STakeWin(1, model), new RocketGame.FsmPlayer.SLose(1, model)
            }.ToList().ForEach(fsm.Add);

            // The round's state may change while the take is on its way.
            string Take(PPilotStatus status, PEventGameState stateAtAnswer)
            {
                // Each call first resets the round to Play and places a fresh accepted bet, so the
                // cases do not carry over into one another.
                server.Status = status;
                model.Get<PPilotState>("State").GameState = PEventGameState.Play;
                model.Set("P1PilotBet", new PPilotBet { Id = 1, Place = 1, Bet = 100, Status = PPilotBetStatus.Accept });
                fsm.Start("Play");
                // The double button press sends the take from Play.
                fsm.Invoke("OnDeviceEvent", ECustomInputCode.DoubleButton, false);
                // The round state is switched after the take has been sent and before Run steps
                // the FSM, so the answer is judged against this state.
                model.Get<PPilotState>("State").GameState = stateAtAnswer;
                // Waits until the place has left TakeWait, bounded by 1.
                Run(() => fsm.CurrentStateName != "TakeWait", 1);
                return fsm.CurrentStateName;
            }

            // WrongState leads to Lose.
            Assert.Equal("Lose", Take(PPilotStatus.WrongState, PEventGameState.Play));
            // WrongBetState leads to Wait while the round is still in Play, and to Ready once the
            // round has reached Win.
            Assert.Equal("Wait", Take(PPilotStatus.WrongBetState, PEventGameState.Play));
            Assert.Equal("Ready", Take(PPilotStatus.WrongBetState, PEventGameState.Win));
            // NotFound returns the place to Play.
            Assert.Equal("Play", Take(PPilotStatus.NotFound, PEventGameState.Play));
        }
    }
}
