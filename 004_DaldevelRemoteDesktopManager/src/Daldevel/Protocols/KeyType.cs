namespace Daldevel.Protocols
{
    /// <summary>
    /// The terminal keyboard type.
    /// </summary>
    public enum KeyType
    {
        Linux,
        Vt100,
        Vt400,
        Vt400XtermKeys,
        Xterm
    }
}
