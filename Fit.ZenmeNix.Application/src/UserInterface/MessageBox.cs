namespace Fit.ZenmeNix.Application.UserInterface
{
  /// <summary>
  /// Message box
  /// </summary>
  public class MessageBox
  {
    /// <summary>
    /// Title
    /// </summary>
    public string Title { get; init; }

    /// <summary>
    /// Message
    /// </summary>
    public string Message { get; init; }

    /// <summary>
    /// Yes text
    /// </summary>
    public string YesText { get; init; }

    /// <summary>
    /// No text
    /// </summary>
    public string NoText { get; init; }

    /// <summary>
    /// Cancel text
    /// </summary>
    public string CancelText { get; init; }
  }
}
