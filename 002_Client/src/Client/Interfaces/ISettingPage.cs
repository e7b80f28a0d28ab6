/*
 * Contract for a settings page whose Save returns a bool.
 */
namespace Client.Interfaces
{
    public interface ISettingPage
    {
        bool Save();
    }
}
