// Stands in for UniRx's schedulers: Scheduler.ThreadPool, and the main-thread scheduler that runs work on the engine loop
// (UnityEngine.EngineLoop.Post) with the loop's Time.time as its clock.
using System;
using System.Reactive.Disposables;
using UnityEngine;

namespace UniRx
{
    /// <summary>
    /// Has no members in this stub, unlike UniRx's IScheduler, which declares Now and Schedule;
    /// here it only wraps a System.Reactive scheduler, as RxScheduler does.
    /// </summary>
    public interface IScheduler
    {
    }

    public static class Scheduler
    {
        public static IScheduler ThreadPool { get; } = new RxScheduler(System.Reactive.Concurrency.ThreadPoolScheduler.Instance);
    }

    internal sealed class RxScheduler : IScheduler
    {
        internal readonly System.Reactive.Concurrency.IScheduler Inner;

        internal RxScheduler(System.Reactive.Concurrency.IScheduler inner)
        {
            Inner = inner;
        }
    }

    internal sealed class MainThreadScheduler : System.Reactive.Concurrency.IScheduler
    {
        internal static readonly MainThreadScheduler Instance = new MainThreadScheduler();

        public DateTimeOffset Now => DateTimeOffset.UnixEpoch.AddSeconds(Time.time);

        public IDisposable Schedule<TState>(TState state, Func<System.Reactive.Concurrency.IScheduler, TState, IDisposable> action)
        {
            return Schedule(state, TimeSpan.Zero, action);
        }

        public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<System.Reactive.Concurrency.IScheduler, TState, IDisposable> action)
        {
            return Schedule(state, dueTime - Now, action);
        }

        public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<System.Reactive.Concurrency.IScheduler, TState, IDisposable> action)
        {
            var cancel = new BooleanDisposable();
            var work = new SingleAssignmentDisposable();
            EngineLoop.Post(() =>
            {
                if (!cancel.IsDisposed)
                {
                    work.Disposable = action(this, state);
                }
            }, (float)dueTime.TotalSeconds);
            return new System.Reactive.Disposables.CompositeDisposable(cancel, work);
        }
    }
}
