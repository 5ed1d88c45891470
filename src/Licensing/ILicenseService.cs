namespace LocalPDFKit.Licensing;

/// <summary>
/// The licence state of this installation and the activation of a key.
/// </summary>
public interface ILicenseService
{
    bool IsLicensed { get; }

    /// <summary>The accepted key's payload, or null while unlicensed.</summary>
    LicensePayload? License { get; }

    /// <summary>
    /// Checks the key and, when it is valid, saves it and licenses the app; otherwise error
    /// says why.
    /// </summary>
    bool TryActivate(string key, out string error);
}
