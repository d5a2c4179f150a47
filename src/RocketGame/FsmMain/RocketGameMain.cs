/*
 * Unity behaviour that owns the main game state machine and ties it to engine callbacks and server
 * state updates. On Awake it builds a fresh model seeded with an empty pilot state and a player
 * limit, creates the FSM and registers its states. On Start it finds or creates the shared game
 * client, binds it to the new model, publishes it under the keys that the states read, and starts
 * at "Init". After that, per-frame updates drive the FSM. Server state ticks and status changes
 * arrive through the overridden hooks and are forwarded as "OnStateTick" and "OnStateChanged"
 * events for the states to handle.
 */
using org.ElvoMex.Core;
using org.ElvoMex.Core.FiniteStateMachine;
using RocketGame.UI.State;
using SolreTec;
using SolreTec.Common.GameComponents;
using SolreTec.Common.Internal.Client;
using SolreTec.RocketGame.InternalRocket;
using ZalmeNo.Internal.Proto.Stellar;
using System;
using System.Collections.Generic;
using org.ElvoMex.Core.Model;
using RocketGame.Game.Flight;
using RocketGame.ScreenEffect;
using UnityEngine;

namespace RocketGame.FsmMain
{
    public class RocketGameMain : ARocketStateBehaviour
    {
        /// <summary>
        /// Awake runs before Start, so `Init` has created `Settings.Fsm` and `Settings.Model`
        /// before `StartFsm` uses them.
        /// </summary>
        public RocketGameMain()
        {
            AddAwake(Init);

            AddStart(StartFsm);
            AddDestroy(ReturnCursor);
            AddUpdate(UpdateFsm);
        }

        void Init()
        {
            // "State" starts as an empty `PPilotState` so that states reading it before the first
            // server tick get an object rather than null.
            var model = new GameModel(new Dictionary<string, object>
            {
                {"State", new PPilotState()},
                {"MaxPlayerCount", 8},
            });

            Settings.Model = model;
            Settings.Fsm = new FSM();

            CreateFsm(Settings.Fsm);
        }

        /// <summary>
        /// The FSM knows states only by their `StateName`, so a subclass that overrides this must
        /// still register a state named "Init" for `StartFsm` to start.
        /// </summary>
        protected virtual void CreateFsm(FSM fsm)
        {
            fsm.Add(new SInitRocket(Settings.Model));
            fsm.Add(new SReady(Settings.Model));
            fsm.Add(new SPlay(Settings.Model));
            fsm.Add(new SPlayTurbo(Settings.Model));
            fsm.Add(new SLose(Settings.Model));
            
            fsm.AddServiceStates();
        }

        void StartFsm()
        {
            InitGameClient();
            // After `InitGameClient` this is either the existing client or the one just created.
            // `SetModel` rebinds a reused client to the model created in this `Init`.
            var client = Settings.GlobalModel.Get<RocketGameClient>("GameClientHandler");
            client.SetModel(Settings.Model);
            
            // `ARocketGameBaseState.Client` and `SInitRocket.Client` read this key, so it must be
            // set before `Start` runs the "Init" state.
            Settings.Model.Set("RocketGameClient", client);
            Settings.Model.Set("GameClient", GameClient.Instance);
            Settings.Fsm.Start("Init");
            Cursor.visible = false;
        }

        public void ReturnCursor()
        {
            // In test mode the cursor stays hidden after destroy.
            if (!Cfg.TestMode)
            {
                Cursor.visible = true;
            }
        }

        private void InitGameClient()
        {
            // An existing client in the global model is reused. If the lookup throws, the error is
            // only logged and execution falls through to create a new client.
            try
            {
                if (Settings.GlobalModel.Get<RocketGameClient>("GameClientHandler") != null)
                {
                    return;
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }

            Settings.GlobalModel.Set("GameClientHandler", new RocketGameClient(Settings.Model, GameClient.Instance));
        }

        void UpdateFsm()
        {
            // The null check skips updates while no FSM exists.
            Settings.Fsm?.DoUpdate(Time.deltaTime);
        }

        protected override void ApplyState(PPilotState state)
        {
            base.ApplyState(state);
            // The base handling runs first, so states receiving "OnStateTick" see the state it has
            // applied.
            Settings.Fsm.Invoke("OnStateTick", state);
        }

        protected override void SetBetStatus()
        {
            // The bet, play and lose hooks all raise the same event. Handlers such as
            // `SLose.OnStateChanged` read `State.GameState` themselves to decide what to do.
            Settings.Fsm.Invoke("OnStateChanged");
        }

        protected override void SetPlayStatus()
        {
            Settings.Fsm.Invoke("OnStateChanged");
        }

        protected override void SetLoseStatus()
        {
            Settings.Fsm.Invoke("OnStateChanged");
        }

        void StartHyperSpeed()
        {
            // Written to the shared model, where `SLose` also resets it to false on entry.
            Model.Set("HyperSpeedState", true);
        }

        void StopHyperSpeed()
        {
            Model.Set("HyperSpeedState", false);
        }
    }
}
