/*
 * Represents an opened connection shown inside an embedded container. Close hands that container
 * to EmbeddedViewService, and Focus activates it as an MDI child of the main form; both treat the
 * container as an IForm.
 */
using System;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Business
{
	using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
	public class OpenedConnectionEmbedded : OpenedConnection
	{
		public OpenedConnectionEmbedded(Guid connectionId, ConnectionType connectionType, string connectionSubType, string title, OpenedMode openedMode, DateTime startTime, IEmbeddedConnectionConnected embeddedContainer) : base(connectionId, connectionType, connectionSubType, title, openedMode, startTime)
		{
			EmbeddedContainer = embeddedContainer;
		}

		public IEmbeddedConnectionConnected EmbeddedContainer { get; private set; }

		public override void Close()
		{
			EmbeddedViewService.Close(EmbeddedContainer as IForm);
		}

		public override void Focus()
		{
			UIService.FrmMain.ActivateMdiChild(EmbeddedContainer as IForm);
		}
	}
}
