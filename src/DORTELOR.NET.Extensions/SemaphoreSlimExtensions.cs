/*
 * Lets a SemaphoreSlim be held for the length of a using block: each wait method acquires one slot
 * and returns a scope whose Dispose releases it.
 */
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;

namespace System.Threading
{
    public static class SemaphoreSlimExtensions
    {
        public static async Task<IDisposable> WaitScopeAsync(this SemaphoreSlim s, CancellationToken cancellationToken)
        {
            // If the token is cancelled first, WaitAsync throws and no scope is created, so
            // nothing is released.
            await s.WaitAsync(cancellationToken);
            return new SemaphoreSlimScope(s);
        }

        public static async Task<IDisposable> WaitScopeAsync(this SemaphoreSlim s)
        {
            await s.WaitAsync();
            return new SemaphoreSlimScope(s);
        }

        public static IDisposable WaitScope(this SemaphoreSlim s)
        {
            s.Wait();
            return new SemaphoreSlimScope(s);
        }

        public static IDisposable WaitScope(this SemaphoreSlim s, CancellationToken cancellationToken)
        {
            s.Wait(cancellationToken);
            return new SemaphoreSlimScope(s);
        }
    }

    public readonly struct SemaphoreSlimScope : IDisposable
    {
        private readonly SemaphoreSlim semaphore;

        public SemaphoreSlimScope(SemaphoreSlim sem)
        {
            semaphore = sem;
        }
        public void Dispose()
        {
            // Each Dispose call releases once, so disposing the same scope, or a copy of it, twice
            // releases twice.
            semaphore.Release();
        }
    }
}
