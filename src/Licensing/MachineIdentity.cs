using System.Security.Cryptography;
using System.Text;

namespace LocalPDFKit.Licensing;

/// <summary>
/// Identifies this machine for the trial marker.
/// </summary>
internal static class MachineIdentity
{
    /// <summary>Upper-case hex SHA-256 (64 characters) of the machine name in UTF-8.</summary>
    public static string GetMachineIdHash()
        => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(Environment.MachineName)));
}
