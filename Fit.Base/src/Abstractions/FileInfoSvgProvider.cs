/*
 * Picks one image file from a set keyed by size and wraps it in an SVG image element sized to the
 * request. When the set is empty it returns a half-transparent gray rectangle instead. The file is
 * referenced by an /api/files/ URL or, when embedding is asked for, inlined as base64 data.
 */
using Svg;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
namespace Fit.Base.Abstractions;

public class FileInfoSvgProvider : SvgElementSvgProvider
{
    private readonly IDictionary<int, FileInfo> _files;
    public FileInfoSvgProvider(IDictionary<int, FileInfo> files)
    {
        _files = files;
    }

    protected override SvgElement GetSvgElement(ISvgProvider.GetSvgArgs args)
    {
        if (_files.Count == 0)
        {
            var e = new SvgRectangle()
            {
                X = 0,
                Y = 0,
                Width = new SvgUnit(SvgUnitType.Pixel, (float)args.Width),
                Height = new SvgUnit(SvgUnitType.Pixel, (float)args.Height)
            };
            e.Opacity = .5f;
            e.Fill = new SvgColourServer(Color.Gray);
            return e;
        }
        // Takes the key closest to the larger of width and height. For keys 256 and 1024 and an
        // 800 by 600 request, the distances are 544 and 224, so 1024 wins. OrderBy is stable, so a
        // tie goes to whichever entry the dictionary enumerates first.
        var uriCompatibleUri = _files.OrderBy(x => Math.Abs(x.Key - Math.Max(args.Width, args.Height))).First().Value.FullName;
        var encodedUrl = Uri.EscapeDataString(uriCompatibleUri);
        var endpoint = "/api/files/" + encodedUrl;
        if (args.Embedded)
        {
            var imageBytes = File.ReadAllBytes(uriCompatibleUri);
            var base64String = Convert.ToBase64String(imageBytes);
            endpoint = "data:image/png;base64," + base64String;
        }
        return new SvgImage()
        {
            X = 0,
            Y = 0,
            Width = new SvgUnit(SvgUnitType.Pixel, (float)args.Width),
            Height = new SvgUnit(SvgUnitType.Pixel, (float)args.Height),
            AspectRatio = new SvgAspectRatio(SvgPreserveAspectRatio.xMidYMid, false),
            Href = endpoint
        };
    }
}
