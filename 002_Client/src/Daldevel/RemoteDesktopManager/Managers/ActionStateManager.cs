/*
 * Supplies the application's user-interface actions as ActionState objects. Each object pairs
 * optional Visible and Enabled predicates, which receive the acting connection source and its
 * ConnectionControlStates, with a Command that receives the source and hands the work to
 * ActionManager, UIManager, UIService and other managers. Each public ActionState property builds
 * its object on first read, caches it in a static field and returns that same instance afterwards.
 * The predicates are closures that read live manager state each time they run, so caching the
 * object never freezes a result. Private gates at the end combine registration, readiness, limited
 * mode, repository lock, offline and check-out rules that many predicates reuse.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Services;
using Client.Views;
using Client.Views.Controls;
using Client.Windows;
using Client.Windows.MyAccountSettings;
using Daldevel.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Daldevel.RemoteDesktopManager.Managers
{
    using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
    public static class ActionStateManager
    {
		/// <summary>
		/// Compared with an entry's CredentialConnectionID. On a match, the domain, user name,
		/// password and combined copy actions and the view-password action hide for that entry.
		/// </summary>
		private const string CheckOutLockdownConnectionId = "56EDBCA3-E76A-457B-8F6A-6B78F3D084CE";

		private static ActionState goOfflineState;
		/// <summary>
		/// Shown only while online, when offline use is allowed for
		/// OfflineMode.ApplicationAndDataSource and the connection is ready. The command takes the
		/// current ConnectionManager.DataSource offline.
		/// </summary>
		public static ActionState GoOfflineState
		{
			get
			{
				// Built on the first read only. Later reads skip construction and get the cached
				// object, so any change to these lambdas reaches every caller from then on.
				if (goOfflineState == null)
				{
					goOfflineState = new ActionState
					{
						Visible = (source, states) => OfflineManager.AllowOffline(OfflineMode.ApplicationAndDataSource) && !OfflineManager.IsOffline && ConnectionManager.IsReady,
						Enabled = (source, states) => ConnectionManager.IsReady,
						Command = (source) =>
						{
							OfflineManager.GoOffline(ConnectionManager.DataSource, true);
						}
					};
				}

				return goOfflineState;
			}
		}

		private static ActionState goOnlineState;
		/// <summary>
		/// The mirror of the go-offline action: shown only while offline, with offline use still
		/// allowed. Its Enabled rule is the same ConnectionManager.IsReady test, and the command
		/// passes null to GoOnline.
		/// </summary>
		public static ActionState GoOnlineState
		{
			get
			{
				if (goOnlineState == null)
				{
					goOnlineState = new ActionState
					{
						Visible = (source, states) => OfflineManager.AllowOffline(OfflineMode.ApplicationAndDataSource) && OfflineManager.IsOffline,
						Enabled = (source, states) => ConnectionManager.IsReady,
						Command = (source) =>
						{
							OfflineManager.GoOnline(null);
						}
					};
				}

				return goOnlineState;
			}
		}

		private static ActionState aboutState;
		public static ActionState AboutState
		{
			get
			{
				if (aboutState == null)
				{
					aboutState = new ActionState
					{
						Command = (source) =>
						{
							UIManager.ShowAbout();
						}
					};

				}

				return aboutState;
			}
		}

		private static ActionState addConnectionState;
		/// <summary>
		/// Enabled requires the ready-or-offline, not-limited and unlocked gates, a writable state
		/// when offline, CanAdd, and the private-vault credential policy. The add actions differ
		/// mainly in the AddConnectionType they pass to ActionManager.AddEntry and in these extra
		/// checks.
		/// </summary>
		public static ActionState AddConnectionState
		{
			get
			{
				if (addConnectionState == null)
				{
					addConnectionState = new ActionState
					{
						Enabled = (source, states) => AllowEnabledEvenOffline && OfflineManager.IsOnlineOrWritableOffline && states.CanAdd && states.IsAllowedByPrivateVaultCredentialPolicy,
						Command = (source) =>
						{
							ActionManager.AddEntry(source, AddConnectionType.Connection);
						}
					};
				}

				return addConnectionState;
			}
		}

		private static ActionState addEntryState;
		/// <summary>
		/// Hidden for an external repository. Beyond the shared add gates, it is disabled while a
		/// child is selected, and unlike the connection add it does not consult the private-vault
		/// credential policy.
		/// </summary>
		public static ActionState AddEntryState
		{
			get
			{
				if (addEntryState == null)
				{
					addEntryState = new ActionState
					{
						Visible = (source, states) => !states.IsExternalRepository,
						Enabled = (source, states) => AllowEnabledEvenOffline && OfflineManager.IsOnlineOrWritableOffline && states.CanAdd && !states.IsChildSelected,
						Command = (source) =>
						{
							ActionManager.AddEntry(source, AddConnectionType.Entry);
						}
					};
				}

				return addEntryState;
			}
		}

		private static ActionState addGroupState;
		/// <summary>
		/// Same Enabled rule as the generic entry add, including the child-selection block, but
		/// with no visibility rule of its own.
		/// </summary>
		public static ActionState AddGroupState
		{
			get
			{
				if (addGroupState == null)
				{
					addGroupState = new ActionState
					{
						Enabled = (source, states) => AllowEnabledEvenOffline && OfflineManager.IsOnlineOrWritableOffline && states.CanAdd && !states.IsChildSelected,
						Command = (source) =>
						{
							ActionManager.AddEntry(source, AddConnectionType.Group);
						}
					};
				}

				return addGroupState;
			}
		}

		private static ActionState checkVersionState;
		public static ActionState CheckVersionState
		{
			get
			{
				if (checkVersionState == null)
				{
					checkVersionState = new ActionState
					{
						Command = (source) =>
						{
							ActionManager.CheckForUpdate(false);
						}
					};
				}
				return checkVersionState;
			}
		}

		private static ActionState addCredentialState;
		/// <summary>
		/// Needs only the shared add gates and CanAdd. There is no child-selection or private-vault
		/// credential policy check here.
		/// </summary>
		public static ActionState AddCredentialState
		{
			get
			{
				if (addCredentialState == null)
				{
					addCredentialState = new ActionState
					{
						Enabled = (source, states) => AllowEnabledEvenOffline && OfflineManager.IsOnlineOrWritableOffline && states.CanAdd,
						Command = (source) =>
						{
							ActionManager.AddEntry(source, AddConnectionType.Credential);
						}
					};
				}
				return addCredentialState;
			}
		}

		private static ActionState addDataEntryState;
		public static ActionState AddDataEntryState
		{
			get
			{
				if (addDataEntryState == null)
				{
					addDataEntryState = new ActionState
					{
						Enabled = (source, states) => AllowEnabledEvenOffline && OfflineManager.IsOnlineOrWritableOffline && states.CanAdd && states.IsAllowedByPrivateVaultCredentialPolicy,
						Command = (source) =>
						{
							ActionManager.AddEntry(source, AddConnectionType.DataEntry);
						}
					};
				}

				return addDataEntryState;
			}
		}

		private static ActionState addDocumentEntryState;
		/// <summary>
		/// Uses IsReady rather than the ready-or-offline gate, and additionally needs the current
		/// data source's attachment support to report IsPrivateAttachmentSupported, besides CanAdd
		/// and the private-vault credential policy.
		/// </summary>
		public static ActionState AddDocumentEntryState
		{
			get
			{
				if (addDocumentEntryState == null)
				{
					addDocumentEntryState = new ActionState
					{
						Enabled = (source, states) => IsReady && IsNotLimitedMode && !RepositoryManager.IsLocked && OfflineManager.IsOnlineOrWritableOffline && DataSourceManager.GetCurrentDataSource().Attachment.IsPrivateAttachmentSupported && states.CanAdd && states.IsAllowedByPrivateVaultCredentialPolicy,
						Command = (source) =>
						{
							ActionManager.AddEntry(source, AddConnectionType.DocumentEntry);
						}
					};
				}

				return addDocumentEntryState;
			}
		}

		private static ActionState allConnectionState;
		/// <summary>
		/// The view-switching actions (all, opened, favorite and private entries) only assign
		/// UIManager.ViewMode. Whatever a mode change triggers happens behind that setter.
		/// </summary>
		public static ActionState AllConnectionState
		{
			get
			{
				if (allConnectionState == null)
				{
					allConnectionState = new ActionState
					{
						Command = (source) =>
						{
							UIManager.ViewMode = ViewMode.Connections;

						}
					};
				}

				return allConnectionState;
			}
		}


		private static ActionState clipboardDomainState;
		/// <summary>
		/// Visible requires a selected entry or group, no contact or session script tool, the
		/// check-out gate, both ActionManager.CanCopyDomain and states.CanCopyDomain, the ready,
		/// unlocked and not-limited gates, and no lockdown match. Enabled only asks
		/// CurrentConnectionSupported.
		/// </summary>
		public static ActionState ClipboardDomainState
		{
			get
			{
				if (clipboardDomainState == null)
				{
					clipboardDomainState = new ActionState
					{
						Visible = (source, states) =>
						{
							// False whenever CurrentConnection is null, so a selection with no
							// current connection never counts as lockdown here.
							var checkOutLockdown = states.CurrentConnection != null && states.CurrentConnection.CredentialConnectionID == CheckOutLockdownConnectionId;
                            return states.ConnectionWithGroup != null && !states.IsContact && !states.IsSessionScriptTools && IsActionAllowedByCheckOut(states) && ActionManager.CanCopyDomain(states.ConnectionWithGroup) && states.CanCopyDomain && IsReadyOrOffline && IsNotLimitedMode && !RepositoryManager.IsLocked && !checkOutLockdown;
                        },
						Enabled = (source, states) => states.CurrentConnectionSupported,
						Command = (source) =>
						{
							// Reads source.CurrentConnection when the command runs, not the states
							// object the predicates saw.
							ActionManager.CopyDomain(source.CurrentConnection);
						}
					};
				}

				return clipboardDomainState;
			}
		}

		private static ActionState clipboardHostState;
		/// <summary>
		/// Visible excludes data entries, the root, documents, contacts, session script tools and
		/// playlists. It needs a connection with a non-empty Host and a non-empty
		/// CurrentConnections array that CanCopyHostName accepts. The command passes the whole
		/// selection array, not a single connection.
		/// </summary>
		public static ActionState ClipboardHostState
		{
			get
			{
				if (clipboardHostState == null)
				{
					clipboardHostState = new ActionState
					{
                        Visible = (source, states) => !states.IsDataEntry && !states.IsRootSelected && !states.IsDocument && !states.IsContact && !states.IsSessionScriptTools && states.HasConnection && !String.IsNullOrEmpty(states.Connection.Host) && !states.IsPlayList && !states.CurrentConnections.IsNullOrEmpty() && ActionManager.CanCopyHostName(states.CurrentConnections) && IsActionAllowedByCheckOut(states) && IsReadyOrOffline && IsNotLimitedMode && !RepositoryManager.IsLocked,
                        Enabled = (source, states) => states.CurrentConnectionSupported,
						Command = (source) =>
						{
							ActionManager.CopyHostName(source.CurrentConnections);
						}
					};
				}

				return clipboardHostState;
			}
		}

		private static ActionState clipboardPasswordState;
		/// <summary>
		/// Hidden when CredentialCopyOption is None. Otherwise it needs exactly one selected entry
		/// that is not a group, contact, document, playlist or session script tool, passes the
		/// check-out gate, allows CanCopyPassword and is not a lockdown entry. The Enabled gate
		/// adds readiness, limited mode and lock checks.
		/// </summary>
		public static ActionState ClipboardPasswordState
		{
			get
			{
				if (clipboardPasswordState == null)
				{
					clipboardPasswordState = new ActionState
					{
						Visible = (source, states) =>
						{
							var checkOutLockdown = states.CurrentConnection != null && states.CurrentConnection.CredentialConnectionID == CheckOutLockdownConnectionId;
							return OptionManager.Options.CredentialCopyOption != CredentialCopyOptionMode.None &&
								states.ConnectionWithGroup != null &&
								!states.IsSessionScriptTools &&
								states.IsSingle &&
								!states.IsGroupSelected &&
								!states.IsContact &&
								!states.IsDocument &&
                                !states.IsPlayList &&
								IsActionAllowedByCheckOut(states) &&
                                states.CanCopyPassword &&
								!checkOutLockdown;

						},
						Enabled = (source, states) => states.CurrentConnectionSupported && IsReadyOrOffline && IsNotLimitedMode && !RepositoryManager.IsLocked,
						Command = (source) =>
						{
							// A null connection skips the credential-type test and falls to the
							// synchronous branch below.
							var connection = source.CurrentConnection;
							// For CheckoutNamedLockdownRequest credentials the copy runs on a
							// thread-pool task, so the command returns without waiting. Any
							// exception there is caught and logged with LogManager.LogDebug rather
							// than left on the task. Other credential types copy on the calling
							// thread, and their exceptions reach the caller.
							if (connection != null && connection.Credentials.CredentialType == CredentialResolverConnectionType.CheckoutNamedLockdownRequest)
							{
								System.Threading.Tasks.Task.Run(() =>
								{
									try
									{
										ActionManager.CopyPassword(connection);
									}
									catch (Exception e)
									{
										LogManager.LogDebug(e);
									}
								});
							}
							else
							{
								ActionManager.CopyPassword(connection);
							}
						}
					};
				}

				return clipboardPasswordState;
			}
		}

		private static ActionState clipboardUrlState;
		public static ActionState ClipboardUrlState
		{
			get
			{
				if (clipboardUrlState == null)
				{
					clipboardUrlState = new ActionState
					{
						Visible = (source, states) => states.IsSingle && (ActionManager.CanCopyUrl(states.SingleConnection) && states.HasConnection && (states.CanOpenUrl || !String.IsNullOrEmpty(states.Connection.WebBrowserUrl)) && IsActionAllowedByCheckOut(states)),
						Enabled = (source, states) => states.CurrentConnectionSupported,
						Command = (source) =>
						{
							ActionManager.CopyUrl(source.CurrentConnection);
						}
					};
				}

				return clipboardUrlState;
			}
		}

		private static ActionState clipboardUserNameState;
		/// <summary>
		/// Same visibility and Enabled rules as the password copy, with CanCopyUserName in place of
		/// CanCopyPassword.
		/// </summary>
		public static ActionState ClipboardUserNameState
		{
			get
			{
				if (clipboardUserNameState == null)
				{
					clipboardUserNameState = new ActionState
					{
						Visible = (source, states) =>
						{
							var checkOutLockdown = states.CurrentConnection != null && states.CurrentConnection.CredentialConnectionID == CheckOutLockdownConnectionId;

							return OptionManager.Options.CredentialCopyOption != CredentialCopyOptionMode.None &&
								states.ConnectionWithGroup != null &&
								!states.IsSessionScriptTools &&
								states.IsSingle &&
								!states.IsGroupSelected &&
								!states.IsContact &&
								!states.IsDocument &&
                                !states.IsPlayList &&
								IsActionAllowedByCheckOut(states) &&
                                states.CanCopyUserName &&
								!checkOutLockdown;

							},
						Enabled = (source, states) => states.CurrentConnectionSupported && IsReadyOrOffline && IsNotLimitedMode && !RepositoryManager.IsLocked,
						Command = (source) =>
						{
							var connection = source.CurrentConnection;
							// Same split as the password copy: lockdown-request credentials copy
							// on a background task with exceptions logged, all others copy
							// synchronously.
							if (connection != null && connection.Credentials.CredentialType == CredentialResolverConnectionType.CheckoutNamedLockdownRequest)
							{
								System.Threading.Tasks.Task.Run(() =>
								{
									try
									{
										ActionManager.CopyUserName(connection);
									}
									catch (Exception e)
									{
										LogManager.LogDebug(e);
									}
								});
							}
							else
							{
								ActionManager.CopyUserName(connection);
							}
						}
					};
				}

				return clipboardUserNameState;
			}
		}

		private static ActionState clipboardUserNameAndPasswordState;
		public static ActionState ClipboardUserNameAndPasswordState
		{
			get
			{
				if (clipboardUserNameAndPasswordState == null)
				{
					clipboardUserNameAndPasswordState = new ActionState
					{
						Visible = (source, states) =>
						{
							var checkOutLockdown = states.CurrentConnection != null && states.CurrentConnection.CredentialConnectionID == CheckOutLockdownConnectionId;

							// Hidden only when CredentialCopyOption is UserNameOnly. It requires
							// CanCopyUserName and CanCopyPassword together, along with the same
							// single-entry, type, check-out and lockdown conditions as the
							// separate copies.
							return OptionManager.Options.CredentialCopyOption != CredentialCopyOptionMode.UserNameOnly &&
									states.ConnectionWithGroup != null &&
									!states.IsSessionScriptTools &&
									states.IsSingle &&
									!states.IsGroupSelected &&
									!states.IsContact &&
									!states.IsDocument &&
                                    !states.IsPlayList &&
									IsActionAllowedByCheckOut(states) &&
                                    (states.CanCopyUserName && states.CanCopyPassword) &&
									!checkOutLockdown;
						},
						Enabled = (source, states) => states.CurrentConnectionSupported && IsReadyOrOffline && IsNotLimitedMode && !RepositoryManager.IsLocked,
						Command = (source) =>
						{
							// Takes CurrentConnectionWithGroup rather than CurrentConnection, so
							// both the credential-type test and the copy act on that value.
							var connection = source.CurrentConnectionWithGroup;
							if (connection != null && connection.Credentials.CredentialType == CredentialResolverConnectionType.CheckoutNamedLockdownRequest)
							{
								System.Threading.Tasks.Task.Run(() =>
								{
									try
									{
										ActionManager.CopyUserNameAndPassword(connection);
									}
									catch (Exception e)
									{
										LogManager.LogDebug(e);
									}
								});
							}
							else
							{
								ActionManager.CopyUserNameAndPassword(connection);
							}
						}
					};
				}
				return clipboardUserNameAndPasswordState;
			}
		}


		private static ActionState cloneConnectionState;
		/// <summary>
		/// Visible requires a non-root selection of an entry or group, CanAdd, no data embedded in
		/// an attachment, no cross-department group and an available type. Command is a method
		/// group, so DuplicateConnection must match the same delegate signature as the lambda
		/// commands.
		/// </summary>
		public static ActionState CloneConnectionState
		{
			get
			{
				if (cloneConnectionState == null)
				{
					cloneConnectionState = new ActionState
					{
						Visible = (source, states) => !states.IsRootSelected && states.ConnectionWithGroup != null && states.CanAdd && !states.HasEmbeddedDataInAttachment && !states.HasCrossDepartmentGroup && states.IsTypeAvailable,
						Enabled = (source, states) => IsReadyOrOffline && IsNotLimitedMode && !RepositoryManager.IsLocked,
						Command = ActionManager.DuplicateConnection
					};
				}

				return cloneConnectionState;
			}
		}

		private static ActionState databaseSettingsState;
		/// <summary>
		/// Visible needs a data source whose Security exists and is supported, an online state,
		/// data-source settings support and the SystemSettings role right. The permissions action
		/// below uses the same data-source chain but ends on SecurityManager.IsAdministrator
		/// instead.
		/// </summary>
		public static ActionState DatabaseSettingsState
		{
			get
			{
				if (databaseSettingsState == null)
				{
					databaseSettingsState = new ActionState
					{
						Visible = (source, states) => ConnectionManager.DataSource != null &&
							ConnectionManager.DataSource.Security != null &&
							ConnectionManager.DataSource.Security.IsSupported &&
							!OfflineManager.IsOffline &&
							DataSourceManager.DataSource != null &&
							DataSourceManager.DataSource.IsDataSourceSettingsSupported &&
							SecurityRoleManager.HasAccess(SecurityRoleDataSourceRight.SystemSettings),
						Enabled = (source, states) => IsReady && IsNotLimitedMode,
						Command = (source) =>
						{
							ActionManager.DataSourceSystemSettings();
						}
					};
				}
				return databaseSettingsState;
			}
		}

		private static ActionState dataEntryOpenUrlState;
		/// <summary>
		/// Visible for entries that can open a URL, or for credential entries of Website credential
		/// type. The ?. chain turns a missing connection or credential into a failed comparison
		/// rather than an exception.
		/// </summary>
		public static ActionState DataEntryOpenUrlState
		{
			get
			{
				if (dataEntryOpenUrlState == null)
				{
					dataEntryOpenUrlState = new ActionState
					{
						Visible = (source, states) => states.CanOpenUrl || (states.IsCredentials && states.Connection?.Credentials?.CredentialType == CredentialResolverConnectionType.Website),
						Enabled = (source, states) => states.IsDataEntry || (states.IsCredentials && states.Connection?.Credentials?.CredentialType == CredentialResolverConnectionType.Website),
						Command = (source) =>
						{
							var connection = source.CurrentConnection;
							// Each guard ends the command silently or with a message. The entry
							// opens only after a non-null connection passes
							// SecurityRoleManager.CanExecute.
							if (connection == null)
							{
								return;
							}

							if (SecurityRoleManager.CanExecute(connection) != CanExecuteResult.Success)
							{
								UIManager.ShowErrorMessage(Properties.MsgResources.UnableToExecuteAction);
								return;
							}

							// The data entry's display mode picks the open mode: Embedded opens
							// embedded, and any other mapped mode opens externally.
							if (DataEntryConnectionTypeService.GetDataEntryDisplayMode(connection.DisplayMode) == ConnectionDisplayMode.Embedded)
							{
								ActionManager.ExecuteEntry(connection, OpenConnectionMode.OpenEmbedded);
							}
							else
							{
								ActionManager.ExecuteEntry(connection, OpenConnectionMode.OpenExternal);
							}
						}
					};
				}

				return dataEntryOpenUrlState;
			}
		}

		private static ActionState databasePermissionsState;
		public static ActionState DatabasePermissionsState
		{
			get
			{
				if (databasePermissionsState == null)
				{
					databasePermissionsState = new ActionState
					{
						Visible = (source, states) => ConnectionManager.DataSource != null &&
							ConnectionManager.DataSource.Security != null &&
							ConnectionManager.DataSource.Security.IsSupported &&
							!OfflineManager.IsOffline &&
							DataSourceManager.DataSource != null &&
							DataSourceManager.DataSource.IsDataSourceSettingsSupported &&
							SecurityManager.IsAdministrator,
						Enabled = (source, states) => IsReady && IsNotLimitedMode,
						Command = (source) =>
						{
							ActionManager.DataSourceSystemPermissions();
						}
					};
				}

				return databasePermissionsState;
			}
		}

		private static ActionState securityGroupsState;
		/// <summary>
		/// Shown only for data sources using legacy security with security-group support, and only
		/// to users with the ManageDataSource right. Enabled then needs IsReady and not-limited.
		/// </summary>
		public static ActionState SecurityGroupsState
		{
			get
			{

				if (securityGroupsState == null)
				{
					securityGroupsState = new ActionState
					{
						Visible = (source, states) => ConnectionManager.DataSource != null &&
							ConnectionManager.DataSource.Security != null &&
							ConnectionManager.DataSource.Security.IsSupported &&
							!OfflineManager.IsOffline && DataSourceManager.DataSource != null &&
							ConnectionManager.DataSource.Security != null &&
							ConnectionManager.DataSource.Security.IsSecurityGroupSupported &&
							ConnectionManager.DataSourceSettings.UseLegacySecurity &&
							SecurityRoleManager.HasAccess(SecurityRoleDataSourceRight.ManageDataSource),
						Enabled = (source, states) => IsReady && IsNotLimitedMode,
						Command = (source) =>
						{
							ActionManager.SecurityGroupsManagement();
						}
					};

				}
				return securityGroupsState;
			}
		}

		private static ActionState deleteConnectionState;
		public static ActionState DeleteConnectionState
		{
			get
			{
				if (deleteConnectionState == null)
				{
					deleteConnectionState = new ActionState
					{
						Enabled = (source, states) =>
						{
							// Needs a non-empty selection or a group connection,
							// SecurityManager.EnableDelete and no cross-department group. An entry
							// checked out by another user blocks a plain entry selection but not a
							// group or root selection. For example, one such entry selected alone
							// gives false, while its parent group selected gives true.
							return AllowEnabledEvenOffline && (states.CurrentConnections.Length > 0 || source.CurrentGroupConnection != null) && SecurityManager.EnableDelete(states.ConnectionWithGroup) && !states.HasCrossDepartmentGroup && (!states.ContainsCheckedOutByOtherUser || states.IsGroupSelected || states.IsRootSelected);
						},
						Command = ActionManager.DeleteConnections
					};
				}

				return deleteConnectionState;
			}
		}

		private static ActionState forumState;
		public static ActionState ForumState
		{
			get
			{
				if (forumState == null)
				{
					forumState = new ActionState
					{
						Command = (source) =>
						{
							ActionManager.ShowForum();
						}
					};
				}
				return forumState;
			}
		}

		private static ActionState helpOnlineState;
		public static ActionState HelpOnlineState
		{
			get
			{
				if (helpOnlineState == null)
				{
					helpOnlineState = new ActionState
					{
						Command = (source) =>
						{
							ActionManager.ShowHelp();
						}
					};
				}

				return helpOnlineState;
			}
		}

		private static ActionState homePageState;
		public static ActionState HomePageState
		{
			get
			{
				if (homePageState == null)
				{
					homePageState = new ActionState
					{
						Command = (source) =>
						{
							ActionManager.ShowHome();
						}
					};
				}

				return homePageState;
			}
		}

		private static ActionState openedConnectionState = null;
		/// <summary>
		/// Visible only while ApplicationManager.IsRemoteDesktopManager is true. The favorites view
		/// action below uses the same test.
		/// </summary>
		public static ActionState OpenedConnectionState
		{
			get
			{
				if (openedConnectionState == null)
				{
					openedConnectionState = new ActionState
					{
						Visible = (source, states) => ApplicationManager.IsRemoteDesktopManager,
						Command = (source) =>
						{
							UIManager.ViewMode = ViewMode.OpenConnections;
						}
					};
				}

				return openedConnectionState;
			}
		}

		private static ActionState favoriteConnectionState;
		public static ActionState FavoriteConnectionState
		{
			get
			{
				if (favoriteConnectionState == null)
				{
					favoriteConnectionState = new ActionState
					{
						Visible = (source, states) => ApplicationManager.IsRemoteDesktopManager,
						Command = (source) =>
						{
							UIManager.ViewMode = ViewMode.FavoriteConnections;
						},
					};
				}

				return favoriteConnectionState;
			}
		}



		private static ActionState openSessionState;
		/// <summary>
		/// Visible needs SupportOpen on a non-contact entry. Enabled goes through nested
		/// conditions, and the command opens the current selection in OpenConnectionMode.Open
		/// through ActionManager.OpenConnections.
		/// </summary>
		public static ActionState OpenSessionState
		{
			get
			{
				if (openSessionState == null)
				{
					openSessionState = new ActionState
					{
						Visible = (source, states) => states.SupportOpen && !states.IsContact,
                        Enabled = (source, states) =>
                        {
                            // Each nested if must pass for true. Open must be supported and
                            // SupportManager must accept the entry's descriptor; the check-out
                            // gate, administrator rights or a document with its required check-out
                            // fulfilled must allow it; the ready-or-offline and not-limited gates
                            // must hold; and finally the repository must be unlocked. Any earlier
                            // failure falls through to false.
                            if (states.SupportOpen && SupportManager.IsAddSupport(ConnectionTypeManager.GetDescriptor(states.Connection)))
                                if (IsActionAllowedByCheckOut(states) || SecurityManager.IsAdministrator || (states.IsDocument && states.IsRequiredCheckOutFulfilled))
                                    if (IsReadyOrOffline && IsNotLimitedMode)
                                        return !RepositoryManager.IsLocked;

                            return false;
                        },
						Command = (source) =>
						{
							ActionManager.OpenConnections(OpenConnectionMode.Open, source);
						}
					};
				}

				return openSessionState;
			}
		}



		private static ActionState closeSessionState;
		/// <summary>
		/// Shown for non-data entries that report CanCloseConnection. The command is
		/// ActionManager.CloseConnection as a method group.
		/// </summary>
		public static ActionState CloseSessionState
		{
			get
			{
				if (closeSessionState == null)
				{
					closeSessionState = new ActionState
					{
                        Visible = (source, states) => !states.IsDataEntry && states.CanCloseConnection,
						Command = ActionManager.CloseConnection
					};
				}

				return closeSessionState;
			}
		}

		private static ActionState openFullscreenState;
		/// <summary>
		/// Needs exactly one selected connection whose type and subtype pass
		/// ConnectionTypeManager.SupportFullScreen, plus the check-out gate.
		/// </summary>
		public static ActionState OpenFullscreenState
		{
			get
			{
				if (openFullscreenState == null)
				{
					openFullscreenState = new ActionState
					{
						Visible = (source, states) => states.IsSingle && states.HasConnection && ConnectionTypeManager.SupportFullScreen(states.Connection.ConnectionType, states.Connection.ConnectionSubType) && IsActionAllowedByCheckOut(states),
						Command = (source) =>
						{
							ActionManager.OpenConnections(OpenConnectionMode.OpenFullScreen, source);
						}
					};
				}

				return openFullscreenState;
			}
		}

        private static ActionState openFromTemplateState;
        /// <summary>
        /// Opens a selected template combined with the current entry's settings. Visible needs a
        /// single session-type entry that supports open and passes check-out and limited-mode
        /// gates, and Enabled is the shared CanOpen rule.
        /// </summary>
        public static ActionState OpenFromTemplateState
        {
            get
            {
                if (openFromTemplateState == null)
                {
                    openFromTemplateState = new ActionState
                    {
                        Visible = (source, states) => IsNotLimitedMode && states.IsSingle && states.HasConnection && states.IsSessionType && states.SupportOpen  && IsActionAllowedByCheckOut(states),
                        Enabled = (source, states) => CanOpen(states),
                        Command = (source) =>
                        {
                            // A null source or a null selection array ends the command before any
                            // status processing or template prompt.
                            if(source?.CurrentConnections == null)
                            {
                                return;
                            }

                            var connection = source.CurrentConnection;
                            // ConnectionStatusUIManager.ProcessStatus must return true before the
                            // template prompt appears. A false result ends the command with
                            // nothing opened.
                            if (ConnectionStatusUIManager.ProcessStatus(connection, true))
                            {
                                var selectedConnection = TemplateService.SelectTemplate(false, null, false, true);
                                // A null result from SelectTemplate ends the command with nothing
                                // opened.
                                if(selectedConnection == null)
                                {
                                    return;
                                }

                                // Settings from the current entry are applied onto the chosen
                                // template object, and the two assignments after it adjust that
                                // same object before it is opened.
                                TemplateService.ApplySpecificSettingsToTemplate(selectedConnection, connection, true, true, true, true, false, true, false, true, false);
                                selectedConnection.MetaInformation.AllowMultipleConnections = DefaultBoolean.True;
                                selectedConnection.SharedTemplate = false;

                                ActionManager.OpenConnection(selectedConnection, OpenConnectionMode.Open);
                            }
                        }
                    };
                }

                return openFromTemplateState;
            }
        }


        private static ActionState editConnectionState;
		/// <summary>
		/// Hidden for external repositories. The Enabled rule is traced on its own line below, and
		/// the command hands the whole source to ActionManager.EditConnection.
		/// </summary>
		public static ActionState EditConnectionState
		{
			get
			{
				if (editConnectionState == null)
				{
					editConnectionState = new ActionState
					{
						Visible = (source, states) => !states.IsExternalRepository,
                        Enabled = (source, states) => states.CurrentConnectionSupported && ((states.IsGroupSelected && AllowEnabledEvenOffline) || (!states.IsGroupSelected && EnabledOffline)) && ((states.IsSingle && !source.IsConnectionRootSelected || (states.IsGroupSelected && !source.IsConnectionRootSelected || states.CanEditRoot)) && states.CanEdit || (source.IsConnectionRootSelected && states.CanEditRoot)) && (IsActionAllowedByCheckOut(states) || states.IsGroupSelected || SecurityManager.IsAdministrator) && IsActionAllowedInOfflineMode(states),
                        Command = (source) =>
						{
							ActionManager.EditConnection(source);
						}
					};
				}

				return editConnectionState;
			}
		}

		private static ActionState editRootState;
		/// <summary>
		/// Visible only in the all, favorite, opened and recently opened views, and only to holders
		/// of the SecurityManager role right. Enabled also needs RootConnectionManager.CanEditRoot.
		/// </summary>
		public static ActionState EditRootState
		{
			get
			{
				if (editRootState == null)
				{
					editRootState = new ActionState
					{
						Visible = (source, states) => (UIManager.ViewMode == ViewMode.Connections || UIManager.ViewMode == ViewMode.FavoriteConnections || UIManager.ViewMode == ViewMode.OpenConnections || UIManager.ViewMode == ViewMode.RecentlyOpenedConnections) && SecurityRoleManager.HasAccess(SecurityRoleDataSourceRight.SecurityManager),
						Enabled = (source, states) => AllowEnabledEvenOffline && RootConnectionManager.CanEditRoot,
						Command = (source) =>
						{
							ActionManager.EditRootSettings();
						}
					};
				}

				return editRootState;
			}
		}

		private static ActionState openEmbeddedState;
		/// <summary>
		/// Visibility depends only on SupportOpenEmbedded and the check-out gate. The external
		/// variant below does the same with SupportOpenExternal, and neither sets an Enabled rule.
		/// </summary>
		public static ActionState OpenEmbeddedState
		{
			get
			{
				if (openEmbeddedState == null)
				{
					openEmbeddedState = new ActionState
					{
						Visible = (source, states) => states.SupportOpenEmbedded && IsActionAllowedByCheckOut(states),
						Command = (source) =>
						{
							ActionManager.OpenConnections(OpenConnectionMode.OpenEmbedded, source);
						}
					};
				}

				return openEmbeddedState;
			}
		}

		private static ActionState openExternalState;
		public static ActionState OpenExternalState
		{
			get
			{
				if (openExternalState == null)
				{
					openExternalState = new ActionState
					{
						Visible = (source, states) => states.SupportOpenExternal && IsActionAllowedByCheckOut(states),
						Command = (source) =>
						{
							ActionManager.OpenConnections(OpenConnectionMode.OpenExternal, source);
						}
					};
				}

				return openExternalState;
			}
		}

		private static ActionState openFromCredentialEntry;
		/// <summary>
		/// Visible needs a non-null selection of session-type entries that support open and pass
		/// the check-out gate. The command opens the entries with a credential the user picks.
		/// </summary>
		public static ActionState OpenFromCredentialEntry
		{
			get
			{
				if (openFromCredentialEntry == null)
				{
					openFromCredentialEntry = new ActionState
					{
						Visible = (source, states) => states.CurrentConnections != null && states.IsSessionType && states.SupportOpen && IsActionAllowedByCheckOut(states),
						Command = (source) =>
						{
							// A missing source or selection stops the command before the
							// credential picker appears.
							if(source?.CurrentConnections == null)
							{
								return;
							}

							var selectedCredential = UIService.SelectCredential();
							// Cancelling the picker (a null result) stops the command.
							if (selectedCredential == null)
							{
								return;
							}

							var toOpenConnections = new List<Connection>();
							foreach (var connection in source.CurrentConnections)
							{
                                if (connection != null)
                                {
                                    // Works on the object returned by Copy(). It turns off
                                    // user-specific settings there before the chosen credential is
                                    // applied, and null entries in the selection are skipped.
                                    var newConnection = connection.Copy();
                                    newConnection.DisableUserSpecificSettings = true;

                                    CredentialTypeManager.ApplyCredentialEntry(selectedCredential, newConnection);

                                    toOpenConnections.Add(newConnection);
                                }
                            }

							// Passes null as the source argument, since the copies are opened
							// directly rather than taken from the source's selection.
							ActionManager.OpenConnections(toOpenConnections.ToArray(), OpenConnectionMode.Open, null);
						}
					};
				}

				return openFromCredentialEntry;
			}
		}

		private static ActionState passwordGeneratorState;
		public static ActionState PasswordGeneratorState
		{
			get
			{
				if (passwordGeneratorState == null)
				{
					passwordGeneratorState = new ActionState
					{
						Command = (source) =>
						{
							UIManager.ShowPasswordGenerator();
						}
					};
				}

				return passwordGeneratorState;
			}
		}

		private static ActionState personalConnectionState;
		/// <summary>
		/// Visible needs a data source on the kernel's DataSourceService and a supported
		/// PrivateConnectionService. The command switches to the private view.
		/// </summary>
		public static ActionState PersonalConnectionState
		{
			get
			{
				if (personalConnectionState == null)
				{
					personalConnectionState = new ActionState
					{
						Visible = (source, states) => Daldevel.RemoteDesktopManager.Kernel.Kernel.DataSourceService.DataSource != null && Daldevel.RemoteDesktopManager.Kernel.Kernel.PrivateConnectionService.IsSupported(),
						Command = (source) =>
						{
							UIManager.ViewMode = ViewMode.PrivateConnections;
						}
					};
				}

				return personalConnectionState;
			}
		}

		private static ActionState registerVersionState;
		public static ActionState RegisterVersionState
		{
			get
			{
				if (registerVersionState == null)
				{
					registerVersionState = new ActionState
					{
						Command = (source) =>
						{
							ActionManager.RegisterVersion();
						}
					};
				}

				return registerVersionState;
			}
		}

		private static ActionState renameConnectionState;
		/// <summary>
		/// Enabled for renaming in a tree source, traced on its own line below. The command is
		/// ActionManager.BeginRename as a method group.
		/// </summary>
		public static ActionState RenameConnectionState
		{
			get
			{
				if (renameConnectionState == null)
				{
					renameConnectionState = new ActionState
					{
						Enabled = (source, states) =>
							!((!states.IsSingle || !states.HasConnection) && !states.IsGroupSelected)
							&& states.CanEdit
							&& (IsActionAllowedByCheckOut(states) && IsActionAllowedInOfflineMode(states))
							&& !states.IsRootSelected
							&& IsTreeSource(source)
							&& IsReadyOrOffline && IsNotLimitedMode && !RepositoryManager.IsLocked,
						Command = ActionManager.BeginRename
					};
				}

				return renameConnectionState;
			}
		}

		private static ActionState reportsState;
		/// <summary>
		/// Visible when reports are supported and the user holds the ReportManager right. Enabled
		/// needs IsReady and not-limited.
		/// </summary>
		public static ActionState ReportsState
		{
			get
			{

				if (reportsState == null)
				{
					reportsState = new ActionState
					{
						Visible = (source, states) => ReportManager.IsSupported && SecurityRoleManager.HasAccess(SecurityRoleDataSourceRight.ReportManager),
						Enabled = (source, states) => IsReady && IsNotLimitedMode,
						Command = (source) =>
						{
							ReportManager.SelectReport();
						}
					};

				}
				return reportsState;
			}
		}

		private static ActionState resetLayoutState;
		public static ActionState ResetLayoutState
		{
			get
			{
				if (resetLayoutState == null)
				{
					resetLayoutState = new ActionState
					{
						Command = (source) =>
						{
							UIManager.FrmMain.ReinitializeWindow();
						}
					};
				}

				return resetLayoutState;
			}
		}

		private static ActionState importState;
		public static ActionState ImportState
		{
			get
			{
				if (importState == null)
				{
					importState = new ActionState
					{
						Enabled = (source, states) => IsReady  && IsNotLimitedMode
					};
				}
				return importState;
			}
		}

		private static ActionState importConnectionState;
		/// <summary>
		/// Disabled in the favorites, recent and opened views and while offline. It needs
		/// SecurityManager.EnableAdd, and either the import right or the private vault as the
		/// current view. In the private vault, the DisableImportInPrivateVault policy also blocks
		/// it; for example, private vault current with that policy set gives false.
		/// </summary>
		public static ActionState ImportConnectionState
		{
			get
			{
				if (importConnectionState == null)
				{
					importConnectionState = new ActionState
					{
						Enabled = (source, states) => IsNotLimitedMode && ConnectionManager.IsReady && !FavoriteManager.IsCurrent && !MRUConnectionManager.IsCurrent && !OpenedConnectionManager.IsCurrent && !OfflineManager.IsOffline && SecurityManager.EnableAdd(states.ConnectionWithGroup, states.IsRootSelected) && (SecurityManager.CanImport || PrivateConnectionManager.IsCurrent) && (!PolicyManager.Policy.DisableImportInPrivateVault || !PrivateConnectionManager.IsCurrent) && states.IsAllowedByPrivateVaultCredentialPolicy,
						Command = (source) =>
						{
							SessionMenuManager.DoImport(null);
						}
					};
				}
				return importConnectionState;
			}
		}

		private static ActionState importRDPState;
		/// <summary>
		/// Same Enabled rule as the general import, but visible only under
		/// ApplicationManager.IsRemoteDesktopManager. It passes FilterConsts.RDP_FILTER to DoImport
		/// where the general import passes null.
		/// </summary>
		public static ActionState ImportRDPState
		{
			get
			{
				if (importRDPState == null)
				{
					importRDPState = new ActionState
					{
						Visible = (source, states) => ApplicationManager.IsRemoteDesktopManager,
                        Enabled = (source, states) => IsNotLimitedMode && ConnectionManager.IsReady && !FavoriteManager.IsCurrent && !MRUConnectionManager.IsCurrent && !OpenedConnectionManager.IsCurrent && !OfflineManager.IsOffline && SecurityManager.EnableAdd(states.ConnectionWithGroup, states.IsRootSelected) && (SecurityManager.CanImport || PrivateConnectionManager.IsCurrent) && (!PolicyManager.Policy.DisableImportInPrivateVault || !PrivateConnectionManager.IsCurrent) && states.IsAllowedByPrivateVaultCredentialPolicy,
						Command = (source) =>
						{
							SessionMenuManager.DoImport(FilterConsts.RDP_FILTER);
						}
					};
				}

				return importRDPState;
			}
		}

		private static ActionState exportState;
		/// <summary>
		/// Enabled when ready and not limited, or by OfflineManager.AllowExport alone.
		/// </summary>
		public static ActionState ExportState
		{
			get
			{
				if (exportState == null)
				{
					exportState = new ActionState
					{
						Enabled = (source, states) => (IsReady && IsNotLimitedMode) || OfflineManager.AllowExport
					};
				}

				return exportState;
			}
		}

		private static ActionState exportSelectionState;
		/// <summary>
		/// Needs a non-empty selection of entries or groups, a ready connection, and the export
		/// right or the current private vault. The boolean passed to ExportCurrentConnections is
		/// the only difference from the XML selection export, which passes true.
		/// </summary>
		public static ActionState ExportSelectionState
		{
			get
			{
				if (exportSelectionState == null)
				{
					exportSelectionState = new ActionState
					{
						Enabled = (source, states) => states.CurrentConnectionsWithGroups.Length > 0 && ConnectionManager.IsReady && !states.CurrentConnectionsWithGroups.IsNullOrEmpty() && (SecurityManager.CanExport || PrivateConnectionManager.IsCurrent),
						Command = (source) =>
						{
							ActionManager.ExportCurrentConnections(source, false);
						}
					};
				}

				return exportSelectionState;
			}
		}

		private static ActionState exportRDPState;
		/// <summary>
		/// Needs exactly one selected entry of type RDPConfigured, a ready connection and the
		/// export right or current private vault. The repository must not be the none repository
		/// unless the private vault is current.
		/// </summary>
		public static ActionState ExportRDPState
		{
			get
			{
				if (exportRDPState == null)
				{
					exportRDPState = new ActionState
					{
						Visible = (source, states) => ApplicationManager.IsRemoteDesktopManager,
						Enabled = (source, states) => 
						states.CurrentConnections.Length == 1 &&
						states.Connection != null && 
						states.Connection.ConnectionType == ConnectionType.RDPConfigured &&
						ConnectionManager.IsReady &&
						!states.CurrentConnectionsWithGroups.IsNullOrEmpty() &&
						(SecurityManager.CanExport || PrivateConnectionManager.IsCurrent) &&
						(!RepositoryManager.IsNoneRepositoryCurrent || PrivateConnectionManager.IsCurrent),
						Command = (source) =>
						{
							ActionManager.ExportConnectionToRDP(source);
						}
					};
				}

				return exportRDPState;
			}
		}

		private static ActionState exportSelectionXmlState;
		public static ActionState ExportSelectionXmlState
		{
			get
			{
				if (exportSelectionXmlState == null)
				{
					exportSelectionXmlState = new ActionState
					{
						Enabled = (source, states) => ConnectionManager.IsReady && !states.CurrentConnectionsWithGroups.IsNullOrEmpty() && (SecurityManager.CanExport || PrivateConnectionManager.IsCurrent),
						Command = (source) =>
						{
							ActionManager.ExportCurrentConnections(source, true);
						}
					};
				}

				return exportSelectionXmlState;
			}
		}

		private static ActionState exportAllConnectionsState;
		public static ActionState ExportAllConnectionsState
		{
			get
			{
				if (exportAllConnectionsState == null)
				{
					exportAllConnectionsState = new ActionState
					{
						Enabled = (source, states) => ConnectionManager.IsReady && !states.CurrentConnectionsWithGroups.IsNullOrEmpty() && (SecurityManager.CanExport || PrivateConnectionManager.IsCurrent) || OfflineManager.AllowExport,
						Command = (source) =>
						{
							// A declined confirmation ends the command before any export starts.
							if (!UIManager.ShowConfirmationMessage(Properties.MsgResources.AreYouSureYouWantToExportAllEntries))
								return;

							ActionManager.ExportAllConnections(false);
						}
					};
				}
				return exportAllConnectionsState;
			}
		}

		private static ActionState exportAllConnectionsXmlState;
		public static ActionState ExportAllConnectionsXmlState
		{
			get
			{
				if (exportAllConnectionsXmlState == null)
				{
					exportAllConnectionsXmlState = new ActionState
					{
                        Enabled = (source, states) => ConnectionManager.IsReady && !states.CurrentConnectionsWithGroups.IsNullOrEmpty() && (SecurityManager.CanExport || PrivateConnectionManager.IsCurrent),
						Command = (source) =>
						{
							if (!UIManager.ShowConfirmationMessage(Properties.MsgResources.AreYouSureYouWantToExportAllEntries))
								return;

							ActionManager.ExportAllConnections(true);
						}
					};
				}

				return exportAllConnectionsXmlState;
			}
		}

		private static ActionState refreshState;
		/// <summary>
		/// Enabled whenever ConnectionManager.DataSource is set. Readiness, offline and lock states
		/// are not consulted.
		/// </summary>
		public static ActionState RefreshState
		{
			get
			{
				if (refreshState == null)
				{
					refreshState = new ActionState
					{
						Enabled = (source, states) => ConnectionManager.DataSource != null,
						Command = (source) =>
							{
								ActionManager.RefreshConnections(false, false, true);
							}
					};
				}

				return refreshState;
			}
		}

		private static ActionState dataSourcesState;
		public static ActionState DataSourcesState
		{
			get
			{
				if (dataSourcesState == null)
				{
					dataSourcesState = new ActionState
					{
						Command = (source) =>
						{
							ActionManager.EditDataSource();
						}
					};

				}

				return dataSourcesState;
			}
		}

		private static ActionState optionsState;
		public static ActionState OptionsState
		{
			get
			{
				if (optionsState == null)
				{
					// The command only constructs PreferencesWindow and keeps no reference to it.
					optionsState = new ActionState
					{
						Command = (source) =>
						{
							new PreferencesWindow();
						}
					};
				}

				return optionsState;
			}
		}

		private static ActionState myAccountInfoState;
		public static ActionState MyAccountInfoState
		{
			get
			{
				if (myAccountInfoState == null)
				{
					myAccountInfoState = new ActionState
					{
						Enabled = (source, states) => IsReady && IsNotLimitedMode
					};

				}

				return myAccountInfoState;
			}
		}

		private static ActionState myPersonalCredentialsState;
		/// <summary>
		/// Visible needs IsReady and not-limited, and Enabled depends only on the
		/// DisableMyPersonalCredentials policy.
		/// </summary>
		public static ActionState MyPersonalCredentialsState
		{
			get
			{
				if (myPersonalCredentialsState == null)
				{
					myPersonalCredentialsState = new ActionState
					{
						Enabled = (source, states) => !PolicyManager.Policy.DisableMyPersonalCredentials,
						Visible = (source, states) => IsReady && IsNotLimitedMode,
						Command = (source) =>
						{
							ActionService.EditMyPersonalCredentials();
						}
					};
				}
				return myPersonalCredentialsState;
			}
		}

		private static ActionState azureKeyVaultMyAccountSettingsState;
		/// <summary>
		/// The account-settings actions from here on share one shape: Enabled by ready-or-offline
		/// and not-limited, and Visible outside the free edition. Their commands re-check
		/// RegistrationManager.ValidateEnterprise and the DisableMyAccountSettings policy, so a
		/// state computed earlier cannot open the settings once either check fails.
		/// </summary>
		public static ActionState AzureKeyVaultMyAccountSettingsState
		{
			get
			{
				if (azureKeyVaultMyAccountSettingsState == null)
				{
					azureKeyVaultMyAccountSettingsState = new ActionState
					{
						Enabled = (source, states) => IsReadyOrOffline && IsNotLimitedMode,
						Visible = (source, states) => !RegistrationManager.IsFreeEdition,
						Command = (source) =>
						{
							if (!RegistrationManager.ValidateEnterprise() || PolicyManager.Policy.DisableMyAccountSettings)
							{
								return;
							}
							UIService.ShowAzureKeyVaultMyAccountSettings();
						}
					};
				}

				return azureKeyVaultMyAccountSettingsState;
			}
		}

		private static ActionState bitwardenMyAccountSettingsState;
		public static ActionState BitwardenMyAccountSettingsState
		{
			get
			{
				if (bitwardenMyAccountSettingsState == null)
				{
					bitwardenMyAccountSettingsState = new ActionState
					{
						Enabled = (source, states) => IsReadyOrOffline && IsNotLimitedMode,
						Visible = (source, states) => !RegistrationManager.IsFreeEdition,
						Command = (source) =>
						{
							if (!RegistrationManager.ValidateEnterprise() || PolicyManager.Policy.DisableMyAccountSettings)
							{
								return;
							}
							UIManager.ShowBitwardenMyAccountSettings();
						}
					};
				}

				return bitwardenMyAccountSettingsState;
			}
		}

		private static ActionState cyberArkMyAccountSettingsState;
		public static ActionState CyberArkMyAccountSettingsState
		{
			get
			{
				if (cyberArkMyAccountSettingsState == null)
				{
					cyberArkMyAccountSettingsState = new ActionState
					{
						Enabled = (source, states) => IsReadyOrOffline && IsNotLimitedMode,
						Visible = (source, states) => !RegistrationManager.IsFreeEdition,
						Command = (source) =>
						{
							if (!RegistrationManager.ValidateEnterprise() || PolicyManager.Policy.DisableMyAccountSettings)
							{
								return;
							}
							UIService.ShowCyberArkMyAccountSettings();
						}
					};
				}

				return cyberArkMyAccountSettingsState;
			}
		}

		private static ActionState cyberArkAimMyAccountSettingsState;
		public static ActionState CyberArkAimMyAccountSettingsState
		{
			get
			{
				if (cyberArkAimMyAccountSettingsState == null)
				{
					cyberArkAimMyAccountSettingsState = new ActionState
					{
						Enabled = (source, states) => IsReadyOrOffline && IsNotLimitedMode,
						Visible = (source, states) => !RegistrationManager.IsFreeEdition,
						Command = (source) =>
						{
							if (!RegistrationManager.ValidateEnterprise() || PolicyManager.Policy.DisableMyAccountSettings)
							{
								return;
							}
							UIService.ShowCyberArkAimMyAccountSettings();
						}
					};
				}

				return cyberArkAimMyAccountSettingsState;
			}
		}

		private static ActionState dashlaneMyAccountSettingsState;
		public static ActionState DashlaneMyAccountSettingsState
		{
			get
			{
				if (dashlaneMyAccountSettingsState == null)
				{
					dashlaneMyAccountSettingsState = new ActionState
					{
						Enabled = (source, states) => IsReadyOrOffline && IsNotLimitedMode,
						Visible = (source, states) => !RegistrationManager.IsFreeEdition,
						Command = (source) =>
						{
							if (!RegistrationManager.ValidateEnterprise() || PolicyManager.Policy.DisableMyAccountSettings)
							{
								return;
							}
							UIService.ShowDashlaneMyAccountSettings();
						}
					};
				}

				return dashlaneMyAccountSettingsState;
			}
		}

		private static ActionState dpsMyAccountSettingsState;
		public static ActionState DPSMyAccountSettingsState
		{
			get
			{
				if (dpsMyAccountSettingsState == null)
				{
					dpsMyAccountSettingsState = new ActionState
					{
						Enabled = (source, states) => IsReadyOrOffline && IsNotLimitedMode,
						Visible = (source, states) => !RegistrationManager.IsFreeEdition,
						Command = (source) =>
						{
							if (!RegistrationManager.ValidateEnterprise() || PolicyManager.Policy.DisableMyAccountSettings)
							{
								return;
							}
							UIService.ShowDPSMyAccountSettings();
						}
					};
				}

				return dpsMyAccountSettingsState;
			}
		}

		private static ActionState googleDriveMyAccountSettingsState;
		public static ActionState GoogleDriveMyAccountSettingsState
		{
			get
			{
				if (googleDriveMyAccountSettingsState == null)
				{
					googleDriveMyAccountSettingsState = new ActionState
					{
						Enabled = (source, states) => IsReadyOrOffline && IsNotLimitedMode,
						Visible = (source, states) => !RegistrationManager.IsFreeEdition,
						Command = (source) =>
						{
							if (!RegistrationManager.ValidateEnterprise() || PolicyManager.Policy.DisableMyAccountSettings)
							{
								return;
							}
							// The window is shown with Run and destroyed once Run returns. The
							// other window-based settings actions below repeat this pair.
							var dialog = new GoogleDriveMyAccountSettingsWindow();
							dialog.Run();
							dialog.Destroy();
						}
					};
				}

				return googleDriveMyAccountSettingsState;
			}
		}

		private static ActionState kasperskyMyAccountSettingsState;
		public static ActionState KasperskyMyAccountSettingsState
		{
			get
			{
				if (kasperskyMyAccountSettingsState == null)
				{
					kasperskyMyAccountSettingsState = new ActionState
					{
						Enabled = (source, states) => IsReadyOrOffline && IsNotLimitedMode,
						Visible = (source, states) => false,
						Command = (source) =>
						{
							if (!RegistrationManager.ValidateEnterprise() || PolicyManager.Policy.DisableMyAccountSettings)
							{
								return;
							}
							UIService.ShowKasperskyMyAccountSettings();

						}
					};
				}
				return kasperskyMyAccountSettingsState;
			}
		}

		private static ActionState keeperMyAccountSettingsState;
		public static ActionState KeeperMyAccountSettingsState
		{
			get
			{
				if (keeperMyAccountSettingsState == null)
				{
					keeperMyAccountSettingsState = new ActionState
					{
						Enabled = (source, states) => IsReadyOrOffline && IsNotLimitedMode,
						Visible = (source, states) => !RegistrationManager.IsFreeEdition,
						Command = (source) =>
						{
							if (!RegistrationManager.ValidateEnterprise() || PolicyManager.Policy.DisableMyAccountSettings)
							{
								return;
							}

							UIService.ShowKeeperMyAccountSettings();
						}
					};
				}

				return keeperMyAccountSettingsState;
			}
		}

		private static ActionState onePasswordMyAccountSettingsState;
		public static ActionState OnePasswordMyAccountSettingsState
		{
			get
			{
				if (onePasswordMyAccountSettingsState == null)
				{
					onePasswordMyAccountSettingsState = new ActionState
					{
						Enabled = (source, states) => IsReadyOrOffline && IsNotLimitedMode,
						Visible = (source, states) => !RegistrationManager.IsFreeEdition,
						Command = (source) =>
						{
							if (!RegistrationManager.ValidateEnterprise() || PolicyManager.Policy.DisableMyAccountSettings)
							{
								return;
							}
							UIService.ShowOnePasswordMyAccountSettings();
						}
					};
				}

				return onePasswordMyAccountSettingsState;
			}
		}

		private static ActionState passwordStateMyAccountSettingsState;
		public static ActionState PasswordStateMyAccountSettingsState
		{
			get
			{
				if (passwordStateMyAccountSettingsState == null)
				{
					passwordStateMyAccountSettingsState = new ActionState
					{
						Enabled = (source, states) => IsReadyOrOffline && IsNotLimitedMode,
						Visible = (source, states) => !RegistrationManager.IsFreeEdition,
						Command = (source) =>
						{
							if (!RegistrationManager.ValidateEnterprise() || PolicyManager.Policy.DisableMyAccountSettings)
							{
								return;
							}
							var dialog = new PasswordStateMyAccountSettingsWindow();
							dialog.Run();
							dialog.Destroy();
						}
					};
				}

				return passwordStateMyAccountSettingsState;
			}
		}

		private static ActionState pleasantPasswordMyAccountSettingsState;
		public static ActionState PleasantPasswordMyAccountSettingsState
		{
			get
			{
				if (pleasantPasswordMyAccountSettingsState == null)
				{
					pleasantPasswordMyAccountSettingsState = new ActionState
					{
						Enabled = (source, states) => IsReadyOrOffline && IsNotLimitedMode,
						Visible = (source, states) => !RegistrationManager.IsFreeEdition,
						Command = (source) =>
						{
							if (!RegistrationManager.ValidateEnterprise() || PolicyManager.Policy.DisableMyAccountSettings)
							{
								return;
							}

							UIService.ShowPleasantPasswordServerMyAccountSettings(null);
						}
					};
				}

				return pleasantPasswordMyAccountSettingsState;
			}
		}

		private static ActionState pmProMyAccountSettingsState;
		public static ActionState PMProMyAccountSettingsState
		{
			get
			{
				if (pmProMyAccountSettingsState == null)
				{
					pmProMyAccountSettingsState = new ActionState
					{
						Enabled = (source, states) => IsReadyOrOffline && IsNotLimitedMode,
						Visible = (source, states) => !RegistrationManager.IsFreeEdition,
						Command = (source) =>
						{
							if (!RegistrationManager.ValidateEnterprise() || PolicyManager.Policy.DisableMyAccountSettings)
							{
								return;
							}
							var dialog = new PMProMyAccountSettingsWindow(false);
							dialog.Run();
							dialog.Destroy();
						}
					};
				}

				return pmProMyAccountSettingsState;
			}
		}

		private static ActionState secretServerMyAccountSettingsState;
		public static ActionState SecretServerMyAccountSettingsState
		{
			get
			{
				if (secretServerMyAccountSettingsState == null)
				{
					secretServerMyAccountSettingsState = new ActionState
					{
						Enabled = (source, states) => IsReadyOrOffline && IsNotLimitedMode,
						Visible = (source, states) => !RegistrationManager.IsFreeEdition,
						Command = (source) =>
						{
							if (!RegistrationManager.ValidateEnterprise() || PolicyManager.Policy.DisableMyAccountSettings)
							{
								return;
							}

							var dialog = new SecretServerMyAccountSettingsWindow();
							dialog.Run();
							dialog.Destroy();
						}
					};
				}

				return secretServerMyAccountSettingsState;
			}
		}

		private static ActionState teamPassMyAccountSettingsState;
		public static ActionState TeamPassMyAccountSettingsState
		{
			get
			{
				if (teamPassMyAccountSettingsState == null)
				{
					teamPassMyAccountSettingsState = new ActionState
					{
						Enabled = (source, states) => IsReadyOrOffline && IsNotLimitedMode,
						Visible = (source, states) => !RegistrationManager.IsFreeEdition,
						Command = (source) =>
						{
							if (!RegistrationManager.ValidateEnterprise() || PolicyManager.Policy.DisableMyAccountSettings)
							{
								return;
							}
							var dialog = new TeamPassMyAccountSettingsWindow();
							dialog.Run();
							dialog.Destroy();
						}
					};

				}

				return teamPassMyAccountSettingsState;
			}
		}

		private static ActionState changeMasterKeyState;
		/// <summary>
		/// Visible only for data sources that report SupportMasterKey. Enabled uses AllowEnabled,
		/// which needs IsReady, so the action is not offered as enabled while only the offline
		/// state holds.
		/// </summary>
		public static ActionState ChangeMasterKeyState
		{
			get
			{
				if (changeMasterKeyState == null)
				{
					changeMasterKeyState = new ActionState
					{
						Enabled = (source, states) => AllowEnabled,
						Visible = (source, states) => ConnectionManager.DataSource != null && ConnectionManager.DataSource.SupportMasterKey,
						Command = (source) =>
						{
							ActionManager.ChangeMasterKey();
						}
					};
				}

				return changeMasterKeyState;
			}
		}

		private static ActionState daldevelPasswordHubState;
		/// <summary>
		/// Same enterprise, policy and window pattern as the other account-settings actions,
		/// opening HubMyAccountSettingsWindow.
		/// </summary>
		public static ActionState DaldevelPasswordHubState
		{
			get
			{
				if (daldevelPasswordHubState == null)
				{
					daldevelPasswordHubState = new ActionState
					{
						Enabled = (source, states) => IsReadyOrOffline && IsNotLimitedMode,
						Visible = (source, states) => !RegistrationManager.IsFreeEdition,
						Command = (source) =>
						{
							if (!RegistrationManager.ValidateEnterprise() || PolicyManager.Policy.DisableMyAccountSettings)
							{
								return;
							}
							var dialog = new HubMyAccountSettingsWindow();
							dialog.Run();
							dialog.Destroy();
						}
					};

				}

				return daldevelPasswordHubState;
			}
		}

		private static ActionState exitState;
		public static ActionState ExitState
		{
			get
			{
				if (exitState == null)
				{
					// When ActionManager.QuitApplication returns false, the command ends without
					// touching the main window.
					exitState = new ActionState
					{
						Command = (source) =>
						{
							// Exit ends the embedded sessions as closing the main window does: its destroy closes them.
							if (ActionManager.QuitApplication())
								((Gtk.Window)UIManager.FrmMain).Destroy();
						}
					};

				}

				return exitState;
			}
		}

		private static ActionState viewLogState;
		public static ActionState ViewLogState
		{
			get
			{
				if (viewLogState == null)
				{
					viewLogState = new ActionState
					{
						Command = (source) =>
						{
							ActionManager.ApplicationLogs();
						}
					};
				}

				return viewLogState;
			}
		}

		private static ActionState updateDocumentState;
		/// <summary>
		/// Visible for a single selected document. The command is the ActionManager.UpdateDocument
		/// method group.
		/// </summary>
		public static ActionState UpdateDocumentState
		{
			get
			{
				if (updateDocumentState == null)
				{
					updateDocumentState = new ActionState
					{
						Visible = (source, states) => states.IsSingle && states.IsDocument,
						Command = ActionManager.UpdateDocument
					};
				}

				return updateDocumentState;
			}
		}

		private static ActionState saveDocumentAsState = null;
		public static ActionState SaveDocumentAsState
		{
			get
			{
				if (saveDocumentAsState == null)
				{
					saveDocumentAsState = new ActionState
					{
						Visible = (source, states) => states.IsSingle && states.IsDocument && (states.SingleConnection.Document.AllowExport || SecurityManager.IsAdministrator),
						Command = (source) =>
						{
							// Role execution rights are checked again when the command runs. A
							// failure shows UnableToExecuteAction and exports nothing.
							if (SecurityRoleManager.CanExecute(source.CurrentConnection) != CanExecuteResult.Success)
							{
								UIManager.ShowErrorMessage(Properties.MsgResources.UnableToExecuteAction);
								return;
							}

							ActionManager.ExportDocumentAs(source, true);
						}
					};
				}

				return saveDocumentAsState;
			}
		}

		private static ActionState viewState;
		/// <summary>
		/// Visible for a data entry or contact that is not a group or root. Enabled also accepts a
		/// group selection, and the command opens CurrentConnection in ViewEntry mode.
		/// </summary>
		public static ActionState ViewState
		{
			get
			{
				if (viewState == null)
				{
					viewState = new ActionState
					{
						Visible = (source, states) => (states.IsDataEntry || states.IsContact) && !states.IsGroupSelected && !states.IsRootSelected,
						Enabled = (source, states) => (states.IsDataEntry || states.IsGroupSelected || states.IsContact) && AllowEnabledEvenOffline && states.CurrentConnectionSupported,
						Command = (source) =>
						{
							ActionManager.ExecuteEntry(source.CurrentConnection, OpenConnectionMode.ViewEntry);
						}
					};
				}

				return viewState;
			}
		}

		private static ActionState viewPasswordState;
		/// <summary>
		/// Uses the same visibility and Enabled rules as the password copy. The command always
		/// calls ViewPassword on the calling thread, with no background branch for lockdown-request
		/// credentials.
		/// </summary>
		public static ActionState ViewPasswordState
		{
			get
			{
				if (viewPasswordState == null)
				{
					viewPasswordState = new ActionState
					{
						Visible = (source, states) =>
						{
							var checkOutLockdown = states.CurrentConnection != null && states.CurrentConnection.CredentialConnectionID == CheckOutLockdownConnectionId;
							return OptionManager.Options.CredentialCopyOption != CredentialCopyOptionMode.None &&
								states.ConnectionWithGroup != null &&
								!states.IsSessionScriptTools &&
								states.IsSingle &&
								!states.IsGroupSelected &&
								!states.IsContact &&
								!states.IsDocument &&
                                !states.IsPlayList &&
								IsActionAllowedByCheckOut(states) &&
                                states.CanCopyPassword &&
								!checkOutLockdown;

						},
						Enabled = (source, states) => states.CurrentConnectionSupported && IsReadyOrOffline && IsNotLimitedMode && !RepositoryManager.IsLocked,
						Command = (source) =>
						{
							ActionManager.ViewPassword(source.CurrentConnection);
						}
					};
				}

				return viewPasswordState;
			}
		}

		private static ActionState emailSupportState;
		public static ActionState EmailSupportState
		{
			get
			{
				if (emailSupportState == null)
				{
					emailSupportState = new ActionState
					{
						Command = (source) =>
						{
							// The thank-you message appears only when OpenTicket returns true. A
							// false result shows nothing.
							if (RDMOManager.OpenTicket("Ticket"))
							{
								UIManager.ShowMessage(Properties.MsgResources.YourTicketHasBeenSubmittedThankYou);
							}
						}
					};
				}

				return emailSupportState;
			}
		}

		private static ActionState expandAllState;
		/// <summary>
		/// Visible for a tree source or while the private vault is current. The command always
		/// expands UIManager.FrmMain.TreeSource rather than the source it received; the collapse
		/// action below works the same way.
		/// </summary>
		public static ActionState ExpandAllState
		{
			get
			{
				if (expandAllState == null)
				{
					expandAllState = new ActionState
					{
						Visible = (source, states) => IsTreeSource(source) || PrivateConnectionManager.IsCurrent,
						Enabled = (source, states) => IsReadyOrOffline && IsNotLimitedMode && !RepositoryManager.IsLocked,
						Command = (source) =>
						{
							ActionManager.ExpandAll(UIManager.FrmMain.TreeSource);
						}
					};
				}

				return expandAllState;
			}
		}

		private static ActionState collapseAllState;
		public static ActionState CollapseAllState
		{
			get
			{
				if (collapseAllState == null)
				{
					collapseAllState = new ActionState
					{
						Visible = (source, states) => IsTreeSource(source) || PrivateConnectionManager.IsCurrent,
						Enabled = (source, states) => IsReadyOrOffline && IsNotLimitedMode && !RepositoryManager.IsLocked,
						Command = (source) =>
						{
							ActionManager.CollapseAll(UIManager.FrmMain.TreeSource);
						}
					};
				}

				return collapseAllState;
			}
		}

		private static ActionState lockApplicationState;
		/// <summary>
		/// Hidden when the DisableLockFileMenu option is set. The command calls LockService.Lock
		/// with true.
		/// </summary>
		public static ActionState LockApplicationState
		{
			get
			{
				if (lockApplicationState == null)
				{
					lockApplicationState = new ActionState
					{
						Visible = (source, states) => !OptionManager.Options.DisableLockFileMenu,
						Command = (source) =>
						{
							LockService.Lock(true);
						}
					};
				}

				return lockApplicationState;
			}
		}

		private static ActionState showQuickConnectState;
		public static ActionState ShowQuickConnectState
		{
			get
			{
				if (showQuickConnectState == null)
				{
					showQuickConnectState = new ActionState
					{
						Visible = (source, states) => true,
						Command = (source) =>
						{
							ActionManager.ShowQuickConnect();
						}
					};
				}

				return showQuickConnectState;
			}
		}

		private static ActionState propertiesState;
		/// <summary>
		/// Enabled uses the same selection, check-out and offline-mode clauses as the edit action,
		/// but applies the unlocked ready-or-offline gate to groups and entries alike. Visible
		/// follows the ContextMenuIncludeProperties option.
		/// </summary>
		public static ActionState PropertiesState
		{
			get
			{
				if (propertiesState == null)
				{

					propertiesState = new ActionState
					{
						Visible = (source, states) => OptionManager.Options.ContextMenuIncludeProperties,
						Enabled = (source, states) => states.CurrentConnectionSupported && IsReadyOrOffline && IsNotLimitedMode && !RepositoryManager.IsLocked && ((states.IsSingle && !source.IsConnectionRootSelected || (states.IsGroupSelected && !source.IsConnectionRootSelected || states.CanEditRoot)) && states.CanEdit || (source.IsConnectionRootSelected && states.CanEditRoot)) && (IsActionAllowedByCheckOut(states) || states.IsGroupSelected || SecurityManager.IsAdministrator) && IsActionAllowedInOfflineMode(states),
						Command = (source) =>
						{
							// A root selection opens the root settings, except in the private
							// vault, where the root goes through EditConnection like any entry.
							if (source.IsConnectionRootSelected && !PrivateConnectionManager.IsCurrent)
							{
								ActionManager.EditRootSettings();
							}
							else
							{
								ActionManager.EditConnection(source);
							}
						}
					};
				}

				return propertiesState;
			}
		}

		private static ActionState addToLocalFavoritesState;
		/// <summary>
		/// The add and remove favorite actions share every condition except IsLocalFavorite, which
		/// is negated here and required below, so at most one of the two is visible for a given
		/// selection.
		/// </summary>
		public static ActionState AddToLocalFavoritesState
		{
			get
			{
				if (addToLocalFavoritesState == null)
				{
					addToLocalFavoritesState = new ActionState
					{
						Visible = (source, states) => !FavoriteManager.IsLocalFavorite(states.ConnectionWithGroup) && !states.IsRootSelected && !states.IsChildSelected && states.CurrentConnectionsWithGroups.Length != 0 && FavoriteManager.AllowLocalFavorites && !ConnectionManager.DataSourceSettings.DisableLocalFavorites && !OfflineManager.IsOffline && states.CurrentConnectionSupported && AllowEnabledEvenOffline && (!PrivateConnectionManager.IsCurrent || ConnectionManager.DataSource.IsPrivateVaultFavoritesSupported),
						Command = ActionManager.AddToLocalFavorite
					};
				}

				return addToLocalFavoritesState;
			}
		}

		private static ActionState removeFromLocalFavoritesState;
		public static ActionState RemoveFromLocalFavoritesState
		{
			get
			{
				if (removeFromLocalFavoritesState == null)
				{
					removeFromLocalFavoritesState = new ActionState
					{
						Visible = (source, states) => FavoriteManager.IsLocalFavorite(states.ConnectionWithGroup) && !states.IsRootSelected && !states.IsChildSelected && states.CurrentConnectionsWithGroups.Length != 0 && FavoriteManager.AllowLocalFavorites && !ConnectionManager.DataSourceSettings.DisableLocalFavorites && !OfflineManager.IsOffline && states.CurrentConnectionSupported && AllowEnabledEvenOffline && (!PrivateConnectionManager.IsCurrent || ConnectionManager.DataSource.IsPrivateVaultFavoritesSupported),
						Command = ActionManager.RemoveFromLocalFavorite
					};
				}

				return removeFromLocalFavoritesState;
			}
		}

		private static ActionState revokeTemporaryAccess;
		/// <summary>
		/// Visible when temporary access is supported and the selected entry has at least one
		/// active access request for the current user ID.
		/// </summary>
		public static ActionState RevokeTemporaryAccess
		{
			get
			{
				if (revokeTemporaryAccess == null)
				{
					revokeTemporaryAccess = new ActionState
					{
						Visible = (source, states) => states.Connection != null && TemporaryAccessManager.IsSupported && TemporaryAccessManager.GetActiveAccessRequests(states.Connection.ID,SecurityManager.UserInfoID).Length > 0,
						Command = ActionManager.RevokeTemporaryAccess
					};
				}

				return revokeTemporaryAccess;
			}
		}


		private static ActionState backupState;
		/// <summary>
		/// Visible when backups are supported and the data source's BackupConnectionType is
		/// PersonalFolder, TemporaryFolder or Online.
		/// </summary>
		public static ActionState BackupState
		{
			get
			{
				if (backupState == null)
				{
					backupState = new ActionState
					{
						Visible = (source, states) => BackupManager.IsSupported && (DataSourceService.DataSource.BackupConnectionType == BackupConnectionType.PersonalFolder || DataSourceService.DataSource.BackupConnectionType == BackupConnectionType.TemporaryFolder || DataSourceService.DataSource.BackupConnectionType == BackupConnectionType.Online),

					};
				}

				return backupState;
			}
		}

		private static ActionState backupLoginState;
		public static ActionState BackupLoginState
		{
			get
			{
				if (backupLoginState == null)
				{
					backupLoginState = new ActionState
					{
						Visible = (source, states) => !RDMOManager.IsLogged,
						Command = (source) =>
						{
							// The flag stays set for the whole login attempt, and the finally
							// block clears it even after the early return or an exception.
							RDMOManager.DisableGoOfflineFromLucidLogin = true;

							try
							{
								// The first login argument is true when no account username is
								// stored in the options. A failed login shows a connection error
								// and ends the command.
								if (!RDMOManager.Login(String.IsNullOrWhiteSpace(OptionManager.Options.DaldevelAccountUsername), false))
								{
									UIManager.ShowErrorMessage(Properties.MsgResources.UnableToLoginPleaseVerifyYourInternetConnection);
									return;
								}

								// A non-empty email from the web proxy replaces the stored
								// RDMOUserName. An empty one leaves the stored name unchanged.
								var userName = RDMOManager.WebProxy.Email;
								if (!String.IsNullOrEmpty(userName))
								{
									OptionManager.Options.RDMOUserName = userName;
								}
								// Control states are refreshed so predicates tied to
								// RDMOManager.IsLogged, such as the login and logout actions, can
								// be evaluated again.
								UIManager.FrmMain.SetControlStates();
							}
							finally
							{
								RDMOManager.DisableGoOfflineFromLucidLogin = false;
							}
						}
					};
				}

				return backupLoginState;
			}
		}

		private static ActionState backupLogoutState;
		public static ActionState BackupLogoutState
		{
			get
			{
				if (backupLogoutState == null)
				{
					backupLogoutState = new ActionState
					{
						Visible = (source, states) => RDMOManager.IsLogged,
						Command = (source) =>
						{
							// The logout is followed by the same control-state refresh as the
							// login.
							RDMOManager.Logout(true);

							UIManager.FrmMain.SetControlStates();
						}
					};
				}

				return backupLogoutState;
			}
		}

		private static ActionState backupViewSubscriptionState;
		public static ActionState BackupViewSubscriptionState
		{
			get
			{
				if (backupViewSubscriptionState == null)
				{
					backupViewSubscriptionState = new ActionState
					{
						Command = (source) =>
						{
							ActionManager.ViewBackupSubscription();
						}
					};
				}

				return backupViewSubscriptionState;
			}
		}

		private static ActionState backupExecuteState;
		/// <summary>
		/// The execute, history and restore backup actions share one visibility rule: logged in,
		/// subscription not expired, and DisableOnlineAccount not set by policy.
		/// </summary>
		public static ActionState BackupExecuteState
		{
			get
			{
				if (backupExecuteState == null)
				{
					backupExecuteState = new ActionState
					{
						Visible = (source, states) => RDMOManager.IsLogged && !BackupManager.IsExpired && !PolicyManager.Policy.DisableOnlineAccount,
						Command = (source) =>
						{
							ActionManager.ExecuteBackup();
						}
					};
				}

				return backupExecuteState;
			}
		}

		private static ActionState backupViewHistoryState;
		public static ActionState BackupViewHistoryState
		{
			get
			{
				if (backupViewHistoryState == null)
				{
					backupViewHistoryState = new ActionState
					{
						Visible = (source, states) => RDMOManager.IsLogged && !BackupManager.IsExpired && !PolicyManager.Policy.DisableOnlineAccount,
						Command = (source) =>
						{
							ActionManager.ShowBackupHistory(RDMOBackupHistoryWindow.BackupHistoryMode.Manage);
						}
					};
				}

				return backupViewHistoryState;
			}
		}

		private static ActionState backupRestoreState;
		public static ActionState BackupRestoreState
		{
			get
			{
				if (backupRestoreState == null)
				{
					backupRestoreState = new ActionState
					{
						Visible = (source, states) => RDMOManager.IsLogged && !BackupManager.IsExpired && !PolicyManager.Policy.DisableOnlineAccount,
						Command = (source) =>
						{
							ActionManager.ShowBackupRestoreWizard();
						}
					};
				}

				return backupRestoreState;
			}
		}

		private static ActionState checkInState;
		public static ActionState CheckInState
		{
			get
			{
                if (checkInState == null)
                {
                    checkInState = new ActionState
                    {
                        Visible = (source, states) => !states.IsRootSelected && SupportCheckOut(states) && states.ContainsCheckedOut && (states.ContainsCurrentUserCheckOut || SecurityRoleManager.HasAccess(SecurityRoleDataSourceRight.ForceCheckIn) && states.CurrentConnections.Length == 1 && !states.IsGroupSelected),
                        Enabled = (source, states) => (states.ContainsCurrentUserCheckOut || SecurityRoleManager.HasAccess(SecurityRoleDataSourceRight.ForceCheckIn)) && AllowEnabled,
                        Command = ActionManager.CheckIn
                    };
                }

                return checkInState;
            }
		}

		private static ActionState checkOutState;
		public static ActionState CheckOutState
		{
			get
			{
                if (checkOutState == null)
                {
                    checkOutState = new ActionState
                    {
                        Visible = (source, states) => !states.IsRootSelected && SupportCheckOut(states) && (!states.ContainsCheckedOut || ((states.CurrentConnections.Length > 1 || states.IsGroupSelected) && !states.ContainsCurrentUserCheckOut)) && states.ContainsCheckOutReadyEntry && states.CanCheckOutChildConnectionManually,
                        Enabled = (source, states) => AllowEnabled,
                        Command = ActionManager.CheckOut
                    };
                }

                return checkOutState;
            }
		}

		/// <summary>
		/// Requires a ready connection, so it stays false while only the offline state holds,
		/// unlike AllowEnabledEvenOffline.
		/// </summary>
		private static bool AllowEnabled
		{
			get
			{
				return IsReady && IsNotLimitedMode && !RepositoryManager.IsLocked;
			}
		}

		/// <summary>
		/// Accepts the offline state but ignores the repository lock. Entry edits rely on it, while
		/// group edits use the lock-aware gate.
		/// </summary>
		private static bool EnabledOffline
		{
			get
			{
				return IsReadyOrOffline && IsNotLimitedMode;
			}
		}

		private static bool AllowEnabledEvenOffline
		{
			get
			{
				return IsReadyOrOffline && IsNotLimitedMode && !RepositoryManager.IsLocked;
			}
		}

		/// <summary>
		/// Registration is checked first and short-circuits, so ConnectionManager.IsReady is read
		/// only after RegistrationService reports ready.
		/// </summary>
		private static bool IsReady
		{
			get
			{
				if (!RegistrationService.IsReady)
					return false;
				return ConnectionManager.IsReady;


			}
		}

		/// <summary>
		/// Accepts a ready or offline connection, but when the none repository is current it still
		/// fails unless the private vault is current.
		/// </summary>
		private static bool IsReadyOrOffline
		{
			get
			{
				if (!RegistrationService.IsReady)
					return false;

				return ConnectionManager.IsReadyOrOffline &&
				   (!RepositoryManager.IsNoneRepositoryCurrent || PrivateConnectionManager.IsCurrent);
			}
		}

		private static bool IsNotLimitedMode
		{
			get
			{
				return !RegistrationManager.IsLimitedMode;
			}
		}

		private static bool LicenseNotExpired
		{
			get
			{
				return !RegistrationManager.SubscriptionExpired;
			}
		}

		/// <summary>
		/// Shared Enabled rule for opening from a template. The result is the unlocked
		/// ready-or-offline gate once opening is permitted, and false otherwise.
		/// </summary>
		private static bool CanOpen(ConnectionControlStates states)
		{
			// Inside the parentheses, (document with fulfilled required check-out) is or-ed with
			// temporary access. Temporary access therefore permits opening for any entry type, and
			// administrators bypass check-out entirely.
			if (states.SupportOpen && (IsActionAllowedByCheckOut(states) || SecurityManager.IsAdministrator || (states.IsDocument && ConnectionStateManager.IsRequiredCheckOutFulfilled(states.CurrentConnection) || TemporaryAccessManager.IsTemporaryAccessAllowed(states.CurrentConnection))))
			{
				return AllowEnabledEvenOffline;
			}

			return false;
		}

		/// <summary>
		/// A root selection always passes. Otherwise an entry checked out by another user fails
		/// unless a group is selected, and the required check-out must be fulfilled in every case.
		/// </summary>
		private static bool IsActionAllowedByCheckOut(ConnectionControlStates states)
		{
			if (states.IsRootSelected)
			{
				return true;
			}

			return (!states.ContainsCheckedOutByOtherUser || states.IsGroupSelected) && states.IsRequiredCheckOutFulfilled;
		}

		private static bool IsActionAllowedInOfflineMode(ConnectionControlStates states)
		{
			// Online always passes. Offline passes only for entries whose states report
			// IsAllowOffline.
			return states.IsAllowOffline && OfflineManager.IsOffline || !OfflineManager.IsOffline;
		}

		private static bool IsTreeSource(IConnectionSource source)
		{
			// Without a source, the answer falls back to whether the main window currently has a
			// tree source.
			if (source == null)
			{
				return UIManager.FrmMain.TreeSource != null;
			}

			return source is ITreeConnectionSource;
		}

		private static bool SupportCheckOut(ConnectionControlStates states)
		{
			// Requires the full AllowEnabled gate, check-out support in ConnectionStateManager, a
			// connection that can be checked out and an online state. The check-in and check-out
			// actions therefore never show while offline.
			return AllowEnabled && ConnectionStateManager.IsSupported && states.HasConnection && states.CanCheckOut && !OfflineManager.IsOffline;
		}
	}
}
