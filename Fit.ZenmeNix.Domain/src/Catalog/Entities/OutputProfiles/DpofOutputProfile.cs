/*
 * Builds a fixed-size sheet from the channel chosen under the "DpofChannel" key. The chosen
 * channel is looked up among the channels that AddOptions registers. Both axes are set to 254 dpi.
 */
using System.Collections.Generic;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.OutputProfiles
{
    public class DpofOutputProfile : OutputProfile
    {
        public override OutputProfileSheet GetSheetByOptions(SelectedOptions outputProfileOptions)
        {
            DpofChannel channel = GetOption<DpofChannel>("DpofChannel", outputProfileOptions["DpofChannel"]);

            // MinLength and MaxLength both take the channel height, so the length cannot vary: the
            // "15x20O" channel gives a sheet with fixed side 40 and length 60.
            return new OutputProfileSheet
            {
                FixedSide = channel.Width,
                MinLength = channel.Height,
                MaxLength = channel.Height,
                DpiX = 254,
                DpiY = 254,
            };
        }

        protected override void AddOptions()
        {
            // Each channel also carries the product options it defaults to, here a format and a
            // paper finish.
            AddOptions("DpofChannel", new List<DpofChannel>
            {
                new DpofChannel("15x20L", 20, 30) { DefaultProductOptions = new PossibleOptions { { "Format", new List<string> { "15x20" } }, { "PaperFinish", new List<string> { "Glossy" } } } },
                new DpofChannel("15x20O", 40, 60) { DefaultProductOptions = new PossibleOptions { { "Format", new List<string> { "15x20" } }, { "PaperFinish", new List<string> { "DpofMatte" } } } },
            });
        }
    }
}
