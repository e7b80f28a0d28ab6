/*
 * Wraps one string in an object whose value is fixed when it is constructed; null is stored as
 * given.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class StringTag
    {
        public StringTag(string tag)
        {
            Value = tag;
        }

        public string Value { get; }
    }
}
