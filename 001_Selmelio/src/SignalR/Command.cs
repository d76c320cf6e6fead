using Newtonsoft.Json;
using Selmelio.Core;

namespace Selmelio.SignalR
{
    /// <summary>
    /// A message to the agent service: what to do (Action) and its text (Data).
    /// </summary>
    public class Command
    {
        public Command(string action) : this(action, string.Empty)
        {
        }

        public Command(string action, string data)
        {
            Action = action;
            Data = data;
        }

        [JsonProperty("action")]
        public string Action { get; }

        [JsonProperty("data")]
        public string Data { get; protected set; }
    } // Command

    /// <summary>
    /// Asks the agent to run a service action for the site in the root folder; Data is the
    /// action as JSON.
    /// </summary>
    public class ServiceActionCommand : Command
    {
        public const string ActionName = "service-action";

        public ServiceActionCommand(string rootFolder, ServiceAction serviceAction) : base(ActionName, serviceAction.ToJson())
        {
            RootFolder = rootFolder;
        }

        [JsonProperty("root")]
        public string RootFolder { get; }
    } // ServiceActionCommand
} // Selmelio.SignalR
