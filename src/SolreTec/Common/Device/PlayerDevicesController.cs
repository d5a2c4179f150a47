/*
 * Connect links a device to the PlayerMain whose Index equals the device's place. Button changes
 * go both to that place's model event and to the player. The device and the player's transform are
 * stored under place fields, and every IPlayerDeviceSubscriber under the player is notified,
 * including inactive ones. The sorted list of connected places then sets each panel's borders and
 * the published counts.
 */
using System.Collections.Generic;
using org.ElvoMex.Core;
using SolreTec.SingleGameCommon.Players;
using UnityEngine;

namespace SolreTec.Common.Device
{
    // Gives each connected device to the panel of its place and raises its buttons.
    public class PlayerDevicesController : MonoBehaviourTool
    {
        [SerializeField] private List<PlayerMain> _players = new List<PlayerMain>();

        private readonly List<int> _active = new List<int>();

        public void Connect(APlayerDevice device)
        {
            var index = device.PlayerIndex;
            // Needs a PlayerMain with this index in _players; otherwise Find yields null.
            var player = _players.Find(p => p.Index == index);
            device.ButtonChanged += (code, value) =>
            {
                Model.EventManager.Invoke(index.Event("DeviceBtn"), code, value);
                player.DeviceEvent(code, value);
            };

            Model.Set(index.Field("Device"), device);
            Model.Set(index.Field("Anchor"), player.transform);
            foreach (var subscriber in player.GetComponentsInChildren<IPlayerDeviceSubscriber>(true))
            {
                subscriber.PlayerDeviceUpdate(device);
            }

            _active.Add(index);
            // Sorting gives each active panel its rank. With places 3 and 1 connected, place 1
            // gets (2, 0) and place 3 gets (2, 1).
            _active.Sort();
            for (var i = 0; i < _active.Count; i++)
            {
                _players.Find(p => p.Index == _active[i]).SetBorderSettings(_active.Count, i);
            }

            // Publishes a copy, so later Connect calls do not change a list that readers already
            // hold.
            Model.Set("ActivePlayerIndexes", new List<int>(_active));
            Model.Set("PlayersCount", _active.Count);
        }
    }
}
