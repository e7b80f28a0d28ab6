/*
 * Asks what to do with a file that already exists at the destination, offering one radio button
 * per FileExistsResult choice plus Retry and Cancel buttons. The caller can hide any choice by
 * passing it in exclude. Each button handler stores its choice in result, which starts as Cancel
 * and is read through Result after the dialog closes.
 */
using System.Linq;
using Client.Helpers;
using Client.Properties;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Windows
{
	public class FileExistsWindow: BaseModalDialog
	{
		/// <summary>
		/// Options listed here are hidden; Retry hides the Retry button rather than a radio button.
		/// </summary>
		private readonly FileExistsResult[] excludedOptions;
		private FileExistsResult result;

		public FileExistsWindow(string filename, params FileExistsResult[] exclude) : this(filename, BuilderHelper.CreateBuilder(), exclude)
		{
		}

		private FileExistsWindow(string filename, Builder builder, params FileExistsResult[] exclude) : base(builder.GetRawOwnedObject("MainWidget"))
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);

			this.lblMessage.Text = string.Format(MsgResources.TheFileXAlreadyExistsInTheDestinationFolderWhatWillYouDoWithIt, filename);
			this.result = FileExistsResult.Cancel;
			// An explicit null for the params array becomes an empty array, so every option is
			// shown.
			this.excludedOptions = exclude ?? new FileExistsResult[0];

			this.SetControlStates();
		}

		public FileExistsResult Result
		{
			get => this.result;
		}

		private void OnCancel(object sender, System.EventArgs args)
		{
			this.result = FileExistsResult.Cancel;
		}

		private void OnOk(object sender, System.EventArgs args)
		{
			// If no radio is active, result keeps its previous value, but OK is only enabled when
			// one is.
			if (this.rbOverwrite.Active)
			{
				this.result = FileExistsResult.Overwrite;
			}
			else if (this.rbOverwriteAll.Active)
			{
				this.result = FileExistsResult.OverwriteAll;
			}
			else if (this.rbOverwriteAllOlder.Active)
			{
				this.result = FileExistsResult.OverwriteAllOlder;
			}
			else if (this.rbOverwriteIfSizeDiffers.Active)
			{
				this.result = FileExistsResult.OverwriteIfSizeDiffer;
			}
			else if (this.rbSkip.Active)
			{
				this.result = FileExistsResult.Skip;
			}
			else if (this.rbSkipAll.Active)
			{
				this.result = FileExistsResult.SkipAll;
			}
			else if (this.rbRename.Active)
			{
				this.result = FileExistsResult.Rename;
			}
		}

		/// <summary>
		/// Retry replaces any radio choice made earlier.
		/// </summary>
		private void OnRetry(object sender, System.EventArgs args)
		{
			this.result = FileExistsResult.Retry;
		}

		private void OnRadioButtonToggled(object sender, System.EventArgs args)
		{
			this.SetControlStates();
		}

		private void SetControlStates()
		{
			// Visibility is recomputed on every toggle, though it depends only on the excluded
			// list fixed at construction.
			this.rbOverwrite.Visible = !this.excludedOptions.Contains(FileExistsResult.Overwrite);
			this.rbOverwriteAll.Visible = !this.excludedOptions.Contains(FileExistsResult.OverwriteAll);
			this.rbOverwriteAllOlder.Visible = !this.excludedOptions.Contains(FileExistsResult.OverwriteAllOlder);
			this.rbOverwriteIfSizeDiffers.Visible = !this.excludedOptions.Contains(FileExistsResult.OverwriteIfSizeDiffer);
			this.rbSkip.Visible = !this.excludedOptions.Contains(FileExistsResult.Skip);
			this.rbSkipAll.Visible = !this.excludedOptions.Contains(FileExistsResult.SkipAll);
			this.rbRename.Visible = !this.excludedOptions.Contains(FileExistsResult.Rename);

			// OK is enabled only while one of the seven choices is active.
			this.butOk.Sensitive = 
				this.rbOverwrite.Active
				|| this.rbOverwriteAll.Active
				|| this.rbOverwriteAllOlder.Active
				|| this.rbOverwriteIfSizeDiffers.Active
				|| this.rbRename.Active
				|| this.rbSkip.Active
				|| this.rbSkipAll.Active;

			this.butRetry.Visible = !this.excludedOptions.Contains(FileExistsResult.Retry);
		}
#pragma warning disable 649
		[Builder.Object] private readonly Label lblMessage;

		[Builder.Object] private readonly RadioButton rbOverwrite;
		[Builder.Object] private readonly RadioButton rbOverwriteAll;
		[Builder.Object] private readonly RadioButton rbOverwriteAllOlder;
		[Builder.Object] private readonly RadioButton rbOverwriteIfSizeDiffers;
		[Builder.Object] private readonly RadioButton rbSkip;
		[Builder.Object] private readonly RadioButton rbSkipAll;
		[Builder.Object] private readonly RadioButton rbRename;

		[Builder.Object] private readonly Button butRetry;
		[Builder.Object] private readonly Button butOk;
#pragma warning restore 649
	}
}
