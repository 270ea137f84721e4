/*
 * Contract for a shared cancellation source that callers can request, reset, trigger and query,
 * and attach tokens or callbacks to.
 */
using System;
using System.Threading;

namespace Quavoria.UP.Base.Interfaces
{
    public interface ICancellationService
    {
        bool IsCancelled { get; }
        CancellationTokenSource RequestCTS();
        void ResetCTS();
        void Cancel();
        void RegisterCancel(CancellationToken cancellationToken);
        void RegisterDelegate(Action action);
    }
}
