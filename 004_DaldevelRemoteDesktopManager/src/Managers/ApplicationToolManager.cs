/*
 * Keeps the application tool add-ons handed over by AddOnManager. Each one is wrapped in
 * Business.ApplicationToolAddOn and flagged with the isAddOn value given at registration.
 */
using Daldevel.RemoteDesktopManager.Properties;
using RemoteDesktopManager.AddOn;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class ApplicationToolManager
    {

        private static readonly List<Business.ApplicationToolAddOn> applicationToolAddOns = new List<Business.ApplicationToolAddOn>();

        public static void AddDefaultApplicationTools()
        {
        }

        public static void RegisterAddOn(IApplicationToolAddOn applicationToolAddOn, bool isAddOn)
        {
            // Null add-ons and those whose ID is Guid.Empty are dropped silently. Duplicate IDs
            // are not checked here; AddOnManager.ValidateAddOn does that before calling.
            if (applicationToolAddOn == null || applicationToolAddOn.AddOnID == Guid.Empty) return;
            var toolAddOn = new Business.ApplicationToolAddOn(applicationToolAddOn);
            toolAddOn.IsAddOn = isAddOn;
            applicationToolAddOns.Add(toolAddOn);
        }
    }
}
