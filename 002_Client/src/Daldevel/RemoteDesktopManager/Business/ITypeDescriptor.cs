namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A descriptor seen as the type value and sub type it stands for.
    /// </summary>
    public interface ITypeDescriptor
    {
        string SubType { get; }
        object TypeValue { get; }
    }
}
