// The game client's jobs against the in-process demo server (LocalServerEnable), in simulated time.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using FruitSlots._SRC;
using org.ElvoMex.Core;
using RocketGame;
using RocketGame.Displays;
using RocketGame.PilotCommon.UI;
using RocketGame.UI.Players;
using SolreTec.Common.Internal.Client;
using SolreTec.RocketGame.InternalRocket;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using ZalmeNo.Internal.Proto.Stellar;
using ConsoleDevice = Example.ConsoleDevice;
using Program = Example.Program;

namespace Tests
{
    /// <summary>
    /// Tests that start the rocket client with Program.Rocket or Program.Client, or the fruit
    /// client with Program.Fruit, activate the scene, and then watch the model, the main FSM and
    /// the scene objects. Model, Run, PlayerState, SceneLoader and EngineLoop come from SceneTest,
    /// and each Run call is given a condition and a bound on how long it may wait.
    /// </summary>
    public class RocketTests : SceneTest
    {
        /// <summary>
        /// Holds the line-typing action that Program.Rocket returns. Lines such as "1 first" or "2
        /// second" name a place and a button, and "1 double" takes a running bet.
        /// </summary>
        private Action<string> _type;

        /// <summary>
        /// Gives null rather than throwing when no main FSM exists yet, so conditions polled before
        /// start-up simply read false.
        /// </summary>
        private static string Main => Settings.Fsm?.CurrentStateName;

        private static PPilotState State => Model.Get<PPilotState>("State");

        /// <summary>
        /// Builds the key from the place number, so place 2 reads "P2Balance".
        /// </summary>
        private static long Balance(int place) => Model.GetLong($"P{place}Balance");

        /// <summary>
        /// Single throws when no object, or more than one object, has this name under a parent of
        /// that name, so a duplicate makes the test fail. Root objects have no parent and never
        /// match.
        /// </summary>
        private static GameObject Child(string parent, string name) =>
            EngineLoop.GameObjects.Single(go => go.name == name && go.transform.parent?.gameObject.name == parent);

        /// <summary>
        /// Environment variables set just before this call are cleared as soon as it returns, so
        /// the client must read them while it is being built.
        /// </summary>
        private void Rocket()
        {
            // Keeps the action for typing console lines into the started client.
            _type = Program.Rocket(true);
            // Activation comes after the client is built, so the scene starts with the settings
            // that were just read.
            SceneLoader.Activate();
        }

        // The Ready state takes a press only 300 ms (real time) after the one before.
        private void Press(string line)
        {
            // Sleeping 320 ms leaves 20 ms of margin over the 300 ms that Ready needs between
            // presses.
            Thread.Sleep(320);
            _type(line);
        }

        /// <summary>
        /// Runs at most 20 zero-delta frames about 5 ms apart, roughly 100 ms of real time, and
        /// stops early once done is true. Settle(() =&gt; false) always runs all 20 frames.
        /// </summary>
        private static void Settle(Func<bool> done)
        {
            // The condition is checked before each frame, so a condition that is already true
            // costs no frame at all.
            for (var i = 0; i < 20 && !done(); i++)
            {
                Thread.Sleep(5);
                // A zero delta lets the client handle what has arrived without moving simulated
                // time forward.
                EngineLoop.Step(0f);
            }
        }

        /// <summary>
        /// Requires at least 3000 between EndTime and CurrentTime, so the presses that follow, each
        /// delayed by Press, still land while bets are open.
        /// </summary>
        private static bool BetOpen(int place) => Run(() => PlayerState(place) == "Ready" && State.GameState == PEventGameState.Bet
                                                         && State.EndTime - State.CurrentTime >= 3000, 60);

        /// <summary>
        /// Follows one whole round with no bets, from Ready through Play and turbo to the crash and
        /// the next round's Bet.
        /// </summary>
        [Fact]
        public void ClientReachesReadyAndFollowsARound()
        {
            Rocket();
            // Ready is reached only after the client has connected and has the game info, which
            // the next two checks confirm.
            Assert.True(Run(() => Main == "Ready", 10));
            Assert.True(GameClient.Instance.Connected);
            Assert.Equal(new[] { 100, 200, 500, 1000, 2000, 5000 }, Model.Get<int[]>("BetArray"));
            // The round id is kept so the test can show that Play belongs to the same round and
            // that the next Ready has id round + 1.
            var round = State.Id;
            Assert.True(Run(() => Main == "Play", 10));
            Assert.Equal(PEventGameState.Play, State.GameState);
            Assert.Equal(round, State.Id);

            // No bet is open: the round flies to its crash in turbo.
            Assert.True(Run(() => Main == "PlayTurbo", 2));
            Assert.True(State.IsTurbo);
            // The main FSM names the crash state Lose, while the server reports it as
            // PEventGameState.Win.
            Assert.True(Run(() => Main == "Lose", 60));
            Assert.Equal(PEventGameState.Win, State.GameState);
            Assert.True(Run(() => Main == "Ready", 10));
            Assert.Equal(PEventGameState.Bet, State.GameState);
            // The next round's id is exactly one above the previous one.
            Assert.Equal(round + 1, State.Id);
        }

        [Fact]
        public void PlayerBetsCancelsTakesAndFailsAboveBalance()
        {
            // The variable makes the server start place balances at 1000, which the tuple check
            // below relies on.
            Environment.SetEnvironmentVariable("GAME_START_BALANCE", "1000");
            try
            {
                Rocket();
            }
            finally
            {
                // Clearing the variable in finally keeps it from reaching later clients, even when
                // Rocket throws.
                Environment.SetEnvironmentVariable("GAME_START_BALANCE", null);
            }

            Assert.True(BetOpen(1));
            var start = Balance(1);
            var bet = Model.GetInt("P1Bet");
            // Checks the start balance of 1000 and the default bet of 100 together.
            Assert.Equal((1000L, 100), (start, bet));
            // The first press places the bet, so the balance drops from 1000 to 900.
            Press("1 first");
            Assert.True(Run(() => PlayerState(1) == "Bet" && Balance(1) == start - bet, 2));
            // A second press of the same button cancels the bet and brings the balance back to
            // 1000.
            Press("1 first");
            Assert.True(Run(() => PlayerState(1) == "Ready" && Balance(1) == start, 2));

            // Place 2 picks a 2000 bet while its balance (stale, as before a poll) shows more than the server's 1000.
            for (var i = 0; i < 4; i++)
            {
                // Four presses of the second button move place 2's bet up the bet array: 100, 200,
                // 500, 1000, 2000.
                Press("2 second");
            }

            Assert.Equal(2000, Model.GetInt("P2Bet"));
            // The raised local balance gets the bet past the client's own check, so the server,
            // which holds 1000, is the one that refuses the 2000 bet.
            Model.Set("P2Balance", 5000L);
            Press("2 first");
            // The refusal puts the place into Error, and the server's text appears under
            // "P2Error".
            Assert.True(Run(() => PlayerState(2) == "Error", 2));
            Assert.Equal("Insufficient balance", Model.GetString("P2Error"));

            // The take waits for 1.10x (a round that crashes before is followed by the next one), and the demo server's
            // clock stands still while the pushes on their way arrive and the take is answered.
            for (var round = 0; round < 5 && PlayerState(1) != "Take"; round++)
            {
                // Each attempt waits for a fresh bet window, because a lost bet leaves place 1 in
                // Lose until the next round.
                Assert.True(BetOpen(1));
                // The start is read again because earlier lost bets have lowered the balance.
                start = Balance(1);
                Press("1 first");
                // Value and Kf are in hundredths, so 110 means 1.10x. Reaching Lose first means
                // this round crashed before that point.
                Assert.True(Run(() => State.Value >= 110 || PlayerState(1) == "Lose", 60));
                // About 100 ms of zero-delta frames let the pushes already on their way arrive
                // before the take goes out.
                Settle(() => false);
                // The take skips Press's pause, so it goes out at once.
                _type("1 double");
                // Stops as soon as the answer has moved the place to Take or to Lose. After Lose,
                // the loop tries again in the next round, up to five rounds.
                Settle(() => PlayerState(1) is "Take" or "Lose");
            }

            // Read after the loop, this is the bet from the last round, the one that was taken.
            var taken = Model.Get<PPilotBet>("P1PilotBet");
            Assert.Equal("Take", PlayerState(1));
            Assert.Equal(PPilotBetStatus.Win, taken.Status);
            Assert.True(taken.Kf >= 110);
            // The win is bet times Kf divided by 100, rounded down by integer division. With a bet
            // of 100 and Kf 137, the win is 137.
            Assert.Equal((ulong)bet * taken.Kf / 100, taken.Win);
            // The balance ends as the last start minus the bet plus the win. For example, 900 −
            // 100 + 137 gives 937.
            Assert.True(Run(() => Balance(1) == start - bet + (long)taken.Win, 2));

            // The only bet is taken: the round turns turbo.
            Assert.True(Run(() => Main == "PlayTurbo", 2));
        }

        [Fact]
        public void ScreenShowsInfoMessagesSkinAndPlaceBorders()
        {
            // The two assertions further down expect both "Welcome" and "Good luck", so the value
            // is treated as two messages split at '|'.
            Environment.SetEnvironmentVariable("GAME_MESSAGES", "Welcome|Good luck");
            // The sprite names and the hidden Decal asserted below follow from this eight-number
            // list.
            Environment.SetEnvironmentVariable("GAME_ROCKET_SKIN", "1,2,-1,0,3,1,2,2");
            try
            {
                Rocket();
            }
            finally
            {
                Environment.SetEnvironmentVariable("GAME_MESSAGES", null);
                Environment.SetEnvironmentVariable("GAME_ROCKET_SKIN", null);
            }

            Assert.True(Run(() => Main == "Ready", 10));
            // Looks up the Image on the named part under the "Rocket" object.
            Image Skin(string type) => Child("Rocket", type).GetComponent<Image>();
            Assert.Equal(new[] { "Body1", "Nose2", "Flag0", "RightWing2" }, new[] { "Body", "Nose", "Flag", "RightWing" }.Select(t => Skin(t).sprite.name));
            // The Decal image is switched off rather than given a sprite.
            Assert.False(Skin("Decal").enabled);

            // Eight places connected: the outer borders of the row go, the others narrow to 5/8.
            Assert.Equal((false, true, false), (Child("P1", "_borderLeft").activeSelf, Child("P1", "_borderRight").activeSelf, Child("P8", "_borderRight").activeSelf));
            // The narrowed border is 12.2 × 5 / 8 = 7.625 wide, checked to three decimal places.
            Assert.Equal(12.2f * 5 / 8, ((RectTransform)Child("P4", "_borderLeft").transform).rect.size.x, 3);

            // Includes inactive texts, so a message counts even when it sits on an inactive child
            // of "Messages".
            bool Shows(string message) => EngineLoop.GameObjects.First(go => go.name == "Messages").GetComponentsInChildren<TMP_Text>(true).Any(t => t.text == message);
            Assert.True(Run(() => Shows("Welcome"), 40));
            Assert.True(Run(() => Shows("Good luck"), 40));

            // A long message stays narrowed under a larger group maximum.
            var sizer = EngineLoop.GameObjects.First(go => go.name == "Messages").GetComponent<TextAutoSizer>();
            // The private size fields are written by name, so the sizes checked here come from
            // these values and not from the scene's own values.
            SceneLoader.Set(sizer, "_fontSize", 40f);
            SceneLoader.Set(sizer, "_symbolSize", 10f);
            sizer.SetText("Twenty letters here!");
            sizer.SetMaxSize(30f);
            Assert.Equal(20f, sizer.PreferredSize);

            // A second display, deactivated, gets its black camera.
            var displays = Display.displays;
            // Swaps in a two-entry display list so that display index 1 exists for activation.
            Display.displays = new[] { displays[0], new Display() };
            Assert.True(DisplayActivating.Instance.ActivateDisplay(1));
            DisplayActivating.Instance.DeactivateDisplay(1);
            // The real list is restored before the assertion, so later code sees the original
            // displays even if the check fails.
            Display.displays = displays;
            // Only one root object may be named "_blackCamera", and its camera must target display
            // 1.
            Assert.Equal(1, EngineLoop.GameObjects.Single(go => go.name == "_blackCamera" && go.transform.parent == null).GetComponent<Camera>().targetDisplay);

            // A UFO drop paused for a frame (no time passes) goes on from where it was.
            EngineLoop.GameObjects.First(go => go.name == "UFODrop").GetComponent<UFODrop>().Init(new[] { new UFODrop.UFOPlData { PlayerID = 2, Amount = 500 } });
            // A real step gets the drop moving, so the zero-delta frame below happens in the
            // middle of the motion.
            EngineLoop.Step(0.05f);
            // This zero-length frame is the pause that the drop must come back from.
            EngineLoop.Step(0f);
            Run(() => false, 1);
            // The position must still be a number after the paused frame.
            Assert.False(float.IsNaN(Child("UFODrop", "_UFOTransform").transform.position.x));
        }

        [Fact]
        public void PlayerPanelFollowsItsPlaceBalanceAndWinSum()
        {
            Rocket();
            // A positive balance shows that place 1 has received its balance from the server.
            Assert.True(Run(() => Main == "Ready" && Balance(1) > 0, 10));
            var player = EngineLoop.GameObjects.First(go => go.name == "P1").GetComponent<RocketPlayer>();
            var balance = Child("P1", "tBalance").GetComponentsInChildren<TMP_Text>(true).Single();

            // A balance rise while the win info shows leaves the balance text free.
            Model.Set("P1Status", EPilotPlayerStateType.WinInfo);
            Model.EventManager.Invoke("OnP1BalanceUpAnim");
            Model.Set("P1Balance", 123400L);
            // The balance is in hundredths, so 123400 is shown as "1234.00 EUR".
            Assert.Equal("1234.00 EUR", balance.text);

            // The panel moved from place 0 back to place 1 hears no more of place 0.
            player.PlayerDeviceUpdate(new ConsoleDevice(0));
            player.PlayerDeviceUpdate(new ConsoleDevice(1));
            // An error set on place 0 after the move must not reach place 1's error text.
            Model.Set("P0Error", "Lost");
            Assert.NotEqual("Lost", Child("P1", "tError").GetComponent<TMP_Text>().text);

            // The win sum grows to the same size each time.
            var winSum = Child("P1", "winSumEffectAnim").GetComponent<WinSumEffectAnim>();
            // Plays the same win sum twice, one run after the other.
            for (var i = 0; i < 2; i++)
            {
                winSum.Play("5.00 EUR", 2f);
                Run(() => false, 1);
            }

            // After the second play, the scale is still the requested 2 and not grown further from
            // the first play's size.
            Assert.Equal(2f, winSum.GetComponentsInChildren<TMP_Text>(true).Single().transform.localScale.x, 3);
        }

        [Fact]
        public void LocalDemoRunsRoundsWithNoServer()
        {
            // The second argument registers RocketGameClientRegister as the client. The test then
            // expects the local demo server to be enabled.
            Program.Client(true, typeof(RocketGameClientRegister));
            SceneLoader.Activate();
            var states = new List<PPilotState>();
            // Binding before the first frame records every state from the start.
            Model.EventManager.Bind<PPilotState>("OnStateChanged", states.Add);
            EngineLoop.Step(0.05f);
            // The reconnect's result is not used, and the empty Subscribe ignores it.
            Settings.GlobalModel.Get<RocketGameClient>("GameClientHandler").RequestReconnect().Subscribe(_ => { });
            // Waits for at least one crash and for the last id to be at least two above the first,
            // so at least one round runs from start to end in between.
            Assert.True(Run(() => states.Count(s => s.GameState == PEventGameState.Win) > 0 && states.Last().Id >= states[0].Id + 2, 150));
            Assert.True(GameClient.Instance.Connected);
            Assert.True(Settings.GlobalModel.GetBool("LocalServerEnable"));
            // The last round may be unfinished and the first may have begun before recording
            // started, so both are left out. GroupBy keeps the groups in order of first
            // appearance.
            foreach (var round in states.Where(s => s.Id < states.Last().Id).GroupBy(s => s.Id).Skip(1))
            {
                // Distinct keeps first-seen order, so the comparison checks the order of the
                // phases as well as which phases appear.
                var phases = round.Select(s => s.GameState).Distinct();
                Assert.Equal(new[] { PEventGameState.Bet, PEventGameState.Play, PEventGameState.Win }, phases);
                var values = round.Select(s => s.Value).ToList();
                // Within a round, the value never falls: the list must equal its own sorted copy.
                Assert.Equal(values.OrderBy(v => v), values);
                // Every checked round ends at 100 or above, which is at least 1.00x.
                Assert.True(values.Last() >= 100);
            }
        }

        [Fact]
        public void FruitInfoSetsBetCostAndTooltipAndFieldKeepsIconScale()
        {
            Program.Fruit(true);
            SceneLoader.Activate();
            // The fruit client's info sets the bet cost to 100.
            Assert.True(Run(() => Model.GetInt("BetCost") == 100, 5));
            var tooltip = EngineLoop.GameObjects.First(go => go.name == "Bet").GetComponentsInChildren<TMP_Text>(true).First();
            // The bet cost of 100 appears in the tooltip as "Bet 1.00".
            Assert.Equal("Bet 1.00", tooltip.text);

            // After ResetThis and half a unit of running, the field icon is back at a scale of one
            // on every axis.
            EngineLoop.GameObjects.First(go => go.name == "Field").GetComponent<FieldSector>().ResetThis();
            Run(() => false, 0.5f);
            Assert.Equal(new Vector3(1f, 1f, 1f), Child("Field", "icon").transform.localScale);
        }
    }
}
