using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace QuateFen.Domain.Updates
{
    /// <summary>
    /// وحدة تحديث البرنامج — مُجمِّع سكربت الـupdater (batch).
    ///
    /// السكربت بيستنى العملية الحالية تخرج، وبيستنى MatrixCrypto.exe لو شغّال، وبيتأكد
    /// إن ملف البرنامج مش مقفول، وبعدين ينسخ النسخة الجديدة بـrobocopy، ويكتب النتيجة
    /// (OK / FAIL) في ملف الحكم، ويمسح الملفات المؤقتة ويشغّل البرنامج تاني.
    ///
    /// كل المسارات بتتمرر بالمتغيرات البيئية (<see cref="BuildEnvironment"/>) مش جوّه نص
    /// السكربت، والنص نفسه ASCII بس — أي حرف غير ASCII بيطلع استثناء.
    /// </summary>
    public static class UpdaterScriptBuilder
    {
        /// <summary>اسم المتغير البيئي لمجلد نسخة التحديث (مكان ملفات البرنامج الجديدة).</summary>
        public const string EnvSource = "MXUPD_SRC";
        /// <summary>اسم المتغير البيئي لمجلد البرنامج الحالي (مكان النسخ).</summary>
        public const string EnvApp = "MXUPD_APP";
        /// <summary>اسم المتغير البيئي لمجلد الملف المؤقت (عشان يتمسح بعد النسخ).</summary>
        public const string EnvTemp = "MXUPD_TMP";
        /// <summary>مسار الـzip — بيتمسح بعد النسخ.</summary>
        public const string EnvZip = "MXUPD_ZIP";
        /// <summary>مسار الـEXE بعد النسخ — بيتفتح تاني.</summary>
        public const string EnvExe = "MXUPD_EXE";
        /// <summary>مسار ملف اللوج — بيُكتب فيه كل خطوة.</summary>
        public const string EnvLog = "MXUPD_LOG";
        /// <summary>مسار ملف الحكم (OK / FAIL) اللي الكود بيقرأه.</summary>
        public const string EnvResult = "MXUPD_RES";

        /// <summary>كود خروج نادر: الـPID ما انقفلتش خلال مهلة الانتظار، فمفيش حاجة اتنسخت.</summary>
        public const int ExitStillRunning = 97;
        /// <summary>كود خروج نادر: الـEXE لسه مقفولة بعد كل المحاولات، فمفيش حاجة اتنسخت.</summary>
        public const int ExitExeLocked = 98;

        /// <summary>
        /// ترميز ASCII صارم — أي حرف غير ASCII (7-بت) بيطلع استثناء بدل ما يتبدل
        /// بعلامة بصمت.
        /// </summary>
        public static readonly Encoding StrictAscii = Encoding.GetEncoding(
            "us-ascii",
            new EncoderExceptionFallback(),
            new DecoderExceptionFallback());

        /// <summary>
        /// `robocopy` بيرجع قيمة أقل من 8 لما النسخ ينجح — 8 أو أكتر يعني فشل فعلي.
        /// </summary>
        public static bool IsCopySuccess(int robocopyExitCode)
        {
            // Robocopy codes 0 to 7 mean files were copied, skipped or extra; 8 and up mean at
            // least one copy failed. Negative values are treated as failure too.
            return robocopyExitCode >= 0 && robocopyExitCode < 8;
        }

        /// <summary>
        /// بيضاعف كل "%" عشان النص يتكتب في الـbatch من غير ما cmd يعتبره متغير.
        /// </summary>
        public static string EscapeBatch(string text)
        {
            // Doubling works only for text written into the script body; values passed through the
            // environment are expanded once and need no escaping. Null becomes an empty string.
            return (text ?? string.Empty).Replace("%", "%%");
        }

        /// <summary>
        /// بيشيل الـ"\" و"/" من آخر المسار؛ لو فضل جذر درايف (C:) بيضيف "\\" عشان
        /// المسار يفضل صالح جوّه علامات التنصيص.
        /// </summary>
        private static string DirValue(string dir)
        {
            // A trailing backslash before a closing quote would escape the quote on the robocopy
            // command line, so it is stripped. For example "D:\App\" becomes "D:\App".
            string x = (dir ?? string.Empty).TrimEnd('\\', '/');
            // A bare drive such as "C:" means the current directory on that drive, so a separator
            // is appended to keep it the root.
            if (x.Length > 0 && x[x.Length - 1] == ':') x += "\\\\";
            return x;
        }

        private static void Require(string value, string name)
        {
            if (string.IsNullOrWhiteSpace(value))
                throw new ArgumentException("حقل مطلوب: " + name, name);
        }

        /// <summary>
        /// Runs in both Build and BuildEnvironment so the script and its environment reject the
        /// same input. Only ProcessId and the paths are checked; the numeric timings are clamped in
        /// Build.
        /// </summary>
        private static void Validate(UpdaterScriptInput i)
        {
            if (i == null) throw new ArgumentNullException("i");
            if (i.ProcessId <= 0) throw new ArgumentException("رقم العملية لازم يكون موجب", "i");
            Require(i.SourceDir, "SourceDir");
            Require(i.AppDir, "AppDir");
            Require(i.TempFolder, "TempFolder");
            Require(i.ZipPath, "ZipPath");
            Require(i.ExePath, "ExePath");
            Require(i.LogPath, "LogPath");
            Require(i.ResultPath, "ResultPath");
        }

        /// <summary>
        /// المتغيرات البيئية اللي لازم تتمرر للسكربت قبل تشغيله.
        /// </summary>
        public static IDictionary<string, string> BuildEnvironment(UpdaterScriptInput i)
        {
            Validate(i);
            return new Dictionary<string, string>(StringComparer.Ordinal)
            {
                { EnvSource, DirValue(i.SourceDir) },
                { EnvApp,    DirValue(i.AppDir) },
                { EnvTemp,   DirValue(i.TempFolder) },
                { EnvZip,    i.ZipPath },
                { EnvExe,    i.ExePath },
                { EnvLog,    i.LogPath },
                { EnvResult, i.ResultPath }
            };
        }

        /// <summary>
        /// نسخة آمنة من رقم الإصدار للكتابة في السكربت: أي حرف غير الأرقام والحروف
        /// اللاتينية و". - + _" أو طول أكبر من 40 بيرجّع "unknown".
        /// </summary>
        private static string SafeVersion(string version)
        {
            // The version is written into the script body unquoted, so only a small character set
            // is allowed. That keeps cmd metacharacters and non-ASCII out of the text.
            string v = (version ?? string.Empty).Trim();
            if (v.Length == 0 || v.Length > 40) return "unknown";
            foreach (char ch in v)
            {
                bool ok = (ch >= '0' && ch <= '9')
                    || (ch >= 'A' && ch <= 'Z')
                    || (ch >= 'a' && ch <= 'z')
                    || ch == '.' || ch == '-' || ch == '+' || ch == '_';
                if (!ok) return "unknown";
            }
            return v;
        }

        /// <summary>
        /// This check runs after the script is built, so it covers every appended fragment,
        /// including future edits.
        /// </summary>
        private static string EnsureAscii(string script)
        {
            foreach (char ch in script)
            {
                if (ch > 0x7F)
                {
                    throw new InvalidOperationException(
                        "نص الـbatch لازم يكون ASCII خالص (ع-373) — حرف غير مسموح: U+" +
                        ((int)ch).ToString("X4", CultureInfo.InvariantCulture));
                }
            }
            return script;
        }

        /// <summary>
        /// يبني نص السكربت (ASCII بس، أسطر CRLF).
        /// </summary>
        public static string Build(UpdaterScriptInput i)
        {
            Validate(i);
            int pid = i.ProcessId;
            // A wait of at least 1 keeps the loop doing one check before it gives up. The loop
            // sleeps about one second per check, so 60 gives roughly a 60-second wait.
            int waitSeconds = i.WaitForExitSeconds < 1 ? 1 : i.WaitForExitSeconds;
            int retries = i.RetryCount < 0 ? 0 : i.RetryCount;
            int retryWait = i.RetryWaitSeconds < 0 ? 0 : i.RetryWaitSeconds;
            int cryptoWaitSeconds = i.WaitForCryptoHelperSeconds < 1 ? 1 : i.WaitForCryptoHelperSeconds;
            string version = SafeVersion(i.Version);

            string nl = "\r\n";
            string pidInv = pid.ToString(CultureInfo.InvariantCulture);

            StringBuilder s = new StringBuilder();

            // ---- بداية ----
            s.Append("@echo off").Append(nl);
            // Delayed expansion is turned off so a "!" in a path passed through the environment is
            // kept as written.
            s.Append("setlocal EnableExtensions DisableDelayedExpansion").Append(nl);

            // قيم احتياطية لو المتغيرات البيئية ما اتمررتش.
            s.Append("if not defined MXUPD_APP set \"MXUPD_APP=%~dp0.\"").Append(nl);
            // These fallbacks let the script still restart the program when it is run by hand next
            // to the exe. If the log or result variable is missing, output goes to nul.
            s.Append("if not defined MXUPD_EXE set \"MXUPD_EXE=%~dp0QuateFen.exe\"").Append(nl);
            s.Append("if not defined MXUPD_LOG set \"MXUPD_LOG=nul\"").Append(nl);
            s.Append("if not defined MXUPD_RES set \"MXUPD_RES=nul\"").Append(nl);

            // سجل
            s.Append("(>> \"%MXUPD_LOG%\" echo [%date% %time%] updater start - waiting for process " + pidInv + " to exit) 2>nul || set \"MXUPD_LOG=nul\"").Append(nl);

            // ---- انتظار خروج العملية الحالية ----
            s.Append("set /a UPD_N=0").Append(nl);
            s.Append(":waitpid").Append(nl);
            // The spaces around the PID keep, for example, 12 from matching 120 or 312 in the
            // tasklist output.
            s.Append("%SystemRoot%\\System32\\tasklist.exe /FI \"PID eq " + pidInv + "\" /NH 2>nul | %SystemRoot%\\System32\\find.exe \" " + pidInv + " \" >nul").Append(nl);
            // find sets errorlevel 1 when nothing matches, so the process has exited.
            s.Append("if errorlevel 1 goto docopy").Append(nl);
            s.Append("set /a UPD_N+=1").Append(nl);
            // UPD_N counts checks, so it is reported as waited seconds.
            s.Append("if %UPD_N% GEQ " + waitSeconds.ToString(CultureInfo.InvariantCulture) + " goto stillrunning").Append(nl);
            // مهلة ثانية بين كل فحص
            s.Append("%SystemRoot%\\System32\\ping.exe -n 2 127.0.0.1 >nul").Append(nl);
            s.Append("goto waitpid").Append(nl);

            s.Append(":stillrunning").Append(nl);
            s.Append(">> \"%MXUPD_LOG%\" echo [%date% %time%] process " + pidInv + " still running after %UPD_N% s - nothing copied").Append(nl);
            s.Append("set \"UPD_RC=" + ExitStillRunning.ToString(CultureInfo.InvariantCulture) + "\"").Append(nl);
            s.Append("goto report").Append(nl);

            // ---- نسخ ----
            s.Append(":docopy").Append(nl);
            s.Append(">> \"%MXUPD_LOG%\" echo [%date% %time%] copying files (waited %UPD_N% s)").Append(nl);

            // Code 16 from nosrc falls into the FAIL branch in report, the same as a serious
            // robocopy error.
            s.Append("if not defined MXUPD_SRC goto nosrc").Append(nl);

            // انتظار MatrixCrypto.exe لو شغّال، بحد أقصى مهلته
            s.Append("set /a UPD_C=0").Append(nl);
            s.Append(":waitcrypto").Append(nl);
            s.Append("%SystemRoot%\\System32\\tasklist.exe /FI \"IMAGENAME eq MatrixCrypto.exe\" /NH 2>nul | %SystemRoot%\\System32\\find.exe /I \"MatrixCrypto.exe\" >nul").Append(nl);
            s.Append("if errorlevel 1 goto cryptodone").Append(nl);
            s.Append("set /a UPD_C+=1").Append(nl);
            // If the helper is still running after its timeout, the script goes on without
            // failing.
            s.Append("if %UPD_C% GEQ " + cryptoWaitSeconds.ToString(CultureInfo.InvariantCulture) + " goto cryptodone").Append(nl);
            s.Append("%SystemRoot%\\System32\\ping.exe -n 2 127.0.0.1 >nul").Append(nl);
            s.Append("goto waitcrypto").Append(nl);
            s.Append(":cryptodone").Append(nl);
            s.Append(">> \"%MXUPD_LOG%\" echo [%date% %time%] encryption helper wait %UPD_C% s").Append(nl);

            // محاولات لحد ما ملف البرنامج يبقى مش مقفول (مضاد الفيروسات وOneDrive ممكن يمسكوه لحظة)
            s.Append("set /a UPD_T=0").Append(nl);
            s.Append(":exetest").Append(nl);
            // لو ملف البرنامج مش موجود ننسخ على طول
            s.Append("if not exist \"%MXUPD_EXE%\" goto copy").Append(nl);
            // فتح الملف للإضافة من غير كتابة حاجة = اختبار إنه مش مقفول
            s.Append("2>nul (>>\"%MXUPD_EXE%\" (call )) && goto copy").Append(nl);
            s.Append("set /a UPD_T+=1").Append(nl);
            // Allows RetryCount + 1 attempts. With the defaults that is 11 tries, about 3 seconds
            // apart.
            s.Append("if %UPD_T% GEQ " + (retries + 1).ToString(CultureInfo.InvariantCulture) + " goto exelocked").Append(nl);
            // ping -n N waits about N-1 seconds, so adding 1 gives RetryWaitSeconds. With the
            // default of 2, it sends 3 pings.
            s.Append("%SystemRoot%\\System32\\ping.exe -n " + (retryWait + 1).ToString(CultureInfo.InvariantCulture) + " 127.0.0.1 >nul").Append(nl);
            s.Append("goto exetest").Append(nl);

            s.Append(":exelocked").Append(nl);
            s.Append(">> \"%MXUPD_LOG%\" echo [%date% %time%] program file still locked after %UPD_T% tries - nothing copied").Append(nl);
            s.Append("set \"UPD_RC=" + ExitExeLocked.ToString(CultureInfo.InvariantCulture) + "\"").Append(nl);
            s.Append("goto report").Append(nl);

            s.Append(":copy").Append(nl);
            s.Append("%SystemRoot%\\System32\\robocopy.exe \"%MXUPD_SRC%\" \"%MXUPD_APP%\""
                + " /E /R:" + retries.ToString(CultureInfo.InvariantCulture)
                + " /W:" + retryWait.ToString(CultureInfo.InvariantCulture)
                + " /NP >> \"%MXUPD_LOG%\" 2>&1").Append(nl);
            // errorlevel must be captured on the line right after robocopy, before any other
            // command changes it.
            s.Append("set \"UPD_RC=%errorlevel%\"").Append(nl);
            s.Append("goto report").Append(nl);

            s.Append(":nosrc").Append(nl);
            s.Append("set \"UPD_RC=16\"").Append(nl);

            // ---- ختام ----
            s.Append(":report").Append(nl);
            s.Append(">> \"%MXUPD_LOG%\" echo [%date% %time%] robocopy exit code %UPD_RC%").Append(nl);
            // Codes 97 and 98 are 8 or more, so they are also written as FAIL.
            s.Append("if %UPD_RC% GEQ 8 (").Append(nl);
            s.Append("  > \"%MXUPD_RES%\" echo FAIL %UPD_RC%").Append(nl);
            s.Append(") else (").Append(nl);
            s.Append("  > \"%MXUPD_RES%\" echo OK " + version).Append(nl);
            s.Append(")").Append(nl);

            // ---- تنظيف ----
            s.Append("if defined MXUPD_TMP rd /s /q \"%MXUPD_TMP%\"").Append(nl);
            s.Append("if defined MXUPD_ZIP del \"%MXUPD_ZIP%\"").Append(nl);

            // تشغيل البرنامج من مجلده، وبعدين السكربت بيمسح نفسه
            s.Append("start \"\" /D \"%MXUPD_APP%\" \"%MXUPD_EXE%\"").Append(nl);
            // %~f0 is the script's own full path.
            s.Append("del \"%~f0\"").Append(nl);

            return EnsureAscii(s.ToString());
        }

        /// <summary>
        /// قراءة ملف الحكم بعد انتهاء السكربت: أول سطر بعد شيل الـBOM والمسافات،
        /// "OK [version]" أو "FAIL &lt;code&gt;"؛ غير كده يرجع null.
        /// </summary>
        public static UpdaterResult ParseResult(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return null;

            // The text is trimmed before the first line is taken, so leading blank lines and a BOM
            // are skipped.
            string s = text.Trim(new[] { '\uFEFF', ' ', '\t', '\r', '\n' });

            // أول سطر بس
            int nl = s.IndexOfAny(new[] { '\r', '\n' });
            if (nl >= 0) s = s.Substring(0, nl);
            s = s.Trim();

            // The check for a space or end of string rules out words that only start with OK. In
            // that case the result is neither OK nor FAIL, so null is returned.
            if (s.StartsWith("OK", StringComparison.Ordinal) && (s.Length == 2 || s[2] == ' '))
            {
                return new UpdaterResult
                {
                    Ok = true,
                    Version = s.Length > 2 ? s.Substring(3).Trim() : string.Empty,
                    Code = 0
                };
            }

            int rc;
            if (s.StartsWith("FAIL ", StringComparison.Ordinal)
                && int.TryParse(s.Substring(5).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out rc))
            {
                return new UpdaterResult { Ok = false, Version = null, Code = rc };
            }

            return null;
        }

        /// <summary>
        /// رسالة عربية للمستخدم عن فشل التحديث حسب كود الخروج.
        /// </summary>
        public static string DescribeFailure(UpdaterResult r)
        {
            // A null result still gets the general message, with "?" in place of the code.
            string rc = r != null ? r.Code.ToString(CultureInfo.InvariantCulture) : "?";
            if (r != null && r.Code == ExitStillRunning)
            {
                return "التحديث ما اتطبّقش — البرنامج كان لسه شغّال بعد مهلة الانتظار، فمفيش ملفات اتنسخت ومجلد البرنامج ما اتغيّرش (شغّال بالنسخة القديمة · كود " + rc + ").\r\nاقفل كل نوافذ البرنامج واستنى شوية وبعدين افتحه ودوس «تحديث البرنامج» تاني.";
            }

            if (r != null && r.Code == ExitExeLocked)
            {
                return "التحديث ما اتطبّقش — ملف البرنامج كان مقفول (مضاد فيروسات · OneDrive · نسخة تانية مفتوحة)، فمفيش ملفات اتنسخت ومجلد البرنامج ما اتغيّرش (شغّال بالنسخة القديمة · كود " + rc + ").\r\nجرّب «تحديث البرنامج» تاني، ولو اتكرر انقل مجلد البرنامج لمكان زي C:\\QuateFen وابعت لنا ملف updater-*.log من مجلد %LocalAppData%\\QuateFen.";
            }

            return "التحديث الأخير ما اكتملش — البرنامج شغّال بالنسخة القديمة (كود الخطأ " + rc + ").\r\nغالباً ملفات البرنامج كانت مقفولة وقت التحديث (مضاد فيروسات · OneDrive · مجلد محمي).\r\nجرّب تقفل البرنامج وتفتحه تاني وتدوس «تحديث البرنامج»، ولو اتكرر انقل مجلد البرنامج لمكان زي C:\\QuateFen وابعت لنا ملف updater-*.log من مجلد %LocalAppData%\\QuateFen.";
        }
    }
}
