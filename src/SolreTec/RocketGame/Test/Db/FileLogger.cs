/*
 * Writes timestamped lines to three files, one per severity, in the test result folder. Init opens
 * the writers and starts a timer that flushes them; a message logged before Init finds a null
 * writer and is dropped. A single lock covers writing, flushing and Init, so lines from different
 * threads never interleave with a flush.
 */
using System;
using System.IO;
using System.Threading;

namespace SolreTec.RocketGame.Test.Db
{
    // Event, error and critical logs in TestCfg.PathResult, flushed every Init period. Thread-safe.
    public static class FileLogger
    {
        private static readonly object Lock = new();
        private static StreamWriter _events;
        private static StreamWriter _errors;
        private static StreamWriter _critical;
        private static Timer _flushTimer;

        public static void Init(TimeSpan flushInterval)
        {
            lock (Lock)
            {
                _events = Open("events.log");
                _errors = Open("errors.log");
                _critical = Open("critical.log");
                // The first flush comes one interval after Init, then one every interval.
                _flushTimer = new Timer(_ => Flush(), null, flushInterval, flushInterval);
            }
        }

        public static void Event(string message) => Write(_events, message);
        public static void Error(string message) => Write(_errors, message);
        public static void Critical(string message) => Write(_critical, message);

        private static StreamWriter Open(string fileName)
        {
            // Opened in append mode, so lines from earlier runs are kept.
            return new StreamWriter(Path.Combine(TestCfg.PathResult, fileName), true);
        }

        private static void Write(StreamWriter writer, string message)
        {
            lock (Lock)
            {
                // Local time with milliseconds, such as "14:03:07.125", then the message.
                writer?.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {message}");
            }
        }

        private static void Flush()
        {
            lock (Lock)
            {
                _events.Flush();
                _errors.Flush();
                _critical.Flush();
            }
        }
    }
}
