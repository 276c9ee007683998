/*
 * Unit tests that pin down the licensing and activation rules as pure functions, by feeding fixed
 * inputs and comparing exact results. The areas covered are serial clean-up and failure wording,
 * request bodies, retry planning across hosts, enforcement and trial limits, cache MAC signing,
 * branch picking, trial requests and database ownership. They also cover a small HTTP/1.1 reader
 * and writer and a few startup and concurrency helpers. Many expected strings are the user-facing
 * texts verbatim, so any wording change must be mirrored here. The transport runner test injects
 * its own delay and clock delegates so retries finish instantly and their waits can be recorded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QuateFen.Domain.Concurrency;
using QuateFen.Domain.DTOs;
using QuateFen.Domain.License;
using QuateFen.Domain.Net;
using QuateFen.Domain.Startup;
using QuateFen.Domain.Time;
using Xunit;

public sealed class LicenseTests
{
    /// <summary>
    /// Serializes without indentation so whole JSON bodies can be compared character for character;
    /// key order and omitted keys both matter to these assertions.
    /// </summary>
    private static string Json(object o) { return JsonConvert.SerializeObject(o, Formatting.None); }

    [Fact]
    public void ActivationFlow_StepAndButtonTexts()
    {
        Assert.Equal("الخطوة 2 من 3 — بنتأكد من الاتصال بالخادم...", ActivationFlowPolicy.StepText(ActivationFlowPolicy.ActivationStep.VerifyingConnection));
        Assert.Equal("🔁  حاول مرة تانية", ActivationFlowPolicy.ButtonText(true));
        Assert.Equal("✅ تم التفعيل — جارٍ فتح شاشة الدخول...", ActivationFlowPolicy.SuccessText);
        // The retry-delay table must hold exactly one entry per activation step, so changing the
        // step count without the table, or the other way round, fails here.
        Assert.Equal(ActivationFlowPolicy.TotalSteps, ActivationFlowPolicy.VerifyRetryDelaysMs.Length);
        // Both None and an out-of-range enum value (99) are expected to give an empty string
        // rather than throw.
        Assert.Equal("", ActivationFlowPolicy.StepText(ActivationFlowPolicy.ActivationStep.None));
        Assert.Equal("", ActivationFlowPolicy.StepText((ActivationFlowPolicy.ActivationStep)99));
    }

    [Fact]
    public void ActivationFlow_CleansAndChecksTheSerial()
    {
        // The input mixes Arabic-Indic and extended Arabic-Indic digits, spaces and a zero-width
        // space. Normalization must map the digits to ASCII, drop the whitespace and the invisible
        // character, and keep the hyphen, giving "123-AB4".
        string serial = ActivationFlowPolicy.NormalizeSerial(" ١٢٣-AB\u200B ۴");
        Assert.Equal("123-AB4", serial);
        // A valid serial yields null, meaning no error text. Empty and two-character inputs get
        // different messages, so emptiness is checked before length.
        Assert.Null(ActivationFlowPolicy.ValidateSerialInput(serial));
        Assert.Equal("اكتب رقم السيريال الأول 🙏", ActivationFlowPolicy.ValidateSerialInput(""));
        Assert.Equal("السيريال قصير أوي — راجع الرقم وحاول تاني.", ActivationFlowPolicy.ValidateSerialInput("12"));
    }

    [Fact]
    public void ActivationFlow_ClassifiesAndWordsRefusals()
    {
        // Classification keys on status plus error code: 403 with PIN_REQUIRED means a PIN prompt,
        // 403 with an unknown code is a refusal, and 502 without a code is a server fault.
        var pin = ActivationFlowPolicy.ClassifyExchangeFailure(403, "PIN_REQUIRED", false);
        Assert.Equal(ActivationFailureKind.PinRequired, pin);
        Assert.True(ActivationFlowPolicy.ShouldAskForPin(pin));
        Assert.Equal(ActivationFailureKind.Server, ActivationFlowPolicy.ClassifyExchangeFailure(502, null, false));
        Assert.Equal(ActivationFailureKind.Refused, ActivationFlowPolicy.ClassifyExchangeFailure(403, "xyz", false));
        // The third argument flags a network failure and outranks the status and code: the same
        // 403 PIN_REQUIRED becomes Network.
        Assert.Equal(ActivationFailureKind.Network, ActivationFlowPolicy.ClassifyExchangeFailure(403, "PIN_REQUIRED", true));
        // For NotRegistered, a value written in Arabic letters adds a hint line after the generic
        // failure line, joined by a newline.
        Assert.StartsWith("⚠ تعذّر التفعيل. حاول تاني.\n💡 السيريال فيه حروف عربي — ", ActivationFlowPolicy.Describe(ActivationFailureKind.NotRegistered, "", "سيريال"));
        // No status and no code falls through to Unexpected.
        Assert.Equal(ActivationFailureKind.Unexpected, ActivationFlowPolicy.ClassifyExchangeFailure(null, null, false));
    }

    [Fact]
    public void ExchangeRequestBuilder_BuildsTheBodies()
    {
        // Build trims the serial, PIN and device name and sets platform to "mobile". It maps
        // Manufacturer to deviceBrand and Platform to osName, and emits keys in the order serial,
        // deviceFingerprint, platform, pin, then device fields.
        var info = new DeviceInfoDto { DeviceName = " Tab 1 ", Manufacturer = "Brand1", Platform = "OS1", OsVersion = "14" };
        Assert.Equal("{\"serial\":\"AB12\",\"deviceFingerprint\":\"fp1\",\"platform\":\"mobile\",\"pin\":\"4321\",\"deviceName\":\"Tab 1\",\"deviceBrand\":\"Brand1\",\"osName\":\"OS1\",\"osVersion\":\"14\"}",
            Json(ExchangeRequestBuilder.Build(" AB12 ", "fp1", " 4321 ", info)));
        Assert.Contains("\"serial\":\"AB12\"", Json(ExchangeRequestBuilder.BuildLicenseRequest(" AB12 ", "d1", "1.0")));
        // A null serial and fingerprint become empty strings. A whitespace-only PIN and null
        // device info drop the pin and device keys entirely instead of sending blanks.
        Assert.Equal("{\"serial\":\"\",\"deviceFingerprint\":\"\",\"platform\":\"mobile\"}", Json(ExchangeRequestBuilder.Build(null, null, "  ", null)));
    }

    [Fact]
    public void LicenseTransport_PlansRetriesAcrossHosts()
    {
        // A timeout retries on the same host while a connect failure moves on. When the host
        // position is already 1 of 2 there is nowhere to move, so it gives up, and a TLS failure
        // gives up at once.
        Assert.Equal(TransportNextAction.RetrySameHost, LicenseTransportPolicy.NextAction(TransportFailureKind.Timeout, 0, 0, 2, 1000));
        Assert.Equal(TransportNextAction.NextHost, LicenseTransportPolicy.NextAction(TransportFailureKind.ConnectFailure, 0, 0, 2, 1000));
        Assert.Equal(TransportNextAction.GiveUp, LicenseTransportPolicy.NextAction(TransportFailureKind.ConnectFailure, 0, 1, 2, 1000));
        Assert.Equal(TransportNextAction.GiveUp, LicenseTransportPolicy.NextAction(TransportFailureKind.SecureChannel, 0, 0, 2, 1000));
        Assert.False(LicenseTransportPolicy.IsRetryable(TransportFailureKind.ProtocolError));
        // Backoff before a retry is 1000 ms for the first retry and 2500 ms for the second.
        Assert.Equal((1000, 2500), (LicenseTransportPolicy.DelayBeforeRetryMs(1), LicenseTransportPolicy.DelayBeforeRetryMs(2)));
        // HostOrder reduces the primary URL to scheme and host, dropping the path and trailing
        // slash, and puts the production fallback second.
        string primary = "https://api.torvirel.example/v1/";
        Assert.Equal(new[] { "https://api.torvirel.example", "https://torvirel.example/api" },
            LicenseTransportPolicy.HostOrder(primary, LicenseTransportPolicy.ProductionFallbackFor(primary)));
        // A URL other than the production one has no fallback, reported as an empty string.
        Assert.Equal("", LicenseTransportPolicy.ProductionFallbackFor("https://other.example"));

        // Only the fifth argument differs from the first assertion, 20000 instead of 1000, and
        // that alone turns the retry into GiveUp.
        Assert.Equal(TransportNextAction.GiveUp, LicenseTransportPolicy.NextAction(TransportFailureKind.Timeout, 0, 0, 2, 20000));
        Assert.Empty(LicenseTransportPolicy.HostOrder(" ", null));
        // Passing the optional sixth argument as 0 leaves both outcomes as they were without it.
        Assert.Equal(TransportNextAction.GiveUp, LicenseTransportPolicy.NextAction(TransportFailureKind.Timeout, 0, 0, 2, 20000, 0));
        Assert.Equal(TransportNextAction.RetrySameHost, LicenseTransportPolicy.NextAction(TransportFailureKind.Timeout, 0, 0, 2, 1000, 0));
    }

    [Fact]
    public void LicenseTransport_ClassifiesFailures()
    {
        // A timeout name with status 0 is a Timeout, but a real HTTP status such as 503 takes
        // precedence and makes it a protocol error.
        Assert.Equal(TransportFailureKind.Timeout, LicenseTransportPolicy.Classify("Timeout", 0));
        Assert.Equal(TransportFailureKind.ProtocolError, LicenseTransportPolicy.Classify("Timeout", 503));
        // The outer cancellation does not decide the kind; the inner socket error with a
        // HostNotFound code does, so the whole chain is inspected.
        var chain = new[]
        {
            new TransportErrorFact("System.Threading.Tasks.TaskCanceledException", "canceled"),
            new TransportErrorFact("System.Net.Sockets.SocketException", "no such host", "HostNotFound"),
        };
        Assert.Equal(TransportFailureKind.NameResolution, LicenseTransportPolicy.ClassifyChain(chain));
        // Matching works on type-name strings, so a Java-style unknown-host name is recognised
        // too.
        Assert.Equal(TransportFailureKind.NameResolution, LicenseTransportPolicy.ClassifyChain(new[] { new TransportErrorFact("java.net.UnknownHostException", "") }));
        // A null chain or null entries fall back to Other without throwing.
        Assert.Equal(TransportFailureKind.Other, LicenseTransportPolicy.ClassifyChain(null));
        Assert.Equal(TransportFailureKind.Other, LicenseTransportPolicy.ClassifyChain(new TransportErrorFact[] { null }));
    }

    [Fact]
    public void LicenseTransport_WordsTheOutcome()
    {
        // 7600 ms is shown as 8 seconds, and attempts and hosts are worded from the counts passed
        // in.
        Assert.Equal("(جرّبنا 4 محاولات على مضيفين خلال 8 ثانية)", LicenseTransportPolicy.DescribeAttempts(4, 2, 7600));
        Assert.Equal("🔁 اضغط «تفعيل البرنامج» تاني بعد ثوانٍ.", LicenseTransportPolicy.UserRemedy(TransportFailureKind.Other));
        Assert.Equal("فشل الاتصال الآمن (TLS) بين الجهاز والخادم.", LicenseTransportPolicy.TlsFailureText);
        // Zero counts are worded as a single attempt on a single host, not as zero.
        Assert.Equal("(جرّبنا محاولة واحدة على مضيف واحد خلال 0 ثانية)", LicenseTransportPolicy.DescribeAttempts(0, 0, 0));
    }

    [Fact]
    public async Task LicenseTransportRunner_FallsBackToTheNextHost()
    {
        // The delay delegate records every requested wait and advances the fake clock by it
        // instead of sleeping. The runner's time checks therefore see exactly the waits it asked
        // for.
        var delays = new List<int>();
        long clock = 0;
        Func<int, Task> delay = ms => { delays.Add(ms); clock += ms; return Task.CompletedTask; };
        Func<Exception, TransportFailureKind> classify = ex => ex is TimeoutException ? TransportFailureKind.Timeout : TransportFailureKind.ConnectFailure;

        // Host A throws at once and classify maps that to ConnectFailure, so the runner switches
        // to B without retrying A. The expected result is success on index 1 after 2 attempts over
        // 2 hosts.
        var r = await LicenseTransportRunner.RunAsync(new[] { "A", "B" },
            (host, timeout) => host == "A" ? throw new InvalidOperationException("refused") : Task.FromResult(host + " ok"),
            classify, 20000, 8000, delay, () => clock);
        Assert.Equal((true, "B ok", "B", 1, 2, 2), (r.Succeeded, r.Value, r.HostUsed, r.HostIndexUsed, r.TotalAttempts, r.HostsTried));
        // Moving to the next host is expected to happen without any positive delay.
        Assert.DoesNotContain(delays, d => d > 0);

        delays.Clear();
        // A single host that always times out gets three attempts and then fails, with
        // HostIndexUsed -1 marking that no host succeeded.
        var timeouts = await LicenseTransportRunner.RunAsync<string>(new[] { "A" }, (host, timeout) => throw new TimeoutException(), classify, 20000, 3000, delay, () => clock);
        Assert.Equal((false, 3, -1), (timeouts.Succeeded, timeouts.TotalAttempts, timeouts.HostIndexUsed));
        // The two waits between those attempts are the 1000 and 2500 ms backoff values.
        Assert.Equal(new[] { 1000, 2500 }, delays.Where(d => d > 0));

        // A null operation delegate is rejected up front; this overload leaves out the delay and
        // clock delegates.
        await Assert.ThrowsAsync<ArgumentNullException>(() => LicenseTransportRunner.RunAsync<string>(new[] { "A" }, null, classify, 20000, 3000));
        // An empty host list makes no attempts and fails.
        var none = await LicenseTransportRunner.RunAsync(new string[0], (h, t) => Task.FromResult(1), classify, 20000, 3000, delay, () => clock);
        Assert.Equal((false, 0, -1), (none.Succeeded, none.TotalAttempts, none.HostIndexUsed));
    }

    [Fact]
    public void LicenseEnforcement_LocksExpiredBannedStoppedAndEndedTrials()
    {
        var now = new DateTime(2025, 6, 10, 0, 0, 0, DateTimeKind.Utc);
        // Baseline input: a trusted full-type record ending 30 days after now. Each case below
        // copies it and changes one field.
        LicenseEnforcementPolicy.Inputs Valid()
        {
            return new LicenseEnforcementPolicy.Inputs { HaveTrustedRecord = true, SerialType = "كامل", EndUtc = now.AddDays(30), NowUtc = now, SupportPhone = " 0123 " };
        }
        Assert.Equal(EnforcementAction.Allow, LicenseEnforcementPolicy.Evaluate(Valid()).Action);

        var lapsed = Valid();
        lapsed.EndUtc = new DateTime(2025, 6, 1, 0, 0, 0, DateTimeKind.Utc);
        var expired = LicenseEnforcementPolicy.Evaluate(lapsed);
        Assert.Equal((EnforcementAction.Lock, LockReason.Expired, "انتهى الاشتراك"), (expired.Action, expired.Reason, expired.Title));
        // The padded support phone is trimmed before it is placed at the end of the lock message.
        Assert.EndsWith("سوليك للبرمجيات: 0123.", expired.Message);

        var banned = Valid();
        // The ban type locks even though the end date is still valid.
        banned.SerialType = "حظر";
        Assert.Equal((EnforcementAction.Lock, LockReason.Banned), (LicenseEnforcementPolicy.Evaluate(banned).Action, LicenseEnforcementPolicy.Evaluate(banned).Reason));

        var stopped = Valid();
        // Device status is matched after trimming and ignoring case, so " Suspended " counts as
        // stopped, but only when the status is marked trusted.
        stopped.DeviceStatus = " Suspended ";
        // Trust needs a Verified profile and a version tag of v3; padding and upper case are
        // accepted, while v2 or an Unverified profile are not.
        stopped.DeviceStatusTrusted = LicenseEnforcementPolicy.IsDeviceStatusTrusted(ProfileTrust.Verified, " V3 ");
        Assert.Equal(LockReason.DeviceStopped, LicenseEnforcementPolicy.Evaluate(stopped).Reason);
        Assert.True(LicenseEnforcementPolicy.IsDeviceStopped("stopped"));
        Assert.False(LicenseEnforcementPolicy.IsDeviceStatusTrusted(ProfileTrust.Verified, "v2"));
        Assert.False(LicenseEnforcementPolicy.IsDeviceStatusTrusted(ProfileTrust.Unverified, "v3"));

        var trial = Valid();
        trial.IsTrial = true;
        // Used invoices equal to the maximum end the trial with a lock; 8 of 10 gives a warning
        // instead.
        trial.TrialInvoiceCount = 10;
        trial.TrialMaxInvoices = 10;
        Assert.Equal((EnforcementAction.Lock, LockReason.TrialEnded), (LicenseEnforcementPolicy.Evaluate(trial).Action, LicenseEnforcementPolicy.Evaluate(trial).Reason));
        trial.TrialInvoiceCount = 8;
        Assert.Equal(EnforcementAction.Warn, LicenseEnforcementPolicy.Evaluate(trial).Action);

        // With HaveTrustedRecord false, the record that locked as expired above now evaluates to
        // Allow with no reason.
        lapsed.HaveTrustedRecord = false;
        var untrusted = LicenseEnforcementPolicy.Evaluate(lapsed);
        Assert.Equal((EnforcementAction.Allow, LockReason.None), (untrusted.Action, untrusted.Reason));
    }

    [Fact]
    public void TrialPolicy_EvaluatesAndCountsDown()
    {
        var now = new DateTime(2025, 6, 10, 0, 0, 0, DateTimeKind.Utc);
        // With a limit of 10 invoices, 7 used is Ok, 8 is Warning and 10 is Expired.
        Assert.Equal(TrialState.Warning, TrialPolicy.Evaluate(now, null, 8, 10));
        Assert.Equal(TrialState.Ok, TrialPolicy.Evaluate(now, null, 7, 10));
        Assert.Equal(TrialState.Expired, TrialPolicy.Evaluate(now, null, 10, 10));
        // A trial end date one day in the past expires the trial even with 0 invoices used.
        Assert.Equal(TrialState.Expired, TrialPolicy.Evaluate(now, now.AddDays(-1), 0, 10));
        Assert.True(TrialPolicy.IsNearLimit(now, null, 8, 10));
        // Near the date limit here means a trial started 9 days ago that ends in 1 day.
        Assert.True(TrialPolicy.IsNearDateLimit(now, now.AddDays(-9), now.AddDays(1)));
        Assert.Equal(3, TrialPolicy.DaysLeft(now, now.AddDays(3)));
        // A stored time two days after now counts as the clock having been rolled back.
        Assert.True(TrialPolicy.IsClockRolledBack(now, now.AddDays(2)));
        // The warning joins its lines with "\n", while the expired message below uses
        // Environment.NewLine, so the two must not be unified without updating these strings.
        Assert.Equal("باقي لك 3 يوم · 5 فاتورة في النسخة التجريبية.\nللشراء تواصل مع مؤسسة الأفق: 01000000000", TrialPolicy.BuildWarningMessage(3, 5));
        Assert.Equal("انتهت الفترة التجريبية." + Environment.NewLine + Environment.NewLine
            + "بياناتك محفوظة بالكامل — كلّم مؤسسة الأفق يحوّلوا نسختك لكاملة على نفس الاشتراك، وبعدها دوس «تحديث حالة الاشتراك» وهترجع تشتغل بكل بياناتك."
            + Environment.NewLine + "للشراء: 01000000000", TrialPolicy.BuildExpiredMessage());
        // DaysLeft and InvoicesLeft clamp at 0 once past their limits; 12 used of 10 gives 0.
        Assert.Equal(0, TrialPolicy.DaysLeft(now, now.AddDays(-3)));
        Assert.Equal(0, TrialPolicy.InvoicesLeft(12, 10));
        // A maximum of 0 means no invoice limit, reported as null rather than a number.
        Assert.Null(TrialPolicy.InvoicesLeft(3, 0));
    }

    [Fact]
    public void LicenseBanPolicy_RecognisesTheBanType()
    {
        // The ban type is recognised despite padding, repeated inner spaces and a trailing
        // parenthesised English tag. A longer word that merely starts with it does not count, and
        // null is not banned.
        Assert.True(LicenseBanPolicy.IsBanned(" حظر   (Banned) "));
        Assert.False(LicenseBanPolicy.IsBanned("حظرت"));
        Assert.False(LicenseBanPolicy.IsBanned(null));
        // A blank phone makes the lock message end after the contact name with no number.
        Assert.EndsWith("سوليك للبرمجيات.", LicenseBanPolicy.BuildLockMessage(" "));
    }

    [Fact]
    public void LicenseCacheMac_SignsAndDetectsAnEditedCache()
    {
        byte[] key = Encoding.UTF8.GetBytes("test-only-key-0123456789");
        long end = new DateTime(2026, 1, 1).Ticks, checkedAt = new DateTime(2025, 6, 1).Ticks;
        // The trust argument is the numeric enum value; the verify calls below pass 1 for the same
        // field, so Verified must stay equal to 1.
        string mac = LicenseCacheMac.ComputeV2(key, "full", end, false, "Shop", checkedAt, "[]", "كامل", "active", (int)ProfileTrust.Verified, "v3");
        Assert.StartsWith("v2:", mac);
        // Total length 47 is the "v2:" tag plus 44 characters, the Base64 length of 32 bytes.
        Assert.Equal(47, mac.Length);
        // VerifyAny accepts the v2 MAC only for identical inputs: changing the device status or
        // the end date by one tick breaks it.
        Assert.True(LicenseCacheMac.VerifyAny(key, "full", end, false, "Shop", checkedAt, "[]", "كامل", "active", 1, "v3", mac));
        Assert.False(LicenseCacheMac.VerifyAny(key, "full", end, false, "Shop", checkedAt, "[]", "كامل", "stopped", 1, "v3", mac));
        Assert.False(LicenseCacheMac.VerifyAny(key, "full", end + 1, false, "Shop", checkedAt, "[]", "كامل", "active", 1, "v3", mac));
        // The canonical text separates fields with U+001F, ending with device status, trust number
        // and version tag.
        Assert.EndsWith("\u001fstopped\u001f1\u001fv3", LicenseCacheMac.BuildCanonicalV2("full", end, false, "Shop", checkedAt, "[]", "كامل", "stopped", 1, "v3"));

        // The older Compute and Verify cover only the first seven fields; flipping the boolean
        // alone breaks the match.
        string v1 = LicenseCacheMac.Compute(key, "full", end, false, "Shop", checkedAt, "[]");
        Assert.True(LicenseCacheMac.Verify(key, "full", end, false, "Shop", checkedAt, "[]", v1));
        Assert.False(LicenseCacheMac.Verify(key, "full", end, true, "Shop", checkedAt, "[]", v1));
        var now = DateTime.UtcNow;
        // A cache checked 191 days ago has expired, while 190 days has not.
        Assert.True(LicenseCacheMac.IsExpired(now.AddDays(-191), now));
        Assert.False(LicenseCacheMac.IsExpired(now.AddDays(-190), now));

        Assert.True(LicenseCacheMac.VerifyAny(key, "full", end, false, "Shop", checkedAt, "[]", "كامل", "stopped", 1, "v3", " "));
        Assert.True(LicenseCacheMac.VerifyAny(null, "full", end, false, "Shop", checkedAt, "[]", "كامل", "stopped", 1, "v3", mac));
    }

    [Fact]
    public void TransactionQuota_WarnsThenBlocks()
    {
        // 90 used of 100 warns with 10 left, while 89 gives no level, so the warning starts at 10
        // remaining.
        var warn = TransactionQuotaPolicy.Evaluate(90, 100, false);
        Assert.Equal((TransactionQuotaLevel.Warn, 10), (warn.Level, warn.Remaining));
        Assert.StartsWith("قرّبت تخلّص عمليات النسخة التجريبية.\nباقي لك 10 عملية.", warn.Message);
        Assert.Equal(TransactionQuotaLevel.None, TransactionQuotaPolicy.Evaluate(89, 100, false).Level);
        // Usage beyond the limit blocks, and Remaining is clamped to 0 instead of going negative.
        var blocked = TransactionQuotaPolicy.Evaluate(120, 100, true);
        Assert.Equal((TransactionQuotaLevel.Blocked, 0), (blocked.Level, blocked.Remaining));
        Assert.Contains("(100 عملية)", blocked.Message);
        // A limit of 0 means unlimited: negative usage is clamped to 0 and Remaining is
        // int.MaxValue.
        var unlimited = TransactionQuotaPolicy.Evaluate(-5, 0, false);
        Assert.Equal((TransactionQuotaLevel.None, true, 0, int.MaxValue), (unlimited.Level, unlimited.IsUnlimited, unlimited.Used, unlimited.Remaining));
    }

    [Fact]
    public void BranchPicker_BuildsRequestsAndParsesReplies()
    {
        // The serial is cleaned like activation input, with digits mapped to ASCII and spaces
        // removed. A null device id is sent as "", and the blank third argument is left out of the
        // body.
        Assert.Equal("{\"serial\":\"123AB\",\"deviceId\":\"\"}", Json(BranchPickerPolicy.ListBody(" ١٢٣ AB ", null, " ")));
        // The deviceV2 key appears only when a value is given, as the next line shows.
        Assert.Equal("{\"serial\":\"AB\",\"branchId\":\"b1\",\"deviceId\":\"d1\",\"deviceV2\":\"v2x\"}", Json(BranchPickerPolicy.ClaimBody("AB", "b1", "d1", "v2x")));
        Assert.Equal("{\"serial\":\"AB\",\"branchId\":\"b1\",\"deviceId\":\"d1\"}", Json(BranchPickerPolicy.ClaimBody("AB", "b1", "d1")));
        // ParseList skips items that are not objects (the bare 5) and keeps the typed flag.
        var list = BranchPickerPolicy.ParseList("{\"group\":\"g\",\"items\":[{\"id\":\"b1\",\"name\":\"Main\",\"typed\":true},5]}");
        Assert.Equal(("b1", "Main", true), (list.Items.Single().Id, list.Items.Single().Name, list.Items.Single().Typed));
        // The claimed serial is trimmed.
        Assert.Equal("S-2", BranchPickerPolicy.ParseClaim("{\"serial\":\" S-2 \",\"name\":\"North\"}").Serial);
        // Text that is not JSON yields an empty list instead of throwing.
        Assert.Empty(BranchPickerPolicy.ParseList("not json").Items);
        // A blank serial becomes null while the name is kept.
        var blank = BranchPickerPolicy.ParseClaim("{\"serial\":\"  \",\"name\":\"Main\"}");
        Assert.Equal((null, "Main"), (blank.Serial, blank.Name));
    }

    [Fact]
    public void BranchPicker_DecidesWhetherAndWhatToOffer()
    {
        // Four branches cover each binding case: bound to this device, bound to another machine,
        // an expired licence, and free.
        var list = new BranchPickerList();
        list.Items.Add(new BranchPickerItem { Id = "b1", Name = "Main", Binding = "bound_this", Typed = true });
        list.Items.Add(new BranchPickerItem { Id = "b2", Name = "North", Binding = "bound_other", BoundMachine = "PC-7" });
        list.Items.Add(new BranchPickerItem { Id = "b3", Name = "Old", LicenceStatus = "expired" });
        list.Items.Add(new BranchPickerItem { Id = "b4", Name = "East", Binding = "free" });
        var north = list.Items[1];
        // The same list is not offered on Pc but is offered on Mobile, so ShouldAsk depends on the
        // platform.
        Assert.False(BranchPickerPolicy.ShouldAsk(list, BranchPickerPlatform.Pc));
        Assert.True(BranchPickerPolicy.ShouldAsk(list, BranchPickerPlatform.Mobile));
        // On Pc the default choice is the branch bound to this device.
        Assert.Equal("b1", BranchPickerPolicy.DefaultChoice(list, BranchPickerPlatform.Pc).Id);
        // On Pc a branch bound elsewhere is labelled with the other machine's name and cannot be
        // picked. On Mobile WhyNot returns null for it, meaning no objection.
        Assert.Equal("North — مربوط بجهاز تاني (PC-7)", BranchPickerPolicy.Label(north, BranchPickerPlatform.Pc));
        Assert.Null(BranchPickerPolicy.WhyNot(north, BranchPickerPlatform.Mobile));
        Assert.False(BranchPickerPolicy.CanPick(north, BranchPickerPlatform.Pc));
        // An expired branch cannot be picked even on Mobile.
        Assert.False(BranchPickerPolicy.CanPick(list.Items[2], BranchPickerPlatform.Mobile));
        Assert.Equal("اختار فرع من القايمة.", BranchPickerPolicy.WhyNot(null, BranchPickerPlatform.Pc));
    }

    [Fact]
    public void BranchPicker_WordsServerErrors()
    {
        // Error codes are trimmed before lookup.
        Assert.Equal("الفرع ده مش موجود في فروعك — جرّب التفعيل تاني.", BranchPickerPolicy.ErrorMessage(" not_found "));
        // An unknown code is echoed inside the message with its original padding.
        Assert.Equal("الخادم رفض الطلب ( weird ) — كلّم راميكو.", BranchPickerPolicy.ErrorMessage(" weird "));
        // Null stands for no reply and gets the connectivity message.
        Assert.Equal("تعذّر الوصول إلى الخادم — اتأكد من الإنترنت وجرّب تاني.", BranchPickerPolicy.ErrorMessage(null));
    }

    [Fact]
    public void TrialRequest_ValidatesAndBuildsTheForm()
    {
        // The phone arrives in Arabic-Indic digits with dashes, and the WhatsApp number has a plus
        // sign and spaces.
        var form = new TrialForm { ShopName = " Shop ", BusinessType = "صيدلية", Phone = "٠١٠٠-٠٠٠٠-٠٠٠", WhatsApp = "+20 100 000 0000" };
        Assert.Contains("صيدلية", TrialRequestPolicy.BusinessTypes);
        Assert.Null(TrialRequestPolicy.Validate(form));
        Assert.True(TrialRequestPolicy.IsPhone(TrialRequestPolicy.NormalizePhone(form.Phone)));
        // The body is reparsed as JSON so single fields can be checked regardless of key order.
        var body = JObject.Parse(Json(TrialRequestPolicy.Body(form, "fp", "Desktop", "1.2")));
        // The phone becomes ASCII digits only, and the WhatsApp number keeps its leading plus
        // while losing the spaces. Capitalised "Desktop" is sent as "mobile".
        Assert.Equal(("01000000000", "+201000000000", "mobile", TrialRequestPolicy.FormVersion), ((string)body["phone"], (string)body["whatsapp"], (string)body["deviceType"], (int)body["formVersion"]));
        // Lowercase "desktop" is sent unchanged as "desktop".
        Assert.Equal("desktop", (string)JObject.Parse(Json(TrialRequestPolicy.Body(form, "fp", "desktop", "1.2")))["deviceType"]);
        // An empty form gets one message listing every required field, and a null form gets a
        // shorter prompt.
        Assert.Equal("محتاجين البيانات كاملة: اسم المحل · نوع النشاط · رقم الهاتف (أرقام بس) · رقم الواتس (أرقام بس).", TrialRequestPolicy.Validate(new TrialForm()));
        Assert.Equal("اكتب بياناتك الأول.", TrialRequestPolicy.Validate(null));
    }

    [Fact]
    public void TrialRequest_ParsesTheReply()
    {
        // An approved reply trims the serial and is not pending.
        var ok = TrialRequestPolicy.ParseReply("{\"status\":\"approved\",\"serial\":\" S-1 \"}");
        Assert.Equal(("approved", "S-1", true, false), (ok.Status, ok.Serial, ok.IsApproved, ok.IsPending));
        // An error key overrides the status to "error" even when the reply says approved and
        // carries a serial.
        var err = TrialRequestPolicy.ParseReply("{\"status\":\"approved\",\"serial\":\"S-1\",\"error\":\"dup\"}");
        Assert.Equal(("error", false, "dup"), (err.Status, err.IsApproved, err.ErrorCode));
        Assert.True(TrialRequestPolicy.ParseReply("{\"status\":\"pending\"}").IsPending);
        // Null and malformed JSON both give status "error" with the same fixed message rather than
        // throwing.
        foreach (string bad in new[] { null, "{oops" })
        {
            var b = TrialRequestPolicy.ParseReply(bad);
            Assert.Equal(("error", "رد غير مفهوم من الخادم."), (b.Status, b.Message));
        }
        // Approval also needs a non-blank serial.
        Assert.False(TrialRequestPolicy.ParseReply("{\"status\":\"approved\",\"serial\":\" \"}").IsApproved);
    }

    [Fact]
    public void TrialRequest_HashesTheDesktopFingerprint()
    {
        // The fingerprint is "desk-" followed by 32 hex characters, and null input still produces
        // a value.
        Assert.Equal("desk-31b89c528daaacd006843b9c0fa5271f", TrialRequestPolicy.DesktopDeviceFp("abc"));
        Assert.Equal("desk-2afe033dda43dd67c7e05c86498213d9", TrialRequestPolicy.DesktopDeviceFp(null));
    }

    [Fact]
    public void DbOwnership_BlocksAnotherBranchsDatabase()
    {
        // Different serials for the running shop and the database block sync.
        var sync = DbOwnershipPolicy.EvaluateSyncStart("AB-1", "AB-2");
        Assert.Equal((DbOwnershipVerdict.Block, true), (sync.Verdict, sync.BlocksSync));
        // Serials are compared after dropping padding and the zero-width space, so these two
        // match.
        Assert.Equal(DbOwnershipVerdict.Allow, DbOwnershipPolicy.EvaluateSyncStart("AB-1", " AB-1\u200B").Verdict);
        // On setup save, a mismatch blocks and needs confirmation when the third argument is true,
        // and is allowed when it is false.
        var save = DbOwnershipPolicy.EvaluateSetupSave("AB-1", "AB-2", true);
        Assert.Equal((DbOwnershipVerdict.Block, true), (save.Verdict, save.NeedsConfirmation));
        Assert.Equal(DbOwnershipVerdict.Allow, DbOwnershipPolicy.EvaluateSetupSave("AB-1", "AB-2", false).Verdict);
        // The confirmation phrase is compared after trimming.
        Assert.True(DbOwnershipPolicy.IsConfirmPhrase("  القاعدة دي لنفس المحل "));
        // A serial made only of an invisible character cannot be compared, so the verdict is
        // Unknown and sync is not blocked.
        var unknown = DbOwnershipPolicy.EvaluateSyncStart("\u200B", "AB-2");
        Assert.Equal((DbOwnershipVerdict.Unknown, false), (unknown.Verdict, unknown.BlocksSync));
    }

    [Fact]
    public void LicenseRecordNormalizer_RemovesEmptyFields()
    {
        // Only null and whitespace-only strings among the listed names are removed; 0 and "x"
        // stay.
        var rec = JObject.Parse("{\"a\":null,\"b\":\"  \",\"c\":0,\"d\":\"x\"}");
        // The removed names come back in list order, and names absent from the record ("zz", "")
        // are ignored.
        Assert.Equal(new[] { "a", "b" }, LicenseRecordNormalizer.RemoveEmptyValueFields(rec, new[] { "a", "b", "c", "d", "zz", "" }));
        Assert.Equal("{\"c\":0,\"d\":\"x\"}", rec.ToString(Formatting.None));
        // A null record or a null name list yields an empty result.
        Assert.Empty(LicenseRecordNormalizer.RemoveEmptyValueFields(null, new[] { "a" }));
        Assert.Empty(LicenseRecordNormalizer.RemoveEmptyValueFields(rec, null));
    }

    /// <summary>
    /// Wraps raw response text as a readable stream for the reader.
    /// </summary>
    private static MemoryStream Wire(string s) { return new MemoryStream(Encoding.ASCII.GetBytes(s)); }

    [Fact]
    public void Http11ResponseReader_ReadsChunkedAndEmptyBodies()
    {
        // The interim 100 Continue is skipped, and chunks are joined after ignoring the chunk
        // extension and the trailer.
        var r = Http11ResponseReader.Read(Wire("HTTP/1.1 100 Continue\r\n\r\nHTTP/1.1 200 OK\r\nTransfer-Encoding: chunked\r\nSet-Cookie: a=1\r\nset-cookie: b=2\r\nContent-Length: 99\r\n\r\n"
            + "5;ext=1\r\nhello\r\n6\r\n world\r\n0\r\nX-Trailer: t\r\n\r\n"), 1000);
        Assert.Equal((200, "OK", "hello world"), (r.StatusCode, r.ReasonPhrase, Encoding.ASCII.GetString(r.Body)));
        // With chunked transfer present, the conflicting Content-Length is not used and is
        // reported as -1.
        Assert.Equal(-1, r.Head.ContentLength);
        // Both Set-Cookie lines are kept in order, and header lookup ignores case.
        Assert.Equal(new[] { "a=1", "b=2" }, r.GetHeaders("SET-COOKIE"));
        Assert.Equal("a=1", r.GetHeader("set-cookie"));
        // A 204 has no body even though Content-Length says 10.
        var noContent = Http11ResponseReader.Read(Wire("HTTP/1.1 204 No Content\r\nContent-Length: 10\r\n\r\n0123456789"), 1000);
        Assert.True(noContent.Head.HasNoBody);
        Assert.Empty(noContent.Body);
        // With the third argument true the body is not read, although Content-Length is 5.
        Assert.Empty(Http11ResponseReader.Read(Wire("HTTP/1.1 200 OK\r\nContent-Length: 5\r\n\r\nhello"), 1000, true).Body);
        // ReadHead then CopyBody lets the body be streamed separately; CopyBody returns the byte
        // count.
        var head = Http11ResponseReader.ReadHead(Wire("HTTP/1.1 200 OK\r\nContent-Length: 5\r\n\r\nhello"));
        var dest = new MemoryStream();
        Assert.Equal(5, Http11ResponseReader.CopyBody(Wire("hello"), head, dest, 1000));

        // Each bad response throws InvalidDataException: an empty stream, a Content-Length over
        // the 1000-byte limit, a chunk size over the limit, and a truncated body.
        Assert.Contains("الاتصال اتقفل قبل أي رد", Assert.Throws<InvalidDataException>(() => Http11ResponseReader.Read(Wire(""), 1000)).Message);
        Assert.Contains("الرد أكبر من الحد المسموح", Assert.Throws<InvalidDataException>(() => Http11ResponseReader.Read(Wire("HTTP/1.1 200 OK\r\nContent-Length: 2000\r\n\r\n"), 1000)).Message);
        // After one byte, a chunk size of 7fffffffffffffff must be refused as too large without
        // the size sum overflowing.
        Assert.Contains("الرد أكبر من الحد المسموح", Assert.Throws<InvalidDataException>(() => Http11ResponseReader.Read(Wire("HTTP/1.1 200 OK\r\nTransfer-Encoding: chunked\r\n\r\n1\r\na\r\n7fffffffffffffff\r\n"), 1000)).Message);
        // The truncation message reports bytes received against bytes expected, 2 of 5.
        Assert.Contains("الرد اتقطع قبل ما يكمل (2 من 5)", Assert.Throws<InvalidDataException>(() => Http11ResponseReader.Read(Wire("HTTP/1.1 200 OK\r\nContent-Length: 5\r\n\r\nhe"), 1000)).Message);
    }

    [Fact]
    public void Http11RequestBuilder_BuildsAndRefusesBadInput()
    {
        var headers = new List<KeyValuePair<string, string>>
        {
            new KeyValuePair<string, string>("X-A", "1"),
            new KeyValuePair<string, string>(" host ", "evil"),
            new KeyValuePair<string, string>("Content-Type", "application/json"),
        };
        // The method is uppercased and Host comes from the argument. The caller's " host " entry
        // is dropped despite its padding and case, while other headers keep their order.
        byte[] req = Http11RequestBuilder.Build("post", "api.example", "/v1/x?a=1", headers, Encoding.UTF8.GetBytes("{}"));
        // Accept-Encoding identity, Content-Length and Connection close are appended after the
        // caller's headers.
        Assert.Equal("POST /v1/x?a=1 HTTP/1.1\r\nHost: api.example\r\nX-A: 1\r\nContent-Type: application/json\r\nAccept-Encoding: identity\r\nContent-Length: 2\r\nConnection: close\r\n\r\n{}", Encoding.UTF8.GetString(req));
        // A path not starting with "/" is refused, and the exception message is exactly the
        // parameter name.
        Assert.Equal("path", Assert.ThrowsAny<ArgumentException>(() => Http11RequestBuilder.Build("GET", "api.example", "x", null, null)).Message);
        var bad = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("X-A", "1\r\nX-B: 2") };
        // A header value containing CR LF is refused, so one header cannot carry another.
        Assert.Contains("قيمة هيدر غير صالحة", Assert.ThrowsAny<ArgumentException>(() => Http11RequestBuilder.Build("GET", "api.example", "/", bad, null)).Message);
        // A blank method is refused with the parameter name as the message.
        Assert.Equal("method", Assert.ThrowsAny<ArgumentException>(() => Http11RequestBuilder.Build(" ", "api.example", "/", null, null)).Message);
    }

    [Fact]
    public void ManagedTlsPolicy_MatchesOnlyItsOwnHosts()
    {
        // Host matching trims, ignores case and a trailing dot. A subdomain or a sibling host does
        // not match.
        Assert.True(ManagedTlsPolicy.IsOurHost(" API.License-Server.Example. "));
        Assert.False(ManagedTlsPolicy.IsOurHost("x.api.license-server.example"));
        Assert.False(ManagedTlsPolicy.IsOurHost("realtime.license-server.example"));
        // The realtime host is not one of its own hosts yet counts as trust-anchored.
        Assert.True(ManagedTlsPolicy.IsTrustAnchoredHost("realtime.license-server.example"));
        // Managed TLS is tried for SecureChannel failures, not for timeouts.
        Assert.True(ManagedTlsPolicy.ShouldTryManaged(TransportFailureKind.SecureChannel));
        Assert.False(ManagedTlsPolicy.ShouldTryManaged(TransportFailureKind.Timeout));
        Assert.False(ManagedTlsPolicy.IsOurHost(null));
    }

    [Fact]
    public void MonotonicGate_MeasuresElapsedTimeAndDeadlines()
    {
        // Elapsed time is ticks over frequency: 3,000,000 ticks at 10,000,000 per second is 0.3 s,
        // or 300 ms.
        Assert.Equal(300d, MonotonicGate.ElapsedMs(0, 3_000_000, 10_000_000));
        // NeverStamped counts as elapsed for any span, even 1e9 ms.
        Assert.True(MonotonicGate.HasElapsedMs(MonotonicGate.NeverStamped, 1e9));
        Assert.False(MonotonicGate.HasElapsedMs(MonotonicGate.Now(), 60000));
        Assert.False(MonotonicGate.DeadlinePassed(MonotonicGate.DeadlineAfterMs(60000)));
        // A frequency of 0 throws instead of dividing by zero.
        Assert.Throws<ArgumentOutOfRangeException>(() => MonotonicGate.ElapsedMs(0, 10, 0));
        // An end stamp before the start is clamped to 0 ms.
        Assert.Equal(0d, MonotonicGate.ElapsedMs(20, 10, 10_000_000));
        // A negative span gives a deadline that has already passed.
        Assert.True(MonotonicGate.DeadlinePassed(MonotonicGate.DeadlineAfterMs(-5)));
    }

    [Fact]
    public void ZombieProcessPolicy_KillsOnlyAnotherCopyOfTheSameProgram()
    {
        // Paths are compared after normalising slashes, dot segments and case, and the two process
        // ids must differ.
        Assert.True(ZombieProcessPolicy.ShouldKill(@"C:\App\q.exe", "c:/app/./x/../Q.EXE", 10, 20));
        Assert.False(ZombieProcessPolicy.ShouldKill(@"C:\App\q.exe", @"C:\Other\q.exe", 10, 20));
        Assert.False(ZombieProcessPolicy.ShouldKill(@"C:\App\q.exe", @"C:\App\q.exe", 10, 10));
        Assert.False(ZombieProcessPolicy.ShouldKill(@"C:\App\q.exe", null, 10, 20));
        // A path that climbs above the drive root is refused even when both sides match.
        Assert.False(ZombieProcessPolicy.ShouldKill(@"C:\..\q.exe", @"C:\..\q.exe", 10, 20));
    }

    [Fact]
    public void ReentrancyGuard_BlocksReentry()
    {
        // TryEnter succeeds only while the guard is free, and IsBusy reports it as taken.
        var guard = new ReentrancyGuard();
        Assert.True(guard.TryEnter());
        Assert.True(guard.IsBusy);
        Assert.False(guard.TryEnter());
        guard.Exit();
        Assert.True(guard.TryEnter());
        guard.Exit();
        // A second Exit without a matching TryEnter does not throw and leaves the guard free.
        guard.Exit();
        Assert.False(guard.IsBusy);
    }
}
