/*
 * Checks shipment drafts and rolls shipment rows up into per-company totals. Validate runs its
 * checks in a fixed order and returns the first failing message, or Ok when every check passes.
 * IsCodCompatible and IsCashCustomer are yes/no rules about the sale's payment options and
 * customer. Aggregate leaves out null rows and rows with status 4, groups the rest by company id,
 * counts statuses 1 to 3, and sums fee, cost and COD amount rounded to two places, with profit
 * taken from the rounded totals.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuateFen.Domain.Shipping
{
    public sealed class ShipmentDraft
    {
        public int CompanyId { get; set; }
        public string? CompanyName { get; set; }
        public decimal Fee { get; set; }
        public decimal Cost { get; set; }
        public ShipmentCollectionMode CollectionMode { get; set; } = ShipmentCollectionMode.Cod;
        public string? Recipient { get; set; }
        public string? Phone { get; set; }
        public string? Address { get; set; }
        public string? Area { get; set; }
        public string? Notes { get; set; }
        public int? CustomerId { get; set; }
    }

    public sealed class ShipmentDraftValidationResult
    {
        public bool IsValid { get; set; }
        public string? Error { get; set; }

        public static ShipmentDraftValidationResult Ok() => new ShipmentDraftValidationResult { IsValid = true };
        public static ShipmentDraftValidationResult Fail(string error) => new ShipmentDraftValidationResult { IsValid = false, Error = error };
    }

    public static class ShipmentDraftValidator
    {
        public static bool IsCashCustomer(int? customerId)
        {
            // A missing id or any id at or below 1 counts as cash, so null, 0 and 1 give true and
            // 2 gives false.
            return customerId == null || customerId.Value <= 1;
        }

        public static ShipmentDraftValidationResult Validate(ShipmentDraft? draft, bool canSeeCost)
        {
            if (draft == null)
                return ShipmentDraftValidationResult.Fail("بيانات الشحن غير موجودة.");

            // Only the first failure is reported, so a draft with no company and no recipient gets
            // just the company message.
            if (draft.CompanyId <= 0)
                return ShipmentDraftValidationResult.Fail("رجاء اختيار شركة الشحن.");
            if (string.IsNullOrWhiteSpace(draft.Recipient))
                return ShipmentDraftValidationResult.Fail("رجاء إدخال اسم المستلم.");
            // Either a phone or an address is enough; only both blank fails.
            if (string.IsNullOrWhiteSpace(draft.Phone) && string.IsNullOrWhiteSpace(draft.Address))
                return ShipmentDraftValidationResult.Fail("رجاء إدخال هاتف المستلم أو عنوانه على الأقل.");
            if (draft.Fee < 0m)
                return ShipmentDraftValidationResult.Fail("رسوم الشحن لازم تكون رقماً موجباً أو صفر.");
            // Cost is checked only when the caller may see it, so a negative cost passes when
            // canSeeCost is false.
            if (canSeeCost && draft.Cost < 0m)
                return ShipmentDraftValidationResult.Fail("تكلفة الشركة لازم تكون رقماً موجباً أو صفر.");

            return ShipmentDraftValidationResult.Ok();
        }

        public static bool IsCodCompatible(bool isSplitPay, bool isPostpay, bool isInstallment, bool isCheck, bool isVCash)
        {
            // True only when all five flags are false; any one of them set rules out COD.
            return !isSplitPay && !isPostpay && !isInstallment && !isCheck && !isVCash;
        }
    }

    public sealed class ShipmentReportRow
    {
        public int CompanyId { get; set; }
        public string? CompanyName { get; set; }
        public int Status { get; set; }
        public decimal Fee { get; set; }
        public decimal Cost { get; set; }
        public decimal CodAmount { get; set; }
    }

    public sealed class ShippingCompanyReportRow
    {
        public int CompanyId { get; set; }
        public string? CompanyName { get; set; }
        public int Count { get; set; }
        public int ShippedCount { get; set; }
        public int DeliveredCount { get; set; }
        public int ReturnedCount { get; set; }
        public decimal TotalFee { get; set; }
        public decimal TotalCost { get; set; }
        public decimal Profit { get; set; }
        public decimal TotalCod { get; set; }
    }

    public static class ShippingCompanyReport
    {
        public static IReadOnlyList<ShippingCompanyReportRow> Aggregate(IEnumerable<ShipmentReportRow> rows)
        {
            var list = new List<ShippingCompanyReportRow>();
            if (rows == null) return list;

            // Count includes every kept status, not just 1 to 3, so a status 0 row raises Count
            // without raising any of the three status counts.
            foreach (var g in rows.Where(r => r != null && r.Status != 4).GroupBy(r => r.CompanyId))
            {
                // The name is the first non-blank name in the group, falling back to the fixed
                // text when all are blank or null.
                var item = new ShippingCompanyReportRow
                {
                    CompanyId = g.Key,
                    CompanyName = g.Select(r => r.CompanyName)
                        .FirstOrDefault(n => !string.IsNullOrWhiteSpace(n)) ?? "بدون شركة",
                    Count = g.Count(),
                    ShippedCount = g.Count(r => r.Status == 1),
                    DeliveredCount = g.Count(r => r.Status == 2),
                    ReturnedCount = g.Count(r => r.Status == 3),
                    TotalFee = Math.Round(g.Sum(r => r.Fee), 2),
                    TotalCost = Math.Round(g.Sum(r => r.Cost), 2),
                    TotalCod = Math.Round(g.Sum(r => r.CodAmount), 2)
                };
                // Profit comes from the already rounded totals, for example 150.25 fee minus 90.10
                // cost gives 60.15.
                item.Profit = Math.Round(item.TotalFee - item.TotalCost, 2);
                list.Add(item);
            }

            return list;
        }
    }
}
