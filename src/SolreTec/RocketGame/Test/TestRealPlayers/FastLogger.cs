/*
 * Appends one tab-separated line per call: local time, account id, token, place, key, value and
 * data. A one-second timer flushes the buffered writer, and both writing and flushing lock on the
 * writer itself.
 */
using System;
using System.IO;
using System.Threading;

namespace SolreTec.RocketGame.Test.TestRealPlayers
{
    // Tab-separated bot log lines, flushed every second. Thread-safe.
    public class FastLogger
    {
        private readonly StreamWriter _writer;
        private readonly Timer _flushTimer;

        public FastLogger(string path)
        {
            // A null path falls back to bots.log in the test result folder; the file is opened for
            // appending.
            _writer = new StreamWriter(path ?? Path.Combine(TestCfg.PathResult, "bots.log"), true);
            _flushTimer = new Timer(_ => Flush(), null, 1000, 1000);
        }

        public void Info(int accountId, string tokenHex, int place, string key, long value, string data)
        {
            lock (_writer)
            {
                _writer.WriteLine($"{DateTime.Now:HH:mm:ss.fff}\t{accountId}\t{tokenHex}\t{place}\t{key}\t{value}\t{data}");
            }
        }

        private void Flush()
        {
            lock (_writer)
            {
                _writer.Flush();
            }
        }
    }
}
