/*
 * Turns one image into a PDF. The image goes into a centred paragraph of an A4 document, is fitted
 * to the column width, and is capped at 90% of the printable height. The document is then exported
 * to a byte array.
 */
using System.IO;

using DevExpress.XtraPrinting;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.API.Native;

namespace ManagedReports.Snapshots
{
    public class ImageToPdfConverter
    {
        public static byte[] Convert(Stream imageStream)
        {
            using var srv = new RichEditDocumentServer();
            var doc = srv.Document;
            RichEditHelper.InitializeDocument(doc);
            var p = doc.Paragraphs.Append();
            var i = doc.Images.Insert(p.Range.Start, DocumentImageSource.FromStream(imageStream));
            RichEditHelper.ScaleImage(srv, i, 0.9f);
            var pp = doc.BeginUpdateParagraphs(p.Range);
            pp.Alignment = ParagraphAlignment.Center;
            doc.EndUpdateParagraphs(pp);

            using (var ms = new MemoryStream())
            {
                var options = new PdfExportOptions();
                // No title is passed, so the PDF carries only the producer string.
                PdfOptions.Update(options);

                srv.ExportToPdf(ms, options);
                return ms.ToArray();
            }
        }

        public static byte[] Convert(byte[] image)
        {
            // Wraps the array in a read-only stream and reuses the stream overload.
            using (var ms = new MemoryStream(image, false))
                return Convert(ms);
        }
    }
}
