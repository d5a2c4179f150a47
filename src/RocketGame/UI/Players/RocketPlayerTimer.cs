using System;
using System.Collections.Generic;
using UnityEngine;

namespace RocketGame.UI.Players
{
    // Shows the look of the player's timer that belongs to the player's status.
    public class RocketPlayerTimer : MonoBehaviour
    {
        [Serializable]
        private class Skin
        {
            public EPilotPlayerStateType State;
            public GameObject Root;
        }

        [SerializeField] private List<Skin> _skins = new List<Skin>();

        public void SetSkin(EPilotPlayerStateType state)
        {
            foreach (var skin in _skins)
            {
                skin.Root.SetActive(skin.State == state);
            }
        }
    }
}
