/*
 * Runs the same calls in remote mode against the application server at
 * CoreSettings.App.ServiceUrl. The constructor clears the direct-mode switch. Dispose switches
 * direct mode and compression back on, so later test classes see them set. AuthorizeClient adds a
 * SOAP Authorize call on top of ServiceSoapClient so the test can reach it over the wire.
 */
using System;
using System.IO;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using Allabex.Core.Configuration;
using Allabex.Core.Data;
using Allabex.Core.DomainControllers;
using Allabex.Core.DomainObjectsManagers;
using Allabex.Core.ServiceHelper;
using Xunit;
using Methods = Allabex.Core.ObjectMethodsManager.ObjectMethodsManager;

namespace Allabex.Tests
{
    /// <summary>
    /// SOAP-клиент теста с методом Authorize сервера приложений.
    /// </summary>
    public class AuthorizeClient : ServiceSoapClient
    {
        [SoapDocumentMethod("http://allabex.example/Authorize", RequestNamespace = "http://allabex.example/",
            ResponseNamespace = "http://allabex.example/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public bool Authorize(string connectionString)
        {
            // Invoke returns the response values; element 0 is the boolean result.
            return (bool)Invoke("Authorize", new object[] { connectionString })[0];
        }
    }

    /// <summary>
    /// Сайт cs, запущенный scripts/start.sh, по адресу ServiceUrl из настроек теста.
    /// </summary>
    public class RemoteModeTests : IDisposable
    {
        public RemoteModeTests()
        {
            CoreSettings.App.IsDirectWorking = false;
            ConnectionString.Instance = TestDb.ConnectionString;
        }

        public void Dispose()
        {
            CoreSettings.App.IsDirectWorking = true;
            CoreSettings.App.ImplementCompression = true;
        }

        [Fact]
        public void AuthorizeOverSoapAcceptsTheLoginAndTheSiteLogsTheFaultForAWrongPassword()
        {
            AuthorizeClient client = new AuthorizeClient { Url = CoreSettings.App.ServiceUrl };
            Assert.True(client.Authorize(TestDb.ConnectionString));
            // A wrong password comes back as a SoapException carrying the login-failure text, and
            // the server is expected to write its authorization error to the log file.
            SoapException fault = Assert.Throws<SoapException>(() => client.Authorize(TestDb.WithPassword("wrong")));
            Assert.Contains("Login failed for user 'allabex'", fault.Message);

            // The log path is five folder levels up from the test output folder.
            // FileShare.ReadWrite lets the file open even while another process holds it for
            // writing.
            string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../001_cs/src/cs/Logs/Allabex.log");
            using (StreamReader reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                Assert.Contains("Ошибка авторизации в системе", reader.ReadToEnd());
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void UserTypeComesFromTheApplicationServer(bool compression)
        {
            CoreSettings.App.ImplementCompression = compression;
            // Resets the user type first, so Administrator can only have come from the server
            // call; this is checked both with and without compression.
            ConnectionString.UserType = UserTypeEnum.NotRegistered;
            RegController.GetUserType();
            Assert.Equal(UserTypeEnum.Administrator, ConnectionString.UserType);
        }

        [Fact]
        public void AServerErrorReachesTheClientInsideApplicationException()
        {
            // "не число" is not a numeric folder code. The FormatException raised on the server
            // must arrive as the innermost exception inside an ApplicationException.
            ApplicationException e = Assert.Throws<ApplicationException>(() => new TreeController().RenameFolder("Папка", "не число"));
            Assert.IsType<FormatException>(e.GetBaseException());
        }

        [Fact]
        public void ObjectMethodsAreReadAndRunOnTheApplicationServerWithTheirParameters()
        {
            Methods.InitMethodsTable();
            // A message with quotes and a comma must reach the server's database intact, which
            // checks how the parameter values are sent.
            System.Data.DataSet written = (System.Data.DataSet)Methods.ExecMethod("ELM", "WRITE_EVENT", "Событие 'с сервера', с запятой", 1);
            Assert.Equal("Событие 'с сервера', с запятой", TestDb.Scalar("SELECT MESSAGE FROM EVENT_LOG WHERE EVENT_ID = @id",
                new System.Data.SqlClient.SqlParameter("@id", Convert.ToInt64(written.Tables[0].Rows[0]["EVENT_ID"]))));
        }
    }
}
