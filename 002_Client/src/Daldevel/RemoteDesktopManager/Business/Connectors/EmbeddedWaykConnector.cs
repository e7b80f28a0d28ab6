/*
 * Embedded Wayk connector that makes sure credentials exist for the preferred authentication type
 * before creating the EmbeddedWaykView. Missing values are prompted for and written back into the
 * connection's Wayk settings; a cancelled or empty prompt returns null and no view is made.
 * Exceptions are logged silently and also return null.
 */
using System;
using System.Reflection;
using Client.Views.Login;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Managers;
using Client;
using Client.Interfaces;
using Client.Views.Embedded;
using Gtk;

namespace Daldevel.RemoteDesktopManager.Business.Connectors
{

	[Obfuscation]
	[ConnectorForConnectionTypeDescriptor(typeof(WaykConnectionTypeDescriptor), true)]
	public class EmbeddedWaykConnector : EmbeddedConnector
	{
		protected override IEmbeddedView CreateFrame(EmbeddedConnectionResult result)
		{
			try
			{
				// SmartCard and any type not listed here go straight to view creation with no
				// prompt.
				switch (result.Connection.Wayk.PreferredAuthType)
				{
						
					case WaykAuthType.Password:
						if (!String.IsNullOrEmpty(result.Connection.Wayk.Password))
						{
							break;
						}
						else
						{
				            // An empty answer is treated as a cancel and ends the open.
				            string retPwd = UIManager.ShowLoginPassword(result.Connection.Name, result.Connection.SmallImage);
				            if (String.IsNullOrEmpty(retPwd))
				            {
								return null;
							}
							
							result.Connection.Wayk.Password = retPwd;
				            break;
						}

                    case WaykAuthType.SmartCard:
						break;

					case WaykAuthType.Integrated:
                    case WaykAuthType.NtlmSspi:
						// The dialog opens when either user name or password is empty, prefilled
						// with the stored user name and domain; on Ok all three values are
						// replaced by what was entered.
						if (String.IsNullOrEmpty(result.Connection.Wayk.Username) || String.IsNullOrEmpty(result.Connection.Wayk.Password))
						{
							var loginView = new UserLoginView(null)
							{
								Username = result.Connection.Wayk.Username,
								Domain = result.Connection.Wayk.Domain
							};
							try
							{
								if (loginView.Run() != (int)Gtk.ResponseType.Ok)
								{
									return null;
								}
							
								result.Connection.Wayk.Username = loginView.Username;
								result.Connection.Wayk.Password = loginView.Password;
					
								result.Connection.Wayk.Domain = loginView.Domain;
                            }
							finally
							{
								// Destroy sits in finally, so the dialog is removed after Ok,
								// cancel or an exception.
								loginView.Destroy();
							}

						}                        
						break;
				}


				return NewFrame(result);
            }
			catch (Exception exception)
			{
				LogManager.LogSilentError(exception);
				return null;
			}
		}

		private static IEmbeddedView NewFrame(EmbeddedConnectionResult connectionResult)
		{
			var embeddedWaykView = new EmbeddedWaykView(connectionResult);
			return embeddedWaykView;
		}
	}
}
