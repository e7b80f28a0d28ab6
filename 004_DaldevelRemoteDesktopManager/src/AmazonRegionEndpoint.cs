namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The Amazon region of a service.
    /// </summary>
    public enum AmazonRegionEndpoint
    {
        APNortheast1,
        APNortheast2,
        APNortheast3,
        APSouth1,
        APSoutheast1,
        APSoutheast2,
        CACentral1,
        CNNorth1,
        CNNorthWest1,
        EUCentral1,
        EUNorth1,
        EUWest1,
        EUWest2,
        EUWest3,
        SAEast1,
        USEast1,
        USEast2,
        USGovCloudWest1,
        USWest1,
        USWest2
    }
}
