/*
 * Process-wide wake-up for push sync, callable from any thread through Interlocked operations.
 * RequestPush counts the request and pokes the three shared PollWakeSignal instances. The supplier
 * request is a separate one-shot flag, set by RequestSupplierPush and cleared by whoever consumes
 * it.
 */
using System.Threading;

namespace QuateFen.Domain.Sync
{
    public static class SyncPushWake
    {
        public const int CooldownMs = 300;
        private static long _requestCount;
        /// <summary>
        /// Held as an int 0 or 1 because Interlocked.Exchange works on int.
        /// </summary>
        private static int _supplierPushRequested;

        public static readonly PollWakeSignal Catalog = new PollWakeSignal();
        public static readonly PollWakeSignal Ledger = new PollWakeSignal();
        public static readonly PollWakeSignal Installments = new PollWakeSignal();

        public static void RequestSupplierPush()
        {
            try
            {
                // The flag is set before the signals are poked, so a loop woken by them already
                // sees it.
                Interlocked.Exchange(ref _supplierPushRequested, 1);
                RequestPush();
            }
            catch
            {
            }
        }

        public static bool ConsumeSupplierPushRequest()
            => Interlocked.Exchange(ref _supplierPushRequested, 0) == 1;

        public static bool SupplierPushRequested
            => Interlocked.CompareExchange(ref _supplierPushRequested, 0, 0) == 1;

        public static long RequestCount => Interlocked.Read(ref _requestCount);

        public static void RequestPush()
        {
            try
            {
                // Any exception is swallowed, so a push request never fails the caller.
                Interlocked.Increment(ref _requestCount);
                Catalog.Poke();
                Ledger.Poke();
                Installments.Poke();
            }
            catch
            {
            }
        }
    }
}
