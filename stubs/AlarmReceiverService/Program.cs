// Stand-in for the video-surveillance platform's alarm receiver service, which cannot be had here:
// serves ReceiverService over SOAP 1.1 (SoapCore) at /ReceiverService.svc on the address of its
// settings (AlarmReceiverService.json "Urls", or --urls).
using SoapCore;

namespace AlarmReceiverService
{
    public static class Program
    {
        public static void Main(string[] args) => Build(args).Run();

        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            // The settings beside the program; the command line still has the last word.
            builder.Configuration.AddJsonFile(Path.Combine(AppContext.BaseDirectory, "AlarmReceiverService.json"), optional: true).AddCommandLine(args);
            builder.Services.AddSoapCore();
            builder.Services.AddSingleton<ReceiverService>();
            var app = builder.Build();
            app.UseSoapEndpoint<ReceiverService>("/ReceiverService.svc", new SoapEncoderOptions());
            return app;
        }
    }
}
