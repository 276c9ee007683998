using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace QuateFen.Domain.License
{
    /// <summary>توحيد سجل الترخيص: الحقل اللي قيمته فاضية بيتعامل كأنه مش موجود.</summary>
    public static class LicenseRecordNormalizer
    {
        /// <summary>يشيل من السجل أي حقل قيمته فاضية ويرجّع قائمة الحقول اللي اتشالت:
        ///   null  = حقل بقيمة null.
        ///   نص   = string فاضي أو مسافات بس.</summary>
        public static List<string> RemoveEmptyValueFields(JObject rec, IEnumerable<string> valueFields)
        {
            // A null record or null field list returns an empty list and changes nothing.
            var removed = new List<string>();
            if (rec == null || valueFields == null) return removed;
            foreach (var field in valueFields)
            {
                if (string.IsNullOrEmpty(field)) continue;
                var tok = rec[field];
                // Fields that are absent are skipped and not reported as removed.
                if (tok == null) continue;
                // Only JSON null or whitespace-only strings are removed, in place. Numbers, false,
                // and empty arrays or objects stay.
                if (tok.Type == JTokenType.Null ||
                    (tok.Type == JTokenType.String && string.IsNullOrWhiteSpace((string)tok)))
                {
                    rec.Remove(field);
                    removed.Add(field);
                }
            }
            return removed;
        }
    }
}
