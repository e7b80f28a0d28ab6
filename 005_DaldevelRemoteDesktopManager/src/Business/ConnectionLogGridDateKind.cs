namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The connection log grid date kind values: DateCreated, Displayed, Local, LocalDateTime, ....
    /// </summary>
    public enum ConnectionLogGridDateKind
    {
        DateCreated,
        Displayed,
        Local,
        LocalDateTime,
        Server,
        Utc,
        UtcConvertedDateTime,
        UtcDateTime
    }
}
