using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using ReportingEngine;
using Xunit;

namespace MiraNeo.Tests
{
    /// <summary>
    /// The PDF report of a data folder through ReportingController, in a temporary folder. The view
    /// helper the program holds (ReportingControllerViewHelper) needs WPF's BindingOperations, so
    /// the tests take its base class, which holds the items, the config and the export.
    /// </summary>
    public class ReportingTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "miraneo-report-" + Guid.NewGuid().ToString("N"));

        public ReportingTests()
        {
            Directory.CreateDirectory(_root);
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        private string ReportFile => Path.Combine(_root, "reporting", "report.pdf");

        private static Bitmap CreateImage()
        {
            var bitmap = new Bitmap(200, 100);
            using (var g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.White);
                g.FillEllipse(Brushes.DarkBlue, 20, 10, 160, 80);
            }
            return bitmap;
        }

        // The page's drawing operators; the report's fonts are WinAnsi-encoded, so its text is plain.
        private static string PageText(PdfPage page)
        {
            return Encoding.ASCII.GetString(page.Contents.CreateSingleContent().Stream.UnfilteredValue);
        }

        [Fact]
        public void ScreenshotsAndImagesAreExportedAsPdfAndKeptOverARestart()
        {
            var controller = new ReportingController();
            controller.Init(_root);
            Assert.True(controller.IsReportEmpty);

            // As AddCurrentViewToReport hands on a screenshot, and AddExternalImageToReport an image.
            using (var image = CreateImage())
            using (var screenshot = new MemoryStream())
            {
                image.Save(screenshot, ImageFormat.Png);
                controller.AddItem(screenshot, "Shot-1", "first");
                controller.AddItem(screenshot, "Shot-2", "second");
                controller.AddItem(image, "Shot-3", "third");
            }
            Assert.False(controller.IsReportEmpty);

            controller.GenerateReport();

            Assert.True(controller.IsReportGenerated);
            using (var pdf = PdfReader.Open(ReportFile, PdfDocumentOpenMode.Import))
            {
                // Two items fit on a page (a new page starts past half its height).
                Assert.Equal(2, pdf.PageCount);
                Assert.Equal("MIRA NEO Report", pdf.Info.Title);
                string firstPage = PageText(pdf.Pages[0]);
                Assert.Contains("(Shot-1) Tj", firstPage);
                Assert.Contains("(first) Tj", firstPage);
                Assert.Contains("(Shot-2) Tj", firstPage);
                Assert.Contains("(Shot-3) Tj", PageText(pdf.Pages[1]));
            }

            var restarted = new ReportingController();
            restarted.Init(_root);
            Assert.True(restarted.IsReportGenerated);
            Assert.Equal(new[] { "Shot-1", "Shot-2", "Shot-3" }, restarted.GetReportItems().Select(i => i.Title));

            // A change to the items drops the PDF, which no longer matches them.
            restarted.RemoveItem(0);
            Assert.False(restarted.IsReportGenerated);
            Assert.False(File.Exists(ReportFile));
            // Items added within one second have images of their own, which outlive the removed one.
            Assert.All(restarted.GetReportItems(), i => Assert.True(File.Exists(i.FileName), i.Title + " lost its image"));
        }

        [Fact]
        public void EmptyReportAndMissingBasePathMakeNoReport()
        {
            var unset = new ReportingController();
            using (var screenshot = new MemoryStream(new byte[] { 1, 2, 3 }))
            {
                Assert.Null(unset.AddItem(screenshot, "title"));
            }

            var controller = new ReportingController();
            controller.Init(_root);
            Assert.True(controller.IsReportEmpty);

            // A document without pages cannot be saved: no file, and the report stays not generated.
            controller.GenerateReport();
            Assert.False(controller.IsReportGenerated);
            Assert.False(File.Exists(ReportFile));
        }
    }
}
