using System.Collections.Generic;

namespace QuateFen.Domain.Branches
{
    /// <summary>
    /// شكل كل فرع في GET /api/v1/branch/list: الاسم والمعرف العام والرقم
    /// المقنع بس، فلاق (Self) لو ده سيريالك نفسه فالشاشة تخليه غير قابل
    /// للاختيار، وحالة الترخيص على السيرفر.
    /// </summary>
    public sealed class BranchListItem
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string SerialMasked { get; set; }
        public bool Self { get; set; }
        public string LicenceStatus { get; set; }
        /// <summary>
        /// حالة اليوزر نفسه على سيرفر الفرع: active / banned / not_activated.
        /// زرار الإرسال للفرع بيتقفل لو الحالة دي مش active (CanSendTo).
        /// قيمة فاضية = سيرفر قديم ما وسمش الحقل، التعامل معاها من غير تقفيل.
        /// </summary>
        public string TenantStatus { get; set; }
        public string DesktopLastSeenUtc { get; set; }
        /// <summary>
        /// رقم نسخة البرنامج اللي الفرع بعتها في "آخر ظهور"؛ CanSendTo بتتجاهلها.
        /// </summary>
        public string AppVersion { get; set; }
        /// <summary>
        /// This value is nullable, so a missing field stays null instead of becoming 0.
        /// </summary>
        public int? Pending { get; set; }
    }

    /// <summary>
    /// شكل رد GET /api/v1/branch/list نفسه ({ ok, items }).
    /// </summary>
    public sealed class BranchListResponse
    {
        public bool Ok { get; set; }
        public string Group { get; set; }
        /// <summary>
        /// The list starts out empty, so a missing "items" field does not leave Items null.
        /// </summary>
        public List<BranchListItem> Items { get; set; } = new List<BranchListItem>();
    }

    /// <summary>
    /// شكل GET /api/v1/branch/console-token: توكن الفرع الهدف ونطاقه
    /// + أساس الـAPI + بيانات الفرع.
    /// </summary>
    public sealed class ConsoleTokenResponse
    {
        public bool Ok { get; set; }
        public string Token { get; set; }
        public string Scope { get; set; }
        public string ApiBaseUrl { get; set; }
        public BranchListItem Branch { get; set; }
    }
}
