/*
 * Exercises the mobile, navigation and update policies as pure functions. Each fact passes literal
 * inputs and compares exact outputs, including the fallbacks for null, blank, negative,
 * out-of-range or unknown input. Input() builds a new UpdaterScriptInput on every call, so a fact
 * can change one field without affecting the other builds in the same fact.
 * UpdaterPreflight_ProbesTheProgramFolder is the only fact that touches the disk; it creates its
 * own temporary folder and then deletes it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using QuateFen.Domain.Mobile;
using QuateFen.Domain.Navigation;
using QuateFen.Domain.Updates;
using Xunit;

public sealed class MobileTests
{
    [Fact]
    public void CartLineIds_BuildAutomationIds()
    {
        // An automation id is the prefix followed by "Cart" and the suffix, so "Purch" with Qty
        // gives "PurchCartQtyEntry".
        Assert.Equal("PurchCartQtyEntry", CartLineIds.For("Purch", CartLineIds.Qty));
        Assert.Contains("Purch", CartLineIds.Prefixes);
        Assert.Contains(CartLineIds.Qty, CartLineIds.Suffixes);
        // A null prefix adds nothing, which leaves the bare "CartQtyEntry".
        Assert.Equal("CartQtyEntry", CartLineIds.For(null, CartLineIds.Qty));
    }

    [Fact]
    public void CompactEntryAndImePan_SizeTheField()
    {
        Assert.True(CompactEntryPolicy.IsCompact(46, true));
        // A negative size is never treated as compact, even with the flag set to true.
        Assert.False(CompactEntryPolicy.IsCompact(-1, true));
        // A negative shift pans the field upward. The expected -150 is pinned for these five
        // inputs.
        Assert.Equal(-150f, ImePanPolicy.Shift(600, 40, 800, 300, 10));
        // When the fourth argument is 0, no pan is applied.
        Assert.Equal(0f, ImePanPolicy.Shift(600, 40, 800, 0, 10));
    }

    [Fact]
    public void MobileThemePolicy_ResolvesTheThemeChoice()
    {
        // ResolveMode trims the stored text and ignores case, so " DARK " resolves to Dark.
        Assert.Equal(ThemeMode.Dark, MobileThemePolicy.ResolveMode(" DARK "));
        // ToStored and ResolveMode must round-trip, because the stored string is what ResolveMode
        // reads back later.
        Assert.Equal(ThemeMode.Light, MobileThemePolicy.ResolveMode(MobileThemePolicy.ToStored(ThemeMode.Light)));
        Assert.Equal("system", MobileThemePolicy.ToStored(ThemeMode.System));
        Assert.Equal("🌙 غامق", MobileThemePolicy.ModeLabel(ThemeMode.Dark));
        Assert.Equal("برتقالي", MobileThemePolicy.AccentName("Orange"));
        // Describe joins the mode label, the accent name and the preset label with " · " after the
        // "current" prefix.
        Assert.Equal("الحالي: 🌙 غامق · برتقالي · 🌲 غابة (أخضر)", MobileThemePolicy.Describe(ThemeMode.Dark, "Orange", "forest"));
        // Null and unrecognised input fall back to defaults: the mode becomes System, the accent
        // key becomes "Default" and the preset id becomes "default".
        Assert.Equal(ThemeMode.System, MobileThemePolicy.ResolveMode(null));
        Assert.Equal("Default", MobileThemePolicy.ResolveAccentKey("xyz"));
        Assert.Equal("default", MobileThemePolicy.ResolvePreset("zzz").Id);
    }

    [Fact]
    public void MobileThemePolicy_FillsEveryColourToken()
    {
        var t = MobileThemePolicy.Tokens(false, "Orange", "sunset");
        // The token count is pinned at 34, so this fails if a token is added to or removed from
        // All without updating the test. Assert.All then checks that every listed key received a
        // value.
        Assert.Equal(34, MobileThemeTokens.All.Length);
        Assert.All(MobileThemeTokens.All, k => Assert.True(t.ContainsKey(k), k));
        Assert.Equal(("#C2410C", "#9A3412", "#CB4700", "#FFFFFF", "#FFEB3B"),
            (t[MobileThemeTokens.Accent], t[MobileThemeTokens.AccentInk], t[MobileThemeTokens.HomeTile], t[MobileThemeTokens.HomeTileText], t[MobileThemeTokens.HomeTileKey]));
        // In dark mode, the unknown accent "x" falls back to the default accent. There, Accent and
        // HomeTile share the same hex value.
        var d = MobileThemePolicy.Tokens(true, "x", "default");
        Assert.Equal(("#3F5FE8", "#B4C4FF", "#3F5FE8"), (d[MobileThemeTokens.Accent], d[MobileThemeTokens.AccentInk], d[MobileThemeTokens.HomeTile]));
    }

    [Fact]
    public void SystemBarsPolicy_PicksBarColours()
    {
        var dark = SystemBarsPolicy.Resolve(true);
        Assert.Equal(("#1565C0", true, "#121212", true), (dark.StatusBarHex, dark.StatusIconsLight, dark.NavBarHex, dark.NavIconsLight));
        // Only the red channel differs between these two calls: 49 counts as the brand status
        // colour and 50 does not, so the match is exact.
        Assert.True(SystemBarsPolicy.IsBrandStatusColor(49, 101, 192));
        Assert.False(SystemBarsPolicy.IsBrandStatusColor(50, 101, 192));
        Assert.Equal((0x12, 0x34, 0x56), SystemBarsPolicy.ToRgb("#123456"));
        // An invalid status hex such as "#abc" is replaced by the brand blue. The valid navigation
        // hex is kept as given.
        var bad = SystemBarsPolicy.Resolve(false, "#abc", "#000000");
        Assert.Equal(("#1565C0", "#000000"), (bad.StatusBarHex, bad.NavBarHex));
        // ToRgb accepts only six hex digits after "#", and a five-digit value throws.
        Assert.Throws<ArgumentException>(() => SystemBarsPolicy.ToRgb("#12345"));
    }

    [Fact]
    public void ServerUrlNormalizer_ComparesServers()
    {
        // Normalize lowercases the scheme and host, drops the default port 443 and drops the whole
        // path.
        Assert.Equal("https://api.example.com", ServerUrlNormalizer.Normalize("HTTPS://Api.Example.com:443/v1/"));
        // SameServer compares the normalized forms, so differences in case and path alone still
        // count as the same server.
        Assert.True(ServerUrlNormalizer.SameServer("https://x.example/api/", "https://X.EXAMPLE/api/v1"));
        Assert.False(ServerUrlNormalizer.SameServer("https://x.example/", "https://y.example/"));
        // A null URL normalizes to the empty string, not to null.
        Assert.Equal("", ServerUrlNormalizer.Normalize(null));
    }

    [Fact]
    public void SwitchSafetyPolicy_WarnsAboutUnsentWork()
    {
        var statuses = new[] { "pending", " Sent ", "synced", null, "FAILED" };
        // Only "pending" and "FAILED" count as unsent. Comparison is trimmed and case-insensitive,
        // and " Sent ", "synced" and null are not counted.
        Assert.Equal(2, SwitchSafetyPolicy.CountUnsent(statuses));
        var w = SwitchSafetyPolicy.Evaluate(3, "A", "B");
        Assert.Equal((3, true), (w.Unsent, w.NeedsWarning));
        Assert.StartsWith("فيه 3 عملية", w.Message);
        // A negative count is clamped to 0, which means no warning.
        var none = SwitchSafetyPolicy.Evaluate(-5, "A", "B");
        Assert.Equal((0, false), (none.Unsent, none.NeedsWarning));
        Assert.True(SwitchSafetyPolicy.ReadFailed(null));
        // When the read-failed flag is set, the given count of 7 is ignored. The result reports -1
        // unsent and still warns.
        var unknown = SwitchSafetyPolicy.Evaluate(7, "A", "B", true);
        Assert.Equal((-1, true), (unknown.Unsent, unknown.NeedsWarning));
    }

    [Fact]
    public void TenantSlotPolicy_NamesPerTenantFilesAndKeys()
    {
        Assert.Equal("4d156d7bc9c3", TenantSlotPolicy.SlotIdFor("ABC-123"));
        // Surrounding spaces and Arabic-Indic digits are normalized before hashing, so both
        // spellings of the serial map to one slot id.
        Assert.Equal("4d156d7bc9c3", TenantSlotPolicy.SlotIdFor(" ABC-١٢٣ "));
        Assert.Equal("QuateFen_offline_a1b2c3d4e5f6.db3", TenantSlotPolicy.DbFileName("a1b2c3d4e5f6"));
        Assert.Equal("s.a1b2c3d4e5f6.store_id", TenantSlotPolicy.Key("a1b2c3d4e5f6", "store_id"));
        Assert.True(TenantSlotPolicy.IsSameTenant("ABC-123", " ABC-١٢٣ "));
        // Without a slot id, the file name and key fall back to the unprefixed single-tenant
        // forms.
        Assert.Equal("QuateFen_offline.db3", TenantSlotPolicy.DbFileName(null));
        Assert.Equal("store_id", TenantSlotPolicy.Key("", "store_id"));
    }

    [Fact]
    public void TenantSlotRegistry_KeepsTenantTabs()
    {
        var reg = new TenantSlotRegistry();
        var a = reg.AddOrUpdate(new TenantSlot { SlotId = "aaa", Serial = "S-A" });
        var b = reg.AddOrUpdate(new TenantSlot { SlotId = "bbb", Serial = "S-B" });
        // Colours are handed out in order of addition: the first slot gets the first palette
        // colour and the second slot gets the next.
        Assert.Equal(("#1565C0", "#2E7D32"), (a.ColorHex, b.ColorHex));
        reg.Archive("aaa");
        Assert.Equal(new[] { "bbb" }, reg.Visible().Select(s => s.SlotId));
        // Re-adding an archived slot id updates the existing entry and clears Archived; it does
        // not add a second entry. That is why the count stays at 2.
        reg.AddOrUpdate(new TenantSlot { SlotId = "aaa", Serial = "S-A" });
        Assert.Equal(2, reg.Slots.Count);
        Assert.False(reg.Find("aaa").Archived);
        Assert.Equal("bbb", reg.FindBySerial("S-B").SlotId);
        Assert.Equal(2, TenantSlotRegistry.FromJson(reg.ToJson()).Slots.Count);
        // Malformed JSON yields an empty registry instead of throwing.
        Assert.Empty(TenantSlotRegistry.FromJson("{not json").Slots);
        Assert.Throws<ArgumentNullException>(() => reg.AddOrUpdate(null));
    }

    [Fact]
    public void TileFlow_PlacesTilesInTwoColumns()
    {
        // The expected slots read as row, column and span. With 5 tiles in two columns, the last
        // tile (index 4) sits alone on row 2 and spans both columns.
        Assert.Equal(new TileSlot(2, 0, 2), TileFlow.Place(4, 5));
        Assert.Equal(new TileSlot(0, 1, 1), TileFlow.Place(1, 5));
        // Five tiles need three rows: two full rows plus the lone last tile.
        Assert.Equal(3, TileFlow.RowCount(5));
        // An index equal to the count is out of range and returns the first single-width slot.
        Assert.Equal(new TileSlot(0, 0, 1), TileFlow.Place(5, 5));
    }

    [Fact]
    public void AutoInstallPolicy_DecidesWhenToStage()
    {
        var now = new DateTime(2025, 3, 1, 12, 0, 0, DateTimeKind.Utc);
        Assert.Equal(StageDecision.Stage, AutoInstallPolicy.DecideStage(true, "1.2.0", "1.3.0", null, now));
        Assert.Equal(StageDecision.SkipFlagOff, AutoInstallPolicy.DecideStage(false, "1.2.0", "1.3.0", null, now));
        var once = AutoInstallPolicy.AfterStageFailure(null, "1.3.0", now);
        // After one stage failure, a retry 20 minutes later is too soon. At 30 minutes it is
        // allowed again.
        Assert.Equal(StageDecision.SkipTooSoon, AutoInstallPolicy.DecideStage(true, "1.2.0", "1.3.0", once, now.AddMinutes(20)));
        Assert.Equal(StageDecision.Stage, AutoInstallPolicy.DecideStage(true, "1.2.0", "1.3.0", once, now.AddMinutes(30)));
        // Three recorded failures for the same version stop staging, even a day later.
        var thrice = AutoInstallPolicy.AfterStageFailure(AutoInstallPolicy.AfterStageFailure(once, "1.3.0", now), "1.3.0", now);
        Assert.Equal(StageDecision.SkipTooManyFailures, AutoInstallPolicy.DecideStage(true, "1.2.0", "1.3.0", thrice, now.AddDays(1)));
        // A blank current version is reported as not newer instead of being staged.
        Assert.Equal(StageDecision.SkipNotNewer, AutoInstallPolicy.DecideStage(true, " ", "1.3.0", null, now));
    }

    [Fact]
    public void AutoInstallPolicy_DecidesWhenToApply()
    {
        var now = new DateTime(2025, 3, 1, 12, 0, 0, DateTimeKind.Utc);
        var st = new AutoInstallState { Version = "1.3.0", ExeMd5 = "abc", AppDir = "C:/App/" };
        // The stored AppDir "C:/App/" matches "c:\\app", so the directory check ignores case,
        // slash direction and a trailing slash.
        Assert.Equal(ApplyDecision.Apply, AutoInstallPolicy.DecideApply(st, "1.2.0", "c:\\app"));
        // Two BeginApply calls use up the attempts, so the next DecideApply gives up.
        var tried = AutoInstallPolicy.BeginApply(AutoInstallPolicy.BeginApply(st));
        Assert.Equal(ApplyDecision.GiveUp, AutoInstallPolicy.DecideApply(tried, "1.2.0", "c:\\app"));
        // AfterGiveUp blocks the version, and DecideStage then refuses to stage it again.
        var blocked = AutoInstallPolicy.AfterGiveUp(tried);
        Assert.Equal(StageDecision.SkipBlocked, AutoInstallPolicy.DecideStage(true, "1.2.0", "1.3.0", blocked, now));
        // If the installed version already equals the staged one, the staged state is stale.
        Assert.Equal(ApplyDecision.Stale, AutoInstallPolicy.DecideApply(st, "1.3.0", "c:\\app"));
        Assert.Equal(ApplyDecision.NoStaged, AutoInstallPolicy.DecideApply(null, "1.2.0", "c:\\app"));
        Assert.Equal(ApplyDecision.WrongInstall, AutoInstallPolicy.DecideApply(st, "1.2.0", "d:\\app"));
    }

    [Fact]
    public void AutoInstallPolicy_ChecksTheEnvironment()
    {
        var env = new Dictionary<string, string> { { "MATRIX_DB_DIR", "x" } };
        Func<string, string> get = k => env.TryGetValue(k, out var v) ? v : null;
        // Setting MATRIX_DB_DIR on its own disallows auto-install. MATRIX_AUTOINSTALL_TEST lifts
        // that block.
        Assert.False(AutoInstallPolicy.EnvironmentAllows(get));
        env["MATRIX_AUTOINSTALL_TEST"] = "1";
        Assert.True(AutoInstallPolicy.IsTestOverride(get));
        Assert.True(AutoInstallPolicy.EnvironmentAllows(get));
        long mib = 1024 * 1024;
        // The room check is inclusive at 400 MiB free for a 50 MiB package, and a single byte less
        // fails.
        Assert.True(AutoInstallPolicy.HasDiskRoom(50 * mib, 400 * mib));
        Assert.False(AutoInstallPolicy.HasDiskRoom(50 * mib, 400 * mib - 1));
        // A null environment getter allows auto-install.
        Assert.True(AutoInstallPolicy.EnvironmentAllows(null));
        // A free-space value of -1 always fails the room check.
        Assert.False(AutoInstallPolicy.HasDiskRoom(50 * mib, -1));
    }

    [Fact]
    public void AutoInstallPolicy_SavesAndLoadsTheState()
    {
        var st = new AutoInstallState { Version = "1.3.0", ExeMd5 = "abc", ZipMd5 = "def", SizeBytes = 42, AppDir = "C:/App\n2", ApplyAttempts = 1, BlockedVersion = "1.1", FailedVersion = "1.2", StageFailures = 2, LastStageTryUtc = new DateTime(2025, 3, 1, 12, 0, 0, DateTimeKind.Utc) };
        string text = AutoInstallPolicy.Serialize(st);
        // A leading BOM is ignored. The newline inside AppDir comes back as a space, so one value
        // can never spill onto a second line.
        var back = AutoInstallPolicy.Parse("\uFEFF" + text);
        Assert.Equal(("1.3.0", "abc", "def", 42L, "C:/App 2", 1, "1.1", "1.2", 2, st.LastStageTryUtc),
            (back.Version, back.ExeMd5, back.ZipMd5, back.SizeBytes, back.AppDir, back.ApplyAttempts, back.BlockedVersion, back.FailedVersion, back.StageFailures, back.LastStageTryUtc));
        var junk = AutoInstallPolicy.Parse("ApplyAttempts=abc\nStageFailures=-3\nnoequals\nVersion=2.0");
        // A non-numeric count becomes 0 and a negative count is clamped to 0. A line without "="
        // is skipped, and later valid keys are still read.
        Assert.Equal((0, 0, "2.0"), (junk.ApplyAttempts, junk.StageFailures, junk.Version));
        // Parsing null returns an empty state object, not null.
        Assert.Null(AutoInstallPolicy.Parse(null).Version);
    }

    [Fact]
    public void UpdateChannelPolicy_ComparesVersions()
    {
        // Versions are compared by number, not as text: "1.10.0" is newer than "1.9.5".
        Assert.True(UpdateChannelPolicy.HasUpdate("1.10.0", "1.9.5"));
        // A missing trailing component counts as zero, so "1.2" equals "1.2.0".
        Assert.False(UpdateChannelPolicy.HasUpdate("1.2", "1.2.0"));
        Assert.True(UpdateChannelPolicy.HasUpdate("2024-05-01", "2024-04-30b"));
        Assert.True(UpdateChannelPolicy.IsSemver("1.2.3"));
        Assert.True(UpdateChannelPolicy.IsDateTag("2024-05-01"));
        Assert.True(UpdateChannelPolicy.HasUpdate("", "1.0"));
    }

    [Fact]
    public void UpdateChannelPolicy_NotifiesOncePerDayAndVersion()
    {
        string stamp = UpdateChannelPolicy.BuildStamp("2024-05-01", "1.3.0");
        // The stamp is the day and the version joined by "|". A notification repeats only when
        // either part changes.
        Assert.Equal("2024-05-01|1.3.0", stamp);
        Assert.False(UpdateChannelPolicy.ShouldNotify(stamp, "2024-05-01", "1.3.0"));
        Assert.True(UpdateChannelPolicy.ShouldNotify(stamp, "2024-05-01", "1.4.0"));
        Assert.True(UpdateChannelPolicy.ShouldNotify(stamp, "2024-05-02", "1.3.0"));
        // A null stamp means nothing has been shown yet, so a notification is due.
        Assert.True(UpdateChannelPolicy.ShouldNotify(null, "2024-05-01", "1.3.0"));
    }

    [Fact]
    public void UpdateChannelPolicy_ChecksManifestRolloutAndRetry()
    {
        // The URL is trimmed before the https check, and the checksum must be exactly 32
        // characters long.
        Assert.True(UpdateChannelPolicy.IsActionableManifest("1.3.0", " https://x/y.zip", new string('a', 32)));
        Assert.False(UpdateChannelPolicy.IsActionableManifest("1.3.0", "http://x/y.zip", new string('a', 32)));
        Assert.False(UpdateChannelPolicy.IsActionableManifest("1.3.0", "https://x/y.zip", new string('a', 31)));
        // Below 100 percent the rollout gates, and at 100 it does not.
        Assert.True(UpdateChannelPolicy.IsRolloutGated(0, 99.9));
        Assert.False(UpdateChannelPolicy.IsRolloutGated(0, 100));
        // With a first argument of 2 and no percentage, the rollout gates.
        Assert.True(UpdateChannelPolicy.IsRolloutGated(2, null));
        // A NaN percentage does not gate.
        Assert.False(UpdateChannelPolicy.IsRolloutGated(0, double.NaN));
        // The retry delay grows with the attempt number: 1 minute for 0, 5 minutes for 2, and a
        // 60-minute cap reached by 9.
        Assert.Equal(TimeSpan.FromMinutes(5), UpdateChannelPolicy.NextRetryDelay(2));
        Assert.Equal(TimeSpan.FromMinutes(60), UpdateChannelPolicy.NextRetryDelay(9));
        Assert.Equal(TimeSpan.FromHours(6), UpdateChannelPolicy.RecheckInterval);
        Assert.Equal(TimeSpan.FromMinutes(1), UpdateChannelPolicy.NextRetryDelay(0));
    }

    private static UpdaterScriptInput Input()
    {
        // AppDir is a bare drive and SourceDir ends in a backslash, so the build has to normalize
        // both paths.
        return new UpdaterScriptInput { ProcessId = 1234, AppDir = "C:", SourceDir = @"C:\Upd\x\", TempFolder = @"C:\Tmp", ZipPath = @"C:\Tmp\u.zip", ExePath = @"C:\QuateFen.exe", LogPath = @"C:\Tmp\u.log", ResultPath = @"C:\Tmp\u.res", Version = "1.3.0" };
    }

    [Fact]
    public void UpdaterScriptBuilder_BuildsTheScript()
    {
        var env = UpdaterScriptBuilder.BuildEnvironment(Input());
        // As pinned here, the bare drive and the trailing-backslash source are rewritten before
        // they go into the environment.
        Assert.Equal((@"C:\\", @"C:\Upd\x"), (env["MXUPD_APP"], env["MXUPD_SRC"]));
        string script = UpdaterScriptBuilder.Build(Input());
        // The script must survive a strict ASCII round trip unchanged, so any non-ASCII character
        // fails this check.
        Assert.Equal(script, UpdaterScriptBuilder.StrictAscii.GetString(UpdaterScriptBuilder.StrictAscii.GetBytes(script)));
        // Splitting on CRLF gives 62 pieces. Because the script ends with CRLF, the last piece is
        // empty.
        Assert.Equal(62, script.Split("\r\n").Length);
        Assert.EndsWith("\r\n", script);
        // Every line break must be CRLF; a lone LF fails.
        Assert.DoesNotContain("\n", script.Replace("\r\n", ""));
        Assert.Contains("echo OK 1.3.0", script);
        // A batch percent sign is doubled so that it is not expanded.
        Assert.Equal("50%%", UpdaterScriptBuilder.EscapeBatch("50%"));
        var unsafeVersion = Input();
        unsafeVersion.Version = "1.3.0 ; del";
        // A version containing characters such as spaces or ";" is replaced by "unknown" in the
        // success line.
        Assert.Contains("echo OK unknown", UpdaterScriptBuilder.Build(unsafeVersion));

        var noPid = Input();
        noPid.ProcessId = 0;
        // A process id of 0 is rejected. A missing SourceDir is reported with the field name in
        // the message.
        Assert.Throws<ArgumentException>(() => UpdaterScriptBuilder.Build(noPid));
        var noSource = Input();
        noSource.SourceDir = null;
        Assert.Contains("حقل مطلوب: SourceDir", Assert.Throws<ArgumentException>(() => UpdaterScriptBuilder.Build(noSource)).Message);
    }

    [Fact]
    public void UpdaterScriptBuilder_ReadsTheResult()
    {
        // The BOM and leading blank lines are skipped before the OK line is read.
        var ok = UpdaterScriptBuilder.ParseResult("\uFEFF\r\nOK 1.3.0");
        Assert.Equal((true, "1.3.0", 0), (ok.Ok, ok.Version, ok.Code));
        var fail = UpdaterScriptBuilder.ParseResult("FAIL 97");
        Assert.Equal((false, 97), (fail.Ok, fail.Code));
        Assert.Contains("البرنامج كان لسه شغّال", UpdaterScriptBuilder.DescribeFailure(fail));
        Assert.True(UpdaterScriptBuilder.IsCopySuccess(7));
        // Copy exit codes up to 7 count as success, and 8 does not.
        Assert.False(UpdaterScriptBuilder.IsCopySuccess(8));
        // A first word that is not exactly OK or FAIL gives null.
        Assert.Null(UpdaterScriptBuilder.ParseResult("OKAY"));
        // A null result is described with "?" where the error code would go.
        Assert.Contains("كود الخطأ ?", UpdaterScriptBuilder.DescribeFailure(null));
    }

    [Fact]
    public void UpdaterPreflight_ProbesTheProgramFolder()
    {
        string dir = Directory.CreateTempSubdirectory("preflight-").FullName;
        try
        {
            // ProbeWritable returns null when the folder is writable and leaves no probe file
            // behind.
            Assert.Null(UpdaterPreflight.ProbeWritable(dir));
            Assert.Empty(Directory.GetFiles(dir));
        }
        finally { Directory.Delete(dir, true); }
        Assert.Equal("مسار مجلد البرنامج فاضي.", UpdaterPreflight.ProbeWritable(" "));
        // The folder was already deleted in the finally block, so this checks the missing-folder
        // message, which includes the path.
        Assert.Equal("مجلد البرنامج مش موجود: " + dir, UpdaterPreflight.ProbeWritable(dir));
    }

    [Fact]
    public void MobileModuleMap_ListsHowModulesAppear()
    {
        // Surfaces is a flags value: "checks" appears both as a screen and as a payment method.
        Assert.Equal(MobileSurface.Screen | MobileSurface.PayMethod, MobileModuleMap.Surfaces["checks"]);
        Assert.Equal(MobileSurface.PayMethod, MobileModuleMap.Surfaces["ewallets"]);
        Assert.False(MobileModuleMap.Surfaces.TryGetValue("nothing", out _));
    }

    [Fact]
    public void PayMethodPolicy_GatesPaymentMethods()
    {
        // If the chosen method's module is disabled, the fallback is "cash".
        Assert.Equal("cash", PayMethodPolicy.FallbackMethod("vodafone", m => false));
        // ModuleFor trims and ignores case, and maps "bank" to the "banks" module.
        Assert.Equal("banks", PayMethodPolicy.ModuleFor(" Bank "));
        Assert.False(PayMethodPolicy.Allowed("bank", m => false));
        // A null module predicate allows every method. Cash stays allowed even when all modules
        // are off.
        Assert.True(PayMethodPolicy.Allowed("bank", null));
        Assert.True(PayMethodPolicy.Allowed("cash", m => false));
    }

    [Fact]
    public void MobileScreenTable_ShowsScreensAndGroups()
    {
        var sales = MobileScreenTable.Find("SalesInvoicesPage");
        Func<string, bool> onlyRep = p => p == "Perm_billMand";
        // A user who holds only the rep permission sees the sales invoices page only while the
        // "reps" module is enabled.
        Assert.False(MobileScreenTable.IsVisible(sales, onlyRep, false, m => m != "reps"));
        Assert.True(MobileScreenTable.IsVisible(sales, onlyRep, false, m => true));
        Assert.False(MobileScreenTable.PermissionModuleAllowed("Perm_billMand", m => m != "reps"));
        // The "System" group stays visible with no permissions at all, while "Reports" does not.
        Assert.True(MobileScreenTable.IsGroupVisible("System", _ => false, false, null));
        Assert.False(MobileScreenTable.IsGroupVisible("Reports", _ => false, false, null));
        Assert.Null(MobileScreenTable.Find(null));
        Assert.False(MobileScreenTable.IsVisible(null, _ => true, true, null));
    }

    [Fact]
    public void MobileScreenTable_FindsTheBlockingModule()
    {
        // Leading slashes, parent route segments and the query string are stripped before the page
        // name is looked up.
        Assert.Equal("checks", MobileScreenTable.BlockedModuleForRoute("//Sales/CustomerChequesPage?id=3", m => m != "checks"));
        Assert.Equal("returns", MobileScreenTable.BlockedModuleForRoute("PurchaseReturnPage", m => m != "returns"));
        // Without a module predicate, no module is reported as blocking. Blank and unknown routes
        // give null as well.
        Assert.Null(MobileScreenTable.BlockedModuleForRoute("PurchaseReturnPage", null));
        Assert.Null(MobileScreenTable.BlockedModuleForRoute(" ", m => false));
        Assert.Null(MobileScreenTable.BlockedModuleForRoute("NoSuchPage", m => false));
    }

    [Fact]
    public void ShellNavShowPolicy_ConfirmsNavigation()
    {
        // TargetRoot takes the first segment of an absolute "//" route and ignores the rest and
        // the query.
        Assert.Equal("Home", ShellNavShowPolicy.TargetRoot("//Home/Detail?x=1"));
        // A trailing slash in the current location still matches the target root.
        Assert.True(ShellNavShowPolicy.LocationShows("//Tabs/Home/", "Home"));
        // Ok needs both flags true. With only the second flag true the verdict is report-only, and
        // with neither flag and 1 attempt it is give-up.
        Assert.Equal(NavShowVerdict.Ok, ShellNavShowPolicy.Decide(true, true, 0));
        Assert.Equal(NavShowVerdict.ReportOnly, ShellNavShowPolicy.Decide(false, true, 0));
        Assert.Equal(NavShowVerdict.GiveUp, ShellNavShowPolicy.Decide(false, false, 1));
        // A route without the leading "//" has no target root.
        Assert.Null(ShellNavShowPolicy.TargetRoot("Home"));
        // A null location is printed as "-" in the diagnostic line.
        Assert.Contains("location=-", ShellNavShowPolicy.Diagnostic("//Home", null, null, true, true, 400, 1, 0));
    }
}
