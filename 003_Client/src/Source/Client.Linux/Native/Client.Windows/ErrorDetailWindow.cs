/*
 * Shows the full text of an exception, including its inner exceptions, in a modal dialog that
 * hides on Ok.
 */
using System;
using Gtk;
using Client.Helpers;

namespace Client.Windows
{
	public class ErrorDetailWindow : BaseModalDialog
	{
		#region Gtk
		#pragma warning disable 649

		[Builder.Object] private readonly TextView txtMessage;

		#pragma warning restore 649
		#endregion

		public ErrorDetailWindow(Exception ex) : this(ex, BuilderHelper.CreateBuilder("Windows.ErrorDetailWindow"))
		{
		}

		ErrorDetailWindow(Exception ex, Builder builder) : base(builder.GetObject("ErrorDetailWindow").Handle)
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);

			string error = BuildErrorDetails(ex);
			txtMessage.Buffer.Text = error;
		}
		#region Events

		private void OnOk(object sender, EventArgs args)
		{
			Hide();
		}
		#endregion

		/// <summary>
		/// Writes the type name, message and stack trace, then appends each inner exception after a
		/// dashed separator by recursion. A chain of two exceptions yields the outer block, the
		/// separator and then the inner block.
		/// </summary>
		private static string BuildErrorDetails(Exception exception)
		{
			string message = exception.GetType().Name + " - " + exception.Message + "\r\n\r\n" + exception.StackTrace;

			if (exception.InnerException != null)
			{
				message += "\r\n\r\n------------------------------------------\r\n\r\n" + BuildErrorDetails(exception.InnerException);
			}

			return message;
		}
	}
}
