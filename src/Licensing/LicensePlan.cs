namespace LocalPDFKit.Licensing;

/// <summary>
/// Plan byte carried in a license key.
/// </summary>
public enum LicensePlan : byte
{
    SingleDevice = 1,
    MultiDevice = 2
}
