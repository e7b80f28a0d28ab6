namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The default boolean values: Custom, Default, False, Inherited, ....
    /// </summary>
    public enum DefaultBoolean
    {
        Custom,
        Default,
        False,
        Inherited,
        No,
        None,
        NotDefined,
        True,
        Yes
    }
}
