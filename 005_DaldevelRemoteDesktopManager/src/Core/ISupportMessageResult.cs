/*
 * Result of a support request dialog: cancel flag, email details, and data source and diagnostic
 * flags.
 */
namespace Core
{
    using Daldevel.RemoteDesktopManager.Business;

    public interface ISupportMessageResult
    {
        bool Canceled { get; }

        EmailInfo EmailInfo { get; }

        bool SendDataSourceInfo { get; }

        bool SendDiagnostic { get; }
    }
}
