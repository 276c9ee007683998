using System;
using System.Text;
using QuateFen.Domain.DTOs;

namespace QuateFen.Domain.Sync
{
    /// <summary>
    /// توقيع المصدر (ع-284): عند قبول طرد من ريموت الفرع، الطرف المُتلقي يختم قيده المحلي
    /// (invoices.Description) بميتا ثابت مرتّب حتى يبقى «الأصل» مميّزاً محلياً.
    /// <b>لا يغيّر الإجماليات</b>.
    /// </summary>
    public static class BranchSourceStamp
    {
        /// <summary>بادئة ثابتة لا تتغير — يتعرف بها أي بناء (حتى قديم) على قيد مختوم.</summary>
        public const string Prefix = "صادرة من إدارة الفروع";
        /// <summary>
        /// The separators are part of the stamped text; changing them changes descriptions written
        /// from now on.
        /// </summary>
        public const string Sep = " — ";
        public const string NotesSep = " · ";

        /// <summary>حد طول كل مقطع (فرع/مستخدم) حتى لا يتشوّش سطر الدفتر.</summary>
        public const int MaxPart = 60;

        /// <summary>الميتا المرتّب، أو null إذا لم يكن الطرد من فرع.</summary>
        public static string Format(BranchSourceDto source)
        {
            // Not from a branch: nothing to stamp, and Apply returns the existing text unchanged.
            if (source == null) return null;
            var sb = new StringBuilder(Prefix);
            var branch = Clean(source.FromBranchName);
            var user = Clean(source.FromUser);
            // Empty parts are dropped; with both empty the stamp is just Prefix.
            if (branch.Length > 0) sb.Append(Sep).Append(branch);
            if (user.Length > 0) sb.Append(Sep).Append(user);
            return sb.ToString();
        }

        /// <summary>
        /// يدمج الميتا بملاحظات الطرف: «الميتا · ملاحظاته الأصلية» — فلا تُفقد ملاحظة المحل
        /// لكنها تظهر ثانوية بعده. بلا ميتا يُعاد النص كما هو.
        /// </summary>
        public static string Apply(BranchSourceDto source, string existing)
        {
            string tag = Format(source);
            if (tag == null) return existing;
            var rest = (existing ?? "").Trim();
            // Example: stamp "P — A — B" and notes "x" give "P — A — B · x"; blank notes give only
            // the stamp.
            return rest.Length == 0 ? tag : tag + NotesSep + rest;
        }

        /// <summary>هل سبق أن خُتم النص بميتا المصدر؟ (حماية من تكرار الختم عند إعادة التحميل).</summary>
        public static bool IsStamped(string description) =>
            !string.IsNullOrEmpty(description)
            && description.StartsWith(Prefix, StringComparison.Ordinal);

        /// <summary>تنظيف مقطع (اسم فرع/مستخدم): مسافات مضغوطة، بلا تحكّم، بحد طول.</summary>
        internal static string Clean(string s)
        {
            if (string.IsNullOrWhiteSpace(s)) return "";
            var sb = new StringBuilder(s.Length);
            var prevSpace = false;
            foreach (var raw in s)
            {
                // Square brackets become parentheses, so names never put brackets into the stamped
                // text.
                char c = raw == '[' ? '(' : raw == ']' ? ')' : raw;
                if (char.IsWhiteSpace(c) || char.IsControl(c))
                {
                    // Runs of whitespace or control characters shrink to one space; leading ones
                    // are skipped.
                    if (!prevSpace && sb.Length > 0) sb.Append(' ');
                    prevSpace = true;
                    continue;
                }
                sb.Append(c);
                prevSpace = false;
            }
            var cleaned = sb.ToString().Trim();
            // Cut to 60 chars, then trailing spaces trimmed, so the result may be shorter than 60.
            return cleaned.Length <= MaxPart ? cleaned : cleaned.Substring(0, MaxPart).TrimEnd();
        }
    }
}
