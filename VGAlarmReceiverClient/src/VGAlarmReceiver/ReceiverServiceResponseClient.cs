using System.ServiceModel;
using System.Text.Json;

namespace VGAlarmReceiverClient.VGAlarmReceiver
{
    /// <summary>
    /// The alarm receiver service's contract: each operation takes and answers one JSON string.
    /// </summary>
    [ServiceContract(Namespace = "http://tempuri.org/", ConfigurationName = "VGAlarmReceiver.IReceiverServiceResponse")]
    public interface IReceiverServiceResponse
    {
        [OperationContract]
        string SendAlarm(string jsonString);

        [OperationContract]
        string SendHeartBeat(string jsonString);

        [OperationContract]
        string GetNTPServerInfo(string jsonString);

        [OperationContract]
        string SendRecorderInfo(string jsonString);
    }

    /// <summary>
    /// Client of the alarm receiver service over BasicHttpBinding; the service's address is read from
    /// VGAlarmReceiverClient.json beside the program ("ReceiverServiceAddress").
    /// </summary>
    public partial class ReceiverServiceResponseClient : ClientBase<IReceiverServiceResponse>, IReceiverServiceResponse
    {
        public const string SettingsFileName = "VGAlarmReceiverClient.json";

        public ReceiverServiceResponseClient() : base(new BasicHttpBinding(), GetDefaultEndpointAddress())
        {
        }

        public string SendAlarm(string jsonString) => Channel.SendAlarm(jsonString);

        public string SendHeartBeat(string jsonString) => Channel.SendHeartBeat(jsonString);

        public string GetNTPServerInfo(string jsonString) => Channel.GetNTPServerInfo(jsonString);

        public string SendRecorderInfo(string jsonString) => Channel.SendRecorderInfo(jsonString);

        private static EndpointAddress GetDefaultEndpointAddress()
        {
            using var settings = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, SettingsFileName)));
            return new EndpointAddress(settings.RootElement.GetProperty("ReceiverServiceAddress").GetString());
        }
    }
}
