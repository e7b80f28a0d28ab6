namespace Daldevel.Protocols
{
    /// <summary>
    /// On, off or automatic.
    /// </summary>
    public enum TriState
    {
        Auto,
        Off,
        On
    }
}
