/*
 * Holds two strings, a machine identifier and a machine name, with no logic or validation.
 */
namespace PlcServer.ObjectModel
{
    public class CreateClientRequest
    {

        public string MachineId { get; set;}
        public string MachineName { get; set; }
    }
}
