/*
 * Shows the credential tree of one repository from an RDMS data source and returns the chosen
 * EntrySummary. Refresh fetches the tree with GetCredentialTree, and BuildTree wraps it in
 * DPSTreeNode objects. When search text is set, the nodes are built through the filtering
 * constructor. The nodes are then added to tsCredentials recursively, with the name in column 0
 * and the node in column 1. While the rows are added, the node whose Id equals
 * selectedCredentialID is remembered so it can be expanded to and selected; otherwise the root is.
 * OK is enabled for nodes that are not groups or sessions, and SelectEntrySummary applies stricter
 * sub type rules before setting SelectedEntry.
 */
using Client.Helpers;
using Core;
using Daldevel.Drawing;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Models.DPS;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using System;
using System.Collections.Generic;

namespace Client.Windows.Select {
	public class SelectDPSCredentialEntryWindow : BaseModalDialog {
		#pragma warning disable 649
		[Builder.ObjectAttribute] private Button butClear;
		[Builder.ObjectAttribute] private Button butOk;
		[Builder.ObjectAttribute] private Button butCollapseAll;
		[Builder.ObjectAttribute] private Button butExpandAll;
		[Builder.ObjectAttribute] private Entry txtSearch;
		[Builder.ObjectAttribute] private Gtk.Image imgHeader;
		[Builder.ObjectAttribute] private Label lblHeader;
		[Builder.ObjectAttribute] private TreeView tvCredTree;
		[Builder.ObjectAttribute] private TreeStore tsCredentials;
		#pragma warning restore 649
		private readonly string credentialTarget;

		private readonly RDMSConnectionDataSource datasource;
		private readonly Guid repositoryID;
		/// <summary>
		/// Never null: a null argument becomes an empty string, so comparing it against entry Ids
		/// in AddChildNodes cannot fail.
		/// </summary>
		private readonly string selectedCredentialID;
		/// <summary>
		/// Set by BuildTree and AddChildNodes while rows are appended, then used to expand to and
		/// select the preferred row.
		/// </summary>
		private Gtk.TreePath selectedCredPath = null;
		/// <summary>
		/// Set by OnSearchChanged. BuildTree treats null or empty as no filter.
		/// </summary>
		private string searchString;
		private EntrySummary entries;
		/// <summary>
		/// Wraps an EntrySummary with its resolved icon and child nodes. The filtering constructor
		/// builds a pruned copy of the tree.
		/// </summary>
		private class DPSTreeNode {
			private readonly Daldevel.Drawing.Image image;
			private readonly System.Collections.Generic.List<DPSTreeNode> children = new System.Collections.Generic.List<DPSTreeNode>();

			public DPSTreeNode(EntrySummary entry) {
				this.Entry = entry;
				this.image = GetImage();

				foreach (var childEntry in entry.Children) {
					this.children.Add(new DPSTreeNode(childEntry));
				}
			}

			/// <summary>
			/// Keeps child groups and any child whose name contains the filter, ignoring case.
			/// Filtered children are built recursively, so each level is pruned bottom-up. For
			/// example, with filter "sql", a group holding "SQL admin" and "web" keeps only "SQL
			/// admin", while a group holding only "web" becomes a leaf and is removed. A group
			/// whose own name matches is still removed if nothing under it matches. The root itself
			/// is never filtered out.
			/// </summary>
			public DPSTreeNode(EntrySummary entry, string filter) {
				this.Entry = entry;
				this.image = this.GetImage();

				foreach (var childEntry in entry.Children) {
					if (childEntry.ConnectionType == ConnectionType.Group ||
					    childEntry.Name.ToLower().Contains(filter.ToLower())) {
						this.children.Add(new DPSTreeNode(childEntry, filter));
					}
				}
				// Children returns a copy of the list, so removing items from the list inside this
				// loop does not break the enumeration.
				foreach (var child in Children) {
					if (child.Entry.ConnectionType == ConnectionType.Group && child.Leaf) {
						this.children.Remove(child);
					}
				}

			}

			public DPSTreeNode[] Children {
				get { return this.children.ToArray(); }
			}

			public int Count {
				get { return this.children.Count; }
			}

			public EntrySummary Entry { get; }

			public Daldevel.Drawing.Image Image {
				get { return this.image; }
			}

			public bool Leaf {
				get { return this.children.Count == 0; }
			}

			public string Name {
				get { return this.Entry.Name; }
			}

			/// <summary>
			/// Picks an icon descriptor from the enum parsed out of MasterSubType. If parsing
			/// fails, the enum's default value is used. When the parsed name equals
			/// ConnectionSubType, an empty sub type is passed instead, so "X"/"X" looks up (X, "").
			/// If no type-specific descriptor is found, or the type is not Credential, Group or
			/// Host, it falls back to ConnectionTypeManager. The result is null when nothing
			/// matches.
			/// </summary>
			private Daldevel.Drawing.Image GetImage() {
				BaseConnectionTypeDescriptor descriptor = null;
				switch (this.Entry.ConnectionType) {
					case ConnectionType.Credential:
						Enum.TryParse(this.Entry.MasterSubType, out CredentialResolverConnectionType cred);
						if (cred.ToString() == this.Entry.ConnectionSubType) {
							descriptor =
								CredentialTypeManager.Find(cred, string.Empty);
						}
						else {
							descriptor =
								CredentialTypeManager.Find(cred, this.Entry.ConnectionSubType);
						}

						break;
					case ConnectionType.Group:
						Enum.TryParse(this.Entry.MasterSubType, out GroupConnectionType group);
						if (group.ToString() == this.Entry.ConnectionSubType) {
							descriptor =
								GroupConnectionTypeManager.Find(group, string.Empty);
						}
						else {
							descriptor =
								GroupConnectionTypeManager.Find(group, this.Entry.ConnectionSubType);

						}

						break;
					case ConnectionType.Host:
						Enum.TryParse(this.Entry.MasterSubType, out DataEntryConnectionType host);
						descriptor = DataEntryConnectionTypeManager.Find(host,
							host.ToString() == this.Entry.ConnectionSubType
								? string.Empty
								: this.Entry.ConnectionSubType);
						break;
					default:
						break;
				}

				if (descriptor == null) {
					descriptor = ConnectionTypeManager.Find(this.Entry.ConnectionType, this.Entry.ConnectionSubType);
				}

				return descriptor?.DefaultLargeImage;
			}
		}
		public SelectDPSCredentialEntryWindow(IRDMSConnectionDataSource datasource, Guid repositoryID, string selectedCredentialID = null)
			: this(datasource, repositoryID, selectedCredentialID, BuilderHelper.CreateBuilder()) {
		}

		private SelectDPSCredentialEntryWindow(IRDMSConnectionDataSource datasource, Guid repositoryID, string selectedCredentialID, Gtk.Builder builder)
			: base(builder.GetRawOwnedObject("MainWidget")) {
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);

			// Refresh calls GetCredentialTree on this field, so the data source passed in must be
			// an RDMSConnectionDataSource.
			this.datasource = datasource as RDMSConnectionDataSource;
			this.repositoryID = repositoryID;
			this.selectedCredentialID = selectedCredentialID ?? string.Empty;

			this.lblHeader.Text = BusinessResources.CredentialResolverConnectionType_DPS;
			this.Refresh();
		}

		/// <summary>
		/// The dialog stays open when SelectEntrySummary rejects the selection. For a rejected
		/// credential sub type, the user sees a warning.
		/// </summary>
		private void SelectAndClose(object sender, EventArgs e) {
			if (this.SelectEntrySummary()) {
				this.Respond(ResponseType.Ok);
				this.Hide();
			}
		}

		private void SelectAndClose(object sender, RowActivatedArgs e) {
			this.SelectAndClose(sender, EventArgs.Empty);
		}

		private void OnSearchChanged(object sender, EventArgs args) {
			this.searchString = this.txtSearch.Text;
			// Each change of the search text fetches the tree from the data source again and
			// rebuilds it.
			this.Refresh();
		}


		public void Cancel(object sender, EventArgs args) {
			this.Respond(ResponseType.Cancel);
			this.Hide();
		}

		public EntrySummary SelectedEntry { get; set; }

		private void BuildTree() {
			this.tsCredentials.Clear();
			TreeIter iter = TreeIter.Zero;
			// Defaults to the first top-level row. It is then replaced by the root's real path,
			// and AddChildNodes may replace it again with the matching credential.
			this.selectedCredPath = new TreePath("0");
			DPSTreeNode rootNode;

			if (string.IsNullOrEmpty(this.searchString)) {
				rootNode = new DPSTreeNode(this.entries);
				iter = this.tsCredentials.AppendValues(rootNode.Name, rootNode);
			}
			else {
				rootNode = new DPSTreeNode(this.entries, this.searchString);
				iter = this.tsCredentials.AppendValues(rootNode.Name, rootNode);
			}
			this.selectedCredPath = this.tsCredentials.GetPath(iter);

			// When several entries carry selectedCredentialID, the last one appended wins.
			this.AddChildNodes(rootNode.Children, iter);
			// Expands the ancestors so the preselected row is visible before it is selected.
			this.tvCredTree.ExpandToPath(this.selectedCredPath);
			this.tvCredTree.Selection.SelectPath(this.selectedCredPath);
		}

		private void AddChildNodes(DPSTreeNode[] children, TreeIter parentIter) {
			foreach (DPSTreeNode child in children) {
				TreeIter iter = this.tsCredentials.AppendValues(parentIter, child.Name, child);
				if (this.selectedCredentialID == child.Entry.Id.ToString()) {
					this.selectedCredPath = this.tsCredentials.GetPath(iter);
				}

				if (child.Children.Length != 0) {
					this.AddChildNodes(child.Children, iter);
				}
			}
		}

		private void OnCollapseExpandAll(object sender, EventArgs args) {
			// Widgets are told apart by name. Any sender other than the expand button collapses
			// the tree.
			if (((Widget) sender).Name == this.butExpandAll.Name) {
				this.tvCredTree.ExpandAll();
			}
			else {
				this.tvCredTree.CollapseAll();
			}
		}

		private void Refresh() {
			this.entries = this.datasource.GetCredentialTree(this.repositoryID);
			this.BuildTree();
		}

		private void SelectedNodeChanged(object sender, EventArgs args) {
			if (this.tvCredTree.Selection.CountSelectedRows() > 0) {
				if (!this.tvCredTree.Selection.GetSelected(out var model, out var iter)) {
					return;
				}
				var node = model.GetValue(iter, 1) as DPSTreeNode;

				// This only decides whether OK can be clicked. SelectEntrySummary can still reject
				// the entry when it is pressed.
				this.butOk.Sensitive = node?.Entry.ConnectionType != ConnectionType.Group && node?.Entry.ConnectionType != ConnectionType.Session;

			} else {
				this.butOk.Sensitive = false;
			}
		}

		/// <summary>
		/// Returns true and stores SelectedEntry only for selectable entries. These are Credential
		/// or Host entries whose MasterSubType is blank, Credential entries whose sub type parses
		/// to Credential, and Host entries whose sub type parses to ActiveDirectory or AWS. Every
		/// other type, and any unparsable sub type, returns false.
		/// </summary>
		private bool SelectEntrySummary() {
			if (this.tvCredTree.Selection.CountSelectedRows() < 1) {
				return false;
			}

			if (!this.tvCredTree.Selection.GetSelected(out var model, out var iter)) {
				return false;
			}

			var node = model.GetValue(iter, 1) as DPSTreeNode;

			var entrySummary = node?.Entry;

			if (entrySummary == null) {
				return false;
			}

			var canSelect = false;

			// Handle specific connection types
			if (entrySummary.ConnectionType == ConnectionType.Credential || entrySummary.ConnectionType == ConnectionType.Host) {
				// check if the entry has a connection sub type
				if (string.IsNullOrWhiteSpace(entrySummary.MasterSubType)) {
					canSelect = true;
				}
				else {
					switch (entrySummary.ConnectionType) {
						case ConnectionType.Credential:
							if (Enum.TryParse(entrySummary.MasterSubType, out CredentialResolverConnectionType credentialResolverConnectionType)) {
								canSelect = credentialResolverConnectionType == CredentialResolverConnectionType.Credential;
							}

							// Only rejected credential sub types show a warning. Rejected hosts
							// and other types fail without a message.
							if (!canSelect) {
								UIService.ShowWarningMessage(MsgResources.ThisCredentialTypeIsNotSupported);
							}
							break;
						case ConnectionType.Host:
							if (Enum.TryParse(entrySummary.MasterSubType, out DataEntryConnectionType dataEntryConnectionType)) {
								canSelect = dataEntryConnectionType == DataEntryConnectionType.ActiveDirectory ||
								            dataEntryConnectionType == DataEntryConnectionType.AWS;
							}
							break;
					}
				}
			}

			if (!canSelect) {
				return false;
			}

			this.SelectedEntry = entrySummary;
			return true;
		}
	}
}
