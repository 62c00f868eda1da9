/*
 * Takes a command name from the first argument and runs the matching client call of the four
 * listed, passing the optional second argument as a JSON string and printing what it returns.
 * Exceptions are caught and printed as a failure object, and unknown names print a message
 * instead.
 */
using System;
using System.Collections.Generic;
using VGAlarmReceiverClient.VGAlarmReceiver;

namespace VGAlarmReceiverClient
{
    class Program
    {
        static void Main(string[] args)
        {
            // With no arguments the program exits and prints nothing.
            if (args.Length == 0)
            {
                return;
            }
            var command = args[0];
            // A missing payload is passed on as an empty string.
            var jsonString = args.Length > 1 ? args[1] : string.Empty;
            var client = new ReceiverServiceResponseClient();
            Dictionary<string, Func<string, string>> methodDictionary = new Dictionary<string, Func<string,string>>()
            {
                {"SendAlarm",  client.SendAlarm},
                {"SendHeartBeat", client.SendHeartBeat},
                {"GetNTPServerInfo", client.GetNTPServerInfo},
                { "SendRecorderInfo", client.SendRecorderInfo}
            };
            // Dictionary lookup is case-sensitive, so "sendalarm" reaches the unknown-command
            // branch.
            if (methodDictionary.TryGetValue(command, out var method))
            {
                try
                {
                    Console.WriteLine(method(jsonString));
                }
                catch (Exception ex)
                {
                    // The process still ends normally after a failed call; the error appears only
                    // on standard output.
                    Console.WriteLine("{ \"Ack\":\"failure\", \"Reason\":\"" + ex.Message + "\"}");
                }
            }
            else
            {
                Console.WriteLine($"Unknown command：{command}");
            }
        }
    }
}
