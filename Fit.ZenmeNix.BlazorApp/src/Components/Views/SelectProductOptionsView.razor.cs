using Fit.ZenmeNix.Application.OrderCreator;
using Fit.ZenmeNix.Domain.Catalog.Entities;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Fit.ZenmeNix.BlazorApp.Components.Views;

public partial class SelectProductOptionsView : OrderCreatorViewBase
{
}
