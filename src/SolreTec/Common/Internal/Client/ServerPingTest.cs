/*
 * Unity component that runs a ServerPinger search when PingStart is called and ticks the TCP
 * client used for it every frame.
 */
using System;
using org.ElvoMex.Core.Model;
using static org.ElvoMex.Core.Settings;
using org.ElvoMex.Tools.Internal;
using UniRx;
using UnityEngine;

namespace SolreTec.Common.Internal.Client
{
    public class ServerPingTest : MonoBehaviour
    {
        [SerializeField] private UrlType _urlType;
        private GameTcpClient _client;

        
        public void PingStart()
        {
            var pinger = new ServerPinger();
            // The new client is stored in _client before the search runs, so Update starts ticking
            // it at once.
            pinger.FindBestServer(_urlType, _client = new GameTcpClient()).Subscribe(GetBestAddressCallback);
        }

        private void Update()
        {
            // Does nothing until PingStart has created a client.
            _client?.Update(Time.deltaTime);
        }

        private void GetBestAddressCallback(ServerAddressData obj)
        {
            
        }
    }
}
