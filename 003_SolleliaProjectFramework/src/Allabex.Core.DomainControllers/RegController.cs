/*
 * Asks the server, through RegHelper and a DomainProxy, for the current user's type and for a
 * ClickOnce version check. GetUserType stores its answer in the static ConnectionString.UserType,
 * so later code that reads that property depends on this call having succeeded first.
 */
using Allabex.Core.Configuration;
using Allabex.Core.Data;
using Allabex.Core.DomainObjects;
using Allabex.Core.DomainObjectsManagers;
using Allabex.Core.Exceptions;
using Allabex.Core.GridDescription;
using Allabex.Core.Schemas.DocumentMetadata;
using Allabex.Core.Caching;
using Allabex.Core.Logging;

namespace Allabex.Core.DomainControllers
{
    public class RegController
    {
        /// <summary>
        /// Получает информацию о типе текущего пользователя посредством запроса к серверу
        /// </summary>
        public static void GetUserType()
        {
            // The arguments carry only the app's schema-caching flag, and nothing that identifies
            // the user is added here.
            CommandArguments args = CommandArgumentsBuilder.Create( CoreSettings.App.IsSchemaCaching );
            DomainCommand<QueryResult> domainCommand = new DomainCommand<QueryResult>( new RegHelper().GetUserType );
            DomainProxy<QueryResult> dp = new DomainProxy<QueryResult>();

            Loggers.Main.Info( "Определение типа пользователя " + args );
            QueryResult result = dp.ExecuteCommand( domainCommand, args );

            // The server's raw result is cast straight to UserTypeEnum, and a negative value is
            // treated as a failure code rather than a user type.
            UserTypeEnum userType = (UserTypeEnum) result.Result;
            // On failure the server's message is rethrown, and ConnectionString.UserType keeps its
            // earlier value.
            if ( (int) userType < 0 )
                throw new IncorrectSqlResultException( result.Message );

            ConnectionString.UserType = userType;
        }

        public static string VerifyDataBaseClickOnceVersion()
        {
            CommandArguments args = CommandArgumentsBuilder.Create( CoreSettings.App.IsSchemaCaching );
            // The argument array is replaced by a single element, the ClickOnce version that the
            // builder put on these same arguments.
            args.Arguments = new object[] {args.ClickOnceVersion};

            DomainCommand<string> domainCommand = new DomainCommand<string>( new RegHelper().VerifyDataBaseClickOnceVersion );
            DomainProxy<string> dp = new DomainProxy<string>();

            // The server's string is passed back unchanged, and nothing here interprets it.
            return dp.ExecuteCommand( domainCommand, args );
        }
    }
}
