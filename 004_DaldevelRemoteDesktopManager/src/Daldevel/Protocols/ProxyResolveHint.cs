namespace Daldevel.Protocols
{
    /// <summary>
    /// Where a proxy resolves host names.
    /// </summary>
    public enum ProxyResolveHint
    {
        Lazy,
        Local
    }
}
