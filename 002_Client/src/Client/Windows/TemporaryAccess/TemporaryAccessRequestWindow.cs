/*
 * Builds a modal GTK dialog in which the current user asks for temporary access to one connection.
 * The constructor looks up the connection and creates a pending request stamped with the current
 * user's identity. It then fills the duration and recipient combo boxes according to the
 * connection's authorizer mode, and sets widget states last. The send handler validates the
 * recipient choice, stamps the request and expiration dates, picks the recipient ID from the
 * authorizer mode and the send-to-all check box, and responds Ok. Callers read the finished
 * request from the Request property after Run returns.
 */
using System;
using System.Linq;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Windows.TemporaryAccess
{
    public class TemporaryAccessRequestWindow : BaseModalDialog
    {
        /// <summary>
        /// Column of the recipient store that holds the authorizer object; column 0 holds the
        /// display text, as the AppendValues calls in LoadInControls show.
        /// </summary>
        private const int REQUEST_RECIPIENT_VALUE = 1;
        /// <summary>
        /// Column of the duration store that is read as a TemporaryAccessDurationLength value when
        /// the request is sent.
        /// </summary>
        private const int REQUEST_EXPIRATION_VALUE = 1;

        // main widget
        [Builder.Object] private readonly Button butCancel;
        [Builder.Object] private readonly CheckButton chkSendToAll;
        [Builder.Object] private readonly ComboBox cbAccessDuration;
        [Builder.Object] private readonly ComboBox cbRequestRecipient;
        [Builder.Object] private readonly TextView txtMessage;

        /// <summary>
        /// Null when no connection matches the ID; LoadInControls then leaves the recipient list
        /// empty.
        /// </summary>
        private readonly Connection Connection;
        public TemporaryAccessRequestWindow(Guid connectionID, AccessRequestAction action) : this(
            connectionID, 
            action,
            BuilderHelper.CreateBuilder()
        )
        {
        }

        /// <summary>
        /// Autoconnect must run first because the Builder.Object fields are unbound until then.
        /// SetControlStates runs last because it reads the check box and the connection's
        /// authorizer mode.
        /// </summary>
        private TemporaryAccessRequestWindow(
            Guid connectionID,
            AccessRequestAction action,
            Builder builder
        ) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            this.Translate();
            this.Connection = EngineCurrencyManager.DataSourceEngine.FindConnection(connectionID);
            this.InitializeRequest(connectionID, action);
            LoadInControls();
            SetControlStates();
        }

        /// <summary>
        /// Set once in the constructor and completed in place by OnSendRequest; the caller reads it
        /// after an Ok response.
        /// </summary>
        public AccessRequestEntity Request { get; private set; }

        /// <summary>
        /// Only the parts known before user input are filled here: who asks, for which connection
        /// and action, with status Pending. Dates, message and recipient are added on send.
        /// </summary>
        private void InitializeRequest(Guid connectionID, AccessRequestAction action)
        {
            this.Request = new AccessRequestEntity
            {
                ConnectionID = connectionID.ToString(),
                RequestedAction = action,
                RequestedUserID = SecurityManager.UserInfoIDValue,
                RequestedUserName = SecurityManager.CurrentWindowsUserName,
                RequestedLoggedUserName = SecurityManager.CurrentLoggedUserName,
                Status = AccessRequestStatus.Pending
            };
            
        }

        /// <summary>
        /// Send-to-all is hidden in administrator-only mode, where there is no recipient to choose.
        /// While it is checked the recipient list is disabled, which is why toggling it re-runs
        /// this method.
        /// </summary>
        private void SetControlStates()
        {
            this.chkSendToAll.Visible =
                TemporaryAccessManager.GetTemporaryAccessAuthorizer(this.Connection) !=
                TemporaryAccessAuthorizer.Administrators;
            this.cbRequestRecipient.Sensitive = !this.chkSendToAll.Active;
        }
        
        /// <summary>
        /// The duration combo preselects Undetermined. Administrator-only mode adds one locked row
        /// whose object is null, and custom mode adds one row per configured authorizer that can be
        /// resolved. The switch adds nothing for any other mode.
        /// </summary>
        private void LoadInControls()
        {
            this.cbAccessDuration.PopulateLocalized<TemporaryAccessDurationLength>(
                value => value == TemporaryAccessDurationLength.Undetermined,
                null
            );

            // Without a connection there is no authorizer mode to query, so the recipient list
            // stays empty.
            if (this.Connection == null)
                return;

            switch (TemporaryAccessManager.GetTemporaryAccessAuthorizer(this.Connection))
            {
                case TemporaryAccessAuthorizer.Administrators:
                    this.cbRequestRecipient.Sensitive = false;
                    ((ListStore)this.cbRequestRecipient.Model).AppendValues(
                        UIResources.lblAdministratorOnly,
                        null
                    );
                    // Selects the single row just appended so that GetActiveIter succeeds during
                    // validation.
                    this.cbRequestRecipient.Active = 0;
                    break;
                case TemporaryAccessAuthorizer.CustomAuthorizers:
                    var customAuthorizers = TemporaryAccessManager.GetTemporaryAccessCustomAuthorizers(this.Connection);
                    for (var index = 0; index < customAuthorizers.Length; index++)
                    {
                        // Each ID is tried as a role first, then as a user whose ID matches as a
                        // string; IDs that match neither are skipped without notice.
                        var authorizerID = customAuthorizers[index];
                        var authorizer = RoleManager.GetRole(authorizerID, true) != null
                            ? RoleManager.GetRole(authorizerID, true)
                            : UserManager.GetAllUsers(false)
                                .SingleOrDefault(u => string.Equals(u.ID.ToString(), authorizerID));

                        if (authorizer != null)
                        {
                            ((ListStore)this.cbRequestRecipient.Model).AppendValues(authorizer.Display, authorizer);
                        }
                    }

                    // Preselects the first resolved authorizer so the combo is not blank when rows
                    // exist.
                    this.cbRequestRecipient.Model.GetIterFirst(out var iter);
                    this.cbRequestRecipient.SetActiveIter(iter);
                    break;
            }
        }

        /// <summary>
        /// Returns false without a message when no recipient row is active. Otherwise a recipient
        /// is required only when send-to-all is off and the mode is not administrator-only. In that
        /// case the row's object is read as a UserEntity, and a null result shows the error.
        /// </summary>
        private bool ValidateParameters()
        {
            if (!this.cbRequestRecipient.GetActiveIter(out var iter))
                return false; // the UI doesn't allow this to happen

            var activeDataSourceUser =
                this.cbRequestRecipient.Model.GetValue(iter, REQUEST_RECIPIENT_VALUE) as UserEntity;

            if (!this.chkSendToAll.Active &&
                TemporaryAccessManager.GetTemporaryAccessAuthorizer(this.Connection) !=
                TemporaryAccessAuthorizer.Administrators &&
                activeDataSourceUser == null)
            {
                UIManager.ShowErrorMessage(MsgResources.YouMustChooseAnAuthorizer);
                return false;
            }

            return true;
        }

        private void OnChkSendToggle(object sender, EventArgs args)
        {
            this.SetControlStates();
        }

        /// <summary>
        /// When validation fails, the dialog is closed through the cancel button instead of staying
        /// open. The duration and recipient checks return without responding, which leaves the
        /// dialog open.
        /// </summary>
        private void OnSendRequest(object sender, EventArgs args)
        {
            if (!this.ValidateParameters())
            {
                this.butCancel.Click();
                return;
            }
            
            if (!this.cbAccessDuration.GetActiveIter(out var durationAccessIter))
                return; // the UI doesn't allow this to happen
            
            if (!this.cbRequestRecipient.GetActiveIter(out var recipientIter))
                return; // the UI doesn't allow this to happen

            
            // Both dates come from one UtcNow reading, so the expiration is exactly the chosen
            // span after the request date. For example, a span of 8 hours at 10:00 UTC gives 18:00
            // UTC.
            var now = DateTime.UtcNow;
            this.Request.RequestedDate = now;
            this.Request.RequestedExpirationDate =
                now + TemporaryAccessManager.GetTimeSpanFromEnumValue(
                    (TemporaryAccessDurationLength) this.cbAccessDuration.Model.GetValue(durationAccessIter,
                        REQUEST_EXPIRATION_VALUE)
                );
            this.Request.RequestMessage = this.txtMessage.Buffer.Text;

            // The recipient ID is a fixed literal for administrator-only mode and for send-to-all,
            // and otherwise the selected user's ID. With any other authorizer mode RequestedToID
            // is left unset.
            switch (TemporaryAccessManager.GetTemporaryAccessAuthorizer(this.Connection))
            {
                case TemporaryAccessAuthorizer.Administrators:
                    this.Request.RequestedToID = "93CEF4C5-B871-45AA-912C-A6C8C6673E62";
                    break;
                case TemporaryAccessAuthorizer.CustomAuthorizers:
                    if (this.chkSendToAll.Active)
                    {
                        this.Request.RequestedToID = "0E825E9E-5138-454C-A825-7775A8C9772B";
                    }
                    else
                    {
                        // Falls back to an empty string when the selected row carries no
                        // UserEntity.
                        this.Request.RequestedToID =
                            (this.cbRequestRecipient.Model.GetValue(recipientIter,
                                REQUEST_RECIPIENT_VALUE) as UserEntity)?.ID.ToString() ?? String.Empty;
                    }

                    break;
            }

            // Responds Ok before hiding, so the caller's Run returns Ok and the caller can then
            // read Request.
            this.Respond(ResponseType.Ok);
            this.Hide();
        }
    }
}
