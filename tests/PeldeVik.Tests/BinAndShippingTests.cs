using System;
using System.Linq;
using System.Threading.Tasks;
using PeldeVik.HandHeld.Zebra.Models;
using PeldeVik.HandHeld.Zebra.ViewModels;
using PeldeVik.HandHeld.Zebra.Views;
using Symbol.XamarinEMDK.Barcode;
using Xunit;

namespace PeldeVik.Tests
{
    /// <summary>
    /// Tests in one xUnit collection run one at a time, which these need because they share one
    /// app, the main looper and the ANDROID_DATA variable.
    /// </summary>
    [Collection("Forms")]
    public class BinAndShippingTests
    {
        private static async Task<HandHeld> StartAsLead()
        {
            // With zebra set, the launcher starts the Zebra flavour, and disposing the device also
            // unmaps the EMDK jar.
            var device = await HandHeld.StartAsync(zebra: true);
            // The two choices answer, in order, the company dialog and then the station dialog
            // shown after login.
            await device.LoginToMenu("lead", "lead-pass", "North Warehouse", "Dock 1");
            return device;
        }

        [Fact]
        public async Task ReceiveBin_ReceivesEachScannedBinOnTheChosenSupplierReceipt()
        {
            // await using runs DisposeAsync at the end of the test, which stops the scanner and
            // disposes the server so the next test's device starts clean.
            await using var device = await StartAsLead();
            var receive = await device.Open<ReceiveBinViewModel>("Receive Bins");

            // Scan keeps feeding the barcode until TargetScan shows it, so a scan sent before the
            // page listened is not lost.
            await device.Scan("PO-7001", () => receive.TargetScan == "PO-7001");
            // Answer waits for the receipt dialog, presses the named button and returns that
            // dialog, so its buttons can still be checked afterwards.
            var receipts = await device.Answer("SR-7001-2");
            Assert.Equal(new[] { "SR-7001-1", "SR-7001-2", "Cancel" }, receipts.Buttons);
            await device.Until(() => receive.HasAction ? receive : null, "the receipt chosen");
            // HasAction is already true here, so the bin is fed once instead of through Scan's
            // repeat.
            Scanner.Feed("BIN-01");
            await device.Until(() => receive.LastAction?.ItemAction == ItemAction.ReceiveBin ? receive.LastAction : null, "the received bin");

            var bin = device.Data.Bins.Single(b => b.Id == "BIN-01");
            // Receiving sets the bin's status, links it to the chosen receipt (the second of two)
            // and reports it as 100 percent full.
            Assert.Equal(("Received", "SR-7001-2", 100m), (bin.Status, bin.Receipt, bin.PercentFull));
            Assert.Equal("SR-7001-2", receive.LastAction.InformationRequests.Single(x => x.Tag == "SupplierReceipt").ResultText);
            // The only transaction option offered on a received bin is to unreceive it.
            Assert.Equal(TxnAction.UnReceiveBin, receive.LastAction.TxnOptions.Single());
        }

        [Fact]
        public async Task ReceiveBin_TellsOfAWrongFirstScanAndAReceivedBin_AndChangesNothing()
        {
            await using var device = await StartAsLead();
            var receive = await device.Open<ReceiveBinViewModel>("Receive Bins");
            device.Data.Bins.Single(b => b.Id == "BIN-01").Status = "Received";

            await device.Scan("TAG-0001", () => receive.TargetScan == "TAG-0001");
            // A tag barcode as the first scan is refused as an unknown purchase order.
            Assert.Equal("Unknown purchase order TAG-0001", (await device.Answer("Acknowledge")).Message);
            // After the acknowledgment TargetScan goes back to null, ready for a new first scan.
            await device.Until(() => receive.TargetScan == null ? receive : null, "the reset");

            // For PO-7002 the test expects HasAction straight after the scan, with no receipt
            // dialog to answer.
            await device.Scan("PO-7002", () => receive.HasAction);
            Scanner.Feed("BIN-01");
            Assert.Equal("BIN-01 is Received", (await device.Answer("Acknowledge")).Message);
            Assert.Null(device.Data.Bins.Single(b => b.Id == "BIN-01").Receipt);
            // The purchase order stays chosen, so further bins can still be scanned onto it.
            Assert.True(receive.HasAction);
        }

        [Fact]
        public async Task BinPack_PacksTheBinWithThePopupsQuantityAndWeight_AndCancellingSendsNothing()
        {
            await using var device = await StartAsLead();
            var pack = await device.Open<BinPackViewModel>("Bin Pack");

            await device.Scan("LINE-1", () => pack.TargetScan == "LINE-1");
            // The first Answer picks the run, and the dialog it returns lists both runs plus
            // Cancel; the next Answer picks the product.
            Assert.Equal(new[] { "Run 11", "Run 12", "Cancel" }, (await device.Answer("Run 11")).Buttons);
            await device.Answer("PRD-100");
            var bin = (BinPackBinViewModel)(await device.UntilPage<BinPackBinView>()).BindingContext;
            Assert.Equal(("Run 11", "PRD-100"), (bin.SelectedRun, bin.SelectedProduct));

            await device.Scan("BIN-02", () => bin.WeightPopupViewModel.IsVisible);
            // Before any typing the popup is filled in with quantity 24 and weight 13.20.
            Assert.Equal(("24", "13.20"), (bin.WeightPopupViewModel.Quantity, bin.WeightPopupViewModel.EnteredWeight));
            // Typing replaces those values, so the packed bin gets 20 and 11 instead of 24 and
            // 13.20.
            await device.Type("Quantity", "20");
            await device.Type("Entered Weight", "11");
            await device.Tap("Create Tag");
            await device.Until(() => bin.LastAction?.ItemAction == ItemAction.BinPack ? bin.LastAction : null, "the packed bin");
            var packed = device.Data.Bins.Single(b => b.Id == "BIN-02");
            Assert.Equal(("Packed", "RUN-11", "PRD-100", 20m, 11m), (packed.Status, packed.Run, packed.Product, packed.Quantity, packed.Weight));

            await device.Scan("BIN-03", () => bin.WeightPopupViewModel.IsVisible);
            // Cancel is called on the main looper, the thread the view model's page runs on.
            await Android.OS.Looper.MainLooper.Run(() => bin.WeightPopupViewModel.Cancel());
            await device.Until(() => bin.BinScan == null ? bin : null, "the cancelled bin");
            // The cancelled bin keeps status Empty, and LastAction still names BIN-02, so
            // cancelling sent nothing to the server.
            Assert.Equal("Empty", device.Data.Bins.Single(b => b.Id == "BIN-03").Status);
            Assert.Equal("BIN-02", bin.LastAction.ItemScan);
        }

        [Fact]
        public async Task Shipping_ShipsATagAgainstTheChosenLine_AndTheLinesCountsFollow()
        {
            await using var device = await StartAsLead();
            var shipping = await device.Open<ShippingViewModel>("Shipping Action");

            await device.Scan("SO-1001", () => shipping.HasProductLines);
            Assert.Equal(new[] { (1, 12m), (2, 8m) }, shipping.ProductLines.Select(l => (l.LineNumber, l.RemainingQty)));
            // Ship opens an ItemActionView for the chosen line, where each tag scan is shipped
            // against that line.
            await device.Tap("Ship");
            var itemAction = (ItemActionViewModel)(await device.UntilPage<ItemActionView>()).BindingContext;
            Scanner.Feed("TAG-0002");
            await device.Until(() => itemAction.LastAction?.ItemAction == ItemAction.Ship && itemAction.LastAction.ItemScan == "TAG-0002" ? itemAction : null, "the shipment");
            Assert.Contains("RemainQty:7", itemAction.ProdLineInfo);

            // Going back reloads the shipping page's lines, and the new count is polled for
            // because it arrives after the page is shown.
            await device.Back();
            await device.UntilPage<ShippingView>();
            await device.Until(() => shipping.ProductLines?.FirstOrDefault()?.RemainingQty == 7m ? shipping : null, "the line's new count");
        }

        [Fact]
        public async Task Shipping_TellsOfAnotherStationsOrder()
        {
            await using var device = await StartAsLead();
            var shipping = await device.Open<ShippingViewModel>("Shipping Action");

            await device.Scan("SO-1002", () => shipping.TargetScan == "SO-1002");
            Assert.Equal("SO-1002 does not ship from this SO ship station", (await device.Answer("Acknowledge")).Message);
            // The refused order loads no product lines.
            Assert.False(shipping.HasProductLines);
        }

        [Fact]
        public async Task UnshipTag_UnshipsAShippedTagFromItsLine_AndRefusesAnUnshippedOne()
        {
            await using var device = await StartAsLead();
            // TAG-0002 is marked as shipped on SOL-1001-1, with 5 shipped on that line, before the
            // Unship page is opened, so there is a shipment to undo.
            var shipped = device.Tag("TAG-0002");
            (shipped.Status, shipped.SalesOrderLine) = ("Shipped", "SOL-1001-1");
            device.Data.SalesOrders[0].Lines[0].ShippedQty = 5;
            var unship = await device.Open<UnshipTagViewModel>("Unship Tag");

            await device.Scan("SO-1001", () => unship.HasProductLines);
            // The Unship Tag page also uses a button labelled Ship to open the item page.
            await device.Tap("Ship");
            var itemAction = (ItemActionViewModel)(await device.UntilPage<ItemActionView>()).BindingContext;
            Scanner.Feed("TAG-0001");
            // A tag that is InStock cannot be unshipped, and the dialog says so.
            Assert.Equal("TAG-0001 is InStock", (await device.Answer("Acknowledge")).Message);
            Scanner.Feed("TAG-0002");
            await device.Until(() => itemAction.LastAction?.ItemAction == ItemAction.UnShip ? itemAction : null, "the unshipment");

            // Unshipping puts the tag back to InStock, clears its line and takes the line's
            // shipped quantity from 5 to 0.
            Assert.Equal(("InStock", null, 0m), (shipped.Status, shipped.SalesOrderLine, device.Data.SalesOrders[0].Lines[0].ShippedQty));
        }
    }
}
