using System;
using System.IO;

namespace QuateFen.Domain.Updates
{
    /// <summary>
    /// وحدة تحديث البرنامج — فحص أولي قبل النسخ.
    ///
    /// المشكلة: لو مجلد البرنامج محمي (C:\Program Files) أو مقفول،
    /// الـupdater بيشتغل في الخلفية ويفشل في النسخ بصمت، والمستخدم يفضل شايف النسخة القديمة
    /// من غير ما يعرف إن التحديث ما اتطبقش.
    ///
    /// الحل: الكود بيكتب ملف مؤقت (probe file) في مجلد البرنامج قبل ما يشغل الـupdater.
    /// لو قدر يكتب — يعتبر المجلد writable والتحديث ممكن.
    /// لو ما قدرش — يرجع رسالة واضحة بالعربي للمستخدم.
    /// </summary>
    public static class UpdaterPreflight
    {
        /// <summary>
        /// يرجع null لو المجلد writable، وإلا يرجع رسالة خطأ واضحة بالعربي للمستخدم.
        /// </summary>
        public static string ProbeWritable(string dir)
        {
            if (string.IsNullOrWhiteSpace(dir))
            {
                return "مسار مجلد البرنامج فاضي.";
            }

            if (!Directory.Exists(dir))
            {
                return "مجلد البرنامج مش موجود: " + dir;
            }

            // The random name keeps parallel probes from colliding and avoids overwriting any real
            // file.
            string probe = Path.Combine(dir, ".update-probe-" + Guid.NewGuid().ToString("N") + ".tmp");
            try
            {
                // Actually writing a file catches ACL and virtualization denials that an attribute
                // check would miss.
                File.WriteAllText(probe, "x");
                return null; // writable
            }
            catch (UnauthorizedAccessException)
            {
                return "مجلد البرنامج مش بيقبل الكتابة (محمي أو من غير صلاحية): " + dir;
            }
            catch (IOException ioex)
            {
                return "تعذّر الكتابة في مجلد البرنامج (" + ioex.Message + "): " + dir;
            }
            finally
            {
                // The probe is deleted in finally, so even a failed or partial write leaves
                // nothing behind.
                try
                {
                    if (File.Exists(probe))
                    {
                        File.Delete(probe);
                    }
                }
                catch
                {
                    // فشل حذف الـprobe مش مشكلة، المجلد رد على الكتابة منه.
                }
            }
        }
    }
}
