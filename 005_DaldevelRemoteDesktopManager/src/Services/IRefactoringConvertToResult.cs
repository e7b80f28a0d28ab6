/*
 * Settable result of a convert step: a canceled flag, an entry name and a keep-in-the-same-group
 * flag.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IRefactoringConvertToResult
    {
        bool Canceled { get; set; }

        string EntryName { get; set; }

        bool KeepInTheSameGroup { get; set; }
    }
}
