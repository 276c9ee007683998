using System;
using System.Collections.Generic;
using QuateFen.Domain.Documents;
using QuateFen.Domain.Printing;

// Calls two of the library's jobs on made-up input and prints what they return.
internal static class Program
{
    private static void Main()
    {
        Console.OutputEncoding = System.Text.Encoding.UTF8;

        // A credit sale of 1000 with 600 paid: its void plan, then the proof that it nets to zero.
        var sale = new VoidDocSnapshot
        {
            Kind = VoidDocumentKind.Sale,
            DocId = 7,
            PartyWalletNow = -400m,
            Lines = new List<VoidDocLine> { new VoidDocLine { ConnectorId = 1, Quantity = 3 } },
            Journal = new List<VoidJournalRow> { new VoidJournalRow { Id = 50, TypeSand = "فاتورة مبيعات", Amount = 1000m, Paid = 600m, BillId = 7, RasedNow = -400m } },
            Drawer = new List<VoidDrawerRow> { new VoidDrawerRow { Id = 90, TypeSand = "فاتورة مبيعات", Incoming = 600m, BillId = 7 } },
        };
        ContraPlan plan = DocumentVoidPlan.Build(sale);
        Console.WriteLine("Void plan of sale 7:");
        foreach (var m in plan.Stock) Console.WriteLine("  stock item " + m.ConnectorId + " moves " + m.Delta + " (" + m.Label + ")");
        Console.WriteLine("  wallet " + plan.WalletBefore + " -> " + plan.WalletAfter + ", drawer moves " + plan.DrawerLogDelta);
        Console.WriteLine("  nets to zero: " + (DocumentVoidPlan.VerifyNetsToZero(sale, plan).Count == 0));

        // The same sale as a printable receipt model, in English.
        var doc = new SaleDocInput { Number = 7, Time = new DateTime(2026, 12, 13, 10, 30, 0), IsCash = false, CustomerName = "Sara", Net = 1000m, Paid = 600m };
        doc.Lines.Add(new PrintLineInput { Code = "A1", Name = "Tea", Unit = "box", Qty = 3, Price = 333.33m, Total = 1000m });
        PrintDocumentModel receipt = PrintDocumentBuilder.Sale(doc, ReceiptLanguage.English);
        Console.WriteLine("Receipt: " + receipt.Title + " no. " + receipt.Number);
        foreach (var l in receipt.Lines) Console.WriteLine("  " + l.Name + " x" + l.Qty + " = " + l.Total);
        foreach (var t in receipt.Totals) Console.WriteLine("  " + t.Label + " " + t.Value);
    }
}
