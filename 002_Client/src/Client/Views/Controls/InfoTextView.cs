/*
 * A frame holding one translated label, whose Text property reads and replaces that label's text
 * for showing an information message.
 */
using Client.Helpers;
using Gtk;

namespace Client.Views.Controls
{
	public class InfoTextView : Frame
	{
		[Builder.Object] private readonly Label lblInformation;

		public InfoTextView() :
			this(BuilderHelper.CreateBuilder())
		{
		}

		private InfoTextView(Builder builder) : base(builder.GetRawOwnedObject("MainView"))
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);
		}

		public string Text
		{
			get => lblInformation.Text;
			set => lblInformation.Text = value;
		}
	}
}
