/*
 * Answers api/Ping with 200 and the text "Pong".
 */
using Microsoft.AspNetCore.Mvc;

namespace Fit.ZenmeNix.BlazorApp.Controllers;

[Route("api/[controller]")]
[ApiController]
public class PingController : Controller
{
    public IActionResult Index()
    {
        return Ok("Pong");
    }
}
