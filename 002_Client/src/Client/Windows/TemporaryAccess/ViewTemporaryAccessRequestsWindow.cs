/*
 * Lists temporary access requests on two notebook pages: the requests the current user sent, and
 * requests from others that the user may approve. RefreshRequests fetches all requests into
 * requestsCache or reuses it, clears both stores, and refills them through the text filter and the
 * status combo, storing the entity itself in the last column of each row. CurrentRequest reads
 * that entity from the selection on the visible page. The approve, deny and cancel handlers pass
 * it to TemporaryAccessManager, fetch again and set requestsModified. SetControlStates shows and
 * enables the buttons and menu items by page, selection and pending state, and Destroy refreshes
 * other views only after a change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Forms;
using Gtk;

namespace Client.Windows.TemporaryAccess
{
    public class ViewTemporaryAccessRequestsWindow : BaseModalDialog
    {
		// column names
		private readonly string[] tvRequestReceivedColumnNames = new string[]
			{
				UIResources.lblStatus,					// Column 0 - STORE_REQUEST_RECEIVED_STATUS
				UIResources.lblUserName,				// Column 1 - STORE_REQUEST_RECEIVED_USERNAME
				UIResources.lblLoggedOnUserName,		// Column 2 - STORE_REQUEST_RECEIVED_DATA_SOURCE_USER
				UIResources.lblEntry,					// Column 3 - STORE_REQUEST_RECEIVED_ENTRY
				UIResources.lblAction,					// Column 4 - STORE_REQUEST_RECEIVED_ACTION
				UIResources.lblDate,					// Column 5 - STORE_REQUEST_RECEIVED_DATE
				UIResources.lblRequestedDuration,		// Column 6 - STORE_REQUEST_RECEIVED_REQUESTED_DURATION
				UIResources.lblAuthorizedDuration,		// Column 7 - STORE_REQUEST_RECEIVED_AUTHORIZED_DURATION
				UIResources.lblAuthorizerUserName,		// Column 8 - STORE_REQUEST_RECEIVED_AUTHORIZER_USERNAME
				UIResources.lblAuthorizerDataSourceUser	// Column 9 - STORE_REQUEST_RECEIVED_AUTHJORIZER_DATA_SOURCE
			};
		/// <summary>
		/// The constructor titles columns by index from these arrays, so their order must match the
		/// tree views, and a tree view must not have more columns than its array has names.
		/// </summary>
		private readonly string[] tvRequestSentColumnNames = new string[]
			{
				UIResources.lblStatus,					// Column 0 - STORE_REQUEST_SENT_STATUS
				UIResources.lblEntry,					// Column 1 - STORE_REQUEST_SENT_ENTRY
				UIResources.lblAction,					// Column 2 - STORE_REQUEST_SENT_ACTION
				UIResources.lblDate,					// Column 3 - STORE_REQUEST_SENT_DATE
				UIResources.lblRequestedDuration,		// Column 4 - STORE_REQUEST_SENT_REQUESTED_DURATION
				UIResources.lblAuthorizedDuration,		// Column 5 - STORE_REQUEST_SENT_AUTHORIZED_DURATION
				UIResources.lblAuthorizerUserName,		// Column 6 - STORE_REQUEST_SENT_AUTHORIZER_USERNAME
				UIResources.lblAuthorizerDataSourceUser	// Column 7 - STORE_REQUEST_SENT_AUTHJORIZER_DATA_SOURCE
			};
		
		// indicies for columns in request store
		private const int STORE_REQUEST_STATUS_VALUE   = 1;
		
		/// <summary>
		/// Each received row holds eleven values: the ten text columns named above, plus the entity
		/// at index 10, which CurrentRequest reads.
		/// </summary>
		private const int STORE_REQUEST_RECEIVED_STATUS					= 0;
		private const int STORE_REQUEST_RECEIVED_USERNAME				= 1;
		private const int STORE_REQUEST_RECEIVED_DATA_SOURCE_USER		= 2;
		private const int STORE_REQUEST_RECEIVED_ENTRY					= 3;
		private const int STORE_REQUEST_RECEIVED_ACTION					= 4;
		private const int STORE_REQUEST_RECEIVED_DATE					= 5;
		private const int STORE_REQUEST_RECEIVED_REQUESTED_DURATION		= 6;
		private const int STORE_REQUEST_RECEIVED_AUTHORIZED_DURATION	= 7;
		private const int STORE_REQUEST_RECEIVED_AUTHORIZER_USERNAME	= 8;
		private const int STORE_REQUEST_RECEIVED_AUTHJORIZER_DATA_SOURCE= 9;
		private const int STORE_REQUEST_RECEIVED_REQUEST				= 10;

		/// <summary>
		/// Each sent row holds nine values: eight text columns plus the entity at index 8.
		/// </summary>
		private const int STORE_REQUEST_SENT_STATUS						= 0;
		private const int STORE_REQUEST_SENT_ENTRY						= 1;
		private const int STORE_REQUEST_SENT_ACTION						= 2;
		private const int STORE_REQUEST_SENT_DATE						= 3;
		private const int STORE_REQUEST_SENT_REQUESTED_DURATION			= 4;
		private const int STORE_REQUEST_SENT_AUTHORIZED_DURATION		= 5;
		private const int STORE_REQUEST_SENT_AUTHORIZER_USERNAME		= 6;
		private const int STORE_REQUEST_SENT_AUTHJORIZER_DATA_SOURCE	= 7;
		private const int STORE_REQUEST_SENT_REQUEST					= 8;
		
		// notebook pages
		private const int NOTEBOOK_PAGE_RECEIVED = 0;
		/// <summary>
		/// CurrentRequest and SetControlStates choose the tree view and the buttons by comparing
		/// nbRequests.CurrentPage with these indices.
		/// </summary>
		private const int NOTEBOOK_PAGE_SENT = 1;
		
	    // main widget
	    [Builder.Object] private readonly Button butViewMessages;
        [Builder.Object] private readonly Button butApprove;
        [Builder.Object] private readonly Button butDeny;
        [Builder.Object] private readonly Button butCancel;
        [Builder.Object] private readonly ComboBox cbStatus;
        [Builder.Object] private readonly Entry txtConnection;
        [Builder.Object] private readonly Entry txtAction;
        [Builder.Object] private readonly Entry txtAccessDuration;
        [Builder.Object] private readonly Entry txtRequestedBy;
        [Builder.Object] private readonly Entry txtRequestedOn;
        [Builder.Object] private readonly ListStore storeRequestsReceived;
        [Builder.Object] private readonly ListStore storeRequestsSent;
        [Builder.Object] private readonly ListStore storeRequestStatus;
        [Builder.Object] private readonly Menu mnuRightClickMenu;
        [Builder.Object] private readonly MenuItem mnuViewMessages;
        [Builder.Object] private readonly MenuItem mnuApprove;
        [Builder.Object] private readonly MenuItem mnuDeny;
        [Builder.Object] private readonly MenuItem mnuCancel;
        [Builder.Object] private readonly Notebook nbRequests;
        [Builder.Object] private readonly SearchEntry txtFilter;
        [Builder.Object] private readonly TreeView tvRequestsReceived;
        [Builder.Object] private readonly TreeView tvRequestsSent;
        
        /// <summary>
        /// Set by approve, deny or cancel so that Destroy refreshes the other views only when
        /// something changed.
        /// </summary>
        private bool requestsModified = false;
        /// <summary>
        /// Holds the last fetched list so filter and status changes can re-filter locally without
        /// fetching again.
        /// </summary>
        private List<AccessRequestEntity> requestsCache = new List<AccessRequestEntity>();

        public ViewTemporaryAccessRequestsWindow() : this(BuilderHelper.CreateBuilder())
        {
        }

	    /// <summary>
	    /// Each column's sort ID equals its position, so clicking column idx sorts by store column
	    /// idx. Text cells are given a width of 30 characters and ellipsized at the end.
	    /// </summary>
	    private ViewTemporaryAccessRequestsWindow(Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
	    {
	        builder.Autoconnect(this);
	        this.Translate();

	        // Pending is preselected, so the lists first show only pending requests.
	        this.cbStatus.PopulateLocalized<AccessRequestStatus>(
                value => value == AccessRequestStatus.Pending,
                null
                );
	        
	        for (var idx = 0; idx < this.tvRequestsReceived.Columns.Length; idx++)
	        {
		        var column = this.tvRequestsReceived.Columns[idx];
		        // assign column names
		        column.Title = tvRequestReceivedColumnNames[idx];
		        column.SortColumnId = idx;
				if(column.Cells[0] is CellRendererText cell) 
				{
					cell.WidthChars = 30;
			        cell.Ellipsize = Pango.EllipsizeMode.End;
		        }
	        }

	        for (var idx = 0; idx < this.tvRequestsSent.Columns.Length; idx++)
	        {
		        var column = this.tvRequestsSent.Columns[idx];
		        // assign column names
		        column.Title = tvRequestSentColumnNames[idx];
		        column.SortColumnId = idx;
		        
		        if(column.Cells[0] is CellRendererText cell) 
		        {
			        cell.WidthChars = 30;
			        cell.Ellipsize = Pango.EllipsizeMode.End;
		        }
	        }
	        
	        // Clicking the status headers sorts both lists by status before the first fill.
	        this.tvRequestsReceived.Columns[STORE_REQUEST_RECEIVED_STATUS].Click();
	        this.tvRequestsSent.Columns[STORE_REQUEST_SENT_STATUS].Click();

	        // Runs last because it reads the filter, the status combo and the stores set up above.
	        this.RefreshRequests();
        }
        
        public AccessRequestEntity Request { get; set; }

	    /// <summary>
	    /// Reads the entity from the hidden last column of the selected row on the visible page. It
	    /// returns null when nothing is selected, for example after a refresh has cleared the
	    /// stores.
	    /// </summary>
	    public AccessRequestEntity CurrentRequest
	    {
		    get
		    {
			    var tvCurrentSelection = this.nbRequests.CurrentPage == NOTEBOOK_PAGE_SENT ? this.tvRequestsSent : this.tvRequestsReceived;
			    var requestValueIdx =
				    this.nbRequests.CurrentPage == NOTEBOOK_PAGE_SENT
					    ? STORE_REQUEST_SENT_REQUEST
					    : STORE_REQUEST_RECEIVED_REQUEST;
			    
			    if (tvCurrentSelection.Selection.CountSelectedRows() < 1)
				    return null;

			    if (!tvCurrentSelection.Selection.GetSelected(out var model, out var iter))
				    return null;

			    return model.GetValue(iter, requestValueIdx) as AccessRequestEntity;
		    }
	    }

	    /// <summary>
	    /// Undefined when no status row is active; RefreshRequests treats Undefined as no status
	    /// filter.
	    /// </summary>
	    private AccessRequestStatus Status
	    {
		    get
		    {
			    if (!this.cbStatus.GetActiveIter(out var iter))
				    return AccessRequestStatus.Undefined;

			    return (AccessRequestStatus) this.storeRequestStatus.GetValue(iter, STORE_REQUEST_STATUS_VALUE);
		    }
	    }
	    
	    /// <summary>
	    /// The connection states, the dashboard and the view are refreshed only when at least one
	    /// request was approved, denied or cancelled here.
	    /// </summary>
	    public override void Destroy()
	    {
		    base.Destroy();
		    
		    if (requestsModified)
		    {
			    ConnectionStateManager.RefreshConnectionStates();
			    UIManager.FrmMain?.RefreshDashboard();
			    UIManager.RefreshView();
		    }
	    }

        /// <summary>
        /// SetControlStates makes the button and menu item sensitive only when a row is selected.
        /// </summary>
        private void OnViewMessages(object sender, EventArgs e)
        {
	        using(ViewTemporaryAccessMessagesWindow window = new ViewTemporaryAccessMessagesWindow(CurrentRequest))
	        {
		        window.Run();
		        window.Destroy();
	        }
        }

        /// <summary>
        /// Each action handler rereads CurrentRequest, passes it to TemporaryAccessManager, then
        /// fetches a fresh list so the row shows its new status. The flag is set only after the
        /// call returns, so an exception leaves it unchanged.
        /// </summary>
        private void OnApproveRequest(object sender, EventArgs args)
	    {
		    if (CurrentRequest == null)
			    return;
		    
		    TemporaryAccessManager.ApproveRequest(CurrentRequest);
		    RefreshRequests();
		    this.requestsModified = true;
	    }

	    private void OnButRefresh(object sender, EventArgs args)
	    {
		    RefreshRequests();
	    }

	    /// <summary>
	    /// Button 3 is the right mouse button. The menu items get the same visibility and
	    /// sensitivity as the matching buttons in SetControlStates.
	    /// </summary>
	    private void OnButtonRelease(object sender, ButtonReleaseEventArgs args)
	    {
		    if (args.Event.Button == 3)
		    {
			    this.mnuRightClickMenu.Popup();
		    }
	    }

	    private void OnCancelRequest(object sender, EventArgs args)
	    {
		    if (CurrentRequest == null)
			    return;
		    
		    TemporaryAccessManager.CancelRequest(CurrentRequest);
		    RefreshRequests();
		    this.requestsModified = true;
	    }
	    
	    private void OnDenyRequest(object sender, EventArgs args)
	    {
		    if (CurrentRequest == null)
			    return;
		    
		    TemporaryAccessManager.DenyRequest(CurrentRequest);
		    RefreshRequests();
		    this.requestsModified = true;
	    }

	    /// <summary>
	    /// Status and filter changes only re-filter the cached list; only refresh and the action
	    /// handlers fetch from the manager.
	    /// </summary>
	    private void OnStatusChanged(object sender, EventArgs args)
	    {
		    RefreshRequests(fromCache: true);
	    }

	    private void OnTvRequestsReceivedSelectionChanged(object sender, EventArgs args)
	    {
		    SetControlStates();
	    }

	    private void OnTvRequestsSentSelectionChanged(object sender, EventArgs args)
	    {
		    SetControlStates();
	    }

	    /// <summary>
	    /// A request is shown only if it matches the filter text and, unless the status is
	    /// Undefined, the chosen status. Requests made by the current user go to Sent, others go to
	    /// Received only when CanApproveRequest allows, and the rest are dropped. The appended
	    /// values must follow the order of the column constants above.
	    /// </summary>
	    private void RefreshRequests(bool fromCache = false)
	    {
			if (!fromCache)
				this.requestsCache = TemporaryAccessManager.GetAccessRequests(true).ToList();

			this.storeRequestsSent.Clear();
			this.storeRequestsReceived.Clear();

			foreach (var row in this.requestsCache)
			{
				if (row.SearchPropertyValue(this.txtFilter.Text))
				{
					if (this.Status == AccessRequestStatus.Undefined || row.Status == this.Status)
					{
						if (row.RequestedUserID == SecurityManager.UserInfoIDValue)
						{
							this.storeRequestsSent.AppendValues(
								LocalizationManager.GetEnumText(row.Status),
								row.ConnectionName,
								LocalizationManager.GetEnumText(row.RequestedAction),
								row.LocalRequestedDate.ToShortDateString(),
								row.RequestedDurationDisplay,
								row.AuthorizedDurationDisplay,
								row.AuthorizedUserName,
								row.AuthorizedLoggedUserName,
								row
							);
						}
						else if (TemporaryAccessManager.CanApproveRequest(row))
						{
							this.storeRequestsReceived.AppendValues(
								LocalizationManager.GetEnumText(row.Status),
								row.RequestedUserName,
								row.RequestedLoggedUserName,
								row.ConnectionName,
								LocalizationManager.GetEnumText(row.RequestedAction),
								row.LocalRequestedDate.ToShortDateString(),
								row.RequestedDurationDisplay,
								row.AuthorizedDurationDisplay,
								row.AuthorizedUserName,
								row.AuthorizedLoggedUserName,
								row
							);
						}
					}
				}
			}

			// Clearing the stores drops the selection, so the buttons must be evaluated again.
			SetControlStates();
		}

		/// <summary>
		/// The Sent page is hidden for administrators. Approve and deny appear only on Received and
		/// cancel only on Sent. Approve and deny are enabled only for a pending selection that the
		/// user may approve, cancel only for a pending request the user made, and view messages
		/// needs only a selection.
		/// </summary>
		private void SetControlStates()
		{
			this.nbRequests.GetNthPage(NOTEBOOK_PAGE_SENT).Visible = !SecurityManager.IsAdministrator;
			
			this.butApprove.Visible = 
				this.mnuApprove.Visible = 
					this.butDeny.Visible =
						this.mnuDeny.Visible = this.nbRequests.CurrentPage == NOTEBOOK_PAGE_RECEIVED;
			
			this.butCancel.Visible = this.mnuCancel.Visible = this.nbRequests.CurrentPage == NOTEBOOK_PAGE_SENT;

			var canApproveRequests = this.CurrentRequest != null &&
			                         TemporaryAccessManager.CanApproveRequest(this.CurrentRequest) &&
			                         this.CurrentRequest.IsPending();
			
			var canCancelRequests = this.CurrentRequest != null &&
			                        string.Equals(this.CurrentRequest.RequestedUserID, SecurityManager.UserInfoIDValue,
				                        StringComparison.InvariantCultureIgnoreCase) && this.CurrentRequest.IsPending();
			
			this.butApprove.Sensitive =
				this.mnuApprove.Sensitive =
					this.butDeny.Sensitive = this.mnuDeny.Sensitive = canApproveRequests;
			this.butCancel.Sensitive = this.mnuCancel.Sensitive = canCancelRequests;

			this.butViewMessages.Sensitive = this.mnuViewMessages.Sensitive = this.CurrentRequest != null;
		}

		/// <summary>
		/// A page change switches which tree view CurrentRequest reads, so visibility and
		/// sensitivity are computed again.
		/// </summary>
		private void OnCurrentPageChanged(object sender, FocusTabArgs args)
		{
			SetControlStates();
		}

		private void OnTxtFilterChanged(object sender, EventArgs args)
		{
			this.RefreshRequests(fromCache: true);
		}
    }
}
