/*
 * Covers the printing, backup, database-safety and diagnostics policies by building inputs in code
 * and comparing exact strings, numbers and verdicts. The print facts build a model through
 * PrintDocumentBuilder and then read its captions, cells and totals, so the language passed to the
 * builder decides every label checked afterwards. The storage facts check retention plans, restore
 * and plausibility verdicts, and the refusals for shrunk, empty or foreign data. The helpers D and
 * Sale are shared, and Sale returns a new input on every call, so a fact may change it freely.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using QuateFen.Domain.Data;
using QuateFen.Domain.Diagnostics;
using QuateFen.Domain.Printing;
using Xunit;

public sealed class PrintingTests
{
    /// <summary>
    /// Builds a date with unspecified kind and midnight time.
    /// </summary>
    private static DateTime D(int y, int m, int d) { return new DateTime(y, m, d); }

    private static SaleDocInput Sale()
    {
        // The worked numbers used below are a net of 80, 50 paid and a previous wallet of 100.
        var d = new SaleDocInput { Number = 15, Time = D(2025, 3, 1), WalletBefore = 100m, Net = 80m, Paid = 50m };
        d.Lines.Add(new PrintLineInput { Code = "A1", Name = "Tea", Qty = 2m, Price = 40m, Total = 80m });
        // A zero-priced sub line, used to check that sub lines print with blank price and total
        // cells.
        d.Lines.Add(new PrintLineInput { Name = "gift", Qty = 1m, Price = 0m, Total = 0m, IsSubLine = true });
        return d;
    }

    [Fact]
    public void PrintDocumentBuilder_BuildsASaleInvoice()
    {
        var m = PrintDocumentBuilder.Sale(Sale(), ReceiptLanguage.English);
        Assert.Equal(("Cash Sales Invoice", "15", "15"), (m.Title, m.Number, m.BarcodeText));
        // Total Qty is 2, the main line only; the sub line's quantity of 1 is left out.
        Assert.Equal(new[] { ("Total Qty", "2"), ("Subtotal", "80.00"), ("Net Due", "80.00") }, m.Totals.Select(t => (t.Label, t.Value)));
        Assert.Equal(ReceiptField.TotalQty, m.Totals[0].Field);
        Assert.True(m.Totals[2].Emphasis);
        // Remaining is 80 - 50 = 30. The current balance is the previous 100 minus the 30 still
        // owed, which gives 70, and both balances sit on the Cr side.
        Assert.Equal(("50.00", "30.00", "100.00", "Cr", "70.00", "Cr", true), (m.Paid, m.Remaining, m.PreviousBalance, m.PreviousBalanceSide, m.CurrentBalance, m.CurrentBalanceSide, m.ShowBalanceBox));
        Assert.Equal(("", ""), (m.Lines[1].Price, m.Lines[1].Total));
        Assert.Equal(("40.00", "80.00"), (m.Lines[0].Price, m.Lines[0].Total));

        // With no language argument, Arabic labels are used.
        var arabic = PrintDocumentBuilder.Sale(Sale());
        Assert.Equal(PrintLabels.Arabic(PrintLabel.SaleCash), arabic.Title);
        Assert.Equal(PrintLabels.Arabic(PrintLabel.Subtotal), arabic.Totals[1].Label);

        var blank = Sale();
        // A customer code of "0" counts as no code and the field is dropped. Other codes are
        // trimmed.
        blank.CustomerCode = "0";
        Assert.DoesNotContain(PrintDocumentBuilder.Sale(blank, ReceiptLanguage.English).Fields, f => f.Field == ReceiptField.CustomerCode);
        blank.CustomerCode = " C7 ";
        Assert.Equal("C7", PrintDocumentBuilder.Sale(blank, ReceiptLanguage.English).Fields.Single(f => f.Field == ReceiptField.CustomerCode).Value);

        var cheque = PrintDocumentBuilder.Sale(new SaleDocInput { IsCheck = true, Net = 70m, Paid = 70m }, ReceiptLanguage.English);
        // A cheque sale always shows the balance box. A cash sale that is fully paid and has no
        // wallet amounts does not.
        Assert.Equal(("Cheque Sales Invoice", true), (cheque.Title, cheque.ShowBalanceBox));
        Assert.False(PrintDocumentBuilder.Sale(new SaleDocInput { Net = 70m, Paid = 70m }, ReceiptLanguage.English).ShowBalanceBox);
    }

    [Fact]
    public void PrintDocumentBuilder_BuildsASalesReturn()
    {
        var d = new SaleDocInput { Number = 3, Net = 50m, Paid = 30m };
        d.Lines.Add(new PrintLineInput { Name = "Tea", Qty = 1m, Price = 50m, Total = 50m });
        var m = PrintDocumentBuilder.SaleReturn(d, ReceiptLanguage.English);
        // On Account is the net return minus the refund: 50 - 30 = 20.
        Assert.Equal(new[] { ("Return Total", "50.00"), ("Net Return", "50.00"), ("Refunded", "30.00"), ("On Account", "20.00") }, m.Totals.Select(t => (t.Label, t.Value)));
        Assert.True(m.Totals[1].Emphasis);
        Assert.Equal(PrintTotalKey.Summary, m.Totals[3].Key);
        Assert.False(m.ShowBalanceBox);
        d.Paid = 50m;
        // Once the refund equals the net return, the On Account row is dropped, leaving three
        // totals.
        Assert.Equal(3, PrintDocumentBuilder.SaleReturn(d, ReceiptLanguage.English).Totals.Count);
    }

    [Fact]
    public void PrintDocumentBuilder_BuildsAPurchaseInvoice()
    {
        var d = new PurchaseDocInput { IsCash = false, SupplierCode = "0", DiscountAmount = 5m, Net = 95m, Paid = 40m, OldBalance = -10m, NowBalance = -65m };
        d.Lines.Add(new PrintLineInput { Name = "Rice", Qty = 4m, Price = 25m, Total = 100m });
        var m = PrintDocumentBuilder.Purchase(d, ReceiptLanguage.English);
        Assert.Equal(("Credit Purchase Invoice", "Supplier:"), (m.Title, m.PartyLabel));
        // Unlike the sale's customer code, a supplier code of "0" is still printed. Only a blank
        // code is hidden.
        Assert.Contains(m.Fields, f => f.Label == "Supplier Code:" && f.Value == "0");
        Assert.Equal(new[] { (PrintTotalKey.TotalQty, "4"), (PrintTotalKey.Subtotal, "100.00"), (PrintTotalKey.Discount, "5.00"), (PrintTotalKey.Net, "95.00") }, m.Totals.Select(t => (t.Key, t.Value)));
        // Remaining is 95 - 40 = 55. Negative balances print with their sign and an empty side
        // marker.
        Assert.Equal(("40.00", "55.00", "-10.00", "", "-65.00", "", true), (m.Paid, m.Remaining, m.PreviousBalance, m.PreviousBalanceSide, m.CurrentBalance, m.CurrentBalanceSide, m.ShowBalanceBox));
        d.SupplierCode = "  ";
        Assert.DoesNotContain(PrintDocumentBuilder.Purchase(d, ReceiptLanguage.English).Fields, f => f.Label == "Supplier Code:");
    }

    [Fact]
    public void PrintDocumentBuilder_BuildsAStockTransfer()
    {
        var d = new TransferDocInput { FromStore = "Main", ToStore = null, User = "u" };
        d.Lines.Add(new PrintLineInput { Name = "A", Qty = 2.5m });
        d.Lines.Add(new PrintLineInput { Name = "B", Qty = 1m });
        d.Lines.Add(new PrintLineInput { Name = "b1", Qty = 3m, IsSubLine = true });
        var m = PrintDocumentBuilder.Transfer(d, ReceiptLanguage.English);
        // A null destination store prints as an empty value.
        Assert.Equal(new[] { ("From Store", "Main"), ("To Store", ""), ("User", "u") }, m.Fields.Select(f => (f.Label.TrimEnd(':'), f.Value)).Take(3));
        // The first total counts the top-level lines, A and B, which gives 2. The second sums
        // their quantities, 2.5 + 1 = 3.5, and leaves out the sub line's 3.
        Assert.Equal(new[] { "2", "3.5" }, m.Totals.Select(t => t.Value));
        Assert.True(m.Totals[1].Emphasis);
        // A transfer forces these five columns, whatever the receipt options say.
        Assert.Equal(new[] { ReceiptColumn.Index, ReceiptColumn.Code, ReceiptColumn.Name, ReceiptColumn.Unit, ReceiptColumn.Qty }, m.ForcedColumns);
    }

    [Fact]
    public void PrintDocumentBuilder_BuildsTheDayBook()
    {
        var d = new DayBookDocInput { From = D(2025, 1, 1), To = new DateTime(2025, 1, 3, 23, 0, 0) };
        d.Rows.Add(new DayBookRowInput { Type = "Sale", Description = "Bill 5", Amount = 120m });
        d.Summary.Add(("Total", 120m));
        d.SummaryText.Add(("Note", null));
        var m = PrintDocumentBuilder.DayBook(d, ReceiptLanguage.English);
        // The range is printed from the start date to the end date using only the date parts.
        Assert.Equal("2025-01-01 ⇐ 2025-01-03", m.Subtitle);
        // The day book reuses the Unit, Name and Total columns as Type, Description and Amount.
        Assert.Equal(("Type", "Description", "Amount"), (m.Caption(ReceiptColumn.Unit, QtyCaption.Pieces), m.Caption(ReceiptColumn.Name, QtyCaption.Pieces), m.Caption(ReceiptColumn.Total, QtyCaption.Pieces)));
        Assert.Equal(("Sale", "Bill 5", "120.00"), (m.Lines[0].Unit, m.Lines[0].Name, m.Lines[0].Total));
        // A text summary with a null value prints as empty and is emphasized. Numeric summaries
        // print as money and are not emphasized.
        Assert.Equal(new[] { ("Total", "120.00", false), ("Note", "", true) }, m.Totals.Select(t => (t.Label, t.Value, t.Emphasis)));

        var oneDay = new DayBookDocInput { From = D(2025, 1, 1), To = new DateTime(2025, 1, 1, 22, 0, 0) };
        var single = PrintDocumentBuilder.DayBook(oneDay, ReceiptLanguage.English);
        // When both ends fall on the same day, a single date is printed even though the times
        // differ. With no summaries, there are no totals.
        Assert.Equal("2025-01-01", single.Subtitle);
        Assert.Empty(single.Totals);
    }

    [Fact]
    public void PrintDocumentModel_CaptionsAndCellsFollowTheLanguage()
    {
        var en = PrintDocumentBuilder.Sale(Sale(), ReceiptLanguage.English);
        Assert.Equal("Qty", en.Caption(ReceiptColumn.Qty, QtyCaption.Pieces));
        Assert.Equal("Count", en.Caption(ReceiptColumn.Qty, QtyCaption.Count));
        Assert.Equal("العدد", PrintDocumentBuilder.Sale(Sale(), ReceiptLanguage.Arabic).Caption(ReceiptColumn.Qty, QtyCaption.Count));
        // Bilingual captions put the Arabic text first, then a newline, then the English text.
        Assert.Equal("العدد\nCount", PrintDocumentBuilder.Sale(Sale(), ReceiptLanguage.Bilingual).Caption(ReceiptColumn.Qty, QtyCaption.Count));
        Assert.Equal("1", en.Cell(en.Lines[0], ReceiptColumn.Index, 1));
        Assert.Equal("A1", en.Cell(en.Lines[0], ReceiptColumn.Code, 1));
        // The index passed in is printed as given for a main line. A sub line gets blank Index and
        // Code cells.
        Assert.Equal("", en.Cell(en.Lines[1], ReceiptColumn.Index, 2));
        Assert.Equal("", en.Cell(en.Lines[1], ReceiptColumn.Code, 2));
    }

    [Fact]
    public void PrintLabels_TranslateEveryLabel()
    {
        Assert.Equal("الإجمالي الفرعي\nSubtotal", PrintLabels.T(PrintLabel.Subtotal, ReceiptLanguage.Bilingual));
        // Inline joins the two languages with " / " instead of a newline.
        Assert.Equal("الإجمالي الفرعي / Subtotal", PrintLabels.Inline(PrintLabel.Subtotal, ReceiptLanguage.Bilingual));
        Assert.Equal("Page 2 of 5", PrintLabels.Page(2, 5, ReceiptLanguage.English));
        // Every label has an Arabic text that differs from the enum name, so a label added without
        // a translation fails here.
        Assert.All(Enum.GetValues<PrintLabel>(), k => Assert.NotEqual(k.ToString(), PrintLabels.Arabic(k)));
        Assert.Equal("الإجمالي الفرعي", PrintLabels.T(PrintLabel.Subtotal, ReceiptLanguage.Auto));
        // Auto and out-of-range language values both fall back to Arabic.
        Assert.Equal("الإجمالي الفرعي", PrintLabels.T(PrintLabel.Subtotal, (ReceiptLanguage)9));
    }

    [Fact]
    public void Numbers_AreFormattedForPrint()
    {
        Assert.Equal(("12.50", "-3.00"), (PrintDocumentBuilder.Money(12.5m), PrintDocumentBuilder.Money(-3m)));
        // Quantities are rounded to three decimals with the midpoint going away from zero, so
        // 1.2345 gives 1.235, and trailing zeros are trimmed, so 2.500 gives 2.5.
        Assert.Equal(("1.235", "2.5"), (PrintDocumentBuilder.Qty(1.2345m), PrintDocumentBuilder.Qty(2.500m)));
        Assert.Equal(("124", "-5"), (ReceiptNumbers.HideZeroDecimals("124.00"), ReceiptNumbers.HideZeroDecimals("-5.00")));
        Assert.Null(ReceiptNumbers.HideZeroDecimals(null));
        // Only a plain ".00" ending is removed. "-.00", "124.50" and the grouped "1,234.00" come
        // back unchanged.
        Assert.Equal(new[] { "-.00", "124.50", "1,234.00" }, new[] { "-.00", "124.50", "1,234.00" }.Select(ReceiptNumbers.HideZeroDecimals));
    }

    [Fact]
    public void ReceiptOptions_SaveAndLoad()
    {
        // The default serialization pins every key in order, with the columns listed in their
        // canonical order.
        Assert.Equal("v=1;t=0;fs=100;lw=90;top=0;qc=0;lang=0;add=;hide=;cols=idx,name,unit,qty,price,total", ReceiptOptions.Default().Serialize());
        // The unknown column "bogus" is dropped, and fs=200 is clamped to 140. ct is
        // percent-decoded, so "%3B%20" becomes "; ".
        var o = ReceiptOptions.Parse("v=1;qc=1;hide=logo;cols=qty,idx,bogus;fs=200;t=1;cl=1;ct=Bye%3B%20now");
        Assert.Equal(QtyCaption.Count, o.QtyCaption);
        Assert.False(o.Show(ReceiptField.Logo));
        // The columns come back in canonical order, and Name is present although it was not
        // listed.
        Assert.Equal(new[] { ReceiptColumn.Index, ReceiptColumn.Name, ReceiptColumn.Qty }, o.Columns);
        Assert.Equal((140, ReceiptTemplate.Professional, true, "Bye; now"), (o.FontScalePercent, o.Template, o.ShowClosing, o.ClosingText));
        Assert.Equal(o.Serialize(), o.Clone().Serialize());
        var lang = ReceiptOptions.Parse("lang=2");
        Assert.Equal(ReceiptLanguage.English, lang.Language);
        // The English language value survives a round trip through Serialize and Parse. An
        // out-of-range lang=9 falls back to Auto.
        Assert.Equal(ReceiptLanguage.English, ReceiptOptions.Parse(lang.Serialize()).Language);

        string a4 = ReceiptOptions.DefaultFor(PaperKind.A4).Serialize();
        // The A4 defaults add the customer-code and shipping-VAT fields and include the Code
        // column.
        Assert.Contains("add=custcode,shipvat", a4);
        Assert.Contains("cols=idx,code,name,unit,qty,price,total", a4);
        // Blank or null text yields the defaults for the paper passed in.
        Assert.Equal(a4, ReceiptOptions.Parse(" ", PaperKind.A4).Serialize());
        Assert.Equal(a4, ReceiptOptions.Parse(null, PaperKind.A4).Serialize());
        Assert.Equal(ReceiptLanguage.Auto, ReceiptOptions.Parse("lang=9").Language);
    }

    [Fact]
    public void ReceiptOptions_TogglesFieldsAndColumns()
    {
        var o = ReceiptOptions.Default();
        o.SetColumn(ReceiptColumn.Code, true);
        o.SetColumn(ReceiptColumn.Unit, false);
        // Code is inserted in its canonical place after Index, not appended at the end.
        Assert.Equal(new[] { ReceiptColumn.Index, ReceiptColumn.Code, ReceiptColumn.Name, ReceiptColumn.Qty, ReceiptColumn.Price, ReceiptColumn.Total }, o.Columns);
        Assert.False(o.HasColumn(ReceiptColumn.Unit));
        o.SetShow(ReceiptField.TotalQty, true);
        Assert.True(o.Show(ReceiptField.TotalQty));
        o.SetShow(ReceiptField.Phone, false);
        Assert.False(o.Show(ReceiptField.Phone));
        Assert.True(o.ShowsBarcodeNumber);
        // With the second flag set, Classic is upgraded to Professional.
        Assert.Equal(ReceiptTemplate.Professional, ReceiptOptions.EffectiveTemplate(ReceiptTemplate.Classic, true));

        o.SetColumn(ReceiptColumn.Name, false);
        // Name cannot be switched off, so the column stays after the request to remove it.
        Assert.True(o.HasColumn(ReceiptColumn.Name));
        o.FontScalePercent = 50;
        o.TopOffsetMm = 30;
        o.LogoWidthPercent = 10;
        o.ClosingText = new string('x', 50);
        // Setters clamp their values: the font scale 50 becomes 80, the top offset 30 becomes 25,
        // the logo width 10 becomes 30, and a 50-character closing text is cut to 40.
        Assert.Equal((80, 25, 30, 40), (o.FontScalePercent, o.TopOffsetMm, o.LogoWidthPercent, o.ClosingText.Length));
    }

    [Fact]
    public void PaperSpec_GivesThePaperGeometry()
    {
        var a5 = PaperSpec.For(PaperKind.A5);
        // A5 is 5.83 by 8.27 inches in hundredths. The draw width is 583 - 2 × 30 = 523.
        Assert.Equal((583, 827, 523f, 30f, false), (a5.WidthHundredths, a5.HeightHundredths, a5.DrawWidth, a5.MarginX, a5.IsRoll));
        // A content height of 412.3 gives a roll height of 443.
        Assert.Equal(443, PaperSpec.RollHeight(412.3f));
        // An unknown paper kind falls back to the 80 mm roll, which is 3.15 inches wide with a
        // draw width of 270.
        var roll = PaperSpec.For((PaperKind)42);
        Assert.Equal((PaperKind.Roll80, 315, 270f, true), (roll.Kind, roll.WidthHundredths, roll.DrawWidth, roll.IsRoll));
        // Roll height is clamped between 400 and 20000.
        Assert.Equal((400, 20000), (PaperSpec.RollHeight(100), PaperSpec.RollHeight(50000)));
    }

    [Fact]
    public void ReceiptLayout_PlacesTheColumns()
    {
        var slots = ReceiptLayout.Columns(ReceiptOptions.DefaultColumns, 270, 1);
        // Columns are laid out right to left from the full width, so Index ends at 270 and Total
        // starts at 0. Name takes what remains: 270 - (20 + 35 + 35 + 40 + 44) = 96.
        Assert.Equal(new[] { (ReceiptColumn.Index, 250f, 20f), (ReceiptColumn.Name, 154f, 96f), (ReceiptColumn.Unit, 119f, 35f), (ReceiptColumn.Qty, 84f, 35f), (ReceiptColumn.Price, 44f, 40f), (ReceiptColumn.Total, 0f, 44f) },
            slots.Select(s => (s.Column, (float)Math.Round(s.X), (float)Math.Round(s.Width))));
        Assert.Equal(20f, ReceiptLayout.BaseWidth(ReceiptColumn.Index));
        var forced = ReceiptLayout.Columns(new[] { ReceiptColumn.Qty, ReceiptColumn.Index }, 270, 0, null, true);
        // In this call, layout runs left to right and the columns follow the canonical order
        // regardless of input order. Name is added and fills 270 - 20 - 35 = 215.
        Assert.Equal(new[] { (ReceiptColumn.Index, 0f, 20f), (ReceiptColumn.Name, 20f, 215f), (ReceiptColumn.Qty, 235f, 35f) },
            forced.Select(s => (s.Column, (float)Math.Round(s.X), (float)Math.Round(s.Width))));
    }

    [Fact]
    public void ReceiptLayout_FitsTextScriptsLogosAndPages()
    {
        // FitScale is the available width divided by the text width, 100 / 120 ≈ 0.8333. It has a
        // floor of 0.55, which is why 200 gives 0.55 instead of 0.5.
        Assert.Equal(0.8333f, ReceiptLayout.FitScale(120, 100), 4);
        Assert.Equal(0.55f, ReceiptLayout.FitScale(200, 100));
        Assert.Equal(12f, ReceiptLayout.FontSize(10, 120));
        // A zero text width means no scaling, and a 0 percent font scale leaves the size
        // unchanged.
        Assert.Equal(1f, ReceiptLayout.FitScale(0, 100));
        Assert.Equal(10f, ReceiptLayout.FontSize(10, 0));

        // A single Arabic character marks the whole string as Arabic. Null counts as Latin.
        Assert.Equal(ReceiptScript.Arabic, ReceiptLayout.ScriptOf("Tea شاي"));
        Assert.Equal(ReceiptScript.Latin, ReceiptLayout.ScriptOf("Tea 12"));
        Assert.Equal(ReceiptScript.Latin, ReceiptLayout.ScriptOf(null));

        // The logo width is 60 percent of 50, which is 30, and the height follows the 2:1 aspect
        // ratio to give 15.
        Assert.Equal((30f, 15f), ReceiptLayout.LogoSize(200, 100, 60, 50));
        // Here the width would be 60 percent of 100, which is 60, and the height 120. The cap of
        // 40 then limits the height, and the width shrinks to 20 to keep the ratio.
        Assert.Equal((20f, 40f), ReceiptLayout.LogoSize(100, 200, 60, 100, 40));
        Assert.Equal((0f, 0f), ReceiptLayout.LogoSize(0, 100, 60, 50));
        // A zero fourth argument still yields a small non-zero size that keeps the 2:1 ratio.
        var tiny = ReceiptLayout.LogoSize(200, 100, 60, 0);
        Assert.Equal(0.6f, tiny.W, 3);
        Assert.Equal(0.3f, tiny.H, 3);

        ReceiptInfoCell C(string label, string value, bool wide = false) { return new ReceiptInfoCell { Label = label, Value = value, Wide = wide }; }
        var cells = new[] { C("a", "1"), C("b", " "), C("c", "3", true), C("d", "4"), C("e", "5"), C("f", "6") };
        // Cells with a blank value are dropped. A wide cell gets its own row, and the other cells
        // are packed two to a row.
        Assert.Equal(new[] { "a", "c", "d e", "f" }, ReceiptLayout.PackInfo(cells, false).Select(r => string.Join(" ", r.Select(c => c.Label))));
        // With the second argument true, the wide flag is ignored and every row holds two cells.
        Assert.Equal(new[] { "a c", "d e", "f" }, ReceiptLayout.PackInfo(cells, true).Select(r => string.Join(" ", r.Select(c => c.Label))));
        Assert.Empty(ReceiptLayout.PackInfo(null, false));

        // The first page holds 100 and later pages hold 150. Rows 0 and 1 fit on page one (80),
        // and row 2 moves on because 120 > 100. Row 3 is 200, taller than any page, so it gets a
        // page to itself, and row 4 follows on a new page.
        Assert.Equal(new[] { "0 1", "2", "3", "4" }, ReceiptLayout.Paginate(new[] { 40f, 40f, 40f, 200f, 10f }, 100, 150).Select(p => string.Join(" ", p)));
        // Empty input still yields one empty page.
        Assert.Empty(Assert.Single(ReceiptLayout.Paginate(new float[0], 100, 150)));
    }

    [Fact]
    public void LabelSheetPlanner_PlansSheetsAndCopies()
    {
        var jobs = LabelSheetPlanner.CopyJobs(new[] { 7, 7, 7 }, 3);
        // Three labels with 7 copies each on 3-slot sheets: each label fills two whole sheets of
        // its own (6 copies), and the three leftover copies share one mixed sheet.
        Assert.Equal(new[] { ("0,0,0", 2), ("1,1,1", 2), ("2,2,2", 2), ("0,1,2", 1) }, jobs.Select(j => (string.Join(",", j.Labels), j.Repeat)));
        Assert.Equal(3, LabelSheetPlanner.PageCount(7, 3));
        // Pages lists label indexes, so 2 copies of label 0 and 3 of label 2 make "0,0", "2,2",
        // "2". Label 1, with zero copies, never appears.
        Assert.Equal(new[] { "0,0", "2,2", "2" }, LabelSheetPlanner.Pages(new[] { 2, 0, 3 }, 2).Select(p => string.Join(",", p)));
        Assert.Equal(1, LabelSheetPlanner.NormalizeSlots(0));
        // A slot count of 0 is normalized to 1, so each label takes a page.
        Assert.Equal(5, LabelSheetPlanner.PageCount(5, 0));
        Assert.Empty(LabelSheetPlanner.CopyJobs(null, 3));
        // A job repeats at most 999 times, so 2500 single-slot copies split into 999, 999 and 502.
        Assert.Equal(new[] { 999, 999, 502 }, LabelSheetPlanner.CopyJobs(new[] { 2500 }, 1).Select(j => j.Repeat));
    }

    [Fact]
    public void LabelSheetPlanner_FindsThePrintableArea()
    {
        var box = LabelSheetPlanner.PrintBox(300, 200, double.NaN, 0, 0, 0, 5, -3);
        // A NaN margin is treated as 0, and the remaining inputs produce the box pinned here.
        Assert.Equal((14d, 0d, 277d, 200d), (box.Left, box.Top, box.Width, box.Height));
        Assert.Equal(100d, LabelSheetPlanner.SlotHeight(300, 3));
        // 25.4 mm is one inch, which is 96 device-independent pixels.
        Assert.Equal(96d, LabelSheetPlanner.MmToDip(25.4), 6);
        var narrow = LabelSheetPlanner.PrintBox(300, 200, 10, 20, 100, 50, 200, 0);
        // When the margins leave no room, the width is clamped to 1 instead of going negative.
        Assert.Equal((210d, 20d, 1d, 50d), (narrow.Left, narrow.Top, narrow.Width, narrow.Height));
        // With zero slots, a slot is the whole height.
        Assert.Equal(300d, LabelSheetPlanner.SlotHeight(300, 0));
    }

    [Fact]
    public void BackupRetentionPolicy_DebouncesAutomaticBackups()
    {
        var now = new DateTime(2025, 3, 1, 12, 10, 0);
        Assert.True(BackupRetentionPolicy.ShouldRun(BackupTrigger.Timer, new DateTime(2025, 3, 1, 12, 0, 0), now));
        // Timer backups need at least 10 minutes since the last run: 12:00 to 12:10 passes, while
        // 12:01 to 12:10 (9 minutes) does not.
        Assert.False(BackupRetentionPolicy.ShouldRun(BackupTrigger.Timer, new DateTime(2025, 3, 1, 12, 1, 0), now));
        Assert.True(BackupRetentionPolicy.ShouldRun(BackupTrigger.Timer, null, now));
        // Manual and first-ever runs skip the debounce.
        Assert.True(BackupRetentionPolicy.ShouldRun(BackupTrigger.Manual, now, now));
    }

    [Fact]
    public void BackupRetentionPolicy_PlansTheRotation()
    {
        var entries = Enumerable.Range(0, 35).Select(i => new BackupEntry { Path = "b" + i.ToString("00"), CreatedUtc = new DateTime(2025, 3, 1, 10, 0, 0).AddDays(-i), Bytes = 4096, Bills = 100 - i, HasManifest = true }).ToList();
        var plan = BackupRetentionPolicy.Plan(entries, new DateTime(2025, 3, 1, 12, 0, 0));
        // The entries are 35 daily backups with b00 the newest. The newest 30 plus the oldest,
        // b34, are kept, which is 31, and b30 to b33 are deleted.
        Assert.Equal(new[] { "b30", "b31", "b32", "b33" }, plan.Delete);
        Assert.Equal("نسخ=35 · محفوظة بالقاعدة=31 · محمية (أكبر من الأحدث)=0 · هتتمسح=4", plan.Explain);

        var none = BackupRetentionPolicy.Plan(null, DateTime.UtcNow);
        Assert.Equal("مفيش نسخ احتياطية.", none.Explain);
        Assert.Empty(none.Delete);
        entries[0].Bills = 0;
        var refused = BackupRetentionPolicy.Plan(entries, new DateTime(2025, 3, 1, 12, 0, 0));
        // When the newest backup has 0 bills but older ones have bills, the whole plan is refused
        // and nothing is deleted.
        Assert.True(refused.Refused);
        Assert.Equal("newest backup is empty (0 bills) while older backups have bills", refused.RefusedReason);
        Assert.Empty(refused.Delete);
    }

    [Fact]
    public void BackupLocationPolicy_PlacesBackupsBesideTheProgram()
    {
        // The backup folder goes under the drive root, not under the program's parent folder. A
        // given root replaces the drive root.
        Assert.Equal(@"D:\QuateFen_Backups\QuateFen", BackupLocationPolicy.SiblingBackupDir(@"D:\Apps\QuateFen", null));
        Assert.Equal(@"\\srv\share\bk\QuateFen_Backups\QuateFen", BackupLocationPolicy.SiblingBackupDir(@"D:\QuateFen", @"\\srv\share\bk"));
        // A relative program path, a root equal to the program folder, and a path whose ".."
        // climbs above the root all give null.
        Assert.Null(BackupLocationPolicy.SiblingBackupDir("QuateFen", null));
        Assert.Null(BackupLocationPolicy.SiblingBackupDir(@"D:\QuateFen", @"D:\QuateFen"));
        Assert.Null(BackupLocationPolicy.SiblingBackupDir(@"D:\a\..\..\x", null));
    }

    [Fact]
    public void WorkingCopyPlausibility_RefusesAShrunkCopy()
    {
        var baseline = new DbShape { Readable = true, IntegrityOk = true, Bills = 100, PageCount = 1000 };
        DbShape Cand(long bills, long pages) { return new DbShape { Readable = true, IntegrityOk = true, Bills = bills, PageCount = pages }; }
        // The thresholds are inclusive: at least half the bills (50 of 100) and at least 30
        // percent of the pages (300 of 1000). One less on either fails.
        Assert.Equal(PlausibilityVerdict.Accept, WorkingCopyPlausibility.Compare(Cand(50, 300), baseline));
        Assert.Equal(PlausibilityVerdict.RefuseShrunk, WorkingCopyPlausibility.Compare(Cand(49, 300), baseline));
        Assert.Equal(PlausibilityVerdict.RefuseShrunk, WorkingCopyPlausibility.Compare(Cand(50, 299), baseline));
        Assert.True(WorkingCopyPlausibility.IsRefusal(PlausibilityVerdict.RefuseShrunk));
        // A candidate with zero bills against a non-empty baseline gets its own refusal verdict,
        // distinct from a shrunk copy.
        Assert.Equal(PlausibilityVerdict.RefuseEmptyAgainstNonEmpty, WorkingCopyPlausibility.Compare(Cand(0, 300), baseline));
        Assert.Equal("النسخة الواردة انكمشت أكتر من الحد (فواتير 49 مقابل 100 · صفحات 300 مقابل 1000) — اترفضت.", WorkingCopyPlausibility.Explain(PlausibilityVerdict.RefuseShrunk, Cand(49, 300), baseline));
        Assert.Equal(PlausibilityVerdict.RefuseCorrupt, WorkingCopyPlausibility.Compare(null, baseline));
        // A null candidate is treated as corrupt. Without a baseline, any readable copy is
        // accepted.
        Assert.Equal(PlausibilityVerdict.AcceptNoBaseline, WorkingCopyPlausibility.Compare(Cand(1, 1), null));
    }

    [Fact]
    public void RecoveryScreen_RanksAndPreselectsCandidates()
    {
        var x = new RecoveryCandidate { Path = "x", IntegrityOk = null, Bills = 500, HasRows = true };
        var y = new RecoveryCandidate { Path = "y", IntegrityOk = true, Bills = 0 };
        var z = new RecoveryCandidate { Path = "z", IntegrityOk = false, Bills = 900, HasRows = true };
        var all = new[] { x, y, z };
        // Passed integrity ranks first even with 0 bills, unknown integrity ranks next, and failed
        // integrity ranks last whatever its bill count.
        Assert.Equal(new[] { "y", "x", "z" }, RecoveryCandidateRanker.Rank(all).Select(c => c.Path));
        Assert.Equal("y", RecoveryCandidateRanker.Best(all).Path);
        Assert.Equal("y", RecoveryScreenPolicy.Preselect(all).Path);
        // Starting a new database is offered only when there is no usable candidate, and a
        // failed-integrity candidate alone counts as none.
        Assert.False(RecoveryScreenPolicy.CanStartNew(all));
        Assert.True(RecoveryScreenPolicy.ShouldWarnSmaller(y, all));
        // BestBills returns 500, not z's 900, because the failed-integrity candidate is left out.
        // y's 0 bills against that 500 triggers the smaller warning.
        Assert.Equal(500, RecoveryScreenPolicy.BestBills(all));
        Assert.Empty(RecoveryCandidateRanker.Rank(null));
        Assert.True(RecoveryScreenPolicy.CanStartNew(null));
        Assert.True(RecoveryScreenPolicy.CanStartNew(new[] { z }));
    }

    [Fact]
    public void DbIdentityPolicy_TellsTheStartupSituation()
    {
        // A usable existing database needs the work file to exist, to be larger than 10 bytes and
        // to start with the SQLite header.
        Assert.Equal(DbIdentity.ExistingUsable, DbIdentityPolicy.Decide(new DbIdentityEvidence { WorkExists = true, WorkBytes = 4096, WorkHeaderIsSqlite = true }));
        Assert.Equal(DbIdentity.FreshInstall, DbIdentityPolicy.Decide(new DbIdentityEvidence()));
        var recover = new DbIdentityEvidence { SiblingBackups = 1 };
        // Sibling backups with no work file mean recovery is needed. An empty detail list explains
        // itself with a fixed phrase.
        Assert.Equal(DbIdentity.ExistingNeedsRecovery, DbIdentityPolicy.Decide(recover));
        Assert.Contains("مفيش تفاصيل", DbIdentityPolicy.Explain(recover));
        Assert.Equal("e", Assert.Throws<ArgumentNullException>(() => DbIdentityPolicy.Decide(null)).ParamName);
        // A tiny work file without the header is ambiguous rather than fresh.
        Assert.Equal(DbIdentity.Ambiguous, DbIdentityPolicy.Decide(new DbIdentityEvidence { WorkExists = true, WorkBytes = 10 }));
    }

    [Fact]
    public void DbCreationPolicy_AllowsCreatingOnlyWithoutHistory()
    {
        Assert.True(DbCreationPolicy.MayCreate(new DbIdentityEvidence(), false));
        // A dirty marker blocks creation unless the second argument is true. An existing work file
        // or null evidence blocks it regardless.
        Assert.False(DbCreationPolicy.MayCreate(new DbIdentityEvidence { DirtyMarkerExists = true }, false));
        Assert.True(DbCreationPolicy.MayCreate(new DbIdentityEvidence { DirtyMarkerExists = true }, true));
        Assert.False(DbCreationPolicy.MayCreate(null, true));
        Assert.False(DbCreationPolicy.MayCreate(new DbIdentityEvidence { WorkExists = true }, true));
    }

    [Fact]
    public void EncGenerationPolicy_PlansTheRotation()
    {
        var existing = new Dictionary<int, long> { { 0, 100 }, { 1, 90 }, { 7, 500 } };
        var plan = EncGenerationPolicy.Plan("C:/db.enc", existing, 120, 150, new DateTime(2025, 3, 1, 12, 0, 5));
        // Existing generations 0, 1 and 7 produce three steps: generation 7 is pinned under a
        // timestamped name, 1 is renamed to 2 and 0 to 1, with the time written as
        // yyyyMMdd-HHmmss.
        Assert.Equal(new[] { "Pin C:/db.enc.bak.7 -> C:/db.enc.bak.pin.20250301-120005", "Rename C:/db.enc.bak.1 -> C:/db.enc.bak.2", "Rename C:/db.enc.bak -> C:/db.enc.bak.1" },
            plan.Steps.Select(s => s.ToString()));
        // A current size of 120 does not exceed the best size of 150, so the best copy stays. With
        // 200 it is replaced.
        Assert.False(plan.ReplaceBest);
        // Generation 0 is the plain ".bak" file, and later generations append their number.
        Assert.Equal("x.bak", EncGenerationPolicy.GenerationPath("x", 0));
        Assert.Equal("x.bak.3", EncGenerationPolicy.GenerationPath("x", 3));
        Assert.Equal("x.best", EncGenerationPolicy.BestPath("x"));
        Assert.True(EncGenerationPolicy.Plan("x", null, 200, 150, DateTime.UtcNow).ReplaceBest);
        Assert.Equal("encPath", Assert.Throws<ArgumentNullException>(() => EncGenerationPolicy.Plan("", existing, 1, 1, DateTime.UtcNow)).ParamName);
        // A size of -1 with no best size and no generations plans nothing.
        var nothing = EncGenerationPolicy.Plan("x", null, -1, null, DateTime.UtcNow);
        Assert.Empty(nothing.Steps);
        Assert.False(nothing.ReplaceBest);
    }

    [Fact]
    public void FullPushGuardPolicy_RefusesAShrunkPush()
    {
        // 9 local rows is less than half of the server's 100, so the full push is refused.
        Assert.Equal(FullPushVerdict.RefuseLocalMuchSmaller, FullPushGuardPolicy.Decide(9, 100, true));
        Assert.True(FullPushGuardPolicy.IsRefused(FullPushVerdict.RefuseLocalMuchSmaller));
        Assert.Equal("full push of products refused: local 9 rows is less than half of the server 100", FullPushGuardPolicy.Explain(FullPushVerdict.RefuseLocalMuchSmaller, "products", 9, 100));
        // An unknown server count allows the push, and an empty server is allowed under its own
        // verdict. An empty local copy against server data is refused separately.
        Assert.Equal(FullPushVerdict.Allow, FullPushGuardPolicy.Decide(9, null, true));
        Assert.Equal(FullPushVerdict.AllowServerEmpty, FullPushGuardPolicy.Decide(9, 0, true));
        Assert.Equal(FullPushVerdict.RefuseLocalEmptyServerHasData, FullPushGuardPolicy.Decide(0, 5, true));
    }

    [Fact]
    public void RestorePolicy_ChecksTheRestoreFile()
    {
        RestoreFacts Facts(long bills, string serial) { return new RestoreFacts { Exists = true, Bytes = 4096, HeaderIsSqlite = true, Readable = true, IntegrityOk = true, Bills = bills, ShopSerial = serial, Tables = RestorePolicy.RequiredTables.ToList() }; }
        var live = Facts(100, "AB1");
        // Shop serials compare trimmed and ignoring case. Losing 100 - 80 = 20 bills is accepted
        // with a warning.
        var loss = RestorePolicy.Decide(Facts(80, " ab1 "), live, false, false);
        Assert.Equal((RestoreVerdict.AcceptWithLossWarning, "هتخسر 20 فاتورة اتعملت بعد النسخة دي."), (loss.Verdict, loss.Message));
        Assert.True(RestorePolicy.IsAccepted(loss.Verdict));
        var small = RestorePolicy.Decide(Facts(40, "AB1"), live, false, false);
        // 40 bills against 100 is rejected as much smaller, but the rejection can be overridden.
        Assert.Equal((RestoreVerdict.RejectMuchSmaller, true), (small.Verdict, small.CanOverride));
        Assert.Equal(RestoreVerdict.RejectForeignShop, RestorePolicy.Decide(Facts(80, "ZZ9"), live, false, false).Verdict);

        var empty = Facts(80, "AB1");
        // A 100-byte file counts as empty even though all the other facts look good.
        empty.Bytes = 100;
        Assert.Equal(RestoreVerdict.RejectEmptyFile, RestorePolicy.Decide(empty, live, false, false).Verdict);
        var missing = Facts(80, "AB1");
        missing.Tables.Remove("Controllers");
        var m = RestorePolicy.Decide(missing, live, false, false);
        Assert.Equal(RestoreVerdict.RejectMissingTables, m.Verdict);
        // MissingTables lists each required table that is absent from the file.
        Assert.Equal(new[] { "Controllers" }, m.MissingTables);
    }

    [Fact]
    public void DbHealthReasonPolicy_NormalisesAndCountsReasons()
    {
        // Reasons are trimmed and lowercased. Unknown text maps to "other", and blank text gives
        // null.
        Assert.Equal("db_integrity_failed", DbHealthReasonPolicy.Normalize(" DB_Integrity_Failed "));
        var payload = DbHealthReasonPolicy.BuildPayload(new Dictionary<string, long> { { "integrity", 10 } },
            new Dictionary<string, Dictionary<string, long>> { { "integrity", new Dictionary<string, long> { { "X", 8 }, { "y", 5 }, { "z", 5 } } } });
        // Details are capped by the category total of 10. x takes 8, leaving 2 for y; z gets
        // nothing. Detail keys are lowercased.
        Assert.Equal(new Dictionary<string, long> { { "x", 8 }, { "y", 2 } }, Assert.Single(payload).Value);
        var left = DbHealthReasonPolicy.RemainingAfterAck(new Dictionary<string, long> { { "integrity", 3 } },
            new Dictionary<string, Dictionary<string, long>> { { "integrity", new Dictionary<string, long> { { "a", 5 }, { "b", 2 } } } },
            new Dictionary<string, Dictionary<string, long>> { { "integrity", new Dictionary<string, long> { { "B", 2 } } } });
        // After the acknowledged "B" is removed, a's 5 is capped to the remaining total of 3.
        Assert.Equal(new Dictionary<string, long> { { "a", 3 } }, left["integrity"]);
        Assert.Equal("other", DbHealthReasonPolicy.Normalize("disk full!"));
        Assert.Null(DbHealthReasonPolicy.Normalize(" "));
        var zero = DbHealthReasonPolicy.BuildPayload(new Dictionary<string, long> { { "integrity", 0 } },
            new Dictionary<string, Dictionary<string, long>> { { "integrity", new Dictionary<string, long> { { "x", 8 } } }, { "other", new Dictionary<string, long> { { "y", 1 } } } });
        // A zero category total produces nothing. Detail categories with no total are dropped.
        Assert.Empty(zero);
    }

    [Fact]
    public void KnownUiGlitch_RecognisesTheDataGridGlitch()
    {
        const string stack = "at System.Windows.Automation.Peers.DataGridItemAutomationPeer..ctor(Object item)\n at System.Windows.Controls.DataGrid.RaiseAutomationSelectionEvents(SelectionChangedEventArgs e)";
        // Classification needs the exception type, the parameter name and both DataGrid automation
        // frames in the stack.
        Assert.Equal("datagrid-automation-null-item", KnownUiGlitch.Classify("System.ArgumentNullException", "item", stack));
        Assert.True(KnownUiGlitch.IsDataGridAutomationNullItem("System.ArgumentNullException", "item", stack));
        Assert.Null(KnownUiGlitch.Classify((Exception)null));
        // The same type and parameter with a different stack are not classified.
        Assert.Null(KnownUiGlitch.Classify("System.ArgumentNullException", "item", "at Other.Frame()"));
    }

    [Fact]
    public void ExceptionRoot_FindsTheRealException()
    {
        // Of unwraps TargetInvocationException and nested AggregateExceptions down to the
        // innermost exception.
        var ex = new TargetInvocationException(new AggregateException(new AggregateException(new InvalidOperationException("x"))));
        Assert.IsType<InvalidOperationException>(ExceptionRoot.Of(ex));
        // Chain joins the type names from outermost to innermost with " > ".
        Assert.Equal("TargetInvocationException > AggregateException > InvalidOperationException", ExceptionRoot.Chain(ex));
        Assert.Null(ExceptionRoot.Of(null));
        Assert.Equal("", ExceptionRoot.Chain(null));
    }

    [Fact]
    public void UsageSnapshotBuilder_BuildsTheSnapshot()
    {
        var u = new UsageInput { Theme = "dark", Lang = "fr", Items = 120, RamGb = 7.96, Screen = "1920x1080", DefaultPrinterKind = "Thermal", BillsMonth = new[] { 5, 6, 7, 8 } };
        u.Screens["Ui.Views.OrdersPage"] = 3;
        u.Screens["Other.OrdersPage"] = 2;
        u.Screens["A.B"] = 9;
        // Screen counts are merged by their last name segment, lowercased, so the two OrdersPage
        // entries add up to 5. RAM is rounded to one decimal, only the first three monthly bill
        // counts are kept, and the language and printer kind are absent from the output.
        Assert.Equal("{\"ui\":{\"theme\":\"dark\"},\"screens\":{\"orderspage\":5},\"device\":{\"ramGb\":8.0,\"screen\":\"1920x1080\"},\"business\":{\"items\":120,\"billsMonth\":[5,6,7]}}", UsageSnapshotBuilder.Build(u));
        Assert.Equal("orderspage", UsageSnapshotBuilder.ScreenKey("Ui.Views.OrdersPage"));
        // An input with nothing set produces no snapshot.
        Assert.Null(UsageSnapshotBuilder.Build(new UsageInput()));
    }

    [Fact]
    public void UsageSnapshotPolicy_SendsDailyUnlessOptedOut()
    {
        var now = new DateTime(2025, 3, 1, 12, 0, 0, DateTimeKind.Utc);
        // Exactly 24 hours since the last send is due, and 23 hours is not.
        Assert.True(UsageSnapshotPolicy.IsDue(now.AddHours(-24), now));
        Assert.False(UsageSnapshotPolicy.IsDue(now.AddHours(-23), now));
        // Only "off", trimmed and in any case, disables snapshots. Null and other text keep them
        // on.
        Assert.False(UsageSnapshotPolicy.IsEnabled(" OFF "));
        // A last-send time in the future also counts as due.
        Assert.True(UsageSnapshotPolicy.IsDue(now.AddHours(5), now));
        Assert.True(UsageSnapshotPolicy.IsEnabled(null));
        Assert.True(UsageSnapshotPolicy.IsEnabled("nope"));
    }

    [Fact]
    public void DiagLogBundlePolicy_AllowsOnlyKnownFiles()
    {
        // Backslashes are accepted, and the file kind is chosen from the folder and name pattern.
        Assert.Equal(DiagFileKind.DailyLog, DiagLogBundlePolicy.Classify(@"logs\2025-03-01.log"));
        Assert.Equal(DiagFileKind.AuditJsonl, DiagLogBundlePolicy.Classify("runtime/audit-20250301-01.jsonl"));
        Assert.Equal(DiagFileKind.QuarantineReason, DiagLogBundlePolicy.Classify("db:Matrix.db.quarantine.20250301_1200.json"));
        Assert.True(DiagLogBundlePolicy.IsAllowed("update-result.txt"));
        // Parent-folder traversal, drive-relative paths and null are all denied.
        foreach (string bad in new[] { "../secret.txt", "C:x.log", null }) Assert.Equal(DiagFileKind.Denied, DiagLogBundlePolicy.Classify(bad));
    }

    [Fact]
    public void DiagLogBundlePolicy_ChoosesLogsWithinTheCap()
    {
        var now = new DateTime(2025, 3, 1, 12, 10, 0, DateTimeKind.Utc);
        DiagFileCandidate F(string path, DateTime at, long len) { return new DiagFileCandidate { RelativePath = path, LastWriteUtc = at, Length = len }; }
        var logs = new[]
        {
            F("logs/2025-03-01.log", now, 1572864), F("logs/2025-02-28.log", now.AddDays(-1), 1048576), F("logs/2025-02-27.log", now.AddDays(-2), 10),
            F("logs/2025-01-01.log", now.AddDays(-40), 10), F("logs/2025-02-26.log", now.AddDays(-3), 0),
        };
        // The total cap is 2 MiB. Today's 1.5 MiB log goes in whole, and yesterday's is cut to the
        // last 512 KiB (1572864 + 524288 = 2097152). Nothing fits after that, the 40-day-old log
        // is outside the window, and the empty log is left out.
        Assert.Equal(new[] { ("logs/2025-03-01.log", 1572864L), ("logs/2025-02-28.log", 524288L) }, DiagLogBundlePolicy.PickDailyLogs(logs, now).Select(p => (p.File.RelativePath, p.IncludeBytes)));
        // SelectDailyLogs returns the same two files as PickDailyLogs.
        Assert.Equal(2, DiagLogBundlePolicy.SelectDailyLogs(logs, now).Count);
        var audits = new[] { F("runtime/audit-20250228-01.jsonl", now.AddDays(-1), 5), F("runtime/audit-20250301-01.jsonl", now, 5), F("runtime/audit-20250220-01.jsonl", now.AddDays(-9), 5) };
        // Audit files are returned newest first, and the 9-day-old file falls outside the window.
        Assert.Equal(new[] { "runtime/audit-20250301-01.jsonl", "runtime/audit-20250228-01.jsonl" }, DiagLogBundlePolicy.SelectAuditFiles(audits, now).Select(f => f.RelativePath));
        Assert.True(DiagLogBundlePolicy.IsAuditErrorLine("{\"category\":\"error\",\"msg\":\"x\"}"));
        // Only a line that begins exactly with a "category" of "error" counts. Another key
        // carrying "error", or a leading space, does not.
        Assert.False(DiagLogBundlePolicy.IsAuditErrorLine("{\"result\":\"error\",\"action\":\"db.nonquery.error\",\"verb\":\"alter\"}"));
        Assert.False(DiagLogBundlePolicy.IsAuditErrorLine(" {\"category\":\"error\"}"));
        Assert.Equal(0, DiagLogBundlePolicy.TailBytesFor(null, 100));
    }

    [Fact]
    public void DiagLogBundlePolicy_DecidesWhetherToUpload()
    {
        var now = new DateTime(2025, 3, 1, 12, 0, 0, DateTimeKind.Utc);
        // With the guard flag set and the last upload 25 hours ago, the trigger is the guard
        // event, which maps to the "guard" token.
        var guard = DiagLogBundlePolicy.Decide(false, true, true, now.AddHours(-25), now);
        Assert.Equal(DiagUploadTrigger.GuardEvent, guard);
        Assert.Equal("guard", DiagLogBundlePolicy.TriggerToken(guard));
        Assert.True(DiagLogBundlePolicy.CountsAsAuto(DiagUploadTrigger.Crash));
        // The optional last argument requests an activation upload even though the last upload was
        // only an hour ago.
        Assert.Equal(DiagUploadTrigger.Activation, DiagLogBundlePolicy.Decide(false, false, false, now.AddHours(-1), now, true));
        Assert.True(DiagLogBundlePolicy.ActivationPending(null, "AB12"));
        // With only the third flag set and 2 hours since the last upload, nothing is sent.
        Assert.Equal(DiagUploadTrigger.None, DiagLogBundlePolicy.Decide(false, false, true, now.AddHours(-2), now));
        // Activation is pending until the stored serial matches the current one, compared trimmed
        // and ignoring case. A blank current serial is never pending.
        Assert.False(DiagLogBundlePolicy.ActivationPending("ab12 ", "AB12"));
        Assert.False(DiagLogBundlePolicy.ActivationPending(null, " "));
        // An undefined trigger value maps to "none".
        Assert.Equal("none", DiagLogBundlePolicy.TriggerToken((DiagUploadTrigger)42));
    }

    [Fact]
    public void DiagLogBundlePolicy_CleansTheNoteAndNamesTheFile()
    {
        // The note is trimmed, CRLF becomes LF, and control characters other than tab and newline
        // are removed.
        Assert.Equal("hi\nthere\t!", DiagLogBundlePolicy.CleanNote("  hi\r\nthere\u0007\t! "));
        // Spaces and slashes in the serial become underscores, and the time is written as
        // yyyyMMdd_HHmm.
        Assert.Equal("TORVIREL_support_AB_12_3_20250301_0905.zip", DiagLogBundlePolicy.SupportFileName("AB 12/3", new DateTime(2025, 3, 1, 9, 5, 0)));
        Assert.Equal("", DiagLogBundlePolicy.CleanNote("  "));
        // Notes are cut to 1000 characters. A null serial leaves its part out of the file name.
        Assert.Equal(1000, DiagLogBundlePolicy.CleanNote(new string('a', 1500)).Length);
        Assert.Equal("TORVIREL_support_20250301_0905.zip", DiagLogBundlePolicy.SupportFileName(null, new DateTime(2025, 3, 1, 9, 5, 0)));
    }
}
