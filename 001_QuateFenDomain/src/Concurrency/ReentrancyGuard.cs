using System.Threading;

namespace QuateFen.Domain.Concurrency
{
    /// <summary>
    /// Guard بسيط (state 0/1) لمنع إعادة الدخول في نفس الشغل من غير قفل حقيقي.
    /// هو مجرد قرار بول والشغل الفعلي في الطرف اللي بيستخدمه.
    /// </summary>
    public sealed class ReentrancyGuard
    {
        /// <summary>
        /// The value is 0 when free and 1 when held.
        /// </summary>
        private int _state;

        public bool IsBusy
        {
            get { return Volatile.Read(ref _state) == 1; }
        }

        /// <summary>يدخل الجارد لو فاضي (يحجزه) ويرجع true، لو محجوز أصلاً يرجع false من غير ما يعيد دخوله.</summary>
        public bool TryEnter()
        {
            // This is an atomic swap from 0 to 1, so only one caller of TryEnter can succeed at a
            // time.
            return Interlocked.CompareExchange(ref _state, 1, 0) == 0;
        }

        /// <summary>
        /// Exit is not tied to the caller that entered, and calling it when the guard is free does
        /// nothing.
        /// </summary>
        public void Exit()
        {
            Interlocked.Exchange(ref _state, 0);
        }
    }
}
