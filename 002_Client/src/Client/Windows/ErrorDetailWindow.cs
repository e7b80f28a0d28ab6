/*
 * Shows an exception's full details as plain text in a modal dialog, which OK only hides.
 */
using System;
using Gtk;
using Client.Helpers;

namespace Client.Windows
{
	public class ErrorDetailWindow : BaseModalDialog
	{
		[Builder.Object] private readonly TextView txtMessage;

		public ErrorDetailWindow(Exception ex) : this(ex, BuilderHelper.CreateBuilder())
		{
		}
		
		private ErrorDetailWindow(Exception ex, Builder builder) : base(builder.GetRawOwnedObject(nameof(ErrorDetailWindow)))
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);

			string errorDetails = BuildErrorDetails(ex);
			txtMessage.Buffer.Text = errorDetails;
		}
		
		private void OnOk(object sender, EventArgs args)
		{
			Hide();
		}
		
		/// <summary>
		/// Example: an outer exception with one inner exception gives type - message, a blank line,
		/// the stack trace, a dashed separator, then the same block for the inner one. The
		/// recursion repeats this down the whole chain.
		/// </summary>
		private static string BuildErrorDetails(Exception exception)
		{
			string message = $"{exception.GetType().Name} - {exception.Message}\r\n\r\n{exception.StackTrace}";

			if (exception.InnerException != null)
				message += $"\r\n\r\n------------------------------------------\r\n\r\n{BuildErrorDetails(exception.InnerException)}";

			return message;
		}
	}
}
