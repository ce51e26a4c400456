/*
 * Sends a domain command to the application server's SOAP service and returns its raw reply bytes
 * without decoding them. ExecuteServiceCommand serializes and compresses the argument object. It
 * then hands that object, together with the assembly, type and method names, the connection
 * string, the timeout and the code, to ServiceSoapClient.Execute at the URL taken from
 * CoreSettings.
 */
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using Allabex.Core.Configuration;
using Allabex.Core.DomainObjects;
using Allabex.Core.Utils;

namespace Allabex.Core.ServiceHelper
{
    /// <summary>
    /// Выполнение команд домена на сервере приложений.
    /// </summary>
    public static class ServiceHelper
    {
        /// <summary>
        /// Вызывает Service.Execute по адресу из настроек; аргументы команды передаются сериализованными и сжатыми.
        /// </summary>
        /// <returns>Сериализованный ServiceResult (сжатый, если задано сжатие).</returns>
        public static byte[] ExecuteServiceCommand(string assemblyName, string typeName, string methodName, bool compression, CommandArguments arguments)
        {
            // Arguments are compressed whatever the compression flag says, since that flag is only
            // passed on to the server. Null arguments are sent as null.
            byte[] cargs = null;
            if (arguments.Arguments != null)
                cargs = KSZipHandler.Compress(ObjectSerializer.Serialize(arguments.Arguments).ToArray());

            using (ServiceSoapClient client = new ServiceSoapClient())
            {
                // The URL comes from appSettings ServiceUrl, which falls back to a localhost
                // address.
                client.Url = CoreSettings.App.ServiceUrl;
                return client.Execute(assemblyName, typeName, methodName, arguments.ConnectionString,
                    arguments.CommandTimeout, arguments.Code, compression, cargs);
            }
        }
    }

    /// <summary>
    /// SOAP-клиент веб-сервиса сервера приложений (document/literal).
    /// </summary>
    [WebServiceBinding(Name = "ServiceSoap", Namespace = "http://allabex.example/")]
    public class ServiceSoapClient : SoapHttpClientProtocol
    {
        /// <summary>
        /// The SOAP action and namespaces must match the service's description for the call to
        /// bind.
        /// </summary>
        [SoapDocumentMethod("http://allabex.example/Execute", RequestNamespace = "http://allabex.example/",
            ResponseNamespace = "http://allabex.example/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public byte[] Execute(string fullAssemblyName, string typeName, string methodName, string connectionString,
            int commandTimeout, string code, bool doCompression, object cargs)
        {
            // Invoke returns the reply values, and element 0 is the method's return value.
            return (byte[])Invoke("Execute", new object[] { fullAssemblyName, typeName, methodName, connectionString,
                commandTimeout, code, doCompression, cargs })[0];
        }
    }
}
