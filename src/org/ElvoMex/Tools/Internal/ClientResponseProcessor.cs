/*
 * Matches responses from a request/response connection to the requests awaiting them, keyed by a
 * transaction id that GetRequestId and GetResponseId read from each message; both must be set
 * before Register or ProcessResponse. Register stores a holder, which the caller can fill with an
 * observer and an order. ProcessResponse, ProcessError, UpdateTime and Dispose each take holders
 * out of the table under the lock and notify observers outside it, so each holder is finished at
 * most once. A response that arrives out of order is still delivered, but is first marked through
 * the expired-status callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Google.Protobuf;

namespace org.ElvoMex.Tools.Internal
{
    public class ResponseHolder<RS>
    {
        public long ResponseOrder { get; set; }
        public IObserver<RS> Observer { get; set; }
        /// <summary>
        /// Seconds since registration, advanced only by UpdateTime.
        /// </summary>
        internal float Age { get; set; }
    }

    // Pending requests by trx: responses complete them, UpdateTime times them out. Thread-safe.
    public class ClientResponseProcessor<RQ, RS> : IDisposable
        where RQ : IMessage<RQ>
        where RS : IMessage<RS>, new()
    {
        private readonly Dictionary<ByteString, ResponseHolder<RS>> _pending = new();
        private readonly Action<RS> _setExpiredStatus;
        private readonly float _timeoutSeconds;
        private long _lastDeliveredOrder;

        public Func<RQ, ByteString> GetRequestId { get; set; }
        public Func<RS, ByteString> GetResponseId { get; set; }

        public int PendingCount
        {
            get
            {
                lock (_pending)
                {
                    return _pending.Count;
                }
            }
        }

        public ClientResponseProcessor(Action<RS> setExpiredStatus, float timeoutSeconds)
        {
            _setExpiredStatus = setExpiredStatus;
            _timeoutSeconds = timeoutSeconds;
        }

        public ResponseHolder<RS> Register(RQ request)
        {
            var holder = new ResponseHolder<RS>();
            lock (_pending)
            {
                // A second request with the same id replaces the earlier holder, whose observer is
                // then never called.
                _pending[GetRequestId(request)] = holder;
            }

            return holder;
        }

        public void UpdateTime(float deltaTime)
        {
            List<KeyValuePair<ByteString, ResponseHolder<RS>>> expired;
            lock (_pending)
            {
                foreach (var holder in _pending.Values)
                {
                    holder.Age += deltaTime;
                }

                // ToList copies the matches because removing from the dictionary while enumerating
                // it would throw; with a 5 s timeout, a holder at 4.9 s expires after deltaTime
                // 0.2.
                expired = _pending.Where(p => p.Value.Age >= _timeoutSeconds).ToList();
                expired.ForEach(p => _pending.Remove(p.Key));
            }

            // Observers are called outside the lock, so their code does not run while the lock is
            // held.
            expired.ForEach(p => p.Value.Observer?.OnError(new TimeoutException($"No response in {_timeoutSeconds} s")));
        }

        public void ProcessResponse(RS response)
        {
            ResponseHolder<RS> holder;
            lock (_pending)
            {
                holder = Take(GetResponseId(response));
                if (holder == null)
                {
                    // Unknown, already answered or timed-out ids are dropped without notice.
                    return;
                }

                // Example: orders 1 and 3 are delivered, then 2 arrives; it is marked expired but
                // still delivered, and the last order stays 3.
                if (holder.ResponseOrder < _lastDeliveredOrder)
                {
                    _setExpiredStatus(response);
                }
                else
                {
                    _lastDeliveredOrder = holder.ResponseOrder;
                }
            }

            holder.Observer?.OnNext(response);
            holder.Observer?.OnCompleted();
        }

        public void ProcessError(ByteString trx, Exception error)
        {
            ResponseHolder<RS> holder;
            lock (_pending)
            {
                holder = Take(trx);
            }

            holder?.Observer?.OnError(error);
        }

        public void Dispose()
        {
            List<ResponseHolder<RS>> pending;
            lock (_pending)
            {
                pending = _pending.Values.ToList();
                _pending.Clear();
            }

            pending.ForEach(h => h.Observer?.OnError(new TcpException(ETcpExceptionType.DisposeClient, "Client disposed")));
        }

        private ResponseHolder<RS> Take(ByteString trx)
        {
            return _pending.Remove(trx, out var holder) ? holder : null;
        }
    }
}
