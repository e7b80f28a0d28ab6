/*
 * A modal dialog for editing a license, with two stack pages: general settings and the users the
 * license is assigned to, both built from a Gtk builder definition. The public constructor creates
 * the builder and passes it to the private one, which wires the builder objects and handlers, then
 * adds both views to the stack. OK checks the general page first, then the assignment page using
 * the serial and new-state from the general page, and only then copies the serial and auto-assign
 * flag onto the license and responds Ok. ModifiedUsers passes through the assignment view's list
 * of changed users.
 */
using Client.Helpers;
using Client.Views.Management;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using System;

namespace Client.Windows.Management
{
    public class LicenseWindow: BaseModalDialog
    {
        /// <summary>
        /// Stack child names, used both when adding the pages and when choosing which page is
        /// visible.
        /// </summary>
        private const string GENERAL = "general";
        private const string ASSIGNED_TO = "assignedTo";

        #region Constructors and Private Methods

        public LicenseWindow(ISecurityManager manager, DataSourceLicense license, LicenseEditMethod licenseEditMethod = LicenseEditMethod.New) :
            this(manager, license, BuilderHelper.CreateBuilder(), licenseEditMethod)
        { }

        private LicenseWindow(ISecurityManager manager, DataSourceLicense license, Builder builder, LicenseEditMethod licenseEditMethod = LicenseEditMethod.New) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            // Autoconnect fills the [Builder.Object] fields such as stack and hooks handlers such
            // as OnOk, so it must run before stack is used below.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.license = license;

            this.licenseGeneralSettingsView = new LicenseGeneralSettingsView(license, licenseEditMethod);
            this.licenseAssignUserSettingsView = new LicenseAssignUserSettingsView(license, manager, licenseEditMethod);

            this.stack.AddTitled(this.licenseGeneralSettingsView, GENERAL, Daldevel.RemoteDesktopManager.Properties.UIResources.gbGeneral);
            this.stack.AddTitled(this.licenseAssignUserSettingsView, ASSIGNED_TO, Daldevel.RemoteDesktopManager.Properties.UIResources.gbAssignedTo);

            // Assign mode opens directly on the assigned-to page, with no transition animation.
            if(licenseEditMethod == LicenseEditMethod.Assign)
                this.stack.SetVisibleChildFull(ASSIGNED_TO, StackTransitionType.None);

        }
        #endregion

        #region Properties
        [Builder.Object] private readonly Stack stack;
        private readonly DataSourceLicense license;
        private LicenseGeneralSettingsView licenseGeneralSettingsView;
        private LicenseAssignUserSettingsView licenseAssignUserSettingsView;

        public LicenseAssignmentEntity[] ModifiedUsers
        {
            get { return this.licenseAssignUserSettingsView.ModifiedUsers; }
        }
        #endregion

        #region UI Handlers
        private void OnOk(object sender, EventArgs args)
        {
            if(!this.licenseGeneralSettingsView.ValidateData())
                return;
            
            // The assignment page is checked after the general page because it needs that page's
            // serial and IsNew state.
            if(!this.licenseAssignUserSettingsView.ValidateData(this.licenseGeneralSettingsView.Serial, this.licenseGeneralSettingsView.IsNew))
                return;
            
            // The license is only changed once both checks pass, so a failed check leaves it
            // untouched and the dialog open.
            this.license.Serial = this.licenseGeneralSettingsView.Serial;
            this.license.IsAutoAssigned = this.licenseGeneralSettingsView.IsAutoAssigned;

            this.Respond(ResponseType.Ok);
            this.Hide();
        }
        #endregion
    }

}
