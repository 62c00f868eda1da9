/*
 * Code-behind that only adds an integer ID parameter to this view.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Fit.ZenmeNix.BlazorApp.Components.Views;

public partial class IdleView : ViewBase
{
  [Parameter] public int ID { get; set; }
}
