using System;
using System.Collections.Generic;
using System.Linq;

namespace QuateFen.Domain.Permissions;

/// <summary>The customers the signed-in user may sell to or take returns
/// from; <see cref="All"/> allows every customer.</summary>
public sealed class CustomerScope
{
    public CustomerScope(bool isDelegate, string? mandoubName)
    {
        IsDelegate = isDelegate;
        // A whitespace-only name becomes null, so this scope's Allows refuses every customer
        // except the cash customer where that is allowed.
        MandoubName = string.IsNullOrWhiteSpace(mandoubName) ? null : mandoubName.Trim();
    }
    public bool IsDelegate { get; }
    public string? MandoubName { get; }

    /// <summary>Is this customer sellable/returnable in the current context?</summary>
    public bool Allows(int customerId, string? customerMandoub, bool isPendingLocal, bool allowCash)
        => DelegatePolicy.CanUseCustomer(IsDelegate, MandoubName,
            customerId, customerMandoub, isPendingLocal, allowCash);

    /// <summary>
    /// Not a delegate, so CanUseCustomer allows every customer whatever the other arguments.
    /// </summary>
    public static readonly CustomerScope All = new(false, null);
}

/// <summary>
/// One labelled group of permission switches on the per-user screen: the
/// title names the group in words and the switches it holds show bare.
/// </summary>
public sealed class PermissionGroup
{
    public PermissionGroup(string key, string icon, string titleAr, string titleEn,
        params string[] fields)
    {
        Key = key;
        Icon = icon;
        TitleAr = titleAr;
        TitleEn = titleEn;
        // Called with no switches, params gives an empty array, so Fields is empty.
        Fields = fields;
    }

    /// <summary>Stable identity: never renamed or reordered with the titles.</summary>
    public string Key { get; }
    public string Icon { get; }
    public string TitleAr { get; }
    public string TitleEn { get; }
    public IReadOnlyList<string> Fields { get; }
}

/// <summary>
/// The rules that decide what a sales delegate (مندوب) may do, and what
/// every issued record bears.
///
/// WHY THIS LIVES IN DOMAIN
/// ------------------------
/// The same decisions are made in the desktop, the mobile app and the
/// server. One definition means one place to be wrong about, and a test
/// that pins it.
///
/// The issuer is stamped once — from the signed-in account — and history
/// is read back per mandoub everywhere.
/// </summary>
public static class DelegatePolicy
{
    /// <summary>What an invoice's ISSUER column says when there is no mandoub
    /// (a counter sale, or a desktop user), so those invoices are not
    /// confused with genuinely delegate-issued ones.</summary>
    public const string NoDelegateStamp = "بدون مندوب";

    /// <summary>The cash customer that every context keeps.</summary>
    public const int CashCustomerId = 1;

    /// <summary>
    /// Who counts as a delegate, from the two places the system records it:
    /// the role name ("مندوب مبيعات") or a delegate NAME on the user. The
    /// name alone is enough. An admin is never one.
    /// </summary>
    public static bool IsDelegate(string? role, string? mandoubName, bool isAdmin)
    {
        // Tested first, so an admin holding the delegate role or a delegate name is still not a
        // delegate.
        if (isAdmin) return false;
        // Exact ordinal match. A role worded any other way falls through, leaving only the name to
        // decide.
        if (string.Equals(role, "مندوب مبيعات", StringComparison.Ordinal)) return true;
        return !string.IsNullOrWhiteSpace(mandoubName);
    }

    /// <summary>The stamp a record carries: the mandoub's name, trimmed, or
    /// <see cref="NoDelegateStamp"/>. Whitespace around a name must not turn
    /// one delegate's invoices into two that never pool.</summary>
    public static string StampFor(string? mandoubName)
    {
        // " A " and "A" give the same stamp. Null or blank gives NoDelegateStamp.
        var name = mandoubName?.Trim();
        return string.IsNullOrEmpty(name) ? NoDelegateStamp : name;
    }

    /// <summary>Trimmed, case-preserving; null-safe.</summary>
    private static string Norm(string? s) => s?.Trim() ?? string.Empty;

    /// <summary>
    /// Does a customer stamped with <paramref name="customerMandoub"/> belong
    /// to the signed-in delegate? A customer stamped with any OTHER delegate,
    /// or with none, is refused. A pending row captured locally is
    /// unambiguous (this delegate created it). The check that also allows
    /// the cash customer is <see cref="CanUseCustomer"/>.
    /// </summary>
    public static bool CustomerBelongsTo(string? customerMandoub, string? mandoubName, bool isPendingLocal)
    {
        var signedIn = Norm(mandoubName);
        // The name is checked before the pending shortcut, so a locally pending row never passes
        // for a user with no delegate name.
        if (signedIn.Length == 0) return false;           // not a delegate
        if (isPendingLocal) return true;                  // created here

        var stamp = Norm(customerMandoub);
        // Unstamped records are refused here, even when a delegate's name were literally the
        // no-delegate text.
        if (stamp.Length == 0 || stamp == NoDelegateStamp) return false;
        // Ordinal comparison, so names differing only in letter case are two different delegates.
        return string.Equals(stamp, signedIn, StringComparison.Ordinal);
    }

    /// <summary>
    /// The single answer to “can this user use this customer right now?”:
    /// anyone who is not a delegate can; the cash customer is allowed where
    /// <paramref name="allowCash"/> is set; otherwise the customer must
    /// belong to the delegate.
    /// </summary>
    public static bool CanUseCustomer(bool isDelegate, string? mandoubName,
        int customerId, string? customerMandoub, bool isPendingLocal, bool allowCash)
    {
        // The order matters. A non-delegate is allowed first, and the cash customer is checked
        // before ownership, so cash passes even for a delegate with no name.
        if (!isDelegate) return true;
        if (allowCash && customerId == CashCustomerId) return true;
        return CustomerBelongsTo(customerMandoub, mandoubName, isPendingLocal);
    }

    /// <summary>
    /// Where a delegate's stock movements come from: his own van's store,
    /// whatever device he is standing at. Everyone else keeps the usual
    /// choice (override → user's store → device).
    /// </summary>
    public static int EffectiveStoreId(bool isDelegate, int userStoreId,
        int overrideStoreId, int deviceStoreId)
    {
        // Example: delegate, user store 3, override 5, device 7 gives 3. A non-delegate gets 5, or
        // 3 without an override. With user store 0 and no override, everyone gets 7.
        if (isDelegate && userStoreId > 0) return userStoreId;
        if (overrideStoreId > 0) return overrideStoreId;
        return userStoreId > 0 ? userStoreId : deviceStoreId;
    }

    /// <summary>A delegate bound to a store cannot change it — the picker is
    /// off. Anyone else keeps it.</summary>
    public static bool CanChangeStore(bool isDelegate, int userStoreId)
        => !isDelegate || userStoreId <= 0;

    /// <summary>The issuer of a back-office action, resolved — NOT the client
    /// tablet's word for it, because the tablet is the one being audited.</summary>
    public sealed class Issuer
    {
        /// <summary>Does this action carry a delegate's stamp?</summary>
        public bool IsDelegate { get; set; }
        /// <summary>The stamp (trimmed), or null when <see cref="IsDelegate"/>
        /// is false and the caller should keep the message's own MANDOUB_NAME.</summary>
        public string? MandoubName { get; set; }
        /// <summary>The delegate's OWN store — 0 for everyone else, who is not
        /// bound to one. Checked by <see cref="CheckOperation"/> against every
        /// line's store.</summary>
        public int StoreId { get; set; }
    }

    /// <summary>
    /// Decides the issuer of every mutating action from the ACCOUNT, not from
    /// whatever the tablet sent.
    ///
    /// THE RULE
    ///   A found account decides: a delegate account stamps its own name
    ///   however the body is worded, and is bound to its own store. Without
    ///   an account, a non-empty MANDOUB_NAME from the message is taken as a
    ///   delegate stamp; otherwise there is no stamp at all.
    ///
    /// This resolves an ISSUER. The CUSTOMER a delegate sells to is a
    /// separate decision — <see cref="CanUseCustomer"/>.
    /// </summary>
    public static Issuer ResolveIssuer(bool accountFound, string role,
        string? accountMandoub, bool isAdmin, int accountStoreId, string? messageMandoub)
    {
        // A real account decides, even when it carries no delegate name.
        if (accountFound)
        {
            // Trimmed before IsDelegate, so a whitespace-only account name does not make a
            // delegate.
            var signedIn = Norm(accountMandoub);
            var isDelegate = IsDelegate(role, signedIn, isAdmin);
            // A role-only delegate with no name gets IsDelegate true and MandoubName null, which
            // CheckOperation answers with its "not bound to a name" message.
            return new Issuer
            {
                IsDelegate = isDelegate,
                MandoubName = isDelegate && signedIn.Length > 0 ? signedIn : null,
                // Only a delegate is bound to a store.
                StoreId = isDelegate ? accountStoreId : 0,
            };
        }

        // No account row: only a real stamp in the message counts.
        var stamped = Norm(messageMandoub);
        // A message carrying the no-delegate text is read as no stamp. No StoreId is set, so this
        // issuer skips the store check.
        if (stamped.Length > 0 && stamped != NoDelegateStamp)
            return new Issuer { IsDelegate = true, MandoubName = stamped };

        return new Issuer { IsDelegate = false };
    }

    /// <summary>The MANDOUB_NAME a SAVED record is stamped with: the
    /// delegate's own name, or the message's value when the issuer is not a
    /// delegate.</summary>
    public static string? StampName(Issuer issuer, string? messageMandoub)
        => issuer != null && issuer.IsDelegate ? issuer.MandoubName : messageMandoub;

    /// <summary>
    /// Checks one operation a delegate runs, and answers with a message to
    /// show, or null to allow. It is the single place that decision is made
    /// for EVERY operation a delegate can run, so every client agrees.
    /// </summary>
    /// <param name="issuer">Resolved by <see cref="ResolveIssuer"/>.</param>
    /// <param name="customerId">The body's customer, or null when the form has
    /// none.</param>
    /// <param name="customerMandoub">That customer's MANDOUB_NAME, from the
    /// server, or null when none was supplied.</param>
    /// <param name="allowCash">True for the operations whose cash customer is
    /// shared by every delegate.</param>
    /// <param name="storeIds">The stores the operation's lines move stock in.</param>
    public static string? CheckOperation(Issuer issuer, int? customerId, string? customerMandoub,
        bool allowCash, IEnumerable<int>? storeIds = null)
    {
        if (issuer is null || !issuer.IsDelegate) return null;

        // A delegate can only use a customer that is HIS OWN, or the cash
        // customer where it is allowed; an operation with no customer at all
        // is refused unless cash is allowed.
        if (customerId is int cid && cid > 0)
        {
            // No local pending rows exist here, so a customer passes only by its stamp, or as cash
            // where allowCash is set. The message depends on whether the issuer carries a name.
            if (!CanUseCustomer(true, issuer.MandoubName, cid, customerMandoub, false, allowCash))
                return issuer.MandoubName is { Length: > 0 } signedIn
                    ? $"العميل ده مش من عملاء المندوب «{signedIn}» — العملية اترفضت."
                    : "المستخدم ده مندوب ومش مربوط باسم مندوب — اربطه من شاشة المستخدمين على الديسكتوب.";
        }
        else if (!allowCash)
        {
            // A null or non-positive customer id counts as no customer.
            return "العملية دي محتاجة عميل من عملاء المندوب.";
        }

        // A delegate's van is one STORE — and a store is not a device. Any
        // line in another store is refused.
        if (issuer.StoreId > 0 && storeIds != null)
            foreach (var sid in storeIds)
                if (sid > 0 && sid != issuer.StoreId)
                    return "المندوب بيبيع ويرجّع من عربيته بس — المخزن ده مش مخزنه.";

        // Store ids of 0 or less are skipped. An issuer with StoreId 0 never gets the store check.
        return null;
    }

    /// <summary>
    /// Is this listed record the requester's own work? A match needs both
    /// sides to name the same delegate; an unstamped record belongs to no one.
    /// </summary>
    public static bool EntryBelongsTo(string? entryMandoub, string? mandoubName)
    {
        // Same rule as CustomerBelongsTo, but with no pending-row shortcut.
        var signedIn = Norm(mandoubName);
        if (signedIn.Length == 0) return false;

        var stamp = Norm(entryMandoub);
        if (stamp.Length == 0 || stamp == NoDelegateStamp) return false;
        return string.Equals(stamp, signedIn, StringComparison.Ordinal);
    }
}
