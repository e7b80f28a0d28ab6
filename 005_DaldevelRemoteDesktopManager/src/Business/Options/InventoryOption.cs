/*
 * Stores an inventory mode plus flags for which sections to include and whether to prompt for
 * options. The constructor and the DefaultValue attributes name the same twelve starting values,
 * so a serializer that honours those attributes writes nothing for untouched settings. isEmpty
 * tests for exactly that starting state.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Business.Options
{
    [Serializable]
    public class InventoryOption
    {
        public InventoryOption()
        {
            Mode = InventoryOptionMode.Simple;
            ShowSystemInformation = true;
            ShowLogicalDrive = true;
            ShowNetworkAdapter = true;
            ShowLocalAccounts = true;
            ShowPrinters = false;
            ShowProducts = false;
            ShowWindowsHotfix = false;
            ShowShares = false;
            ShowServices = false;
            ShowStartUp = false;
            PromptForOptions = true;
        }

        [DefaultValue(InventoryOptionMode.Simple)]
        public InventoryOptionMode Mode { get; set; }

        [DefaultValue(true)]
        public bool PromptForOptions { get; set; }

        [DefaultValue(true)]
        public bool ShowLocalAccounts { get; set; }

        [DefaultValue(true)]
        public bool ShowLogicalDrive { get; set; }

        [DefaultValue(true)]
        public bool ShowNetworkAdapter { get; set; }

        [DefaultValue(false)]
        public bool ShowPrinters { get; set; }

        [DefaultValue(false)]
        public bool ShowProducts { get; set; }

        [DefaultValue(false)]
        public bool ShowServices { get; set; }

        [DefaultValue(false)]
        public bool ShowShares { get; set; }

        [DefaultValue(false)]
        public bool ShowStartUp { get; set; }

        [DefaultValue(true)]
        public bool ShowSystemInformation { get; set; }

        [DefaultValue(false)]
        public bool ShowWindowsHotfix { get; set; }



        /// <summary>
        /// Returns true only when all twelve properties still hold their constructor values: five
        /// section flags and PromptForOptions true, six section flags false, Mode Simple. For
        /// example, turning ShowPrinters on or PromptForOptions off makes it return false.
        /// </summary>
        public bool isEmpty()
        {
            return (Mode == InventoryOptionMode.Simple && ShowSystemInformation && ShowLogicalDrive &&
                ShowNetworkAdapter && ShowLocalAccounts && !ShowPrinters && !ShowProducts && !ShowWindowsHotfix &&
                !ShowShares && !ShowServices && !ShowStartUp && PromptForOptions);
        }
    }
}
