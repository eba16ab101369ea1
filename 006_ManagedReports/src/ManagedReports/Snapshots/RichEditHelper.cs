/*
 * Layout helpers for the snapshot PDFs. One sets up an A4 page measured in inches. The other sizes
 * an inserted picture from its rendered layout so that it fills the column width without exceeding
 * a share of the printable height.
 */
using System.Drawing;
using System.Drawing.Printing;

using DevExpress.Office;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.API.Layout;
using DevExpress.XtraRichEdit.API.Native;

namespace ManagedReports.Snapshots
{
    public static class RichEditHelper
    {
        public static void InitializeDocument(Document doc)
        {
            // Switching to inches first makes each 0.5 margin half an inch.
            doc.Unit = DocumentUnit.Inch;

            var s = doc.Sections[0];
            s.Page.PaperKind = PaperKind.A4;

            s.Margins.Top = 0.5f;
            s.Margins.Left = 0.5f;
            s.Margins.Right = 0.5f;
            s.Margins.Bottom = 0.5f;
        }

        public static void ScaleImage(RichEditDocumentServer srv, DocumentImage image, float maxHeightFactor = 0.3f)
        {
            var lpb = srv.DocumentLayout.GetElement<InlinePictureBox>(image.Range.Start);
            var lc = lpb.GetParentByType<LayoutColumn>();
            var lpbb = lpb.GetRelativeBounds(lc);
            var lwc = lc.Bounds.Width;
            var lws = lpbb.Width;

            // This is the ratio of column width to the current rendered picture width, so small
            // pictures are enlarged as well as large ones shrunk.
            var scale = lwc / lws;

            image.Size = new SizeF(
                scale * image.ScaleX * image.OriginalSize.Width,
                scale * image.ScaleY * image.OriginalSize.Height);

            var s = srv.Document.Sections[0];
            // With the document in inches, an A4 page is about 11.69 in tall; minus 1 in of
            // margins that leaves 10.69 in, and the default factor 0.3 caps the height near 3.21
            // in.
            var mh = (s.Page.Height - s.Margins.Top - s.Margins.Bottom) * maxHeightFactor;

            if (image.Size.Height > mh)
            {
                scale = mh / image.Size.Height;
                image.Size = new SizeF(scale * image.Size.Width, scale * image.Size.Height);
            }
        }
    }
}
