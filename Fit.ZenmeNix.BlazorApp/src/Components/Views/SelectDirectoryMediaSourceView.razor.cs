/*
 * Asks the host to show a directory picker on the first render. The chosen directory becomes the
 * media source and the view moves forward; with no choice it goes back a step. It renders no
 * markup of its own.
 */
using Fit.Base.Utils;
using Fit.ZenmeNix.Application;
using Fit.ZenmeNix.BlazorApp.Components.ViewLayouts;
using static Fit.ZenmeNix.Shared.HostMessages;
using Microsoft.AspNetCore.Components.Rendering;

namespace Fit.ZenmeNix.BlazorApp.Components.Views
{
   public class SelectDirectoryMediaSourceView : ViewBase
   {
      protected override async Task OnAfterRenderAsync(bool firstRender)
      {
         if (firstRender == true)
         {
            // Runs after the first render because JavaScript interop is not available earlier. The
            // send is awaited first, and then the response it returns is awaited.
            var response = await Facade.HostMessageManager.Send(JSRuntime, new SelectDirectory());
            var result = await response as SelectDirectory.Response;
            if (result.SelectedDirectory.HasContent() == true)
            {
               var mediaDirectoryLoader = new Application.OrderCreator.FileSystemMediaDirectoryLoader(new DirectoryInfo(result.SelectedDirectory));
               await Facade.UserInterface.SetMediaDirectoryLoader(mediaDirectoryLoader);
               await Facade.UserInterface.NextStep();
            }
            else
            {
               await Facade.UserInterface.PreviousStep();
            }
         }
      }

      protected override void BuildRenderTree(RenderTreeBuilder builder)
      {
      }
   }
}
