/*
 * Prints PDF documents through Android's print system: the document is handed to the
 * PrintManager by an adapter that copies the PDF into the print job.
 */
using System;
using System.IO;
using Android.Content;
using Android.Print;
using PeldeVik.HandHeld.Zebra.Services;

namespace PeldeVik.HandHeld.Zebra.Droid.Services
{
    public class PrintService : IPrintService
    {
        /// <summary>
        /// Returns true once the job has been handed to PrintManager, and false if any exception is
        /// thrown along the way. True means the job was submitted, not that it was printed.
        /// </summary>
        public bool PrintPdfFile(Stream file, string pPrintJobName, PrintAttributes pPrintAttributes = null)
        {
            try
            {
                var printManager = (PrintManager)MainActivity.hhContext.GetSystemService(Context.PrintService);
                // When no attributes are passed, a default PrintAttributes is used.
                printManager.Print(pPrintJobName, new PdfDocumentAdapter(file), pPrintAttributes ?? new PrintAttributes());
                return true;
            }
            catch (Exception ex)
            {
                // The failure is only written to standard error. The caller sees nothing but
                // false.
                Console.Error.WriteLine("Print failed: " + ex.Message);
                return false;
            }
        }

        public bool PrintPdf(string pFileName, string pPrintJobName, PrintAttributes pPrintAttributes = null)
        {
            // The using closes the file as soon as PrintPdfFile returns.
            using (var file = File.OpenRead(pFileName))
            {
                return PrintPdfFile(file, pPrintJobName, pPrintAttributes);
            }
        }

        private class PdfDocumentAdapter : PrintDocumentAdapter
        {
            /// <summary>
            /// Holds the caller's stream without owning it. OnWrite copies it from its current
            /// position to the end.
            /// </summary>
            private readonly Stream _pdf;

            public PdfDocumentAdapter(Stream pdf)
            {
                _pdf = pdf;
            }

            public override void OnWrite(Stream destination)
            {
                _pdf.CopyTo(destination);
            }
        }
    }
}
