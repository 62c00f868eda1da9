/*
 * Serves files over HTTP in two ways: images that are made in the background, and files on disk
 * chosen by path. GetDynamicImage picks a generator from the type name and asks it for the file
 * matching the width and height. If that file exists, its bytes are returned; if not, generation
 * is queued and the client gets 404, so it can ask again later. GetFile only returns files that
 * lie under the app's base directory.
 */
using Fit.Base.Utils;
using Fit.ZenmeNix.Application;
using Fit.ZenmeNix.Application.OrderCreator;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Fit.ZenmeNix.BlazorApp.Controllers;

[Route("api/[controller]")]
[ApiController]
public class FilesController : ControllerBase
{
    private readonly AppFacade facade;

    public FilesController(AppFacade facade)
    {
        this.facade = facade;
    }

    [HttpGet("GetDynamicImage")]
    public async Task<IActionResult> GetDynamicImage(string generatorType, int width, int height, [FromQuery] Dictionary<string, string> queryArgs)
    {
        var state = await facade.GetState<State>();
        // Only PageLayoutAsyncImageGenerator is accepted, and any other name throws. queryArgs
        // must hold both orderPageId and pageLayoutId, or the indexer throws.
        var generator = generatorType switch
        {
            nameof(PageLayoutAsyncImageGenerator)=>new PageLayoutAsyncImageGenerator(facade.FileSystem.DynamicImagesDirectory, state, queryArgs["orderPageId"], queryArgs["pageLayoutId"]),
            _=>throw new NotSupportedException(generatorType),
        };
        var file = generator.GetFile(new AsyncImageGenerator.ImageArgs(width, height));
        if(file.SafeExists())
        {
            var memory = new MemoryStream();
            using (var stream = file.OpenRead())
            {
                await stream.CopyToAsync(memory);
            }
            memory.Position = 0;
            var contentType = "application/octet-stream";
            return File(memory, contentType, file.Name);
        }
        // The same width and height are queued, so a later request with equal arguments can find
        // the file that gets made.
        await facade.OrderCreator.EnqueueAsyncImageGeneration(generator, new AsyncImageGenerator.ImageArgs(width, height));
        return NotFound();
    }

    // GET api/files/{filePath}
    [HttpGet("{filePath}")]
    public async Task<IActionResult> GetFile(string filePath)
    {
        if(!OperatingSystem.IsWindows())
        {
            // Forward slashes in the URL segment break the route, so the path arrives escaped
            // (%2F, which routing leaves as it is) on the systems whose paths use them
            filePath = Uri.UnescapeDataString(filePath);
        }
        // Only the app's own files are served: a path outside its data folder is not found.
        filePath = Path.GetFullPath(filePath);
        // The separator is appended so that a sibling folder sharing the prefix does not pass. For
        // example, with base "/data", the path "/data2/x" fails the check because it does not
        // start with "/data/".
        if(!filePath.StartsWith(Path.TrimEndingDirectorySeparator(facade.FileSystem.BaseDirectory.FullName) + Path.DirectorySeparatorChar) || !System.IO.File.Exists(filePath))
        {
            return NotFound();
        }
        var memory = new MemoryStream();
        using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
        {
            await stream.CopyToAsync(memory);
        }
        // The memory stream is rewound so the response is sent from its first byte.
        memory.Position = 0;
        var contentType = "application/octet-stream";
        var fileName = Path.GetFileName(filePath);
        return File(memory, contentType, fileName);
    }
}
