/*
 * Checks ErrorTranslator's message for each known error type, including the ones that add a file
 * name, an exception type and text, or a directory path after a blank line or colon. An unknown
 * error maps to a generic unexpected-error text. A one-item list is translated with a generic
 * title, and a list of two errors throws InvalidOperationException. The subscription warning for
 * an expiry about three days ahead has Warning severity, a subscription title and a message
 * mentioning 3.
 */
using System;
using FluentResults;
using SimplePacking.Model.Common.Services.Exchange;
using SimplePacking.Model.Common.Services.Signing;
using SimplePacking.Model.OperatorWorkplace.Services.ForProject;
using SimplePacking.Model.OperatorWorkplace.Services.KeyboardDevice;
using SimplePacking.Presenter.OperatorWorkplace.ErrorHandling;
using SimplePacking.View.Base.ErrorHandling;
using Xunit;

namespace SimplePacking.Tests.OperatorWorkplace
{
    public class ErrorTranslatorTests
    {
        [Fact]
        public void TranslatesEachKnownErrorAndTheSubscriptionWarning()
        {
            // Local helper so each assertion compares only the translated message text.
            string Message(IError error) => ErrorTranslator.Translate(error).Message;

            Assert.Equal("Не удалось загрузить проект\r\n\r\ntoken.sig", Message(new RequiredFileMissedError("token.sig")));
            Assert.Equal("Не удалось загрузить проект\r\n\r\nFormatException: bad", Message(new LegacyProjectLoadingError(new FormatException("bad"))));
            Assert.Equal("Срок действия подписки истёк", Message(new SubscriptionExpiredError()));
            Assert.Equal("Файл проекта SPB не найден", Message(SpbFileProjectNotFoundError.Instance));
            Assert.Equal("Не удалось обновить список устройств", Message(new RefreshingDeviceListError()));
            Assert.Equal("Устройство не разрешено", Message(new NoDevicesAreRegisteredError()));
            Assert.Equal("Каталог обмена недоступен: D:\\x", Message(new ExchangeDirectoryUnavailableError("D:\\x")));
            Assert.Equal("Путь к каталогу обмена должен быть абсолютным", Message(new ExchangeDirectoryPathError()));
            Assert.Equal("Непредвиденная ошибка", Message(new Error("x")));
            Assert.Equal("Ошибка", ErrorTranslator.Translate(new[] { new Error("x") }).Title);
            Assert.Throws<InvalidOperationException>(() => ErrorTranslator.Translate(new IError[] { new Error("a"), new Error("b") }));

            // The extra five hours keep the remaining time past three whole days while the test
            // runs.
            var warning = ErrorTranslator.TranslateSubsriptionAboutToBeExpired(DateTime.Now.AddDays(3).AddHours(5));
            Assert.Equal((ErrorSeverity.Warning, "Подписка"), (warning.Severity, warning.Title));
            Assert.StartsWith("Подписка истекает через ", warning.Message);
            Assert.Contains("3", warning.Message);
        }
    }
}
