using System;

namespace QuateFen.Domain.Diagnostics
{
    /// <summary>
    /// Pure matcher for documented, non-corrupting WPF framework glitches so a
    /// support bundle can tell "known / already mitigated" apart from a genuine
    /// crash (stage 183). An ArgumentNullException for "item" thrown from the
    /// DataGridItemAutomationPeer constructor while raising automation selection
    /// events is a framework quirk, not an application crash; Domain cannot
    /// reference WPF, so this classifies by (exception type, param name, stack text).
    /// </summary>
    public static class KnownUiGlitch
    {
        public const string DataGridAutomationNullItem = "datagrid-automation-null-item";

        public static bool IsDataGridAutomationNullItem(string exceptionTypeFullName, string paramName, string stackTrace)
        {
            try
            {
                // The full type name must match exactly; a subclass of ArgumentNullException does
                // not qualify.
                if (exceptionTypeFullName != "System.ArgumentNullException") return false;
                if (paramName != "item") return false;
                if (string.IsNullOrEmpty(stackTrace)) return false;
                // Both stack frames must be present, with ordinal matching, to avoid flagging
                // unrelated null-argument faults.
                return stackTrace.IndexOf("DataGridItemAutomationPeer..ctor", StringComparison.Ordinal) >= 0
                       && stackTrace.IndexOf("RaiseAutomationSelectionEvents", StringComparison.Ordinal) >= 0;
            }
            catch { return false; }
        }

        public static string Classify(string exceptionTypeFullName, string paramName, string stackTrace)
        {
            return IsDataGridAutomationNullItem(exceptionTypeFullName, paramName, stackTrace)
                ? DataGridAutomationNullItem
                : null;
        }

        /// <summary>The Exception overload the log-read path calls (one causal root).</summary>
        public static string Classify(Exception ex)
        {
            if (ex == null) return null;
            try
            {
                // ParamName is only read from ArgumentNullException; other types pass null and
                // never match.
                return Classify(ex.GetType().FullName,
                                (ex as ArgumentNullException)?.ParamName,
                                ex.StackTrace);
            }
            catch { return null; }
        }
    }
}
