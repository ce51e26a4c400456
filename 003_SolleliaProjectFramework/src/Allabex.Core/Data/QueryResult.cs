using System;

namespace Allabex.Core.Data
{
    /// <summary>
    /// Результат запроса: значение и сообщение.
    /// </summary>
    [Serializable]
    public class QueryResult
    {
        /// <summary>
        /// Значение результата.
        /// </summary>
        public object Result { get; set; }

        /// <summary>
        /// Сообщение (например, об ошибке).
        /// </summary>
        public string Message { get; set; }
    }

    /// <summary>
    /// Тип пользователя; отрицательное значение - пользователь не зарегистрирован.
    /// </summary>
    public enum UserTypeEnum
    {
        NotRegistered = -1,
        Administrator = 0,
        User = 1
    }
}
