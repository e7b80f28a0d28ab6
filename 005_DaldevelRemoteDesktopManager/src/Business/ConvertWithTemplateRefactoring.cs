/*
 * Rebuilds the selected session connections from a template the user picks. For each connection, a
 * fresh clone of the template is made and tagged with its source. The settings the user chose to
 * keep are copied over from the original connection, and existing sub-connections are optionally
 * moved across. Creation metadata is preserved and the template-related fields are cleared. The
 * resulting new objects, not the originals, are passed to MarkAsEdited.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
	using System;
	using System.Collections.Generic;

	using Daldevel.RemoteDesktopManager.Kernel;
	using Daldevel.RemoteDesktopManager.Managers;
	using Daldevel.RemoteDesktopManager.Properties;
	using Daldevel.RemoteDesktopManager.Services;

	/// <summary>
	/// Convert with template refactoring action
	/// </summary>
	public class ConvertWithTemplateRefactoring : RefactoringAction
	{
		public ConvertWithTemplateRefactoring()
		{
			this.Name = "ApplyTemplate";
			this.Category = BatchActionCategory.Apply;
			this.LargeImage = ImageResources.RibbonRefactorTemplateLarge;
			this.SmallImage = ImageResources.RibbonRefactorTemplateSmall;

			this.Text = UIResources.mnuConvertWithTemplate;
			this.TextRibbon = UIResources.pnlApply;
		}

		public override bool IsEnabled(ConnectionControlStates states)
		{
			if (states == null || states.IsGroupSelected)
				return false;

			// Every selected item must be a session type, and neither a root nor a child item may
			// be selected.
			if (!states.IsAllSessionType)
				return false;

			// Can't apply on terminals, sessions, etc...
			if (states.IsRootSelected || states.IsChildSelected)
			{
				return false;
			}

			return true;
		}

		public override bool IsVisible(ConnectionControlStates states)
		{
			if (states == null)
				return false;

			return SecurityManager.IsAdministrator || Kernel.PrivateConnectionService.IsCurrent;
		}

		protected override bool DoExecute(Connection[] connections)
		{
			this.Reset();

			if (connections == null)
				return false;

			Connection[] modifiedConnections = ConvertWithTemplate(connections);

			if (modifiedConnections == null)
				return false;

			this.MarkAsEdited(modifiedConnections);

			return true;
		}

		private static Connection[] ConvertWithTemplate(Connection[] connections)
		{
			var uiRes = Daldevel.RemoteDesktopManager.Kernel.Kernel.UIService.ShowRefactoringConvertWithTemplate();
			if (uiRes.Canceled)
			{
				return null;
			}

			// A cancelled dialog, a missing TemplateID or an ID that FindTemplate cannot resolve
			// all return null, so DoExecute reports false before any connection is built.
			if (uiRes.TemplateID == null)
				return null;

			Connection selectedTemplate = Kernel.TemplateService.FindTemplate(uiRes.TemplateID);
			if (selectedTemplate == null)
				return null;

			List<Connection> convertedConnections = new List<Connection>();

			foreach (Connection connection in connections)
			{
				// Cloning inside the loop gives every connection its own template copy. If one
				// clone were shared, all converted entries would end up as the same object.
				Connection toApplyTemplate = selectedTemplate.Clone(true, uiRes.AddTemplateSubConnections);
				Kernel.TemplateService.SetTemplateSourceID(toApplyTemplate, true);

				Kernel.TemplateService.ApplySpecificSettingsToTemplate(toApplyTemplate, connection, uiRes.KeepHost, uiRes.KeepCredentials, uiRes.KeepCredentials, uiRes.KeepCredentials, uiRes.KeepDescription, uiRes.KeepGroup, uiRes.KeepVPN, uiRes.KeepInformation, uiRes.KeepCustomImage);

				// Unless the user asked to clear them, the original connection's children are
				// attached to the new clone. They are added after any sub-connections the template
				// itself brought in.
				if (uiRes.ClearCurrentSubConnections == false)
				{
					foreach (Connection subConnection in connection.Children)
					{
						toApplyTemplate.AddChild(subConnection);
					}
				}

				// The clone would otherwise carry the template's creation data and template
				// identity. The creator and creation time are copied from the original, and the
				// template flags, group data and name are reset.
				toApplyTemplate.CreatedBy = connection.CreatedBy;
				toApplyTemplate.CreationDateTime = connection.CreationDateTime;
				toApplyTemplate.SharedTemplate = false;
				toApplyTemplate.LocalTemplate = false;
				toApplyTemplate.TemplateGroup = null;
				toApplyTemplate.TemplateGroupData = null;
				toApplyTemplate.TemplateName = string.Empty;

				convertedConnections.Add(toApplyTemplate);
			}

			return convertedConnections.ToArray();
		}
	}
}
