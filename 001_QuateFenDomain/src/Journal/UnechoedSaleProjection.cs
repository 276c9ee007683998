using System;
using System.Collections.Generic;
using System.Linq;

namespace QuateFen.Domain.Journal
{
    /// <summary>صف فاتورة مبيعات من الكاش — مجرد مدخل للمسقط.</summary>
    public sealed class UnechoedSaleInput
    {
        public string TempId { get; set; }
        public string Status { get; set; }
        public DateTime CreatedAtUtc { get; set; }
        public decimal PaidAmount { get; set; }
        public string PaymentMethod { get; set; }
        public bool IsInstallment { get; set; }
    }

    public sealed class UnechoedSaleResult
    {
        /// <summary>تأثير الدرج الموجب (المقبوض) للفواتير غير المنعكسة.</summary>
        public decimal DrawerIn { get; set; }

        /// <summary>عدد الفواتير اللي اتحسبت.</summary>
        public int Count { get; set; }
    }

    /// <summary>
    /// المقبوض النقدي لفواتير المبيعات اللي لسه ماوصلتش للقاعدة: مش فاشلة، ليها TempId
    /// مش في قائمة المتزامنة، ومعمولة بعد بداية الوردية الحالية. قسط أو بدون نوع دفع/نقدي
    /// بس بيتحسب.
    /// </summary>
    public static class UnechoedSaleProjection
    {
        public static UnechoedSaleResult Compute(
            IEnumerable<UnechoedSaleInput> sales,
            ISet<string> syncedTempIds,
            bool peerStampsTempIds,
            DateTime? currentShiftStartUtc)
        {
            var result = new UnechoedSaleResult();
            // Without peer stamps, TempIds cannot be matched to synced rows, so nothing is
            // counted.
            if (sales == null || !peerStampsTempIds) return result;

            foreach (var s in sales)
            {
                if (s == null) continue;
                if (string.Equals((s.Status ?? "").Trim(), "failed", StringComparison.OrdinalIgnoreCase)) continue;
                if (string.IsNullOrEmpty(s.TempId)) continue;
                if (syncedTempIds != null && syncedTempIds.Contains(s.TempId)) continue;
                // الفواتير اللي قبل بداية الوردية الحالية ما تتحسبش.
                if (currentShiftStartUtc.HasValue && s.CreatedAtUtc <= currentShiftStartUtc.Value) continue;

                string pm = (s.PaymentMethod ?? "").Trim().ToLowerInvariant();
                // Instalments count at any payment method; a blank method is treated as cash.
                bool isCashLike = s.IsInstallment || pm.Length == 0 || pm == "cash";
                if (!isCashLike) continue;

                // Negative or zero payments are dropped and add nothing to Count.
                decimal contribution = s.PaidAmount > 0m ? s.PaidAmount : 0m;
                if (contribution <= 0m) continue;

                result.DrawerIn += contribution;
                result.Count++;
            }
            return result;
        }
    }
}
