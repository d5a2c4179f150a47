/*
 * Keeps per-device player statistics in a local SQLite table, with one row per device token and
 * player index 1 to 8 and one integer column per EPlayerStatsType value. Init opens the database,
 * builds the schema and a single prepared upsert, and starts a background writer thread. The save
 * methods only enqueue jobs and signal that thread, which writes them in batched transactions.
 * LoadDevicePlayersStats reads synchronously under the lock the writer holds for a whole batch, so
 * it never runs in the middle of one. StopAndClose flushes, stops the thread and closes the
 * connection once, on destroy or quit, whichever comes first.
 */
using UnityEngine;
using Mono.Data.Sqlite;
using System;
using System.IO;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.Concurrent;
using SolreTec.RocketGame.Test;
using EPlayerStatsType = SolreTec.RocketGame.Test.TestFsmPlayer.EPlayerStatsType;

namespace IDB
{
    /// <summary>
    /// Потокобезопасный Unity-синглтон на SQLite (Mono.Data.Sqlite) для сохранения PlayerStats по аккаунтам.
    /// Запись выполняется в фоновом потоке.
    /// </summary>
    public class IDB : MonoBehaviour
    {
        public static IDB Instance { get; private set; }

        private void Awake()
        {
            // The first instance is kept across scene loads; a later one destroys only this
            // component, not its GameObject.
            if (Instance == null)
            {
                Instance = this; // Присваиваем экземпляр только если он еще не существует
                DontDestroyOnLoad(this); // Нужно для переживания сцен
            }
            else
            {
                Destroy(this); // Уничтожаем, если такой объект уже есть
            }
        }

        // ==== Структура и кэш колонок ====
        private string _dbPath;
        /// <summary>
        /// Column names and enum values share one index order, fixed in Init, and the schema, the
        /// upsert parameters and the reader all rely on it.
        /// </summary>
        private string[] _statCols;
        private EPlayerStatsType[] _statTypes;

        private SqliteConnection _conn;
        private SqliteCommand _upsertCmd;

        private Thread _writer;
        private volatile bool _run;
        /// <summary>
        /// Stays 0 until StopAndClose runs, which sets it atomically to 1 so the shutdown body runs
        /// at most once.
        /// </summary>
        private int _stopped;

        private readonly ConcurrentQueue<WriteJob> _queue = new ConcurrentQueue<WriteJob>();
        private readonly AutoResetEvent _evt = new AutoResetEvent(false);
        private readonly object _connLock = new object();

        private sealed class WriteJob
        {
            public string Token;
            public int AccountId;
            public Dictionary<int, Dictionary<EPlayerStatsType, long>> Map; // null => flush
            public long Ts;
            public TaskCompletionSource<bool> Tcs;    // для ожидания завершения
        }

        public void Init()
        {
            // With saving disabled, Init returns before opening a connection or starting the
            // writer thread.
            if (!TestCfg.Settings.SavePlayersToDb)
            {
                return;
            }

            // Снимок EPlayerStatsType один раз
            _statTypes = (EPlayerStatsType[])Enum.GetValues(typeof(EPlayerStatsType));
            _statCols = _statTypes.Select(t => t.ToString()).ToArray();

            _dbPath = Path.Combine(TestCfg.PathResult, "playerstats.db");
            Directory.CreateDirectory(Path.GetDirectoryName(_dbPath));

            _conn = new SqliteConnection("URI=file:" + _dbPath);
            _conn.Open();

            // PRAGMAs: speed + safety
            Exec("PRAGMA journal_mode=WAL;");
            Exec("PRAGMA synchronous=NORMAL;");
            Exec("PRAGMA temp_store=MEMORY;");
            // Exclusive locking mode keeps the file lock once taken, so other connections cannot
            // use the database while this one is open.
            Exec("PRAGMA locking_mode=EXCLUSIVE;");
            Exec("PRAGMA mmap_size=268435456;");     // ~256MB (если ОС поддерживает)
            Exec("PRAGMA cache_size=-200000;");     // ~200MB страниц в кеше (отрицательное = KB)

            // Схема
            var colsDdl = string.Join(",", _statCols.Select(n => "\"" + n + "\" INTEGER NOT NULL DEFAULT 0"));
            // Each stat becomes a quoted INTEGER column that defaults to 0. WITHOUT ROWID stores
            // the rows directly under the (DeviceToken, PlayerIndex) key.
            Exec("CREATE TABLE IF NOT EXISTS PlayerStats(" +
                 "DeviceToken TEXT NOT NULL," +
                 "PlayerIndex INTEGER NOT NULL," +
                 "AccountId INTEGER NOT NULL," +
                 "UpdatedAt INTEGER NOT NULL," +
                 colsDdl +
                 ",PRIMARY KEY(DeviceToken, PlayerIndex)) WITHOUT ROWID;");

            // Подготовка UPSERT
            PrepareUpsert();

            // Поток-писатель
            _run = true;
            _writer = new Thread(WriterLoop) { IsBackground = true, Name = "SQLite-Writer" };
            _writer.Start();
        }

        private void Exec(string sql)
        {
            using (var cmd = _conn.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
        }

        private void PrepareUpsert()
        {
            var statQ = string.Join(",", _statCols.Select(n => "\"" + n + "\""));
            var statP = string.Join(",", _statCols.Select(n => "@" + n));

            _upsertCmd = _conn.CreateCommand();
            // INSERT OR REPLACE swaps out the whole row for an existing key, so every stat column
            // is rewritten on each save.
            _upsertCmd.CommandText =
                "INSERT OR REPLACE INTO PlayerStats" +
                "(DeviceToken,PlayerIndex,AccountId,UpdatedAt," + statQ + ") " +
                "VALUES(@t,@i,@a,@u," + statP + ");";
            // Parameters are added in statement order: the four key fields at 0 to 3, then the
            // stat at column ci at index 4 plus ci, which is how WriterLoop indexes them.
            _upsertCmd.Parameters.Add(NewParam("@t"));
            _upsertCmd.Parameters.Add(NewParam("@i"));
            _upsertCmd.Parameters.Add(NewParam("@a"));
            _upsertCmd.Parameters.Add(NewParam("@u"));

            foreach (var name in _statCols)
                _upsertCmd.Parameters.Add(NewParam("@" + name));
        }

        private IDataParameter NewParam(string name)
        {
            // Uses _upsertCmd, so it works only after PrepareUpsert has created the command.
            var p = _upsertCmd.CreateParameter();
            p.ParameterName = name;
            return p;
        }

        // ===================== Публичный API =====================
        // Поставить в очередь на сохранение без ожидания.
        public void SaveDevicePlayersStats(
            string deviceToken,
            int accountId,
            Dictionary<int, Dictionary<EPlayerStatsType, long>> statsByPlayer)
        {
            // Empty tokens and null or empty maps are dropped without queuing anything.
            if (string.IsNullOrEmpty(deviceToken) || statsByPlayer == null || statsByPlayer.Count == 0)
            {
                return;
            }

            // The caller's dictionary is queued by reference and read later on the writer thread,
            // so changing it after the call can change what gets written. Ts records the enqueue
            // time, not the write time.
            _queue.Enqueue(new WriteJob {
                Token = deviceToken,
                AccountId = accountId,
                Map = statsByPlayer,
                Ts = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                Tcs = null
            });
            _evt.Set();
        }

        // Асинхронная версия (по желанию). Возвращает Task, если нужно дождаться.
        public Task SaveDevicePlayersStatsAsync(
            string deviceToken,
            int accountId,
            Dictionary<int, Dictionary<EPlayerStatsType, long>> statsByPlayer)
        {
            if (string.IsNullOrEmpty(deviceToken) || statsByPlayer == null || statsByPlayer.Count == 0)
            {
                return Task.CompletedTask;
            }    

            // Continuations run asynchronously, so code awaiting this task does not run on the
            // writer thread while it holds the connection lock.
            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            _queue.Enqueue(new WriteJob {
                Token = deviceToken,
                AccountId = accountId,
                Map = statsByPlayer,
                Ts = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                Tcs = tcs
            });
            _evt.Set();

            return tcs.Task;
        }

        // Полная синхронизация (очистить очередь), если где-то нужно дождаться «чистого» состояния
        public Task FlushAsync()
        {
            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            // A job with no map and a completion source is the flush marker that WriterLoop looks
            // for.
            _queue.Enqueue(new WriteJob { Token = null, Map = null, Tcs = tcs, Ts = 0, AccountId = 0 });
            _evt.Set();
            return tcs.Task;
        }

        // ===================== Поток-писатель =====================

        private void WriterLoop()
        {
            var batch = new List<WriteJob>(1024);

            while (_run)
            {
                // When idle, the loop waits up to 10 ms for a signal, so it rechecks _run at least
                // that often.
                if (_queue.IsEmpty) _evt.WaitOne(10);
                batch.Clear();

                // At most 4096 jobs go into one transaction; the rest wait for the next pass.
                while (batch.Count < 4096 && _queue.TryDequeue(out var job))
                    batch.Add(job);

                if (batch.Count == 0) continue;

                // The lock is held for the whole batch, so loads wait until the batch commits or
                // rolls back.
                Monitor.Enter(_connLock);
                SqliteTransaction tx = _conn.BeginTransaction();
                try
                {
                    for (int j = 0; j < batch.Count; j++)
                    {
                        var job = batch[j];

                        // A flush commits what the batch has written so far, completes every job
                        // up to and including the marker, then opens a new transaction for the
                        // rest. For example, with jobs A, flush, B, the rows for A are committed
                        // and both A and the flush complete before B is written.
                        if (job.Map == null && job.Tcs != null)
                        {   // flush
                            tx.Commit();
                            for (int k = 0; k <= j; k++) batch[k].Tcs?.TrySetResult(true);
                            tx.Dispose();
                            tx = _conn.BeginTransaction();
                            continue;
                        }

                        var map = job.Map;
                        // Every job writes all eight player rows, and a player absent from the map
                        // is written with all stats 0. For example, a map holding only players 1
                        // and 3 resets rows 2 and 4 to 8.
                        for (int pidx = 1; pidx <= 8; pidx++)
                        {
                            // Параметры id
                            _upsertCmd.Parameters[0].Value = job.Token;
                            _upsertCmd.Parameters[1].Value = pidx;
                            _upsertCmd.Parameters[2].Value = job.AccountId;
                            _upsertCmd.Parameters[3].Value = job.Ts;

                            // Подложить значения по кэшированному порядку колонок
                            Dictionary<EPlayerStatsType, long> values = null;
                            map?.TryGetValue(pidx, out values);

                            for (int ci = 0; ci < _statCols.Length; ci++)
                            {
                                long v = 0;
                                // Stats missing from a player's dictionary are written as 0.
                                if (values != null && values.TryGetValue(_statTypes[ci], out var vv)) v = vv;
                                _upsertCmd.Parameters[4 + ci].Value = v;
                            }

                            _upsertCmd.ExecuteNonQuery();
                        }
                    }

                    tx.Commit();
                    // TrySetResult leaves jobs that a flush marker already completed unchanged.
                    foreach (var job in batch)
                        if (job.Tcs != null) job.Tcs.TrySetResult(true);
                }
                catch (Exception ex)
                {
                    Debug.LogError(ex);
                    // On failure, every job not yet completed receives the exception. Jobs
                    // completed at an earlier flush keep their success, and their rows stay
                    // committed.
                    foreach (var job in batch)
                        if (job.Tcs != null) job.Tcs.TrySetException(ex);
                    try { tx.Rollback(); } catch { }
                }
                finally
                {
                    // The transaction is disposed and the lock released on every path, including
                    // after a flush has replaced tx.
                    tx?.Dispose();
                    Monitor.Exit(_connLock);
                }
            }
        }

        // ==== Синхронная загрузка ====
        public Dictionary<int, Dictionary<EPlayerStatsType, long>> LoadDevicePlayersStats(
             string deviceToken, bool skipZeros = true)
        {
            var map = new Dictionary<int, Dictionary<EPlayerStatsType, long>>();
            // Even with no token, the result holds empty dictionaries for players 1 to 8.
            if (string.IsNullOrEmpty(deviceToken)) return InitEmpty(map);

            lock (_connLock)
            using (var cmd = _conn.CreateCommand())
            {
                var colsSql = string.Join(",", _statCols.Select(n => "\"" + n + "\""));
                cmd.CommandText = "SELECT PlayerIndex," + colsSql + " FROM PlayerStats WHERE DeviceToken=@t;";
                var p = cmd.CreateParameter(); p.ParameterName = "@t"; p.Value = deviceToken; cmd.Parameters.Add(p);

                using (var r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        int idx = r.GetInt32(0);
                        if (idx < 1 || idx > 8) continue;

                        var dict = new Dictionary<EPlayerStatsType, long>();
                        int ord = 1; // 0 — PlayerIndex
                        for (int i = 0; i < _statCols.Length; i++)
                        {
                            // Reader column 0 is PlayerIndex, so stat i is read from column 1 plus
                            // i.
                            long v = r.IsDBNull(ord + i) ? 0L : r.GetInt64(ord + i);
                            // With skipZeros, zero stats are left out, so a player whose stats are
                            // all zero maps to an empty dictionary, the same as a missing player.
                            if (!skipZeros || v != 0L) dict[_statTypes[i]] = v;
                        }
                        map[idx] = dict;
                    }
                    return InitEmpty(map);
                }
            }
        }

        private static Dictionary<int, Dictionary<EPlayerStatsType, long>> InitEmpty(
            Dictionary<int, Dictionary<EPlayerStatsType, long>> map)
        {
            for (int i = 1; i <= 8; i++)
                if (!map.ContainsKey(i))
                    map[i] = new Dictionary<EPlayerStatsType, long>();
            return map;
        }

        private void StopAndClose()
        {
            if (Interlocked.Exchange(ref _stopped, 1) == 1) return;
            // The flush waits at most 5 seconds and runs only if the writer was started; any
            // exception is swallowed so shutdown continues.
            try { if (_run) FlushAsync().Wait(5000); } catch { }
            finally
            {
                _run = false;
                // Setting the event wakes the writer so it sees _run false and exits. Join gives
                // it 2 seconds before the command and connection are closed.
                _evt.Set();
                try { _writer?.Join(2000); } catch { }
                try { _upsertCmd?.Dispose(); } catch { }
                try { _conn?.Close(); } catch { }
                try { _conn?.Dispose(); } catch { }
            }
        }

        void OnDestroy() => StopAndClose();
        void OnApplicationQuit() => StopAndClose();
    }
}
