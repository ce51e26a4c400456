/*
 * Tests the command pipeline. DomainProxy runs commands in direct mode with its result cache.
 * Service.Execute takes an assembly, type and method name plus compressed, serialized arguments,
 * and returns a serialized ServiceResult. EchoHelper is the target in both cases, and its static
 * Calls counter shows whether the helper actually ran. Parallel test execution is switched off for
 * the whole assembly, so tests that change shared static state such as CoreSettings.App or
 * EchoHelper.Calls do not overlap.
 */
using System;
using Allabex.Core.Configuration;
using Allabex.Core.DomainObjects;
using Allabex.Core.DomainObjectsManagers;
using Allabex.Core.Services;
using Allabex.Core.Utils;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Allabex.Tests
{
    /// <summary>
    /// Помощник теста, вызываемый по имени сборки и типа.
    /// </summary>
    public class EchoHelper
    {
        /// <summary>
        /// Static and shared by every test; each test that checks it resets it to zero first.
        /// </summary>
        public static int Calls;

        public object Echo(CommandArguments args)
        {
            Calls++;
            // Code "C" with arguments "a" and 2 gives "C:a,2"; the cast requires Arguments to be
            // an object array.
            return args.Code + ":" + string.Join(",", (object[])args.Arguments);
        }
    }

    public class DomainProxyTests
    {
        [Fact]
        public void DirectCommandRunsOnceWhileCachingIsOnAndEachTimeWhenOff()
        {
            CoreSettings.App.IsDirectWorking = true;
            DomainProxy<object> proxy = new DomainProxy<object>();
            DomainCommand<object> command = new EchoHelper().Echo;
            // IsCaching is set on the arguments while the global switch is toggled below. With
            // both on, the second identical call is served from the cache and leaves Calls at 1.
            CommandArguments args = new CommandArguments { Code = "CACHE_TEST", IsCaching = true, Arguments = new object[] { 1 } };
            EchoHelper.Calls = 0;
            try
            {
                CoreSettings.App.IsCaching = true;
                Assert.Equal("CACHE_TEST:1", proxy.ExecuteCommand(command, args));
                Assert.Equal("CACHE_TEST:1", proxy.ExecuteCommand(command, args));
                Assert.Equal(1, EchoHelper.Calls);

                CoreSettings.App.IsCaching = false;
                proxy.ExecuteCommand(command, args);
                Assert.Equal(2, EchoHelper.Calls);
            }
            finally
            {
                // Restores the global caching switch, which other tests in the same process read.
                CoreSettings.App.IsCaching = true;
            }
        }
    }

    public class ServiceExecuteTests
    {
        private static ServiceResult Execute(string typeName, bool compress, string methodName = "Echo", string connectionString = null, object argument = null)
        {
            // The arguments are always serialized and compressed; the compress flag only decides
            // whether the returned bytes are decompressed before deserializing.
            byte[] cargs = KSZipHandler.Compress(ObjectSerializer.Serialize(new object[] { "a", argument ?? 2 }).ToArray());
            // Passes a timeout of 30 and the code "C", which comes back at the start of the echo
            // result.
            byte[] bytes = new Service().Execute(typeof(EchoHelper).Assembly.FullName, typeName, methodName, connectionString ?? TestDb.ConnectionString, 30, "C", compress, cargs);
            return (ServiceResult)ObjectSerializer.Deserialize(compress ? KSZipHandler.Decompress(bytes) : bytes, typeof(ServiceResult));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ExecuteRunsTheNamedHelperWithTheSentArguments(bool compress)
        {
            ServiceResult result = Execute(typeof(EchoHelper).FullName, compress);
            Assert.False(result.error);
            Assert.Equal("C:a,2", result.result);
        }

        [Fact]
        public void EmptyTypeNameComesBackAsErrorResult()
        {
            ServiceResult result = Execute("", false);
            Assert.True(result.error);
            Assert.Contains("имя типа", result.e.Message);
        }

        [Fact]
        public void ExecuteRunsOnlyDomainCommandsAndOnlyForALoginTheDatabaseAccepts()
        {
            EchoHelper.Calls = 0;
            ServiceResult refused = Execute(typeof(EchoHelper).FullName, false, "Echo", TestDb.WithPassword("wrong"));
            Assert.True(refused.error);
            Assert.Contains("Login failed", refused.e.Message);
            // Calls stays 0 after a refused login, so the login is checked before the helper is
            // invoked.
            Assert.Equal(0, EchoHelper.Calls);

            // Equals exists on the type but is not a DomainCommand, so the call must fail with an
            // error that names the method.
            ServiceResult notACommand = Execute(typeof(EchoHelper).FullName, false, "Equals");
            Assert.True(notACommand.error);
            Assert.Contains("Equals", notACommand.e.Message);
        }

        [Fact]
        public void ExecuteRefusesArgumentsOfATypeThatIsNotExchangedBeforeCreatingIt()
        {
            EchoHelper.Calls = 0;
            // Unlike the other failures, this one is thrown rather than returned in ServiceResult.
            // Its inner SerializationException names StringBuilder, and Calls stays 0.
            Exception e = Assert.Throws<Exception>(() => Execute(typeof(EchoHelper).FullName, false, argument: new System.Text.StringBuilder("b")));
            Assert.IsType<System.Runtime.Serialization.SerializationException>(e.InnerException);
            Assert.Contains("StringBuilder", e.InnerException.Message);
            Assert.Equal(0, EchoHelper.Calls);
        }
    }
}
