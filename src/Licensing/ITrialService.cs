namespace LocalPDFKit.Licensing;

/// <summary>
/// The trial period of this machine.
/// </summary>
public interface ITrialService
{
    TrialStatus GetStatus();
}
