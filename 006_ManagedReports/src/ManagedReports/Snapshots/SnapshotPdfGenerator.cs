/*
 * Builds a PDF of snapshot entries in one rich-text document kept for the object's lifetime. The
 * constructor sets up the page, the default font and a coloured header band. Each AddEntry call
 * then appends one two-column table, and every entry after the first starts on a new page.
 * SetDocumentTitle affects only exports made after it. WriteToFile or GetBytes may be called
 * repeatedly until Dispose releases the server.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;

using Clt.Export;

using DevExpress.XtraPrinting;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.API.Native;

namespace ManagedReports.Snapshots
{
    public class SnapshotPdfGenerator : IEventEntriesPdf, IDisposable
    {
        #region variables and constants

        static readonly string FontFamily = "Segoe UI";
        static readonly float DefaultCellPadding = 0.1f;
        static readonly Color HeaderBackgroundColor = Color.FromArgb(106, 204, 203);
        static readonly float HeaderFontSize = 24;
        static readonly float DetailsTitleFontSize = 20;
        private RichEditDocumentServer _srv;
        private Document _doc;
        private string _documentTitle;
        /// <summary>
        /// Counts appended entries so that every entry except the first begins with a page break.
        /// </summary>
        private int _entryCount;

        #endregion


        public SnapshotPdfGenerator()
        {
            _srv = new RichEditDocumentServer();
            _doc = _srv.Document;

            InitializeDocument();
            AddHeader();
        }

        public void SetDocumentTitle(string title)
        {
            _documentTitle = title;
        }

        public void AddEntry(PdfImageEntry entry)
        {
            // Character 0x0C is the form feed, which the rich-edit document treats as a page
            // break.
            if (_entryCount > 0)
                _doc.AppendText(((char)0x0C).ToString());

            var p = _doc.Paragraphs.Append();

            // Separate title rows are used only when more than one image has a title. In that case
            // each image takes two rows, title above picture; otherwise image titles are not
            // written.
            var dg = entry.Images.Count(x => !string.IsNullOrEmpty(x.Title)) > 1;
            var rc = dg ? 2 : 1;

            var rowIndex = 0;

            int titleIndex = -1;
            if (!string.IsNullOrEmpty(entry.Title))
                titleIndex = rowIndex++;

            int imageIndex = -1;
            if (entry.Images.Count > 0)
            {
                imageIndex = rowIndex;
                // Images fill two per row, so this adds ceil(count/2) times rc rows. Example: an
                // entry title plus 3 images, 2 of them titled, gives title row 0, image rows 1 to
                // 4, and fields from row 5.
                rowIndex += (entry.Images.Count + 1) / 2 * rc;
            }

            int additionalFieldIndex = rowIndex;
            rowIndex += entry.AdditionalFields.Count;

            // The row count comes from the indexes above, so the filling steps below must keep the
            // same order: title, then images, then fields.
            var t = _doc.Tables.Create(
                p.Range.Start,
                rowIndex,
                2);
            // Fixed layout at 100% width keeps the columns from resizing to fit their contents.
            t.TableLayout = TableLayoutType.Fixed;
            t.PreferredWidthType = WidthType.FiftiethsOfPercent;
            t.PreferredWidth = ToFiftiethsOfPercent(100);
            t.TopPadding = t.BottomPadding = t.RightPadding = t.LeftPadding = DefaultCellPadding;
            t.TableAlignment = TableRowAlignment.Center;

            if (!string.IsNullOrEmpty(entry.Title))
            {
                var tc = t.Rows[titleIndex].FirstCell;
                t.MergeCells(tc, tc.Next);
                _doc.InsertSingleLineText(tc.Range.Start, entry.Title);
                SetFontSize(tc.Range, DetailsTitleFontSize);
            }

            if (entry.Images.Count > 0)
            {
                for (int i = 0; i < entry.Images.Count; ++i)
                {
                    var imageData = entry.Images[i];

                    // Image i goes to column i % 2 of row block i / 2. For example, image 2 lands
                    // in column 0 at row imageIndex + rc.
                    var ri = i / 2;
                    var ci = i % 2;

                    var r = t.Rows[imageIndex + ri * rc];
                    var c = r.Cells[ci];

                    if (dg)
                    {
                        if (entry.Images.Count == 1)
                            t.MergeCells(c, c.Next);

                        _doc.InsertSingleLineText(c.Range.Start, imageData.Title);
                        c = r.Next.Cells[ci];
                    }

                    // A lone image merges both cells so that it occupies the full table width.
                    if (entry.Images.Count == 1)
                        t.MergeCells(c, c.Next);

                    // A null stream leaves the cell empty. Otherwise the picture is scaled with
                    // the default 0.3 height share and centred.
                    if (imageData.ImageStream != null)
                    {
                        var di = _doc.Images.Insert(c.Range.Start, DocumentImageSource.FromStream(imageData.ImageStream));
                        RichEditHelper.ScaleImage(_srv, di);
                        var pp = _doc.BeginUpdateParagraphs(c.Range);
                        pp.Alignment = ParagraphAlignment.Center;
                        _doc.EndUpdateParagraphs(pp);
                    }
                }
            }

            foreach (var field in entry.AdditionalFields)
            {
                // Each field takes one row, with the title in the left cell and the value in the
                // right.
                var r = t.Rows[additionalFieldIndex++];
                _doc.InsertSingleLineText(r.FirstCell.Range.Start, field.Title);
                _doc.InsertSingleLineText(r.FirstCell.Next.Range.Start, field.Value);
            }

            ++_entryCount;
        }

        public void WriteToFile(string path)
        {
            // FileMode.Create overwrites any existing file at the path.
            using (var fs = new FileStream(path, FileMode.Create))
                _srv.ExportToPdf(fs, GetExportOptions());
        }

        public byte[] GetBytes()
        {
            using (var ms = new MemoryStream())
            {
                _srv.ExportToPdf(ms, GetExportOptions());
                return ms.ToArray();
            }
        }

        public void Dispose()
        {
            // Repeated calls are harmless: the first nulls the server and document, and later ones
            // return at once.
            if (_srv == null)
                return;

            _srv.Dispose();
            _srv = null;
            _doc = null;
        }

        private void InitializeDocument()
        {
            RichEditHelper.InitializeDocument(_doc);
            _doc.DefaultCharacterProperties.FontName = FontFamily;
        }

        private void AddHeader()
        {
            // The header is a one-cell, full-width table whose borders take the background colour,
            // so they do not show against it.
            var t = _doc.Tables.Create(_doc.Range.End, 1, 1);
            t.PreferredWidthType = WidthType.FiftiethsOfPercent;
            t.PreferredWidth = ToFiftiethsOfPercent(100);
            t.TopPadding = t.BottomPadding = t.RightPadding = t.LeftPadding = DefaultCellPadding;
            t.TableAlignment = TableRowAlignment.Center;

            t.TableBackgroundColor = HeaderBackgroundColor;
            t.Borders.Left.LineColor = t.TableBackgroundColor;
            t.Borders.Top.LineColor = t.TableBackgroundColor;
            t.Borders.Right.LineColor = t.TableBackgroundColor;
            t.Borders.Bottom.LineColor = t.TableBackgroundColor;

            var c = t[0, 0];
            _doc.InsertSingleLineText(c.Range.Start, CSM.Shared.Helpers.ProductInformation.Replace(VMSManagedReports.Properties.Resources.STR_PdfReport_DocumentTitle));
            SetFontSize(c.Range, HeaderFontSize);
        }

        private PdfExportOptions GetExportOptions()
        {
            var options = new PdfExportOptions();
            PdfOptions.Update(options, _documentTitle);
            return options;
        }

        private void SetFontSize(DocumentRange range, float size)
        {
            var cp = _doc.BeginUpdateCharacters(range);
            cp.FontSize = size;
            _doc.EndUpdateCharacters(cp);
        }

        private static float ToFiftiethsOfPercent(float percent)
        {
            // Table widths are given in fiftieths of a percent, so 100% becomes 5000.
            return percent * 50f;
        }
    }
}
