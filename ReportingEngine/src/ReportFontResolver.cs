using System;
using System.IO;
using PdfSharp.Fonts;

namespace ReportingEngine
{
    /// <summary>
    /// Font files of the PDF report. PDFsharp 6 finds no fonts by itself; the report asks only for
    /// Verdana, regular and bold, which is read from the Windows fonts folder, and elsewhere (Mono on
    /// Linux) from DejaVu Sans of Debian's fonts-dejavu-core. The face name is the file's path.
    /// </summary>
    internal class ReportFontResolver : IFontResolver
    {
        private const string DejaVuFolder = "/usr/share/fonts/truetype/dejavu";

        /// <summary>
        /// Must run before the first XFont is made.
        /// </summary>
        public static bool Register()
        {
            if (GlobalFontSettings.FontResolver == null)
            {
                GlobalFontSettings.FontResolver = new ReportFontResolver();
            }
            return true;
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            var fontFile = Environment.OSVersion.Platform == PlatformID.Win32NT
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), isBold ? "verdanab.ttf" : "verdana.ttf")
                : Path.Combine(DejaVuFolder, isBold ? "DejaVuSans-Bold.ttf" : "DejaVuSans.ttf");
            return new FontResolverInfo(fontFile);
        }

        public byte[] GetFont(string faceName)
        {
            return File.ReadAllBytes(faceName);
        }
    }
}
