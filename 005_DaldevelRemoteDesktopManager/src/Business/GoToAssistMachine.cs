/*
 * Describes one GoToAssist machine by name, status and UUID; the constructor sets each to an empty
 * string, so none starts null.
 */
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class GoToAssistMachine
    {
        public GoToAssistMachine()
        {
            MachineName = string.Empty;
            MachineStatus = string.Empty;
            MachineUuid = string.Empty;
        }
        
        public string MachineName { get; set; }

        public string MachineStatus { get; set; }

        public string MachineUuid { get; set; }
    }
}
