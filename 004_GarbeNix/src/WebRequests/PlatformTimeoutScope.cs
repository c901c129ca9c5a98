/*
 * Bounds a request's lifetime with a cancellation source that fires after 10 seconds or, when one
 * is given, with the caller's token. Each scope registers its source in a set its subclass
 * supplies. Disposing the scope cancels, disposes and unregisters that source.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace GarbeNix.WebRequests
{
    internal abstract class PlatformTimeoutScope : IDisposable
    {
        /// <summary>
        /// Static on the base class, so after one CancelAll every later Dispose, in any subclass,
        /// does nothing.
        /// </summary>
        private static bool _allCancelled;

        private readonly CancellationTokenSource _source;

        protected PlatformTimeoutScope(CancellationToken cancellationToken)
        {
            var timeout = new CancellationTokenSource(10000);
            _source = cancellationToken == CancellationToken.None
                ? timeout
                : CancellationTokenSource.CreateLinkedTokenSource(timeout.Token, cancellationToken);

            RunningSources.Add(_source);
        }

        protected abstract HashSet<CancellationTokenSource> RunningSources { get; }

        public CancellationToken CancellationToken => _source.Token;

        public bool IsExpired
        {
            get
            {
                try
                {
                    return CancellationToken.IsCancellationRequested;
                }
                catch (ObjectDisposedException)
                {
                    // A disposed source counts as expired.
                    return true;
                }
            }
        }

        public void Dispose()
        {
            // Sources cancelled by CancelAll are already disposed and removed, so this keeps them
            // from being used again.
            if (_allCancelled)
            {
                return;
            }

            _source.Cancel();
            _source.Dispose();

            RunningSources.Remove(_source);
        }

        protected static void CancelAll(HashSet<CancellationTokenSource> sources)
        {
            _allCancelled = true;

            foreach (var source in sources)
            {
                source.Cancel();
                source.Dispose();
            }

            sources.Clear();
        }
    }
}
