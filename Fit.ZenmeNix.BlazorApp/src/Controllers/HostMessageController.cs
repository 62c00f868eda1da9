/*
 * Accepts host messages posted to api/HostMessage/Post, resolves the payload type from its name,
 * deserializes the JSON payload into that type and passes the object to
 * HostMessageManager.Receive.
 */
using Fit.ZenmeNix.Application;
using Fit.ZenmeNix.Shared;
using Microsoft.AspNetCore.Mvc;
using System.Text.Json;

namespace Fit.ZenmeNix.BlazorApp.Controllers;

[Route("api/[controller]")]
[ApiController]
public class HostMessageController : Controller
{
    private readonly AppFacade facade;

    public HostMessageController(AppFacade facade)
    {
        this.facade = facade;
    }
    [HttpPost("[action]")]
    public IActionResult Post(HostMessage message)
    {
        var messageType = Type.GetType(message.PayloadType);
        // Returns 400 when the type name does not resolve or its namespace does not start with
        // "Fit.ZenmeNix".
        if (messageType == null || messageType.Namespace?.StartsWith("Fit.ZenmeNix") != true)
        {
            return BadRequest();
        }
        var messagePayload = JsonSerializer.Deserialize(message.Payload, messageType);
        facade.HostMessageManager.Receive(messagePayload!);
        return Ok();
    }
}
