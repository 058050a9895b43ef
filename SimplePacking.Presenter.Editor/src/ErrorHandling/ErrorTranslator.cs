/*
 * Turns a set of FluentResults errors into one error dialog for the editor, picking a localized
 * text per error and joining them into a single message under the common error title.
 */
using System.Collections.Generic;
using System.Linq;
using FluentResults;
using SimplePacking.Model.Common.Services.License;
using SimplePacking.View.Base.ErrorHandling;

namespace SimplePacking.Presenter.Editor.ErrorHandling
{
    /// <summary>
    /// The editor's errors: licence errors by their type, other errors by their own message.
    /// </summary>
    public static class ErrorTranslator
    {
        /// <summary>
        /// Identical texts are merged by Distinct before joining with CRLF. For example, two
        /// licence-server errors plus one error with message "X" give two lines, the licence text
        /// and then "X".
        /// </summary>
        public static ErrorInfo Translate(IEnumerable<IError> errors)
            => new ErrorInfo(string.Join("\r\n", errors.Select(Message).Distinct()), Resource.Error_Title, ErrorSeverity.Error);

        private static string Message(IError error)
        {
            switch (error)
            {
                case LicenseServerUnavailableError _:
                    return Resource.Error_LicenseServerUnavailable;
                case UnathorizedError _:
                    return Resource.Error_Unauthorized;
                default:
                    // An error whose message is null, empty or whitespace gets the generic
                    // unexpected-error text, so the dialog never shows a blank line.
                    return string.IsNullOrWhiteSpace(error.Message) ? Resource.Error_UnexpectedError : error.Message;
            }
        }
    }
}
