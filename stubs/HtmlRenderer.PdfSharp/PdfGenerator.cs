// Stand-in for HtmlRenderer.PdfSharp, which NuGet here does not serve. It is not an HTML renderer:
// it lays the text of the HTML (tags removed, entities decoded, a new line where a block or <br> ends)
// on one page of the size asked, inside the margin, with PDFsharp.
using System.Net;
using System.Text.RegularExpressions;
using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.Snippets.Font;

namespace TheArtOfDev.HtmlRenderer.PdfSharp
{
    public static class PdfGenerator
    {
        public static PdfDocument GeneratePdf(string html, PageSize pageSize, int margin)
        {
            GlobalFontSettings.FontResolver ??= new FailsafeFontResolver();
            var text = Regex.Replace(html, @"\s+", " ");
            text = Regex.Replace(text, @"\s*(<br\s*/?>|</(p|div|h\d|li|tr|table|ul|ol)>)\s*", "\n", RegexOptions.IgnoreCase);
            text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", ""));

            var document = new PdfDocument();
            var page = document.AddPage();
            page.Size = pageSize;
            using (var gfx = XGraphics.FromPdfPage(page))
            {
                var area = new XRect(margin, margin, page.Width.Point - 2 * margin, page.Height.Point - 2 * margin);
                // One page only; overflowing text is dropped, while HtmlRenderer adds pages.
                new XTextFormatter(gfx).DrawString(text.Trim(), new XFont("Arial", 10), XBrushes.Black, area);
            }
            return document;
        }
    }
}
