using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace QuateFen.Domain.Mobile
{
    /// <summary>
    /// One paying branch on this mobile device.
    ///
    /// SlotId is an opaque serial-derived hash — it names the DB file and the
    /// preferences prefix, so neither ever contains the serial.
    ///
    /// The legacy tenant is not represented here: it is the identity of the
    /// empty SlotId.
    /// </summary>
    public sealed class TenantSlot
    {
        /// <summary>Opaque id (see TenantSlotPolicy.SlotIdFor).</summary>
        public string SlotId { get; set; } = "";

        /// <summary>Normalized serial that owns this slot. Secret — never logged.</summary>
        public string Serial { get; set; } = string.Empty;

        /// <summary>Branch name shown on the tab.</summary>
        public string DisplayName { get; set; } = string.Empty;

        /// <summary>Per-slot colour so tabs visually differ.</summary>
        public string ColorHex { get; set; } = string.Empty;

        /// <summary>
        /// Set when the object is constructed; deserialization overwrites it with the stored value
        /// when present.
        /// </summary>
        public DateTime AddedUtc { get; set; } = DateTime.UtcNow;

        /// <summary>Hidden from the tab bar but the data is kept.</summary>
        public bool Archived { get; set; }
    }

    /// <summary>
    /// The serial-keyed tenant registry, persisted as one JSON string
    /// preference. Insertion-ordered so the tab bar is stable.
    /// </summary>
    public sealed class TenantSlotRegistry
    {
        /// <summary>
        /// Order in this list is the tab order, and a new slot's palette colour is chosen from its
        /// count.
        /// </summary>
        public List<TenantSlot> Slots { get; set; } = new List<TenantSlot>();

        public TenantSlot Find(string slotId)
        {
            // Null and empty ids compare equal here, so the legacy slot is found either way.
            return Slots.FirstOrDefault(s =>
                string.Equals(s.SlotId ?? string.Empty, slotId ?? string.Empty, StringComparison.Ordinal));
        }

        public TenantSlot FindBySerial(string serial)
        {
            // Matches after serial normalization, so the same key typed differently finds the same
            // slot.
            return Slots.FirstOrDefault(s =>
                TenantSlotPolicy.IsSameTenant(s.Serial, serial));
        }

        public IReadOnlyList<TenantSlot> Visible()
        {
            // Returns a copy, so archiving while iterating the result does not change it.
            return Slots.Where(s => !s.Archived).ToList();
        }

        /// <summary>New slot → appended with the next palette colour. Existing → refreshed in place.</summary>
        public TenantSlot AddOrUpdate(TenantSlot slot)
        {
            // Lookup is by SlotId, not by serial; callers must derive SlotId from the serial for
            // the two to stay in step.
            if (slot == null) throw new ArgumentNullException(nameof(slot));
            TenantSlot cur = Find(slot.SlotId);
            if (cur == null)
            {
                // Colours repeat after six slots: the seventh slot gets the first colour again.
                if (string.IsNullOrEmpty(slot.ColorHex))
                    slot.ColorHex = Palette[Slots.Count % Palette.Length];
                Slots.Add(slot);
                return slot;
            }
            // Same slot — re-adding must never create a second one.
            if (!string.IsNullOrWhiteSpace(slot.Serial)) cur.Serial = slot.Serial;
            if (!string.IsNullOrWhiteSpace(slot.DisplayName)) cur.DisplayName = slot.DisplayName;
            if (!string.IsNullOrWhiteSpace(slot.ColorHex)) cur.ColorHex = slot.ColorHex;
            cur.Archived = false; // re-adding un-archives automatically
            return cur;
        }

        /// <summary>
        /// Unknown ids are ignored; the slot and its data stay in the registry.
        /// </summary>
        public void Archive(string slotId)
        {
            TenantSlot s = Find(slotId);
            if (s != null) s.Archived = true;
        }

        // ───────── persistence helpers (pure strings) ─────────

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.None);
        }

        public static TenantSlotRegistry FromJson(string json)
        {
            // Missing preference yields an empty registry, which is the first-run state.
            if (string.IsNullOrWhiteSpace(json)) return new TenantSlotRegistry();
            try
            {
                TenantSlotRegistry r = JsonConvert.DeserializeObject<TenantSlotRegistry>(json);
                if (r == null) return new TenantSlotRegistry();
                // A JSON "Slots": null would otherwise leave the list null and break every lookup.
                if (r.Slots == null) r.Slots = new List<TenantSlot>();
                return r;
            }
            catch (Exception)
            {
                return new TenantSlotRegistry(); // corrupt prefs string → empty registry
            }
        }

        private static readonly string[] Palette =
        {
            "#1565C0", "#2E7D32", "#6A1B9A", "#E65100", "#00838F", "#AD1457"
        };
    }
}
