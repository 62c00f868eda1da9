using Fit.ZenmeNix.BlazorApp.Components.Parts;
using Fit.ZenmeNix.Domain.Catalog.Entities;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Fit.ZenmeNix.BlazorApp.Components.Blocks;

public partial class EditCompositionPagesTab : OrderCreatorViewBase
{
}
