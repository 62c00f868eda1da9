/*
 * Dialog that edits a product's option values. It copies the initial options into a private
 * dictionary when it opens, closes with that dictionary as its Ok result on confirm, and closes as
 * cancelled otherwise.
 */
using System.Collections.Immutable;
using Fit.ZenmeNix.Application;
using Fit.ZenmeNix.Application.OrderCreator;
using Fit.ZenmeNix.BlazorApp.Components.Parts;
using Fit.ZenmeNix.Domain.Catalog.Entities;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Fit.ZenmeNix.BlazorApp.Components.Dialogs;

public partial class SelectProductOptionsDialog : OrderCreatorViewBase
{
    private Dictionary<string, string> currentOptions = [];

	[Parameter]
	public IEnumerable<string> Options { get; set; } = [];

	[Parameter]
	public IDictionary<string, string> InitialProductOptions { get; set; } = null!;

	[Parameter]
	public Product Product { get; set; } = null!;

	[CascadingParameter]
	IMudDialogInstance MudDialog { get; set; } = null!;

	protected override void OnInitialized()
	{
		base.OnInitialized();
		// Copying means edits made here leave the caller's dictionary untouched unless the dialog
		// is confirmed.
		currentOptions = InitialProductOptions.ToDictionary();
	}

	void OnCancel()
	{
		MudDialog.Cancel();
	}

	void OnConfirm()
	{
		// The caller receives this dictionary instance itself as the result data, not a copy.
		MudDialog.Close(DialogResult.Ok(currentOptions));
	}
}
