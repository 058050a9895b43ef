using FluentResults;

namespace SimplePacking.Model.Common.Services.Config
{
    /// <summary>
    /// Класс ошибки указывающей, что конфигурационный файл не найден.
    /// </summary>
    public class FileNotFoundError : Error
    {
        /// <summary>
        /// Статический экземпляр, для повторного использования
        /// и уменьшения потребления памяти.
        /// </summary>
        public static FileNotFoundError Instance { get; } = new FileNotFoundError();
    }
}
