/*
 * Holds an SMS destination number and its text body, which are serialized to JSON as "smsnumber"
 * and "body".
 */
using Newtonsoft.Json;

namespace Selmelio.Module.SMSServer.ObjectModel;

public class Message : iSMS
{
    [JsonProperty("smsnumber")]
    public string SMSNumber { get; set; }

    [JsonProperty("body")]
    public string Body { get; set; }

    public Message()
    {
    }

    public Message(string smsNumber, string message)
    {
        SMSNumber = smsNumber;
        Body = message;
    }
}
