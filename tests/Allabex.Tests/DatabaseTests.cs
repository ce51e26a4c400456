/*
 * TestDb reads the connection string from the test settings and opens a new connection for each
 * query. WithPassword returns the same string with a different password, which the tests use to
 * provoke a refused login. The remaining tests call Service.Authorize and Service.SaveTemplate
 * directly against that database.
 */
using System.Configuration;
using System.Data.SqlClient;
using Allabex.Core.Services;
using Xunit;

namespace Allabex.Tests
{
    /// <summary>
    /// Соединение с заглушкой SQL Server из настроек теста.
    /// </summary>
    public static class TestDb
    {
        public static readonly string ConnectionString = ConfigurationManager.AppSettings["SqlConnectionString"];

        public static string WithPassword(string password)
        {
            return new SqlConnectionStringBuilder(ConnectionString) { Password = password }.ConnectionString;
        }

        public static object Scalar(string sql, params SqlParameter[] parameters)
        {
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            using (SqlCommand command = new SqlCommand(sql, connection))
            {
                // ExecuteScalar returns the first column of the first row, or null when the query
                // returns no rows.
                command.Parameters.AddRange(parameters);
                connection.Open();
                return command.ExecuteScalar();
            }
        }
    }

    public class AuthorizeAndSaveTemplateTests
    {
        [Fact]
        public void AuthorizeAcceptsTheLoginAndRefusesAWrongPassword()
        {
            Assert.True(new Service().Authorize(TestDb.ConnectionString));
            // Authorize reports a refused login by throwing a SqlException rather than returning
            // false.
            SqlException e = Assert.Throws<SqlException>(() => new Service().Authorize(TestDb.WithPassword("wrong")));
            Assert.Equal(18456, e.Number);
        }

        [Fact]
        public void SaveTemplateStoresTheBytesUnderVersionAndNameAndReplacesThem()
        {
            // First stores 9000 bytes with the last byte set, then three bytes under the same
            // version and name. Reading back returns only the second content.
            byte[] first = new byte[9000];
            first[8999] = 7;
            Assert.True(new Service().SaveTemplate(TestDb.ConnectionString, "12", "Отчёт.xls", first));
            Assert.True(new Service().SaveTemplate(TestDb.ConnectionString, "12", "Отчёт.xls", new byte[] { 1, 2, 3 }));

            object data = TestDb.Scalar("SELECT DATA FROM BIN_REPORTS WHERE VER_ID = @v AND REPORT_NAME = @n",
                new SqlParameter("@v", 12), new SqlParameter("@n", "Отчёт.xls"));
            Assert.Equal(new byte[] { 1, 2, 3 }, data);
        }

        [Fact]
        public void SaveTemplateReturnsFalseWhenTheDatabaseRefuses()
        {
            // Unlike Authorize, SaveTemplate returns false instead of throwing when the login is
            // refused.
            Assert.False(new Service().SaveTemplate(TestDb.WithPassword("wrong"), "1", "x", new byte[] { 1 }));
        }
    }
}
