namespace Client.Enums
{
    /// <summary>
    /// The status that ARDControl.Connect returns (the native session's result code).
    /// </summary>
    public enum ArdSessionStatus
    {
        Connected = 0
    }
}
