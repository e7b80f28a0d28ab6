using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// A saved former version of an attachment.
    /// </summary>
    public class AttachmentHistoryEntity
    {
    }
}
