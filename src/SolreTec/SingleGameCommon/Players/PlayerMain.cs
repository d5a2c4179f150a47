/*
 * Unity component for one player place. On start it stores a new GameStats, builds the player FSM,
 * registers it in the shared "playerfsms" list that the main states forward round events through,
 * and enters "Init". Each frame advances the FSM, and device input and disconnects reach it as
 * events.
 */
using System.Collections.Generic;
using org.ElvoMex.Core;
using org.ElvoMex.Core.FiniteStateMachine;
using SolreTec.Common.Device;
using UnityEngine;

namespace SolreTec.SingleGameCommon.Players
{
    // Runs the FSM of one place.
    public abstract class PlayerMain : Binder
    {
        [SerializeField] private int _index;

        protected PlayerMain()
        {
            AddStart(StartFsm);
            AddUpdate(() => Fsm.DoUpdate(Time.deltaTime));
            // The disconnect handler is bound directly on the global model in StartFsm, not
            // through AutoBind, so it is unbound here.
            AddDestroy(() => Settings.GlobalModel.EventManager.UnBind("OnDisconnect", OnDisconnect));
        }

        public int Index => _index;

        protected FSM Fsm { get; private set; }

        public virtual void SetBorderSettings(int all, int current)
        {
        }

        public void DeviceEvent(ECustomInputCode code, bool value)
        {
            Fsm.Invoke("OnDeviceEvent", code, value);
        }

        protected abstract FSM CreatePlayerFsm(int playerIndex);

        private void StartFsm()
        {
            Model.Set(Index.Field("GameStats"), new GameStats.GameStats());
            Fsm = CreatePlayerFsm(Index);
            // GetList returns the stored list itself, so the add is seen by everyone holding it;
            // Set then stores it, including when it was just created, and raises its change event.
            var fsms = Model.GetList("playerfsms", new List<FSM>());
            fsms.Add(Fsm);
            Model.Set($"player_{Index}_fsm", Fsm);
            Model.Set("playerfsms", fsms);
            Settings.GlobalModel.EventManager.Bind("OnDisconnect", OnDisconnect);
            // Started last, so Init's enter actions run with the FSM already registered and bound.
            Fsm.Start("Init");
        }

        private void OnDisconnect()
        {
            Fsm.Invoke("OnDisconnect");
        }
    }
}
