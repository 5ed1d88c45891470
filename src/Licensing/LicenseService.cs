using System.Security.Cryptography;

namespace LocalPDFKit.Licensing;

/// <summary>
/// Verifies license keys: Base64 of the payload bytes followed by their ECDSA P-256 SHA-256
/// signature (IEEE P1363). An accepted key is saved and verified again on the next start.
/// </summary>
public sealed class LicenseService : ILicenseService
{
    private const int SignatureLength = 64;

    private static readonly string KeyPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LocalPDFKit", "license.key");

    public LicenseService()
    {
        // A saved key counts only if it still verifies; a missing or unreadable file leaves the app unlicensed.
        try
        {
            if (File.Exists(KeyPath) && TryVerify(File.ReadAllText(KeyPath), out var payload))
                License = payload;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { }
    }

    public bool IsLicensed => License is not null;

    public LicensePayload? License { get; private set; }

    public bool TryActivate(string key, out string error)
    {
        if (string.IsNullOrWhiteSpace(key))
        {
            error = "Enter a license key.";
            return false;
        }
        if (!TryVerify(key, out var payload))
        {
            error = "This license key is not valid.";
            return false;
        }

        // The key stays active for this run even if it cannot be saved.
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(KeyPath)!);
            File.WriteAllText(KeyPath, key.Trim());
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { }

        License = payload;
        error = "";
        return true;
    }

    private static bool TryVerify(string key, out LicensePayload payload)
    {
        payload = default;

        // Dashes and white space only group the key for reading.
        string text = string.Concat(key.Where(c => c != '-' && !char.IsWhiteSpace(c)));
        var bytes = new byte[LicensePayload.ByteLength + SignatureLength];
        if (!Convert.TryFromBase64String(text, bytes, out int written) || written != bytes.Length)
            return false;

        ReadOnlySpan<byte> data = bytes.AsSpan(0, LicensePayload.ByteLength);
        using var ecdsa = ECDsa.Create();
        ecdsa.ImportSubjectPublicKeyInfo(LicenseConstants.LicensePublicKey, out _);
        if (!ecdsa.VerifyData(data, bytes.AsSpan(LicensePayload.ByteLength), HashAlgorithmName.SHA256,
                DSASignatureFormat.IeeeP1363FixedFieldConcatenation))
            return false;

        return LicensePayload.TryFromBytes(data, out payload);
    }
}
