namespace LocalPDFKit.Licensing;

/// <summary>
/// Snapshot of trial state.
/// </summary>
public sealed record TrialStatus(DateTime StartedUtc, bool IsExpired, int DaysRemaining);
