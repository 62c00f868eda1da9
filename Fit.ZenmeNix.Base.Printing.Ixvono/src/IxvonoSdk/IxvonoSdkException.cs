namespace Fit.ZenmeNix.Base.Printing.Ixvono.IxvonoSdk;

/// <summary>
/// Raised for SDK-level failures.
/// </summary>
public class IxvonoSdkException : ApplicationException
{
    /// <summary>
    /// Sets the message of the exception.
    /// </summary>
    /// <param name="message">The message of the exception.</param>
    public IxvonoSdkException(string message) : base(message) { }
    public IxvonoSdkException() : base() { }
}
