using System.Threading.Tasks;

namespace QuateFen.Domain.Sync
{
    /// <summary>
    /// إنذار مقاطعة لدورة المزامنة: بين دورة وأخرى تنتظر الخدمة إشارة أو مهلة.
    /// أي إشارة وصلت أثناء الدورة قبل إعادة الفتح تُلغي الانتظار التالي فوراً
    /// (إشارات متعددة تُعامَل كإنذار واحد).
    /// </summary>
    public sealed class PollWakeSignal
    {
        private readonly object _gate = new object();
        private TaskCompletionSource<bool> _tcs =
            new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        /// <summary>إنذار مقاطعة — آمن للاستدعاء من أي خيط. اكتمال متكرر = لا شيء.</summary>
        public void Poke()
        {
            lock (_gate)
                _tcs.TrySetResult(true);
        }

        /// <summary>
        /// انتظار المهلة أو إنذار المقاطعة، أيهما أسبق. لا ينزع الإشارة.
        /// </summary>
        /// <returns>
        /// <c>true</c> إن كان الإنذار المُفعّل هو إشارة مقاطعة، <c>false</c> إن
        /// كانت المهلة الدورية.
        /// </returns>
        public async Task<bool> WaitOrPoke(Task delayTask)
        {
            Task wakeTask;
            lock (_gate)
                wakeTask = _tcs.Task;
            // The signal stays set; until ArmNextCycle runs, every later wait returns true at
            // once.
            return ReferenceEquals(await Task.WhenAny(delayTask, wakeTask).ConfigureAwait(false), wakeTask);
        }

        /// <summary>فتح إنذار الدورة القادمة — يُستبدل فقط إن كان الحالي قد اكتمل.</summary>
        public void ArmNextCycle()
        {
            lock (_gate)
            {
                // A poke arriving mid-cycle, after arming, stays pending and ends the next wait at
                // once instead of being lost.
                if (_tcs.Task.IsCompleted)
                    _tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            }
        }
    }
}
