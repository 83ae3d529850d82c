/*
 * Turns a report's item list into a PDF, one block per item: a shaded title bar, the item's image
 * scaled to the page, and up to three lines of text. A running vertical position moves down the
 * page, and a new page starts once it passes half the usable page height. The page size fields are
 * set when a page is created, and image scaling reads them, so a page must exist before any image
 * is drawn. Save failures are traced and passed on. Failures when opening the viewer are only
 * traced.
 */
using System;
using System.Diagnostics;
using PdfSharp.Pdf;
using PdfSharp.Drawing;
using System.Drawing;
using System.IO;

namespace ReportingEngine
{
    public class PDFExport
    {
        // Set before the fonts below are made.
        private static readonly bool fontResolverSet = ReportFontResolver.Register();
        private static XColor backgroundTitle = XColor.FromArgb(255, 189, 229, 250);
        private static FontFamily fontFamilyTitle = new FontFamily("Verdana");
        private static int fontSizeTitle = 16;
        private static XFont fontTitle = new XFont(fontFamilyTitle.Name, fontSizeTitle, XFontStyleEx.Bold);
        private static FontFamily fontFamilyText = new FontFamily("Verdana");
        private static int fontSizeText = 14;
        private static XFont fontText = new XFont(fontFamilyText.Name, fontSizeText, XFontStyleEx.Regular);

        /// <summary>
        /// Usable page size in points (page size minus padding on both sides), refreshed on every
        /// new page.
        /// </summary>
        private double pageWidth;    
        private double pageHeight;    
        private const int pagePadding = 10;
        private const int blockOffset = 10;
        private const int textOffsetX = 10;

        /// <summary>
        /// Returns the font's line height as reported by the font.
        /// </summary>
        private int GetTextHeightPixels(XFont font,FontFamily fontFamily, FontStyle style, int descent)
        {
            int textHeightPixels = font.Height;
            return textHeightPixels;
        }

        public void ExportReportToPDF(Reporting reporting, string baseReportingPath, string outputPath)
        {
            if(reporting?.Items == null)
            {
                return;
            }

            PdfDocument document = CreateDocument();
            
            var reportItems = reporting.Items;

            XGraphics gfx = null;
            // The value -1 is below zero, so the first item always creates the first page.
            int curY = -1;

            foreach (var item in reportItems)
            {
                // For example, if the page height is 842 points, then pageHeight is 822 and a new
                // page starts once curY passes 411.
                if (curY > pageHeight / 2 || curY < 0)
                {
                    CreatePage(document, out gfx, out curY);
                }

                if(gfx == null)
                {
                    Trace.TraceWarning("gfx == null");
                    return;
                }

                var titleHeight = GetTextHeightPixels(fontTitle, fontFamilyTitle, FontStyle.Bold, fontSizeTitle);

                // The title bar starts at x = 10 and the title text at x = 20, so the text sits 10
                // points inside the shaded bar.
                gfx.DrawRectangle(new XSolidBrush(backgroundTitle), 10, curY, pageWidth, titleHeight);
                gfx.DrawString(item.Title, fontTitle,
                    XBrushes.Black, new XRect(20, curY, pageWidth, titleHeight),
                    XStringFormats.TopLeft);

                curY += titleHeight;

                string fullImagePath = Path.Combine(baseReportingPath, item.FileName);

                // The image starts 10 points below the title bar, and the returned value is the y
                // coordinate of the image's bottom edge.
                int newY = DrawPng(gfx, fullImagePath, 10, curY + 10, 0, 0);

                curY = newY;

                // Reserves space for three text lines below the image.
                var textHeight = GetTextHeightPixels(fontText, fontFamilyText, FontStyle.Regular, fontSizeText) * 3;

                gfx.DrawString(item.Text, fontText, XBrushes.Black,
                    new XRect(10, newY + 10, pageWidth, textHeight),
                    XStringFormats.TopLeft);

                // The text box starts at newY + 10, so adding blockOffset (10) plus the box height
                // puts curY at the box's bottom edge, where the next item begins.
                curY += blockOffset + textHeight;
            }

            // Save failures such as the file being open in a viewer are traced and then passed on
            // to the caller.
            try
            {
                document.Save(outputPath);
            }
            catch(Exception e)
            {
                Trace.TraceWarning("Exception on generating PDF report: " + e.Message);
                throw;
            }
        }

        public void OpenPDFFile(string pdfPath)
        {
            try
            {
                // Passing only a path relies on the shell opening the file with its associated
                // viewer.
                Process.Start(pdfPath);
            }
            catch (Exception e)
            {
                Trace.TraceWarning(@"Unable to open PDF '" + pdfPath + "'. Exception: " + e.Message);
            }
        }

        #region Pdf

        /// <summary>
        /// Creates an empty document and sets its info fields to fixed strings.
        /// </summary>
        private static PdfDocument CreateDocument()
        {
            PdfDocument s_document = new PdfDocument();

            // set the info params
            s_document.Info.Title = "MIRA NEO Report";
            s_document.Info.Author = "Northwind Imaging GmbH";
            s_document.Info.Subject = "MIRA NEO Report";
            s_document.Info.Keywords = "MIRA NEO, Northwind";
            return s_document;
        }

        /// <summary>
        /// Adds a page, gives back a drawing surface for it, and resets the position to the top
        /// padding.
        /// </summary>
        private void CreatePage(PdfDocument s_document, out XGraphics gfx, out int currentY)
        {
            PdfPage page1 = s_document.AddPage();
            gfx = XGraphics.FromPdfPage(page1);

            currentY = pagePadding;

            // These widths and heights are the ones DrawPng scales against, so they must be set
            // before the first image is drawn.
            pageWidth = page1.Width.Point - pagePadding * 2;
            pageHeight = page1.Height.Point - pagePadding * 2;
        }

        /// <summary>
        /// Draw image from path, resize proportionally and position in gdi
        /// </summary>
        private int DrawPng(XGraphics gfx, string imagePath, int startX, int startY, int widthMax, int heightMax)
        {
            // Set inside the using block and read after the image is disposed.
            double resultHeight;

            using (XImage image = XImage.FromFile(imagePath))
            {
                double imgWidth = image.PointWidth;
                double imgHeight = image.PointHeight;

                // The larger ratio is taken so the image fits both dimensions, and small images
                // are scaled up as well. For example, a 1150 × 400 point image on a 575 × 822 page
                // gives ratios 2 and about 0.49. Dividing by 2 yields 575 × 200.
                double proportionX = imgWidth / pageWidth;
                double proportionY = imgHeight / pageHeight;

                // take bigger proportion (image should fit page)
                double proportionBig = Math.Max(proportionX, proportionY);

                // calculate proportional image sizes for display
                double newImgWidth = imgWidth / proportionBig;
                double newImgHeight = imgHeight / proportionBig;

                double resultWidth = newImgWidth;
                resultHeight = newImgHeight;

                gfx.DrawImage(image, startX, startY, resultWidth, resultHeight);
            }

            // Truncated to an int, because the caller tracks the position as int.
            return (int)(startY + resultHeight);
        }

        #endregion
    }
}
