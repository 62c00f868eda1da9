/*
 * Starts the alarm receiver service in-process, points the client's settings file at it, runs the
 * client program's entry point with command-line arguments and reads what it prints to the console
 * as its reply. Each test then checks that reply and what the service recorded. DisposeAsync puts
 * the settings text back and stops the service.
 */
using System.Text.Json.Nodes;
using AlarmReceiverService;
using Microsoft.AspNetCore.Builder;
using VGAlarmReceiverClient.VGAlarmReceiver;

namespace Fit.Test.Alarm;

/// <summary>
/// DisableParallelization keeps this collection from running alongside any other, because
/// Console.SetOut and the settings file affect the whole process.
/// </summary>
[CollectionDefinition(nameof(AlarmReceiverClientTest), DisableParallelization = true)]
public class ConsoleCollection;

/// <summary>
/// Runs the alarm client program against the stand-in service, started here on a free port that the
/// client's setting file beside the program points at.
/// It captures the console, so it runs alone.
/// </summary>
[Collection(nameof(AlarmReceiverClientTest))]
public class AlarmReceiverClientTest : IAsyncLifetime
{
    private static readonly string Settings = Path.Combine(AppContext.BaseDirectory, ReceiverServiceResponseClient.SettingsFileName);
    /// <summary>
    /// Read when each test instance is built, before InitializeAsync overwrites the file, so
    /// DisposeAsync can write back the original text.
    /// </summary>
    private readonly string settingsText = File.ReadAllText(Settings);
    private WebApplication service;

    private ReceiverService Receiver => service.Services.GetRequiredService<ReceiverService>();

    public async Task InitializeAsync()
    {
        // Port 0 lets the system pick a free port; the address written to the settings below is
        // read from service.Urls after the service has started.
        service = AlarmReceiverService.Program.Build(["--urls", "http://127.0.0.1:0", "--NTPServerInfo:Port=10123", "--Logging:LogLevel:Default=None"]);
        await service.StartAsync();
        File.WriteAllText(Settings, new JsonObject { ["ReceiverServiceAddress"] = service.Urls.Single() + "/ReceiverService.svc" }.ToJsonString());
    }

    public async Task DisposeAsync()
    {
        File.WriteAllText(Settings, settingsText);
        await service.DisposeAsync();
    }

    private static string Run(params string[] args)
    {
        var output = new StringWriter();
        var stdout = Console.Out;
        Console.SetOut(output);
        try
        {
            // The arguments are wrapped as [args] so that the string array reaches Main as its one
            // parameter rather than being spread out as the parameter list.
            typeof(ReceiverServiceResponseClient).Assembly.EntryPoint!.Invoke(null, [args]);
        }
        finally
        {
            // Restored in finally, so a client that throws does not leave the console redirected
            // for later tests.
            Console.SetOut(stdout);
        }
        // Trim drops the trailing newline so that the text can be compared exactly or parsed as
        // JSON.
        return output.ToString().Trim();
    }

    private static JsonNode Reply(params string[] args) => JsonNode.Parse(Run(args));

    [Fact]
    public void SendAlarmHandsTheAlarmToTheService()
    {
        Assert.Equal("success", (string)Reply("SendAlarm", """{"DeviceId":"cam-1"}""")["Ack"]);
        Assert.Equal("cam-1", (string)Assert.Single(Receiver.Alarms)["DeviceId"]);
    }

    [Fact]
    public void SendRecorderInfoHandsTheReportToTheService()
    {
        Assert.Equal("success", (string)Reply("SendRecorderInfo", """{"RecorderId":"nvr-1"}""")["Ack"]);
        Assert.Equal("nvr-1", (string)Assert.Single(Receiver.RecorderInfos)["RecorderId"]);
    }

    [Fact]
    public void SendHeartBeatIsAcknowledged() => Assert.Equal("success", (string)Reply("SendHeartBeat")["Ack"]);

    [Fact]
    public void GetNTPServerInfoPrintsTheServicesNtpSettings() => Assert.Equal("10123", (string)Reply("GetNTPServerInfo")["Port"]);

    [Fact]
    public void AnUnknownCommandIsNamedAndNotSent()
    {
        // The expected text uses the full-width colon "：", so it must match that character
        // exactly.
        Assert.Equal("Unknown command：SendAlarms", Run("SendAlarms"));
        Assert.Empty(Receiver.Alarms);
    }
}
