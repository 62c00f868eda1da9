/*
 * Waits for a removable storage device to appear or disappear by polling the drives on a timer.
 * When IsConnecting is true, the first ready drive found becomes the media source and the user
 * interface advances. When it is false, the view waits until no device is listed, ejecting it
 * itself on macOS, and then advances. The timer is stopped before advancing in both cases, and the
 * heading text follows the same IsConnecting flag.
 */
using Fit.ZenmeNix.BlazorApp.Components.ViewLayouts;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Fit.ZenmeNix.BlazorApp.Components.Views
{
   public class RemovableDeviceMediaSourceView : ViewBase
   {
      [Microsoft.AspNetCore.Components.Parameter]
      public bool IsConnecting { get; set; }

      /// <summary>
      /// Kept in a field so the callback can stop the same timer it was started with.
      /// </summary>
      private readonly object timerKey = new object();

      protected override async Task OnInitializedAsync()
      {
         await base.OnInitializedAsync();
         StartTimer(timerKey, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1), async () =>
         {
            // Counts removable drives plus fixed drives mounted under /Volumes/, where macOS
            // mounts external volumes; drives that are not ready are skipped.
            var drives = DriveInfo.GetDrives()
                                  .Where(x => (x.DriveType == DriveType.Removable ||
                                               (x.DriveType == DriveType.Fixed && x.Name.StartsWith("/Volumes/"))) &&
                                                x.IsReady)
                                  .ToList();
            // When several drives match, only the first is used.
            var device = drives.FirstOrDefault();
            if (IsConnecting == true)
            {
               if (device != null)
               {
                  StopTimer(timerKey);
                  // The loader reads media from the drive's root directory and is handed to the
                  // user interface before NextStep is requested.
                  var mediaDirectoryLoader = new Application.OrderCreator.FileSystemMediaDirectoryLoader(device.RootDirectory);
                  await Facade.UserInterface.SetMediaDirectoryLoader(mediaDirectoryLoader);
                  await Facade.UserInterface.NextStep();
               }
            }
            else
            {
               // On other systems nothing is done while a device is present; the view waits for
               // the user to remove it.
               if (OperatingSystem.IsMacOS() == true && device != null)
               {
                  // diskutil eject is started on every tick while the device is still listed,
                  // without waiting for it to finish; the advance happens on a later tick, once no
                  // drive matches.
                  System.Diagnostics.Process.Start("diskutil", new[] { "eject", device.Name });
               }
               else if (device == null)
               {
                  StopTimer(timerKey);
                  await Facade.UserInterface.NextStep();
               }
            }
         });
      }

      protected override void BuildRenderTree(RenderTreeBuilder builder)
      {
         builder.OpenComponent<FullViewLayout>(0);
         builder.AddComponentParameter(1, "Centered", true);
         builder.AddAttribute(2, "ChildContent", (RenderFragment)(layoutBuilder =>
         {
            layoutBuilder.OpenComponent<MudStack>(3);
            layoutBuilder.AddComponentParameter(4, "AlignItems", (AlignItems?)AlignItems.Center);
            layoutBuilder.AddComponentParameter(5, "Justify", (Justify?)Justify.Center);
            layoutBuilder.AddAttribute(6, "ChildContent", (RenderFragment)(stackBuilder =>
            {
               if (IsConnecting == true)
               {
                  stackBuilder.OpenComponent<MudText>(7);
                  stackBuilder.AddComponentParameter(8, "Typo", Typo.h4);
                  stackBuilder.AddAttribute(9, "ChildContent", (RenderFragment)(textBuilder =>
                  {
                     textBuilder.AddContent(10, T["View.RemovableDeviceMediaSource.InsertDevice"]);
                  }));
                  stackBuilder.CloseComponent();
               }
               else
               {
                  stackBuilder.OpenComponent<MudText>(11);
                  stackBuilder.AddComponentParameter(12, "Typo", Typo.h4);
                  stackBuilder.AddAttribute(13, "ChildContent", (RenderFragment)(textBuilder =>
                  {
                     textBuilder.AddContent(14, T["View.RemovableDeviceMediaSource.RemoveDevice"]);
                  }));
                  stackBuilder.CloseComponent();
               }
            }));
            layoutBuilder.CloseComponent();
         }));
         builder.CloseComponent();
      }
   }
}
