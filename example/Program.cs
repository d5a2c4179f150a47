// The start: does the host's part that Unity plays. `dotnet run --project example -- <scene> [local] [--seconds N]`
// creates the objects of a scene (rocket, fruit, loadtest, bots, fsm, ping), runs the engine loop and prints what the
// screen shows, until stdin closes or Ctrl+C (or for N seconds). In the rocket scene typed lines `<place> <button>` press
// buttons. `local` turns on the in-process demo server. SERVERS, DNS_SERVER and DNS_PORT default to this machine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using FruitSlots._SRC;
using FruitSlots.InternalFruit;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Layout;
using org.ElvoMex.ToolsWebGL;
using RocketGame;
using RocketGame._SRC.PilotCommon.Components;
using RocketGame.Displays;
using RocketGame.FsmMain;
using RocketGame.FsmPlayer;
using RocketGame.PilotCommon.Blends;
using RocketGame.PilotCommon.UI;
using RocketGame.Popup;
using RocketGame.UI.Players;
using RocketGame.UI.State;
using SolreTec.Common.Device;
using SolreTec.Common.GameComponents;
using SolreTec.Common.GameComponents.GameEvent.Popup;
using SolreTec.Common.Internal.Client;
using SolreTec.RocketGame._SRC.PilotCommon.Components;
using SolreTec.RocketGame.InternalRocket;
using SolreTec.RocketGame.PilotCommon;
using SolreTec.RocketGame.Skin;
using SolreTec.RocketGame.Test;
using SolreTec.RocketGame.Test.TestFsm;
using SolreTec.RocketGame.Test.TestRealPlayers;
using SolreTec.SingleGameCommon.Players;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using ZalmeNo.Internal.Proto.Stellar;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// Printed when the first argument names no scene, and when "--seconds" is the last
        /// argument and so has no value.
        /// </summary>
        private const string Usage = "usage: <rocket|fruit|loadtest|bots|fsm|ping> [local] [--seconds N]";
        /// <summary>
        /// Text of every screen entry printed by the last render pass, keyed by object path; Render
        /// prints only the lines that are new against it and reports keys that have vanished as
        /// "-".
        /// </summary>
        private static readonly Dictionary<string, string> _shown = new Dictionary<string, string>();
        /// <summary>
        /// Engine time of the last printout, starting at -1 so that the first call at time 0 passes
        /// the one-second check (0 - (-1) = 1, which is not less than 1).
        /// </summary>
        private static double _shownAt = -1;

        /// <summary>
        /// Fills in the connection variables, builds the scene named by the first argument, and
        /// starts a thread that hands typed lines to the engine loop. It then runs the loop,
        /// rendering the screen on each pass, until Ctrl+C, the end of stdin or the time limit
        /// stops it.
        /// </summary>
        public static void Main(string[] args)
        {
            Default("SERVERS", "127.0.0.1:9002");
            Default("DNS_SERVER", "127.0.0.1");
            Default("DNS_PORT", "9053");
            // Log output goes to the console at Info level and above; debug messages are dropped.
            BasicConfigurator.Configure(LogManager.GetRepository(typeof(Program).Assembly),
                new ConsoleAppender { Layout = new PatternLayout("%level %logger: %message%newline"), Threshold = Level.Info });
            // "local" is found anywhere in the arguments, but as the first argument it would be
            // read as the scene name and would print the usage.
            var local = args.Contains("local");
            var at = Array.IndexOf(args, "--seconds");
            if (at >= 0 && at + 1 == args.Length)
            {
                Console.WriteLine(Usage);
                return;
            }

            // A value of 0 means no time limit, because the loop condition treats seconds <= 0 as
            // unlimited.
            var seconds = at >= 0 ? double.Parse(args[at + 1]) : 0;
            // Only the rocket scene sets this handler; in every other scene typed lines are posted
            // but do nothing, because of typed?.Invoke.
            Action<string> typed = null;
            // When set, its string is shown as an extra "(inspector)" screen entry on each render
            // pass.
            Func<string> inspect = null;
            switch (args.FirstOrDefault())
            {
                case "rocket":
                    typed = Rocket(local);
                    // Lists the sprite name of each Image under the single object named "Rocket",
                    // inactive ones included, with "-" for a disabled image or one without a
                    // sprite; Single throws unless exactly one such object exists.
                    inspect = () => "Rocket images " + string.Join(" ", EngineLoop.GameObjects.Single(go => go.name == "Rocket")
                        .GetComponentsInChildren<Image>(true).Select(image => image.enabled && image.sprite ? image.sprite.name : "-"));
                    break;
                case "fruit":
                    Fruit(local);
                    break;
                case "loadtest":
                    SceneLoader.Create("TestServer", typeof(TestServerMain), typeof(IDB.IDB));
                    break;
                case "bots":
                    SceneLoader.Create("TestBots", typeof(TestBotMain));
                    break;
                case "fsm":
                    SceneLoader.Create("TestFsm", typeof(TestFsmMain));
                    inspect = () => "Settings.Fsm state " + org.ElvoMex.Core.Settings.Fsm?.CurrentStateName;
                    break;
                case "ping":
                    Ping(local);
                    break;
                default:
                    Console.WriteLine(Usage);
                    return;
            }

            SceneLoader.Activate();
            var running = true;
            Console.CancelKeyPress += (_, e) =>
            {
                // Cancelling the event keeps the process alive, so the loop ends by itself and
                // EngineLoop.Quit still runs.
                e.Cancel = true;
                running = false;
            };
            // Console.ReadLine blocks, so it runs on a background thread; each line is posted to
            // the engine loop so that the handler runs on the loop's thread.
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    // Each posted action gets its own copy, because the closure would otherwise
                    // capture the loop variable that the next ReadLine overwrites.
                    var text = line;
                    EngineLoop.Post(() => typed?.Invoke(text), 0f);
                }

                // When stdin closes, running stays true only if a time limit was given, so piped
                // input with "--seconds" still runs for the full time.
                running &= seconds > 0;
            }) { IsBackground = true }.Start();
            EngineLoop.Run(() =>
            {
                Render(Time.time, inspect);
                // Returns false once Ctrl+C or the end of stdin has cleared running, or once
                // Time.time reaches the limit.
                return running && (seconds <= 0 || Time.time < seconds);
            });
            EngineLoop.Quit();
        }

        private static void Default(string name, string value)
        {
            // An existing environment value is kept; the default is used only when the variable is
            // unset.
            Environment.SetEnvironmentVariable(name, Environment.GetEnvironmentVariable(name) ?? value);
        }

        /// <summary>
        /// Creates the "GameClient" object with GameClient first and then the given components, and
        /// sets its private _enableDebugLogicServer field to local; the object is returned so that
        /// callers can reach its components.
        /// </summary>
        public static GameObject Client(bool local, params Type[] components)
        {
            var go = SceneLoader.Create("GameClient", new[] { typeof(GameClient) }.Concat(components).ToArray());
            SceneLoader.Set(go.GetComponent<GameClient>(), "_enableDebugLogicServer", local);
            return go;
        }

        /// <summary>
        /// Builds the rocket scene by hand, wires the serialized fields through SceneLoader.Set,
        /// and returns the handler for typed "&lt;place&gt; &lt;button&gt;" lines.
        /// </summary>
        public static Action<string> Rocket(bool local)
        {
            Client(local, typeof(RocketGameClientRegister), typeof(WebPlatformService));
            var devices = SceneLoader.Create("Game", typeof(RocketGameMain), typeof(RocketGameUpdater), typeof(BotsEvents),
                typeof(RocketRestartEventController), typeof(PlayerDevicesController), typeof(DisplayActivating), typeof(DisplayBinder),
                typeof(UFODropEventController));
            SceneLoader.Create("Canvas", typeof(CrossSceneCanvas));
            SceneLoader.Create("MainKf", typeof(MainKf), typeof(StateViewBinder), typeof(RocketJpSpaceEnabler));
            SceneLoader.Create("Messages", typeof(GameMessages), typeof(TextRectAutoSizer), typeof(TextAutoSizer), typeof(TextAutoSizerGroupSync),
                typeof(AxAnimBlendLocalPosDelay));
            var rocket = SceneLoader.Create("Rocket", typeof(RocketSkinBuilder), typeof(TransformCopier), typeof(AxAnimBlendLocalPosDelay));
            var types = Enum.GetValues<ComponentType>();
            var skins = SceneLoader.Blank<RocketComponentsData>("RocketComponentsData");
            // For each ComponentType the skin data gets four blank sprites named by type and index
            // (type, then 0 to 3), which the inspector line can then show by name.
            SceneLoader.Set(skins, "_elements", types.Select(type => new RocketComponentsData.ElementSkins
                { Type = type, Sprites = Enumerable.Range(0, 4).Select(i => SceneLoader.Blank<Sprite>($"{type}{i}")).ToArray() }).ToList());
            SceneLoader.Set(rocket.GetComponent<RocketSkinBuilder>(), "_skinComponentsData", skins);
            // Each ComponentType also gets one Image child under Rocket; SetParent with false
            // keeps the child's local transform values.
            SceneLoader.Set(rocket.GetComponent<RocketSkinBuilder>(), "_rocketElements", types.Select(type =>
            {
                var image = SceneLoader.Create(type.ToString(), typeof(Image));
                image.transform.SetParent(rocket.transform, false);
                return new RocketElements { Type = type, Images = new[] { image.GetComponent<Image>() } };
            }).ToList());
            var ufo = SceneLoader.Create("UFODrop", typeof(UFODrop));
            SceneLoader.Set(devices.GetComponent<UFODropEventController>(), "_ufoDrop", ufo.GetComponent<UFODrop>());
            // Objects collected here are deactivated only after the scene has been activated.
            var hidden = new List<GameObject> { ufo };
            var players = new List<PlayerMain>();
            // Places run from 1 to 8; each panel has a JpMinBet child and a Popup child, and the
            // popup is set as the panel's jackpot popup with an animation time of 3.
            for (var place = 1; place <= 8; place++)
            {
                var panel = SceneLoader.Create("P" + place, typeof(RocketPlayerMain), typeof(RocketPlayer), typeof(RocketPlayerInputAnim),
                    typeof(RocketPlayerFilling), typeof(RocketGrab), typeof(PlayerPopupController));
                var popup = SceneLoader.Create("Popup", typeof(PlayerScriptableAnimPopup));
                SceneLoader.Create("JpMinBet", typeof(JpMinBetPlayerPanel)).transform.SetParent(panel.transform, false);
                popup.transform.SetParent(panel.transform, false);
                SceneLoader.Set(panel.GetComponent<PlayerPopupController>(), "_jackpotPopup", popup.GetComponent<PlayerScriptableAnimPopup>());
                SceneLoader.Set(popup.GetComponent<PlayerScriptableAnimPopup>(), "timeAnim", 3f);
                SceneLoader.Set(panel.GetComponent<RocketPlayerMain>(), "_index", place);
                // Players are added in place order, so list position place - 1 matches the place
                // number used by the typed-line handler.
                players.Add(panel.GetComponent<RocketPlayerMain>());
                hidden.Add(popup);
            }

            SceneLoader.Set(devices.GetComponent<PlayerDevicesController>(), "_players", players);
            // One console device per player, created with that player's Index.
            var consoleDevices = players.Select(p => new ConsoleDevice(p.Index)).ToList();
            SceneLoader.Activate();
            hidden.ForEach(go => go.SetActive(false));
            // The devices are connected from an action posted with delay 0 to the engine loop, not
            // while the scene is being built.
            EngineLoop.Post(() => consoleDevices.ForEach(devices.GetComponent<PlayerDevicesController>().Connect), 0f);
            return line =>
            {
                var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                // Example: the line "3 first" gives words ["3", "first"], so place is 3 and
                // consoleDevices[2].Press("first") runs, which parses "firstButton"
                // case-insensitively to FirstButton; places outside 1 to Count print this hint
                // instead.
                if (words.Length == 2 && int.TryParse(words[0], out var place) && place >= 1 && place <= consoleDevices.Count)
                {
                    consoleDevices[place - 1].Press(words[1]);
                }
                else
                {
                    Console.WriteLine("type <place 1-8> <first|second|double|ScrollMoveUp|ScrollMoveDown>");
                }
            };
        }

        public static void Fruit(bool local)
        {
            // Alongside the client it creates the Bet and Field objects, then sends four requests
            // once the client is connected; replies are ignored and errors go to Debug.LogError.
            Client(local, typeof(FruitGameClientRegister));
            SceneLoader.Create("Bet", typeof(BetTooltip));
            SceneLoader.Create("Field", typeof(FieldSector));
            WhenConnected(() =>
            {
                // The handler is read from the global model under "GameClientHandler"; the cast
                // throws if it is not a FruitGameClient.
                var client = (FruitGameClient)org.ElvoMex.Core.Settings.GlobalModel.Get<IGameClientHandler>("GameClientHandler");
                client.Request(new PInstantFruitSlotGameRequest { Info = new PInstantFruitSlotInfo() }).Subscribe(_ => { }, Debug.LogError);
                client.Request(new PDoubleGameRequest()).Subscribe(_ => { }, Debug.LogError);
                client.RequestReconnect().Subscribe(_ => { }, Debug.LogError);
                client.RequestPin().Subscribe(_ => { }, Debug.LogError);
            });
        }

        /// <summary>
        /// Checks every 0.5 s and posts itself again until GameClient.Instance.Connected is true,
        /// with no limit on the number of tries.
        /// </summary>
        private static void WhenConnected(Action action)
        {
            EngineLoop.Post(() =>
            {
                if (GameClient.Instance.Connected)
                {
                    action();
                }
                else
                {
                    WhenConnected(action);
                }
            }, 0.5f);
        }

        public static void Ping(bool local)
        {
            var go = Client(local, typeof(ServerPingTest));
            // PingStart is posted to the engine loop, so it runs only once the loop is running.
            EngineLoop.Post(() => go.GetComponent<ServerPingTest>().PingStart(), 0f);
        }

        // The stand-in renderer: at most once a second, the lines of active texts that changed (and `inspect`, as an inspector shows).
        private static void Render(double now, Func<string> inspect)
        {
            // Skips the pass unless a second has passed since the last printout; _shownAt moves
            // only when something is printed, so after a quiet stretch every pass checks the texts
            // again.
            if (now - _shownAt < 1)
            {
                return;
            }

            var texts = new Dictionary<string, string>();
            // Walks down from each root object; inactive objects are skipped, as are disabled
            // texts and empty texts.
            foreach (var root in EngineLoop.GameObjects.Where(go => go.transform.parent == null))
            {
                foreach (var text in root.GetComponentsInChildren<TMP_Text>(false).Where(t => t.enabled && !string.IsNullOrEmpty(t.text)))
                {
                    var path = text.name;
                    // Builds the path from the object names up to the root, for example
                    // "P1/JpMinBet/Text".
                    for (var parent = text.transform.parent; parent != null; parent = parent.parent)
                    {
                        path = parent.name + "/" + path;
                    }

                    // A path that is already taken gets "#" and the current entry count appended
                    // (for example "P1/Win#5" when five entries exist), and rich-text tags are
                    // removed.
                    texts[texts.ContainsKey(path) ? path + "#" + texts.Count : path] = Regex.Replace(text.text, "<[^>]*>", "");
                }
            }

            if (inspect != null)
            {
                texts["(inspector)"] = inspect();
            }

            // For each key the trimmed, non-empty lines that were absent from the previous text
            // are kept; Except also drops repeated lines. For example, "Bet 10\nWin 0" followed by
            // "Bet 10\nWin 5" prints only "Win 5", and keys shown before but missing now print as
            // "key: -".
            var changed = texts.Select(t => (t.Key, Lines: t.Value.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                    .Except(_shown.GetValueOrDefault(t.Key, "").Split('\n', StringSplitOptions.TrimEntries)).ToList()))
                .Where(t => t.Lines.Count > 0).Select(t => $"  {t.Key}: {string.Join(" | ", t.Lines)}")
                .Concat(_shown.Keys.Where(k => !texts.ContainsKey(k)).Select(k => $"  {k}: -")).ToList();
            if (changed.Count > 0)
            {
                // The time is printed rounded to whole seconds.
                Console.WriteLine($"[screen {now:0}s]\n{string.Join("\n", changed)}");
                _shownAt = now;
            }

            // The stored texts are replaced by this pass's texts even when nothing was printed.
            _shown.Clear();
            foreach (var text in texts)
            {
                _shown[text.Key] = text.Value;
            }
        }
    }
}
