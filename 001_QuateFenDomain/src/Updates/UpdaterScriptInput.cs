namespace QuateFen.Domain.Updates
{
    /// <summary>
    /// وحدة تحديث البرنامج — مدخلات سكربت الـupdater.
    /// المسارات دي بتتمرر للسكربت كمتغيرات بيئية (UpdaterScriptBuilder.BuildEnvironment).
    /// </summary>
    public sealed class UpdaterScriptInput
    {
        /// <summary>رقم العملية الحالية اللي نستنى لما تخرج.</summary>
        public int ProcessId { get; set; }

        /// <summary>مجلد النسخة الجديدة بعد فك الضغط.</summary>
        public string SourceDir { get; set; }

        /// <summary>مجلد البرنامج الحالي (مكان النسخ).</summary>
        public string AppDir { get; set; }

        /// <summary>مجلد الـtemp بتاع الـzip — عشان يتمسح بعد النسخ.</summary>
        public string TempFolder { get; set; }

        /// <summary>مسار الـzip نفسه — عشان يتمسح بعد النسخ.</summary>
        public string ZipPath { get; set; }

        /// <summary>مسار QuateFen.exe — بيتشغّل تاني بعد النسخ.</summary>
        public string ExePath { get; set; }

        /// <summary>مسار ملف اللوج اللي هيكتب فيه كل خطوة.</summary>
        public string LogPath { get; set; }

        /// <summary>مسار ملف الحكم (نص مختصر OK/FAIL) اللي الكود هيقراه.</summary>
        public string ResultPath { get; set; }

        /// <summary>
        /// الإصدار الجديد — بيتكتب في ملف الحكم لما النسخ ينجح، بعد تنقيته من أي حرف خطر.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// مهلة انتظار خروج الـPID بالثواني. لو عدّت بنطلع بـ
        /// <see cref="UpdaterScriptBuilder.ExitStillRunning"/> من غير ما ننسخ حاجة.
        /// </summary>
        public int WaitForExitSeconds { get; set; } = 60;

        /// <summary>عدد محاولات النسخ لو Windows قفل الملفات لحظة.</summary>
        public int RetryCount { get; set; } = 10;

        /// <summary>زمن الراحة بين محاولات النسخ.</summary>
        public int RetryWaitSeconds { get; set; } = 2;

        /// <summary>
        /// كام ثانية بحد أقصى ننتظر "MatrixCrypto.exe" لو شغّال قبل النسخ.
        /// </summary>
        public int WaitForCryptoHelperSeconds { get; set; } = 180;
    }

    /// <summary>
    /// نتيجة سكربت الـupdater كما اتقرت من ملف الحكم.
    /// </summary>
    public sealed class UpdaterResult
    {
        /// <summary>
        /// When false, Code holds the failure code written after "FAIL".
        /// </summary>
        public bool Ok { get; set; }

        /// <summary>
        /// كود الخروج (0 في حالة النجاح؛ غير كده كود robocopy أو كود السكربت).
        /// </summary>
        public int Code { get; set; }

        /// <summary>الإصدار المكتوب في ملف الحكم — موجود في حالة النجاح بس.</summary>
        public string Version { get; set; }
    }
}
