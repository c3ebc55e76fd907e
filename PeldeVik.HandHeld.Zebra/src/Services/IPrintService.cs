/*
 * Contract for sending a PDF, given as a stream or a file name, to the Android print framework.
 */
using Android.Print;
using System.IO;

namespace PeldeVik.HandHeld.Zebra.Services {

    public interface IPrintService {
        bool PrintPdfFile(Stream file, string pPrintJobName, PrintAttributes pPrintAttributes = null);
        bool PrintPdf(string pFileName, string pPrintJobName, PrintAttributes pPrintAttributes = null);
    }

}
