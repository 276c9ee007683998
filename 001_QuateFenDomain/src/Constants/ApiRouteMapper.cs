namespace QuateFen.Domain.Constants
{
    using System;

    /// <summary>
    /// ترجمة مفاتيح مسارات الراوتر القديم لمسارات الـ API الجديدة،
    /// عشان نفس المسار القديم يوصل للراوتر الجديد.
    /// </summary>
    public static class ApiRouteMapper
    {
        /// <summary>
        /// بيرجع مسار الـ API (بدون البادئة /api/v1/) للمفتاح القديم، أو null مالوش مكافئ جديد.
        /// أمثلة: "ping" -> "ping"، "sync_orders" -> "sync/sync_orders"،
        /// "queue_x/abc" -> "queue/queue_x/abc"، "errors_log" -> "telemetry/errors".
        /// </summary>
        public static string MapPath(string firebasePath)
        {
            // Only the leading slashes are removed, and matching is case-sensitive.
            if (string.IsNullOrWhiteSpace(firebasePath)) return null;
            string p = firebasePath.Trim().TrimStart('/');
            if (p == "ping") return "ping";
            // These are prefix matches, so a longer key such as "errors_log/x" also maps to the
            // same route.
            if (p.StartsWith("errors_log", StringComparison.Ordinal)) return "telemetry/errors";
            if (p.StartsWith("sync_outbound_log", StringComparison.Ordinal)) return "log/outbound";
            // This check comes before the "sync_" branch, and any nested path after "queue_" is
            // kept.
            if (p.StartsWith("queue_", StringComparison.Ordinal)) return "queue/" + p;
            if (p.StartsWith("sync_", StringComparison.Ordinal))
            {
                // A "sync_" key that contains any slash has no new route and yields null.
                if (!IsSingleSegmentOrNodeKey(p)) return null;
                return "sync/" + p;
            }
            if (p.StartsWith("mobiles_online", StringComparison.Ordinal)) return "presence/mobiles_online";
            if (p.StartsWith("desktop_online", StringComparison.Ordinal)) return "presence/desktop_online";
            return null;
        }

        private static bool IsSingleSegmentOrNodeKey(string p)
        {
            int slashes = 0;
            foreach (char c in p)
            {
                if (c == '/') slashes++;
            }
            return slashes == 0;
        }
    }
}
