using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace QuateFen.Domain.Printing
{
    /// <summary>What the customer's slip carries: a layout template plus
    /// per-field and per-column toggles, persisted as a single string.
    /// Unknown keys are skipped and every field starts from its default, so
    /// a value written by today's build is read cleanly by tomorrow's. One
    /// definition, so the settings screen, the renderer and the tests can
    /// never read different booleans off the same stored receipt choice.</summary>
    public sealed class ReceiptOptions
    {
        /// <summary>Hard scale so a preference can't produce soup.</summary>
        public const int MinFontScale = 80;
        public const int MaxFontScale = 140;

        /// <summary>Readability floor for the logo shrink, so the logo never
        /// prints as small as a dot.</summary>
        public const int MinLogoWidth = 30;

        /// <summary>Device top offset in mm, clamped to 0..MaxTopOffset.</summary>
        public const int MaxTopOffset = 25;
        private int _top;

        /// <summary>Closing text hard cap. Stored and ENFORCED on set, so a
        /// serialized blob is within the cap.</summary>
        public const int MaxClosingLength = 40;
        public const string DefaultClosingText = "Thank you";
        private int _fs = 100;
        private int _lw = 90;
        private string _ct = DefaultClosingText;
        private string _sgt = "";
        private readonly HashSet<ReceiptField> _hidden = new HashSet<ReceiptField>();
        private readonly HashSet<ReceiptField> _added = new HashSet<ReceiptField>();
        private readonly List<ReceiptColumn> _cols = new List<ReceiptColumn>();

        /// <summary>The columns a fresh slip draws.</summary>
        public static readonly IReadOnlyList<ReceiptColumn> DefaultColumns = new[]
        {
            ReceiptColumn.Index, ReceiptColumn.Name, ReceiptColumn.Unit,
            ReceiptColumn.Qty, ReceiptColumn.Price, ReceiptColumn.Total,
        };

        /// <summary>
        /// These keys are the stored names. Renaming one makes Parse skip it in existing blobs, so
        /// that field falls back to its default. "name" here and in ColKeys are separate lists and
        /// do not clash.
        /// </summary>
        private static readonly Dictionary<ReceiptField, string> FieldKeys = new Dictionary<ReceiptField, string>
        {
            { ReceiptField.Logo, "logo" },
            { ReceiptField.ShopName, "name" },
            { ReceiptField.Address, "addr" },
            { ReceiptField.Phone, "phone" },
            { ReceiptField.BillNumber, "num" },
            { ReceiptField.DateTime, "date" },
            { ReceiptField.Mandob, "mandob" },
            { ReceiptField.Customer, "cust" },
            { ReceiptField.CustomerPhone, "custphone" },
            { ReceiptField.Balances, "bal" },
            { ReceiptField.Barcode, "barcode" },
            { ReceiptField.Footer, "footer" },
            { ReceiptField.CustomerCode, "custcode" },
            { ReceiptField.ShippingVat, "shipvat" },
            { ReceiptField.TotalQty, "totqty" },
        };

        private static readonly Dictionary<ReceiptColumn, string> ColKeys = new Dictionary<ReceiptColumn, string>
        {
            { ReceiptColumn.Index, "idx" },
            { ReceiptColumn.Code, "code" },
            { ReceiptColumn.Name, "name" },
            { ReceiptColumn.Unit, "unit" },
            { ReceiptColumn.Qty, "qty" },
            { ReceiptColumn.Price, "price" },
            { ReceiptColumn.Total, "total" },
        };

        /// <summary>The layout the slip is built from.</summary>
        public ReceiptTemplate Template { get; set; } = ReceiptTemplate.Classic;
        public int FontScalePercent
        {
            get => _fs;
            // Example: 200 becomes 140 and 50 becomes 80.
            set => _fs = Clamp(value, MinFontScale, MaxFontScale);
        }
        public int LogoWidthPercent
        {
            get => _lw;
            set => _lw = Clamp(value, MinLogoWidth, 100);
        }
        public int TopOffsetMm
        {
            get => _top;
            set => _top = Clamp(value, 0, MaxTopOffset);
        }

        /// <summary>What QTY is worded as on the slip. Display only — no
        /// stock command, no stock math.</summary>
        public QtyCaption QtyCaption { get; set; } = QtyCaption.Pieces;
        public ReceiptLanguage Language { get; set; } = ReceiptLanguage.Auto;

        /// <summary>Print the fractional part only when it carries real
        /// product — 59.25 units exist, but a trailing ".00" doesn't help
        /// a customer read a slip.</summary>
        public bool HideZeroDecimals { get; set; }

        /// <summary>Footer line toggles. Both lines are opt-in so the slip is
        /// byte-identical until the seller picks one.</summary>
        public bool ShowClosing { get; set; }
        public string ClosingText
        {
            get => _ct;
            // Example: a null value becomes "". A 50-character phrase is cut to 40, and any spaces
            // left at the cut are trimmed.
            set => _ct = Cap(value);
        }
        public bool ShowSignature { get; set; }
        public string SignatureText
        {
            get => _sgt;
            set => _sgt = Cap(value);
        }

        private static string Cap(string? v)
        {
            v = (v ?? "").Trim();
            return v.Length <= MaxClosingLength
                ? v
                : v.Substring(0, MaxClosingLength).TrimEnd();
        }

        /// <summary>Fields that stay off until ticked; every other field shows
        /// unless it is hidden.</summary>
        public static bool IsOptIn(ReceiptField f)
            => f == ReceiptField.CustomerCode
            || f == ReceiptField.ShippingVat
            // Off by default — the slip byte-identical until ticked.
            || f == ReceiptField.TotalQty;

        public static ReceiptOptions Default()
        {
            var o = new ReceiptOptions();
            // A bare constructor leaves the column list empty. Default and Parse are what fill it.
            o._cols.AddRange(DefaultColumns);
            return o;
        }

        /// <summary>The FIRST-RUN default, per paper. The 80mm roll keeps the
        /// plain default slip; every other paper also shows the customer code
        /// and the shipping/VAT line, and draws the code column.</summary>
        public static ReceiptOptions DefaultFor(PaperKind paper)
        {
            var o = Default();
            // Only the 80 mm roll keeps the plain slip.
            if (paper != PaperKind.Roll80)
            {
                o._added.Add(ReceiptField.CustomerCode);
                o._added.Add(ReceiptField.ShippingVat);
                if (!o._cols.Contains(ReceiptColumn.Code))
                    o._cols.Add(ReceiptColumn.Code);
            }
            return o;
        }

        /// <summary>The columns that draw, in receipt ORDER regardless of the
        /// order they were added or toggled.</summary>
        public IReadOnlyList<ReceiptColumn> Columns =>
            _cols.OrderBy(c => (int)c).ToList();

        /// <summary>
        /// Name counts as shown even when it is not in the list.
        /// </summary>
        public bool HasColumn(ReceiptColumn c) => c == ReceiptColumn.Name
            || _cols.Contains(c);

        /// <summary>Toggling a column never lets the whole row vanish — the
        /// detail block is the last thing standing.</summary>
        public void SetColumn(ReceiptColumn c, bool on)
        {
            if (c == ReceiptColumn.Name) on = true;
            if (on) { if (!_cols.Contains(c)) _cols.Add(c); }
            else _cols.Remove(c);
        }

        /// <summary>
        /// Opt-in fields are tracked by _added, all others by _hidden. SetShow and Parse route each
        /// field by IsOptIn, so each set holds only its own kind.
        /// </summary>
        public bool Show(ReceiptField f) => !IsOptIn(f)
            ? !_hidden.Contains(f)
            : _added.Contains(f);

        /// <summary>Whether the barcode carries a number under it — whenever
        /// the bill number is shown.</summary>
        public bool ShowsBarcodeNumber => Show(ReceiptField.BillNumber);

        public void SetShow(ReceiptField f, bool on)
        {
            if (IsOptIn(f)) { if (on) _added.Add(f); else _added.Remove(f); }
            else { if (on) _hidden.Remove(f); else _hidden.Add(f); }
        }

        /// <summary>
        /// A round trip keeps only what Serialize writes. ClosingText survives only while
        /// ShowClosing is on, and SignatureText only while ShowSignature is on with non-empty text.
        /// Otherwise the clone has the defaults.
        /// </summary>
        public ReceiptOptions Clone() => Parse(Serialize());

        /// <summary>Clone for a paper: a blank store gets the per-paper default.</summary>
        public ReceiptOptions Clone(PaperKind paper) => Parse(Serialize(), paper);

        /// <summary>The template that actually prints: a ticked fast print
        /// always uses the Professional layout, otherwise the saved one.</summary>
        public static ReceiptTemplate EffectiveTemplate(ReceiptTemplate saved, bool printFastTicked)
            => printFastTicked ? ReceiptTemplate.Professional : saved;

        // Serialize always writes v=1.

        public string Serialize()
        {
            // Invariant culture keeps the digits ASCII on any machine. Sets are written in enum
            // order, so the same settings always give the same string.
            var parts = new List<string>
            {
                "v=1",
                // ALWAYS written, so flipping the template back to Classic
                // restores it exactly.
                "t=" + ((int)Template).ToString(CultureInfo.InvariantCulture),
                "fs=" + FontScalePercent.ToString(CultureInfo.InvariantCulture),
                "lw=" + LogoWidthPercent.ToString(CultureInfo.InvariantCulture),
                "top=" + TopOffsetMm.ToString(CultureInfo.InvariantCulture),
                "qc=" + ((int)QtyCaption).ToString(CultureInfo.InvariantCulture),
                "lang=" + ((int)Language).ToString(CultureInfo.InvariantCulture),
                "add=" + string.Join(",", _added.OrderBy(f => (int)f).Select(f => FieldKeys[f])),
                "hide=" + string.Join(",", _hidden.OrderBy(f => (int)f).Select(f => FieldKeys[f])),
                "cols=" + string.Join(",", Columns.Select(c => ColKeys[c])),
            };
            // Written only when on, so a slip without it keeps the shorter blob.
            if (HideZeroDecimals) parts.Add("hz=1");

            // Footer lines. Off by default, so the blob — and therefore the
            // whole rendered slip — is byte-identical until one is ticked.
            // Text is escaped because the closing phrase is seller-typed and
            // ';' '=' ',' are this format's own delimiters.
            if (ShowClosing)
            {
                parts.Add("cl=1");
                parts.Add("ct=" + Uri.EscapeDataString(ClosingText));
            }
            if (ShowSignature)
            {
                parts.Add("sg=1");
                // Empty signature text is not written, and reads back as the empty default.
                if (SignatureText.Length > 0)
                    parts.Add("sgt=" + Uri.EscapeDataString(SignatureText));
            }
            return string.Join(";", parts);
        }

        public static ReceiptOptions Parse(string? s) => Parse(s, PaperKind.Roll80);

        /// <summary>An empty blob gets the per-paper default; a stored blob is
        /// read over the plain default.</summary>
        public static ReceiptOptions Parse(string? s, PaperKind paper)
        {
            // Only a null or blank blob gets the per-paper default. Any stored blob is read over
            // the Roll80-style default, so a blob with an empty add= carries no opt-in fields on
            // any paper.
            if (string.IsNullOrWhiteSpace(s)) return DefaultFor(paper);

            var o = Default();
            // Keys match case-insensitively and a repeated key keeps its last value. Parts with no
            // '=', or starting with '=', are dropped.
            var kv = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var part in s.Split(';'))
            {
                var eq = part.IndexOf('=');
                if (eq > 0) kv[part.Substring(0, eq).Trim()] = part.Substring(eq + 1).Trim();
            }

            // An undefined template number keeps the default template.
            if (kv.TryGetValue("t", out var t) &&
                int.TryParse(t, NumberStyles.Integer, CultureInfo.InvariantCulture, out var tv) &&
                Enum.IsDefined(typeof(ReceiptTemplate), tv))
                o.Template = (ReceiptTemplate)tv;
            // Out-of-range numbers are clamped by the setters, not rejected. fs=500 reads back as
            // 140.
            if (kv.TryGetValue("fs", out var f) &&
                int.TryParse(f, NumberStyles.Integer, CultureInfo.InvariantCulture, out var fv))
                o.FontScalePercent = fv;
            if (kv.TryGetValue("lw", out var l) &&
                int.TryParse(l, NumberStyles.Integer, CultureInfo.InvariantCulture, out var lv))
                o.LogoWidthPercent = lv;
            if (kv.TryGetValue("top", out var to) &&
                int.TryParse(to, NumberStyles.Integer, CultureInfo.InvariantCulture, out var topv))
                o.TopOffsetMm = topv;
            // Only the text "1" selects Count. Any other value keeps Pieces.
            if (kv.TryGetValue("qc", out var qc) && qc == "1")
                o.QtyCaption = QtyCaption.Count;
            if (kv.TryGetValue("lang", out var lg) &&
                int.TryParse(lg, NumberStyles.Integer, CultureInfo.InvariantCulture, out var lgv) &&
                Enum.IsDefined(typeof(ReceiptLanguage), lgv))
                o.Language = (ReceiptLanguage)lgv;
            if (kv.TryGetValue("add", out var add))
                foreach (var k in add.Split(','))
                {
                    var match = FieldKeys.FirstOrDefault(p =>
                        string.Equals(p.Value, k.Trim(), StringComparison.OrdinalIgnoreCase));
                    // FirstOrDefault on a pair gives a null Value when nothing matches. A field
                    // listed on the wrong list for its kind is dropped, so _added and _hidden
                    // never cross.
                    if (match.Value != null && IsOptIn(match.Key)) o._added.Add(match.Key);
                }
            if (kv.TryGetValue("hide", out var hide))
                foreach (var k in hide.Split(','))
                {
                    var match = FieldKeys.FirstOrDefault(p =>
                        string.Equals(p.Value, k.Trim(), StringComparison.OrdinalIgnoreCase));
                    if (match.Value != null && !IsOptIn(match.Key)) o._hidden.Add(match.Key);
                }
            if (kv.TryGetValue("hz", out var hz) && hz == "1") o.HideZeroDecimals = true;

            if (kv.TryGetValue("cl", out var cl) && cl == "1") o.ShowClosing = true;
            // Read even when cl is absent. The text is unescaped and then capped again by the
            // setter.
            if (kv.TryGetValue("ct", out var ct)) o.ClosingText = Unescape(ct);
            if (kv.TryGetValue("sg", out var sg) && sg == "1") o.ShowSignature = true;
            if (kv.TryGetValue("sgt", out var sgt)) o.SignatureText = Unescape(sgt);
            if (kv.TryGetValue("cols", out var cols))
            {
                var set = new List<ReceiptColumn>();
                foreach (var k in cols.Split(','))
                {
                    var match = ColKeys.FirstOrDefault(p =>
                        string.Equals(p.Value, k.Trim(), StringComparison.OrdinalIgnoreCase));
                    // Duplicates are dropped. If no key is recognised the default columns stay,
                    // and Name is always forced back in.
                    if (match.Value != null && !set.Contains(match.Key)) set.Add(match.Key);
                }
                if (set.Count > 0)
                {
                    o._cols.Clear();
                    o._cols.AddRange(set);
                    if (!o._cols.Contains(ReceiptColumn.Name)) o._cols.Add(ReceiptColumn.Name);
                }
            }
            return o;
        }

        private static string Unescape(string? v)
        {
            // If unescaping throws, the raw stored text is used instead.
            try { return Uri.UnescapeDataString(v ?? ""); }
            catch (Exception) { return v ?? ""; }
        }

        private static int Clamp(int v, int lo, int hi) => v < lo ? lo : v > hi ? hi : v;
    }
}
