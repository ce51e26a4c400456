using System;
using System.Data;
using System.Data.SqlClient;

namespace Allabex.Core.DomainObjects
{
    /// <summary>
    /// Выполнение запросов помощников по строке соединения и времени ожидания из аргументов команды.
    /// Параметры задаются парами: имя, значение (null - NULL).
    /// </summary>
    internal static class SqlRunner
    {
        private static SqlCommand CreateCommand(SqlConnection connection, CommandArguments args, string sql, object[] parameters)
        {
            SqlCommand command = new SqlCommand(sql, connection);
            command.CommandTimeout = args.CommandTimeout;
            for (int i = 0; i < parameters.Length; i += 2)
                command.Parameters.AddWithValue((string)parameters[i], parameters[i + 1] ?? DBNull.Value);
            return command;
        }

        /// <summary>
        /// Все наборы строк запроса.
        /// </summary>
        public static DataSet Fill(CommandArguments args, string sql, params object[] parameters)
        {
            using (SqlConnection connection = new SqlConnection(args.ConnectionString))
            using (SqlCommand command = CreateCommand(connection, args, sql, parameters))
            {
                DataSet data = new DataSet();
                new SqlDataAdapter(command).Fill(data);
                return data;
            }
        }

        /// <summary>
        /// Первый набор строк запроса отдельной таблицей.
        /// </summary>
        public static DataTable Table(CommandArguments args, string sql, params object[] parameters)
        {
            DataSet data = Fill(args, sql, parameters);
            DataTable table = data.Tables[0];
            data.Tables.Remove(table);
            return table;
        }

        /// <summary>
        /// Первое значение первой строки запроса или null.
        /// </summary>
        public static object Scalar(CommandArguments args, string sql, params object[] parameters)
        {
            DataTable table = Table(args, sql, parameters);
            return table.Rows.Count == 0 ? null : table.Rows[0][0];
        }

        /// <summary>
        /// Выполняет запрос и возвращает число изменённых строк.
        /// </summary>
        public static int Execute(CommandArguments args, string sql, params object[] parameters)
        {
            using (SqlConnection connection = new SqlConnection(args.ConnectionString))
            using (SqlCommand command = CreateCommand(connection, args, sql, parameters))
            {
                connection.Open();
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Имя входа пользователя из строки соединения.
        /// </summary>
        public static string Login(CommandArguments args)
        {
            return new SqlConnectionStringBuilder(args.ConnectionString).UserID;
        }
    }
}
