using System;
using System.Reflection;

namespace QuateFen.Domain.Diagnostics
{
    /// <summary>
    /// Stage 183: classification must see THROUGH the wrappers. Every binding or
    /// invocation fault reaches a handler wrapped in TargetInvocationException
    /// (reflection-invoked event handlers) or AggregateException (async/dispatch),
    /// with the real type one level down — so a classifier reading only the top
    /// exception is blind to ~every realistic fault and the log degrades to
    /// "unknown". Pure policy: one exception is one event, not N merged rows.
    /// </summary>
    public static class ExceptionRoot
    {
        private const int MaxDepth = 16; // never loop on a cyclic chain

        /// <summary>The single causal root to classify (null in, null out).</summary>
        public static Exception Of(Exception ex)
        {
            try
            {
                Exception cur = ex;
                // The depth limit stops the walk after 16 steps even if the chain loops back on
                // itself.
                for (int i = 0; i < MaxDepth && cur != null; i++)
                {
                    // Only the two wrapper types are unwrapped; an ordinary exception with its own
                    // InnerException is the root.
                    Exception next = Inner(cur);
                    if (next == null) break;
                    cur = next;
                }
                return cur;
            }
            catch { return ex; }
        }

        /// <summary>"A > B" of wrapper type names only (no private detail).</summary>
        public static string Chain(Exception ex)
        {
            if (ex == null) return string.Empty;
            try
            {
                var sb = new System.Text.StringBuilder();
                Exception cur = ex;
                for (int i = 0; i < MaxDepth && cur != null; i++)
                {
                    if (sb.Length > 0) sb.Append(" > ");
                    sb.Append(cur.GetType().Name);
                    // The last name printed is the root Of would return, unless the 16-step limit
                    // cuts the list.
                    cur = Inner(cur);
                }
                return sb.ToString();
            }
            catch { return ex.GetType().Name; }
        }

        /// <summary>The single inner exception a wrapper hides, else null.</summary>
        private static Exception Inner(Exception ex)
        {
            if (ex is AggregateException agg)
            {
                // Flatten merges nested aggregates, so the first real inner exception is taken
                // even when aggregates wrap aggregates.
                var flat = agg.Flatten();
                // An aggregate with no inner exceptions is itself treated as the root.
                return flat.InnerExceptions.Count > 0 ? flat.InnerExceptions[0] : null;
            }
            if (ex is TargetInvocationException tie) return tie.InnerException;
            return null;
        }
    }
}
