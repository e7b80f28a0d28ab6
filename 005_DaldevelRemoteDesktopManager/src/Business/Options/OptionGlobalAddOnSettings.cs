/*
 * Links an add-on's Guid to its settings held as one opaque string; the parameterless constructor
 * leaves AddOnId as Guid.Empty and Data null.
 */
using System;

namespace Daldevel.RemoteDesktopManager.Business.Options
{
    [Serializable]
    public class OptionGlobalAddOnSettings
    {
        public OptionGlobalAddOnSettings()
        {
        }

        public OptionGlobalAddOnSettings(Guid addOnId, string data)
        {
            AddOnId = addOnId;
            Data = data;
        }

        public Guid AddOnId { get; set; }
        public string Data { get; set; }
    }
}
