/*
 * Shows a modal dialog in which an authorizer answers one access request with the status chosen by
 * the caller. The constructor fills the read-only fields from the request, preselects the duration
 * that matches the requested span, and then enables or disables the duration override for that
 * status. When the send handler fires, the status, authorization time and expiration, message and
 * the current user's identity are written straight into the same request object. The caller reads
 * that object through the Request property.
 */
using System;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Windows.TemporaryAccess
{
    public class TemporaryAccessResponseWindow : BaseModalDialog
    {
        /// <summary>
        /// Column of the duration store that holds the TemporaryAccessDurationLength value.
        /// </summary>
        private const int REQUEST_EXPIRATION_VALUE = 1;

        // main widget
        [Builder.Object] private readonly Button butCancel;
        [Builder.Object] private readonly CheckButton chkChangeAccessDuration;
        [Builder.Object] private readonly ComboBox cbAccessDuration;
        [Builder.Object] private readonly Entry txtConnection;
        [Builder.Object] private readonly Entry txtAction;
        [Builder.Object] private readonly Entry txtAccessDuration;
        [Builder.Object] private readonly Entry txtRequestedBy;
        [Builder.Object] private readonly Entry txtRequestedOn;
        [Builder.Object] private readonly TextView txtMessageRequest;
        [Builder.Object] private readonly TextView txtMessageResponse;

        private readonly Connection Connection;

        /// <summary>
        /// status is the outcome applied on send; only Approved and Denied change the control
        /// states.
        /// </summary>
        public TemporaryAccessResponseWindow(AccessRequestEntity request, AccessRequestStatus status) : this(
            request,
            status,
            BuilderHelper.CreateBuilder()
        )
        {
        }

        /// <summary>
        /// Autoconnect runs first so the widget fields are bound before LoadRequestInfo and
        /// SetControlStates use them.
        /// </summary>
        private TemporaryAccessResponseWindow(
            AccessRequestEntity request,
            AccessRequestStatus status,
            Builder builder
        ) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            this.Translate();
            this.Request = request;
            this.Status = status;
            this.LoadRequestInfo();
            this.SetControlStates();
        }

        /// <summary>
        /// The same instance that was passed in; SaveRequestParameters changes it in place.
        /// </summary>
        public AccessRequestEntity Request { get; }
        
        private AccessRequestStatus Status { get; }

        /// <summary>
        /// The requested span is the expiration minus the request date, so a request made at 09:00
        /// that expires at 17:00 gives 8 hours. The combo preselects whichever enum value
        /// GetEnumValueTimeSpan maps that span to. Dates are held in UTC and converted to local
        /// time only for display.
        /// </summary>
        private void LoadRequestInfo()
        {
            this.txtConnection.Text = this.Request.ConnectionName;
            this.txtAction.Text = LocalizationManager.GetEnumText(this.Request.RequestedAction);
            this.txtAccessDuration.Text =
                FormatManager.FormatTimeSpan(this.Request.RequestedExpirationDate - this.Request.RequestedDate);
            this.txtMessageRequest.Buffer.Text = this.Request.RequestMessage;
            this.txtRequestedBy.Text = this.Request.RequestedLoggedUserName;
            this.txtRequestedOn.Text = this.Request.RequestedDate.ToLocalTime().ToLongDateString();

            this.cbAccessDuration.PopulateLocalized<TemporaryAccessDurationLength>(
                value =>
                    value == TemporaryAccessManager
                        .GetEnumValueTimeSpan(this.Request.RequestedExpirationDate - this.Request.RequestedDate),
                null
            );
        }

        /// <summary>
        /// Nothing is written when no duration row is active. With the override checked, the
        /// expiration is the request date plus the newly chosen span; otherwise it is the request
        /// date plus RequestedDuration. Both count from the original request date, not from the
        /// time of authorization.
        /// </summary>
        private void SaveRequestParameters()
        {
            if (!this.cbAccessDuration.GetActiveIter(out var iter))
                return;
            
            this.Request.Status = this.Status;
            this.Request.AuthorizationDate = DateTime.UtcNow;
            this.Request.AuthorizationExpirationDate = this.chkChangeAccessDuration.Active
                ? this.Request.RequestedDate + TemporaryAccessManager.GetTimeSpanFromEnumValue(
                    (TemporaryAccessDurationLength) this.cbAccessDuration.Model.GetValue(iter, REQUEST_EXPIRATION_VALUE)
                )
                : this.Request.RequestedDate + this.Request.RequestedDuration;
            this.Request.AuthorizationMessage = this.txtMessageResponse.Buffer.Text;
            this.Request.AuthorizedUserID = SecurityManager.UserInfoIDValue;
            this.Request.AuthorizedUserName = SecurityManager.CurrentWindowsUserName;
            this.Request.AuthorizedLoggedUserName = SecurityManager.CurrentLoggedUserName;
        }

        /// <summary>
        /// Only Approved lets the authorizer override the duration, and the combo follows the check
        /// box. Denied locks both widgets, and any other status leaves them as they were.
        /// </summary>
        private void SetControlStates()
        {
            switch (this.Status)
            {
                case AccessRequestStatus.Approved:
                    this.chkChangeAccessDuration.Sensitive = true;
                    this.cbAccessDuration.Sensitive = this.chkChangeAccessDuration.Active;
                    break;
                case AccessRequestStatus.Denied:
                    this.chkChangeAccessDuration.Sensitive = false;
                    this.cbAccessDuration.Sensitive = false;
                    break;
            }
        }

        private void OnChkChangeAccessDurationToggle(object sender, EventArgs args)
        {
            this.SetControlStates();
        }

        /// <summary>
        /// Writes the response into Request; this handler does nothing else.
        /// </summary>
        private void OnSendResponse(object sender, EventArgs args)
        {
            this.SaveRequestParameters();
        }
    }
}
