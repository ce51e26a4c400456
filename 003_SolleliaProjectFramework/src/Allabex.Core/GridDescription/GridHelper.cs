using Allabex.Core.DomainObjects;

namespace Allabex.Core.GridDescription
{
    /// <summary>
    /// Настройки гридов пользователя в базе данных.
    /// </summary>
    public class GridHelper
    {
        /// <summary>
        /// Сохраняет настройку [код документа, имя настройки, значение] пользователя, заменяя прежнее значение.
        /// </summary>
        public object SaveGridSettings(CommandArguments args)
        {
            object[] a = (object[])args.Arguments;
            SqlRunner.Execute(args,
                "DELETE FROM GRID_SETTINGS WHERE LOGIN_NAME = @login AND DOC_CODE = @doc AND SETTING_NAME = @name; " +
                "INSERT INTO GRID_SETTINGS (LOGIN_NAME, DOC_CODE, SETTING_NAME, SETTING_VALUE) VALUES (@login, @doc, @name, @value)",
                "@login", SqlRunner.Login(args), "@doc", a[0], "@name", a[1], "@value", a[2]);
            return null;
        }
    }
}
