/*
 * Defines the response payloads given to IResponseWriter sinks, each tagged with a fixed Type
 * string that its subclass constructor sets. ToJson serializes the whole object including Type,
 * while each subclass's ToString chooses its own form, which is what the console writer prints.
 */
using System.Threading.Tasks;
using Model = PlcServer.Message.Model;
using Newtonsoft.Json;

namespace PlcServer.Controllers;

public class ResponseObject
{
    /// <summary>
    /// This is protected, so only subclasses supply the tag, such as "message" or "plc-status".
    /// </summary>
    protected ResponseObject(string type)
    {
        Type = type;
    }

    public string Type { get; }

    public string ToJson()
    {
        // Newtonsoft serializes the runtime type, so a ResponseVPNStatus yields Type, Rx, Tx,
        // State and Ip.
        return JsonConvert.SerializeObject(this);
    }

    public Task WriteTo(IResponseWriter responseWriter)
    {
        // A null writer is skipped with an already completed task, so callers can always await the
        // result.
        if (responseWriter == null)
        {
            return Task.CompletedTask;
        }

        return responseWriter.WriteAsync(this);
    }
}

public class ResponseMessage : ResponseObject
{
    public ResponseMessage(Model content) : base("message")
    {
        Content = content;
    }

    public Model Content { get; set; }

    public override string ToString()
    {
        // Only Content is serialized here, without the Type tag that ToJson would include.
        return JsonConvert.SerializeObject(Content);
    }
}

public class ResponseError : ResponseObject
{
    public ResponseError(string content) : base("error")
    {
        Content = content;
    }

    public string Content { get; set; }

    public override string ToString()
    {
        // This is plain text rather than JSON, for example "[Error] timeout".
        return $"[Error] {Content}";
    }
}

public class ResponseVPNStatus : ResponseObject
{
    public ResponseVPNStatus(
        ulong rx,
        ulong tx,
        string state,
        string ip) : base("vpn-connection-status")
    {
        Rx = rx;
        Tx = tx;
        State = state;
        Ip = ip;
    }

    public ulong Rx { get; set; }
    public ulong Tx { get; set; }
    public string State { get; set; }
    public string Ip { get; set; }

    public override string ToString()
    {
        return JsonConvert.SerializeObject(this);
    }
}

public class ResponsePLCStatus : ResponseObject
{
    public ResponsePLCStatus(
        bool isConnected,
        string pressId) : base("plc-status")
    {
        IsConnected = isConnected;
        PressId = pressId;
    }

    public bool IsConnected { get; set; }
    public string PressId { get; set; }

    public override string ToString()
    {
        return JsonConvert.SerializeObject(this);
    }
}
