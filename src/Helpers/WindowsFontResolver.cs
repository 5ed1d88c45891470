/*
 * Supplies TrueType data for PdfSharpCore text by mapping every requested family to an Arial face
 * chosen from the bold and italic flags, then reading that face's file from the Windows Fonts
 * folder. ResolveTypeface picks the face name and GetFont turns it into bytes, trying fallback
 * fonts in a fixed order.
 */
using PdfSharpCore.Fonts;

namespace LocalPDFKit.Helpers
{
    /// <summary>
    /// Font resolver for PdfSharpCore that serves Arial faces from the system Fonts folder,
    /// falling back to other common Windows fonts when a face is missing.
    /// </summary>
    public sealed class WindowsFontResolver : IFontResolver
    {
        private static readonly string FontsDir =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Fonts");

        private const string Regular = "arial";
        private const string Bold = "arialbd";
        private const string Italic = "ariali";
        private const string BoldItalic = "arialbi";

        public string DefaultFontName => "Arial";

        public static void Register()
        {
            GlobalFontSettings.FontResolver = new WindowsFontResolver();
            // One call sets up both the font resolver and the image source.
            ImageSharp3ImageSource.Register();
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            // familyName is ignored; for example, bold and not italic yields arialbd.
            string face = (isBold, isItalic) switch
            {
                (true, true) => BoldItalic,
                (true, false) => Bold,
                (false, true) => Italic,
                _ => Regular
            };
            return new FontResolverInfo(face);
        }

        public byte[] GetFont(string faceName)
        {
            // Candidates are tried in order and the first file that exists wins, for example
            // arialbd.ttf, then arial.ttf, then segoeui.ttf; if none exists an exception is
            // thrown.
            foreach (string candidate in Candidates(faceName))
            {
                string path = Path.Combine(FontsDir, candidate);
                if (File.Exists(path)) return File.ReadAllBytes(path);
            }
            throw new InvalidOperationException($"No usable system font found in {FontsDir}");
        }

        private static IEnumerable<string> Candidates(string faceName)
        {
            yield return faceName + ".ttf";
            yield return "arial.ttf";
            yield return "segoeui.ttf";
            yield return "calibri.ttf";
            yield return "tahoma.ttf";
        }
    }
}
