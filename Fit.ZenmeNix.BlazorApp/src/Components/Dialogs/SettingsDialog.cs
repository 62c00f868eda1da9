/*
 * Lets the user edit a deep copy of the application settings in a MudBlazor dialog, then either
 * commit or discard it. Initialization clones the live settings, so edits touch only the copy;
 * cancelling just closes the dialog. Confirming writes the copy to LiteDB, makes it the live
 * settings, waits for reconfiguration, closes the dialog with an OK result and shows a notice.
 * Product option flags are kept as a list keyed by five strings compared case-insensitively:
 * GetValue reads them and SetValue creates entries on demand. A colour profile picked through the
 * host is copied into the custom files directory and stored by file name.
 */
using Force.DeepCloner;
using Fit.Base;
using Fit.Base.Services;
using Fit.Base.Utils;
using Fit.ZenmeNix.Application;
using Fit.ZenmeNix.BlazorApp.Components.Parts;
using static Fit.ZenmeNix.Shared.HostMessages;
using LiteDB;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Fit.ZenmeNix.BlazorApp.Components.Dialogs;

public partial class SettingsDialog : OrderCreatorViewBase
{
  public AppSettings S { get; set; }

  [CascadingParameter] private IMudDialogInstance MudDialog { get; set; }

  protected override void OnInitialized()
  {
    base.OnInitialized();

    // Because edits bind to this clone, cancelling leaves Facade.Settings unchanged.
    this.S = Facade.Settings.DeepClone();
  }

  /// <summary>
  /// An option reads as false when there is no list or no entry matching all five keys, ignoring
  /// case. If entries repeat, the first match wins.
  /// </summary>
  private bool GetValue(string productId, string pKey, string pValue, string key, string value)
  {
    if(this.S.AvailableOptions == null)
    {
      return false;
    }

    var option = this.S.AvailableOptions
      .Where(x => x.ProductId.SafeEquals(productId, StringComparison.OrdinalIgnoreCase) &&
                  x.ParentOptionKey.SafeEquals(pKey, StringComparison.OrdinalIgnoreCase) &&
                  x.ParentOptionValue.SafeEquals(pValue, StringComparison.OrdinalIgnoreCase) &&
                  x.OptionKey.SafeEquals(key, StringComparison.OrdinalIgnoreCase) &&
                  x.OptionValue.SafeEquals(value, StringComparison.OrdinalIgnoreCase))
      .FirstOrDefault();

    if(option == null)
    {
      return false;
    }

    return option.Value;
  }

  private void OnCancel()
  {
    this.MudDialog.Cancel();
  }

  private async Task OnConfirm()
  {
    // The fixed id 0 makes each confirm replace the single stored settings document instead of
    // adding a new one.
    DatabaseContext.Database.GetCollection<AppSettings>()
      .Upsert(0, this.S);

    Facade.Settings = this.S;

    // The dialog closes only after reconfiguration has finished.
    await Facade.ReconfigureBySettings();

    this.MudDialog.Close(DialogResult.Ok(true));

    // Clearing first drops any earlier messages, so only the confirmation shows, at the top
    // centre.
    this.Snackbar.Clear();
    this.Snackbar.Configuration.PositionClass = Defaults.Classes.Position.TopCenter;
    this.Snackbar.Add(this.T["SettingsApplied"], Severity.Normal);
  }

  private async Task OnSelectCustomColorProfile()
  {
    var request = new SelectFileToOpen
    {
      Filter = "(*.icc;*.icm)|*.icc;*.icm|(*.*)|*.*"
    };

    // Send yields a task whose result is itself a task, so two awaits are needed to reach the
    // host's reply.
    object? untyped_response = await await this.Facade.HostMessageManager.Send(this.JSRuntime, request);

    var response = untyped_response as SelectFileToOpen.Response;
    // An empty path means no file was chosen, and the setting stays as it was.
    if(response.FilePath.HasContent())
    {
      var fileInfo = new FileInfo(response.FilePath);

      // A file with the same name is overwritten. Only the name is kept, so the setting points to
      // the copy and not to the file's original location.
      fileInfo.CopyTo(this.Facade.FileSystem.CustomFilesDirectory.GetChildFile(fileInfo.Name).FullName, true);

      this.S.CustomColorProfile = fileInfo.Name;
    }
  }

  private async Task OpenDirectory(string path)
  {
    var request = new OpenDirectory
    {
      DirectoryPath = path
    };

    // The host's reply to the open-directory request is not read.
    var response = await this.Facade.HostMessageManager.Send(this.JSRuntime, request);
  }

  /// <summary>
  /// Uses the same five-key match as GetValue and creates the list and entry if needed. For
  /// example, setting false on a missing option adds an entry whose Value is false.
  /// </summary>
  private async Task SetValue(string productId, string pKey, string pValue, string key, string value, bool set)
  {
    if(this.S.AvailableOptions == null)
    {
      this.S.AvailableOptions = [];
    }

    var option = this.S.AvailableOptions
      .Where(x => x.ProductId.SafeEquals(productId, StringComparison.OrdinalIgnoreCase) &&
                  x.ParentOptionKey.SafeEquals(pKey, StringComparison.OrdinalIgnoreCase) &&
                  x.ParentOptionValue.SafeEquals(pValue, StringComparison.OrdinalIgnoreCase) &&
                  x.OptionKey.SafeEquals(key, StringComparison.OrdinalIgnoreCase) &&
                  x.OptionValue.SafeEquals(value, StringComparison.OrdinalIgnoreCase))
      .FirstOrDefault();

    if(option == null)
    {
      option = new AppSettings.AvailableOption
      {
        ProductId = productId,
        ParentOptionKey = pKey,
        ParentOptionValue = pValue,
        OptionKey = key,
        OptionValue = value
      };

      this.S.AvailableOptions.Add(option);
    }

    option.Value = set;
  }
}
