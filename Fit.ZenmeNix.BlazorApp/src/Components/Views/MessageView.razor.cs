/*
 * Sets the image URL whenever parameters change: a named image is resolved in the images directory
 * and its URL-escaped full path is appended to /api/files/, otherwise the URL is cleared.
 */
using Fit.Base.Utils;
using Fit.ZenmeNix.Application.OrderCreator;
using Fit.ZenmeNix.Application.UserInterface;
using Microsoft.AspNetCore.Components;

namespace Fit.ZenmeNix.BlazorApp.Components.Views;

public partial class MessageView : OrderCreatorViewBase
{
  private string imageUrl = null!;

  [Parameter] public Message Message { get; set; } = null!;

  protected override void OnParametersSet()
  {
    base.OnParametersSet();

    // When there is no image name, imageUrl is null and the markup shows no image.
    if (this.Message?.ImageName.HasContent() ?? false)
    {
      var imageFile = this.Facade.FileSystem.ImagesDirectory.GetChildFile(this.Message.ImageName).FullName;
      // Escaping keeps the path's slashes inside one URL segment.
      var encodedUrl = Uri.EscapeDataString(imageFile);
      this.imageUrl = $"/api/files/{encodedUrl}";
    }
    else
    {
      this.imageUrl = null!;
    }
  }
}
