/*
 * Runs the PDF, rendering and image-to-PDF services against files it generates in a temp folder
 * and records one PASS or FAIL line per check. Run registers fonts, builds the services and two
 * sample PDFs, then hands each check to Step, which turns any exception, including a failed
 * Assert, into a logged failure and lets later checks continue. Log and _failures are static and
 * shared by all steps. Several checks read files written by earlier ones (merged.pdf,
 * protected.pdf), so their order matters. The log is written at the end and Run returns true only
 * when no failure was counted.
 */
using System.IO;
using System.Text;
using System.Windows.Media.Imaging;
using LocalPDFKit.Services;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.IO;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace LocalPDFKit.Helpers
{
    /// <summary>
    /// Headless end-to-end verification of every core engine.
    /// Results are written to %TEMP%\LocalPDFKit_SelfTest\selftest.log
    /// </summary>
    public static class SelfTest
    {
        /// <summary>
        /// Collects PASS and FAIL lines in the order the steps run; it reaches disk only at the end
        /// of Run.
        /// </summary>
        private static readonly StringBuilder Log = new();
        /// <summary>
        /// Incremented by Fail, both for failed steps and for a fatal error; Run's result is
        /// whether it is still zero.
        /// </summary>
        private static int _failures;

        public static bool Run()
        {
            string dir = Path.Combine(Path.GetTempPath(), "LocalPDFKit_SelfTest");
            // Created before the try block, so a failure here throws out of Run instead of being
            // logged.
            Directory.CreateDirectory(dir);

            try
            {
                // Must run before CreateSamplePdf, whose Arial text is resolved through the font
                // resolver registered here.
                WindowsFontResolver.Register();

                IPdfService pdf = new PdfService();
                IPdfRenderService render = new PdfRenderService();
                IImageToPdfService imagesToPdf = new ImageToPdfService();
                // A Progress with no handler, so the services get a valid reporter but their
                // reports go nowhere.
                var progress = new Progress<int>();

                // Three-page and two-page inputs; their counts are the basis of every page-count
                // assertion below.
                string a = CreateSamplePdf(Path.Combine(dir, "a.pdf"), 3, "Doc A");
                string b = CreateSamplePdf(Path.Combine(dir, "b.pdf"), 2, "Doc B");

                Step("Range parser", () =>
                {
                    // With 6 pages, 1-2, 4 and an open-ended 5- would expand to 1,2,4,5,6, which
                    // matches the assertion's count of five, first entry 1 and fourth entry 5.
                    var list = PdfService.ParsePageRanges("1-2, 4, 5-", 6);
                    var expanded = PdfService.ExpandRanges(list);
                    Assert(expanded.Count == 5 && expanded[0] == 1 && expanded[3] == 5,
                        "unexpected expansion: " + string.Join(',', expanded));
                });

                Step("Merge (3+2 → 5 pages)", () =>
                {
                    string output = Path.Combine(dir, "merged.pdf");
                    pdf.Merge(new[] { a, b }, output, progress, CancellationToken.None);
                    Assert(pdf.GetPageCount(output) == 5, "page count mismatch");
                });

                Step("Split combine (1-2,5 → 3 pages)", () =>
                {
                    // Reads the merge step's output, so if Merge failed this step fails too.
                    string input = Path.Combine(dir, "merged.pdf");
                    string output = Path.Combine(dir, "split.pdf");
                    var ranges = PdfService.ParsePageRanges("1-2,5", 5);
                    // Pages 1, 2 and 5 of the five-page merge go into one file, hence three pages.
                    pdf.Split(input, ranges, combineIntoOne: true, output, null, progress, CancellationToken.None);
                    Assert(pdf.GetPageCount(output) == 3, "page count mismatch");
                });

                Step("Split per-range files", () =>
                {
                    string input = Path.Combine(dir, "merged.pdf");
                    string outDir = Path.Combine(dir, "split_parts");
                    var ranges = PdfService.ParsePageRanges("1-2,4-5", 5);
                    // With combineIntoOne false the output argument is a folder, and each range,
                    // 1-2 and 4-5, should yield its own file.
                    pdf.Split(input, ranges, combineIntoOne: false, outDir, null, progress, CancellationToken.None);
                    Assert(Directory.GetFiles(outDir, "*.pdf").Length == 2, "expected 2 output files");
                });

                Step("Rotate page 1 by 90°", () =>
                {
                    string output = Path.Combine(dir, "rotated.pdf");
                    // Page indexes are zero-based here: index 0 is the first page, and the second
                    // page is checked to stay unrotated.
                    pdf.RotatePages(a, output, new HashSet<int> { 0 }, 90);
                    using var doc = PdfReader.Open(output, PdfDocumentOpenMode.ReadOnly);
                    Assert(doc.Pages[0].Rotate == 90 && doc.Pages[1].Rotate == 0,
                        $"rotation wrong: {doc.Pages[0].Rotate}/{doc.Pages[1].Rotate}");
                });

                Step("Organize reorder + delete ([2,0] of 3)", () =>
                {
                    string output = Path.Combine(dir, "organized.pdf");
                    // The order list keeps pages 3 and 1 of the three and drops page 2; only the
                    // resulting count of two is checked.
                    pdf.OrganizePages(a, output, new[] { 2, 0 });
                    Assert(pdf.GetPageCount(output) == 2, "page count mismatch");
                });

                Step("Protect → requires password", () =>
                {
                    string output = Path.Combine(dir, "protected.pdf");
                    pdf.Protect(a, output, "secret123", null);
                    Assert(pdf.IsEncrypted(output), "file should be encrypted");
                    // Opening with the password shows the encrypted file is still readable, not
                    // merely locked.
                    Assert(pdf.GetPageCount(output, "secret123") == 3, "cannot open with password");
                });

                Step("Unlock → opens without password", () =>
                {
                    string input = Path.Combine(dir, "protected.pdf");
                    string output = Path.Combine(dir, "unlocked.pdf");
                    // Depends on protected.pdf from the previous step and the same password.
                    pdf.Unlock(input, output, "secret123");
                    Assert(pdf.GetPageCount(output) == 3, "unlocked file not readable");
                    Assert(!pdf.IsEncrypted(output), "file should no longer be encrypted");
                });

                Step("Watermark + page numbers", () =>
                {
                    string output = Path.Combine(dir, "annotated.pdf");
                    var wm = new WatermarkOptions("TEST", 40, 0.2, WatermarkPlacement.Diagonal);
                    var pn = new PageNumberOptions(PageNumberPosition.BottomCenter, "{page} / {total}", 11, 1);
                    // Only the page count is checked; the drawn watermark and numbers are not
                    // inspected.
                    pdf.Annotate(a, output, wm, pn, null, progress, CancellationToken.None);
                    Assert(pdf.GetPageCount(output) == 3, "page count mismatch");
                });

                Step("Metadata round-trip", () =>
                {
                    string output = Path.Combine(dir, "meta.pdf");
                    pdf.SetMetadata(a, output, new PdfMetadata("Self Test Doc", "LocalPDF Kit", "Testing", "a,b", "SelfTest"), null);
                    var m = pdf.GetMetadata(output);
                    // Only Title and Author are compared; the other three metadata fields are not
                    // checked.
                    Assert(m.Title == "Self Test Doc" && m.Author == "LocalPDF Kit", "metadata mismatch: " + m.Title);
                });

                Step("Render thumbnail", () =>
                {
                    BitmapSource bmp = render.RenderThumbnail(a, 0, 200);
                    Assert(bmp.PixelWidth > 0 && bmp.PixelHeight > 0, "empty thumbnail");
                });

                Step("Export page as PNG", () =>
                {
                    string output = Path.Combine(dir, "page1.png");
                    render.RenderPageToFile(a, 0, output, ExportImageFormat.Png, 96);
                    // A size above 1000 bytes is taken as evidence that a real page image, not an
                    // empty file, was written.
                    Assert(new FileInfo(output).Length > 1000, "png too small");
                });

                Step("Compress (Low)", () =>
                {
                    string output = Path.Combine(dir, "compressed.pdf");
                    render.Compress(a, output, CompressQuality.Low, null, progress, CancellationToken.None);
                    // Compression is checked only for keeping all three pages, not for producing a
                    // smaller file.
                    Assert(pdf.GetPageCount(output) == 3, "page count mismatch");
                });

                Step("Images → PDF (PNG + generated JPG)", () =>
                {
                    string png = Path.Combine(dir, "img1.png");
                    string jpg = Path.Combine(dir, "img2.jpg");
                    // The images are generated with ImageSharp, one landscape PNG and one portrait
                    // JPEG, so the step needs no image files on disk.
                    using (var img = new Image<Rgba32>(320, 200, new Rgba32(200, 30, 30))) img.SaveAsPng(png);
                    using (var img = new Image<Rgba32>(200, 400, new Rgba32(30, 30, 200))) img.SaveAsJpeg(jpg);

                    string output = Path.Combine(dir, "images.pdf");
                    var opts = new ImageToPdfOptions(ImagePageSizeMode.FitA4, ImagePageOrientation.Auto, 24, false);
                    imagesToPdf.Convert(new[] { png, jpg }, output, opts, progress, CancellationToken.None);
                    // One page per input image is expected.
                    Assert(pdf.GetPageCount(output) == 2, "page count mismatch");
                });
            }
            catch (Exception ex)
            {
                // Reached only by exceptions outside a Step, such as while creating the sample
                // PDFs; it counts as one failure and skips every remaining step.
                Fail("FATAL", ex);
            }

            string summary = $"Self-test finished. Failures: {_failures}";
            Log.AppendLine(summary);
            // Written even after a fatal error, replacing any log left by an earlier run.
            File.WriteAllText(Path.Combine(dir, "selftest.log"), Log.ToString());
            return _failures == 0;
        }

        private static string CreateSamplePdf(string path, int pages, string label)
        {
            using var doc = new PdfDocument();
            for (int i = 0; i < pages; i++)
            {
                PdfPage page = doc.AddPage();
                using XGraphics g = XGraphics.FromPdfPage(page);
                // Each page gets the label and its one-based number, so the last page of a reads
                // Doc A — page 3.
                g.DrawString($"{label} — page {i + 1}", new XFont("Arial", 22, XFontStyle.Regular),
                             XBrushes.Black, new XPoint(48, 80));
            }
            doc.Save(path);
            return path;
        }

        private static void Step(string name, Action action)
        {
            try
            {
                // An exception from the action or from Assert is caught below, so one failing step
                // never stops the others.
                action();
                Log.AppendLine($"PASS  {name}");
            }
            catch (Exception ex)
            {
                Fail(name, ex);
            }
        }

        private static void Assert(bool condition, string message)
        {
            // Failure is signalled by throwing, which Step catches and reports through Fail.
            if (!condition) throw new InvalidOperationException("ASSERT: " + message);
        }

        private static void Fail(string name, Exception ex)
        {
            _failures++;
            // Only the exception type and message are logged, not the stack trace.
            Log.AppendLine($"FAIL  {name}: {ex.GetType().Name}: {ex.Message}");
        }
    }
}
