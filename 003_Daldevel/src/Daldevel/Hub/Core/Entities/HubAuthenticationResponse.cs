/*
 * Result of ConnectToHub, carrying the client and hub key, or isSuccess false and ErrorMessage.
 */
using Daldevel.Hub.Clients;

namespace Daldevel.Hub.Core.Entities
{
    public class HubAuthenticationResponse
    {
        public HubClient HubClient { get; internal set; }
        public byte[] HubKey { get; set; }
        public bool isSuccess { get; set; }
        public string ErrorMessage { get; set; }
    }
}
