/*
 * Exercises the sync, branch, text and WhatsApp domain helpers by calling them directly and
 * asserting exact results. Each fact usually checks a normal case first and then edge inputs such
 * as null, blank, negative, case-shifted or malformed values. The stateful pieces
 * (ApiHostFailoverState, CommitPushWake with SyncPushWake, PollWakeSignal and
 * RetryableDeadlineTracker) get an injected clock or explicit calls, so timing and call order are
 * fixed by the test. CommitPushWake.HookInstalled and SyncPushWake.RequestCount are static, so
 * that test restores the hook in a finally block and checks the counter only relative to its
 * starting value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using QuateFen.Domain.Branches;
using QuateFen.Domain.Constants;
using QuateFen.Domain.DTOs;
using QuateFen.Domain.License;
using QuateFen.Domain.Sync;
using QuateFen.Domain.Text;
using QuateFen.Domain.Time;
using QuateFen.Domain.WhatsApp;
using Xunit;
using Display = QuateFen.Domain.Sync.PendingDisplayPolicy.PendingDisplayState;
using Stage = QuateFen.Domain.Sync.PendingSyncStepsText.StageVisual;

/// <summary>
/// The class holds no instance state. Facts share only the D helper, the Classify delegate and the
/// static state of the types under test.
/// </summary>
public sealed class SyncTests
{
    /// <summary>
    /// Builds a midnight date with unspecified kind, for tests where only the calendar day matters.
    /// </summary>
    private static DateTime D(int y, int m, int d) { return new DateTime(y, m, d); }

    /// <summary>
    /// Apply trims the branch name, collapses its inner spaces and turns square brackets into
    /// parentheses. It then joins the prefix, branch and user with em dashes and adds the trimmed
    /// note after a middle dot. A null source returns the note unchanged, Format(null) is null, and
    /// a blank name and user format to the bare prefix.
    /// </summary>
    [Fact]
    public void BranchSourceStamp_StampsTheSource()
    {
        var src = new BranchSourceDto { FromBranchName = "  Giza   [Main] ", FromUser = "ali" };
        string stamped = BranchSourceStamp.Apply(src, " note ");
        Assert.Equal("صادرة من إدارة الفروع — Giza (Main) — ali · note", stamped);
        Assert.True(BranchSourceStamp.IsStamped(stamped));
        Assert.Equal("x", BranchSourceStamp.Apply(null, "x"));
        Assert.Null(BranchSourceStamp.Format(null));
        Assert.Equal(BranchSourceStamp.Prefix, BranchSourceStamp.Format(new BranchSourceDto { FromBranchName = " ", FromUser = "" }));
    }

    /// <summary>
    /// MirrorUrlFor moves a primary-host path /v1/... under the mirror's /api base and keeps the
    /// query. Plain http, an explicit port, embedded credentials or a blank string all give null,
    /// so only a plain https primary URL is rewritten. A timeout causes failover from the primary,
    /// but a secure-channel failure does not. The same secure-channel failure does cause a fallback
    /// from the mirror.
    /// </summary>
    [Fact]
    public void ApiHostFailoverPolicy_RewritesToTheMirror()
    {
        Assert.Equal("https://torvirel.net/api/v1/ping?a=1", ApiHostFailoverPolicy.MirrorUrlFor("https://api.torvirel.net/v1/ping?a=1"));
        Assert.True(ApiHostFailoverPolicy.ShouldFailoverFromPrimary(TransportFailureKind.Timeout));
        Assert.False(ApiHostFailoverPolicy.ShouldFailoverFromPrimary(TransportFailureKind.SecureChannel));
        Assert.True(ApiHostFailoverPolicy.ShouldFallBackFromMirror(TransportFailureKind.SecureChannel));
        Assert.Null(ApiHostFailoverPolicy.MirrorUrlFor("http://api.torvirel.net/v1/ping"));
        Assert.Null(ApiHostFailoverPolicy.MirrorUrlFor("https://api.torvirel.net:8443/v1/ping"));
        Assert.Null(ApiHostFailoverPolicy.MirrorUrlFor("https://u:p@api.torvirel.net/v1/ping"));
        Assert.Null(ApiHostFailoverPolicy.MirrorUrlFor(" "));
    }

    /// <summary>
    /// The clock is in milliseconds, and 600000 ms matches the 600 s mirror window named in the
    /// runner's log text. A new state needs a probe. The first MarkPrimaryBadMirrorOk switches to
    /// MirrorFirst and returns true. A second call inside the window returns false.
    /// </summary>
    [Fact]
    public void ApiHostFailoverState_KeepsTheMirrorForItsWindow()
    {
        long clock = 0;
        var state = new ApiHostFailoverState(() => clock);
        Assert.Equal(ApiHostRoute.NeedProbe, state.Decide());
        Assert.True(state.MarkPrimaryBadMirrorOk());
        Assert.Equal(ApiHostRoute.MirrorFirst, state.Decide());
        Assert.True(state.PreferMirror);
        Assert.False(state.MarkPrimaryBadMirrorOk());
        // At exactly 600000 the window has lapsed, so the boundary counts as expired and the state
        // asks for a fresh probe.
        clock = 600000;
        Assert.Equal(ApiHostRoute.NeedProbe, state.Decide());
        state.MarkPrimaryGood();
        Assert.Equal(ApiHostRoute.PrimaryFirst, state.Decide());
        // After both hosts fail, the test only requires that the mirror is no longer preferred. It
        // does not fix which of the other routes follows.
        state.MarkBothFailed();
        Assert.NotEqual(ApiHostRoute.MirrorFirst, state.Decide());
    }

    /// <summary>
    /// Maps TimeoutException to Timeout and every other exception to Other, so a runner test can
    /// force a failover by throwing a timeout.
    /// </summary>
    private static Func<Exception, TransportFailureKind> Classify = ex => ex is TimeoutException ? TransportFailureKind.Timeout : TransportFailureKind.Other;

    /// <summary>
    /// The attempt delegate throws for any URL on the primary base and records every URL it is
    /// given. The probe delegate always answers true, so the runner's failover path alone decides
    /// the outcome.
    /// </summary>
    [Fact]
    public async Task ApiHostFailoverRunner_FallsBackToTheMirrorWhenThePrimaryTimesOut()
    {
        var state = new ApiHostFailoverState(() => 0);
        var tried = new List<string>();
        Func<string, CancellationToken, Task<string>> attempt = (url, ct) =>
        {
            tried.Add(url);
            if (url.StartsWith(ApiHostFailoverPolicy.PrimaryBase)) throw new TimeoutException();
            return Task.FromResult("from " + url);
        };
        var logged = new List<string>();
        // Trace: the primary throws a timeout, the runner logs the failover, retries the rewritten
        // mirror URL, gets the result and logs the 600 s preference. After that the state reports
        // MirrorFirst.
        string r = await ApiHostFailoverRunner.SendAsync("https://api.torvirel.net/v1/x", attempt, Classify, (h, ct) => Task.FromResult(true), state, log: logged.Add);
        Assert.Equal("from https://torvirel.net/api/v1/x", r);
        Assert.Equal(new[]
        {
            "[ع-292] host=https://api.torvirel.net failed kind=Timeout -> trying mirror https://torvirel.net/api",
            "[ع-292] المزامنة نجحت عبر المضيف البديل — succeeded via mirror host=https://torvirel.net/api (primary kind=Timeout) -> mirror preferred for 600s"
        }, logged);
        Assert.Equal(ApiHostRoute.MirrorFirst, state.Decide());

        tried.Clear();
        // With the mirror now preferred, the next request goes straight to the mirror URL, so
        // exactly one URL is tried.
        await ApiHostFailoverRunner.SendAsync("https://api.torvirel.net/v1/y", attempt, Classify, (h, ct) => Task.FromResult(true), state);
        Assert.Equal(new[] { "https://torvirel.net/api/v1/y" }, tried);

        // A null attempt delegate fails the argument check, and the exception is observed through
        // the awaited task with ParamName "attempt".
        Assert.Equal("attempt", (await Assert.ThrowsAsync<ArgumentNullException>(() => ApiHostFailoverRunner.SendAsync<string>("https://api.torvirel.net/v1/x", null, Classify, null, state))).ParamName);
        var fresh = new ApiHostFailoverState(() => 0);
        tried.Clear();
        // A URL off the primary host is sent once, unchanged, even with a null probe. The fresh
        // state stays NeedProbe because nothing about the hosts was learned.
        Assert.Equal("from https://other.example/v1/x", await ApiHostFailoverRunner.SendAsync("https://other.example/v1/x", attempt, Classify, null, fresh));
        Assert.Single(tried);
        Assert.Equal(ApiHostRoute.NeedProbe, fresh.Decide());
    }

    [Fact]
    public async Task ApiHostFailoverRunner_ProbesThePolicysOwnHosts()
    {
        var asked = new List<string>();
        // Echoes the URL, so the returned string shows which host the runner chose.
        Func<string, CancellationToken, Task<string>> attempt = (url, ct) => Task.FromResult(url);
        // Builds a host probe that always reports the mirror as reachable and reports the primary
        // as reachable only when primaryResolves is true. The recorded list is locked so
        // overlapping probe calls cannot corrupt it.
        Func<string, CancellationToken, Task<bool>> PrimaryAnswers(bool primaryResolves) => (host, ct) =>
        {
            lock (asked) asked.Add(host);
            return Task.FromResult(host == ApiHostFailoverPolicy.MirrorHost || (primaryResolves && host == ApiHostFailoverPolicy.PrimaryHost));
        };

        var both = new ApiHostFailoverState(() => 0);
        // When both hosts resolve, the request keeps the primary URL and the state settles on
        // PrimaryFirst.
        Assert.Equal("https://api.torvirel.net/v1/x", await ApiHostFailoverRunner.SendAsync("https://api.torvirel.net/v1/x", attempt, Classify, PrimaryAnswers(true), both));
        Assert.Contains(ApiHostFailoverPolicy.PrimaryHost, asked);
        Assert.Equal(ApiHostRoute.PrimaryFirst, both.Decide());

        var mirrorOnly = new ApiHostFailoverState(() => 0);
        var logged = new List<string>();
        // When the primary does not resolve, the request is rewritten to the mirror. A single log
        // line records both probe results with reason does-not-resolve, and the state becomes
        // MirrorFirst.
        Assert.Equal("https://torvirel.net/api/v1/x", await ApiHostFailoverRunner.SendAsync("https://api.torvirel.net/v1/x", attempt, Classify, PrimaryAnswers(false), mirrorOnly, log: logged.Add));
        Assert.Equal(new[] { "[ع-292] probe primary=api.torvirel.net ok=false mirror=torvirel.net ok=true reason=does-not-resolve -> mirror preferred for 600s" }, logged);
        Assert.Contains(ApiHostFailoverPolicy.MirrorHost, asked);
        Assert.Equal(ApiHostRoute.MirrorFirst, mirrorOnly.Decide());
    }

    /// <summary>
    /// A row is marked synced only when its stored stamp is not later than the read time. A stamp
    /// one second after the read returns false. An equal stamp, written with a Z suffix, returns
    /// true. Unparseable text and null both return true, so a row with no usable stamp is not held
    /// back.
    /// </summary>
    [Fact]
    public void SyncMarkPolicy_MarksOnlyRowsUnchangedSinceTheRead()
    {
        var read = new DateTime(2024, 3, 5, 10, 0, 0, DateTimeKind.Utc);
        Assert.False(SyncMarkPolicy.ShouldMarkSyncedRaw("2024-03-05 10:00:01", read));
        Assert.True(SyncMarkPolicy.ShouldMarkSyncedRaw("2024-03-05T10:00:00Z", read));
        Assert.False(SyncMarkPolicy.ShouldMarkSynced(read.AddSeconds(1), read));
        Assert.Equal(read, SyncMarkPolicy.ParseUtcStamp("2024-03-05T10:00:00Z"));
        Assert.True(SyncMarkPolicy.ShouldMarkSyncedRaw("garbage", read));
        Assert.True(SyncMarkPolicy.ShouldMarkSyncedRaw(null, read));
    }

    [Fact]
    public void SyncAutoPolicy_ForcesAllAutoFlags()
    {
        // ForceAutomatic(null) still returns a config, with all six auto-sync flags switched on.
        ClientConfig cfg = SyncAutoPolicy.ForceAutomatic(null);
        Assert.True(cfg.AutoSyncSalesInvoices && cfg.AutoSyncPurchases && cfg.AutoSyncPayments && cfg.AutoSyncNewProducts && cfg.AutoSyncInstallmentBills && cfg.AutoSyncInstallmentPayments);
        Assert.True(SyncAutoPolicy.IsFullyAutomatic(cfg));
        // Clearing any single flag, payments here, makes IsFullyAutomatic false. A null config is
        // never fully automatic.
        cfg.AutoSyncPayments = false;
        Assert.False(SyncAutoPolicy.IsFullyAutomatic(cfg));
        Assert.False(SyncAutoPolicy.IsFullyAutomatic(null));
    }

    /// <summary>
    /// The status is trimmed before matching, and the third argument is optional. "sent" or
    /// "pending" with the second flag true counts as at the server. It becomes Processed only when
    /// the third flag is also true. "pending_manual" needs review and "failed" is a sync failure.
    /// Null or an unlisted status such as "Applied" stays Unclassified.
    /// </summary>
    [Fact]
    public void PendingDisplayPolicy_ClassifiesQueueRows()
    {
        Assert.Equal(Display.Processed, PendingDisplayPolicy.Classify("sent", true, true));
        Assert.Equal(Display.AtServerAwaitingPeer, PendingDisplayPolicy.Classify("sent", true, false));
        Assert.Equal(Display.AtServerAwaitingPeer, PendingDisplayPolicy.Classify(" pending ", true, false));
        Assert.Equal(Display.NeedsReview, PendingDisplayPolicy.Classify("pending_manual", true));
        Assert.Equal(Display.SyncFailed, PendingDisplayPolicy.Classify("failed", true));
        Assert.Equal(Display.Unclassified, PendingDisplayPolicy.Classify(null, true));
        Assert.Equal(Display.Unclassified, PendingDisplayPolicy.Classify("Applied", true, false));
    }

    [Fact]
    public void PendingSyncStepsText_DrawsTheThreeSteps()
    {
        // For a row at the server awaiting the peer, phone and server are Done and the peer step
        // is Active. The peer label appends the waiting word to the given peer name, and the
        // second connector is drawn as flowing.
        var s = Display.AtServerAwaitingPeer;
        Assert.True(PendingSyncStepsText.ShowSteps(s));
        Assert.Equal((Stage.Done, Stage.Done, Stage.Active), (PendingSyncStepsText.PhoneStage(s), PendingSyncStepsText.ServerStage(s), PendingSyncStepsText.PeerStage(s)));
        Assert.Equal("وصلت", PendingSyncStepsText.ServerStepLabel(s));
        Assert.Equal("الفرع مستنية", PendingSyncStepsText.PeerStepLabel(s, "الفرع"));
        Assert.Equal("#F57F17", PendingSyncStepsText.StageColor(Stage.Active));
        Assert.True(PendingSyncStepsText.Connector2Flowing(s));
        Assert.Equal("✓", PendingSyncStepsText.StageGlyph(Stage.Done));
        // Unclassified rows hide the step strip. Their server stage is NotReached and their label
        // is a dash.
        Assert.False(PendingSyncStepsText.ShowSteps(Display.Unclassified));
        Assert.Equal(Stage.NotReached, PendingSyncStepsText.ServerStage(Display.Unclassified));
        Assert.Equal("—", PendingSyncStepsText.ServerStepLabel(Display.Unclassified));
    }

    /// <summary>
    /// Worked backoffs: attempt 2 gives 120 s, attempt 10 is capped at MaxBackoffSeconds (3600),
    /// and a negative attempt gives the 30 s floor. IsDueForRetry is true once exactly the backoff
    /// has passed since the last try (120 s yes, 119 s no), and true at once when there was no
    /// previous try.
    /// </summary>
    [Fact]
    public void SyncReconciliation_BacksOffAndReconciles()
    {
        Assert.Equal(120, SyncReconciliationPolicy.GetBackoffSeconds(2));
        Assert.Equal(3600, SyncReconciliationPolicy.GetBackoffSeconds(10));
        Assert.Equal(3600, SyncReconciliationPolicy.MaxBackoffSeconds);
        var t0 = D(2024, 1, 1);
        Assert.True(SyncReconciliationPolicy.IsDueForRetry(2, t0, t0.AddMinutes(2)));
        Assert.False(SyncReconciliationPolicy.IsDueForRetry(2, t0, t0.AddSeconds(119)));
        Assert.Equal(30, SyncReconciliationPolicy.GetBackoffSeconds(-1));
        Assert.True(SyncReconciliationPolicy.IsDueForRetry(2, null, t0));

        // Decide compares the local row status with the server state. A pending row the server has
        // accepted is marked sent. A sent row the server confirms needs nothing, and a sent row
        // the server no longer has is resent. DecideInvoice demotes a sent invoice that the server
        // still holds as pending.
        var ok = SyncReconciliationPolicy.ServerState.Success;
        Assert.Equal(SyncReconciliationPolicy.ReconcileAction.MarkSent, SyncReconciliationPolicy.Decide("pending", ok, true));
        Assert.Equal(SyncReconciliationPolicy.ReconcileAction.None, SyncReconciliationPolicy.Decide("sent", ok, true));
        Assert.Equal(SyncReconciliationPolicy.ReconcileAction.Resend, SyncReconciliationPolicy.Decide("sent", SyncReconciliationPolicy.ServerState.NotFound, true));
        Assert.Equal(SyncReconciliationPolicy.ReconcileAction.DemoteToAwaitingProcessing, SyncReconciliationPolicy.DecideInvoice("sent", SyncReconciliationPolicy.ServerState.Pending, true));
        // With the flag false, a sent row needs no reconcile. An Unknown server state leaves a row
        // untouched, and a null local status with a server success is still marked sent.
        Assert.False(SyncReconciliationPolicy.NeedsReconcile("sent", false));
        Assert.Equal(SyncReconciliationPolicy.ReconcileAction.None, SyncReconciliationPolicy.Decide("pending", SyncReconciliationPolicy.ServerState.Unknown, true));
        Assert.Equal(SyncReconciliationPolicy.ReconcileAction.MarkSent, SyncReconciliationPolicy.Decide(null, ok, true));
    }

    [Fact]
    public void OutboundWatchPolicy_DecidesWhatToAsk()
    {
        // The status is trimmed and matched without regard to case, as " Failed " shows. A sent
        // row asks the server only while the flag is true. Applied reports success, failed reports
        // a rejection, and null keeps waiting.
        Assert.Equal(OutboundWatchPolicy.WatchStep.AskServer, OutboundWatchPolicy.Decide("sent", true));
        Assert.Equal(OutboundWatchPolicy.WatchStep.ReportRejected, OutboundWatchPolicy.Decide(" Failed ", true));
        Assert.Equal(OutboundWatchPolicy.WatchStep.ReportSuccess, OutboundWatchPolicy.Decide("applied", true));
        Assert.Equal(OutboundWatchPolicy.WatchStep.KeepWaiting, OutboundWatchPolicy.Decide(null, true));
        Assert.Equal(OutboundWatchPolicy.WatchStep.KeepWaiting, OutboundWatchPolicy.Decide("sent", false));
    }

    [Fact]
    public void CommitPushWake_WakesOnlyAfterCommit()
    {
        // With the hook installed, Request holds the wake against the transaction object instead
        // of firing it. Nothing reaches SyncPushWake until Committed is called for that same
        // object.
        CommitPushWake.HookInstalled = true;
        try
        {
            var tx = new object();
            long before = SyncPushWake.RequestCount;
            CommitPushWake.Request(tx, true);
            Assert.Equal(1, CommitPushWake.HeldCount);
            Assert.Equal(before, SyncPushWake.RequestCount);
            // Commit releases exactly one wake. The true argument given to Request makes
            // ConsumeSupplierPushRequest return true once and then false.
            CommitPushWake.Committed(tx);
            Assert.Equal(before + 1, SyncPushWake.RequestCount);
            Assert.True(SyncPushWake.ConsumeSupplierPushRequest());
            Assert.False(SyncPushWake.ConsumeSupplierPushRequest());
            var tx2 = new object();
            // A rolled-back transaction drops its held wake without counting it. Committed(null)
            // is harmless and leaves nothing held.
            CommitPushWake.Request(tx2, false);
            CommitPushWake.RolledBack(tx2);
            Assert.Equal(before + 1, SyncPushWake.RequestCount);
            CommitPushWake.Committed(null);
            Assert.Equal(0, CommitPushWake.HeldCount);
        }
        finally { CommitPushWake.HookInstalled = false; }
        // Once the hook is uninstalled, Request fires the wake immediately, with no commit needed.
        long now = SyncPushWake.RequestCount;
        CommitPushWake.Request(new object(), false);
        Assert.Equal(now + 1, SyncPushWake.RequestCount);
    }

    [Fact]
    public async Task PollWakeSignal_WakesEarlyOncePoked()
    {
        // After Poke, each WaitOrPoke returns true at once instead of waiting out the 5 s delay.
        // This holds for both waits until ArmNextCycle resets the signal. After the reset, the
        // wait runs to the 10 ms delay and returns false.
        var signal = new PollWakeSignal();
        signal.Poke();
        signal.Poke();
        Assert.True(await signal.WaitOrPoke(Task.Delay(5000)));
        Assert.True(await signal.WaitOrPoke(Task.Delay(5000)));
        signal.ArmNextCycle();
        Assert.False(await signal.WaitOrPoke(Task.Delay(10)));
    }

    [Fact]
    public void DeltaCursorPolicy_AdvancesAndChecksTheCursor()
    {
        // AdvanceCursor never moves backwards: 100 against 90 stays 100, and negative inputs floor
        // to 0. A negative second argument makes both NeedsFullResync and IsCursorAheadOfSource
        // false.
        Assert.Equal(100, DeltaCursorPolicy.AdvanceCursor(100, 90));
        Assert.True(DeltaCursorPolicy.NeedsFullResync(10, 12));
        Assert.True(DeltaCursorPolicy.IsCursorAheadOfSource(500, 400));
        Assert.Equal(0, DeltaCursorPolicy.AdvanceCursor(-5, -2));
        Assert.False(DeltaCursorPolicy.NeedsFullResync(10, -1));
        Assert.False(DeltaCursorPolicy.IsCursorAheadOfSource(500, -1));
    }

    [Fact]
    public void RealtimeReconnectPolicy_TimesReconnectsAndParking()
    {
        // Worked delays: attempt 3 gives 8 s. Attempt 6 with jitter 0.2 is held at the 60 s cap,
        // and negative attempt and jitter give the 1 s floor. Ten failures trigger parking, and
        // close code 4000 counts as a park signal while null does not.
        Assert.Equal(TimeSpan.FromSeconds(8), RealtimeReconnectPolicy.NextBackoff(3));
        Assert.Equal(TimeSpan.FromSeconds(60), RealtimeReconnectPolicy.NextBackoff(6, 0.2));
        Assert.True(RealtimeReconnectPolicy.ShouldPark(10));
        Assert.False(RealtimeReconnectPolicy.IsPlatformSupported(6, 1));
        Assert.True(RealtimeReconnectPolicy.IsPlatformSupported(6, 2));
        Assert.True(RealtimeReconnectPolicy.ShouldTreatAsParkSignal(4000));
        // A stamp just taken from ParkedUntilStamp does not yet allow leaving the parked state. A
        // never-stamped config always asks for a refresh.
        Assert.False(RealtimeReconnectPolicy.CanExitParkStamp(RealtimeReconnectPolicy.ParkedUntilStamp()));
        Assert.True(RealtimeReconnectPolicy.ShouldRefreshConfigStamp(MonotonicGate.NeverStamped));
        Assert.Equal(TimeSpan.FromSeconds(1), RealtimeReconnectPolicy.NextBackoff(-3, -0.5));
        Assert.False(RealtimeReconnectPolicy.ShouldTreatAsParkSignal(null));
    }

    [Fact]
    public void RetryableDeadlineTracker_ExpiresRowsThatKeepFailing()
    {
        long clock = 0;
        // The deadline is 600000 ms, read from the injected clock, with 1000 ms as the smallest
        // allowed deadline. A key is first seen at 0, is still waiting at 599999, and expires at
        // exactly 600000.
        var tracker = new RetryableDeadlineTracker(600000, () => clock, 1000);
        Assert.Equal(RetryableDeadlineTracker.Observation.FirstSeen, tracker.Observe("sales", "k1"));
        clock = 599999;
        Assert.Equal(RetryableDeadlineTracker.Observation.Waiting, tracker.Observe("sales", "k1"));
        clock = 600000;
        Assert.Equal(RetryableDeadlineTracker.Observation.Expired, tracker.Observe("sales", "k1"));
        // The expired entry stays counted until Forget removes it, after which the same key starts
        // over as FirstSeen.
        Assert.Equal(1, tracker.Count);
        tracker.Forget("sales", "k1");
        Assert.Equal(RetryableDeadlineTracker.Observation.FirstSeen, tracker.Observe("sales", "k1"));
        // BuildExpiredReason turns 600000 ms into 10 minutes and trims the given reason before
        // inserting it.
        Assert.Equal(600000d, RetryableDeadlineTracker.ResolveDeadlineMs("600000"));
        Assert.Equal("انتهت مهلة الانتظار (10 دقيقة) والعملية لسه ماينفعش تتسجّل على كمبيوتر المحل: no stock — راجع السبب ثم أعد المحاولة من الموبايل.",
            RetryableDeadlineTracker.BuildExpiredReason(" no stock ", 600000));

        // A blank key reports Waiting and is not tracked, so Count stays 1.
        Assert.Equal(RetryableDeadlineTracker.Observation.Waiting, tracker.Observe("sales", " "));
        Assert.Equal(1, tracker.Count);
        // "-5", "999" and "6e5" are all rejected, and each falls back to the 600000 default.
        foreach (string bad in new[] { "-5", "999", "6e5" }) Assert.Equal(600000d, RetryableDeadlineTracker.ResolveDeadlineMs(bad));
        // A requested deadline below the minimum is raised to the 1000 ms given as the third
        // argument. A null clock is refused in the constructor.
        Assert.Equal(1000d, new RetryableDeadlineTracker(10, () => 0, 1000).DeadlineMs);
        Assert.Throws<ArgumentNullException>(() => new RetryableDeadlineTracker(600000, null, 1000));
    }

    [Fact]
    public void RemoteStorePolicy_FiltersTheBranchCatalogue()
    {
        // Live drops null, deleted and zero-ID stores and orders the rest by ID, so 5 and 3 become
        // 3 then 5. The default store is the first live one, 3, and a null list gives 0.
        var stores = new[] { new StoreSyncDto { ID = 5 }, new StoreSyncDto { ID = 2, Deleted = true }, null, new StoreSyncDto { ID = 3 }, new StoreSyncDto { ID = 0 } };
        Assert.Equal(new[] { 3, 5 }, RemoteStorePolicy.Live(stores).Select(s => s.ID));
        Assert.Equal(3, RemoteStorePolicy.DefaultStoreId(stores));
        var links = new[]
        {
            new StoreProductSyncDto { Id = 1, Product_ID = 7, Store_ID = 3, Amount = 4m },
            new StoreProductSyncDto { Id = 9, Product_ID = 7, Store_ID = 3, Amount = 6m },
            new StoreProductSyncDto { Id = 10, Product_ID = 8, Store_ID = 3, Amount = 9m, Deleted = true },
        };
        // Product 7 has two live links in store 3, with amounts 4 and 6. The result is 6, not
        // their sum of 10, so only one link counts.
        Assert.Equal(6m, RemoteStorePolicy.Available(links, 7, 3));
        var products = new[] { new ProductSyncDto { ID = 7, Name = "Tea" }, new ProductSyncDto { ID = 8, Name = "Cup" } };
        // Product 8's only link is deleted, so it is left out of the store's products and its
        // availability is null.
        Assert.Equal(new[] { 7 }, RemoteStorePolicy.ProductsIn(products, links, 3).Select(p => p.ID));
        // Asking for 7 against 6 available is over stock. With unknown (null) availability it is
        // not.
        Assert.True(RemoteStorePolicy.OverStock(6m, 7m));
        Assert.Equal(0, RemoteStorePolicy.DefaultStoreId(null));
        Assert.Null(RemoteStorePolicy.Available(links, 8, 3));
        Assert.False(RemoteStorePolicy.OverStock(null, 7m));
    }

    [Fact]
    public void RemoteInvoiceBuilder_ValidatesAndBuildsBranchInvoices()
    {
        // Total is 2 × 25 + 1 × 50 = 100.
        var lines = new List<RemoteLine> { new RemoteLine { ProductId = 7, Quantity = 2m, Price = 25m }, new RemoteLine { ProductId = 8, Quantity = 1m, Price = 50m } };
        var src = new BranchSourceDto { FromBranchName = "Giza", FromUser = "ali" };
        Assert.Equal(100m, RemoteInvoiceBuilder.Total(lines));
        // A sale paying 60 of 100 without a customer fails with the credit error. Giving customer
        // 4 clears all errors.
        Assert.Equal(new[] { "RBI_ErrCreditNeedsCustomer" }, RemoteInvoiceBuilder.Validate(true, lines, 3, null, 60m, src));
        Assert.Empty(RemoteInvoiceBuilder.Validate(true, lines, 3, 4, 60m, src));
        // A customer ID of 0 is stored as null. Remaining is 100 − 60 = 40, and the temp ID is
        // "BRC-S-" followed by 32 lowercase hex digits.
        var sale = RemoteInvoiceBuilder.BuildSale(lines, 3, "Main", 0, "", 60m, "ali", src, null);
        Assert.Matches("^BRC-S-[0-9a-f]{32}$", sale.MobileTempInvoiceId);
        Assert.Equal((null, 40m, 2, "pending"), (sale.CustomerId, sale.RemainingAmount, sale.Items.Count, sale.Status));
        Assert.StartsWith(RemoteInvoiceBuilder.PurchaseIdPrefix, RemoteInvoiceBuilder.NewTempId(false));
        // A purchase paid in full is Cash. Paying 99.99 of 100 makes it Postpay.
        Assert.Equal("Cash", RemoteInvoiceBuilder.BuildPurchase(lines, 3, "Main", 4, "Nile", 100m, "", "ali", src, null).BillType);
        Assert.Equal("Postpay", RemoteInvoiceBuilder.BuildPurchase(lines, 3, "Main", 4, "Nile", 99.99m, "", "ali", src, null).BillType);
        // Every missing part is reported at once, in this order: lines, store, source, supplier.
        Assert.Equal(new[] { "RBI_ErrNoLines", "RBI_ErrNoStore", "RBI_ErrNoSource", "RBI_ErrNoSupplier" },
            RemoteInvoiceBuilder.Validate(false, new List<RemoteLine>(), 0, null, 0m, null));
    }

    [Fact]
    public void BranchAckText_WordsTheAcknowledgement()
    {
        // The status is trimmed and matched without regard to case. A found, successful row names
        // the branch invoice number. A row not found on the server reads as missing whatever its
        // status. The fifth argument selects English.
        Assert.Equal("Recorded at the branch as invoice #1234", BranchAckText.Text(true, " SUCCESS ", 1234, null, true));
        Assert.Equal("Not found on the server", BranchAckText.Text(false, "success", 1, null, true));
        Assert.Equal(BranchAckText.State.Missing, BranchAckText.StateOf(false, "success"));
        // A failure with a blank reason gets the no-reason wording. A null status gets the
        // waiting-for-the-branch-device text.
        Assert.Equal("الفرع رفضها: من غير سبب", BranchAckText.Text(true, "failed", null, " "));
        Assert.Equal("مستنية جهاز الفرع (محفوظة ومش هتضيع)", BranchAckText.Text(true, null, null, null));
    }

    [Fact]
    public void BranchDisplay_ShowsConnectionAndGatesSending()
    {
        // Last seen 10:30 and now 12:00 is 90 minutes, shown as 1 hour, so partial hours are
        // dropped. A stamp 5 minutes old counts as Online.
        var now = new DateTime(2024, 3, 5, 12, 0, 0, DateTimeKind.Utc);
        var b = new BranchListItem { Name = "Giza", LicenceStatus = "active", TenantStatus = "", DesktopLastSeenUtc = "2024-03-05T10:30:00Z" };
        Assert.Equal("Last seen 1 h ago", BranchDisplay.ConnectionText(b, now, true));
        Assert.Equal("آخر ظهور من 1 ساعة", BranchDisplay.ConnectionText(b, now));
        b.DesktopLastSeenUtc = "2024-03-05T11:55:00Z";
        Assert.Equal(BranchDisplay.Connection.Online, BranchDisplay.ConnectionOf(b, now));
        // Licence status matching is case-sensitive: "active" reads as Active, but "Active" falls
        // to Unknown.
        Assert.Equal("Active", BranchDisplay.LicenceText(b, true));
        Assert.True(BranchDisplay.CanSendTo(b, out _));

        // A null branch was never connected and cannot receive. A branch flagged Self is refused
        // with BRW_IsSelf.
        Assert.Equal(BranchDisplay.Connection.Never, BranchDisplay.ConnectionOf(null, now));
        Assert.False(BranchDisplay.CanSendTo(null, out string why));
        Assert.Equal("BRW_NoBranch", why);
        Assert.Equal("Unknown", BranchDisplay.LicenceText(new BranchListItem { LicenceStatus = "Active" }, true));
        b.Self = true;
        Assert.False(BranchDisplay.CanSendTo(b, out why));
        Assert.Equal("BRW_IsSelf", why);
    }

    [Fact]
    public void BranchErrorText_MapsServerErrors()
    {
        // The error code outranks the HTTP status: rate_limited maps to Busy even under 500. A 401
        // maps to Unauthorized, and an unlisted pair gives null.
        Assert.Equal("BRW_Busy", BranchErrorText.KeyFor(500, "rate_limited"));
        Assert.Equal("BRW_Unauthorized", BranchErrorText.KeyFor(401, ""));
        Assert.Null(BranchErrorText.KeyFor(404, "x"));
        // Join keeps the prefix as given but trims the detail. A blank detail yields an empty
        // string.
        Assert.Equal(" Error: boom", BranchErrorText.Join(" Error: ", " boom "));
        Assert.Equal("", BranchErrorText.Join(null, "  "));
    }

    [Fact]
    public void TenantReadyMessage_BuildsTheWelcome()
    {
        // The welcome has fixed lines, with a blank line before the code block and before the
        // closing signature line. The password is shown only when the flag is true and the value
        // is not blank. Otherwise a placeholder line is shown.
        string msg = TenantReadyMessage.Build("Sara", "S-1", "admin", "pw", false, null);
        Assert.Equal(new[] { "أهلاً Sara 👋", "تم تهيئة بيانات حسابك على نظام ماتريكس ✅", "تقدر تسجّل دخولك من التطبيق دلوقتي.", "", "كود العميل: S-1",
            "اسم المستخدم (مدير): admin", "كلمة السر: موجودة عند صاحب المحل.", "", "شركة سوليك للبرمجيات" }, msg.Replace("\r", "").TrimEnd('\n').Split('\n'));
        Assert.Contains("كلمة السر: pw", TenantReadyMessage.Build("Sara", "S-1", "admin", "pw", true, null));
        Assert.Contains("كلمة السر: موجودة عند صاحب المحل.", TenantReadyMessage.Build("Sara", "S-1", "admin", " ", true, null));
        // Null code and user drop their lines entirely, and the message is still built.
        string bare = TenantReadyMessage.Build(null, null, null, null, false, null);
        Assert.DoesNotContain("كود العميل", bare);
        Assert.DoesNotContain("اسم المستخدم", bare);
    }

    [Fact]
    public void PhoneNumbers_NormaliseAndLink()
    {
        // Normalisation converts Arabic-Indic digits, strips a leading 00 and replaces a leading 0
        // with 20. Inputs that cannot become a full number give null.
        Assert.Equal("201012345678", TenantReadyMessage.NormalizeEgyptianMsisdn("٠١٠١٢٣٤٥٦٧٨"));
        Assert.Equal("201012345678", TenantReadyMessage.NormalizeEgyptianMsisdn("00201012345678"));
        // WaMeLink percent-encodes the text and gives null for a bad phone.
        // CustomerWhatsAppText.Link instead falls back to a link with no number.
        Assert.Equal("https://wa.me/201012345678?text=hi%20there", TenantReadyMessage.WaMeLink("01012345678", "hi there"));
        Assert.True(CustomerWhatsAppText.HasValidPhone("01012345678"));
        Assert.Null(TenantReadyMessage.NormalizeEgyptianMsisdn("12345"));
        Assert.Null(TenantReadyMessage.WaMeLink("abc", "x"));
        Assert.Equal("https://wa.me/?text=hi", CustomerWhatsAppText.Link("abc", "hi"));
        Assert.False(CustomerWhatsAppText.HasValidPhone("0101234"));
    }

    [Fact]
    public void SyncPeerText_WordsThePeer()
    {
        // Worked durations: 3700 s is 1 hour plus 100 s, shown as 1 hour and 1 minute with the
        // leftover seconds dropped. Negative ages show as 0 seconds.
        Assert.Equal("🟡 الديسكتوب مش شغال — آخر ظهور منذ 12 دقيقة", SyncPeerText.PeerStatus(false, false, 12));
        Assert.Equal("⏳ في الطابور (3)", SyncPeerText.QueuedBadge(false, 3));
        // Node names are trimmed before lookup, and a null node gives an empty label. A blank
        // license with the true flag gives the mobile-only, undetermined badge.
        Assert.Equal("المخازن", SyncPeerText.NodeLabel(" sync_stores "));
        Assert.Equal("فواتير مبيعات", SyncPeerText.QueueLabel("queue_sales"));
        Assert.Equal("منذ 1 ساعة و1 دقيقة", SyncPeerText.HumanAgo(3700));
        Assert.Equal("منذ 0 ثانية", SyncPeerText.HumanAgo(-5));
        Assert.Equal("", SyncPeerText.NodeLabel(null));
        Assert.Equal("📱 موبايل فقط · غير محدّد", SyncPeerText.LicenseBadge(" ", true));
    }

    [Fact]
    public void ApiRouteMapper_MapsOldPaths()
    {
        // A leading slash is stripped. sync_ names map under sync/ only with no trailing segment,
        // so sync_orders/1 gives null. queue_ paths keep their tail.
        Assert.Equal("sync/sync_orders", ApiRouteMapper.MapPath("/sync_orders"));
        Assert.Equal("queue/queue_x/abc", ApiRouteMapper.MapPath("queue_x/abc"));
        // The outbound log, error log and online-mobiles paths drop their trailing ID. Blank and
        // unknown names give null.
        Assert.Equal("log/outbound", ApiRouteMapper.MapPath("sync_outbound_log/2"));
        Assert.Equal("telemetry/errors", ApiRouteMapper.MapPath("errors_log/abc"));
        Assert.Equal("presence/mobiles_online", ApiRouteMapper.MapPath("mobiles_online/dev1"));
        Assert.Null(ApiRouteMapper.MapPath(" "));
        Assert.Null(ApiRouteMapper.MapPath("sync_orders/1"));
        Assert.Null(ApiRouteMapper.MapPath("Ping"));
    }

    [Fact]
    public void BackendCoercionPolicy_UpgradesFirebaseClients()
    {
        // Only a Firebase client with both a URL and a non-blank token is switched to the API
        // backend. " API " is recognised after trimming and without regard to case, so it is left
        // alone.
        Assert.True(BackendCoercionPolicy.ShouldCoerceToApi(BackendTypes.Firebase, "https://x/", "tok"));
        Assert.False(BackendCoercionPolicy.ShouldCoerceToApi(" API ", "https://x/", "tok"));
        Assert.False(BackendCoercionPolicy.ShouldCoerceToApi(BackendTypes.Firebase, "https://x/", " "));
        Assert.False(BackendCoercionPolicy.ShouldCoerceToApi(BackendTypes.Firebase, "", "tok"));
    }

    [Fact]
    public void WhatsAppPanelPollPolicy_ReactsToResults()
    {
        // Error codes match without regard to case. Rate limiting slows polling, a disabled module
        // locks the panel, and a null error keeps the current pace.
        Assert.Equal(WaPollAction.SlowDown, WhatsAppPanelPollPolicy.OnMessagesResult(false, "RATE_LIMITED"));
        Assert.Equal(WaPollAction.Lock, WhatsAppPanelPollPolicy.OnMessagesResult(false, "Module_Disabled"));
        // This status result pauses polling until provisioning. While paused, status checks run
        // every 300 s instead of 30 s.
        Assert.Equal(WaPollAction.PauseUntilProvisioned, WhatsAppPanelPollPolicy.OnStatus(true, null, true, false));
        Assert.Equal(300, WhatsAppPanelPollPolicy.StatusSecondsFor(WaPollAction.PauseUntilProvisioned));
        Assert.Equal(30, WhatsAppPanelPollPolicy.StatusSecondsFor(WaPollAction.Keep));
        Assert.Equal(WaPollAction.Keep, WhatsAppPanelPollPolicy.OnMessagesResult(false, null));
    }

    [Fact]
    public void WhatsAppPhoneMatch_FindsTheCustomer()
    {
        // Customers are (id, name, phone) tuples. Customers 2 and 3 both normalise to the searched
        // number, and the first one in list order, 2, wins. The match also returns the normalised
        // form.
        var customers = new[] { (1, "A", "0109"), (2, "B", "00201012345678"), (3, "C", "01012345678") };
        var m = WhatsAppPhoneMatch.TryMatch("01012345678", customers);
        Assert.Equal((2, "201012345678"), (m.CustomerId, m.NormalizedPhone));
        Assert.True(WhatsAppPhoneMatch.IsSameNumber("01012345678", "+201012345678"));
        // A null list or a number that cannot be normalised gives no match. Two unparseable values
        // are not the same number.
        Assert.Null(WhatsAppPhoneMatch.TryMatch("01012345678", null));
        Assert.Null(WhatsAppPhoneMatch.TryMatch("123", customers));
        Assert.False(WhatsAppPhoneMatch.IsSameNumber("x", "y"));
    }

    [Fact]
    public void WhatsAppQrWatchPolicy_WatchesThePairingCode()
    {
        // Only lowercase "open" links the device, so "OPEN" keeps waiting. A "connecting" state
        // expires at 45 but not at 10.
        Assert.Equal(QrWatchOutcome.Linked, WhatsAppQrWatchPolicy.Decide("open", 100));
        Assert.Equal(QrWatchOutcome.Expired, WhatsAppQrWatchPolicy.Decide("connecting", 45));
        Assert.Equal(QrWatchOutcome.KeepWaiting, WhatsAppQrWatchPolicy.Decide(null, 10));
        Assert.Equal(QrWatchOutcome.KeepWaiting, WhatsAppQrWatchPolicy.Decide("OPEN", 10));
    }

    [Fact]
    public void WhatsAppSendCost_CountsPoints()
    {
        // A text invoice costs 2 points, and unknown kinds default to 1. A balance of 5 with cost
        // 2 leaves 3. A balance of 1 cannot afford 2, and the insufficient-points line is shown
        // instead.
        Assert.Equal(2, WhatsAppSendCost.For("text", "invoice"));
        Assert.Equal(1, WhatsAppSendCost.For(null, null));
        Assert.Equal("هيتخصم 2 نقطة · رصيدك 5 · المتبقي بعد الإرسال 3", WhatsAppSendCost.ConfirmLine(5, 2));
        Assert.Equal("رصيد النقاط مش كفاية (1) — اشحن نقاط من ixvora", WhatsAppSendCost.ConfirmLine(1, 2));
        Assert.False(WhatsAppSendCost.CanAfford(1, 2));
        // Kind names are case-sensitive, and the empty string is not a known kind.
        Assert.False(WhatsAppSendCost.IsKnownKind(""));
        Assert.False(WhatsAppSendCost.IsKnownKind("Invoice"));
        // With a null balance, sending is charged to the monthly quota and is always affordable.
        Assert.Equal("هيتحسب من حصة الرسائل الشهرية", WhatsAppSendCost.ConfirmLine(null, 2));
        Assert.True(WhatsAppSendCost.CanAfford(null, 2));
    }

    [Fact]
    public void WhatsAppDocumentNames_NamesAndSizesDocuments()
    {
        // The kind and number keep only safe characters, so "Invoice#" becomes "Invoice" and
        // "INV-12/3" becomes "INV-123". The date is written as yyyyMMdd. A non-Latin kind falls
        // back to "document", and a null number is left out.
        Assert.Equal("Invoice_INV-123_20240305.pdf", WhatsAppDocumentNames.For("Invoice#", "INV-12/3", D(2024, 3, 5)));
        // Sizes up to 8388608 bytes inclusive fit. Zero and one byte over are rejected.
        Assert.True(WhatsAppDocumentNames.FitsLimit(8388608));
        Assert.Equal("document_20240305.pdf", WhatsAppDocumentNames.For("فاتورة", null, D(2024, 3, 5)));
        Assert.False(WhatsAppDocumentNames.FitsLimit(0));
        Assert.False(WhatsAppDocumentNames.FitsLimit(8388609));
    }

    [Fact]
    public void WhatsAppDocumentCaption_CaptionsDocuments()
    {
        // The number is trimmed and the total uses a thousands separator with two decimals. A
        // negative statement balance is shown as its magnitude, marked as owed. A daybook whose
        // span stays on one day shows a single date.
        Assert.Equal("Shop · فاتورة مبيعات رقم 15 · الإجمالي 1,234.50 ج.م", WhatsAppDocumentCaption.Invoice("Shop", " 15 ", 1234.5m, false));
        Assert.Equal("كشف حساب Ali من 2024-01-01 إلى 2024-01-31 · الرصيد 50.00 عليه", WhatsAppDocumentCaption.Statement("", "Ali", D(2024, 1, 1), D(2024, 1, 31), -50m, false));
        Assert.Equal("اليومية 2024-01-01 · الصافي 10.00 ج.م", WhatsAppDocumentCaption.Daybook(null, new DateTime(2024, 1, 1, 8, 0, 0), new DateTime(2024, 1, 1, 20, 0, 0), 10m));
        // Shop names longer than 120 characters are cut to 120. A blank shop name is dropped
        // together with its separator.
        Assert.Equal(new string('x', 120) + " · فاتورة مبيعات رقم 15 · الإجمالي 1,234.50 ج.م", WhatsAppDocumentCaption.Invoice(new string('x', 2000), "15", 1234.5m, false));
        Assert.Equal("فاتورة مبيعات رقم 15 · الإجمالي 1,234.50 ج.م", WhatsAppDocumentCaption.Invoice(" ", "15", 1234.5m, false));
    }

    [Fact]
    public void WhatsAppThreadMerge_MergesAndMovesTheCursor()
    {
        WhatsAppMessage M(string id, string body) { return new WhatsAppMessage { Id = id, Body = body }; }
        // Merge keys on the trimmed Id, and the incoming message replaces the existing one (" 10 "
        // replaces "10"). Empty Ids are dropped. Numeric Ids are ordered by value, 9 before 10,
        // with "x" after them.
        var merged = WhatsAppThreadMerge.Merge(new[] { M("10", "a"), M("x", "n") }, new[] { M(" 10 ", "a2"), M("9", "b"), M("", "_") });
        Assert.Equal(new[] { ("9", "b"), (" 10 ", "a2"), ("x", "n") }, merged.Select(m => (m.Id, m.Body)));
        // The cursor moves to 10 from the numeric pair and takes "abc" when that is the only Id.
        // It stays at "5" for a null list and for the list of 3 and "zz".
        Assert.Equal("10", WhatsAppThreadMerge.NextCursor(new[] { M("9", ""), M("10", "") }, "5"));
        Assert.Equal("abc", WhatsAppThreadMerge.NextCursor(new[] { M("abc", "") }, "5"));
        Assert.Equal("5", WhatsAppThreadMerge.NextCursor(null, "5"));
        Assert.Equal("5", WhatsAppThreadMerge.NextCursor(new[] { M("3", ""), M("zz", "") }, "5"));
    }

    [Fact]
    public void WhatsAppMessageTemplate_FillsPlaceholdersAndBalances()
    {
        // Placeholders are replaced with the supplied name and balance text. A null template gives
        // an empty string.
        Assert.Equal("أهلاً Ali رصيدك 100.00 له", WhatsAppMessageTemplate.Apply("أهلاً {اسم العميل} رصيدك {الرصيد}", "Ali", "100.00 له", null, null));
        // Negative balances read as owed and positive ones as credit. Unlike captions, no
        // thousands separator is added. 0.004 is below a cent and reads as settled.
        Assert.Equal("500.00 عليه", WhatsAppMessageTemplate.FormatBalance(-500m));
        Assert.Equal("1234.00 له", WhatsAppMessageTemplate.FormatBalance(1234m));
        Assert.True(WhatsAppMessageTemplate.ContainsPlaceholder("x {الرصيد}", WhatsAppMessageTemplate.PH_BALANCE));
        Assert.Equal("أهلاً Ali 👋\nده رصيد حسابك عندنا:\n\nالرصيد: 50.00 عليه\nيعني المبلغ ده مطلوب منك.\n\nشكراً لتعاملك معانا 🌹", WhatsAppMessageTemplate.BuildBalanceMessage("Ali", -50m, null));
        Assert.Equal("", WhatsAppMessageTemplate.Apply(null, "Ali", "1", null, null));
        Assert.Equal("صافى", WhatsAppMessageTemplate.FormatBalance(0.004m));
        Assert.False(WhatsAppMessageTemplate.ContainsPlaceholder(null, "x"));
    }

    [Fact]
    public void WhatsAppMessageTemplate_BuildsStableOpIds()
    {
        // The Id is a 16-digit hex hash of the campaign, a hyphen, then the index in lowercase
        // hex, so 255 gives "ff" and 0 gives "0". A null campaign still yields an Id.
        string id = WhatsAppMessageTemplate.BuildBulkOpId("camp1", 255);
        Assert.Equal("e9662b3a997a8c1f-ff", id);
        Assert.True(WhatsAppMessageTemplate.IsValidOpId(id));
        Assert.Equal("cbf29ce484222325-0", WhatsAppMessageTemplate.BuildBulkOpId(null, 0));
        // "abc", "abcdefg1" and a 65-character string all fail IsValidOpId.
        Assert.False(WhatsAppMessageTemplate.IsValidOpId("abc"));
        Assert.False(WhatsAppMessageTemplate.IsValidOpId("abcdefg1"));
        Assert.False(WhatsAppMessageTemplate.IsValidOpId(new string('a', 65)));
    }

    [Fact]
    public void CustomerWhatsAppText_BuildsTheCollectionReceipt()
    {
        // Previous −300 plus a payment of 100 leaves −200, shown as 200.00 owed. Carriage returns
        // are removed before comparing, so the check holds whatever line ending the builder
        // writes.
        Assert.Equal("🧾 إيصال استلام دفعة — Shop\nالتاريخ: 2024-03-05 14:30\n\nالرصيد السابق: 300.00 عليه\nالمدفوع: 100.00 (كاش)\nالمتبقي: 200.00 عليه\n\nشكراً لتعاملك معانا 🌹",
            CustomerWhatsAppText.BuildCollectionReceipt(-300m, 100m, "كاش", new DateTime(2024, 3, 5, 14, 30, 0), "Shop").Replace("\r", ""));
        Assert.Equal(-200m, CustomerWhatsAppText.RemainingAfterCollection(-300m, 100m));
        // A blank payment method drops the parenthesised method. A null shop drops the " — shop"
        // part of the title.
        Assert.Contains("المدفوع: 50.00\n", CustomerWhatsAppText.BuildCollectionReceipt(-300m, 50m, " ", new DateTime(2024, 3, 5), "Shop").Replace("\r", ""));
        Assert.StartsWith("🧾 إيصال استلام دفعة\n", CustomerWhatsAppText.BuildCollectionReceipt(-300m, 50m, "كاش", new DateTime(2024, 3, 5), null).Replace("\r", ""));
    }

    [Fact]
    public void CustomerWhatsAppText_SummarisesTheStatement()
    {
        var rows = new[]
        {
            new CustomerWhatsAppText.StatementLine(D(2024, 1, 2), "sale", 100m, 0m, -100m, false),
            new CustomerWhatsAppText.StatementLine(D(2024, 1, 3), "payment", 0m, 40m, -60m, false),
            new CustomerWhatsAppText.StatementLine(D(2024, 1, 4), "order", 0m, 0m, 0m, true),
        };
        // Each row shows its date and label, then the debit or credit amount, then the running
        // balance as a magnitude with owed or credit wording. A pending row shows only its pending
        // mark and no amounts.
        string s = CustomerWhatsAppText.BuildStatementSummary(D(2024, 1, 1), D(2024, 1, 31), 0m, rows, 100m, 40m, -60m, "Shop");
        Assert.Contains("2024-01-02 · sale · مدين 100.00 · الرصيد 100.00 عليه", s);
        Assert.Contains("2024-01-03 · payment · دائن 40.00 · الرصيد 60.00 عليه", s);
        Assert.Contains("2024-01-04 · order (معلّق)", s);
        // With 45 rows, only the last 30 are listed, under a "last 30 of 45" note. Rows r16 to r45
        // stay, and r15 is dropped.
        var many = Enumerable.Range(1, 45).Select(i => new CustomerWhatsAppText.StatementLine(D(2024, 1, 1).AddHours(i), "r" + i, 1m, 0m, -i, false)).ToList();
        string trimmed = CustomerWhatsAppText.BuildStatementSummary(D(2024, 1, 1), D(2024, 1, 31), 0m, many, 45m, 0m, -45m, "Shop");
        Assert.Contains("(آخر 30 حركة من 45)", trimmed);
        Assert.DoesNotContain("· r15 ·", trimmed);
        Assert.Contains("· r16 ·", trimmed);
        // Null rows give the no-movements line, and a null shop name is accepted.
        Assert.Contains("مفيش حركات في الفترة دي.", CustomerWhatsAppText.BuildStatementSummary(D(2024, 1, 1), D(2024, 1, 31), 0m, null, 0m, 0m, 0m, null));
    }
}
