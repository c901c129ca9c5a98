/*
 * Disposable object that takes an optional tag; construction and disposal do nothing.
 */
using System;
namespace BrabeMex.Utils
{
    public sealed class WifiLowLatencyLock : IDisposable
    {
        public WifiLowLatencyLock(string tag = "brabemex:module-download")
        {
        }

        public void Dispose()
        {
        }
    }
}
