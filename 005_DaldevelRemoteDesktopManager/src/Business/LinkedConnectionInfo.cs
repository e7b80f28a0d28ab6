/*
 * Pairs a linked Connection with the origin value describing how it was linked. The constructor
 * sets both, and both stay writable.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class LinkedConnectionInfo
    {
        public LinkedConnectionInfo(Connection connection, LinkedConnectionInfoOrigin linkedConnectionInfoOrigin)
        {
            LinkedConnection = connection;
            LinkedConnectionOrigin = linkedConnectionInfoOrigin;
        }

        public Connection LinkedConnection { get; set; }

        public LinkedConnectionInfoOrigin LinkedConnectionOrigin { get; set; }

    }
}
