// Stands in for UnityEngine.Awaitable: awaits that continue on the stand-in engine's frame loop.
using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace UnityEngine
{
    [AsyncMethodBuilder(typeof(AwaitableMethodBuilder))]
    public class Awaitable
    {
        Action continuation;
        internal bool IsCompleted { get; private set; }
        Exception error;

        internal void Complete(Exception e = null)
        {
            if (IsCompleted) return;
            error = e;
            IsCompleted = true;
            var c = continuation;
            continuation = null;
            c?.Invoke();
        }

        public Awaiter GetAwaiter() { return new Awaiter(this); }

        public static Awaitable NextFrameAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            var a = new Awaitable();
            int frame = Time.frameCount;
            Poll(a, () => Time.frameCount > frame, cancellationToken);
            return a;
        }

        public static Awaitable WaitForSecondsAsync(float seconds, CancellationToken cancellationToken = default(CancellationToken))
        {
            var a = new Awaitable();
            float end = Time.time + seconds;
            int frame = Time.frameCount;
            Poll(a, () => Time.frameCount > frame && Time.time >= end, cancellationToken);
            return a;
        }

        /// <summary>
        /// Unity resumes this at the end of the current frame. This stub resumes only once a later
        /// frame has begun, exactly as NextFrameAsync does.
        /// </summary>
        public static Awaitable EndOfFrameAsync(CancellationToken cancellationToken = default(CancellationToken)) { return NextFrameAsync(cancellationToken); }
        public static Awaitable MainThreadAsync() { var a = new Awaitable(); EngineLoop.Post(() => a.Complete()); return a; }

        static void Poll(Awaitable a, Func<bool> done, CancellationToken token)
        {
            EngineLoop.Post(() =>
            {
                if (token.IsCancellationRequested) a.Complete(new OperationCanceledException(token));
                else if (done()) a.Complete();
                else Poll(a, done, token);
            });
        }

        public struct Awaiter : INotifyCompletion
        {
            readonly Awaitable owner;
            internal Awaiter(Awaitable owner) { this.owner = owner; }
            public bool IsCompleted { get { return owner.IsCompleted; } }
            public void OnCompleted(Action continuation)
            {
                if (owner.IsCompleted) { continuation(); return; }
                owner.continuation += continuation;
            }
            public void GetResult() { if (owner.error != null) throw owner.error; }
        }
    }

    public struct AwaitableMethodBuilder
    {
        Awaitable task;
        public static AwaitableMethodBuilder Create() { return new AwaitableMethodBuilder { task = new Awaitable() }; }
        public Awaitable Task { get { return task; } }
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine { stateMachine.MoveNext(); }
        public void SetStateMachine(IAsyncStateMachine stateMachine) { }
        public void SetResult() { task.Complete(); }
        public void SetException(Exception exception) { Debug.LogException(exception); task.Complete(exception); }
        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine) where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            awaiter.OnCompleted(stateMachine.MoveNext);
        }
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine) where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            awaiter.UnsafeOnCompleted(stateMachine.MoveNext);
        }
    }
}
