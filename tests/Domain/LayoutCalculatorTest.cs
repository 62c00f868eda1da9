/*
 * Lays out two landscape photos (3:2) and one portrait photo (2:3) in a 300×200 area with padding
 * 10. It checks the first layout CalculateLayouts returns: one rect per photo, each inside 10..290
 * by 10..190, orientations kept, and no two overlapping.
 */
using Fit.ZenmeNix.Domain.Helper;
using Fit.ZenmeNix.Domain.Helper.WBase;

namespace Fit.Test.Domain;

public class LayoutCalculatorTest
{
    [Fact]
    public void PlacesEachPhotoInItsOwnRectInsideThePaddedArea()
    {
        var photos = new[] { (3.0, 2.0), (3.0, 2.0), (2.0, 3.0) }.Select(x => new LayoutPhoto { Width = x.Item1, Height = x.Item2 }).ToList();

        var best = LayoutCalculator.CalculateLayouts(photos, new Rect(0, 0, 300, 200), 10).First();

        Assert.Equal(3, best.Rects.Count);
        Assert.All(best.Rects, r => Assert.True(r.X >= 10 && r.Y >= 10 && r.X + r.Width <= 290 && r.Y + r.Height <= 190, r.ToString()));
        // Two landscape rects and one portrait rect, none overlapping another.
        Assert.Equal(2, best.Rects.Count(r => r.Width > r.Height));
        // Pairs each rect with every later one (3 rects give 3 pairs). Each pair must be fully
        // apart on the x or y axis; touching edges are allowed.
        Assert.All(best.Rects.SelectMany((a, i) => best.Rects.Skip(i + 1).Select(b => (a, b))),
            p => Assert.True(p.a.X + p.a.Width <= p.b.X || p.b.X + p.b.Width <= p.a.X || p.a.Y + p.a.Height <= p.b.Y || p.b.Y + p.b.Height <= p.a.Y));
    }
}
