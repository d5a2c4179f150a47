/*
 * Helpers for protobuf byte payloads: supplying a transaction id when one is missing, and gzip
 * compression in both directions.
 */
using System;
using System.IO;
using System.IO.Compression;
using Google.Protobuf;

namespace org.ElvoMex.Tools.Internal
{
    public static class InternalUtils
    {
        public static ByteString CheckAndGetTrx(this ByteString trx)
        {
            // A null or empty trx is replaced by the 16 bytes of a new random GUID.
            return trx != null && trx.Length > 0 ? trx : ByteString.CopyFrom(Guid.NewGuid().ToByteArray());
        }

        public static byte[] Compress(ByteString data)
        {
            using var output = new MemoryStream();
            using (var gzip = new GZipStream(output, CompressionLevel.Fastest))
            {
                data.WriteTo(gzip);
            }

            // Reading only after the gzip block has closed ensures its final data and trailer are
            // in output.
            return output.ToArray();
        }

        public static byte[] Decompress(ByteString data)
        {
            using var gzip = new GZipStream(new MemoryStream(data.ToByteArray()), CompressionMode.Decompress);
            using var output = new MemoryStream();
            gzip.CopyTo(output);
            return output.ToArray();
        }
    }
}
