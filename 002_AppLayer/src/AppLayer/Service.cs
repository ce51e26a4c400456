/*
 * Exposes a SOAP web service that runs domain commands through reflection and stores report
 * templates. Execute unpacks compressed, serialized arguments, checks the names and connection
 * string, and confirms that the database accepts the login. It then loads the named assembly,
 * creates the type and invokes its method with a CommandArguments object. Failures after argument
 * unpacking are caught and returned inside a serialized ServiceResult, optionally compressed,
 * instead of being thrown. SaveTemplate writes a binary report through a stored procedure and
 * reports success as a boolean.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web.Services;
using System.Reflection;

using Allabex.Core.Utils;
using Allabex.Core.Logging;
using Allabex.Core.DomainObjects;

namespace Allabex.Core.Services
{
	[WebService(Namespace = "http://allabex.example/")]
	[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
	public class Service : System.Web.Services.WebService
	{
		[WebMethod]
		public bool Authorize(string connectionString)
		{
			return AuthorizationService.Authorize(connectionString);
		}

		[WebMethod]
		public byte[] Execute(string fullAssemblyName, string typeName, string methodName, string connectionString, int commandTimeout, string code, bool doCompression, object cargs)
		{
			object[] args = null;

			// Argument unpacking sits outside the main try, so a decompression or deserialization
			// failure reaches the caller as a SOAP fault, not inside a ServiceResult.
			if (cargs != null)
			{
				byte[] unCompressedObject;
				try
				{
					unCompressedObject = KSZipHandler.Decompress(cargs as byte[]);
					args = ObjectSerializer.Deserialize(unCompressedObject, typeof(object[])) as object[];
				}
				catch (Exception e)
				{
					throw new Exception("Не удалось разархивировать полученные данные.", e);
				}
			}


			object resultObj = null;
			bool error = false;
			Exception ex = null;
			try
			{
				// Проверяем параметры, чтобы не было пустых строк
				if (string.IsNullOrEmpty(fullAssemblyName))
				{
					Loggers.Main.Error("Некорректное имя сборки.");
					throw new Exception("Некорректно имя сборки.");
				}

				// Имя типа
				if (string.IsNullOrEmpty(typeName))
				{
					Loggers.Main.Error("Некорректное имя типа.");
					throw new Exception("Некорректно имя типа.");
				}

				// Имя метода
				if (string.IsNullOrEmpty(methodName))
				{
					Loggers.Main.Error("Некорректное имя метода.");
					throw new Exception("Некорректно имя метода.");
				}

				// Строка подключения
				if (string.IsNullOrEmpty(connectionString))
				{
					Loggers.Main.Error("Не задана строка соединения.");
					throw new Exception("Не задана строка соединения.");
				}

				// Команды выполняются только для входа, который принимает база данных
				AuthorizationService.Authorize(connectionString);

				CommandArguments ca = new CommandArguments();
				ca.ConnectionString = connectionString;
				ca.CommandTimeout = commandTimeout;
				ca.Arguments = args;
				// A null code becomes an empty string, so commands can read Code without a null
				// check.
				ca.Code = code ?? "";

				Assembly asm;
				try
				{
					asm = Assembly.Load(fullAssemblyName);
				}
				catch (Exception ex1)
				{
					Loggers.Main.ErrorFormat("Ошибка при загрузке сборки [{0}] {1}", fullAssemblyName, ex1);
					throw;
				}

				Type tp = null;
				try
				{
					tp = asm.GetType(typeName);
				}
				catch (Exception e)
				{
					Loggers.Main.Error("Ошибка при получении типа " + typeName, e);
					throw;
				}

				// Выполняются только команды домена: открытые методы с единственным параметром CommandArguments
				MethodInfo command = tp == null ? null : tp.GetMethod(methodName, new Type[] { typeof(CommandArguments) });
				if (command == null || command.GetParameters()[0].ParameterType != typeof(CommandArguments))
				{
					Loggers.Main.Error("Метод " + methodName + " типа " + typeName + " не является командой домена.");
					throw new Exception("Метод " + methodName + " типа " + typeName + " не является командой домена.");
				}

				object instance = null;
				try 
				{
					// CreateInstance needs a public parameterless constructor, and a fresh
					// instance is made for each call, so commands keep no state between requests.
					instance = Activator.CreateInstance(tp);
				}
				catch (Exception e)
				{
					Loggers.Main.Error("Ошибка при конструировании типа " + typeName, e);
					throw;
				}

				MethodInfo method = null;
				try 
				{
					method = tp.GetMethod(methodName);
				}
				catch (Exception e)
				{
					Loggers.Main.Error("Ошибка при получении информации о методе " + methodName, e);
					throw;
				}

				try 
				{
					// CommandArguments is the only argument passed to the command. An exception
					// thrown by the command arrives wrapped by reflection, and it is logged and
					// rethrown to the outer catch.
					resultObj = method.Invoke(instance, new object[] { ca });
				}
				catch (Exception e)
				{
					Loggers.Main.Error("Ошибка при выполнении метода " + methodName, e);
					throw;
				}
			}
			catch (Exception exc)
			{
				// Every failure from validation to invocation lands here, so the caller receives
				// it as data in the result rather than as a fault.
				ex = exc;
				error = true;
			}
			// результат выполнения команды
			ServiceResult result = new ServiceResult();
			result.e = ex;
			result.error = error;
			result.result = resultObj;
			// сериализуем результат
			byte[] serializedData = ObjectSerializer.Serialize(result).ToArray();

			// The caller chooses compression, so it must decompress before deserializing whenever
			// it passed true.
			if (doCompression)
				serializedData = KSZipHandler.Compress(serializedData);

			return serializedData;
		}

		[WebMethod]
		public bool SaveTemplate(string connstr,string verid,string repname,byte[] img)
		{
			// int.Parse and img.Length are evaluated outside the try, so a non-numeric verid or a
			// null img throws to the caller instead of returning false.
			bool bOk = true;
			using (SqlConnection conn1 = new SqlConnection(connstr))
			{
				System.Data.SqlClient.SqlCommand cmd1 = new SqlCommand("LOAD_BIN_REPORT", conn1);
				cmd1.CommandType = CommandType.StoredProcedure;
				cmd1.Parameters.Add("@nVerId", SqlDbType.Int);
				cmd1.Parameters.Add("@cReportName", SqlDbType.VarChar,200);
				cmd1.Parameters.Add("@vData", SqlDbType.VarBinary, img.Length);
				cmd1.Parameters["@nVerId"].Value = int.Parse(verid);
				cmd1.Parameters["@cReportName"].Value = repname;
				cmd1.Parameters["@vData"].Value = img;
				cmd1.UpdatedRowSource = UpdateRowSource.None;
				try
				{
					conn1.Open();
					cmd1.ExecuteNonQuery();
					bOk = true;
					conn1.Close();
				}
				catch (Exception e)
				{
					// Errors from opening the connection or running the procedure are logged and
					// turned into a false return.
					bOk = false;
					Loggers.Main.Error("Ошибка при сохранении отчета Excel ", e);
				}
			}
			return bOk;
		}
	}
}
