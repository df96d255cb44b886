/*
 * Joins an exception's message with each inner exception's message, one per line, outermost first,
 * and can show the result in a message box.
 */
namespace NasMgrLib {
	using System;
	using System.Windows.Forms;

	public static class ExceptionHandler {
		public static string ExtractExceptionMessage(Exception ex) {
			string message = ex.Message;
			for (Exception inner = ex.InnerException; inner != null; inner = inner.InnerException) {
				message = message + Environment.NewLine + inner.Message;
			}
			return message;
		}

		public static void ShowException(Exception ex) {
			MessageBox.Show(ExtractExceptionMessage(ex), Application.ProductName);
		}
	}
}
