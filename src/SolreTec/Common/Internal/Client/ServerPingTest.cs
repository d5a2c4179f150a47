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
        
        
        public void PingStart()
        {
            var pinger = new ServerPinger();
            pinger.FindBestServer(_urlType, new GameTcpClient()).Subscribe(GetBestAddressCallback);
        }

        private void GetBestAddressCallback(ServerAddressData obj)
        {
            
        }
    }
}
