using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// A saved former version of an attachment.
    /// </summary>
    public class AttachmentHistoryEntity
    {
    }
}
