/*
 * Authorizes a login by opening and closing a SQL Server connection. Success returns true, while a
 * SqlException is logged and rethrown, so the method never returns false.
 */
using System.Web;
using System.Data.SqlClient;
using Allabex.Core.Logging;

namespace Allabex.Core.Services
{
	public class AuthorizationService
	{
		public static bool Authorize(string connectionString)
		{
			try
			{
				using (System.Data.IDbConnection conn = new System.Data.SqlClient.SqlConnection(connectionString))
				{
					conn.Open();
					conn.Close();
				}
				return true;
			}
			catch (SqlException e)
			{
				Loggers.Main.ErrorFormat("Ошибка авторизации в системе - {0}", e);
				throw;
			}
		}
	}
}
