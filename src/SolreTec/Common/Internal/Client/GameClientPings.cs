using UniRx;

namespace SolreTec.Common.Internal.Client
{
    public partial class GameClient
    {
        // Pings the servers of urlType and connects to the best one.
        private void UpdatePings(bool loadSaved, bool restart)
        {
            if (_serverPinger != null && !restart)
            {
                return;
            }

            _serverPinger?.Dispose();
            _serverPinger = new ServerPinger();
            _serverPinger.FindBestServer(urlType, _gameTcpClient, loadSaved).Subscribe(OnBestAddressSelected);
        }
    }
}
