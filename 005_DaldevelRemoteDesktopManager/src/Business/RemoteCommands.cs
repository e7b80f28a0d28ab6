namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Names of the remote commands (the key a command is registered under in
    /// RemoteCommandDispatcher and sent to the server with).
    /// </summary>
    public static class RemoteCommands
    {
        public const string WakeOnLANSendMagicPacket = "WakeOnLANSendMagicPacket";
    }
}
