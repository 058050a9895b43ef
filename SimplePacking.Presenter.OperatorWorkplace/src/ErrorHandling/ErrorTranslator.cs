/*
 * Maps failure objects from the model's project, subscription, device and exchange services to
 * ErrorInfo records the view can show, by matching the error's runtime type in a switch. Every
 * branch of Translate, the fallback included, uses the same error title and ErrorSeverity.Error.
 * Only the message text varies, and some of it is built from data carried by the error. The
 * separate subscription method builds a warning instead, from an expiry time.
 */
using FluentResults;
using Humanizer;
using SimplePacking.Model.Common.Services.Exchange;
using SimplePacking.Model.Common.Services.Signing;
using SimplePacking.Model.OperatorWorkplace.Services.ForProject;
using SimplePacking.Model.OperatorWorkplace.Services.KeyboardDevice;
using SimplePacking.View.Base.ErrorHandling;

namespace SimplePacking.Presenter.OperatorWorkplace.ErrorHandling;

public static class ErrorTranslator
{
    /// <summary>
    /// Single() requires exactly one error: an empty sequence, or one holding two or more errors,
    /// throws InvalidOperationException instead of producing a message.
    /// </summary>
    public static ErrorInfo Translate(IEnumerable<IError> errors)
        => Translate(errors.Single());

    public static ErrorInfo Translate(IError err)
    {
        switch (err)
        {
            case RequiredFileMissedError requiredFileMissedError:
                return new ErrorInfo(Resource.Error_ProjectLoadingError + "\r\n\r\n" + requiredFileMissedError.MissedFile, Resource.Error_ErrorSeverityError,
                    ErrorSeverity.Error);
            case LegacyProjectLoadingError legacyError:
            {
                // The detail reads as type name, colon, message, so an InvalidOperationException
                // with message "bad header" gives "InvalidOperationException: bad header". With no
                // exception the detail is null and only the plain loading message is shown.
                var detail = legacyError.Exception is { } legacyException
                    ? $"{legacyException.GetType().Name}: {legacyException.Message}"
                    : null;
                return new ErrorInfo(
                    string.IsNullOrWhiteSpace(detail)
                        ? Resource.Error_ProjectLoadingError
                        : Resource.Error_ProjectLoadingError + "\r\n\r\n" + detail,
                    Resource.Error_ErrorSeverityError,
                    ErrorSeverity.Error);
            }
            case SubscriptionExpiredError:
                return new ErrorInfo(Resource.Error_SubscriptionExpiredError, Resource.Error_ErrorSeverityError,
                    ErrorSeverity.Error);
            case SpbFileProjectNotFoundError:
                return new ErrorInfo(Resource.Error_SpbProjectFileNotFound, Resource.Error_ErrorSeverityError,
                    ErrorSeverity.Error);
            case RefreshingDeviceListError:
                return new ErrorInfo(Resource.Error_FailedToUpdateDevices, Resource.Error_ErrorSeverityError,
                    ErrorSeverity.Error);
            case NoDevicesAreRegisteredError:
                return new ErrorInfo(Resource.Error_DeviceIsNotAllowed, Resource.Error_ErrorSeverityError,
                    ErrorSeverity.Error);
            case ExchangeDirectoryUnavailableError directoryUnavailableError:
                return new ErrorInfo(string.Format(Resource.Message_ExchangeDirectoryUnavailable, directoryUnavailableError.Directory),
                    Resource.Error_ErrorSeverityError, ErrorSeverity.Error);
            case ExchangeDirectoryPathError:
                return new ErrorInfo(Resource.Error_ExchangeDirectoryPathMustBeAbsolute, Resource.Error_ErrorSeverityError,
                    ErrorSeverity.Error);
            // Any error type not matched above falls back to the generic unexpected-error text, so
            // the caller always gets an ErrorInfo back.
            default:
                return new ErrorInfo(Resource.Error_UnexpectedError, Resource.Error_ErrorSeverityError,
                    ErrorSeverity.Error);
        }
    }

    public static ErrorInfo TranslateSubsriptionAboutToBeExpired(DateTime expiresAt)
    {
        // The remaining time is humanized with precision 1, so only the largest unit appears: for
        // example, 3 days 5 hours left gives "3 days".
        var timespan = TimeSpan.FromDays((expiresAt - DateTime.Now).TotalDays);
        return new ErrorInfo(
            string.Format(Resource.Warning_SubsriptionAboutToBeExpiredMessage, timespan.Humanize(1)),
            Resource.Warning_SubsriptionAboutToBeExpiredTitle,
            ErrorSeverity.Warning);
    }
}
