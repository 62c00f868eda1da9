// Stand-in for the video-surveillance platform's alarm receiver service, which cannot be had here.
// It answers the four operations of its contract from what it receives: it records each alarm and
// recorder report (kept in memory and written to its log), acknowledges heartbeats, and answers
// GetNTPServerInfo from its own settings (section "NTPServerInfo").
using System.Collections.Concurrent;
using System.ServiceModel;
using System.Text.Json.Nodes;

namespace AlarmReceiverService
{
    [ServiceContract(Namespace = "http://tempuri.org/")]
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

    public class ReceiverService(IConfiguration configuration, ILogger<ReceiverService> logger) : IReceiverServiceResponse
    {
        public ConcurrentQueue<JsonNode> Alarms { get; } = new();
        public ConcurrentQueue<JsonNode> RecorderInfos { get; } = new();

        public string SendAlarm(string jsonString) => Record("alarm", Alarms, jsonString);

        public string SendRecorderInfo(string jsonString) => Record("recorder info", RecorderInfos, jsonString);

        public string SendHeartBeat(string jsonString)
        {
            logger.LogInformation("Heartbeat {Content}", jsonString);
            return new JsonObject { ["Ack"] = "success", ["Time"] = DateTime.Now.ToString("s") }.ToJsonString();
        }

        public string GetNTPServerInfo(string jsonString)
        {
            var reply = new JsonObject { ["Ack"] = "success" };
            foreach (var setting in configuration.GetSection("NTPServerInfo").GetChildren())
            {
                reply[setting.Key] = setting.Value;
            }
            return reply.ToJsonString();
        }

        private string Record(string kind, ConcurrentQueue<JsonNode> records, string jsonString)
        {
            JsonNode content;
            try
            {
                content = JsonNode.Parse(jsonString);
            }
            catch (Exception ex)
            {
                return new JsonObject { ["Ack"] = "failure", ["Reason"] = $"Not a JSON {kind}: {ex.Message}" }.ToJsonString();
            }
            records.Enqueue(content);
            logger.LogInformation("Recorded {Kind} {Count}: {Content}", kind, records.Count, content?.ToJsonString());
            return new JsonObject { ["Ack"] = "success", ["Count"] = records.Count }.ToJsonString();
        }
    }
}
