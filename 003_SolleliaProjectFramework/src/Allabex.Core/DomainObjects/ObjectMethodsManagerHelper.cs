using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Allabex.Core.DomainObjects
{
    /// <summary>
    /// Методы объектов комплекса: их описание и выполнение их процедур.
    /// </summary>
    public class ObjectMethodsManagerHelper
    {
        /// <summary>
        /// Очередной литерал списка параметров: целое число или строка '...' / N'...' (кавычка внутри - '').
        /// </summary>
        private static readonly Regex Literal = new Regex(@"\G\s*(?:(-?\d+)|N?'((?:[^']|'')*)')\s*(?:,|$)");

        /// <summary>
        /// Таблица методов: obj_code, obj_method, access, descr, sql_params.
        /// </summary>
        public object GetObjectMethods(CommandArguments args)
        {
            return SqlRunner.Table(args, "SELECT OBJ_CODE AS obj_code, OBJ_METHOD AS obj_method, ACCESS AS access, " +
                "DESCR AS descr, SQL_PARAMS AS sql_params FROM OBJECT_METHODS");
        }

        /// <summary>
        /// Выполняет процедуру метода [объект, метод, параметры литералами T-SQL] и возвращает её наборы строк;
        /// значения литералов передаются процедуре параметрами запроса.
        /// </summary>
        public object ExecuteObjectMethod(CommandArguments args)
        {
            object[] a = (object[])args.Arguments;
            object procedure = SqlRunner.Scalar(args, "SELECT PROC_NAME FROM OBJECT_METHODS WHERE OBJ_CODE = @obj AND OBJ_METHOD = @meth",
                "@obj", a[0], "@meth", a[1]);
            if (procedure == null)
                throw new Exception(string.Format("Метод <{0}.{1}> не зарегистрирован.", a[0], a[1]));

            List<string> names = new List<string>();
            List<object> parameters = new List<object>();
            // Convert.ToString turns a null slot into an empty string, so the procedure is then
            // run with no parameters.
            string literals = Convert.ToString(a[2]);
            // \G anchors each match at position, so literals must follow one another with only
            // commas and spaces between. Any other text fails the whole call. Example: "5,
            // N'a''b'" gives @p0 = 5 and @p1 = a'b.
            for (int position = 0; position < literals.Length; )
            {
                Match literal = Literal.Match(literals, position);
                if (!literal.Success)
                    throw new Exception(string.Format("Параметры метода <{0}.{1}> не распознаны: {2}", a[0], a[1], literals));

                // Parameter names are positional: @p0, @p1 and so on, in literal order.
                string name = "@p" + names.Count;
                names.Add(name);
                parameters.Add(name);
                // A digit string beyond the int range makes int.Parse throw.
                parameters.Add(literal.Groups[1].Success ? (object)int.Parse(literal.Groups[1].Value, CultureInfo.InvariantCulture)
                    : literal.Groups[2].Value.Replace("''", "'"));
                position = literal.Index + literal.Length;
            }
            // Only parameter names enter the SQL text; the values travel as query parameters. The
            // procedure name is inserted as read from OBJECT_METHODS.
            return SqlRunner.Fill(args, "EXEC " + procedure + " " + string.Join(", ", names), parameters.ToArray());
        }
    }
}
