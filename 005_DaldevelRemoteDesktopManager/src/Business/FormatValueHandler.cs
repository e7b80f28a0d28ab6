/*
 * A delegate that turns a string value for a named property into an object.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public delegate object FormatValueHandler(string value, string propertyName);
}
