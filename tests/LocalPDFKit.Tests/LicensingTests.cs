/*
 * Tests the trial period, the trial limits on PDF operations, compression and image conversion,
 * and licence-key activation, using the real services on this machine. Trial tests delete the
 * marker files, may write a hand-built marker to every location through RedundantStore, then read
 * TrialService.GetStatus. The limit tests wrap real engines in the trial decorators with a new
 * LicenseService and expect refusal above five pages or images.
 */
using System.Security.Cryptography;
using System.Text;
using LocalPDFKit.Licensing;
using LocalPDFKit.Services;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Xunit;

namespace LocalPDFKit.Tests;

/// <summary>
/// Trial, trial limits and key activation. One class, so the tests that share the machine's
/// trial store never run at the same time; each clears the store first, so order does not matter.
/// </summary>
public class LicensingTests
{
    // --- Trial ---

    [Fact]
    public void NewTrial_LastsSevenDays_AndIsWrittenToEveryLocation()
    {
        ClearTrialStore();
        TrialStatus status = new TrialService().GetStatus();

        Assert.False(status.IsExpired);
        Assert.Equal(7, status.DaysRemaining);
        // A new trial is written to both store locations, so ReadAll finds two copies.
        Assert.Equal(2, RedundantStore.ReadAll("trial").Count);
    }

    [Fact]
    public void MarkerStartedEightDaysAgo_IsExpired()
    {
        ClearTrialStore();
        // A correctly tagged marker started eight days back is past the seven-day trial, so the
        // status is expired and DaysRemaining is 0 rather than negative.
        RedundantStore.WriteAll("trial", Marker(DateTime.UtcNow.AddDays(-8), LicenseConstants.TrialHmacKey));
        TrialStatus status = new TrialService().GetStatus();

        Assert.True(status.IsExpired);
        Assert.Equal(0, status.DaysRemaining);
    }

    [Fact]
    public void MarkerWithWrongTag_IsIgnored()
    {
        ClearTrialStore();
        // A marker whose tag was computed with another key is treated as absent. The service then
        // starts a new trial at the current time, which the one-minute window below checks.
        RedundantStore.WriteAll("trial", Marker(DateTime.UtcNow.AddDays(-8), new byte[32]));
        TrialStatus status = new TrialService().GetStatus();

        Assert.False(status.IsExpired);
        Assert.Equal(7, status.DaysRemaining);
        Assert.True(DateTime.UtcNow - status.StartedUtc < TimeSpan.FromMinutes(1));
    }

    // --- Limits while unlicensed ---

    [Fact]
    public void Compress_RefusesSixPages_AndPassesFive()
    {
        string dir = TestEnvironment.NewFolder();
        var render = new TrialLimitingRenderService(new PdfRenderService(), new LicenseService());
        string output = Path.Combine(dir, "out.pdf");

        Assert.Throws<LicenseLimitException>(() => render.Compress(
            SamplePdf(dir, 6), output, CompressQuality.Low, null, new Progress<int>(), CancellationToken.None));
        // A refused compress must leave no output file, which also leaves the same path free for
        // the five-page run.
        Assert.False(File.Exists(output));

        render.Compress(SamplePdf(dir, 5), output, CompressQuality.Low, null, new Progress<int>(), CancellationToken.None);
        Assert.True(File.Exists(output));
    }

    [Fact]
    public void PdfOperation_RefusesSixPages()
    {
        string dir = TestEnvironment.NewFolder();
        var pdf = new TrialLimitingPdfService(new PdfService(), new LicenseService());
        string output = Path.Combine(dir, "out.pdf");

        var error = Assert.Throws<LicenseLimitException>(() =>
            pdf.RotatePages(SamplePdf(dir, 6), output, new HashSet<int> { 0 }, 90));
        // The full message is compared, so changing the wording or the limit in
        // TrialLimitingPdfService breaks this test.
        Assert.Equal("Trial version works with PDFs up to 5 pages. Enter a license key to remove this limit.", error.Message);
        Assert.False(File.Exists(output));
    }

    [Fact]
    public void ImagesToPdf_RefusesSixImages()
    {
        string dir = TestEnvironment.NewFolder();
        var images = new List<string>();
        for (int i = 0; i < 6; i++)
        {
            using var image = new Image<Rgba32>(4, 4);
            images.Add(Path.Combine(dir, $"{i}.png"));
            image.SaveAsPng(images[i]);
        }
        var imageToPdf = new TrialLimitingImageToPdfService(new ImageToPdfService(), new LicenseService());
        var options = new ImageToPdfOptions(ImagePageSizeMode.MatchImage, ImagePageOrientation.Auto, 0, false);

        Assert.Throws<LicenseLimitException>(() => imageToPdf.Convert(
            images, Path.Combine(dir, "out.pdf"), options, new Progress<int>(), CancellationToken.None));
    }

    // --- Activation ---

    [Fact]
    public void TryActivate_RejectsEmptyAndUnsignedKeys()
    {
        var license = new LicenseService();
        byte[] payload = new LicensePayload(42, LicensePlan.SingleDevice).ToBytes();
        // A freshly generated P-256 key yields a well-formed signature that was not made by the
        // licence signing key.
        using var otherKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        byte[] otherSignature = otherKey.SignData(payload, HashAlgorithmName.SHA256);

        // A key of whitespace only gets its own message.
        Assert.False(license.TryActivate("  ", out string error));
        Assert.Equal("Enter a license key.", error);
        // The payload plus a signature-sized block and the payload plus the foreign signature both
        // give the generic invalid-key message, and neither activates.
        Assert.False(license.TryActivate(Convert.ToBase64String([.. payload, .. new byte[64]]), out error));
        Assert.Equal("This license key is not valid.", error);
        Assert.False(license.TryActivate(Convert.ToBase64String([.. payload, .. otherSignature]), out error));
        Assert.Equal("This license key is not valid.", error);
        Assert.False(license.IsLicensed);
    }

    private static void ClearTrialStore()
    {
        foreach (var folder in new[] { Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolder.ApplicationData })
        {
            // Deletes the .trial file under the app folder in both local and roaming application
            // data. A missing file is skipped.
            string path = Path.Combine(Environment.GetFolderPath(folder), "LocalPDFKit", ".trial");
            if (File.Exists(path)) File.Delete(path);
        }
    }

    /// <summary>A marker laid out as TrialService does, tagged with the given HMAC key.</summary>
    private static byte[] Marker(DateTime startedUtc, byte[] hmacKey)
    {
        // Layout: byte 0 set to 1, then 64 ASCII bytes of the machine id hash padded with spaces,
        // then the start ticks in the 8 bytes from offset 65 in machine byte order. The 32-byte
        // HMAC-SHA256 of those 73 bytes follows.
        var body = new byte[1 + 64 + 8];
        body[0] = 1;
        Encoding.ASCII.GetBytes(MachineIdentity.GetMachineIdHash().PadRight(64)).CopyTo(body, 1);
        BitConverter.TryWriteBytes(body.AsSpan(65), startedUtc.Ticks);
        return [.. body, .. HMACSHA256.HashData(hmacKey, body)];
    }

    private static string SamplePdf(string dir, int pages) =>
        TestEnvironment.SamplePdf(Path.Combine(dir, $"{pages}pages.pdf"), pages);
}
