/*
 * Keeps one process-wide DataTable describing server-side object methods, with columns obj_code,
 * obj_method, access, descr and sql_params. The lookups check permissions, fetch descriptions,
 * gather parameter values from a provider and run a method on the server. InitMethodsTable must
 * succeed before any lookup; otherwise each lookup throws, except
 * GetMethodPermission(fullObjName), which returns -1 for a null or empty name without checking.
 * Names can be given as "METHOD#object.method" or as separate object and method names. Each lookup
 * matches a single row by both names and throws if more than one row matches.
 */
using System;
using System.Data;
using System.IO;
using Allabex.Core.DomainObjects;
using Allabex.Core.DomainObjectsManagers;
using Allabex.Core.Logging;


namespace Allabex.Core.ObjectMethodsManager
{
    /// <summary>
    /// Статический класс, отвечающий за получение описаний методов комплекса и инициализацию таблицы с описанием методов,
    /// а так же запуск исполнения этих методов.
    /// </summary>
    public static class ObjectMethodsManager
    {
        /// <summary>
        /// Класс - помошник, содержащий методы для обращения к серверу за опиисанием методов комплекса.
        /// </summary>
        private static ObjectMethodsManagerHelper helper;

        /// <summary>
        /// Прокси класс для вызова запросов к серверу методов комплекса.
        /// </summary>
        private static DomainProxy<object> proxy;

        /// <summary>
        /// Таблица с описанием методов комплекса. Инициализируется при старте комплекса.
        /// </summary>
        private static DataTable methlist;

        /// <summary>
        /// Флаг, показывающий, что процедура инициализации таблицы методов была уже произведена
        /// </summary>
        private static bool isInited;

        //конструктор
        static ObjectMethodsManager()
        {
            // The proxy and helper are created once and shared by every static call that follows.
            proxy = new DomainProxy<object>();
            isInited = false;
            helper = new ObjectMethodsManagerHelper();
        }

        /// <summary>
        /// Инициализация таблицы с описанием методов комплекса
        /// </summary>
        public static void InitMethodsTable()
        {
            // State is reset before the request, so a failed reload leaves the class marked
            // uninitialised instead of keeping the old table.
            isInited = false;
            methlist = null;

            try
            {
                // The result is read with "as DataTable". A non-table result leaves methlist null,
                // and later lookups then throw the not-initialised error even though isInited is
                // true.
                methlist = proxy.ExecuteCommand(new DomainCommand<object>(helper.GetObjectMethods),
                                                            CommandArgumentsBuilder.Create(false)) as DataTable;
                isInited = true;
            }
            catch (Exception ex)
            {
                // The proxy's exception is kept as the inner exception.
                throw new Exception("Не удалось инициализировать таблицу описания методов комплекса.",ex);
            }
        }

        //получить разрешение на выполнение метода
        //fullObjName - полное название объекта в формате METHOD#objectname.nanemethod
        public static int GetMethodPermission(string fullObjName)
        {
            // A null or empty full name returns -1 here, whereas the two-name overload throws for
            // empty names.
            if (string.IsNullOrEmpty(fullObjName))
                return -1;

            //формат вызова  METHOD#objectname.nanemethod
            //при приведении данного формата - получаем -> objectname , methodname
            string[] lObjName = fullObjName.Split(new[] {"METHOD#", "."}, StringSplitOptions.RemoveEmptyEntries);
            if (lObjName.Length < 2)
                throw new Exception(string.Format("Не удалось распознать имя метода {0}", fullObjName));

            // Only the first two parts are used, so "METHOD#a.b.c" resolves to object "a" and
            // method "b".
            return GetMethodPermission(lObjName[0].Trim(), lObjName[1].Trim());
        }

        public static int GetMethodPermission(string objName, string methName)
        {
            if (string.IsNullOrEmpty(objName))
                throw new Exception("Не задано имя объекта.");

            if (string.IsNullOrEmpty(methName))
                throw new Exception("Не задано имя метода.");

            if (!isInited || methlist == null)
                throw new Exception("Не инициализирована таблица методов объектов комплекса.");

            // An empty table means that no method is registered, which returns -1 rather than an
            // error.
            if (methlist.Rows.Count == 0)
                return -1;

            // Single quotes in the names are doubled so each name stays one literal in the
            // DataTable filter; for example O'K becomes 'O''K'.
            DataRow[] lRows = methlist.Select(string.Format("obj_code = '{0}'and obj_method = '{1}'", objName.Replace("'", "''"), methName.Replace("'", "''")));
            // An unregistered method returns -1, the same value as an empty table.
            if (lRows.Length == 0)
                return -1;

            if (lRows.Length > 1)
                throw new Exception(string.Format("Зарегистрировано несколько методов <{0}.{1}>.", objName, methName));

            int res = -1;
            // If the access value is not numeric, TryParse writes 0 to res, so the -1 start value
            // is returned only when the column parses as -1.
            int.TryParse(lRows[0]["access"].ToString(), out res);
            return res;
        }

        public static string GetMethodDescription(string fullObjName)
        {
            //формат вызова  METHOD#objectname.nanemethod
            //при приведении данного формата - получаем -> objectname , methodname
            string[] lObjName = fullObjName.Split(new[] {"METHOD#", "."}, StringSplitOptions.RemoveEmptyEntries);
            if (lObjName.Length < 2)
                throw new Exception(string.Format("Не удалось распознать имя метода {0}", fullObjName));

            // The parsing is the same as in GetMethodPermission, but a null name is not checked
            // here before Split is called.
            return GetMethodDescription(lObjName[0].Trim(), lObjName[1].Trim());
        }

        public static string GetMethodDescription(string objName, string methName)
        {
            if (string.IsNullOrEmpty(objName))
                throw new Exception("Не задано имя объекта.");

            if (string.IsNullOrEmpty(methName))
                throw new Exception("Не задано имя метода.");

            if (!isInited || methlist == null)
                throw new Exception("Не инициализирована таблица методов объектов комплекса.");

            // An empty table or an unmatched method gives an empty description instead of an
            // exception.
            if (methlist.Rows.Count == 0)
                return "";

            DataRow[] lRows = methlist.Select(string.Format("obj_code = '{0}'and obj_method = '{1}'", objName.Replace("'", "''"), methName.Replace("'", "''")));
            if (lRows.Length == 0)
                return "";

            if (lRows.Length > 1)
                throw new Exception(string.Format("Зарегистрировано несколько методов <{0}.{1}>.", objName, methName));

            // The descr column is returned as text, so a DBNull value becomes an empty string.
            return lRows[0]["descr"].ToString();
        }

        //Возвращает массив объектов с параметрами для вызова команды,
        //если метод не требует параметров, данный метод возвращает null
        public static object[] GetMethodParams(string objName, string methName, IObjectMethodParamProvider provider)
        {
            if (string.IsNullOrEmpty(objName))
                throw new Exception("Не задано имя объекта.");

            if (string.IsNullOrEmpty(methName))
                throw new Exception("Не задано имя метода.");

            // Unlike the permission and description lookups, an empty table counts as
            // uninitialised here.
            if (!isInited || methlist == null || methlist.Rows.Count == 0)
                throw new Exception("Не инициализирована таблица методов объектов комплекса.");

            DataRow[] lRows = methlist.Select(string.Format("obj_code = '{0}'and obj_method = '{1}'", objName.Replace("'", "''"), methName.Replace("'", "''")));
            if (lRows.Length > 1)
                throw new Exception(string.Format("Зарегистрировано несколько методов <{0}.{1}>.", objName, methName));

            // sql_params holds a comma-separated declaration list such as "@id int, @name
            // varchar(50)".
            string pars = lRows[0]["sql_params"].ToString();
            // This check comes before the provider check, so a parameterless method may be queried
            // with a null provider.
            if (string.IsNullOrEmpty(pars))
                return null; //метод не принимает параметров на вход

            if (provider == null)
                throw new Exception("Поставщик параметров запуска метода не задан.");

            string[] lPars = pars.Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries);

            System.Collections.Generic.List<object> lObjs = new System.Collections.Generic.List<object>();
            foreach (string p in lPars)
            {
                // Splitting on spaces and parentheses turns " @name varchar(50)" into "@name",
                // "varchar" and "50", and only the first part is used.
                string[] lp = p.Split(new[] {' ', '(', ')'}, StringSplitOptions.RemoveEmptyEntries);
                string parname = lp[0];
                // Values are requested in declaration order, so the result array lines up with the
                // parameter list that ExecMethod expects.
                lObjs.Add(provider.GetParamVal(parname));
            }

            return lObjs.ToArray();
        }

        //запуск исполнения метода
        //методы вызываются в функциях типа P_IV_GET_DOCLIST условно
        //то есть код выполняемого метода запускается сопряженной функцией,
        //например для P_IV_GET_DOCLIST возвращаемый тип - список документов DocList
        public static object ExecMethod(string objName, string methName, params object[] pars)
        {
            if (string.IsNullOrEmpty(objName))
                throw new Exception("Не задано имя объекта.");

            if (string.IsNullOrEmpty(methName))
                throw new Exception("Не задано имя метода.");

            if (!isInited || methlist == null || methlist.Rows.Count == 0)
                throw new Exception("Не инициализирована таблица методов объектов комплекса.");

            DataRow[] lRows = methlist.Select(string.Format("obj_code = '{0}'and obj_method = '{1}'", objName.Replace("'", "''"), methName.Replace("'", "''")));
            if (lRows.Length > 1)
                throw new Exception(string.Format("Зарегистрировано несколько методов <{0}.{1}>.", objName, methName));

            // ExecMethod reads the same sql_params declarations as GetMethodParams, but here they
            // are used to type and format the caller's values.
            string parDesc = lRows[0]["sql_params"].ToString();
            CommandArguments args = CommandArgumentsBuilder.Create(false);
            // A method without parameters is sent with an empty parameter string as its third
            // argument.
            args.Arguments = new object[] {objName, methName, ""};
            if (!string.IsNullOrEmpty(parDesc))
            {
                //разбор входных параметров

                //входные параметры, разделены запятыми
                string[] lPars = parDesc.Split(',');
                // The caller must supply exactly one value per declared parameter, in order, for
                // example two values for "@id int, @name varchar(50)".
                if (pars.Length != lPars.Length)
                    throw new Exception(
                        string.Format("Количество заданных параметров ({0}) не соответствует вызываемой операции ({1})",
                                      pars.Length, lPars.Length));

                var lStrPars = new System.Text.StringBuilder();
                // The formatted values are joined with ", " into one argument string.
                for (int i = 0; i < lPars.Length; i++)
                {
                    if (i > 0)
                        lStrPars.Append(", ");

                    // The split needs both a name and a type. " @id int" gives "@id" and "int",
                    // while a bare "@id" is rejected.
                    string[] lSubPar = lPars[i].Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries);
                    if (lSubPar.Length < 2)
                        throw new Exception(string.Format("Параметр операции <{0}> не распознан.", lPars[i]));

                    //получаем тип параметра
                    string ptype = lSubPar[1].ToLower();
                    //берем только тип, но без длины
                    ptype = ptype.Split(new[] {'(', ')'})[0];
                    string strPar;
                    switch (ptype)
                    {
                        //рассмотрим типы, которые можно учесть при взаимодействии
                        //T-SQL => .Net
                        case "int":
                            {
                                // The value is parsed and printed back, so "007" is sent as 7, and
                                // a non-integer value throws FormatException.
                                strPar = int.Parse(pars[i].ToString()).ToString();
                                break;
                            }
                        case "char":
                        case "varchar":
                            {
                                // The value is trimmed, its quotes are doubled and it is wrapped
                                // in quotes, so " O'Neil " becomes 'O''Neil'.
                                strPar = pars[i].ToString().Trim();
                                //заменяем ' в строки на '', для совместимости
                                strPar = strPar.Replace("'", "''");
                                strPar = "'" + strPar + "'";
                                break;
                            }
                        case "nvarchar":
                            {
                                strPar = pars[i].ToString().Trim();
                                //заменяем ' в строки на '', для совместимости
                                strPar = strPar.Replace("'", "''");
                                // The nvarchar type gets the N prefix of a Unicode literal, for
                                // example N'O''Neil'.
                                strPar = "N'" + strPar + "'";
                                break;
                            }
                        default:
                            // Types other than int, char, varchar and nvarchar, such as datetime,
                            // stop the call before anything is sent.
                            throw new Exception(string.Format("Тип параметра <{0}> не распознан", ptype));
                    }
                    lStrPars.Append(strPar);
                }

                // For "@id int, @name nvarchar(50)" with the values 5 and "O'Neil", the third
                // argument becomes "5, N'O''Neil'".
                args.Arguments = new object[] {objName, methName, lStrPars.ToString()};
            }
            // The server's result is returned as an untyped object, and the caller must know its
            // actual type.
            return proxy.ExecuteCommand(new DomainCommand<object>(helper.ExecuteObjectMethod), args);
        }
    }
}
