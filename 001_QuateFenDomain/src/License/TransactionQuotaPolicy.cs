using System;

namespace QuateFen.Domain.License;

/// <summary>
/// مستويات الحد: None (عادي) / Warn (قرّب) / Blocked (وصل للحد).
/// </summary>
public enum TransactionQuotaLevel
{
    None,
    Warn,
    Blocked
}

/// <summary>نتيجة الحد الموحدة: مستوى + العدد الباقي + رسالة جاهزة للعرض.</summary>
public sealed class TransactionQuotaStatus
{
    /// <summary>
    /// Level and Message stay settable because Evaluate fills them in after the object is built.
    /// </summary>
    public TransactionQuotaLevel Level { get; set; }
    public bool IsUnlimited { get; init; }
    public int Used { get; init; }
    public int Max { get; init; }
    public int Remaining { get; init; }
    public string Message { get; set; } = "";
}

/// <summary>
/// قواعد حد العمليات — النسخة التجريبية والمفتاح المدفوع.
///
/// عند 90% من الحد = تنبيه، وعند الوصول للحد = Blocked.
///
/// النسختين (تجريبية ومفتاح مدفوع) بيستخدموا نفس الحساب — الفرق الوحيد
/// في الرسالة: التجربة بتتكلم عن "النسخة التجريبية"، المدفوع بيوصف اشتراكه.
/// </summary>
public static class TransactionQuotaPolicy
{
    /// <summary>نسبة ("قرّب") — عندها وفوقها التنبيه بيظهر، تحتها لا.</summary>
    public const int WARN_PERCENT = 90;
    /// <summary>
    /// This constant is not used; the message texts spell out the same name inline.
    /// </summary>
    private const string SUPPORT = "مؤسسة الأفق";

    /// <param name="used">عدد العمليات المستخدمة. السالب بيتعامل كصفر.</param>
    /// <param name="max">السقف. لانهائي عند 0 أو أقل أو MaxValue.</param>
    /// <param name="isPaid">true لو المفتاح مدفوع = بيغيّر نص الرسالة بس.</param>
    public static TransactionQuotaStatus Evaluate(int used, int max, bool isPaid)
    {
        if (used < 0) used = 0;
        // Zero, negative or int.MaxValue all mean unlimited: Remaining is reported as int.MaxValue
        // and Level stays None.
        if (max <= 0 || max == int.MaxValue)
            return new TransactionQuotaStatus
            {
                Level = TransactionQuotaLevel.None,
                IsUnlimited = true,
                Used = used,
                Max = max,
                Remaining = int.MaxValue,
                Message = "",
            };

        // The subtraction is done in long and clamped at zero, so Remaining is never negative when
        // used is above max.
        long remainingLong = (long)max - used;
        if (remainingLong < 0) remainingLong = 0;
        var status = new TransactionQuotaStatus
        {
            IsUnlimited = false,
            Used = used,
            Max = max,
            Remaining = (int)Math.Min(remainingLong, int.MaxValue),
        };

        // Blocked is checked first, so a count at or above max never falls into Warn.
        if (used >= max)
        {
            status.Level = TransactionQuotaLevel.Blocked;
            status.Message = BuildBlockedMessage(max, isPaid);
        }
        else if ((long)used * 100 >= (long)max * WARN_PERCENT)
        {
            status.Level = TransactionQuotaLevel.Warn;
            status.Message = BuildWarnMessage(status.Remaining, isPaid);
        }
        else
        {
            status.Level = TransactionQuotaLevel.None;
            status.Message = "";
        }

        return status;
    }

    private static string BuildWarnMessage(int remaining, bool isPaid)
    {
        string where = isPaid
            ? "قرّبت توصل لحد العمليات المتاح في اشتراكك."
            : "قرّبت تخلّص عمليات النسخة التجريبية.";
        string next = isPaid
            ? "لرفع الحد كلّم مؤسسة الأفق."
            : "لتفعيل النسخة الكاملة بلا حدود كلّم مؤسسة الأفق.";
        return $"{where}{Environment.NewLine}باقي لك {remaining} عملية." +
               Environment.NewLine + Environment.NewLine +
               $"بياناتك كلها محفوظة والبرنامج شغّال عادي." +
               Environment.NewLine + next;
    }

    /// <summary>
    /// Shows the cap, not the remainder, because at this level the remainder is always zero.
    /// </summary>
    private static string BuildBlockedMessage(int max, bool isPaid)
    {
        string where = isPaid
            ? $"وصلت للحد الأقصى للعمليات المتاح في اشتراكك ({max} عملية)."
            : $"وصلت للحد الأقصى لعمليات النسخة التجريبية ({max} عملية).";
        string next = isPaid
            ? "لرفع الحد كلّم مؤسسة الأفق."
            : "لتفعيل النسخة الكاملة كلّم مؤسسة الأفق.";
        return $"{where}{Environment.NewLine}" + Environment.NewLine +
               "كل بياناتك موجودة زي ما هي — تقدر تشوفها وتطبعها وتراجعها عادي." +
               Environment.NewLine + next;
    }
}
