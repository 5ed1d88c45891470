namespace LocalPDFKit.Licensing;

/// <summary>
/// Thrown when an operation goes past a trial limit; the message tells the user why.
/// </summary>
public sealed class LicenseLimitException(string message) : Exception(message);
