/*
 * Returns the same sheet whatever options are selected: fixed side 100, length from 100 to 150, no
 * dpi values set.
 */
namespace Fit.ZenmeNix.Domain.Catalog.Entities.OutputProfiles
{
    public class FolderOutputProfile : OutputProfile
    {
        public override OutputProfileSheet GetSheetByOptions(SelectedOptions outputProfileOptions)
        {
            return new OutputProfileSheet
            {
                FixedSide = 100,
                MinLength = 100,
                MaxLength = 150
            };
        }
    }
}
