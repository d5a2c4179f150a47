// Test environment: every address on this machine, a fresh working folder, one engine loop shared by all tests (so no
// parallel runs), and the game server stand-in as a child process for the tests whose job is the TCP path.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using org.ElvoMex.Core;
using org.ElvoMex.Core.FiniteStateMachine;
using org.ElvoMex.Core.Model;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public static class Env
    {
        /// <summary>
        /// Port 0 lets the OS pick a free port. The socket is released on return so the game server
        /// can bind that number.
        /// </summary>
        public static readonly int Port = FreePort(SocketType.Stream, ProtocolType.Tcp);
        public static readonly int DnsPort = FreePort(SocketType.Dgram, ProtocolType.Udp);
        /// <summary>
        /// A new GUID per run keeps each run's folder apart.
        /// </summary>
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "program-tests-" + Guid.NewGuid().ToString("N"));

        // Before anything reads them (Cfg keeps the server list): a running server and one nobody listens on.
        [ModuleInitializer]
        internal static void Init()
        {
            Environment.SetEnvironmentVariable("SERVERS", $"127.0.0.1:{Port},127.0.0.2:{Port}");
            Environment.SetEnvironmentVariable("DNS_SERVER", "127.0.0.1");
            Environment.SetEnvironmentVariable("DNS_PORT", DnsPort.ToString());
            Directory.CreateDirectory(Root);
            // Relative paths written by the code under test land in Root.
            Environment.CurrentDirectory = Root;
            // Root is removed once at process exit, not after each test, so tests in one run share
            // its files.
            AppDomain.CurrentDomain.ProcessExit += (_, _) =>
            {
                try
                {
                    Directory.Delete(Root, true);
                }
                catch (IOException)
                {
                    // a background writer of the load-test tools may still hold a file
                }
            };
        }

        private static int FreePort(SocketType type, ProtocolType protocol)
        {
            using var socket = new Socket(AddressFamily.InterNetwork, type, protocol);
            socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
            return ((IPEndPoint)socket.LocalEndPoint).Port;
        }
    }

    // Base of tests that load scenes: the engine's objects and the global models are dropped after each test.
    public abstract class SceneTest : IDisposable
    {
        protected static DynamicModel Model => Settings.Model;

        protected static string PlayerState(int place) => Model.Get<FSM>($"player_{place}_fsm")?.CurrentStateName;

        // Steps frames until done() or `seconds` of loop time; in real time for TCP, else fast with simulated time.
        protected static bool Run(Func<bool> done, float seconds, bool realTime = false)
        {
            // The limit is loop time. In simulated mode each step adds 0.05 s, so 10 seconds is at
            // most 200 steps.
            var end = Time.time + seconds;
            var clock = Stopwatch.StartNew();
            while (!done())
            {
                // Checked after done(), so a condition already true returns true with no step.
                if (Time.time >= end)
                {
                    return false;
                }

                Thread.Sleep(realTime ? 15 : 1);
                // In real time the step gets the wall time since the last step, which includes the
                // sleep and the done() check.
                EngineLoop.Step(realTime ? (float)clock.Elapsed.TotalSeconds : 0.05f);
                clock.Restart();
            }

            return true;
        }

        public virtual void Dispose()
        {
            // The loop is stopped before the models are replaced, so the next test starts from
            // empty models and no state machine.
            EngineLoop.Quit();
            Settings.Model = new SimpleModel();
            Settings.GlobalModel = new SimpleModel();
            Settings.Fsm = null;
        }
    }

    // The game server stand-in (stubs/GameServer) on Env.Port, with typed commands.
    public sealed class GameServerProcess : IDisposable
    {
        private readonly Process _process;

        public GameServerProcess()
        {
            var started = new ManualResetEventSlim();
            _process = new Process
            {
                StartInfo = new ProcessStartInfo("dotnet", $"GameServer.dll {Env.Port} {Env.DnsPort}")
                {
                    WorkingDirectory = AppContext.BaseDirectory,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true
                }
            };
            // The constructor blocks until the server prints its start line. Output is read only
            // for that line.
            _process.OutputDataReceived += (_, e) =>
            {
                if (e.Data?.StartsWith("game server on") == true)
                {
                    started.Set();
                }
            };
            _process.Start();
            // OutputDataReceived fires only after asynchronous reading has begun.
            _process.BeginOutputReadLine();
            Assert.True(started.Wait(20000), "the game server did not start");
        }

        public void Type(string command) => _process.StandardInput.WriteLine(command);

        public void Dispose()
        {
            // The whole process tree is killed, since "dotnet" hosts the server. The wait lets the
            // port be freed before the process ends.
            _process.Kill(true);
            _process.WaitForExit();
        }
    }

    /// <summary>
    /// Tests in the "server" collection share one server process. It starts before the first of
    /// them and is disposed after the last.
    /// </summary>
    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<GameServerProcess>
    {
    }
}
