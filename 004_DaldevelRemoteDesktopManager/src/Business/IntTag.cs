/*
 * Wraps one integer in an object whose value is fixed when it is constructed.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class IntTag
    {
        public IntTag(int tag)
        {
            Value = tag;
        }

        public int Value { get; }
    }
}
