/*
 * Tracks a seven-day trial start time per machine in HMAC-tagged markers. GetStatus reads every
 * stored copy and keeps those whose tag and machine hash check out. It takes the earliest start,
 * writes it back to all locations, and derives the expiry and the days left. The result is cached
 * on the instance, so later calls skip the store.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace LocalPDFKit.Licensing;

public sealed class TrialService : ITrialService
{
    private const string StoreName = "trial";
    private const byte Version = 1;
    private const int TrialDays = 7;

    private const int MachineHashUtf8Length = 64;
    /// <summary>
    /// The marker holds a version byte, 64 space-padded ASCII hash bytes, 8 tick bytes, then the
    /// 32-byte HMAC-SHA256 tag.
    /// </summary>
    private const int MarkerLength = 1 + MachineHashUtf8Length + 8 + 32;   // 105

    private TrialStatus? _cached;

    public TrialStatus GetStatus()
    {
        if (_cached is not null) return _cached;

        string machineId = MachineIdentity.GetMachineIdHash();
        var now = DateTime.UtcNow;

        var candidates = RedundantStore.ReadAll(StoreName)
            .Select(blob => TryParse(blob, machineId))
            .Where(dt => dt is not null)
            .Select(dt => dt!.Value)
            .ToList();

        // Taking the minimum means a newer or re-created marker cannot push the start later. With
        // no valid marker, the trial begins now.
        DateTime startedUtc = candidates.Count > 0 ? candidates.Min() : now;   // earliest surviving start wins
        RedundantStore.WriteAll(StoreName, Build(machineId, startedUtc));        // rewrites every location

        double elapsed = (now - startedUtc).TotalDays;
        bool expired = elapsed >= TrialDays;
        // For example, 2.5 days elapsed floors to 2, leaving 5. A start in the future clamps
        // elapsed to 0, giving 7 and not expired.
        int remaining = Math.Max(0, TrialDays - (int)Math.Floor(Math.Max(0, elapsed)));

        _cached = new TrialStatus(startedUtc, expired, remaining);
        return _cached;
    }

    private static byte[] Build(string machineId, DateTime startedUtc)
    {
        // Padding and then slicing fixes the hash field at 64 characters; TryParse trims the
        // padding back off.
        byte[] machineUtf8 = Encoding.ASCII.GetBytes(machineId.PadRight(MachineHashUtf8Length)[..MachineHashUtf8Length]);
        var body = new byte[1 + MachineHashUtf8Length + 8];          // version + machine hash + startedUtc.Ticks(long LE)
        body[0] = Version;
        machineUtf8.CopyTo(body, 1);
        BitConverter.TryWriteBytes(body.AsSpan(1 + MachineHashUtf8Length, 8), startedUtc.Ticks);

        byte[] tag = HMACSHA256.HashData(LicenseConstants.TrialHmacKey, body);
        var marker = new byte[MarkerLength];
        body.CopyTo(marker, 0);
        tag.CopyTo(marker, body.Length);
        return marker;
    }

    private static DateTime? TryParse(byte[] marker, string expectedMachineId)
    {
        if (marker.Length != MarkerLength || marker[0] != Version) return null;

        ReadOnlySpan<byte> body = marker.AsSpan(0, 1 + MachineHashUtf8Length + 8);
        ReadOnlySpan<byte> tag = marker.AsSpan(body.Length, 32);
        byte[] expectedTag = HMACSHA256.HashData(LicenseConstants.TrialHmacKey, body);
        // The tag is checked before any field is read, using a constant-time comparison.
        if (!CryptographicOperations.FixedTimeEquals(tag, expectedTag)) return null;      // wrong key / mismatched format

        string markerMachine = Encoding.ASCII.GetString(marker, 1, MachineHashUtf8Length).TrimEnd();
        if (!string.Equals(markerMachine, expectedMachineId, StringComparison.Ordinal)) return null;   // marker from a different machine

        long ticks = BitConverter.ToInt64(body[(1 + MachineHashUtf8Length)..]);
        // Ticks outside DateTime's range throw, and that marker is then ignored.
        try { return new DateTime(ticks, DateTimeKind.Utc); }
        catch (Exception) { return null; }
    }
}
