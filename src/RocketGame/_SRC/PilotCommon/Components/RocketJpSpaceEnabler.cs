/*
 * Shows the jackpot space object only while the model's Jackpots list has more than _countJp
 * entries (more than two by default), checking at start and on every OnJackpotsChanged event.
 */
using System.Collections.Generic;
using org.ElvoMex.Core;
using ZalmeNo.Internal.Proto.Stellar;
using UnityEngine;

namespace RocketGame._SRC.PilotCommon.Components
{
    public class RocketJpSpaceEnabler : Binder
    {
        [SerializeField] private GameObject _jpSpace;
        [SerializeField] private int _countJp = 2;

        public RocketJpSpaceEnabler()
        {
            AddStart(StartThis);
        }

        private void StartThis()
        {
            OnJackpotsChanged();
            AutoBind("OnJackpotsChanged", OnJackpotsChanged);
        }

        private void OnJackpotsChanged()
        {
            List<PEventJackpot> list = Model.GetList("Jackpots", new List<PEventJackpot>());
            _jpSpace.SetActive(list.Count > _countJp);
        }
    }
}
