namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The citrix screen size values: Default, FullScreen, RES_1024x768, RES_1152x864, ....
    /// </summary>
    public enum CitrixScreenSize
    {
        Default,
        FullScreen,
        RES_1024x768,
        RES_1152x864,
        RES_1280x1024,
        RES_1280x800,
        RES_1400x1050,
        RES_1440x900,
        RES_1600x1024,
        RES_1600x1200,
        RES_1600x1280,
        RES_1680x1050,
        RES_1900x1200,
        RES_1920x1200,
        RES_2048x1536,
        RES_2560x2048,
        RES_3200x2400,
        RES_3840x2400,
        RES_640x480,
        RES_800x600
    }
}
