/*
 * Exposes two POST actions under api/Utils. ApplyProtection calls the facade's ApplyProtection
 * with true and returns 200.
 */
using Fit.ZenmeNix.Application;
using Fit.ZenmeNix.Base.Printing.Ixvono.IxvonoSdk;
using Microsoft.AspNetCore.Mvc;

namespace Fit.ZenmeNix.BlazorApp.Controllers;

[Route("api/[controller]")]
[ApiController]
public class UtilsController : Controller
{
    private readonly AppFacade facade;
    private readonly IIxvonoSdkInterface ixvonoSdkInterface;

    public UtilsController(AppFacade facade, IIxvonoSdkInterface ixvonoSdkInterface)
    {
        this.facade = facade;
        this.ixvonoSdkInterface = ixvonoSdkInterface;
    }

    [HttpPost("[action]")]
    public IActionResult ApplyProtection()
    {
        facade.Operations.ApplyProtection(true);
        return Ok();
    }

    [HttpPost("[action]")]
    public async Task<IActionResult> Stop()
    {
        ixvonoSdkInterface.Stop();
        await Task.Delay(1000);
        return Ok();
    }
}
