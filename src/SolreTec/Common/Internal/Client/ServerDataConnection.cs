/*
 * Serializable configuration for one server endpoint: a TCP host and port, and an update address
 * built from the host. Equality and hashing use the TCP host, update address and port, and ignore
 * LastPing.
 */
using System;

namespace SolreTec.Common.Internal.Client
{
    [Serializable]
    public class ServerDataConnection
    {
        public string AddressTcp;
        public string AddressUpdate;
        public int PortTcp;
        public long LastPing;

        /// <summary>
        /// The host is substituted for {0} in addressUpdateFormat, so a format without {0} gives
        /// the same update address for every host.
        /// </summary>
        public ServerDataConnection(string address, string addressUpdateFormat = "https://{0}:8080",
            int tcpPort = 9002)
        {
            AddressUpdate = string.Format(addressUpdateFormat, address);
            AddressTcp = address;
            PortTcp = tcpPort;
        }

        public override string ToString()
        {
            return $"Tcp: [{AddressTcp}:{PortTcp}]";
        }

        public override bool Equals(object obj)
        {
           if(obj == null || GetType() != obj.GetType())
               return false;
           var serverDataConnection = (ServerDataConnection)obj;
           return AddressTcp.Equals(serverDataConnection.AddressTcp) && AddressUpdate.Equals(serverDataConnection.AddressUpdate) && PortTcp.Equals(serverDataConnection.PortTcp);
        }

        /// <summary>
        /// Combines the same three fields that Equals compares, so equal instances hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = 17;
            hash = hash * 23 + AddressTcp.GetHashCode();
            hash = hash * 23 + AddressUpdate.GetHashCode();
            hash = hash * 23 + PortTcp.GetHashCode();
            return hash;
        }
    }
}
