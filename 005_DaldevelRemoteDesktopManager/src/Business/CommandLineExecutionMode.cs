namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The command line execution mode values: CommandPromptLegacy, ConsoleNoClose.
    /// </summary>
    public enum CommandLineExecutionMode
    {
        CommandPromptLegacy,
        ConsoleNoClose
    }
}
