/*
 * A flow box tile that describes one kind of item that can be created. It shows a name label, an
 * icon and an optional tag label, and carries metadata properties set by whoever builds the tile.
 * Each category constructor records one category and fixes ItemType to match. Every constructor
 * then chains through the private constructors, which load the UI from a builder and bind the
 * attributed fields. Apart from Name, Image, Tag and IsDeprecated, the properties are plain
 * storage that the tile itself never reads.
 */
using Client.Helpers;
using System;
using Daldevel.Drawing;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;
using Gdk;
using Gtk;
using Image = Gtk.Image;

namespace Client.Views.Controls
{
	public class ConnectionTypeEntry : FlowBoxChild
	{
		[Builder.Object] private readonly Image imgConnectionType;
		[Builder.Object] private readonly Label lblName;
		[Builder.Object] private readonly Label lblTag;

		private bool isDeprecated;

		public ConnectionTypeEntry(ConnectionCategory connectionCategory) :
			this()
		{
			ConnectionCategory = connectionCategory;
			ItemType           = ItemTypeEnum.Connection;
		}

		public ConnectionTypeEntry(CredentialCategory credentialCategory) :
			this()
		{
			CredentialCategory = credentialCategory;
			ItemType           = ItemTypeEnum.Credential;
		}

		public ConnectionTypeEntry(DataEntryCategory dataEntryCategory) :
			this()
		{
			DataEntryCategory = dataEntryCategory;
			ItemType          = ItemTypeEnum.Information;
		}

		public ConnectionTypeEntry(DocumentTypeCategory documentCategory) :
			this()
		{
			DocumentTypeCategory = documentCategory;
			ItemType             = ItemTypeEnum.Document;
		}

		public ConnectionTypeEntry(GroupCategory groupCategory) :
			this()
		{
			GroupCategory = groupCategory;
			ItemType      = ItemTypeEnum.Group;
		}

		public ConnectionTypeEntry(MacroScriptToolCategory macroScriptToolCategory) :
			this()
		{
			MacroScriptToolCategory = macroScriptToolCategory;
			ItemType                = ItemTypeEnum.SessionTool;
		}

		public ConnectionTypeEntry(VPNTypeCategory vpnCategory) :
			this()
		{
			VPNCategory = vpnCategory;
			ItemType    = ItemTypeEnum.VPN;
		}

		/// <summary>
		/// Leaves every category property null and sets only ItemType.
		/// </summary>
		public ConnectionTypeEntry(ItemTypeEnum itemType) :
			this()
		{
			ItemType = itemType;
		}

		private ConnectionTypeEntry() :
			this(BuilderHelper.CreateBuilder())
		{
		}

		/// <summary>
		/// The builder's "MainView" object becomes this widget, and Autoconnect then fills the
		/// [Builder.Object] fields, so lblName and lblTag can't be touched before it runs. Setting
		/// Tag to empty hides the tag label until Tag or IsDeprecated changes it.
		/// </summary>
		private ConnectionTypeEntry(Builder builder) : base(builder.GetRawOwnedObject("MainView"))
		{
			builder.Autoconnect(this);
			Tag = string.Empty;
		}

		public Pixbuf Image
		{
			set => imgConnectionType.Pixbuf = value;
		}

		public Connection Connection { get; set; }
		public ConnectionCategory? ConnectionCategory { get; }
		public CredentialCategory? CredentialCategory { get; }
		public DataEntryCategory? DataEntryCategory { get; }
		public string DefaultTemplateId { get; set; }
		public DocumentTypeCategory? DocumentTypeCategory { get; }
		public GroupCategory? GroupCategory { get; }
		/// <summary>
		/// Id is the visible label text, so renaming the tile changes its Id.
		/// </summary>
		public string Id => Name;
		public bool IsAddOn { get; set; }

		public bool IsDeprecated
		{
			get => isDeprecated;
			set
			{
				isDeprecated = value;
				// True shows the localized deprecated text in brackets, and false clears the tag
				// and hides its label.
				Tag          = value ? $"[{UIResources.lblDeprecated}]" : null;
			}
		}

		public bool IsExcludedFromFree { get; set; }
		public bool IsGeneral { get; set; }
		public bool IsMisc { get; set; }
		public bool IsSubTemplate { get; set; }
		public ItemTypeEnum ItemType { get; }
		public string[] Keywords { get; set; }
		public MacroScriptToolCategory? MacroScriptToolCategory { get; }

		public string Name
		{
			get => lblName.Text;
			set => lblName.Text = value;
		}

		public string Tag
		{
			set
			{
				// Null is stored as empty text, and the label is visible only when its text is
				// non-empty. There is no getter, so the current tag can only be read back through
				// lblTag.
				lblTag.Text    = value ?? string.Empty;
				lblTag.Visible = lblTag.Text != string.Empty;
			}
		}

		public ConnectionSubTemplateDescriptor SubTemplateDescriptor { get; set; }
		public string SubTemplateId { get; set; }
		public string Suffix { get; set; }
		public VPNTypeCategory? VPNCategory { get; }
	}
}
