using System;

namespace QuateFen.Domain.Contracting
{
    /// <summary>Due alerts are computed live from the installment's current values.</summary>
    public static class ContractDueAlert
    {
        /// <summary>Exclusive end of the forward-looking alert window for <paramref name="notifyDays"/>
        /// days.
        /// <list type="bullet">
        ///   <item><c>notifyDays = 0</c> → <c>now.Date.AddDays(1)</c>: an installment due today counts
        ///   as due, tomorrow's does not.</item>
        ///   <item>Negative input is clamped to 0 rather than rejected.</item>
        /// </list></summary>
        public static DateTime HorizonFor(DateTime now, int notifyDays)
        {
            int days = notifyDays < 0 ? 0 : notifyDays;
            // With notifyDays = 3 and now on day D, the horizon is D+4, so installments due D
            // through D+3 alert. Past-due dates always fall inside the window.
            return now.Date.AddDays(days + 1);
        }

        public static bool IsDue(int status, DateTime dueDate, decimal amount, decimal paidAmount, DateTime horizon)
        {
            // Only status 0 lines that are still underpaid alert. A line paid in full or with
            // another status never does.
            return status == 0 && amount > paidAmount && dueDate < horizon;
        }
    }
}
