/*
 * Describes one candidate file by relative path, last write time in UTC and length.
 */
using System;

namespace QuateFen.Domain.Diagnostics
{
    /// <summary>ملف مرشح لحزمة التشخيص.</summary>
    public sealed class DiagFileCandidate
    {
        public string RelativePath { get; set; }
        public DateTime LastWriteUtc { get; set; }
        public long Length { get; set; }
    }
}
