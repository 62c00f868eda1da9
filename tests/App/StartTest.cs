/*
 * Starts the kiosk app in-process and checks over HTTP that its page loads the Blazor script and
 * that /api/Ping answers Pong.
 */
namespace Fit.Test.App;

[Collection(nameof(KioskApp))]
public class StartTest
{
    [Fact]
    public async Task TheAppStartsAndServesItsPageAndItsPing()
    {
        await using var app = new KioskApp();
        var client = app.CreateClient();

        var page = await client.GetStringAsync("/");
        Assert.Contains("_framework/blazor.web.js", page);
        Assert.Equal("Pong", await client.GetStringAsync("/api/Ping"));
    }
}
