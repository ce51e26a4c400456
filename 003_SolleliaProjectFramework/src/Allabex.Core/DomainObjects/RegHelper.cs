using System;
using Allabex.Core.Data;

namespace Allabex.Core.DomainObjects
{
    /// <summary>
    /// Регистрация пользователя: тип пользователя и проверка версии клиента.
    /// </summary>
    public class RegHelper
    {
        /// <summary>
        /// Тип пользователя, вошедшего по строке соединения; NotRegistered с сообщением, если его нет.
        /// </summary>
        public QueryResult GetUserType(CommandArguments args)
        {
            string login = SqlRunner.Login(args);
            object userType = SqlRunner.Scalar(args, "SELECT USER_TYPE FROM USERS WHERE LOGIN_NAME = @login", "@login", login);
            if (userType == null)
                return new QueryResult { Result = UserTypeEnum.NotRegistered, Message = string.Format("Пользователь {0} не зарегистрирован в системе.", login) };

            return new QueryResult { Result = (UserTypeEnum)Convert.ToInt32(userType) };
        }

        /// <summary>
        /// Сообщение о несовпадении версии клиента (Arguments[0]) с версией базы; пустая строка, если совпадают.
        /// </summary>
        public string VerifyDataBaseClickOnceVersion(CommandArguments args)
        {
            string clientVersion = Convert.ToString(((object[])args.Arguments)[0]);
            string dataBaseVersion = Convert.ToString(SqlRunner.Scalar(args, "SELECT VERSION_NO FROM CLIENT_VERSION"));
            if (clientVersion == dataBaseVersion)
                return "";

            return string.Format("Версия программы ({0}) не совпадает с версией базы данных ({1}). Обновите программу.", clientVersion, dataBaseVersion);
        }
    }
}
