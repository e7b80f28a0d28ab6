namespace Daldevel.RemoteDesktopManager.Business
{
    public enum RDPAudioQualityMode
    {
        Dynamic,
        Medium,
        Local
    }
}
