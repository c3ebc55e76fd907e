using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.Print;
using PeldeVik.HandHeld.Zebra.Models;
using PeldeVik.HandHeld.Zebra.Services;
using PeldeVik.HandHeld.Zebra.ViewModels;
using PeldeVik.HandHeld.Zebra.Views;
using Symbol.XamarinEMDK.Barcode;
using Xamarin.Forms;
using Xunit;

namespace PeldeVik.Tests
{
    [Collection("Forms")]
    public class ScanJobsTests
    {
        private static UserStateService State => (UserStateService)DependencyService.Resolve<IUserStateService>();

        [Fact]
        public async Task ItemDetail_ShowsTheTypedTargetsDetails_AndTellsOfAnUnknownTarget()
        {
            await using var device = await HandHeld.StartAsync();
            await device.LoginToMenu("picker", "picker-pass", "Dock 1");
            var detail = await device.Open<ItemDetailViewModel>("Item Detail");

            await device.Type("Target Scan", "TAG-0003");
            await device.Complete("Target Scan");
            var shown = await device.Until(() => detail.TargetDetail?.Count > 0 ? detail.TargetDetail : null, "the details");
            Assert.Equal("TAG-0003", shown.Single().TargetId);
            Assert.Equal(new[] { "Product=PRD-200", "Quantity=8", "Location=LOC-B1", "Status=InStock" }, shown.Single().Details.Select(d => d.Key + "=" + d.Value));

            await device.Type("Target Scan", "NOPE");
            await device.Complete("Target Scan");
            Assert.Equal("Unknown target NOPE", (await device.Answer("Acknowledge")).Message);
            Assert.Null(detail.TargetDetail);
        }

        [Fact]
        public async Task ItemAction_MovesTheTagByTheChosenAction_AndHistoryListsAndUndoesIt()
        {
            await using var device = await HandHeld.StartAsync(zebra: true);
            await device.LoginToMenu("lead", "lead-pass", "North Warehouse", "Dock 1");
            var itemAction = await device.Open<ItemActionViewModel>("Item Action");

            await device.Scan("TAG-0001", () => itemAction.FromScan == "TAG-0001");
            Scanner.Feed("LOC-B1");
            var choice = await device.Answer("Move");
            Assert.Equal(new[] { "Move", "Dump", "Cancel" }, choice.Buttons);
            await device.Until(() => itemAction.LastAction?.ItemAction == ItemAction.Move ? itemAction.LastAction : null, "the move");
            Assert.Equal("LOC-B1", device.Tag("TAG-0001").Location);
            Assert.Null(itemAction.FromScan);

            await device.Back();
            await device.UntilPage<MenuView>();
            await device.Tap("History");
            await device.UntilPage<HistoryView>();
            // Each processed action is listed on the card its template selector chooses.
            ScanAction[] Cards() => Android.Launcher.Launcher.Descendants(device.Page).OfType<PeldeVik.HandHeld.Zebra.Controls.ScanActionView>().Select(v => (ScanAction)v.BindingContext).ToArray();
            var moved = Assert.Single(await device.Until(() => Cards().Length > 0 ? Cards() : null, "the history"));
            Assert.Equal(("TAG-0001", "LOC-B1", TargetType.Location), (moved.ItemScan, moved.Target, moved.TargetType));
            // An action that offers no undo gets the plain card too
            var cardSelector = (DataTemplateSelector)Application.Current.Resources["templateCardSelector"];
            Assert.Same(Application.Current.Resources["ScanActionView"], cardSelector.SelectTemplate(new ScanAction(), null));

            await device.Tap("Undo Move");
            Assert.Equal("Undo Move was successfull!", (await device.Answer("Ok")).Message);
            Assert.Equal("LOC-A1", device.Tag("TAG-0001").Location);
            Assert.Empty(State.GetHistoricalActions());
        }

        [Fact]
        public async Task ItemAction_ShipsTheTag_AndPrintsItsSsccLabelFromTheServer()
        {
            await using var device = await HandHeld.StartAsync(zebra: true);
            await device.LoginToMenu("lead", "lead-pass", "North Warehouse", "Dock 1");
            var itemAction = await device.Open<ItemActionViewModel>("Item Action");

            await device.Scan("TAG-0002", () => itemAction.FromScan == "TAG-0002");
            Scanner.Feed("SO-1001");
            var shipped = await device.Until(() => itemAction.LastAction?.ItemAction == ItemAction.Ship ? itemAction.LastAction : null, "the shipment");

            var tag = device.Tag("TAG-0002");
            Assert.Equal(("Shipped", 5m), (tag.Status, device.Data.SalesOrders[0].Lines[0].ShippedQty));
            Assert.Equal("HybridTagId: " + tag.HybridTagId, shipped.Data["Print HybridTag"]);
            var label = Path.Combine(PrintManager.Folder, tag.HybridTagId + "_SSCCShipmentLabel.pdf");
            var pdf = Encoding.ASCII.GetString(await device.Until(() => File.Exists(label) ? File.ReadAllBytes(label) : null, "the printed label"));
            Assert.StartsWith("%PDF-1.4", pdf);
            Assert.Contains("(SSCC \\(00\\) 006141410000000012)", pdf);
            Assert.Contains("(Tag: TAG-0002)", pdf);
        }

        [Fact]
        public async Task ItemAction_TellsOfAnUnknownBarcodeAndARefusedAction_AndChangesNothing()
        {
            await using var device = await HandHeld.StartAsync(zebra: true);
            await device.LoginToMenu("picker", "picker-pass", "Dock 1");
            var itemAction = await device.Open<ItemActionViewModel>("Item Action");

            // Typed scans are sent by the Send button.
            await device.Type("Item Scan", "NOPE");
            await device.Type("Target Scan", "LOC-B1");
            await device.Tap("Send");
            Assert.Equal("Unknown barcode NOPE", (await device.Answer("Acknowledge")).Message);

            await device.Scan("TAG-0002", () => itemAction.FromScan == "TAG-0002");
            Scanner.Feed("SO-1001");
            Assert.Equal("You are not allowed to Ship to SO-1001", (await device.Answer("Acknowledge")).Message);
            await device.Until(() => itemAction.FromScan == null ? itemAction : null, "the reset");
            Assert.Equal(("InStock", 0m), (device.Tag("TAG-0002").Status, device.Data.SalesOrders[0].Lines[0].ShippedQty));
        }

        [Fact]
        public async Task ItemAction_AsksBeforeDumpingAFullTag_AndCancellingChangesNothing()
        {
            await using var device = await HandHeld.StartAsync(zebra: true);
            await device.LoginToMenu("picker", "picker-pass", "Dock 1");
            var itemAction = await device.Open<ItemActionViewModel>("Item Action");

            await device.Scan("TAG-0005", () => itemAction.FromScan == "TAG-0005");
            Scanner.Feed("LOC-B1");
            await device.Answer("Dump");
            var prompt = await device.Answer("Cancel");
            Assert.Equal(("Dump Anyway?", "TAG-0005 still holds 4 of PRD-200"), (prompt.Title, prompt.Message));
            await device.Until(() => itemAction.FromScan == null ? itemAction : null, "the reset");
            Assert.Equal((4m, "LOC-A1", "InStock"), (device.Tag("TAG-0005").Quantity, device.Tag("TAG-0005").Location, device.Tag("TAG-0005").Status));
        }

        [Fact]
        public async Task Inactivity_LogsOutAfterTheCompanysMinutesFromTheServer()
        {
            await using var device = await HandHeld.StartAsync();
            await device.LoginToMenu("lead", "lead-pass", "South Warehouse");
            await device.Open<ItemActionViewModel>("Item Action");

            State.LastActive = DateTime.Now.AddMinutes(-6);
            await device.UntilPage<LoginView>();
            Assert.False(State.IsLoggedIn);
        }

        [Fact]
        public async Task BackOnTheMenu_SendsTheAppHome_AndKeepsTheMenu()
        {
            await using var device = await HandHeld.StartAsync();
            await device.LoginToMenu("clerk", "clerk-pass");

            await device.Back();
            Assert.False(device.Activity.IsFinishing);
            Assert.IsType<MenuView>(device.Page);
        }
#if !DEBUG
        [Fact]
        public async Task Resume_AfterTheLockTime_LocksAnOpenPage_UntilUnlocked()
        {
            await using var device = await HandHeld.StartAsync();
            await device.LoginToMenu("lead", "lead-pass", "North Warehouse", "Dock 1");
            var instrumentation = new Android.App.Instrumentation();

            State.LastActive = DateTime.Now.AddMinutes(-3);
            await Android.OS.Looper.MainLooper.Run(() => instrumentation.CallActivityOnResume(device.Activity));
            await Task.Delay(300);
            Assert.IsType<MenuView>(device.Page);

            await device.Open<ItemActionViewModel>("Item Action");
            State.LastActive = DateTime.Now.AddMinutes(-1);
            await Android.OS.Looper.MainLooper.Run(() => instrumentation.CallActivityOnResume(device.Activity));
            await Task.Delay(300);
            Assert.IsType<ItemActionView>(device.Page);

            State.LastActive = DateTime.Now.AddMinutes(-3);
            await Android.OS.Looper.MainLooper.Run(() => instrumentation.CallActivityOnResume(device.Activity));
            await device.UntilPage<LockScreen>();
            await device.Tap("Unlock");
            await device.UntilPage<ItemActionView>();
        }
#endif
    }
}
