/*
 * Checks the Android services behind the handheld: which scanner service MainActivity registers,
 * how scans reach only the page still listening, and how the print service copies PDFs into
 * PrintManager.Folder. Each fact starts its own HandHeld device. The scan fact feeds barcodes
 * through the Scanner test hook, and the print facts write files under the ANDROID_DATA folder.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Android.Print;
using PeldeVik.HandHeld.Zebra.Droid.Services;
using PeldeVik.HandHeld.Zebra.Services;
using PeldeVik.HandHeld.Zebra.ViewModels;
using PeldeVik.HandHeld.Zebra.Views;
using Symbol.XamarinEMDK.Barcode;
using Xamarin.Forms;
using Xunit;

namespace PeldeVik.Tests
{
    /// <summary>
    /// Kept in the Forms collection so no other fact using DependencyService runs in parallel with
    /// it.
    /// </summary>
    [Collection("Forms")]
    public class ScannerPrinterTests
    {
        [Fact]
        public async Task MainActivity_StartsTheZebraScanner_OnlyWhenTheEmdkJarIsMapped()
        {
            // Each device is disposed before the next one starts, so the second lookup sees the
            // plain device's registration.
            await using (var zebra = await HandHeld.StartAsync(zebra: true))
                Assert.IsType<ZebraScannerService>(DependencyService.Get<IScannerService>());
            await using (var plain = await HandHeld.StartAsync())
                Assert.IsType<NoZebraHardwareService>(DependencyService.Get<IScannerService>());
        }

        [Fact]
        public async Task Scan_ReachesTheListeningPage_AndStopsReachingItOnceItIsLeft()
        {
            await using var device = await HandHeld.StartAsync(zebra: true);
            await device.Login("picker", "picker-pass");
            await device.Answer("Dock 1");
            await device.UntilPage<MenuView>();
            await device.Tap("Item Detail");
            var detail = (ItemDetailViewModel)(await device.UntilPage<ItemDetailView>()).BindingContext;

            // The page starts listening as it is first shown; the trigger is pressed until it hears.
            await device.Until(() => Scanner.Feed("TAG-0001", LabelType.GS1_128) > 0 && detail.TargetId == "TAG-0001" ? detail.Log : null, "the scan on Item Detail");
            // The page's log names the label type of the scan it received.
            Assert.StartsWith("GS1_128 scan data received", detail.Log);

            await device.Back();
            await device.UntilPage<MenuView>();
            // The scan still reaches something after the page is left, yet the page's TargetId
            // keeps its old value after a 300 ms pause.
            Assert.True(Scanner.Feed("TAG-0002") > 0);
            await Task.Delay(300);
            Assert.Equal("TAG-0001", detail.TargetId);
        }

        [Fact]
        public async Task PrintService_HandsEachPdfToThePrintSystem_NamedByItsJob()
        {
            await using var device = await HandHeld.StartAsync();
            var print = DependencyService.Get<IPrintService>();
            var label = Encoding.ASCII.GetBytes("%PDF-1.4 label");
            var file = Path.Combine(Environment.GetEnvironmentVariable("ANDROID_DATA"), "report.pdf");
            File.WriteAllBytes(file, Encoding.ASCII.GetBytes("%PDF-1.4 report"));

            // A stream and a file path both end up in PrintManager.Folder, named after the job
            // with a .pdf extension.
            Assert.True(print.PrintPdfFile(new MemoryStream(label), "SSCC 1"));
            Assert.True(print.PrintPdf(file, "Report"));

            Assert.Equal(label, File.ReadAllBytes(Path.Combine(PrintManager.Folder, "SSCC 1.pdf")));
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(PrintManager.Folder, "Report.pdf")));
        }

        [Fact]
        public async Task PrintService_ReportsAFailedPrint()
        {
            await using var device = await HandHeld.StartAsync();
            var notAFolder = Path.Combine(Environment.GetEnvironmentVariable("ANDROID_DATA"), "prints");
            // An empty file takes the place where a folder named prints would go, and PrintPdfFile
            // is expected to report the failure by returning false.
            File.WriteAllText(notAFolder, "");
            Assert.False(DependencyService.Get<IPrintService>().PrintPdfFile(new MemoryStream(new byte[1]), "SSCC 1"));
        }
    }
}
