/*
 * Decides whether another process is a duplicate of this one that may be ended. It must have a
 * different process id and the same executable path once both paths are normalised and compared
 * ignoring case. Normalize turns slashes into backslashes, drops empty and "." segments, resolves
 * "..", and gives null for blank paths or when ".." would climb past the root.
 */
using System;
using System.Collections.Generic;

namespace QuateFen.Domain.Startup
{
    public static class ZombieProcessPolicy
    {
        public static bool ShouldKill(string? myExePath, string? otherExePath, int myProcessId, int otherProcessId)
        {
            // A process is never matched against itself.
            if (myProcessId == otherProcessId) return false;

            string? my = Normalize(myExePath);
            string? other = Normalize(otherExePath);
            // If either path is blank or cannot be resolved, nothing is killed.
            if (my == null || other == null) return false;

            return string.Equals(my, other, StringComparison.OrdinalIgnoreCase);
        }

        private static string? Normalize(string? path)
        {
            if (string.IsNullOrWhiteSpace(path)) return null;

            string[] parts = path.Trim().Replace('/', '\\').Split('\\');
            var stack = new List<string>();

            for (int i = 0; i < parts.Length; i++)
            {
                string p = parts[i];
                if (p.Length == 0)
                {
                    // A leading separator is kept as an empty first entry so the joined path stays
                    // rooted.
                    if (i == 0)
                        stack.Add("");
                    continue;
                }
                if (p == ".") continue;
                if (p == "..")
                {
                    string? last = stack.Count == 0 ? null : stack[stack.Count - 1];
                    // A ".." that would leave the root or a drive such as "C:" voids the path, so
                    // "C:\..\app.exe" gives null.
                    if (last == null || last.Length == 0 || last.EndsWith(":", StringComparison.Ordinal))
                        return null;
                    stack.RemoveAt(stack.Count - 1);
                    continue;
                }
                stack.Add(p);
            }

            return stack.Count == 0 ? null : string.Join("\\", stack);
        }
    }
}
