/*
 * Holds a photo's name, source, quantity and selected flag as settable values.
 */
namespace Fit.Base.Utils;

public class Photo
{
    public string Name { get; set; }

    public int Quantity { get; set; }

    public bool Selected { get; set; }

    public string Src { get; set; }
}
