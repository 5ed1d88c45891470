/*
 * Packs a license id and plan into a fixed nine-byte form, parses it back with length and plan
 * checks, and formats both for display.
 */
namespace LocalPDFKit.Licensing;

public readonly record struct LicensePayload(ulong LicenseId, LicensePlan Plan)
{
    public const int ByteLength = 8 + 1;

    public byte[] ToBytes()
    {
        var bytes = new byte[ByteLength];
        // Native byte order, matching the BitConverter read in TryFromBytes.
        BitConverter.TryWriteBytes(bytes.AsSpan(0, 8), LicenseId);
        bytes[8] = (byte)Plan;
        return bytes;
    }

    public static bool TryFromBytes(ReadOnlySpan<byte> bytes, out LicensePayload payload)
    {
        payload = default;

        if (bytes.Length != ByteLength)
        {
            return false;
        }

        var planByte = (LicensePlan)bytes[8];
        // Any other plan byte fails parsing.
        if (planByte is not (LicensePlan.SingleDevice or LicensePlan.MultiDevice))
        {
            return false;
        }

        payload = new LicensePayload(
            BitConverter.ToUInt64(bytes[..8]),
            planByte);
        return true;
    }

    public string PlanDisplayName => Plan switch
    {
        LicensePlan.SingleDevice => "Single Device",
        LicensePlan.MultiDevice => "Multi Device (up to 3)",
        _ => "Unknown"
    };

    /// <summary>
    /// Pads to sixteen uppercase hex digits, so 255 shows as 00000000000000FF.
    /// </summary>
    public string LicenseIdDisplay => LicenseId.ToString("X16");
}
