using System;

namespace QuateFen.Domain.Mobile
{
    /// <summary>
    /// Canonical server-URL comparison for the ownership guards, so that the
    /// same server written with a trailing slash or a "/v1" suffix is not
    /// treated as a different server. Canonical form is
    /// scheme://host[:non-default-port][path] (no trailing slash, no "/v1"
    /// suffix, scheme and host lower-cased).
    /// </summary>
    public static class ServerUrlNormalizer
    {
        public static string Normalize(string url)
        {
            // Empty result lets two missing URLs compare as the same server.
            if (string.IsNullOrWhiteSpace(url)) return string.Empty;
            string s = url.Trim();
            while (s.EndsWith("/", StringComparison.Ordinal))
                s = s.Substring(0, s.Length - 1);
            // Only one "/v1" is removed; "/v1/v1" keeps the first one.
            if (s.EndsWith("/v1", StringComparison.OrdinalIgnoreCase))
                s = s.Substring(0, s.Length - 3);
            // Slashes before the removed "/v1" are trimmed so "host/api//v1" and "host/api" match.
            while (s.EndsWith("/", StringComparison.Ordinal))
                s = s.Substring(0, s.Length - 1);
            Uri parsed;
            if (Uri.TryCreate(s, UriKind.Absolute, out parsed))
            {
                // Path case is kept; only scheme and host are lower-cased.
                string path = parsed.AbsolutePath == "/" ? string.Empty : parsed.AbsolutePath.TrimEnd('/');
                string portPart = parsed.IsDefaultPort ? string.Empty : ":" + parsed.Port;
                return parsed.Scheme.ToLowerInvariant() + "://" + parsed.Host.ToLowerInvariant() + portPart + path;
            }
            // Non-absolute input is only lower-cased, including its path.
            return s.ToLowerInvariant();
        }

        public static bool SameServer(string a, string b)
        {
            return string.Equals(Normalize(a), Normalize(b), StringComparison.Ordinal);
        }
    }
}
