using System;

namespace Allabex.Core.DomainObjects
{
    /// <summary>
    /// Методы объектов комплекса: их описание и выполнение их процедур.
    /// </summary>
    public class ObjectMethodsManagerHelper
    {
        /// <summary>
        /// Таблица методов: obj_code, obj_method, access, descr, sql_params.
        /// </summary>
        public object GetObjectMethods(CommandArguments args)
        {
            return SqlRunner.Table(args, "SELECT OBJ_CODE AS obj_code, OBJ_METHOD AS obj_method, ACCESS AS access, " +
                "DESCR AS descr, SQL_PARAMS AS sql_params FROM OBJECT_METHODS");
        }

        /// <summary>
        /// Выполняет процедуру метода [объект, метод, параметры литералами T-SQL] и возвращает её наборы строк.
        /// </summary>
        public object ExecuteObjectMethod(CommandArguments args)
        {
            object[] a = (object[])args.Arguments;
            object procedure = SqlRunner.Scalar(args, "SELECT PROC_NAME FROM OBJECT_METHODS WHERE OBJ_CODE = @obj AND OBJ_METHOD = @meth",
                "@obj", a[0], "@meth", a[1]);
            if (procedure == null)
                throw new Exception(string.Format("Метод <{0}.{1}> не зарегистрирован.", a[0], a[1]));

            return SqlRunner.Fill(args, "EXEC " + procedure + " " + a[2]);
        }
    }
}
