/*
 * Defines a single-photo print with one "Front" logical page. Its flexy page is built from option
 * values copied by property name, then sized to the user's image with layout applied.
 */
#nullable enable

using Fit.Base.Geometry;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using Fit.ZenmeNix.Domain.Catalog.Entities.LogicalPages;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.Products;

public class PrintProduct : SinglePhotoProduct
{
    #region GetLogicalPageDefinitions
    public override IEnumerable<LogicalPageDefinition> GetLogicalPageDefinitions(SelectedOptionsContext productOptions)
    {
        yield return new LogicalPageDefinition("Front");
    }
    #endregion

    #region CreateFlexyPageByOptions
    protected override FlexyPage CreateFlexyPageByOptions(SelectedOptionsContext selectedOptionsContext, UserImage userImage)
    {
        var logicalPage = GetLogicalPages(selectedOptionsContext).FirstOrDefault();

        // When there is no logical page, null is returned even though the declared return type is
        // non-nullable.
        if (logicalPage == null) return null!;

        var options = ProductOptionMap.From(selectedOptionsContext);
        var arguments = new BuildFlexyPageArgs();

        // Properties are matched by name alone here, with no check that the types are equal as the
        // photo book version does.
        foreach (var prop in arguments.GetType().GetProperties())
        {
            var propInSelected = options.GetType().GetProperty(prop.Name);
            if (propInSelected != null)
            {
                prop.SetValue(arguments, propInSelected.GetValue(options));
            }
        }

        // These are set after the copy so they replace any same-named values taken from the
        // options.
        arguments.DesiredContentSize = new Size(userImage.Width, userImage.Height);
        arguments.ApplyLayout = true;

        var flexyPage = BuildFlexyPage(logicalPage, arguments);

        return flexyPage;
    }
    #endregion
}
