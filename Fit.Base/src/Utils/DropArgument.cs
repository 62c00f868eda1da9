/*
 * Carries an element id, a target id, a content flag and X and Y offsets as settable data.
 */
namespace Fit.Base.Utils;

public class DropArgument
{
    public string ElementId { get; set; }

    public bool IsContent { get; set; }

    public string TargetId { get; set; }

    public double XOffset { get; set; }

    public double YOffset { get; set; }
}
