/*
 * Reads and writes raw HTTP/1.1 messages over any Stream. Http11RequestBuilder turns a method,
 * host, path, caller headers and body into one byte array, and it writes its own Host,
 * Accept-Encoding: identity, Content-Length and Connection: close lines. Http11ResponseReader
 * parses the reply into an Http11ResponseHead, skipping interim 1xx heads except 101. It then
 * copies the body using chunked framing, Content-Length, or reading until the connection closes,
 * each capped by maxBodyBytes. ReadHead and CopyBody can be called separately, but only in that
 * order on the same stream. ManagedTlsPolicy decides the managed path from the failure kind and an
 * exact host-name match.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace QuateFen.Domain.Net
{
    /// <summary>
    /// رأس رد HTTP/1.1: الحالة والسبب والهيدرز.
    /// </summary>
    public sealed class Http11ResponseHead
    {
        /// <summary>
        /// Only ParseStatus sets these inside the assembly; ReasonPhrase stays empty when the
        /// status line has no text after the code.
        /// </summary>
        public int StatusCode { get; internal set; }
        public string ReasonPhrase { get; internal set; } = string.Empty;
        /// <summary>
        /// Headers keep arrival order and duplicates; the reader only trims names and values.
        /// </summary>
        public IReadOnlyList<KeyValuePair<string, string>> Headers { get { return _headers; } }

        internal void Add(string name, string value) { _headers.Add(new KeyValuePair<string, string>(name, value)); }

        /// <summary>
        /// Returns the first match by case-insensitive name, or null when absent; repeated headers
        /// need GetHeaders.
        /// </summary>
        public string GetHeader(string name)
        {
            foreach (var h in _headers)
                if (string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase)) return h.Value;
            return null;
        }

        /// <summary>
        /// Collects every value of a repeated header in arrival order; returns an empty array,
        /// never null, when there are none.
        /// </summary>
        public string[] GetHeaders(string name)
        {
            var list = new List<string>();
            foreach (var h in _headers)
                if (string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase)) list.Add(h.Value);
            return list.ToArray();
        }

        /// <summary>Content-Length، أو -1 مع chunked أو لو الهيدر مش موجود أو مش صالح.</summary>
        public long ContentLength
        {
            get
            {
                // A chunked reply reports -1 even when it also carries Content-Length.
                if (IsChunked) return -1;
                var v = GetHeader("Content-Length");
                long n;
                // NumberStyles.None rejects signs, thousands separators and hex, so "-5" or
                // "1,000" yield -1, as does a value beyond the long range.
                if (v == null || !long.TryParse(v.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out n)) return -1;
                return n;
            }
        }

        public bool IsChunked
        {
            get
            {
                var te = GetHeader("Transfer-Encoding");
                // This is a substring test, so "gzip, chunked" counts as chunked.
                return te != null && te.IndexOf("chunked", StringComparison.OrdinalIgnoreCase) >= 0;
            }
        }

        /// <summary>رد معياري بلا جسم — 1xx/204/304.</summary>
        public bool HasNoBody
        {
            get { return (StatusCode >= 100 && StatusCode < 200) || StatusCode == 204 || StatusCode == 304; }
        }

        private readonly List<KeyValuePair<string, string>> _headers = new List<KeyValuePair<string, string>>();
    }

    public sealed class Http11Response
    {
        public Http11Response(Http11ResponseHead head, byte[] body)
        {
            Head = head;
            // A null body becomes an empty array, so Body is never null.
            Body = body ?? new byte[0];
        }

        public Http11ResponseHead Head { get; }
        public int StatusCode { get { return Head.StatusCode; } }
        public string ReasonPhrase { get { return Head.ReasonPhrase; } }
        public byte[] Body { get; }
        public string GetHeader(string name) { return Head.GetHeader(name); }
        public string[] GetHeaders(string name) { return Head.GetHeaders(name); }
    }

    /// <summary>
    /// قارئ رد HTTP/1.1 على أي دفق: بيتخطى ردود 1xx (ما عدا 101) قبل الرد النهائي،
    /// بيقرا chunked مع امتداداته والـ trailers، وإلا Content-Length، وإلا لحد قفل الاتصال؛
    /// و1xx/204/304 من غير جسم.
    /// </summary>
    public static class Http11ResponseReader
    {
        /// <summary>
        /// Caps every status, header and chunk-size line, and also sizes the copy buffer in
        /// CopyBody.
        /// </summary>
        private const int MaxLineBytes = 16 * 1024;
        private const int MaxHeaderCount = 200;

        /// <summary>هيدرز وجسم بحد أقصى maxBodyBytes.</summary>
        public static Http11Response Read(Stream s, long maxBodyBytes, bool isHeadRequest = false)
        {
            // ReadHead consumes the stream exactly up to the blank line, so the body starts at the
            // stream's current position.
            var head = ReadHead(s);
            var body = new MemoryStream();
            // A HEAD reply may announce Content-Length but sends no bytes, so reading would wait
            // for data that never comes; the body stays empty.
            if (!isHeadRequest) CopyBody(s, head, body, maxBodyBytes);
            return new Http11Response(head, body.ToArray());
        }

        public static Http11ResponseHead ReadHead(Stream s)
        {
            if (s == null) throw new ArgumentNullException("s");
            Http11ResponseHead head;
            // Each pass parses one complete head; a 100 Continue head is read fully and then
            // thrown away before the loop reads the next status line.
            for (;;)
            {
                var status = ReadLine(s);
                if (status == null) throw new InvalidDataException("الاتصال اتقفل قبل أي رد");
                head = ParseStatus(status);
                int headers = 0;
                for (;;)
                {
                    var line = ReadLine(s);
                    if (line == null) throw new InvalidDataException("الاتصال اتقفل وسط الهيدرز");
                    // ReadLine strips CR, so the "\r\n" that ends the headers arrives as an empty
                    // string.
                    if (line.Length == 0) break;
                    // The 201st header line throws.
                    if (++headers > MaxHeaderCount) throw new InvalidDataException("هيدرز كتير بشكل غير طبيعي");
                    int colon = line.IndexOf(':');
                    // A missing colon (-1) or an empty name (0) is rejected; the split is on the
                    // first colon, so "X-Time: 10:30" keeps "10:30" as its value.
                    if (colon <= 0) throw new InvalidDataException("سطر هيدر غير صالح");
                    head.Add(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim());
                }
                // 101 بيرجع زي ما هو؛ الباقي من 1xx هنتخطاه وننتظر الرد الفعلي.
                if (head.StatusCode < 100 || head.StatusCode >= 200 || head.StatusCode == 101) return head;
            }
        }

        /// <summary>جسم الرد حسب القواعد — InvalidDataException لو أكبر من maxBodyBytes.</summary>
        public static long CopyBody(Stream s, Http11ResponseHead head, Stream dest, long maxBodyBytes)
        {
            // 1xx, 204 and 304 replies have no body whatever their headers say, and nothing is
            // read.
            if (head.HasNoBody) return 0;
            // One buffer is reused for every chunk and for the read-to-close loop.
            var buf = new byte[MaxLineBytes];
            long total = 0;
            if (head.IsChunked)
            {
                for (;;)
                {
                    var sizeLine = ReadLine(s);
                    if (sizeLine == null) throw new InvalidDataException("الاتصال اتقفل وسط chunked");
                    // Chunk extensions after ';' are ignored: "1a;name=v" gives size 0x1a = 26.
                    int semi = sizeLine.IndexOf(';');
                    long size;
                    // AllowHexSpecifier parses hex without a "0x" prefix; "FFFFFFFFFFFFFFFF"
                    // parses to -1 and is rejected by the size < 0 test.
                    if (!long.TryParse((semi >= 0 ? sizeLine.Substring(0, semi) : sizeLine).Trim(),
                        NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out size) || size < 0)
                        throw new InvalidDataException("حجم chunk غير صالح");
                    if (size == 0) // آخر chunk: نتخطى الـ trailers لحد السطر الفاضي.
                    {
                        string line;
                        // Trailers are read and discarded until a blank line or the end of the
                        // stream.
                        do { line = ReadLine(s); } while (line != null && line.Length > 0);
                        return total;
                    }
                    // Written as a subtraction so that a huge size cannot overflow total + size;
                    // with max 100 and total 90, a chunk of 20 throws before any byte is copied.
                    if (size > maxBodyBytes - total) throw new InvalidDataException("الرد أكبر من الحد المسموح");
                    CopyExact(s, dest, size, buf);
                    total += size;
                    // Each chunk's data must be followed by an empty CRLF line.
                    var term = ReadLine(s);
                    if (term == null || term.Length > 0) throw new InvalidDataException("نهاية chunk غير صالحة");
                }
            }
            long cl = head.ContentLength;
            if (cl >= 0)
            {
                // The limit is checked before copying, so an oversized declared length writes
                // nothing to dest.
                if (cl > maxBodyBytes) throw new InvalidDataException("الرد أكبر من الحد المسموح");
                CopyExact(s, dest, cl, buf);
                return cl;
            }
            // With neither chunked framing nor a valid length, the body ends only when Read
            // returns 0.
            for (;;) // من غير طول: بنقرا لحد ما الاتصال يتقفل، والحد بيتفحص مع كل قراءة.
            {
                int n = s.Read(buf, 0, buf.Length);
                if (n <= 0) break;
                total += n;
                // Checked before Write, so dest never receives bytes past the limit.
                if (total > maxBodyBytes) throw new InvalidDataException("الرد أكبر من الحد المسموح");
                dest.Write(buf, 0, n);
            }
            return total;
        }

        /// <summary>
        /// Copies exactly count bytes in pieces no larger than buf; an early end of stream throws.
        /// </summary>
        private static void CopyExact(Stream s, Stream dest, long count, byte[] buf)
        {
            long left = count;
            while (left > 0)
            {
                // The minimum never exceeds buf.Length, so the cast to int cannot truncate.
                int chunk = (int)Math.Min(buf.Length, left);
                int n = s.Read(buf, 0, chunk);
                // The message reports how many bytes had arrived out of the expected count.
                if (n <= 0) throw new InvalidDataException("الرد اتقطع قبل ما يكمل (" + (count - left) + " من " + count + ")");
                dest.Write(buf, 0, n);
                left -= n;
            }
        }

        private static Http11ResponseHead ParseStatus(string line)
        {
            if (!line.StartsWith("HTTP/1.", StringComparison.Ordinal))
                throw new InvalidDataException("مش رد HTTP");
            int sp = line.IndexOf(' ');
            // At least three characters must follow the first space to hold a status code.
            if (sp < 0 || line.Length < sp + 4) throw new InvalidDataException("سطر حالة غير صالح");
            int status;
            // "HTTP/1.1 404 Not Found": sp=8, Substring(9,3)="404", and the reason starts at index
            // 13, giving "Not Found".
            if (!int.TryParse(line.Substring(sp + 1, 3), NumberStyles.None, CultureInfo.InvariantCulture, out status)
                || status < 100 || status > 999)
                throw new InvalidDataException("كود حالة غير صالح");
            var head = new Http11ResponseHead { StatusCode = status };
            // The reason is skipped when the line ends at the code or one character after it.
            if (line.Length > sp + 5) head.ReasonPhrase = line.Substring(sp + 5).Trim();
            return head;
        }

        /// <summary>
        /// Reads one byte at a time so nothing past the LF is taken from the stream, which leaves
        /// the body bytes in place.
        /// </summary>
        private static string ReadLine(Stream s)
        {
            var ms = new MemoryStream();
            int b;
            bool any = false;
            while ((b = s.ReadByte()) >= 0)
            {
                any = true;
                if (b == 10) break;
                // Checked before writing the next byte, so a line longer than MaxLineBytes throws
                // instead of growing.
                if (ms.Length >= MaxLineBytes) throw new InvalidDataException("سطر طويل بشكل غير طبيعي");
                ms.WriteByte((byte)b);
            }
            // Null means the stream ended before any byte; a final line without LF is still
            // returned.
            if (!any) return null;
            var raw = ms.ToArray();
            int len = raw.Length;
            // Drops a single trailing CR so both CRLF and bare LF endings work.
            if (len > 0 && raw[len - 1] == (byte)13) len--;
            return Encoding.UTF8.GetString(raw, 0, len);
        }
    }

    /// <summary>بناء طلب HTTP/1.1 من هيدرز المستدعي + Content-Length محسوبة من الجسم.</summary>
    public static class Http11RequestBuilder
    {
        /// <summary>
        /// Caller values for these names are silently dropped; Build writes its own Host,
        /// Accept-Encoding, Content-Length and Connection, and never sends Transfer-Encoding.
        /// </summary>
        private static readonly string[] Reserved = new[] { "Host", "Content-Length", "Transfer-Encoding", "Connection", "Accept-Encoding" };

        /// <param name="pathAndQuery">يبدأ بـ "/" — من غير CR/LF/Space.</param>
        public static byte[] Build(string method, string host, string pathAndQuery,
            IList<KeyValuePair<string, string>> headers, byte[] body)
        {
            if (string.IsNullOrWhiteSpace(method)) throw new ArgumentException("method");
            if (string.IsNullOrWhiteSpace(host) || HasCtl(host)) throw new ArgumentException("host");
            // An empty path becomes "/"; otherwise the path must start with '/' and contain no
            // space, CR, LF or NUL.
            if (string.IsNullOrEmpty(pathAndQuery)) pathAndQuery = "/";
            if (HasCtl(pathAndQuery) || pathAndQuery.IndexOf(' ') >= 0 || pathAndQuery[0] != '/')
                throw new ArgumentException("path");
            var sb = new StringBuilder();
            // The method is upper-cased, so "get" is sent as "GET".
            sb.Append(method.ToUpperInvariant()).Append(' ').Append(pathAndQuery).Append(" HTTP/1.1\r\n");
            sb.Append("Host: ").Append(host).Append("\r\n");
            if (headers != null)
                foreach (var h in headers)
                {
                    if (string.IsNullOrWhiteSpace(h.Key) || HasCtl(h.Key) || h.Key.IndexOf(':') >= 0)
                        throw new ArgumentException("اسم هيدر غير صالح");
                    if (h.Value == null || HasCtl(h.Value)) throw new ArgumentException("قيمة هيدر غير صالحة");
                    bool reserved = false;
                    foreach (var r in Reserved)
                        if (string.Equals(r, h.Key.Trim(), StringComparison.OrdinalIgnoreCase)) { reserved = true; break; }
                    if (!reserved) sb.Append(h.Key.Trim()).Append(": ").Append(h.Value).Append("\r\n");
                }
            sb.Append("Accept-Encoding: identity\r\n");
            // Content-Length is omitted only for a null body; an empty array still sends
            // "Content-Length: 0".
            if (body != null) sb.Append("Content-Length: ").Append(body.Length.ToString(CultureInfo.InvariantCulture)).Append("\r\n");
            sb.Append("Connection: close\r\n\r\n");
            var head = Encoding.UTF8.GetBytes(sb.ToString());
            // With no body bytes, the encoded head is the whole request.
            if (body == null || body.Length == 0) return head;
            var all = new byte[head.Length + body.Length];
            Buffer.BlockCopy(head, 0, all, 0, head.Length);
            Buffer.BlockCopy(body, 0, all, head.Length, body.Length);
            return all;
        }

        /// <summary>
        /// Only CR, LF and NUL count; other control characters pass.
        /// </summary>
        private static bool HasCtl(string s) { foreach (char c in s) if (c == '\r' || c == '\n' || c == '\0') return true; return false; }
    }

    /// <summary>
    /// سياسة المسار المُدار: بيتجرّب بس لما الخطأ يكون فشل القناة الآمنة، ومطابقة الهوستس
    /// بالاسم الكامل بس.
    /// </summary>
    public static class ManagedTlsPolicy
    {
        /// <summary>هوستس المسار المُدار.</summary>
        private static readonly string[] ManagedHosts = { "api.license-server.example", "license-server.example", "www.license-server.example" };

        /// <summary>هوستس إضافية موثوقة بالجذر بس، برا المسار المُدار.</summary>
        private static readonly string[] AnchoredExtraHosts = { "realtime.license-server.example" };

        public static bool IsOurHost(string host) { return Matches(host, ManagedHosts); }

        /// <summary>
        /// True for the managed list plus the extra anchored list; IsOurHost checks only the
        /// managed list.
        /// </summary>
        public static bool IsTrustAnchoredHost(string host)
        {
            return Matches(host, ManagedHosts) || Matches(host, AnchoredExtraHosts);
        }

        public static bool ShouldTryManaged(QuateFen.Domain.License.TransportFailureKind kind)
        {
            // Only a SecureChannel failure returns true; every other failure kind returns false.
            return kind == QuateFen.Domain.License.TransportFailureKind.SecureChannel;
        }

        private static bool Matches(string host, string[] list)
        {
            if (string.IsNullOrWhiteSpace(host)) return false;
            // " Host.Example. " becomes "host.example" and must then equal a list entry exactly;
            // subdomains or wildcards never match.
            var h = host.Trim().TrimEnd('.').ToLowerInvariant();
            foreach (var m in list)
                if (string.Equals(h, m, StringComparison.Ordinal)) return true;
            return false;
        }
    }
}
