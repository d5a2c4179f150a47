// Stands in for UniRx's Observable: factories and operators handed on to System.Reactive. Main-thread delivery and the
// time-based operators (Timer, Delay, Timeout, OnErrorRetry's delay) run on the engine loop, as UniRx's defaults do in Unity.
using System;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    public static partial class Observable
    {
        public static IObservable<T> Create<T>(Func<IObserver<T>, IDisposable> subscribe) => Rx.Create(subscribe);

        public static IObservable<T> Throw<T>(Exception error) => Rx.Throw<T>(error);

        public static IObservable<T> Return<T>(T value) => Rx.Return(value);

        public static IObservable<T> Start<T>(Func<T> function) => Rx.Start(function);

        public static IObservable<Unit> Start(Action action) => Rx.Select(Rx.Start(action), _ => Unit.Default);

        public static IObservable<long> Timer(TimeSpan dueTime) => Rx.Timer(dueTime, MainThreadScheduler.Instance);

        public static IObservable<T> ObserveOnMainThread<T>(this IObservable<T> source) => Rx.ObserveOn(source, MainThreadScheduler.Instance);

        public static IObservable<TR> Select<T, TR>(this IObservable<T> source, Func<T, TR> selector) => Rx.Select(source, selector);

        public static IObservable<TR> SelectMany<T, TR>(this IObservable<T> source, Func<T, IObservable<TR>> selector) => Rx.SelectMany(source, selector);

        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate) => Rx.Where(source, predicate);

        public static IObservable<T> Repeat<T>(this IObservable<T> source) => Rx.Repeat(source);

        public static IObservable<T> Do<T>(this IObservable<T> source, Action<T> onNext) => Rx.Do(source, onNext);

        public static IObservable<T> Delay<T>(this IObservable<T> source, TimeSpan dueTime) => Rx.Delay(source, dueTime, MainThreadScheduler.Instance);

        public static IObservable<T> Timeout<T>(this IObservable<T> source, TimeSpan dueTime) => Rx.Timeout(source, dueTime, MainThreadScheduler.Instance);

        /// <summary>
        /// Only schedulers of type RxScheduler are accepted here, and any other IScheduler throws
        /// InvalidCastException; UniRx's ObserveOn takes any scheduler.
        /// </summary>
        public static IObservable<T> ObserveOn<T>(this IObservable<T> source, IScheduler scheduler) => Rx.ObserveOn(source, ((RxScheduler)scheduler).Inner);

        /// <summary>
        /// The same cast applies, so a scheduler that is not an RxScheduler throws here but not in
        /// UniRx.
        /// </summary>
        public static IObservable<T> SubscribeOn<T>(this IObservable<T> source, IScheduler scheduler) => Rx.SubscribeOn(source, ((RxScheduler)scheduler).Inner);

        // Resubscribes after `delay` while ++count < retryCount; onError sees every error and may throw to end the sequence.
        public static IObservable<TSource> OnErrorRetry<TSource, TException>(this IObservable<TSource> source, Action<TException> onError, int retryCount, TimeSpan delay)
            where TException : Exception
        {
            return Rx.Defer(() =>
            {
                var count = 0;
                IObservable<TSource> self = null;
                self = Rx.Catch(source, (TException error) =>
                {
                    onError(error);
                    return ++count < retryCount ? Rx.DelaySubscription(self, delay, MainThreadScheduler.Instance) : Rx.Throw<TSource>(error);
                });
                return self;
            });
        }
    }

    public static class ObservableExtensions
    {
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext) => System.ObservableExtensions.Subscribe(source, onNext);

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError) => System.ObservableExtensions.Subscribe(source, onNext, onError);
    }

    public struct Unit
    {
        public static readonly Unit Default = new Unit();
    }
}
