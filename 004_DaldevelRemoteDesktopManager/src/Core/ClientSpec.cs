namespace Core
{
    /// <summary>
    /// The RDP protocol version the native RDP client speaks.
    /// </summary>
    public enum ClientSpec
    {
        RDP5,
        RDP5_1,
        RDP5_2
    }
}
