/*
 * Mutable result holding a cancel flag and a selected host, both with public getters and setters.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IAwsCreateConnectionOptionsResult
    {
        bool Canceled {
            get; set;
        }

        string SelectedHost {
            get; set;
        }
    }
}
