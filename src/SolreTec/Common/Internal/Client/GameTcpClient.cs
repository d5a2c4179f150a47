/*
 * Network transport for game messages; it tells the generic ClientRequester base how to read
 * transaction ids from requests and responses and how to mark a response as expired.
 */
using Google.Protobuf;
using org.ElvoMex.Internal;
using ZalmeNo.Internal.Proto.Stellar;
using UnityEngine;
using UnityEngine.Networking;

using org.ElvoMex.Tools.Utils;

namespace SolreTec.Common.Internal.Client
{
    public class GameTcpClient : ClientRequester<PClientRequest, PClientResponse>
    {
        private ByteString _token;

        protected override ByteString GetTrx(PClientResponse response)
        {
            return response.Trx;
        }

        protected override void SetExpiredStatus(PClientResponse response)
        {
            response.IsExpired = true;
        }

        protected override ByteString GetTrx(PClientRequest request)
        {
            return request.Trx;
        }
    }
}
