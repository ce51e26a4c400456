namespace Allabex.Core.Data
{
    /// <summary>
    /// Строка соединения текущего пользователя (задаётся клиентской программой) и его тип.
    /// </summary>
    public static class ConnectionString
    {
        /// <summary>
        /// Строка соединения с базой данных.
        /// </summary>
        public static string Instance { get; set; }

        /// <summary>
        /// Тип текущего пользователя.
        /// </summary>
        public static UserTypeEnum UserType { get; set; }
    }
}
