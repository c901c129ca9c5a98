// Stands in for UnityEngine.Networking.UnityWebRequestAsyncOperation: done on the frame loop; awaitable, continuing on the loop.
using System;
using System.Runtime.CompilerServices;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public Awaiter GetAwaiter() => new Awaiter(this);

        public readonly struct Awaiter : INotifyCompletion
        {
            private readonly UnityWebRequestAsyncOperation _operation;

            public Awaiter(UnityWebRequestAsyncOperation operation) { _operation = operation; }

            public bool IsCompleted => _operation.isDone;

            public void GetResult() { }

            public void OnCompleted(Action continuation)
            {
                UnityWebRequestAsyncOperation operation = _operation;
                EngineLoop.Post(() =>
                {
                    if (operation.isDone) continuation();
                    else operation.completed += _ => continuation();
                });
            }
        }
    }
}
