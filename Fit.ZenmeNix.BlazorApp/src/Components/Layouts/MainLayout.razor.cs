/*
 * Defines the layout's MudBlazor theme, with Poppins as the default font and a pale deep purple
 * tertiary color paired with dark deep purple text.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Fit.ZenmeNix.BlazorApp.Components.Layouts
{
    public partial class MainLayout : LayoutComponentBase
    {
        /// <summary>
        /// Only these properties are set, so other typography and palette values keep their
        /// constructed defaults.
        /// </summary>
        private MudTheme AppTheme = new()
        {
            Typography = new Typography
            {
                Default = new DefaultTypography
                {
                    FontFamily = new[] { "Poppins" }
                },
            },
            PaletteLight = new PaletteLight
            {
                Tertiary = Colors.DeepPurple.Lighten4,
                TertiaryContrastText = Colors.DeepPurple.Darken4,
            },
        };
    }
}
