using System.Net.Http.Json;
using System.Text.Json;
using Bunit;
using Fit.ZenmeNix.Shared;

namespace Fit.Test.Shell;

/// <summary>
/// The messages between the app and the desktop shell that hosts it: the app posts a HostMessage to
/// the page's interopFunctions.postMessage, and the shell answers with a POST to api/HostMessage/Post.
/// </summary>
[Collection(nameof(KioskApp))]
public class HostMessageTest
{
    [Fact]
    public async Task SendCompletesWithTheAnswerThatTheShellPostsForItsPayloadType()
    {
        await using var app = new KioskApp();
        var page = new BunitJSInterop { Mode = JSRuntimeMode.Loose };

        var answer = await app.Facade.HostMessageManager.Send(page.JSRuntime, new HostMessages.SelectDirectory { ShowNewFolderButton = true });

        var message = JsonSerializer.Deserialize<HostMessage>((string)page.Invocations["interopFunctions.postMessage"].Single().Arguments.Single()!)!;
        Assert.Equal(typeof(HostMessages.SelectDirectory).AssemblyQualifiedName, message.PayloadType);
        Assert.True(JsonSerializer.Deserialize<HostMessages.SelectDirectory>(message.Payload)!.ShowNewFolderButton);
        Assert.False(answer.IsCompleted);

        var posted = await app.CreateClient().PostAsJsonAsync("api/HostMessage/Post", new
        {
            payload = JsonSerializer.Serialize(new HostMessages.SelectDirectory.Response { SelectedDirectory = "/media/photos" }),
            payloadType = typeof(HostMessages.SelectDirectory.Response).AssemblyQualifiedName,
        });

        posted.EnsureSuccessStatusCode();
        var response = Assert.IsType<HostMessages.SelectDirectory.Response>(await answer.WaitAsync(TimeSpan.FromSeconds(30)));
        Assert.Equal("/media/photos", response.SelectedDirectory);
    }
}
