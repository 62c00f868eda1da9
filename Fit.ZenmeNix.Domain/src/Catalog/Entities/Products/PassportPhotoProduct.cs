/*
 * Builds a passport photo product on top of the single photo product. AcceptOption hides document
 * choices that no photo data entry offers for the selected country, and rejects photo data entries
 * that don't match both the selected country and document. CreateFlexyPageByOptions turns the
 * selected photo data's millimetre size into a fixed 2 by 2 grid on the single logical page and
 * fills each cell with an empty image slot.
 */
using Fit.Base.Geometry;
using Fit.Base.Utils;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using Fit.ZenmeNix.Domain.Catalog.Entities.LogicalPages;
using Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions;
using System.Reflection;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.Products;

public class PassportPhotoProduct : SinglePhotoProduct
{
    public override bool AcceptOption(SelectedOptionsContext selectedOptionsContext, string optionKey, ProductOption value)
    {
        ProductOptionMap options = ProductOptionMap.From(selectedOptionsContext);

        // A document is accepted only if some photo data entry has the selected country and points
        // at this document. With no country selected, only entries whose country is null can
        // match.
        if (optionKey == "PassportPhotoDocument")
        {
            List<ProductPassportPhotoData> passportPhotoDataOptions = selectedOptionsContext.ProductOptions["PassportPhotoData"].Values.OfType<ProductPassportPhotoData>().ToList();
            ProductPassportPhotoDocument passportPhotoDocument = (ProductPassportPhotoDocument)value;
            foreach (ProductPassportPhotoData passportPhotoData in passportPhotoDataOptions.Where(x => x.Country == options.PassportPhotoCountry?.Id))
            {
                if (passportPhotoData.Document == passportPhotoDocument.Id)
                {
                    return true;
                }
            }
            return false;
        }
        else if (optionKey == "PassportPhotoData")
        {
            ProductPassportPhotoData passportPhotoData = (ProductPassportPhotoData)value;
            // Entries that match both country and document still go through the base class checks.
            if (passportPhotoData.Country != options.PassportPhotoCountry?.Id) return false;
            if (passportPhotoData.Document != options.PassportPhotoDocument?.Id) return false;
        }

        return base.AcceptOption(selectedOptionsContext, optionKey, value);
    }

    public override IEnumerable<LogicalPageDefinition> GetLogicalPageDefinitions(SelectedOptionsContext productOptions)
    {
        yield return new LogicalPageDefinition("Page");
    }

    protected override FlexyPage? CreateFlexyPageByOptions(SelectedOptionsContext selectedOptionsContext, UserImage userImage)
    {
        ProductOptionMap options = ProductOptionMap.From(selectedOptionsContext);
        // Without photo data or a logical page there is no layout to build, so no page is made.
        if (options.PassportPhotoData == null) return null;

        var logicalPage = GetLogicalPages(selectedOptionsContext).FirstOrDefault();
        if (logicalPage == null) return null;

        int cols = 2;
        int rows = 2;

        double imWidth = ConversionUtils.MillimetersToPixels(options.PassportPhotoData.Width, logicalPage.DpiX);
        double imHeight = ConversionUtils.MillimetersToPixels(options.PassportPhotoData.Height, logicalPage.DpiX);
        // For example, a 400 by 500 pixel cell gives a fixed content size of 800 by 1000.
        var fixedContentSize = new Size(imWidth * cols, imHeight * rows);

        BuildFlexyPageArgs args = new();
        // Copies by reflection each args property that has a same-named property on options. The
        // types must fit, or SetValue throws.
        foreach (PropertyInfo prop in args.GetType().GetProperties())
        {
            var productProp = options.GetType().GetProperty(prop.Name);
            if (productProp != null)
            {
                prop.SetValue(args, productProp.GetValue(options));
            }
        }
        // Set after the copy loop so that a copied value can't overwrite the grid size.
        args.FixedContentSize = fixedContentSize;

        var result = BuildFlexyPage(logicalPage, args);
        if (result == null) return null;

        // Adds one image slot per grid cell, four in all, placed inside the content area.
        foreach (Rect r in result.ContentArea.CreateGrid(rows, cols, cellWidth: imWidth, cellHeight: imHeight))
        {
            FlexyImage img = new()
            {
                X = r.X,
                Y = r.Y,
                Width = r.Width,
                Height = r.Height,
            };
            result.Items.Add(img);
        }
        return result;
    }
}
