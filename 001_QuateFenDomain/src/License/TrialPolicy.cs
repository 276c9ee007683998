using System;
using System.Collections.Generic;

namespace QuateFen.Domain.License;

/// <summary>
/// قواعد النسخة التجريبية — دوال نقية بدون اعتماديات عشان تتعمل لها unit test.
/// الحالة بتتحسب من تاريخ الانتهاء (لو فيه) ومن عدد الفواتير مقابل السقف.
/// </summary>
public static class TrialPolicy
{
    /// <summary>النسبة اللي عندها يظهر التنبيه (80%) — تنبيه فقط، مش شاشة.</summary>
    public const double WARN_AT = 0.8;

    /// <summary>
    /// السماحية بالساعات قبل ما نعتبر إن ساعة الجهاز اترجعت لورا.
    /// </summary>
    public const int CLOCK_TOLERANCE_HOURS = 24;

    /// <summary>
    /// Expiry wins over the warning: either limit reached returns Expired before the near-limit
    /// check runs. A null expiry or a maxInvoices of zero or less means that limit does not apply.
    /// </summary>
    public static TrialState Evaluate(
        DateTime nowUtc, DateTime? expiryUtc,
        int invoiceCount, int maxInvoices)
    {
        bool dateOver = expiryUtc.HasValue && nowUtc >= expiryUtc.Value;
        // Reaching the cap counts as over, so with maxInvoices 10 the tenth invoice already
        // expires the trial.
        bool countOver = maxInvoices > 0 && invoiceCount >= maxInvoices;

        if (dateOver || countOver) return TrialState.Expired;
        if (IsNearLimit(nowUtc, expiryUtc, invoiceCount, maxInvoices))
            return TrialState.Warning;

        return TrialState.Ok;
    }

    /// <summary>80٪ من عدد الفواتير فقط.</summary>
    public static bool IsNearLimit(
        DateTime nowUtc, DateTime? expiryUtc,
        int invoiceCount, int maxInvoices)
    {
        // The threshold is rounded up: maxInvoices 7 gives 5.6, so the warning starts at 6
        // invoices. The date arguments are not read here.
        if (maxInvoices > 0
            && invoiceCount >= (int)Math.Ceiling(maxInvoices * WARN_AT))
            return true;
        return false;
    }

    /// <summary>
    /// قرب حد التاريخ: نسبة الأيام اللي عدّت من الفترة الكلية وصلت WARN_AT.
    /// </summary>
    public static bool IsNearDateLimit(DateTime nowUtc, DateTime startUtc, DateTime expiryUtc)
    {
        double total = (expiryUtc - startUtc).TotalDays;
        // A period of zero or negative length is treated as already near its limit, which also
        // avoids dividing by zero.
        if (total <= 0) return true;
        // نفس معيار العدد (80٪ من الفترة).
        return (nowUtc - startUtc).TotalDays / total >= WARN_AT;
    }

    /// <summary>أيام متبقية للتاريخ لو فيه حد. null لما تكون بلا حد.</summary>
    public static int? DaysLeft(DateTime nowUtc, DateTime? expiryUtc)
    {
        if (!expiryUtc.HasValue) return null;
        // Counts whole calendar days by comparing dates, so the time of day is ignored; a past
        // expiry is clamped to 0.
        int d = (int)Math.Ceiling((expiryUtc.Value.Date - nowUtc.Date).TotalDays);
        return d < 0 ? 0 : d;
    }

    /// <summary>فواتير متبقية للعدد. null لو بلا حد.</summary>
    public static int? InvoicesLeft(int invoiceCount, int maxInvoices)
    {
        if (maxInvoices <= 0) return null;
        // Clamped at zero so going over the cap never reports a negative remainder.
        int n = maxInvoices - invoiceCount;
        return n < 0 ? 0 : n;
    }

    /// <summary>
    /// الساعة اترجعت لورا بأكتر من CLOCK_TOLERANCE_HOURS عن آخر وقت معروف.
    /// </summary>
    public static bool IsClockRolledBack(DateTime nowUtc, DateTime lastKnownUtc)
        => nowUtc < lastKnownUtc.AddHours(-CLOCK_TOLERANCE_HOURS);

    public static string BuildWarningMessage(int? daysLeft, int? invoicesLeft)
    {
        var parts = new List<string>();
        if (daysLeft.HasValue) parts.Add($"{daysLeft.Value} يوم");
        if (invoicesLeft.HasValue) parts.Add($"{invoicesLeft.Value} فاتورة");
        // Parts are joined with " · ", so both limits give "3 يوم · 5 فاتورة"; with neither limit
        // a fixed phrase fills the gap.
        string left = parts.Count > 0 ? string.Join(" · ", parts) : "وقت قصير";
        return $"باقي لك {left} في النسخة التجريبية." + Environment.NewLine +
               "للشراء تواصل مع مؤسسة الأفق: 01000000000";
    }

    public const string EXPIRED_TITLE = "انتهت الفترة التجريبية";
    public const string WARNING_TITLE = "تنبيه — النسخة التجريبية";

    /// <summary>للشاشة بعد خلاص الحد.</summary>
    public static string BuildExpiredMessage() =>
        "انتهت الفترة التجريبية." + Environment.NewLine + Environment.NewLine +
        "بياناتك محفوظة بالكامل — كلّم مؤسسة الأفق يحوّلوا نسختك لكاملة على " +
        "نفس الاشتراك، وبعدها دوس «تحديث حالة الاشتراك» وهترجع تشتغل بكل بياناتك." + Environment.NewLine +
        "للشراء: 01000000000";

}
