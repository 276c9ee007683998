using System;
using System.Diagnostics;

namespace QuateFen.Domain.Time
{
    /// <summary>
    /// مفتاح "وقتي" موحّد مبني على <see cref="Stopwatch.GetTimestamp"/> بدل
    /// <c>DateTime.UtcNow</c>، عشان تغييرات ساعة Windows (ضبط يدوي، NTP، DST)
    /// ما تأثرش على حساب المدد والمهل.
    /// </summary>
    public static class MonotonicGate
    {
        /// <summary>
        /// قيمة الـsentinel لـ"لم يحصل بعد". مع أي قيمة منها <see cref="ElapsedMs(long)"/>
        /// بيرجع <see cref="double.MaxValue"/>.
        /// </summary>
        public const long NeverStamped = long.MinValue;

        /// <summary>
        /// الـtimestamp الحالي.
        /// </summary>
        public static long Now()
        {
            // Values are Stopwatch ticks, not DateTime ticks. Only differences between two values
            // have meaning.
            return Stopwatch.GetTimestamp();
        }

        /// <summary>
        /// المسافة بين <paramref name="sinceTimestamp"/> و<paramref name="nowTimestamp"/>
        /// بالمللي ثانية. لو الـstamp هو <see cref="NeverStamped"/> بيرجع
        /// <c>double.MaxValue</c>.
        /// </summary>
        public static double ElapsedMs(long sinceTimestamp, long nowTimestamp, long timestampTicksPerSecond)
        {
            if (timestampTicksPerSecond <= 0)
            {
                throw new ArgumentOutOfRangeException(
                    "timestampTicksPerSecond",
                    timestampTicksPerSecond,
                    "Timestamp frequency must be positive.");
            }

            // NeverStamped makes any threshold count as elapsed, so HasElapsedMs returns true the
            // first time.
            if (sinceTimestamp == NeverStamped)
            {
                return double.MaxValue;
            }

            // لو الـstamp أحدث من now، النتيجة بتتقص لصفر بدل قيمة سالبة.
            long deltaTicks = nowTimestamp - sinceTimestamp;
            // A negative delta is reported as zero.
            if (deltaTicks < 0)
            {
                deltaTicks = 0;
            }

            // For example, 3,000,000 ticks at a frequency of 10,000,000 gives 300 ms. The
            // conversion to double comes first so the multiplication cannot overflow a long.
            return (double)deltaTicks * 1000.0 / timestampTicksPerSecond;
        }

        /// <summary>
        /// نفس اللي فوق بالوقت الحالي وتردد الـStopwatch.
        /// </summary>
        public static double ElapsedMs(long sinceTimestamp)
        {
            return ElapsedMs(sinceTimestamp, Stopwatch.GetTimestamp(), Stopwatch.Frequency);
        }

        /// <summary>
        /// هل مرّ <paramref name="thresholdMs"/> مللي ثانية أو أكتر من
        /// <paramref name="sinceTimestamp"/>؟ <see cref="NeverStamped"/> يطلع true دايماً.
        /// </summary>
        public static bool HasElapsedMs(long sinceTimestamp, double thresholdMs)
        {
            return ElapsedMs(sinceTimestamp) >= thresholdMs;
        }

        /// <summary>
        /// قيمة Stopwatch timestamp بعد <paramref name="ms"/> مللي ثانية من دلوقتي
        /// (القيم السالبة بتتعامل كصفر).
        /// </summary>
        public static long DeadlineAfterMs(double ms)
        {
            if (ms < 0)
            {
                ms = 0;
            }

            return Stopwatch.GetTimestamp()
                + (long)((ms / 1000.0) * Stopwatch.Frequency);
        }

        /// <summary>
        /// هل الـdeadline عدّى؟
        /// </summary>
        public static bool DeadlinePassed(long deadlineTimestamp)
        {
            // Comparing the difference instead of the raw values keeps the result correct if the
            // timestamp counter wraps around.
            return Stopwatch.GetTimestamp() - deadlineTimestamp >= 0L;
        }
    }
}
