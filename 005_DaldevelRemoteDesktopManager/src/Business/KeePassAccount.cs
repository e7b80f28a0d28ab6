/*
 * Pairs an account ID with its display name. Both are set at construction and can be changed
 * afterwards.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class KeePassAccount
    {
        public KeePassAccount(string id, string name)
        {
            ID = id;
            Name = name;
        }

        public string ID { get; set; }

        public string Name { get; set; }
    }
}
