using System;

namespace QuateFen.Domain.Text
{
    /// <summary>
    /// نصوص عربية موحّدة لرسايل المزامنة حسب نوع المستخدم (موبايل بس مع المعالج السحابي،
    /// أو موبايل مع الديسكتوب). كل الدوال static و pure mapping.
    /// </summary>
    public static class SyncPeerText
    {
        /// <summary>
        /// اسم الطرف الآخر: "الديسكتوب" أو "المعالج السحابي" حسب نوع المستخدم.
        /// </summary>
        public static string Peer(bool mobileOnly)
        {
            return mobileOnly ? "المعالج السحابي" : "الديسكتوب";
        }

        /// <summary>اسم الطرف الآخر من غير إضافات.</summary>
        public static string PeerBare(bool mobileOnly)
        {
            return mobileOnly ? "المعالج السحابي" : "الديسكتوب";
        }

        /// <summary>اسم مختصر للطرف الآخر.</summary>
        public static string PeerShort(bool mobileOnly)
        {
            return mobileOnly ? "السحابة" : "الديسكتوب";
        }

        /// <summary>مكان معالجة العملية.</summary>
        public static string WillBeProcessed(bool mobileOnly)
        {
            return mobileOnly ? "هيتعالج على السحابة تلقائياً" : "هيتعالج على الديسكتوب";
        }

        /// <summary>حالة العملية لما توصل السيرفر ولسه ما اتسجّلتش.</summary>
        public static string AtServerAwaitingPeer(bool mobileOnly)
        {
            return mobileOnly
                ? "📨 وصلت السحابة — المعالج السحابي بيسجّلها تلقائياً"
                : "📨 وصلت السيرفر — مستنية كمبيوتر المحل";
        }

        /// <summary>حالة العملية بعد تسجيلها.</summary>
        public static string Processed(bool mobileOnly)
        {
            return mobileOnly
                ? "✅ اتسجّلت — المعالج السحابي سجّلها"
                : "✅ اتسجّلت على كمبيوتر المحل";
        }

        /// <summary>رسالة لما الطرف الآخر مش شغّال.</summary>
        public static string PeerOffline(bool mobileOnly)
        {
            return mobileOnly
                ? "⚠\uFE0F المعالج السحابي مش شغّال دلوقتي — العمليات محفوظة وهتترفع تلقائياً أول ما يرجع. مش محتاج تعمل حاجة."
                : "⚠\uFE0F الديسكتوب مش شغال — افتح الكمبيوتر أولاً.";
        }

        /// <summary>رسالة طلب الإضافة.</summary>
        public static string PendingApproval(bool mobileOnly)
        {
            return mobileOnly
                ? "هيتضاف تلقائياً خلال ثوانٍ — مش محتاج موافقة من حد"
                : "سيتم إرسال الطلب إلى الديسك توب للموافقة والإضافة";
        }

        /// <summary>
        /// النص الأساسي، ومعاه <paramref name="peerSuffix"/> في حالة الديسكتوب بس.
        /// </summary>
        public static string ParityNote(bool mobileOnly, string baseText, string peerSuffix)
        {
            // With mobileOnly false, a null baseText is concatenated as empty.
            return mobileOnly ? (baseText ?? "") : baseText + peerSuffix;
        }

        /// <summary>رسالة إن إضافة المستخدمين مش من الموبايل.</summary>
        public static string UsersManagedByPeer(bool mobileOnly)
        {
            return mobileOnly
                ? "⚠ المستخدمون بيتضافوا من إدارة النظام — كلّم الدعم لإضافة مستخدم"
                : "⚠ المستخدمون يُضافون من الديسكتوب فقط";
        }

        /// <summary>رسالة لما بيانات الأصناف لسه ما وصلتش.</summary>
        public static string BillItemsNotReceived(bool mobileOnly)
        {
            return mobileOnly
                ? "⚠ لسه ما وصلتش بيانات الأصناف — المعالج السحابي بيرفعها تلقائياً، جرّب «📡 جلب» بعد شوية"
                : "⚠ لم يتم استلام بيانات الأصناف بعد — تأكد من تفعيل المزامنة في الديسكتوب";
        }

        /// <summary>رسالة لما بيانات التقسيط مش موجودة على السيرفر.</summary>
        public static string InstallmentDataMissingOnServer(bool mobileOnly)
        {
            return mobileOnly
                ? "⚠ السيرفر لسه فاضي من بيانات التقسيط — المعالج السحابي بيرفعها تلقائياً، جرّب تاني بعد شوية."
                : "⚠ السيرفر فاضي — تأكد من تفعيل 'مزامنة فواتير التقسيط' في تهيئة الديسكتوب وضغط 'تهيئة بيانات التقسيط'.";
        }

        /// <summary>سطر حالة الطرف الآخر (متصل أو آخر ظهور بالدقائق).</summary>
        public static string PeerStatus(bool mobileOnly, bool online, int minutesSinceSeen)
        {
            string peer = Peer(mobileOnly);
            if (online) return "🟢 " + peer + " متصل";
            return mobileOnly
                ? string.Format("🟡 {0} بيتأخر ({1} دقيقة) — شغلك محفوظ وهيترفع لوحده", peer, minutesSinceSeen)
                : string.Format("🟡 {0} مش شغال — آخر ظهور منذ {1} دقيقة", peer, minutesSinceSeen);
        }

        /// <summary>تحذير لما مفيش heartbeat حديث من الطرف الآخر.</summary>
        public static string NoRecentHeartbeat(bool mobileOnly)
        {
            return mobileOnly
                ? "  ⚠\uFE0F المعالج السحابي ماكتبش heartbeat حديث — إحنا بنتابعه، مش محتاج تعمل حاجة"
                : "  ⚠\uFE0F الديسكتوب لا يكتب heartbeat حديث (أغلق وافتح البرنامج)";
        }

        /// <summary>شارة نوع الترخيص.</summary>
        public static string LicenseBadge(string typeLicense, bool mobileOnly)
        {
            string type = (typeLicense ?? "").Trim();
            if (type.Length == 0) type = "غير محدّد";
            return mobileOnly
                ? "📱 موبايل فقط · " + type
                : "🖥\uFE0F ديسكتوب + موبايل · " + type;
        }

        /// <summary>سطر آخر تنزيل.</summary>
        public static string LastSyncLine(bool mobileOnly, string whenText)
        {
            return mobileOnly
                ? "⬇\uFE0F آخر تنزيل من الخادم: " + whenText
                : "⬇\uFE0F آخر تنزيل للجهاز: " + whenText;
        }

        /// <summary>رسالة لما مفيش أصناف.</summary>
        public static string EmptyCatalog(bool mobileOnly)
        {
            return mobileOnly
                ? "⚠\uFE0F لسه مفيش أصناف — ضيف أصنافك من «إضافة صنف»، أو استنى شوية لو لسه بتجهّز حسابك."
                : "⚠\uFE0F لا توجد أصناف على السحابة. افتح الديسكتوب أولاً ليرفع البيانات.";
        }

        /// <summary>
        /// شارة العملية قبل وصولها للسيرفر.
        /// </summary>
        public static string QueuedBadge(bool mobileOnly)
        {
            return mobileOnly ? "⏳ في الطريق للسحابة" : "⏳ في الطابور";
        }

        /// <summary>نسخة بعدد العمليات في طابور الانتظار (العدد بيظهر لما يكون 2 أو أكتر).</summary>
        public static string QueuedBadge(bool mobileOnly, int count)
        {
            // A count of 0 or 1 gives the plain badge; for example, a count of 3 gives "⏳ في
            // الطابور (3)".
            if (count <= 1) return QueuedBadge(mobileOnly);
            return string.Format("{0} ({1})", QueuedBadge(mobileOnly), count);
        }

        /// <summary>شرح للمستخدم إن العملية اتحفظت واتبعتت.</summary>
        public static string QueuedExplain(bool mobileOnly)
        {
            return mobileOnly
                ? "✅ اتحفظ واتبعت للسحابة — المعالج السحابي بيسجّله خلال ثواني. مش محتاج تعمل حاجة."
                : "✅ اتحفظ واتبعت — الديسكتوب هيسجّله أول ما يستقبله.";
        }

        /// <summary>
        /// اسم عربي لنود المزامنة للعرض؛ لو النود مش معروف بيرجع اسمه زي ما هو.
        /// </summary>
        public static string NodeLabel(string node)
        {
            switch ((node ?? "").Trim())
            {
                case "sync_products":        return "الأصناف";
                case "sync_customers":        return "العملاء";
                case "sync_suppliers":        return "الموردين";
                case "sync_daftar_today":     return "دفتر اليومية";
                case "sync_stores":           return "المخازن";
                case "sync_store_products":   return "مخزون المخازن";
                case "sync_accountants":      return "المستخدمين";
                case "sync_permissions":      return "الصلاحيات";
                case "sync_groups":           return "المجموعات";
                case "sync_expenses":         return "المصروفات";
                case "sync_reports":          return "التقارير";
                case "desktop_online":        return "نبضة المعالج";
                // Unknown nodes are shown as given, untrimmed; null becomes empty.
                default:                      return node ?? "";
            }
        }

        /// <summary>
        /// صياغة مدة (بالثواني) بصياغة عربية مفهومة.
        /// </summary>
        public static string HumanAgo(int seconds)
        {
            // Negative input is clamped to 0 seconds. The values are floored: 3700 seconds gives 1
            // hour and 1 minute.
            if (seconds < 0) seconds = 0;
            if (seconds < 60) return string.Format("منذ {0} ثانية", seconds);
            if (seconds < 3600) return string.Format("منذ {0} دقيقة", seconds / 60);
            if (seconds < 86400)
            {
                int h = seconds / 3600;
                int m = (seconds % 3600) / 60;
                return m > 0
                    ? string.Format("منذ {0} ساعة و{1} دقيقة", h, m)
                    : string.Format("منذ {0} ساعة", h);
            }
            int d = seconds / 86400;
            return string.Format("منذ {0} يوم", d);
        }

        /// <summary>
        /// اسم عربي لطابور معين؛ لو الطابور مش معروف بيرجع اسمه زي ما هو.
        /// </summary>
        public static string QueueLabel(string queueName)
        {
            switch ((queueName ?? "").Trim())
            {
                case "queue_sales":          return "فواتير مبيعات";
                case "queue_purchases":       return "فواتير مشتريات";
                case "queue_expenses":        return "مصروفات";
                case "queue_payments":        return "تحصيلات";
                case "queue_new_products":    return "أصناف جديدة";
                case "queue_new_customers":   return "عملاء جدد";
                case "queue_new_suppliers":   return "موردين جدد";
                case "queue_new_stores":      return "مخازن جديدة";
                case "queue_store_transfers": return "تحويلات بين المخازن";
                case "queue_close_shift":     return "إقفال شيفت";
                default:                      return queueName ?? "";
            }
        }
    }
}
