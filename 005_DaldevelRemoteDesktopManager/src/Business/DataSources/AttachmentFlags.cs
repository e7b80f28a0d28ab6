using System;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// The Flags column of an attachment row; Present: the row holds the attachment's data.
    /// </summary>
    [Flags]
    public enum AttachmentFlags
    {
        None = 0,
        Present = 1
    }
}
