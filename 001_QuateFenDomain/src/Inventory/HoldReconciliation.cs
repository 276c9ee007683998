using System;

namespace QuateFen.Domain.Inventory
{
    /// <summary>
    /// تصحيح أثر الهولدات المفتوحة وقت ترحيل المخزن: الكمية المسترجعة = العجز بين القيمة
    /// المتوقعة والفعلية، بحد أقصى مجموع الهولدات المحجوزة النشطة، وصفر لو مفيش عجز أو حجز.
    /// </summary>
    public static class HoldReconciliation
    {
        public static decimal ComputeMigrationRestore(decimal expectedNew, decimal actual, decimal activeReserved)
        {
            // With no active holds there is nothing to restore, even if a deficit exists.
            if (activeReserved <= 0m)
            {
                return 0m;
            }

            var deficit = expectedNew - actual;
            if (deficit <= 0m)
            {
                return 0m;
            }

            // Example: expected 50, actual 42, reserved 5 gives a restore of 5; with 10 reserved
            // it would be 8.
            return Math.Min(deficit, activeReserved);
        }
    }
}
