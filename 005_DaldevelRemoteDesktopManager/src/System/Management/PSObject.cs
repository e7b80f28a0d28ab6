/*
 * A minimal object whose BaseObject property returns null on every read.
 */
namespace System.Management
{
    public class PSObject
    {
        public object BaseObject => null;
    }
}
