using System.Collections.Generic;
using QuateFen.Domain.Documents;
using Xunit;

public sealed class AccountsTests
{
    [Fact]
    public void DocumentVoidPlan_OfASmallSale_NetsToZero()
    {
        var sale = new VoidDocSnapshot
        {
            Kind = VoidDocumentKind.Sale,
            DocId = 7,
            PartyWalletNow = -400m,
            Lines = new List<VoidDocLine> { new VoidDocLine { ConnectorId = 1, Quantity = 2 }, new VoidDocLine { ConnectorId = 1, Quantity = 1 } },
            Journal = new List<VoidJournalRow> { new VoidJournalRow { Id = 50, TypeSand = "فاتورة مبيعات", Amount = 1000m, Paid = 600m, BillId = 7, OldRased = 0m, RasedNow = -400m } },
            Drawer = new List<VoidDrawerRow> { new VoidDrawerRow { Id = 90, TypeSand = "فاتورة مبيعات", Incoming = 600m, BillId = 7 } },
        };

        ContraPlan plan = DocumentVoidPlan.Build(sale);

        Assert.Empty(plan.Problems);
        Assert.Equal(3m, Assert.Single(plan.Stock).Delta);
        Assert.Equal(400m, plan.WalletDelta);
        Assert.Equal(0m, plan.WalletAfter);
        Assert.Equal(600m, Assert.Single(plan.Drawer).Issued);
        Assert.Empty(DocumentVoidPlan.VerifyNetsToZero(sale, plan));
    }
}
