/*
 * Decides whether an available update should be staged and whether a staged one should be applied,
 * and keeps the retry bookkeeping for both in an AutoInstallState. DecideStage and DecideApply
 * only read that state and the running version. BeginApply, AfterStageFailure and AfterGiveUp each
 * return the next state as a new object and leave the one passed in unchanged. The state
 * round-trips through Serialize and Parse as plain key=value lines. EnvironmentAllows and
 * HasDiskRoom are separate gates, one built from environment variables and one from byte counts.
 */
#nullable enable
using System;

namespace QuateFen.Domain.Updates
{
    /// <summary>
    /// Record of the last staged update and its failure counters. The policy methods never change a
    /// passed instance; they copy it with Clone first.
    /// </summary>
    public sealed class AutoInstallState
    {
        public string? Version { get; set; }

        /// <summary>
        /// A non-empty ExeMd5 is what marks Version as actually staged: DecideStage and DecideApply
        /// both ignore a Version without it.
        /// </summary>
        public string? ExeMd5 { get; set; }

        public string? ZipMd5 { get; set; }

        public long SizeBytes { get; set; }

        /// <summary>
        /// Compared with the running install folder only after NormalizeDir, so case, slash
        /// direction and trailing separators do not matter.
        /// </summary>
        public string? AppDir { get; set; }

        /// <summary>
        /// Incremented by BeginApply; once it reaches MaxApplyAttempts, DecideApply returns GiveUp.
        /// </summary>
        public int ApplyAttempts { get; set; }

        /// <summary>
        /// Set by AfterGiveUp; DecideStage refuses to stage a latest version equal to it.
        /// </summary>
        public string? BlockedVersion { get; set; }

        public string? FailedVersion { get; set; }

        /// <summary>
        /// Counts consecutive staging failures of FailedVersion only; AfterStageFailure restarts it
        /// at 1 when the failing version changes.
        /// </summary>
        public int StageFailures { get; set; }

        /// <summary>
        /// default(DateTime) means never tried, and Serialize writes it as an empty value.
        /// </summary>
        public DateTime LastStageTryUtc { get; set; }

        /// <summary>
        /// Copies every property one by one; all are strings or value types, so the copy can be
        /// edited without affecting the original.
        /// </summary>
        public AutoInstallState Clone() => new AutoInstallState
        {
            Version = Version,
            ExeMd5 = ExeMd5,
            ZipMd5 = ZipMd5,
            SizeBytes = SizeBytes,
            AppDir = AppDir,
            ApplyAttempts = ApplyAttempts,
            BlockedVersion = BlockedVersion,
            FailedVersion = FailedVersion,
            StageFailures = StageFailures,
            LastStageTryUtc = LastStageTryUtc
        };
    }

    public static class AutoInstallPolicy
    {
        public const int MaxApplyAttempts = 2;

        public const int MaxStageFailures = 3;

        /// <summary>
        /// Backoff grows linearly: after n failures of the same version, staging waits n times 30
        /// minutes from the last try.
        /// </summary>
        public const int StageRetryMinutesPerFailure = 30;

        public static StageDecision DecideStage(bool manifestAutoInstall, string currentVersion,
                                                string latestVersion, AutoInstallState? st, DateTime nowUtc)
        {
            if (!manifestAutoInstall)
                return StageDecision.SkipFlagOff;

            // Blank versions are rejected here because HasUpdate on its own reports an update for
            // an empty string.
            if (string.IsNullOrWhiteSpace(latestVersion) || string.IsNullOrWhiteSpace(currentVersion))
                return StageDecision.SkipNotNewer;
            if (!UpdateChannelPolicy.HasUpdate(latestVersion.Trim(), currentVersion.Trim()))
                return StageDecision.SkipNotNewer;

            if (st != null)
            {
                var latest = latestVersion.Trim();

                // The order matters: a blocked version wins over the already-staged check and over
                // failure backoff.
                if (!string.IsNullOrEmpty(st.BlockedVersion) &&
                    string.Equals(st.BlockedVersion, latest, StringComparison.Ordinal))
                    return StageDecision.SkipBlocked;

                if (string.Equals(st.Version, latest, StringComparison.Ordinal) &&
                    !string.IsNullOrEmpty(st.ExeMd5))
                    return StageDecision.SkipAlreadyStaged;

                // Backoff applies only while the latest version is the one that failed, so a newer
                // release is staged with no wait.
                if (string.Equals(st.FailedVersion, latest, StringComparison.Ordinal) && st.StageFailures > 0)
                {
                    if (st.StageFailures >= MaxStageFailures)
                        return StageDecision.SkipTooManyFailures;

                    // Example: with StageFailures 2 the wait is 60 minutes. If the last try was 45
                    // minutes ago, 45 < 60 gives SkipTooSoon; at 60 minutes or more, staging
                    // proceeds.
                    var required = TimeSpan.FromMinutes(StageRetryMinutesPerFailure * st.StageFailures);
                    if (nowUtc - st.LastStageTryUtc < required)
                        return StageDecision.SkipTooSoon;
                }
            }

            return StageDecision.Stage;
        }

        public static ApplyDecision DecideApply(AutoInstallState? st, string currentVersion, string appDir)
        {
            // A state without both Version and ExeMd5 has nothing staged to apply.
            if (st == null || string.IsNullOrEmpty(st.Version) || string.IsNullOrEmpty(st.ExeMd5))
                return ApplyDecision.NoStaged;

            if (string.IsNullOrWhiteSpace(currentVersion))
                return ApplyDecision.NoStaged;
            // Stale when the staged build is no longer newer than the running version, for example
            // when the app already runs that version.
            if (!UpdateChannelPolicy.HasUpdate(st.Version!.Trim(), currentVersion.Trim()))
                return ApplyDecision.Stale;

            // Blank directories normalise to empty, so a state with no AppDir matches only a blank
            // appDir.
            if (!string.Equals(NormalizeDir(st.AppDir), NormalizeDir(appDir), StringComparison.Ordinal))
                return ApplyDecision.WrongInstall;

            // With MaxApplyAttempts 2, two BeginApply calls bring ApplyAttempts to 2, and the next
            // check returns GiveUp.
            if (st.ApplyAttempts >= MaxApplyAttempts)
                return ApplyDecision.GiveUp;

            return ApplyDecision.Apply;
        }

        public static AutoInstallState BeginApply(AutoInstallState? st)
        {
            // A null state becomes a fresh one, so the first attempt yields ApplyAttempts 1.
            var s = (st ?? new AutoInstallState()).Clone();
            s.ApplyAttempts = s.ApplyAttempts + 1;
            return s;
        }

        /// <summary>
        /// Drops the staged data and every counter, keeping only the given-up version as
        /// BlockedVersion so DecideStage will not stage it again. A null state gives an all-default
        /// result.
        /// </summary>
        public static AutoInstallState AfterGiveUp(AutoInstallState? st)
            => new AutoInstallState { BlockedVersion = st?.Version };

        public static AutoInstallState AfterStageFailure(AutoInstallState? st, string version, DateTime nowUtc)
        {
            var s = (st ?? new AutoInstallState()).Clone();
            // Example: FailedVersion 2.1 with 1 failure that fails again on 2.1 gives 2. Failing
            // on 2.2 instead resets the count to 1 and records 2.2. The comparison is ordinal and
            // untrimmed.
            var sameAsLast = string.Equals(s.FailedVersion, version, StringComparison.Ordinal);
            s.FailedVersion = version;
            s.StageFailures = sameAsLast ? s.StageFailures + 1 : 1;
            s.LastStageTryUtc = nowUtc;
            return s;
        }

        public static bool EnvironmentAllows(Func<string, string?>? getEnv)
        {
            // With no environment lookup, auto-install is allowed.
            if (getEnv == null) return true;
            // DISABLE overrides everything, and TEST then overrides the remaining blockers. IsOne
            // accepts only the exact value 1 after trimming, so true or yes count as unset.
            if (IsOne(getEnv("MATRIX_AUTOINSTALL_DISABLE"))) return false;
            if (IsOne(getEnv("MATRIX_AUTOINSTALL_TEST"))) return true;

            if (IsOne(getEnv("MATRIX_SIMULATE_UPDATE"))) return false;
            // Any non-blank value in these two variables blocks auto-install, whatever the value
            // is.
            if (!string.IsNullOrWhiteSpace(getEnv("MATRIX_DB_DIR"))) return false;
            if (!string.IsNullOrWhiteSpace(getEnv("MATRIX_UIBOT_SERIAL"))) return false;
            return true;
        }

        /// <summary>
        /// Follows the same precedence as EnvironmentAllows: TEST counts only when DISABLE is not
        /// 1.
        /// </summary>
        public static bool IsTestOverride(Func<string, string?>? getEnv)
            => getEnv != null && IsOne(getEnv("MATRIX_AUTOINSTALL_TEST")) && !IsOne(getEnv("MATRIX_AUTOINSTALL_DISABLE"));

        public static bool HasDiskRoom(long sizeBytes, long freeBytes)
        {
            if (freeBytes < 0) return false;
            // Requires four times the package size plus 200 MiB, and a negative size counts as 0.
            // Example: a 50 MiB package needs 400 MiB free.
            long needed = (Math.Max(sizeBytes, 0) * 4L) + (200L * 1024 * 1024);
            return freeBytes >= needed;
        }

        /// <summary>
        /// Writes every property as one key=value line ending in LF, in a fixed order. Numbers use
        /// invariant culture so that Parse reads them back on any locale.
        /// </summary>
        public static string Serialize(AutoInstallState st)
        {
            if (st == null) st = new AutoInstallState();
            var b = new System.Text.StringBuilder();
            Put(b, "Version", st.Version);
            Put(b, "ExeMd5", st.ExeMd5);
            Put(b, "ZipMd5", st.ZipMd5);
            Put(b, "SizeBytes", st.SizeBytes.ToString(System.Globalization.CultureInfo.InvariantCulture));
            Put(b, "AppDir", st.AppDir);
            Put(b, "ApplyAttempts", st.ApplyAttempts.ToString(System.Globalization.CultureInfo.InvariantCulture));
            Put(b, "BlockedVersion", st.BlockedVersion);
            Put(b, "FailedVersion", st.FailedVersion);
            Put(b, "StageFailures", st.StageFailures.ToString(System.Globalization.CultureInfo.InvariantCulture));
            // The round-trip "o" format keeps the UTC kind. An unset time is written empty, and
            // Parse then leaves it at default.
            Put(b, "LastStageTryUtc",
                st.LastStageTryUtc == default
                    ? ""
                    : st.LastStageTryUtc.ToString("o", System.Globalization.CultureInfo.InvariantCulture));
            return b.ToString();
        }

        public static AutoInstallState Parse(string? text)
        {
            var st = new AutoInstallState();
            if (string.IsNullOrWhiteSpace(text)) return st;

            // Accepts CRLF or LF. Keys absent from the text keep their defaults, unknown keys are
            // ignored, and a repeated key keeps its last value.
            foreach (var raw in text!.Replace("\r", "").Split('\n'))
            {
                // Strips a byte-order mark so the first key still matches.
                var line = raw.Trim('\uFEFF').Trim();
                var eq = line.IndexOf('=');
                // Skips lines with no '=' or an empty key. Splitting at the first '=' lets values
                // contain '='.
                if (eq <= 0) continue;
                var key = line.Substring(0, eq).Trim();
                var val = line.Substring(eq + 1).Trim();

                switch (key)
                {
                    case "Version": st.Version = val; break;
                    case "ExeMd5": st.ExeMd5 = val; break;
                    case "ZipMd5": st.ZipMd5 = val; break;
                    case "SizeBytes": st.SizeBytes = ParseLong(val); break;
                    case "AppDir": st.AppDir = val; break;
                    // ParseLong maps negative or unreadable numbers to 0, and the cap of 1000
                    // keeps the int cast in range.
                    case "ApplyAttempts": st.ApplyAttempts = (int)Math.Min(ParseLong(val), 1000); break;
                    case "BlockedVersion": st.BlockedVersion = val; break;
                    case "FailedVersion": st.FailedVersion = val; break;
                    case "StageFailures": st.StageFailures = (int)Math.Min(ParseLong(val), 1000); break;
                    case "LastStageTryUtc":
                        // Local times are converted and unmarked times are taken as UTC, so the
                        // backoff subtraction in DecideStage compares UTC with UTC.
                        if (DateTime.TryParse(val, System.Globalization.CultureInfo.InvariantCulture,
                            System.Globalization.DateTimeStyles.RoundtripKind, out var t))
                            st.LastStageTryUtc = t.Kind == DateTimeKind.Local ? t.ToUniversalTime()
                                                                              : DateTime.SpecifyKind(t, DateTimeKind.Utc);
                        break;
                }
            }
            return st;
        }

        private static bool IsOne(string? s) => s != null && s.Trim() == "1";

        private static void Put(System.Text.StringBuilder sb, string key, string? val)
        {
            // Carriage returns are removed and line feeds become spaces, so a value cannot start a
            // new key line.
            sb.Append(key).Append('=').Append((val ?? "").Replace("\r", "").Replace("\n", " ")).Append('\n');
        }

        private static long ParseLong(string? s)
        {
            return long.TryParse(s, System.Globalization.NumberStyles.Integer,
                                 System.Globalization.CultureInfo.InvariantCulture, out var v) && v >= 0 ? v : 0;
        }

        private static string NormalizeDir(string? p)
        {
            if (string.IsNullOrWhiteSpace(p)) return "";
            // Example: " C:/Apps/Tool/ " becomes "c:\apps\tool".
            return p!.Trim().Replace('/', '\\').TrimEnd('\\').ToLowerInvariant();
        }
    }
}
