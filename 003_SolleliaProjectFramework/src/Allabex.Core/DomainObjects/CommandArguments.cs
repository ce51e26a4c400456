using System;
using System.Collections;

namespace Allabex.Core.DomainObjects
{
    /// <summary>
    /// Команда домена: выполняется в процессе клиента или на сервере приложений.
    /// </summary>
    public delegate T DomainCommand<T>(CommandArguments arguments);

    /// <summary>
    /// Аргументы вызова команды домена.
    /// </summary>
    [Serializable]
    public class CommandArguments
    {
        /// <summary>
        /// Строка соединения с базой данных.
        /// </summary>
        public string ConnectionString { get; set; }

        /// <summary>
        /// Время ожидания выполнения команды (с).
        /// </summary>
        public int CommandTimeout { get; set; }

        /// <summary>
        /// Аргументы команды (массив объектов).
        /// </summary>
        public object Arguments { get; set; }

        /// <summary>
        /// Код вызова (ключ кэша).
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// Кэшировать ли результат.
        /// </summary>
        public bool IsCaching { get; set; }

        /// <summary>
        /// Версия клиента ClickOnce.
        /// </summary>
        public string ClickOnceVersion { get; set; }

        /// <summary>
        /// Адрес обновления клиента ClickOnce.
        /// </summary>
        public string ClickOnceUpdateLocation { get; set; }

        public override string ToString()
        {
            IEnumerable args = Arguments as IEnumerable;
            string text = args == null ? "" : string.Join(", ", System.Linq.Enumerable.Cast<object>(args));
            return string.Format("[{0}] ({1})", Code, text);
        }
    }

    /// <summary>
    /// Результат выполнения команды на сервере приложений.
    /// </summary>
    [Serializable]
    public class ServiceResult
    {
        /// <summary>
        /// Исключение, возникшее при выполнении.
        /// </summary>
        public Exception e;

        /// <summary>
        /// Признак ошибки.
        /// </summary>
        public bool error;

        /// <summary>
        /// Результат команды.
        /// </summary>
        public object result;
    }
}
