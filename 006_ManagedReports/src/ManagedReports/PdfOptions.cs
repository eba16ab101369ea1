/*
 * Writes PDF metadata: the given title, and a producer string built from the OEM name and product
 * version. The link and export-option overloads reach the same document options.
 */
using DevExpress.Xpf.Printing;
using DevExpress.XtraPrinting;

namespace ManagedReports
{
    public class PdfOptions
    {
        public static void Update(PdfDocumentOptions options, string title)
        {
            options.Title = title;
            options.Producer = string.Format(
                "{0} {1}",
                CSM.Shared.Helpers.ProductInformation.OemName,
                CSM.Shared.Helpers.ProductInformation.ProductVersion);
        }

        public static void Update(CompositeLink link, string title)
        {
            Update(link.PrintingSystem.ExportOptions.Pdf.DocumentOptions, title);
        }

        /// <summary>
        /// Omitting the title sets the PDF Title to null.
        /// </summary>
        public static void Update(PdfExportOptions options, string title = null)
        {
            Update(options.DocumentOptions, title);
        }
    }
}
